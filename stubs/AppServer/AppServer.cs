// Stand-in for the application server, which can't be had here: it hosts the IKNmPasalWCF contract
// on net.tcp and computes each reply from the call's input and from an in-memory SQLite database
// shared by all sessions. It is no rebuild of the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmPasalBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    // Mono sends a FaultException's own text only with exception details in faults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmPasalWCF
    {
        private static readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");

        private string usuario;
        private object empresa;

        public static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]));
            Console.WriteLine("AppServer escuchando en el puerto " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Hosts the service at net.tcp://localhost:PORT/IKNmPasalWCF, the address that
        /// ServiceWrapper builds for host localhost and that port.
        /// </summary>
        public static ServiceHost Abrir(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServer));
            ObjectArrayKnownType.Apply(host.AddServiceEndpoint(typeof(IKNmPasalWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/" + typeof(IKNmPasalWCF).Name).Contract);
            host.Open();
            return host;
        }

        static AppServer()
        {
            Db.Open();
            Ejecutar("create table salidas (usuario, empresa, programa)", new object[0]);
        }

        /// <summary>
        /// Runs sql with valores bound as @p1, @p2, ... and returns its rows, each an object[], or,
        /// for a statement with no result set, the number of rows it changed.
        /// </summary>
        private static object[] Ejecutar(string sql, object[] valores)
        {
            lock (Db)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, Db))
                {
                    for (int i = 0; i < valores.Length; i++)
                    {
                        cmd.Parameters.AddWithValue("@p" + (i + 1), valores[i]);
                    }
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        List<object> filas = new List<object>();
                        while (reader.Read())
                        {
                            object[] fila = new object[reader.FieldCount];
                            for (int i = 0; i < fila.Length; i++)
                            {
                                fila[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                            }
                            filas.Add(fila);
                        }
                        return reader.FieldCount == 0 ? new object[] { reader.RecordsAffected } : filas.ToArray();
                    }
                }
            }
        }

        private static object[] Valores(object Params)
        {
            return Params as object[] ?? new object[] { Params };
        }

        private static object[] PrimeraColumna(object[] filas)
        {
            return filas.Select(fila => ((object[])fila)[0]).ToArray();
        }

        private static string Tabla(string ProviderName)
        {
            return "\"" + ProviderName.Replace("\"", "\"\"") + "\"";
        }

        private void ExigirLogin()
        {
            if (usuario == null)
            {
                throw new FaultException("No hay un inicio de sesión válido: ejecute ProgramLogin primero");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (pDataIN.Length < 2 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pStError = "El usuario y la contraseña son obligatorios";
                return 1;
            }
            usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            ExigirLogin();
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ExigirLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ExigirLogin();
            empresa = pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ExigirLogin();
            Ejecutar("insert into salidas (usuario, empresa, programa) values (@p1, @p2, @p3)", new object[] { usuario, empresa, pStCodProg });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ExigirLogin();
            pDataOUT = pArrPrograma.Select(programa => (object)(programa + ".exe " + pStParams + " " + pStTipUsua + " " + pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ExigirLogin();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ExigirLogin();
            pDataOUT = null;
            pStError = "";
            try
            {
                pDataOUT = Ejecutar((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                return 0;
            }
            catch (SqliteException Ex)
            {
                pStError = Ex.Message;
                return 1;
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ExigirLogin();
            Ejecutar(CommandText, Valores(Params));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ExigirLogin();
            object[] filas = Ejecutar(CommandText == "" ? "select * from " + Tabla(ProviderName) : CommandText, Params);
            if (Count != -1)
            {
                filas = filas.Take(Count).ToArray();
            }
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ExigirLogin();
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    string marcas = string.Join(", ", fila.Select((valor, i) => "@p" + (i + 1)));
                    Ejecutar("insert into " + Tabla(ProviderName) + " values (" + marcas + ")", fila);
                }
                catch (SqliteException Ex)
                {
                    errores.Add(Ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetProviderNames()
        {
            ExigirLogin();
            return PrimeraColumna(Ejecutar("select name from sqlite_master where type = 'table'", new object[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ExigirLogin();
            return PrimeraColumna(Ejecutar("select name from pragma_table_info(@p1)", new object[] { ProviderName }));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ExigirLogin();
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ExigirLogin();
            return Data;
        }
    }
}
