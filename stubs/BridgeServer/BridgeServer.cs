// Stand-in for the application server behind IBridgeService, which can't be had here. It hosts the
// contract over net.tcp, one service instance per session, on an in-memory SQLite database that all
// sessions share while the server runs. A provider is a table of that name; a data packet is a
// byte[] of UTF-8 text, one line per row, values separated by tabs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KNmVicarBD.ServiceReference;
using Mono.Data.Sqlite;

namespace BridgeServer
{
    // Mono's dispatcher sends a thrown FaultException as an internal error unless exception details
    // are included, so they are, and the client sees the fault's own text.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class BridgeService : IBridgeService
    {
        private static readonly SqliteConnection Db = OpenDatabase();
        private string user, company;

        public static ServiceHost Start(string address)
        {
            var host = new ServiceHost(typeof(BridgeService));
            host.AddServiceEndpoint(typeof(IBridgeService), new NetTcpBinding(), address);
            host.Open();
            return host;
        }

        private static void Main(string[] args)
        {
            string address = "net.tcp://localhost:" + (args.Length > 0 ? args[0] : "8733") + "/KNmVicarWCF";
            ServiceHost host = Start(address);
            Console.WriteLine("BridgeServer listening on " + address + "; press Enter to stop.");
            Console.ReadLine();
            host.Close();
        }

        private static SqliteConnection OpenDatabase()
        {
            var db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            using (var command = new SqliteCommand("CREATE TABLE salidas (programa, usuario, empresa); CREATE TABLE programas (codigo, ruta)", db))
                command.ExecuteNonQuery();
            return db;
        }

        /// <summary>
        /// Runs sql with values bound as @p1, @p2, ...; returns the rows, or null when the
        /// statement gives no result set. A database error becomes a FaultException.
        /// </summary>
        private static List<object[]> Query(string sql, IList<object> values, out int affected)
        {
            lock (Db)
            {
                try
                {
                    using (var command = new SqliteCommand(sql, Db))
                    {
                        for (int i = 0; values != null && i < values.Count; i++)
                            command.Parameters.AddWithValue("@p" + (i + 1), values[i]);
                        using (var reader = command.ExecuteReader())
                        {
                            List<object[]> rows = reader.FieldCount == 0 ? null : new List<object[]>();
                            while (rows != null && reader.Read())
                            {
                                var row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                            }
                            affected = reader.RecordsAffected;
                            return rows;
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    throw new FaultException(ex.Message);
                }
            }
        }

        private static List<object[]> Query(string sql, params object[] values)
        {
            int affected;
            return Query(sql, values, out affected) ?? new List<object[]>();
        }

        private static string Quote(string name)
        {
            return "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";
        }

        private static byte[] Packet(IEnumerable<object[]> rows)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", rows.Select(row => string.Join("\t", row))));
        }

        private static string[][] Lines(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split('\t')).ToArray();
        }

        private static object[] ColumnNames(string table)
        {
            return Query("PRAGMA table_info(" + Quote(table) + ")").Select(column => column[1]).ToArray();
        }

        /// <summary>The rows of table whose first column equals key, as a packet.</summary>
        private static byte[] RowsWithKey(string table, object key)
        {
            object first = ColumnNames(table).FirstOrDefault();
            return Packet(Query("SELECT * FROM " + Quote(table) + " WHERE " + Quote((string)first) + " = @p1", key));
        }

        private void CheckLogin()
        {
            if (user == null)
                throw new FaultException("La sesión no ha iniciado: llame primero a ProgramLogin");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string login = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string password = pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            pDataOUT = new object[0];
            pStError = login == "" ? "Falta el usuario" : password == "" ? "Falta la clave" : "";
            if (pStError != "")
                return 1;
            user = login;
            pDataOUT = new object[] { login };
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                int affected;
                List<object[]> rows = Query((string)pDataIN[0], pDataIN.Skip(1).ToList(), out affected);
                pDataOUT = rows == null ? new object[] { affected } : rows.Select(row => (object)string.Join("\t", row)).ToArray();
                return 0;
            }
            catch (FaultException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(row => row[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            string sql = string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Quote(ProviderName) : CommandText;
            IEnumerable<object[]> rows = Query(sql, Params);
            List<object[]> sent = (Count < 0 ? rows : rows.Take(Count)).ToList();
            RecsOut = sent.Count;
            return Packet(sent);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            var failed = new List<object[]>();
            foreach (string[] line in Lines(Delta))
            {
                try
                {
                    Query("INSERT INTO " + Quote(ProviderName) + " VALUES (" + string.Join(", ", line.Select((v, i) => "@p" + (i + 1))) + ")", line);
                }
                catch (FaultException)
                {
                    failed.Add(line);
                }
            }
            ErrorCount = failed.Count;
            return failed.Count == 0 ? null : Packet(failed);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return Packet(new[] { ColumnNames(ProviderName) });
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            return RowsWithKey(ProviderName, Lines(Row)[0][0]);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return RowsWithKey(ProviderName, Data[0]);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            int affected;
            Query(CommandText, new[] { Params }, out affected);
            Params = affected;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Query("INSERT INTO salidas VALUES (@p1, @p2, @p3)", pStCodProg, user, company);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(code => Query("SELECT ruta FROM programas WHERE codigo = @p1", code).Select(row => row[0]).FirstOrDefault() ?? "").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }
    }
}
