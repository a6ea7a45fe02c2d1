/*
 * Runs KNmPasal against AppServer hosted in the same process over net.tcp, with a new port, host
 * and client for each test, since xUnit builds a fresh instance of the class per test and disposes
 * it afterwards. All tests but the login test and the no-session test sign in first through Login.
 * AppServer keeps its SQLite database in a static field, so tables outlive a host restart and are
 * shared by every test of a run; this is why each test creates its own table names. The tests
 * check return values and also check that server faults, time-outs and lost sessions reach the
 * caller as COMException.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmPasalBD.Tests
{
    /// <summary>
    /// Each test hosts the stand-in application server on its own loopback port and drives
    /// KNmPasal as its client does: Set_Appserver, ProgramLogin, then the calls.
    /// </summary>
    public class KNmPasalTests : IDisposable
    {
        /// <summary>
        /// Chosen once in the constructor and kept, so Reiniciar can open the new host at the
        /// address the client already points to.
        /// </summary>
        private readonly int port;
        private ServiceHost host;
        private readonly KNmPasal pasal = new KNmPasal();

        public KNmPasalTests()
        {
            // Binding to port 0 lets the system pick a free loopback port; the listener is stopped
            // at once so the server host can take that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            port = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = AppServer.AppServer.Abrir(port);
            pasal.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            pasal.Dispose();
            host.Close();
        }

        private void Login()
        {
            object datos;
            string error;
            // AppServer's ProgramLogin only checks that the user and the password are non-empty.
            Assert.Equal(0, pasal.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
        }

        private void Reiniciar()
        {
            // Closing the host ends its sessions, and the new host's instances start without a
            // logged-in user, so the client's old channel has nothing to talk to.
            host.Close();
            host = AppServer.AppServer.Abrir(port);
        }

        private object[] Sql(params object[] entrada)
        {
            object datos;
            string error;
            Assert.Equal(0, pasal.EjecutarSQL(entrada, out datos, out error));
            return (object[])datos;
        }

        /// <summary>
        /// Creates tabla with a trigger that makes each insert take longer than the channel's
        /// time-out, which is cut to 100 ms: the server completes the insert after the client has
        /// given up on it.
        /// </summary>
        private void Lento(string tabla)
        {
            // The view yields 1 to 300; the trigger's three-way cross join of it counts 300 × 300
            // × 300 = 27,000,000 rows per insert, which makes each insert slow. "if not exists"
            // lets a second call to Lento reuse the view in the shared database.
            Sql("create view if not exists serie as with recursive c(n) as (select 1 union all select n + 1 from c where n < 300) select n from c");
            Sql("create table " + tabla + " (a)");
            // After the trigger is in place, the next line reads the client's private field com by
            // reflection and gives that channel a 100 ms operation time-out.
            Sql("create trigger " + tabla + "_lento after insert on " + tabla + " begin select count(*) from serie a, serie b, serie c; end");
            ((IContextChannel)typeof(KNmPasal).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pasal)).OperationTimeout = TimeSpan.FromMilliseconds(100);
        }

        [Fact]
        public void ProgramLogin_AceptaUsuarioYRechazaClaveVacia()
        {
            object datos;
            string error;
            // An empty password gives code 1 and the server's message. The next call shows that
            // the same client can still sign in after a failed attempt, and that the reply holds
            // only the user name.
            Assert.Equal(1, pasal.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Equal("El usuario y la contraseña son obligatorios", error);
            Assert.Equal(0, pasal.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveElRelojDelServidor()
        {
            Login();
            DateTime antes = DateTime.Now;
            DateTime fecha = pasal.BuscarFechaServidor();
            // Server and test read the same clock, so the server's DateTime.Now must fall between
            // the two local readings.
            Assert.InRange(fecha, antes, DateTime.Now);
        }

        [Fact]
        public void Generic_DevuelveCodigoYRespuesta_DBNullViajaComoVacio()
        {
            Login();
            object datos;
            Assert.Equal(2, pasal.Generic(new object[] { "a", 7 }, out datos));
            Assert.Equal(new object[] { "a", 7 }, datos);
            // AppServer's Generic echoes its input and returns its length. The expected 1 and { ""
            // } therefore show that a DBNull argument arrives as a one-element array holding an
            // empty string.
            Assert.Equal(1, pasal.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void AsignaEmpresaYActualizarSalidas_GuardanLaSalida()
        {
            Login();
            // The company is kept in the server session, and ActualizarSalidas inserts a row with
            // that session's user and company. The row is read back by program code because the
            // salidas table is shared by all tests.
            pasal.AsignaEmpresa(new object[] { "EMP1" });
            pasal.ActualizarSalidas("PRG_SAL");
            Assert.Equal(new object[] { new object[] { "ana", "EMP1", "PRG_SAL" } },
                Sql("select usuario, empresa, programa from salidas where programa = @p1", "PRG_SAL"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaLineaPorPrograma()
        {
            Login();
            object datos;
            // The server builds each line as program + ".exe " + params + " " + user type + " " +
            // user code.
            pasal.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "-x", "A", "ana", out datos);
            Assert.Equal(new object[] { "NM01.exe -x A ana", "NM02.exe -x A ana" }, datos);
        }

        [Fact]
        public void GenerarRMT_DevuelveLaCuentaDelServicio()
        {
            Login();
            // AppServer's GenerarRMT returns the number of elements, 3 here.
            Assert.Equal(3, pasal.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_CreaInsertaYLee_ErrorDevuelveElMensaje()
        {
            Login();
            Sql("create table sql_prueba (a, b)");
            // An insert has no result set, so the reply is the changed-row count, 1. The select
            // then gives 2L because SQLite returns integers as long.
            Assert.Equal(new object[] { 1 }, Sql("insert into sql_prueba values (@p1, @p2)", "x", 2));
            Assert.Equal(new object[] { new object[] { "x", 2L } }, Sql("select a, b from sql_prueba"));
            object datos;
            string error;
            // A SQL error comes back as code 1 with SQLite's message, not as an exception.
            Assert.Equal(1, pasal.EjecutarSQL(new object[] { "selec 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
            Lento("sql_lento");
            // The 100 ms time-out expires while the trigger runs, so the client throws, but the
            // server still completes the insert. The following count waits on the server's lock on
            // Db until the insert is done, so it sees one row.
            Assert.Throws<COMException>(() => pasal.EjecutarSQL(new object[] { "insert into sql_lento values (1)" }, out datos, out error));
            Assert.Equal(new object[] { new object[] { 1L } }, Sql("select count(*) from sql_lento"));
        }

        [Fact]
        public void AS_GetRecords_LeeLasFilasDelProveedor()
        {
            Login();
            object parametros = new object[0];
            object owner = null;
            // AppServer's AS_Execute ignores the provider name and runs the command text with
            // parametros bound as @p1, @p2, and so on.
            pasal.AS_Execute("", "create table leer (n)", ref parametros, ref owner);
            parametros = new object[] { 1, 2, 3 };
            pasal.AS_Execute("", "insert into leer values (@p1), (@p2), (@p3)", ref parametros, ref owner);
            int recsOut;
            // With no command text, rows come from the table named by the provider. Count 2 keeps
            // the first two of the three rows and RecsOut reports 2, and the ref Params is
            // expected back as an empty string.
            object filas = pasal.AS_GetRecords("leer", 2, out recsOut, 0, null, ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, filas);
            Assert.Equal(2, recsOut);
            Assert.Equal("", parametros);
            parametros = DBNull.Value;
            // Count -1 keeps every row. DBNull params again arrive as { "" }, so @p1 is the empty
            // string.
            filas = pasal.AS_GetRecords("", -1, out recsOut, 0, "select @p1", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { "" } }, filas);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertaYCuentaLosErrores()
        {
            Login();
            Sql("create table cambios (a, b)");
            int errores;
            object owner = null;
            // When no row fails the server returns null, which the client is expected to return as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, pasal.AS_ApplyUpdates("cambios", new object[] { new object[] { "x", 1 }, new object[] { "y", 2 } }, 0, out errores, ref owner));
            Assert.Equal(0, errores);
            // Each Delta row is inserted separately. Only the one-value row fails against two
            // columns, so ErrorCount is 1 with one message and the table holds x, y and z.
            object resultado = pasal.AS_ApplyUpdates("cambios", new object[] { new object[] { "z", 3 }, new object[] { "sobra" } }, 0, out errores, ref owner);
            Assert.Equal(1, errores);
            Assert.Single((object[])resultado);
            Assert.Equal(new object[] { new object[] { 3L } }, Sql("select count(*) from cambios"));
            Lento("cambios_lento");
            // As in the EjecutarSQL test, the time-out throws while the server completes the
            // insert.
            Assert.Throws<COMException>(() => pasal.AS_ApplyUpdates("cambios_lento", new object[] { new object[] { "x" } }, 0, out errores, ref owner));
            Assert.Equal(new object[] { new object[] { 1L } }, Sql("select count(*) from cambios_lento"));
        }

        [Fact]
        public void AS_GetProviderNamesYAS_GetParams_DescribenLaTabla()
        {
            Login();
            Sql("create table proveedor (codigo, nombre)");
            object owner = null;
            // Contains rather than Equal, because tables from other tests share the database.
            Assert.Contains("proveedor", (object[])pasal.AS_GetProviderNames());
            Assert.Equal(new object[] { "codigo", "nombre" }, pasal.AS_GetParams("proveedor", ref owner));
        }

        [Fact]
        public void AS_RowRequestYAS_DataRequest_DevuelvenLaRespuesta()
        {
            Login();
            object owner = null;
            // The server echoes Row and Data; the last call shows DBNull arriving as { "" } here
            // too.
            Assert.Equal(new object[] { "fila", 1 }, pasal.AS_RowRequest("p", new object[] { "fila", 1 }, 0, ref owner));
            Assert.Equal(new object[] { "dato" }, pasal.AS_DataRequest("p", new object[] { "dato" }));
            Assert.Equal(new object[] { "" }, pasal.AS_DataRequest("p", DBNull.Value));
        }

        [Fact]
        public void TrasReiniciarElServidor_ReconectaYReintenta()
        {
            Login();
            Reiniciar();
            object datos;
            string error;
            // The first call after the restart must fail. The next EjecutarSQL must succeed
            // without the test signing in again. A new session starts with no user, so KNmPasal
            // has to reconnect and log in by itself.
            Assert.Throws<COMException>(() => pasal.EjecutarSQL(new object[] { "select 5" }, out datos, out error));
            Assert.Equal(new object[] { new object[] { 5L } }, Sql("select 5"));
            Reiniciar();
            int recsOut;
            object parametros = new object[0];
            object owner = null;
            // Unlike EjecutarSQL above, AS_GetRecords is expected to succeed on its very first
            // call after the restart.
            Assert.Equal(new object[] { new object[] { 6L } }, pasal.AS_GetRecords("", -1, out recsOut, 0, "select 6", ref parametros, ref owner));
        }

        [Fact]
        public void TrasReiniciarElServidor_GenericYAS_ExecuteFallanConCOMException()
        {
            Login();
            Reiniciar();
            object datos;
            Assert.Throws<COMException>(() => pasal.Generic(new object[] { "a" }, out datos));
            // Generic is only expected to throw. The test then re-points the client and logs in
            // itself, so the AS_Execute check starts from a working session.
            pasal.Set_Appserver("localhost", port.ToString());
            Login();
            Reiniciar();
            object parametros = new object[0];
            object owner = null;
            Assert.Throws<COMException>(() => pasal.AS_Execute("", "select 1", ref parametros, ref owner));
        }

        [Fact]
        public void SinProgramLogin_LaFallaDelServidorLlegaComoCOMException()
        {
            // No login was made, so the server's fault text is expected unchanged as the
            // COMException message.
            COMException ex = Assert.Throws<COMException>(() => pasal.BuscarFechaServidor());
            Assert.Equal("No hay un inicio de sesión válido: ejecute ProgramLogin primero", ex.Message);
        }

        [Fact]
        public void TrasDispose_LasLlamadasFallanConCOMException()
        {
            Login();
            pasal.Dispose();
            // After Dispose, any call is expected to throw COMException.
            Assert.Throws<COMException>(() => pasal.BuscarFechaServidor());
        }
    }
}
