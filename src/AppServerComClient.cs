/*
 * Exposes a remote application-server contract to COM clients: each public method forwards its
 * arguments to the WCF channel held in com and turns failures into a COMException. Set_Appserver
 * must run first, since it stores host and port and builds the channel. ProgramLogin then records
 * its input so that InicializaServer can rebuild the channel and log in again with the same data.
 * Some methods answer a CommunicationException by calling InicializaServer and repeating the call
 * once, while others only rethrow. COM arrays arrive as object and are cast or wrapped into
 * object[] before they reach the contract; in some methods a DBNull input becomes a one-element
 * array holding an empty string.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

using Midas;
using AppServerBridge.ServiceReference;

namespace AppServerBridge
{
    /// <summary>
    /// AutoDual makes COM build a dual class interface from the public members. The fixed Guid and
    /// ProgId let late-bound clients create this class by name with a stable identity.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual), Guid("E14E9D3D-FC9C-4B1D-9F02-65C6E95F0B2E"), ProgId("KNmFaRevBD.KNmFaRev")]
    public class AppServerComClient : IAppServerCom, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy for the remote contract. It is null until Set_Appserver runs, and
        /// InicializaServer replaces it on each reconnect.
        /// </summary>
        private IAppServerService com;
        /// <summary>
        /// Spanish text, appended to exception type names, telling the user that the inactivity
        /// time was exceeded and asking them to log in again.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last login input, kept by ProgramLogin so InicializaServer can replay the login after a
        /// reconnect. g_data_out and g_Txterror receive the outputs of that replay.
        /// </summary>
        private Object g_data_in;
        private Object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint from the last Set_Appserver call, reused by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Creates no channel. Callers must call Set_Appserver and then ProgramLogin before the
        /// other methods; otherwise com is null and calls fail with a COMException.
        /// </summary>
        public AppServerComClient()
        {
        }



        /// <summary>
        /// Forwards a batch of updates. A null server result becomes DBNull.Value, so COM callers
        /// receive a null variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object            oResult;

            try
            {
                oResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out  ErrorCount, ref  OwnerData);
                if (oResult == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return oResult;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so it must be caught first.
                // A server-side fault is passed on as a COMException with the server's text
                // instead of triggering a reconnect.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCom)
            {
                // Rebuilds the channel, logs in again, then repeats the call once. If the repeated
                // call fails, that failure propagates as is, because sibling catch clauses do not
                // handle it.
                InicializaServer();
                oResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out  ErrorCount, ref  OwnerData);
                if (oResult == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return oResult;
                }
            }
            catch (System.TimeoutException eTime)
            {
                // On timeout the channel is rebuilt for later calls, but this call is not
                // repeated. The caller gets the type name joined directly to Message with no
                // separator, e.g. System.TimeoutException immediately followed by the inactivity
                // text.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(eTime.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Fetches records from a provider after normalising the inputs. A null CommandText becomes
        /// empty and DBNull Params become {""}. An object[] passes through unchanged, and any other
        /// single value is wrapped as a one-element array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object            tmpO;
            object[]          vnPar;

            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)           { Params = "";              }
            if (Params is object[] && !(Params is DBNull)) {
                vnPar = (object[])Params;
            }
            else {
                vnPar   = new object[1];
                vnPar[0]= Params;
            }

            try
            {
                tmpO = com.AS_GetRecords(ProviderName, Count, out  RecsOut, Options, CommandText, ref vnPar, ref  OwnerData);
                // After a successful call the caller's Params is reset to an empty string.
                // Whatever the server wrote back into vnPar is not copied to it.
                Params = "";
                return tmpO;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCom)
            {
                InicializaServer();
                tmpO = com.AS_GetRecords(ProviderName, Count, out  RecsOut, Options, CommandText, ref vnPar, ref  OwnerData);
                Params = "";
                return tmpO;
            }
            catch (System.TimeoutException eTime)
            {
                // Unlike most methods here, a timeout also triggers a reconnect and one retry with
                // the same normalised arguments.
                InicializaServer();
                tmpO = com.AS_GetRecords(ProviderName, Count, out  RecsOut, Options, CommandText, ref vnPar, ref  OwnerData);
                Params = "";
                return tmpO;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast runs before the try, so a failed cast is
        /// not turned into a COMException by the handlers below.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[]            vnPar;


            if (!(Data is DBNull))
            {
                vnPar = (object[])Data;
            }
            else
            {
                vnPar   = new object[1];
                vnPar[0]= "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, vnPar);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCom)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, vnPar);

            }
            catch (System.TimeoutException eTime)
            {
                // Timeouts are only reported here. The channel is not rebuilt and the call is not
                // repeated.
                throw new System.Runtime.InteropServices.COMException(eTime.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCom)
            {
                // Recovery mirrors AS_DataRequest: one reconnect and repeat for communication
                // errors only.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException eTime)
            {
                throw new System.Runtime.InteropServices.COMException(eTime.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData travels by ref, so the server's changes to it reach the caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCom)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (System.TimeoutException eTime)
            {
                throw new System.Runtime.InteropServices.COMException(eTime.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same recovery as AS_GetParams: one reconnect and retry on communication errors, and no
        /// retry on timeout.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCom)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (System.TimeoutException eTime)
            {
                throw new System.Runtime.InteropServices.COMException(eTime.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Runs a provider command with no retry. A communication error is passed on with its own
        /// message rather than the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref  Params, ref  OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCom)
            {
                throw new System.Runtime.InteropServices.COMException(eCom.Message);
            }
            catch (System.TimeoutException eTime)
            {
                throw new System.Runtime.InteropServices.COMException(eTime.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Logs in on the server. The raw input is stored in g_data_in before the cast so
        /// InicializaServer can replay it. p_data_in must be an object[].
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] vnPar = (object[])p_data_in;
                object[] vnParOut;
                int vnValue;
                // The server's error text goes straight to p_txtError, and its integer result is
                // returned unchanged.
                vnValue = com.ProgramLogin(vnPar, out vnParOut, out p_txtError);
                p_data_out = vnParOut;
                return vnValue;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCom)
            {
                 // Connection failures and timeouts do not throw. The caller gets 0 as both the
                 // result and p_data_out, with the exception message in p_txtError.
                 // InicializaServer, which calls this method, therefore does not throw for them
                 // either.
                 p_data_out = 0;
                 p_txtError = eCom.Message;
                return 0;
            }
            catch (System.TimeoutException eTime)
            {
                p_data_out = 0;
                p_txtError = eTime.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Other errors, including a failed cast of p_data_in, surface with the bare
                // message and no type name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// Sends a general request. DBNull input becomes {""}, and anything else must be an
        /// object[]. Transport errors are rethrown and never retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] vnPar;

            if (pDataIN is DBNull) {
                vnPar   =new object[1];
                vnPar[0]= "";
            }
            else {
                vnPar = (object[])pDataIN;
            }

            try
            {
                object[]  vnParOut;
                int       vnValue;
                vnValue   = com.Generic(vnPar, out vnParOut);
                pDataOUT  = vnParOut;
                return vnValue;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCom)
            {
                throw new System.Runtime.InteropServices.COMException(eCom.GetType().FullName + Message);
            }
            catch (System.TimeoutException eTime)
            {
                throw new System.Runtime.InteropServices.COMException(eTime.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's DateTime as given. From this method on, error texts put two spaces
        /// between the type name and the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCom)
            {
                throw new System.Runtime.InteropServices.COMException(eCom.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException eTime)
            {
                throw new System.Runtime.InteropServices.COMException(eTime.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Forwards the program code. No error leads to a reconnect here.
        /// </summary>
        public void ActualizarSalidas(String pStCodProg)
        {
            try {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCom)
            {
                throw new System.Runtime.InteropServices.COMException(eCom.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException eTime)
            {
                throw new System.Runtime.InteropServices.COMException(eTime.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// pArrPrograma must be an object[]. The server's output array is handed back through
        /// pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] vnPar = (object[])pArrPrograma;
                object[] vnParOut;
                com.BuscarPathProgramaArreglo(vnPar, pStParams, pStTipUsua, pStCodUsua, out vnParOut);
                pDataOUT = vnParOut;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCom)
            {
                throw new System.Runtime.InteropServices.COMException(eCom.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException eTime)
            {
                throw new System.Runtime.InteropServices.COMException(eTime.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Returns the server's integer result for the given array, without retrying.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] vnPar = (object[])pDataIN;
                return com.GenerarRMT(vnPar);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCom)
            {
                throw new System.Runtime.InteropServices.COMException(eCom.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException eTime)
            {
                throw new System.Runtime.InteropServices.COMException(eTime.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] vnPar = (object[])pDataIN;
                com.AsignaEmpresa(vnPar);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCom)
            {
                throw new System.Runtime.InteropServices.COMException(eCom.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException eTime)
            {
                throw new System.Runtime.InteropServices.COMException(eTime.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Sends a request to the server's EjecutarSQL operation. A communication error reconnects
        /// and repeats the call once with the same pDataIN. A timeout reconnects but reports the
        /// error instead of repeating.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] vnParOut;
            object[] vnPar;
            int vnValue;

            try
            {
                vnPar   = (object[])pDataIN;
                vnValue = com.EjecutarSQL(vnPar, out vnParOut, out pStError);
                pDataOUT = vnParOut;
                return vnValue;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCom)
            {
                InicializaServer();
                vnPar   = (object[])pDataIN;
                vnValue = com.EjecutarSQL(vnPar, out vnParOut, out pStError);
                pDataOUT = vnParOut;
                return vnValue;
            }
            catch (System.TimeoutException eTime)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(eTime.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Unlike EjecutarSQL, no error here leads to a reconnect or a repeated call.
        /// </summary>
        public int ManageTransaction(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] vnPar = (object[])pDataIn;
                object[] vnParOut;
                int vnValue;
                vnValue  = com.ManageTransaction(vnPar, out vnParOut, out pStError);
                pDataOut = vnParOut;
                return vnValue;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCom)
            {
                throw new System.Runtime.InteropServices.COMException(eCom.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException eTime)
            {
                throw new System.Runtime.InteropServices.COMException(eTime.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Reconnects with the stored host and port, then replays the stored login. A login result
        /// of 1 is raised as a COMException with the server's error text. Any other result,
        /// including 0 from a lost connection, lets the caller go on with the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host,  g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out  g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }

        }
        /// <summary>
        /// Stores the endpoint for later reconnects and points com at a channel built by
        /// ServiceWrapper for that host and port.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            com = new ServiceWrapper<IAppServerService>(host, port).Channel;

        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        #region IDisposable 
        /// <summary>
        /// Closes the channel normally, but aborts it if it is faulted, since Close on a faulted
        /// WCF channel throws. com is cast to IClientChannel, as WCF channel proxies implement it.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort(); 
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #endregion
    }
}
