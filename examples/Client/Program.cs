// Does a desktop client's part: creates KNmVicar, connects, logs in, makes a few calls and prints
// the results. Arguments: server:port, service name, user, password and, optionally, a SQL statement.
using System;
using KNmVicarBD;

namespace Client
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var vicar = new KNmVicar();
            vicar.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int code = vicar.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + code + " " + error);
            if (code == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + vicar.BuscarFechaServidor());
                if (args.Length > 4)
                {
                    code = vicar.EjecutarSQL(new object[] { args[4] }, out dataOut, out error);
                    Console.WriteLine("EjecutarSQL: " + code + " " + (code == 0 ? string.Join(" | ", (object[])dataOut) : error));
                }
                Console.WriteLine("AS_GetProviderNames: " + vicar.AS_GetProviderNames());
            }
            vicar.Dispose();
        }
    }
}
