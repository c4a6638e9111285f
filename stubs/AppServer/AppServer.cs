// Stand-in for the app server that KBiPlRed talks to, which can't be had here: it serves the
// IKBiPlRedWCF contract on loopback and computes each answer from the call's own input and the
// session's login. Run it with the TCP port as its only argument.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KBiPlRedBD.ServiceReference;

namespace KBiPlRedBD.Stubs
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKBiPlRedWCF
    {
        // Providers' data, one store for all sessions.
        private static readonly Dictionary<string, object> store = new Dictionary<string, object>();
        private string user;

        public static void Main(string[] args)
        {
            Host(int.Parse(args[0]));
            Console.WriteLine("App server stand-in listening on net.tcp://localhost:" + args[0] + "/IKBiPlRedWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Host(int port)
        {
            var host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKBiPlRedWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKBiPlRedWCF");
            host.Open();
            return host;
        }

        private void LoggedIn(string operation)
        {
            if (user == null)
                throw new FaultException(operation + ": no user has logged in on this session");
        }

        // Answers 1 with the error text where the first item is missing or empty; else echoes the input.
        private static int EchoInput(object[] pDataIN, string missing, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = missing;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
                return 1;
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var result = EchoInput(pDataIN, "The user is missing", out pDataOUT, out pStError);
            if (result == 0)
                user = Convert.ToString(pDataIN[0]);
            return result;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn("AS_ApplyUpdates");
            lock (store)
                store[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn("AS_GetRecords");
            object data;
            lock (store)
                if (!store.TryGetValue(ProviderName, out data))
                    throw new FaultException("AS_GetRecords: provider " + ProviderName + " has no data");
            RecsOut = Params.Length;
            return data;
        }

        public object AS_GetProviderNames()
        {
            LoggedIn("AS_GetProviderNames");
            lock (store)
                return string.Join("|", store.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn("AS_GetParams");
            return ProviderName + "|" + OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn("AS_RowRequest");
            return ProviderName + "|" + Row + "|" + RequestType;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn("AS_DataRequest");
            return ProviderName + "|" + string.Join("|", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn("AS_Execute");
            Params = ProviderName + "|" + CommandText + "|" + Params;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn("Generic");
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn("ActualizarSalidas");
            Console.WriteLine("ActualizarSalidas " + user + " " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn("BuscarPathProgramaArreglo");
            pDataOUT = pArrPrograma.Select(p => (object)(p + "|" + pStParams + "|" + pStTipUsua + "|" + pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn("AsignaEmpresa");
            Console.WriteLine("AsignaEmpresa " + user + " " + string.Join("|", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn("EjecutarSQL");
            return EchoInput(pDataIN, "The SQL statement is missing", out pDataOUT, out pStError);
        }
    }
}
