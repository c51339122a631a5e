using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmPlcocBD.Tests
{
    // Each test goes through KNmPlcoc as the COM host does, against the stand-in application
    // server opened in process on a free port of localhost.
    public class KNmPlcocTests : IDisposable
    {
        private const string SinSesion = "La sesion no ha iniciado: llame primero a ProgramLogin";
        private readonly int puerto;
        private ServiceHost host;
        private readonly KNmPlcoc kn = new KNmPlcoc();
        private object ownerData = null;

        public KNmPlcocTests()
        {
            // Port 0 makes the system pick a free port. The listener is stopped before
            // AppServer.Program.Abrir binds the same number.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = AppServer.Program.Abrir(puerto);
            kn.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            // Abort closes the host at once, without waiting for open sessions to end.
            host.Abort();
        }

        private int Login(string usuario)
        {
            object datos;
            string error;
            return kn.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error);
        }

        private object[] Sql(params object[] entrada)
        {
            object datos;
            string error;
            // Asserts the call succeeded, so callers get the rows directly: one object[] per row,
            // with the columns in select order.
            Assert.Equal(0, kn.EjecutarSQL(entrada, out datos, out error));
            return (object[])datos;
        }

        // Drops every connection: the next call on the old channel fails.
        private void Reiniciar()
        {
            host.Abort();
            host = AppServer.Program.Abrir(puerto);
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElError()
        {
            object datos;
            string error;
            Assert.Equal(0, kn.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal("ana", ((object[])datos)[0]);
            Assert.Equal(1, kn.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
            Assert.Equal("Usuario no valido", error);
        }

        [Fact]
        public void EjecutarSQL_CreaInsertaYLee()
        {
            Login("ana");
            Sql("create table sql1 (id integer, nombre text)");
            // The values after the SQL are bound in order as @p1, @p2, and so on. Here @p1=1,
            // @p2="uno", @p3=2, @p4="dos".
            Sql("insert into sql1 values (@p1, @p2), (@p3, @p4)", 1, "uno", 2, "dos");
            Assert.Equal("dos", ((object[])Assert.Single(Sql("select nombre from sql1 where id = @p1", 2)))[0]);
            object datos;
            string error;
            Assert.Equal(1, kn.EjecutarSQL(new object[] { "select * from nada" }, out datos, out error));
            // A failing statement gives 1, and the SqliteException message comes back in error.
            Assert.Contains("no such table: nada", error);
        }

        [Fact]
        public void AS_Execute_AS_GetRecords_AS_ApplyUpdates()
        {
            Login("ana");
            Sql("create table origen (id integer, nombre text)");
            Sql("create table destino (id integer, nombre text)");
            object par = 1;
            // The single Params object is bound as @p1.
            kn.AS_Execute("origen", "insert into origen values (@p1, 'uno')", ref par, ref ownerData);
            par = 2;
            kn.AS_Execute("origen", "insert into origen values (@p1, 'dos')", ref par, ref ownerData);
            int recs;
            par = DBNull.Value;
            object paquete = kn.AS_GetRecords("origen", 1, out recs, 0, null, ref par, ref ownerData);
            Assert.Equal(1, recs);
            Assert.Contains("<nombre>uno</nombre>", (string)paquete);
            int errores;
            Assert.Equal(DBNull.Value, kn.AS_ApplyUpdates("destino", paquete, -1, out errores, ref ownerData));
            Assert.Equal(0, errores);
            Assert.Equal("uno", ((object[])Assert.Single(Sql("select * from destino")))[1]);
        }

        [Fact]
        public void AS_GetProviderNames_AS_GetParams_AS_DataRequest_AS_RowRequest()
        {
            Login("ana");
            Sql("create table prov (id integer, nombre text)");
            Assert.Contains("prov", (string)kn.AS_GetProviderNames());
            Assert.Equal("id, nombre", kn.AS_GetParams("prov", ref ownerData));
            // No company was assigned in this session, so empresa adds nothing between the spaces.
            // The text becomes "AS_DataRequest" + " ana " + "" + ": " + "prov, a, b".
            Assert.Equal("AS_DataRequest ana : prov, a, b", kn.AS_DataRequest("prov", new object[] { "a", "b" }));
            ownerData = "dueno";
            Assert.Equal("AS_RowRequest ana : prov, fila, 3, dueno", kn.AS_RowRequest("prov", "fila", 3, ref ownerData));
        }

        [Fact]
        public void AsignaEmpresa_Generic_GenerarRMT_BuscarPath_ActualizarSalidas_BuscarFechaServidor()
        {
            Login("ana");
            kn.AsignaEmpresa(new object[] { "E1" });
            object datos;
            // Generic returns the number of input values, 2 here.
            Assert.Equal(2, kn.Generic(new object[] { "a", "b" }, out datos));
            Assert.Equal("Generic ana E1: a, b", ((object[])datos)[0]);
            // GenerarRMT returns the length of the echo text, not the text itself.
            Assert.Equal("GenerarRMT ana E1: x".Length, kn.GenerarRMT(new object[] { "x" }));
            kn.BuscarPathProgramaArreglo(new object[] { "p1", "p2" }, "par", "T", "U", out datos);
            Assert.Equal("BuscarPathProgramaArreglo ana E1: p1, p2, par, T, U", ((object[])datos)[0]);
            var consola = new StringWriter();
            // ActualizarSalidas returns nothing, so its effect is checked on the console. The
            // server runs in this process and writes there.
            Console.SetOut(consola);
            kn.ActualizarSalidas("P7");
            Assert.Contains("ActualizarSalidas ana E1: P7", consola.ToString());
            Assert.InRange(kn.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Login("ana");
            kn.Dispose();
            // After Dispose, a call surfaces as a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => kn.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void FallaDelServidor_EsCOMExceptionConSuTextoYSinReintento()
        {
            // The failed login leaves the session with no user. Every call below must then fail
            // with exactly the server's text, passed on as a COMException, and not be retried.
            Assert.Equal(1, Login(""));
            int n;
            object par = DBNull.Value;
            foreach (Action llamada in new Action[] {
                () => Sql("select 1"),
                () => kn.AS_GetRecords("t", -1, out n, 0, "", ref par, ref ownerData),
                () => kn.AS_ApplyUpdates("t", "", -1, out n, ref ownerData) })
                Assert.Equal(SinSesion, Assert.Throws<COMException>(llamada).Message);
        }

        [Fact]
        public void ConexionCaida_ReintentaConElLoginGuardadoSoloDondeSeDice()
        {
            Login("ana");
            Sql("create table caida (id integer)");
            Sql("insert into caida values (1)");
            // The restart drops the channel. The test expects the next SQL call to reconnect with
            // the stored login and still find the table, because the database is static.
            Reiniciar();
            Assert.Single(Sql("select * from caida"));
            Reiniciar();
            int n;
            object par = DBNull.Value;
            object paquete = kn.AS_GetRecords("caida", -1, out n, 0, "", ref par, ref ownerData);
            Assert.Equal(1, n);
            Reiniciar();
            // The package read before the restart is applied after it, which adds its one row
            // again, so caida holds 2 rows.
            Assert.Equal(DBNull.Value, kn.AS_ApplyUpdates("caida", paquete, -1, out n, ref ownerData));
            Assert.Equal(2, Sql("select * from caida").Length);
            Reiniciar();
            object datos;
            string error;
            Assert.Equal(0, kn.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            // After a restart, the login itself is expected to return 0 but with a non-empty error
            // text.
            Assert.NotEmpty(error);
            kn.Set_Appserver("localhost", puerto.ToString());
            Login("ana");
            Reiniciar();
            // After a new Set_Appserver and login, a restart followed by BuscarFechaServidor is
            // expected to fail with the idle-timeout text instead of reconnecting.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => kn.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void ReloginFallido_EsCOMExceptionConElTextoDelLogin()
        {
            Login("");
            Reiniciar();
            // The reconnect repeats the stored login, which is the empty user here. The test
            // expects that login's error text as the COMException message.
            Assert.Equal("Usuario no valido", Assert.Throws<COMException>(() => Sql("select 1")).Message);
        }

        [Fact]
        public void AS_GetRecords_Y_Generic_NormalizanLosParametros()
        {
            Login("ana");
            Sql("create table norm (id integer)");
            Sql("insert into norm values (1), (2)");
            int n;
            object par = 2;
            // par=2 is bound as @p1, which matches only the row with id 2. After the call, par is
            // expected to read "".
            kn.AS_GetRecords("norm", -1, out n, 0, "select * from norm where id = @p1", ref par, ref ownerData);
            Assert.Equal(1, n);
            Assert.Equal("", par);
            par = DBNull.Value;
            // DBNull.Value is expected to reach the server as an empty string. '' = '' is then
            // true for both rows, so n is 2.
            kn.AS_GetRecords("norm", -1, out n, 0, "select * from norm where @p1 = ''", ref par, ref ownerData);
            Assert.Equal(2, n);
            Assert.Equal("", par);
            object datos;
            // DBNull.Value is expected to become one empty value. Generic counts 1, and the echo
            // ends in ": " with nothing after it.
            Assert.Equal(1, kn.Generic(DBNull.Value, out datos));
            Assert.Equal("Generic ana : ", ((object[])datos)[0]);
        }
    }
}
