// Stand-in for the application server behind IKNmRictsWCF: each operation works on one in-memory
// SQLite database, seeded from datos.sql.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmRictsBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmRictsWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmRictsWCF : IKNmRictsWCF
    {
        private static SqliteConnection db;
        private string usuario;
        private object empresa;

        public static ServiceHost Abrir(int puerto)
        {
            if (db == null)
            {
                db = new SqliteConnection("Data Source=:memory:");
                db.Open();
                Comando(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.sql"))).ExecuteNonQuery();
            }
            ServiceHost host = new ServiceHost(typeof(KNmRictsWCF), new Uri("net.tcp://localhost:" + puerto + "/"));
            host.AddServiceEndpoint(typeof(IKNmRictsWCF), new NetTcpBinding(), "KNmRictsWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Abrir(args.Length > 0 ? int.Parse(args[0]) : 8741);
            Console.WriteLine(host.Description.Endpoints[0].Address);
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            host.Close();
        }

        private static SqliteCommand Comando(string sql, params object[] valores)
        {
            SqliteCommand cmd = new SqliteCommand(sql, db);
            foreach (object valor in valores)
                cmd.Parameters.Add(new SqliteParameter { Value = valor });
            return cmd;
        }

        private static string Tabla(string ProviderName)
        {
            return "SELECT * FROM \"" + ProviderName + "\"";
        }

        private static DataTable Leer(string nombre, SqliteCommand cmd, int Count)
        {
            DataTable tabla = new DataTable(nombre);
            new SqliteDataAdapter(cmd).Fill(tabla);
            while (Count >= 0 && tabla.Rows.Count > Count)
                tabla.Rows.RemoveAt(Count);
            return tabla;
        }

        private static string Paquete(DataTable tabla)
        {
            StringWriter texto = new StringWriter();
            tabla.WriteXml(texto, XmlWriteMode.WriteSchema);
            return texto.ToString();
        }

        private void Sesion()
        {
            if (usuario == null)
                throw new FaultException("El usuario debe ingresar al sistema primero");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            DataTable tabla = new DataTable(ProviderName);
            SqliteDataAdapter adaptador = new SqliteDataAdapter(Comando(Tabla(ProviderName)));
            adaptador.FillSchema(tabla, SchemaType.Source);
            tabla.ReadXml(new StringReader((string)Delta));
            new SqliteCommandBuilder(adaptador);
            adaptador.ContinueUpdateOnError = true;
            adaptador.Update(tabla);
            DataRow[] rechazadas = tabla.GetErrors();
            ErrorCount = rechazadas.Length;
            return ErrorCount == 0 ? null : string.Join("\n", rechazadas.Select(fila => fila.RowError));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            DataTable tabla = Leer(ProviderName, Comando(CommandText == "" ? Tabla(ProviderName) : CommandText, Params), Count);
            RecsOut = tabla.Rows.Count;
            return Paquete(tabla);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Comando((string)Data[0], Data.Skip(1).ToArray()).ExecuteScalar();
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            DataTable tablas = new DataTable();
            new SqliteDataAdapter(Comando("SELECT name FROM sqlite_master WHERE type = ? ORDER BY name", "table")).Fill(tablas);
            return string.Join(",", tablas.Rows.Cast<DataRow>().Select(fila => fila[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            DataTable tabla = new DataTable();
            new SqliteDataAdapter(Comando(Tabla(ProviderName))).FillSchema(tabla, SchemaType.Source);
            return string.Join(",", tabla.Columns.Cast<DataColumn>().Select(columna => columna.ColumnName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Paquete(Leer(ProviderName, Comando(Tabla(ProviderName) + " WHERE rowid = ?", Row), -1));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Comando(CommandText, Params).ExecuteNonQuery();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object nombre = Comando("SELECT NOM_USUA FROM USUARIOS WHERE COD_USUA = ? AND CLA_USUA = ?", pDataIN[0], pDataIN[1]).ExecuteScalar();
            pDataOUT = null;
            pStError = "";
            if (nombre == null)
            {
                pStError = "El usuario o la clave no son validos";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario, nombre };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Comando("INSERT INTO SALIDAS VALUES (?, ?, ?)", usuario, pStCodProg, DateTime.Now).ExecuteNonQuery();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(programa =>
            {
                object ruta = Comando("SELECT RUT_PROG FROM PROGRAMAS WHERE COD_PROG = ?", programa).ExecuteScalar();
                return (object)(ruta == null ? "" : ruta + " " + pStParams);
            }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            Comando("INSERT INTO RMT VALUES (?, ?, ?)", usuario, empresa, string.Join(",", pDataIN)).ExecuteNonQuery();
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = null;
            pStError = "";
            try
            {
                pDataOUT = new object[] { Paquete(Leer("EjecutarSQL", Comando((string)pDataIN[0], pDataIN.Skip(1).ToArray()), -1)) };
                return 0;
            }
            catch (SqliteException exc)
            {
                pStError = exc.Message;
                return 1;
            }
        }
    }
}
