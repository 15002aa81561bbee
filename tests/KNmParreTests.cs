using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmParreBD.Tests
{
    /// <summary>
    /// The stand-in application server, opened in this process on a free port of localhost with a
    /// new database and the user ADMIN.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public readonly string Puerto;
        /// <summary>
        /// GetTempFileName creates an empty file, which SQLite opens as an empty database; Dispose
        /// deletes it.
        /// </summary>
        public readonly string BaseDatos = Path.GetTempFileName();
        public ServiceHost Host;

        public ServidorFixture()
        {
            // Binding port 0 makes the OS choose a free port. The listener is stopped before the
            // server binds to that port.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Abrir();
        }

        /// <summary>
        /// Abrir is public so the reconnect test can reopen the server on the same port and file.
        /// Host is then replaced, so Dispose closes the latest host.
        /// </summary>
        public void Abrir()
        {
            Host = KNmParreServer.Servidor.Abrir(Puerto, BaseDatos, new[] { "ADMIN:clave" });
        }

        public void Dispose()
        {
            Host.Close();
            File.Delete(BaseDatos);
        }
    }

    public class KNmParreTests : IClassFixture<ServidorFixture>
    {
        readonly ServidorFixture servidor;

        public KNmParreTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Asserts that the login returns 0, so every test that uses this starts with a logged-in
        /// session.
        /// </summary>
        KNmParre Conectado()
        {
            var parre = new KNmParre();
            parre.Set_Appserver("localhost", servidor.Puerto);
            object salida;
            string error;
            Assert.Equal(0, parre.ProgramLogin(new object[] { "ADMIN", "clave" }, out salida, out error));
            return parre;
        }

        static object[] Sql(KNmParre parre, params object[] sqlYValores)
        {
            object filas;
            string error;
            Assert.Equal(0, parre.EjecutarSQL(sqlYValores, out filas, out error));
            return (object[])filas;
        }

        /// <summary>
        /// AcceptChanges leaves every row Unchanged, so a DiffGram written after later edits
        /// carries exactly those edits.
        /// </summary>
        static DataTable Leer(object paquete)
        {
            var datos = new DataSet();
            datos.ReadXml(new StringReader((string)paquete));
            datos.AcceptChanges();
            return datos.Tables[0];
        }

        [Fact]
        public void LlamadaAntesDeSetAppserverFallaComoCOMException()
        {
            var parre = new KNmParre();
            // No server address has been set yet, and the test expects the call to fail as a
            // COMException.
            Assert.Throws<COMException>(() => parre.BuscarFechaServidor());
        }

        [Fact]
        public void ProgramLoginAceptaLaClaveYRechazaOtra()
        {
            var parre = new KNmParre();
            parre.Set_Appserver("localhost", servidor.Puerto);
            object salida;
            string error;
            // The wrong password gives 1 and the server's message. The same client then logs in
            // with the right one, and the output holds the user name.
            Assert.Equal(1, parre.ProgramLogin(new object[] { "ADMIN", "mala" }, out salida, out error));
            Assert.Equal("Usuario o clave no válidos", error);
            Assert.Equal(0, parre.ProgramLogin(new object[] { "ADMIN", "clave" }, out salida, out error));
            Assert.Equal(new object[] { "ADMIN" }, salida);
        }

        [Fact]
        public void EjecutarSQLDevuelveLasFilasOElError()
        {
            var parre = Conectado();
            // The table names are unique because the database file is shared by all tests in this
            // class.
            Sql(parre, "CREATE TABLE sql1 (id INTEGER, nombre TEXT)");
            Sql(parre, "INSERT INTO sql1 VALUES (1, ?)", "uno");
            // SQLite returns INTEGER values as long, so the expected id is 1L.
            Assert.Equal(new object[] { new object[] { 1L, "uno" } }, Sql(parre, "SELECT id, nombre FROM sql1"));
            object filas;
            string error;
            // The misspelt statement makes SQLite fail, so EjecutarSQL returns 1 with SQLite's
            // message.
            Assert.Equal(1, parre.EjecutarSQL(new object[] { "SELEC 1" }, out filas, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void AS_GetProviderNamesListaLasTablas()
        {
            var parre = Conectado();
            Sql(parre, "CREATE TABLE nombres_a (id INTEGER)");
            Sql(parre, "CREATE TABLE nombres_b (id INTEGER)");
            // This uses Contains because tables from other tests are listed too. The server sorts
            // the names, so these two come out adjacent.
            Assert.Contains("nombres_a,nombres_b", (string)parre.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecordsDevuelveElPaquete()
        {
            var parre = Conectado();
            Sql(parre, "CREATE TABLE rec (id INTEGER, nombre TEXT)");
            Sql(parre, "INSERT INTO rec VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')");
            int recs;
            object parametros = 1;
            object owner = null;
            // Count -1 asks for every matching row. With 1 bound to the ?, ids 2 and 3 match, so
            // recs is 2.
            object paquete = parre.AS_GetRecords("rec", -1, out recs, 0, "SELECT * FROM rec WHERE id > ?", ref parametros, ref owner);
            Assert.Equal(2, recs);
            Assert.Equal("dos", Leer(paquete).Rows[0]["nombre"]);
            // The test expects Params to read "" after the call.
            Assert.Equal("", parametros);

            parametros = DBNull.Value;
            // With no command text, the whole table rec is read, which gives three rows.
            paquete = parre.AS_GetRecords("rec", -1, out recs, 0, null, ref parametros, ref owner);
            Assert.Equal(3, recs);
            Assert.Equal(3, Leer(paquete).Rows.Count);
        }

        [Fact]
        public void AS_ApplyUpdatesAplicaElDiffGram()
        {
            var parre = Conectado();
            Sql(parre, "CREATE TABLE upd (id INTEGER PRIMARY KEY, nombre TEXT)");
            Sql(parre, "INSERT INTO upd VALUES (1, 'uno'), (2, 'dos')");
            int recs;
            object parametros = DBNull.Value;
            object owner = null;
            DataTable tabla = Leer(parre.AS_GetRecords("upd", -1, out recs, 0, "", ref parametros, ref owner));
            tabla.Rows[0]["nombre"] = "UNO";
            tabla.Rows[1].Delete();
            // id is left null because SQLite assigns a value to an INTEGER PRIMARY KEY column; the
            // server turns off constraints for such rows.
            tabla.Rows.Add(null, "tres");
            var delta = new StringWriter();
            tabla.DataSet.WriteXml(delta, XmlWriteMode.DiffGram);

            int errores;
            // When no row fails, the server returns null, which the test expects to arrive as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, parre.AS_ApplyUpdates("upd", delta.ToString(), -1, out errores, ref owner));
            Assert.Equal(0, errores);
            // Row 1 is renamed, row 2 is deleted and the new row gets an id above 1, so it sorts
            // after "UNO".
            Assert.Equal(new object[] { new object[] { "UNO" }, new object[] { "tres" } }, Sql(parre, "SELECT nombre FROM upd ORDER BY id"));
        }

        [Fact]
        public void AS_GetParamsAS_RowRequestYAS_DataRequest()
        {
            var parre = Conectado();
            Sql(parre, "CREATE TABLE fila (codigo TEXT, nombre TEXT)");
            Sql(parre, "INSERT INTO fila VALUES ('A', 'uno'), ('B', 'dos')");
            object owner = null;
            // The column names come back in table order.
            Assert.Equal(new object[] { "codigo", "nombre" }, parre.AS_GetParams("fila", ref owner));
            // AS_RowRequest compares the first column, codigo, with "B", so only the row "dos"
            // matches.
            DataTable tabla = Leer(parre.AS_RowRequest("fila", "B", 0, ref owner));
            Assert.Equal(1, tabla.Rows.Count);
            Assert.Equal("dos", tabla.Rows[0]["nombre"]);
            var datos = new object[] { 1, "dos", new object[] { 3 } };
            // The nested object[] must make the round trip, which needs object[] as a known type
            // on both ends.
            Assert.Equal(datos, parre.AS_DataRequest("fila", datos));
            // A DBNull argument is expected back as an array holding one "".
            Assert.Equal(new object[] { "" }, parre.AS_DataRequest("fila", DBNull.Value));
        }

        [Fact]
        public void AS_EjecutaElComandoOFallaConElMensajeDelServidor()
        {
            var parre = Conectado();
            Sql(parre, "CREATE TABLE ejec (id INTEGER)");
            // Params holds one value, 7, for the single ? in the statement.
            object parametros = new object[] { 7 };
            object owner = null;
            parre.AS_Execute("ejec", "INSERT INTO ejec VALUES (?)", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 7L } }, Sql(parre, "SELECT id FROM ejec"));
            // The SQLite error is expected back as a COMException carrying the server's message.
            var ex = Assert.Throws<COMException>(() => parre.AS_Execute("ejec", "INSERT INTO nada VALUES (1)", ref parametros, ref owner));
            Assert.Contains("no such table: nada", ex.Message);
        }

        [Fact]
        public void GenericDevuelveSuEntrada()
        {
            var parre = Conectado();
            object salida;
            Assert.Equal(0, parre.Generic(new object[] { "a", 2 }, out salida));
            Assert.Equal(new object[] { "a", 2 }, salida);
            // As with AS_DataRequest, a DBNull input is expected back as { "" }.
            parre.Generic(DBNull.Value, out salida);
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void LosMetodosDelServidorLoAlcanzan()
        {
            var parre = Conectado();
            // Client and server run on the same machine, so the server's clock must lie within a
            // minute of the local one.
            Assert.InRange(parre.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            var consola = Console.Out;
            var salida = new StringWriter();
            // The server writes its log to the console of this same process. Output is captured
            // here and restored in finally, so a failing assertion cannot leave it redirected.
            Console.SetOut(salida);
            try
            {
                parre.ActualizarSalidas("P1");
                parre.AsignaEmpresa(new object[] { "E1" });
                Assert.Equal(2, parre.GenerarRMT(new object[] { "R1", "R2" }));
            }
            finally
            {
                Console.SetOut(consola);
            }
            Assert.Contains("ActualizarSalidas ADMIN P1", salida.ToString());
            Assert.Contains("AsignaEmpresa ADMIN E1", salida.ToString());
            Assert.Contains("GenerarRMT ADMIN R1 R2", salida.ToString());
            object rutas;
            // The server joins its own assembly folder with each name plus ".exe".
            parre.BuscarPathProgramaArreglo(new object[] { "KNm1", "KNm2" }, "", "", "", out rutas);
            Assert.Equal(2, ((object[])rutas).Length);
            Assert.EndsWith("KNm2.exe", (string)((object[])rutas)[1]);
        }

        [Fact]
        public void LlamadaSinLoginTraeElFallo()
        {
            var parre = new KNmParre();
            parre.Set_Appserver("localhost", servidor.Puerto);
            object salida;
            // Without a login, the server's session check fails with "Sesión no iniciada", and the
            // test expects that text in the COMException.
            var ex = Assert.Throws<COMException>(() => parre.Generic(new object[] { 1 }, out salida));
            Assert.Contains("Sesión no iniciada", ex.Message);
        }

        [Fact]
        public void ReconectaYVuelveAEntrarTrasPerderLaSesion()
        {
            var primero = Conectado();
            var segundo = Conectado();
            Sql(primero, "CREATE TABLE recon (id INTEGER)");
            Sql(primero, "INSERT INTO recon VALUES (5)");
            // Closing the host ends both sessions, and Abrir reopens it on the same port and
            // database.
            servidor.Host.Close();
            servidor.Abrir();
            // The test expects the first client to get its row back after the restart, and the
            // second client's Generic call to fail.
            Assert.Equal(new object[] { new object[] { 5L } }, Sql(primero, "SELECT id FROM recon"));
            object salida;
            Assert.Throws<COMException>(() => segundo.Generic(new object[] { 1 }, out salida));
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            var parre = Conectado();
            parre.Dispose();
            // After Dispose, the test expects any further call to fail as a COMException.
            Assert.Throws<COMException>(() => parre.BuscarFechaServidor());
        }
    }
}
