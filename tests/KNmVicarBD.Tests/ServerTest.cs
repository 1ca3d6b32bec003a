using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using BridgeServer;
using Xunit;

// Mono's configuration reading is not thread-safe, and hosts and channels read it as they are made,
// so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmVicarBD.Tests
{
    /// <summary>
    /// Hosts the stand-in server on the test class's own port and connects a KNmVicar to it; each test logs in itself.
    /// </summary>
    public abstract class ServerTest : IDisposable
    {
        private readonly string address;
        private ServiceHost host;
        protected readonly KNmVicar Vicar = new KNmVicar();

        protected ServerTest(int port)
        {
            address = "localhost:" + port;
            host = BridgeService.Start("net.tcp://" + address + "/KNmVicarWCF");
            Vicar.Set_Appserver(address, "KNmVicarWCF");
        }

        /// <summary>Drops the connections as a server restart does: aborts the host and opens a new one on the same address.</summary>
        protected void RestartServer()
        {
            host.Abort();
            host = BridgeService.Start("net.tcp://" + address + "/KNmVicarWCF");
        }

        /// <summary>
        /// Creates table with a trigger that makes each insert take seconds on the server, and gives
        /// this client's calls a timeout well short of that, so the reply comes too late.
        /// </summary>
        protected void SlowInsertsTimeOut(string table)
        {
            Sql("CREATE TABLE " + table + "_diez (d); INSERT INTO " + table + "_diez VALUES (0), (1), (2), (3), (4), (5), (6), (7), (8), (9);"
                + "CREATE TABLE " + table + " (n, item); CREATE TRIGGER " + table + "_lenta AFTER INSERT ON " + table + " BEGIN SELECT count(*) FROM "
                + string.Join(", ", "abcdefgh".Select(alias => table + "_diez " + alias)) + "; END");
            var channel = (IContextChannel)typeof(KNmVicar).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Vicar);
            channel.OperationTimeout = TimeSpan.FromMilliseconds(200);
        }

        protected int Login(string password, out object dataOut, out string error)
        {
            return Vicar.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
        }

        protected void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("clave", out dataOut, out error));
        }

        protected static string Text(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet);
        }

        protected object[] Sql(params object[] sqlAndValues)
        {
            object dataOut;
            string error;
            Assert.Equal(0, Vicar.EjecutarSQL(sqlAndValues, out dataOut, out error));
            return (object[])dataOut;
        }

        public void Dispose()
        {
            Vicar.Dispose();
            host.Abort();
        }
    }
}
