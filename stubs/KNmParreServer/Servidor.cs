// Stand-in for the application server behind IKNmParreWCF, not the real one: it keeps its data in
// an SQLite database, each table a provider, so that KNmParre's calls can run here.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using KactusDiscovery;
using KNmParreBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmParreServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKNmParreWCF
    {
        static string baseDatos;
        static Dictionary<string, string> claves;

        /// <summary>
        /// The user logged in on this session, null until ProgramLogin succeeds.
        /// </summary>
        string usuario;

        static void Main(string[] args)
        {
            ServiceHost host = Abrir(args[0], args[1], args.Skip(2));
            Console.WriteLine("KNmParreServer escuchando en " + host.Description.Endpoints[0].Address);
            Console.ReadLine();
            host.Close();
        }

        /// <summary>
        /// Opens the host at net.tcp://localhost:{puerto}/IKNmParreWCF on the database file given,
        /// with the users given as user:password.
        /// </summary>
        public static ServiceHost Abrir(string puerto, string archivo, IEnumerable<string> usuarios)
        {
            baseDatos = archivo;
            claves = usuarios.Select(u => u.Split(new[] { ':' }, 2)).ToDictionary(u => u[0], u => u[1]);
            var host = new ServiceHost(typeof(Servidor));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmParreWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/IKNmParreWCF");
            KnownTypesBehavior.Apply(endpoint);
            host.Open();
            return host;
        }

        void Sesion()
        {
            if (usuario == null)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        static SqliteConnection Conectar()
        {
            var conexion = new SqliteConnection("Data Source=" + baseDatos);
            conexion.Open();
            return conexion;
        }

        /// <summary>
        /// Runs the work of an AS_* operation on the database, an SQLite error becoming a fault.
        /// </summary>
        T Proveer<T>(Func<SqliteConnection, T> trabajo)
        {
            Sesion();
            try
            {
                using (var conexion = Conectar())
                {
                    return trabajo(conexion);
                }
            }
            catch (SqliteException ex)
            {
                throw new FaultException(ex.Message);
            }
        }

        static SqliteCommand Comando(SqliteConnection conexion, string sql, params object[] valores)
        {
            var comando = new SqliteCommand(sql, conexion);
            foreach (object valor in valores)
            {
                comando.Parameters.Add(new SqliteParameter { Value = valor });
            }
            return comando;
        }

        /// <summary>
        /// The values for a statement's ? parameters: an object[] of them or one value; "" or null
        /// (also { "" }, which KNmParre sends for DBNull) means none.
        /// </summary>
        static object[] Valores(object parametros)
        {
            var valores = parametros as object[] ?? new[] { parametros };
            return valores.Length == 1 && (valores[0] == null || "".Equals(valores[0])) ? new object[0] : valores;
        }

        static string Nombre(string identificador)
        {
            return "\"" + identificador.Replace("\"", "\"\"") + "\"";
        }

        static string Select(string tabla)
        {
            return "SELECT * FROM " + Nombre(tabla);
        }

        static string[] Columnas(SqliteConnection conexion, string tabla)
        {
            using (var lector = Comando(conexion, Select(tabla)).ExecuteReader(CommandBehavior.SchemaOnly))
            {
                return Enumerable.Range(0, lector.FieldCount).Select(lector.GetName).ToArray();
            }
        }

        /// <summary>
        /// The data packet: the rows of the command, at most count of them (-1: all), in a table
        /// named tabla of a DataSet, written as XML with its schema.
        /// </summary>
        static string Paquete(SqliteCommand comando, string tabla, int count, out int recsOut)
        {
            var datos = new DataSet();
            var adaptador = new SqliteDataAdapter(comando);
            if (count == 0)
            {
                adaptador.FillSchema(datos, SchemaType.Source, tabla);
            }
            else
            {
                adaptador.Fill(datos, 0, Math.Max(count, 0), tabla);
            }
            recsOut = datos.Tables[tabla].Rows.Count;
            var escritor = new StringWriter();
            datos.WriteXml(escritor, XmlWriteMode.WriteSchema);
            return escritor.ToString();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string clave;
            if (pDataIN.Length > 1 && pDataIN[0] is string && claves.TryGetValue((string)pDataIN[0], out clave) && clave.Equals(pDataIN[1]))
            {
                usuario = (string)pDataIN[0];
                pDataOUT = new object[] { usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            try
            {
                var filas = new List<object>();
                using (var conexion = Conectar())
                using (var lector = Comando(conexion, (string)pDataIN[0], pDataIN.Skip(1).ToArray()).ExecuteReader())
                {
                    while (lector.Read())
                    {
                        var fila = new object[lector.FieldCount];
                        lector.GetValues(fila);
                        filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                    }
                }
                pDataOUT = filas.ToArray();
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            return Proveer(conexion =>
            {
                var nombres = new List<string>();
                using (var lector = Comando(conexion, "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").ExecuteReader())
                {
                    while (lector.Read())
                    {
                        nombres.Add(lector.GetString(0));
                    }
                }
                return string.Join(",", nombres);
            });
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string sql = CommandText != "" ? CommandText : Select(ProviderName);
            object[] valores = CommandText != "" ? Valores(Params) : new object[0];
            int recs = 0;
            object res = Proveer(conexion => Paquete(Comando(conexion, sql, valores), ProviderName, Count, out recs));
            RecsOut = recs;
            return res;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            DataRow[] errores = Proveer(conexion =>
            {
                var adaptador = new SqliteDataAdapter(Select(ProviderName), conexion);
                new SqliteCommandBuilder(adaptador);
                adaptador.ContinueUpdateOnError = true;
                var datos = new DataSet();
                adaptador.FillSchema(datos, SchemaType.Source, ProviderName);
                // Inserted rows carry no key yet.
                datos.EnforceConstraints = false;
                datos.ReadXml(new StringReader((string)Delta), XmlReadMode.DiffGram);
                adaptador.Update(datos, ProviderName);
                return datos.Tables[ProviderName].GetErrors();
            });
            ErrorCount = errores.Length;
            if (ErrorCount == 0)
            {
                return null;
            }
            return string.Join("\n", errores.Select(f => f.RowError));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Proveer(conexion => Columnas(conexion, ProviderName).Cast<object>().ToArray());
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            int recs;
            return Proveer(conexion => Paquete(Comando(conexion,
                Select(ProviderName) + " WHERE " + Nombre(Columnas(conexion, ProviderName)[0]) + " = ?", Row),
                ProviderName, -1, out recs));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Data;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] valores = Valores(Params);
            Proveer(conexion => Comando(conexion, CommandText, valores).ExecuteNonQuery());
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Console.WriteLine("ActualizarSalidas " + usuario + " " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            string carpeta = Path.GetDirectoryName(typeof(Servidor).Assembly.Location);
            pDataOUT = pArrPrograma.Select(p => (object)Path.Combine(carpeta, p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            Console.WriteLine("GenerarRMT " + usuario + " " + string.Join(" ", pDataIN));
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            Console.WriteLine("AsignaEmpresa " + usuario + " " + pDataIN[0]);
        }
    }
}
