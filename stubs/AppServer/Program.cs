// Stand-in for the back end app server: hosts IKFdBanprWCF on net.tcp://localhost:PORT/IKFdBanprWCF
// and answers every operation from one in-memory SQLite database shared by all sessions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;
using KFdBanprBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Program : IKFdBanprWCF
    {
        static SqliteConnection Db;
        string usuario;

        static void Main(string[] args)
        {
            Db = new SqliteConnection("Data Source=:memory:");
            Db.Open();
            int filas;
            Ejecutar("CREATE TABLE SALIDAS (PROGRAMA, FECHA); CREATE TABLE EMPRESAS (USUARIO, EMPRESA);" +
                     " CREATE TABLE RMT (VALOR); CREATE TABLE PROGRAMAS (CODIGO, RUTA)", new object[0], -1, out filas);
            ServiceHost host = new ServiceHost(typeof(Program));
            // Serves net.tcp://localhost:PORT/IKFdBanprWCF; Mono would listen on every address for
            // the name localhost, so the endpoint names the loopback address.
            host.AddServiceEndpoint(typeof(IKFdBanprWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + args[0] + "/IKFdBanprWCF");
            host.Open();
            Console.WriteLine("AppServer listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        // Runs sql with the values bound in order to its ? parameters; answers at most max rows
        // read (all when max is -1), each as its values separated by tabs.
        static List<string> Ejecutar(string sql, IEnumerable<object> valores, int max, out int filas)
        {
            lock (Db)
                using (SqliteCommand cmd = new SqliteCommand(sql, Db))
                {
                    foreach (object valor in valores)
                        cmd.Parameters.Add(new SqliteParameter { Value = valor });
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        List<string> lineas = new List<string>();
                        while ((max < 0 || lineas.Count < max) && reader.Read())
                        {
                            object[] campos = new object[reader.FieldCount];
                            reader.GetValues(campos);
                            lineas.Add(string.Join("\t", campos));
                        }
                        filas = reader.FieldCount > 0 ? lineas.Count : reader.RecordsAffected;
                        return lineas;
                    }
                }
        }

        void Sesion()
        {
            if (usuario == null)
                throw new FaultException("Sesion sin ingreso: llame primero a ProgramLogin");
        }

        List<string> Ejecutar(string sql, params object[] valores)
        {
            Sesion();
            int filas;
            return Ejecutar(sql, valores, -1, out filas);
        }

        static string Tabla(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "Usuario vacio";
                return 1;
            }
            usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { usuario, DateTime.Now };
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pStError = "";
            try
            {
                int filas;
                pDataOUT = Ejecutar(Convert.ToString(pDataIN[0]), pDataIN.Skip(1), -1, out filas).ToArray<object>();
                return filas;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return -1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            List<string> lineas = CommandText == ""
                ? Ejecutar("SELECT * FROM " + Tabla(ProviderName), new object[0], Count, out RecsOut)
                : Ejecutar(CommandText, Params, Count, out RecsOut);
            RecsOut = lineas.Count;
            return string.Join("\n", lineas);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Ejecutar(CommandText, Params == null ? new object[0] : new object[] { Params });
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<string> errores = new List<string>();
            foreach (string linea in Convert.ToString(Delta).Split('\n'))
            {
                string[] valores = linea.Split('\t');
                try
                {
                    Ejecutar("INSERT INTO " + Tabla(ProviderName) + " VALUES (" + string.Join(",", valores.Select(v => "?")) + ")", valores);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return ErrorCount == 0 ? null : string.Join("\n", errores);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Ejecutar("SELECT name FROM sqlite_master WHERE type = 'table'"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join(",", Ejecutar("SELECT name FROM pragma_table_info(?)", ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Ejecutar("SELECT * FROM " + Tabla(ProviderName)).FirstOrDefault(l => l.Split('\t')[0] == Convert.ToString(Row));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return string.Join("\t", Data);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecutar("INSERT INTO SALIDAS VALUES (?, ?)", pStCodProg, DateTime.Now);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Ejecutar("INSERT INTO EMPRESAS VALUES (?, ?)", usuario, pDataIN[0]);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            foreach (object valor in pDataIN)
                Ejecutar("INSERT INTO RMT VALUES (?)", valor);
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(Ejecutar("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", p).FirstOrDefault() ?? "")).ToArray();
        }
    }
}
