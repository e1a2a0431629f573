using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmRictsBD.Tests
{
    /// <summary>
    /// Each test drives KNmRicts against the stand-in server, opened on its own port in this process.
    /// </summary>
    public class KNmRictsTests : IDisposable
    {
        /// <summary>
        /// One port for every test. This works because xUnit runs the tests of one class one after
        /// another, and Dispose frees the port for the next instance.
        /// </summary>
        private const int Puerto = 8751;
        /// <summary>
        /// Abrir seeds the in-memory database only on its first call. Rows written by one test
        /// therefore stay for later tests and survive Reiniciar.
        /// </summary>
        private ServiceHost host = KNmRictsWCF.KNmRictsWCF.Abrir(Puerto);
        private readonly KNmRicts knmricts = new KNmRicts();

        public KNmRictsTests()
        {
            knmricts.Set_Appserver("localhost:" + Puerto, "KNmRictsWCF");
        }

        public void Dispose()
        {
            // In Dispose_CierraElCanal the client is already disposed, so this second Dispose must
            // not throw.
            knmricts.Dispose();
            host.Close();
        }

        /// <summary>
        /// Fails the test on any nonzero return. It hands back pDataOUT, which the stub fills as {
        /// user code, user name }.
        /// </summary>
        private object[] Ingresar(string usuario = "ADMIN", string clave = "clave")
        {
            object datos;
            string error;
            Assert.Equal(0, knmricts.ProgramLogin(new object[] { usuario, clave }, out datos, out error));
            return (object[])datos;
        }

        /// <summary>
        /// Reopens the host on the same port. The per-session server object, and the login it held,
        /// is lost, while the database is kept.
        /// </summary>
        private void Reiniciar()
        {
            host.Close();
            host = KNmRictsWCF.KNmRictsWCF.Abrir(Puerto);
        }

        /// <summary>
        /// Packets are written with their schema, so ReadXml into an empty table rebuilds both the
        /// columns and the rows.
        /// </summary>
        private static DataTable Tabla(object paquete)
        {
            DataTable tabla = new DataTable();
            tabla.ReadXml(new StringReader((string)paquete));
            return tabla;
        }

        /// <summary>
        /// Always reads EMPLEADOS and requires OwnerData to come back exactly as passed in.
        /// </summary>
        private DataTable Registros(int Count, string CommandText, ref object Params, out int RecsOut)
        {
            object propietario = "dueno";
            DataTable tabla = Tabla(knmricts.AS_GetRecords("EMPLEADOS", Count, out RecsOut, 0, CommandText, ref Params, ref propietario));
            Assert.Equal("dueno", propietario);
            return tabla;
        }

        /// <summary>
        /// Params is a lone string here, which must reach the server as the single value for the ?
        /// placeholder.
        /// </summary>
        private DataTable Empresa(string empresa)
        {
            object parametros = empresa;
            int recsOut;
            return Registros(-1, "SELECT * FROM EMPLEADOS WHERE COD_EMPR = ?", ref parametros, out recsOut);
        }

        /// <summary>
        /// Data is built as { sql, values... }. The stub runs Data[0] with the rest as parameters
        /// and returns the scalar, so the provider name passed is ignored.
        /// </summary>
        private object Valor(string sql, params object[] valores)
        {
            object[] datos = new object[valores.Length + 1];
            datos[0] = sql;
            valores.CopyTo(datos, 1);
            return knmricts.AS_DataRequest("SALIDAS", datos);
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElTextoDelServidor()
        {
            object datos;
            string error;
            // A wrong password returns 1 with the server's text in pStError, rather than throwing.
            Assert.Equal(1, knmricts.ProgramLogin(new object[] { "ADMIN", "mala" }, out datos, out error));
            Assert.Contains("clave no son validos", error);
            Assert.Equal(new object[] { "ADMIN", "Administrador" }, Ingresar());
        }

        [Fact]
        public void SinIngresar_LaLlamadaLevantaElTextoDelServidor()
        {
            // The stub raises a FaultException when no user has logged in; the client must surface
            // its message as a COMException.
            COMException exc = Assert.Throws<COMException>(() => knmricts.AS_GetProviderNames());
            Assert.Contains("debe ingresar", exc.Message);
        }

        [Fact]
        public void AS_GetProviderNames_NombraLasTablas()
        {
            Ingresar();
            // The stub lists sqlite_master tables ordered by name and joined with commas.
            Assert.Equal("EMPLEADOS,PROGRAMAS,RMT,SALIDAS,USUARIOS", knmricts.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords_AplicaCountParamsYLosLimpia()
        {
            Ingresar();
            object parametros = DBNull.Value;
            int recsOut;
            // The stub drops rows past Count, so at most two come back, and RecsOut reports the
            // number kept.
            Assert.Equal(2, Registros(2, "", ref parametros, out recsOut).Rows.Count);
            Assert.Equal(2, recsOut);
            // Params went in as DBNull and is expected back as an empty string.
            Assert.Equal("", parametros);
            DataTable tabla = Empresa("02");
            Assert.Equal("Marta Ruiz", ((DataRow)Assert.Single(tabla.Rows))["NOM_EMPL"]);
        }

        [Fact]
        public void AS_ApplyUpdates_AplicaElDeltaOCuentaLosRechazos()
        {
            Ingresar();
            object parametros = DBNull.Value;
            object propietario = null;
            int recsOut, errores;
            // Count 0 gives an empty table that still carries the EMPLEADOS columns. Rows.Add
            // fills them in order COD_EMPL, NOM_EMPL, COD_EMPR.
            DataTable tabla = Registros(0, "", ref parametros, out recsOut);
            tabla.Rows.Add(10, "Nuevo", "03");
            // The stub returns null when no row fails, which reaches the test as DBNull.
            Assert.Equal(DBNull.Value, knmricts.AS_ApplyUpdates("EMPLEADOS", Delta(tabla), 0, out errores, ref propietario));
            // Marks row 10 unchanged, so the next delta holds only its rename to Cambiado and the
            // new row 11. Company 03 then reads back Cambiado and Otro.
            tabla.AcceptChanges();
            tabla.Rows[0]["NOM_EMPL"] = "Cambiado";
            tabla.Rows.Add(11, "Otro", "03");
            Assert.Equal(DBNull.Value, knmricts.AS_ApplyUpdates("EMPLEADOS", Delta(tabla), 0, out errores, ref propietario));
            Assert.Equal(0, errores);
            DataTable leida = Empresa("03");
            Assert.Equal(new object[] { "Cambiado", "Otro" }, new[] { leida.Rows[0]["NOM_EMPL"], leida.Rows[1]["NOM_EMPL"] });

            tabla.AcceptChanges();
            // COD_EMPL 1 is expected to clash with a seeded row. The stub keeps going past it,
            // counts it in ErrorCount and returns the row errors as a string.
            tabla.Rows.Add(1, "Repetido", "03");
            Assert.IsType<string>(knmricts.AS_ApplyUpdates("EMPLEADOS", Delta(tabla), 0, out errores, ref propietario));
            Assert.Equal(1, errores);
        }

        /// <summary>
        /// GetChanges keeps only rows with pending changes and returns null when there are none, so
        /// callers must change something first. The DiffGram carries each row's state for the
        /// server's Update.
        /// </summary>
        private static string Delta(DataTable tabla)
        {
            StringWriter texto = new StringWriter();
            tabla.GetChanges().WriteXml(texto, XmlWriteMode.DiffGram);
            return texto.ToString();
        }

        [Fact]
        public void LlamadasDelProveedor_DevuelvenLoQueElServidorCalcula()
        {
            Ingresar();
            object parametros = "EJECUTAR";
            object propietario = null;
            // Params is a single value here, bound to the INSERT's one placeholder.
            knmricts.AS_Execute("SALIDAS", "INSERT INTO SALIDAS (COD_PROG) VALUES (?)", ref parametros, ref propietario);
            // SQLite returns COUNT(*) as a 64-bit integer, hence 1L.
            Assert.Equal(1L, Valor("SELECT COUNT(*) FROM SALIDAS WHERE COD_PROG = ?", "EJECUTAR"));
            Assert.Equal("COD_EMPL,NOM_EMPL,COD_EMPR", knmricts.AS_GetParams("EMPLEADOS", ref propietario));
            // The stub matches Row against SQLite's rowid.
            Assert.Equal("Luis Gomez", Tabla(knmricts.AS_RowRequest("EMPLEADOS", 2, 0, ref propietario)).Rows[0]["NOM_EMPL"]);
        }

        [Fact]
        public void Generic_YGenerarRMT_LlevanElUsuarioYLaEmpresa()
        {
            Ingresar();
            knmricts.AsignaEmpresa(new object[] { "07" });
            object datos;
            // Generic returns the input count and gives { user, company } followed by the inputs.
            Assert.Equal(2, knmricts.Generic(new object[] { "a", 5 }, out datos));
            Assert.Equal(new object[] { "ADMIN", "07", "a", 5 }, datos);
            Assert.Equal(0, knmricts.GenerarRMT(new object[] { "x", "y" }));
            // GenerarRMT stores the inputs joined by commas, keyed by user and company.
            Assert.Equal("x,y", Valor("SELECT DAT_RMT FROM RMT WHERE COD_USUA = ? AND COD_EMPR = ?", "ADMIN", "07"));
        }

        [Fact]
        public void LlamadasDelPrograma_FechaSalidasYRutas()
        {
            Ingresar();
            // Server and test share a clock, so one minute either way is enough.
            Assert.InRange(knmricts.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            knmricts.ActualizarSalidas("SALIR");
            Assert.Equal("ADMIN", Valor("SELECT COD_USUA FROM SALIDAS WHERE COD_PROG = ?", "SALIR"));
            object rutas;
            knmricts.BuscarPathProgramaArreglo(new object[] { "NOMINA", "NADA" }, "-p", "A", "ADMIN", out rutas);
            // A known program code gives its path, a space and the params. An unknown code gives
            // an empty string.
            Assert.Equal(new object[] { "programas/Nomina.exe -p", "" }, rutas);
        }

        [Fact]
        public void EjecutarSQL_DevuelveElPaqueteOElErrorDeSQLite()
        {
            Ingresar();
            object datos;
            string error;
            Assert.Equal(0, knmricts.EjecutarSQL(new object[] { "SELECT NOM_EMPL FROM EMPLEADOS WHERE COD_EMPL = ?", 3 }, out datos, out error));
            Assert.Equal("Marta Ruiz", Tabla(((object[])datos)[0]).Rows[0][0]);
            // A SQLite syntax error comes back as 1 plus the message, not as a fault.
            Assert.Equal(1, knmricts.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void TrasPerderLaConexion_ReconectaEIngresaDeNuevo()
        {
            Ingresar();
            // The restart drops the server session, yet the next call must succeed. The client has
            // to log in again with the credentials it stored and then retry.
            Reiniciar();
            object parametros = DBNull.Value;
            int recsOut;
            Registros(2, "", ref parametros, out recsOut);
            Assert.Equal(2, recsOut);
            Reiniciar();
            object datos;
            string error;
            Assert.Equal(0, knmricts.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
        }

        [Fact]
        public void TrasPerderLaConexion_UnIngresoRechazadoLevantaElTexto()
        {
            Ingresar();
            object parametros = "PRUEBA";
            object propietario = null;
            // The one parameter fills code, password and name, so PRUEBA can log in with PRUEBA.
            knmricts.AS_Execute("USUARIOS", "INSERT INTO USUARIOS SELECT x, x, x FROM (SELECT ? AS x)", ref parametros, ref propietario);
            Ingresar("PRUEBA", "PRUEBA");
            // The password becomes PRUEBAPRUEBA while the session is still open. The stored
            // credentials then fail after the restart.
            knmricts.AS_Execute("USUARIOS", "UPDATE USUARIOS SET CLA_USUA = CLA_USUA || COD_USUA WHERE COD_USUA = ?", ref parametros, ref propietario);
            Reiniciar();
            int recsOut;
            // The automatic re-login is refused, and its text must arrive as a COMException.
            COMException exc = Assert.Throws<COMException>(() => Registros(-1, "", ref parametros, out recsOut));
            Assert.Contains("clave no son validos", exc.Message);
        }

        [Fact]
        public void Dispose_CierraElCanalYSinServidorNoHaceNada()
        {
            Ingresar();
            knmricts.Dispose();
            // After Dispose, calls must fail with a COMException that mentions Disposed.
            Assert.Contains("Disposed", Assert.Throws<COMException>(() => knmricts.AS_GetProviderNames()).Message);
            // A client never given a server must still dispose without error.
            new KNmRicts().Dispose();
        }
    }
}
