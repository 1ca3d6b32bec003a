using System.Runtime.InteropServices;
using Xunit;

namespace KNmVicarBD.Tests
{
    /// <summary>The error paths of KNmVicar's calls: refused logins, database errors, dropped connections.</summary>
    public class ErrorPathTests : ServerTest
    {
        public ErrorPathTests() : base(8802)
        {
        }

        [Fact]
        public void RefusedLoginReturnsOneWithTheServersText()
        {
            object dataOut;
            string error;
            // Login sends "ana" with an empty password, so the server's password check refuses it
            // with "Falta la clave".
            Assert.Equal(1, Login("", out dataOut, out error));
            Assert.Equal("Falta la clave", error);
        }

        [Fact]
        public void DatabaseErrorsCarryTheDatabasesMessage()
        {
            Login();
            object dataOut;
            string error;
            Assert.Equal(1, Vicar.EjecutarSQL(new object[] { "SELEC 1" }, out dataOut, out error));
            Assert.Contains("syntax error", error);
            int recsOut;
            object param = System.DBNull.Value, owner = null;
            Assert.Contains("no such table", Assert.Throws<COMException>(() => Vicar.AS_GetRecords("no_existe", -1, out recsOut, 0, "", ref param, ref owner)).Message);
        }

        [Fact]
        public void ProviderNamesAfterADroppedConnectionReportsInactivity()
        {
            Login();
            RestartServer();
            Assert.Contains("tiempo de inactividad", Assert.Throws<COMException>(() => Vicar.AS_GetProviderNames()).Message);
        }
    }
}
