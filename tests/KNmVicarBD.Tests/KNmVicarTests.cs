using System;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace KNmVicarBD.Tests
{
    /// <summary>One test for each thing the library does, through KNmVicar against the stand-in server.</summary>
    public class KNmVicarTests : ServerTest
    {
        public KNmVicarTests() : base(8801)
        {
        }

        [Fact]
        public void ConnectAndLogIn()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("clave", out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ListProviders()
        {
            Login();
            // Each test needs its own table names: the server's database is static, so tables
            // outlive every host the tests start and stop, and a repeated CREATE TABLE would fail.
            Sql("CREATE TABLE proveedores (id)");
            Assert.Contains("proveedores", ((string)Vicar.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void FetchRecordsLimitsCountAndWrapsASingleParam()
        {
            Login();
            Sql("CREATE TABLE clientes (id, nombre); INSERT INTO clientes VALUES (1, 'ana'), (2, 'beto'), (3, 'carla')");
            int recsOut;
            object owner = null;
            // The wrapped value binds @p1 to 1, so ids 2 and 3 match; Count 1 keeps only the first
            // of them, and RecsOut counts the rows sent.
            object param = new object[] { 1 };
            Assert.Equal("2\tbeto", Text(Vicar.AS_GetRecords("clientes", 1, out recsOut, 0, "SELECT * FROM clientes WHERE id > @p1 ORDER BY id", ref param, ref owner)));
            Assert.Equal(1, recsOut);
            // A bare value is expected to be wrapped and bound as @p1; a negative Count sends
            // every row, here only id 3, and param is expected back as an empty string.
            param = 2;
            Assert.Equal("3\tcarla", Text(Vicar.AS_GetRecords("clientes", -1, out recsOut, 0, "SELECT * FROM clientes WHERE id > @p1", ref param, ref owner)));
            Assert.Equal("", param);
        }

        [Fact]
        public void ApplyUpdatesReturnsFailedLinesOrDBNull()
        {
            Login();
            Sql("CREATE TABLE pedidos (id INTEGER PRIMARY KEY, item)");
            int errorCount;
            object owner = null;
            // id is the primary key, so of the lines "1 pan" and "1 leche" the first inserts and
            // the second fails; that line comes back as a packet and ErrorCount is 1.
            Assert.Equal("1\tleche", Text(Vicar.AS_ApplyUpdates("pedidos", Encoding.UTF8.GetBytes("1\tpan\n1\tleche"), 0, out errorCount, ref owner)));
            Assert.Equal(1, errorCount);
            // With no failed line the server returns null, which the caller is expected to see as
            // DBNull.
            Assert.Equal(DBNull.Value, Vicar.AS_ApplyUpdates("pedidos", Encoding.UTF8.GetBytes("2\tsal"), 0, out errorCount, ref owner));
            Assert.Equal(0, errorCount);
            SlowInsertsTimeOut("pedidos_tarde");
            Assert.Contains("tiempo de inactividad", Assert.Throws<COMException>(() => Vicar.AS_ApplyUpdates("pedidos_tarde", Encoding.UTF8.GetBytes("3\tpan"), 0, out errorCount, ref owner)).Message);
            // The insert timed out on the client but is expected to have run once on the server:
            // one row.
            Assert.Equal(new object[] { "1" }, Sql("SELECT count(*) FROM pedidos_tarde"));
        }

        [Fact]
        public void ProviderParameters()
        {
            Login();
            Sql("CREATE TABLE parametros (codigo, nombre)");
            object owner = null;
            Assert.Equal("codigo\tnombre", Text(Vicar.AS_GetParams("parametros", ref owner)));
        }

        [Fact]
        public void RefreshARow()
        {
            Login();
            Sql("CREATE TABLE filas (id INTEGER, nombre); INSERT INTO filas VALUES (1, 'a'), (2, 'b')");
            object owner = null;
            // Only the first value of the row packet, the text "2", is used as key; since id is
            // declared INTEGER, SQLite turns that text into a number before comparing, so it
            // matches the row with id 2.
            Assert.Equal("2\tb", Text(Vicar.AS_RowRequest("filas", Encoding.UTF8.GetBytes("2\tviejo"), 0, ref owner)));
        }

        [Fact]
        public void DataRequest()
        {
            Login();
            Sql("CREATE TABLE datos (id, nombre); INSERT INTO datos VALUES (1, 'a'), (2, 'b')");
            Assert.Equal("1\ta", Text(Vicar.AS_DataRequest("datos", new object[] { 1 })));
        }

        [Fact]
        public void ExecuteAProviderCommand()
        {
            Login();
            Sql("CREATE TABLE ejecutar (n); INSERT INTO ejecutar VALUES (1), (2), (3)");
            object param = 1, owner = null;
            // The DELETE removes n = 2 and n = 3, and the affected count 2 is written back into
            // param.
            Vicar.AS_Execute("ejecutar", "DELETE FROM ejecutar WHERE n > @p1", ref param, ref owner);
            Assert.Equal(2, param);
        }

        [Fact]
        public void GenericServerCall()
        {
            Login();
            object dataOut;
            Assert.Equal(2, Vicar.Generic(new object[] { "a", 7 }, out dataOut));
            Assert.Equal(new object[] { "a", 7 }, dataOut);
        }

        [Fact]
        public void ServerDate()
        {
            Assert.InRange(Vicar.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void RecordAProgramsExit()
        {
            Login();
            Vicar.ActualizarSalidas("P11");
            Assert.Equal(new object[] { "ana" }, Sql("SELECT usuario FROM salidas WHERE programa = 'P11'"));
        }

        [Fact]
        public void LookUpProgramPaths()
        {
            Login();
            Sql("INSERT INTO programas VALUES ('P12', '/bin/p12')");
            object dataOut;
            Vicar.BuscarPathProgramaArreglo(new object[] { "P12", "NINGUNO" }, "", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "/bin/p12", "" }, dataOut);
        }

        [Fact]
        public void GenerateRMT()
        {
            Login();
            Assert.Equal(3, Vicar.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AssignTheCompany()
        {
            Login();
            Vicar.AsignaEmpresa(new object[] { "acme" });
            Vicar.ActualizarSalidas("P14");
            Assert.Equal(new object[] { "acme" }, Sql("SELECT empresa FROM salidas WHERE programa = 'P14'"));
        }

        [Fact]
        public void RunSqlOnTheServer()
        {
            Login();
            Sql("CREATE TABLE sentencias (a, b)");
            // An insert gives no result set, so dataOut holds the affected count, 1; a SELECT
            // gives one tab-joined string per row.
            Assert.Equal(new object[] { 1 }, Sql("INSERT INTO sentencias VALUES (@p1, @p2)", "x", 5));
            Assert.Equal(new object[] { "x\t5" }, Sql("SELECT a, b FROM sentencias"));
            SlowInsertsTimeOut("sentencias_tarde");
            object dataOut;
            string error;
            Assert.Contains("tiempo de inactividad", Assert.Throws<COMException>(() => Vicar.EjecutarSQL(new object[] { "INSERT INTO sentencias_tarde VALUES (1, 'x')" }, out dataOut, out error)).Message);
            Assert.Equal(new object[] { "1" }, Sql("SELECT count(*) FROM sentencias_tarde"));
        }

        [Fact]
        public void ReconnectReplaysTheLogin()
        {
            Login();
            Sql("CREATE TABLE reconexion (n); INSERT INTO reconexion VALUES (16)");
            // The restart drops the session and with it the server's record of the login; the read
            // below is expected to succeed, which needs the login sent again on the new
            // connection.
            RestartServer();
            int recsOut;
            object param = System.DBNull.Value, owner = null;
            Assert.Equal("16", Text(Vicar.AS_GetRecords("reconexion", -1, out recsOut, 0, "", ref param, ref owner)));
            RestartServer();
            object dataOut;
            string error;
            // After a second restart the insert is expected to fail with the inactivity text, and
            // the table to still hold only 16, so the insert did not run.
            Assert.Contains("tiempo de inactividad", Assert.Throws<COMException>(() => Vicar.EjecutarSQL(new object[] { "INSERT INTO reconexion VALUES (17)" }, out dataOut, out error)).Message);
            Assert.Equal(new object[] { "16" }, Sql("SELECT n FROM reconexion"));
        }

        [Fact]
        public void ErrorsReachTheCallerAsCOMException()
        {
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => Vicar.GenerarRMT(new object[] { 1 })).Message);
            Login();
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => Vicar.GenerarRMT("x")).Message);
        }

        [Fact]
        public void DisposeReleasesTheChannel()
        {
            // Disposing a KNmVicar that was never pointed at a server is expected not to throw.
            new KNmVicar().Dispose();
            Login();
            Vicar.Dispose();
            // Calls after Dispose are expected to fail; the base class's Dispose then disposes
            // Vicar a second time, which has to pass without an exception.
            Assert.Throws<COMException>(() => Vicar.GenerarRMT(new object[] { 1 }));
        }
    }
}
