/*
 * Exposes to COM clients a proxy that forwards every call to a session-based WCF service through
 * the channel held in com. Set_Appserver must run first to create that channel and record host and
 * port. ProgramLogin records its input array, and those three saved values let InicializaServer
 * build a new channel and log in again. Some methods, on a CommunicationException or
 * TimeoutException, reconnect through InicializaServer and repeat the call once; the others report
 * those failures as COMException. Service faults and other exceptions are also rethrown as
 * COMException, and Dispose closes or aborts the current channel.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using KBiPlRedBD.ServiceReference;
using Midas;
using KactusDiscovery;

namespace KBiPlRedBD
{   
     [ComVisible(true)]
    [Guid("0A863338-1EEF-44A9-8F1B-9266791C3240")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KBiPlRedBD.KBiPlRed")]
    public class KBiPlRed : IKBiPlRed, IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, so a call made before that fails with
        /// NullReferenceException, which each method's general catch clause reports as a
        /// COMException. Set_Appserver and Dispose cast it to IClientChannel to abort or close it.
        /// </summary>
        private IKBiPlRedWCF com;
        /// <summary>
        /// The last input given to ProgramLogin. It is stored before any cast, so even a login call
        /// that then fails replaces it, and InicializaServer replays it to log in on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the login that InicializaServer performs.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Receives the error text of that login and becomes the COMException message when the
        /// login returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// The host and port from the last Set_Appserver call, reused by InicializaServer to
        /// rebuild the channel.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// User-facing text about an exceeded inactivity time. It is appended to the exception type
        /// name when a timeout or communication failure is reported instead of retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Forwards to the service and returns a null result as DBNull.Value, which COM interop
        /// passes as a null variant. A communication failure or timeout triggers one reconnect and
        /// repeat.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var pResultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return pResultado == null ? DBNull.Value : pResultado;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause has to come
                // before that one. A fault reported by the service is passed on as its message
                // instead of causing a reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                 // If the login inside InicializaServer returns 1, a COMException with the login
                 // error ends the call. An exception from the repeated call leaves this method as
                 // it is, without being converted.
                 InicializaServer();
                 var pResultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return pResultado == null ? DBNull.Value : pResultado;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                var pResultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return pResultado == null ? DBNull.Value : pResultado;
            }
            catch (Exception ex)
            {   
                // The type name and the message are joined with no separator, giving for example
                // "System.InvalidCastException" followed directly by the cast error text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call. A null CommandText becomes "". A DBNull
        /// Params becomes "", and any Params that is not an object[] is wrapped in a one-element
        /// array because the contract takes ref object[]. For example, Params = 5 becomes {5}, and
        /// DBNull becomes {""}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] cpParams;
            if (Params is object[])
                cpParams = (object[])Params;
            else
            {
                cpParams = new object[1];
                cpParams[0] = Params;
            }
            try
            {
                var pResultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref cpParams, ref OwnerData);
                // Params is reset to "" instead of receiving cpParams, so parameter values
                // returned by the service are not copied back to the COM caller.
                Params = "";
                return pResultado;
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Reconnects and repeats the call once with the same normalized arguments. The
                // timeout branch below does the same.
                InicializaServer();
                var pResultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref cpParams, ref OwnerData);
                Params = "";
                return pResultado;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                var pResultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref cpParams, ref OwnerData);
                Params = "";
                return pResultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. DBNull becomes {""}, and any other value is cast
        /// before the try block, so a cast failure reaches the caller as InvalidCastException
        /// rather than COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] cpData;
            if (!(Data is DBNull))
                cpData = (object[])Data;
            else
            {
                cpData = new object[1];
                cpData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, cpData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Only communication failures are retried here; a timeout is reported with the
                // inactivity message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, cpData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same failure handling as AS_DataRequest: one reconnect and repeat on a
        /// communication failure, and the inactivity message on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the AS_GetProviderNames pattern, with OwnerData passed through by reference.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the AS_GetProviderNames pattern. Row is passed to the service without any
        /// conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never retried: a communication failure becomes a COMException with its bare message.
        /// Params and OwnerData go to the service without the normalization AS_GetRecords applies.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Logs in on the current channel and returns the service result with its output array and
        /// error text. On a communication failure or timeout it returns 0, sets p_data_out to a
        /// boxed 0 and puts the exception text in p_txtError, instead of throwing. InicializaServer
        /// treats only 1 as failure, so such a 0 lets a reconnect continue.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // Since the cast comes after g_data_in is stored, a non-array input is still saved
                // before the InvalidCastException is reported as COMException.
                object[] vp_data_in = (object[])p_data_in;
                object[] vp_data_out;
                var pResultado = com.ProgramLogin(vp_data_in, out vp_data_out, out p_txtError);                
                p_data_out = vp_data_out;
                return pResultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIn;
            // A DBNull input becomes {""}. Any other value is cast to object[] outside the try
            // block, so a non-array input escapes as InvalidCastException.
            if (pDataIN is DBNull)
            {
                pDataIn = new object[1];
                pDataIn[0] = "";
            }
            else
                pDataIn = (object[])pDataIN;
            try
            {
                object[] vp_data_out;
                var pResultado = com.Generic(pDataIn, out vp_data_out);
                pDataOUT = vp_data_out;
                return pResultado;
            }
            
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Neither communication failures nor timeouts are retried here; both report the
                // type name followed by the inactivity message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the date and time given by the service. Failures are not retried, and the
        /// converted messages put two spaces between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        /// <summary>
        /// Forwards the code unchanged and reports failures with the same two-space format, without
        /// retrying.
        /// </summary>
        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }        

        /// <summary>
        /// pArrPrograma must be an object[]. The cast is inside the try block, so a wrong type is
        /// reported as a COMException that starts with System.InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataIn;               
                pDataIn = (object[])pArrPrograma;
                object[] vp_data_out;
                com.BuscarPathProgramaArreglo(pDataIn, pStParams, pStTipUsua, pStCodUsua, out vp_data_out);
                pDataOUT = vp_data_out;
            }
            
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        /// <summary>
        /// Returns the service's integer result. A non-array input is reported as a COMException
        /// through the general clause, and failures are not retried.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pDataIn;
                pDataIn = (object[])pDataIN;
                return com.GenerarRMT(pDataIn);
            }
            
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }        
                    
        /// <summary>
        /// Casts the input to object[] and forwards it, with the same non-retrying failure handling
        /// as GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                 object[] pDataIn;
                 pDataIn = (object[])pDataIN;
                com.AsignaEmpresa(pDataIn);
            }
            
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        /// <summary>
        /// Retries once on both communication failures and timeouts. pStError and pDataOUT come
        /// from whichever call completes.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT,out string pStError)
        {
            try
            {               
                object[] pDataIn;
                pDataIn = (object[])pDataIN;
                object[] vp_data_out;
                var pResultado = com.EjecutarSQL(pDataIn, out vp_data_out, out pStError);
                pDataOUT = vp_data_out;
                return pResultado;                
            }
            
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                // The repeated call casts pDataIN again because the variables declared inside the
                // try block are out of scope in the catch clauses.
                object[] pDataIn;
                pDataIn = (object[])pDataIN;
                object[] vp_data_out;
                int pResultado = com.EjecutarSQL(pDataIn, out vp_data_out, out pStError);
                pDataOUT = vp_data_out;
                return pResultado;     
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                object[] pDataIn;
                pDataIn = (object[])pDataIN;
                object[] vp_data_out;
                int pResultado = com.EjecutarSQL(pDataIn, out vp_data_out, out pStError);
                pDataOUT = vp_data_out;
                return pResultado;     
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        /// <summary>
        /// Rebuilds the session by calling Set_Appserver with the saved host and port, then replays
        /// the saved login input. It needs Set_Appserver and ProgramLogin to have run earlier. A
        /// login result of 1 throws; any other result, including the 0 that ProgramLogin returns on
        /// a communication failure, lets the caller go on to its repeated call.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror)==1)
            {
                throw new COMException(g_Txterror);
            }
        }
        
        /// <summary>
        /// The two values are passed straight to ServiceWrapper and kept for reconnects. Each call
        /// creates a new channel and then aborts the previous one.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // On the first call com is null, and casting null succeeds, so previous is null and
            // nothing is aborted. Abort ends the old channel at once without a close handshake.
            var previous = (IClientChannel)com;
            com = new ServiceWrapper<IKBiPlRedWCF>(host, port).Channel;
            if (previous != null)
                previous.Abort();
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }    
        /// <summary>
        /// A faulted channel is aborted because calling Close on it would throw. Otherwise Close
        /// ends the session normally. com keeps its reference afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
