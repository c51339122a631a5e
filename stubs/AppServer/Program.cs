// Stand-in for the application server that KNmPlcoc calls, which can't be had here: it serves the
// contract IAppServerService over net.tcp, with its data in one SQLite database in memory.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPlcocBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var host = Abrir(args.Length > 0 ? int.Parse(args[0]) : 8090);
            Console.WriteLine("AppServer escuchando en " + host.BaseAddresses[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(int puerto)
        {
            var host = new ServiceHost(typeof(AppServerService), new Uri("net.tcp://localhost:" + puerto + "/KNmPlcocWCF"));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "");
            host.Open();
            return host;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        private static readonly SqliteConnection bd = Conectar();
        private string usuario;
        private string empresa;

        private static SqliteConnection Conectar()
        {
            var c = new SqliteConnection("Data Source=:memory:");
            c.Open();
            return c;
        }

        private void Validar()
        {
            if (usuario == null) throw new FaultException("La sesion no ha iniciado: llame primero a ProgramLogin");
        }

        private static DataTable Consultar(string sql, object[] valores)
        {
            lock (bd)
            {
                var cmd = new SqliteCommand(sql, bd);
                for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + (i + 1), valores[i]);
                var tabla = new DataTable("fila");
                new SqliteDataAdapter(cmd).Fill(tabla);
                return tabla;
            }
        }

        private static string Paquete(DataTable tabla)
        {
            var ds = new DataSet("paquete");
            ds.Tables.Add(tabla);
            var texto = new StringWriter();
            ds.WriteXml(texto, XmlWriteMode.WriteSchema);
            return texto.ToString();
        }

        // The code does not say what the server does with the calls that use this: it names the
        // call, the session's user and company and the input, on the console and in the answer.
        private string Eco(string llamada, params object[] entrada)
        {
            Validar();
            string texto = llamada + " " + usuario + " " + empresa + ": " + string.Join(", ", entrada);
            Console.WriteLine(texto);
            return texto;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty((string)pDataIN[0])) { pStError = "Usuario no valido"; return 1; }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Validar();
            pDataOUT = null;
            pStError = "";
            try { pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray()).Rows.Cast<DataRow>().Select(f => (object)f.ItemArray).ToArray(); }
            catch (SqliteException e) { pStError = e.Message; return 1; }
            return 0;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Validar();
            var tabla = Consultar(CommandText == "" ? "select * from " + ProviderName : CommandText, Params);
            if (Count != -1) while (tabla.Rows.Count > Count) tabla.Rows.RemoveAt(Count);
            RecsOut = tabla.Rows.Count;
            return Paquete(tabla);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Validar();
            var ds = new DataSet();
            ds.ReadXml(new StringReader((string)Delta));
            var columnas = ds.Tables[0].Columns.Cast<DataColumn>();
            string sql = "insert into " + ProviderName + " (" + string.Join(", ", columnas.Select(c => c.ColumnName))
                + ") values (" + string.Join(", ", columnas.Select(c => "@p" + (c.Ordinal + 1))) + ")";
            string errores = "";
            ErrorCount = 0;
            foreach (DataRow fila in ds.Tables[0].Rows)
                try { Consultar(sql, fila.ItemArray); }
                catch (SqliteException e) { ErrorCount++; errores += e.Message + "\n"; }
            return ErrorCount == 0 ? null : errores;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Validar();
            Consultar(CommandText, new[] { Params });
        }

        public object AS_GetProviderNames()
        {
            Validar();
            return string.Join(", ", Consultar("select name from sqlite_master where type = 'table'", new object[0]).Rows.Cast<DataRow>().Select(f => f[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Validar();
            return string.Join(", ", Consultar("select * from " + ProviderName + " limit 0", new object[0]).Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Validar();
            empresa = (string)pDataIN[0];
        }

        public DateTime BuscarFechaServidor()
        {
            Validar();
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Eco("Generic", pDataIN) };
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Eco("GenerarRMT", pDataIN).Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Eco("BuscarPathProgramaArreglo", string.Join(", ", pArrPrograma), pStParams, pStTipUsua, pStCodUsua) };
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Eco("ActualizarSalidas", pStCodProg);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Eco("AS_DataRequest", ProviderName, string.Join(", ", Data));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Eco("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
        }
    }
}
