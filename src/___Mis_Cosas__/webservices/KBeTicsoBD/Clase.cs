/*
 * KBeTicso is a COM-exposed client that passes the Midas.IAppServer and IKBeTicso calls to a WCF
 * channel created by Set_Appserver. Server faults come back to COM callers as COMException. Other
 * communication failures trigger InicializaServer, which rebuilds the channel from the saved
 * server and port and replays the last ProgramLogin input; the call is then repeated once. Callers
 * are expected to call Set_Appserver and then ProgramLogin first, since a reconnect depends on the
 * endpoint and login data those two calls store. Dispose closes or aborts the channel depending on
 * its state.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KBeTicsoBD
{
	/// <summary>
	/// AutoDual generates a dual class interface, so COM clients can call these members early- or
	/// late-bound. The ProgId lets them create the object by name.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("37EE314D-AFEB-4139-9396-470743779175"),ProgId("KBeTicsoBD.KBeTicso")]
    public class KBeTicso : IKBeTicso, Midas.IAppServer, System.IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs. A forwarding call made before that raises a
        /// NullReferenceException, which the general handler turns into a COMException.
        /// </summary>
        ServiceReference.IKBeTicsoWCF com = null;
        /// <summary>
        /// Input last passed to ProgramLogin, kept so InicializaServer can log in again with it
        /// after a reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output of the replayed login; InicializaServer writes it and nothing here reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text of the replayed login, used as the COMException message when that login
        /// returns non-zero.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Endpoint last given to Set_Appserver, reused whenever the channel is rebuilt.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Appended directly after the exception type's full name, with no separator, in every
        /// timeout handler except ProgramLogin's.
        /// </summary>
        private string Message="Su Sesión ha expirado, por favor ingrese nuevamente";

        public KBeTicso()
        {
        }
        /// <summary>
        /// Rebuilds the channel from the saved endpoint, then replays the saved login. A return of
        /// 0 counts as success; any other value throws a COMException carrying the server's error
        /// text. If Set_Appserver and ProgramLogin have not run, the saved endpoint and login input
        /// are still null.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 0)
            {
            }
            else
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        /// <summary>
        /// Saves the endpoint before creating the channel so later reconnects can reuse it. Any
        /// earlier channel held in com is replaced.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            // Only the wrapper's Channel property is kept; the wrapper object itself is not
            // stored.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKBeTicsoWCF>(servidor, puerto).Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Abort is used on a faulted channel because Close on a faulted WCF channel throws; any
        /// other state is closed normally. Nothing happens when no channel was ever created.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
                if (((ICommunicationObject)com).State == CommunicationState.Faulted)
                    ((ICommunicationObject)com).Abort();
                else
                    ((ICommunicationObject)com).Close();
        }

#region Interface Midas
        /// <summary>
        /// FaultException is caught before CommunicationException because it derives from it, so
        /// errors reported by the server are rethrown without reconnecting. Other communication
        /// failures reconnect and repeat the call once. The remaining forwarding members follow the
        /// same pattern.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors,out int ErrorCount , ref object OwnerData)
        {

            object temOBJ;
            try
            {
                temOBJ = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller receives a null
                // variant instead of an empty reference.
                if (temOBJ == null)
                    return System.DBNull.Value;
                else
                    return temOBJ;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // If InicializaServer or the repeated call throws, that exception leaves this
                // handler as it is, without the COMException wrapping the handlers below apply.
                InicializaServer();
                temOBJ =com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (temOBJ == null)
                    return System.DBNull.Value;
                else
                    return temOBJ;
            }

            catch (System.TimeoutException ex)
            {
                // TimeoutException is not a CommunicationException, so a timeout skips the
                // reconnect and reports the session-expired text instead.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                // Anything else, including an InvalidCastException from a cast inside the try,
                // becomes a COMException whose text starts with the exception type's full name.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
                    
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // The service takes object[]. So DBNull is first turned into "" and then, like any
            // other non-array value, wrapped in a one-element array: Params 7 is sent as {7}, and
            // DBNull as {""}.
            if (Params is System.DBNull)
                Params = "";
            object[] objParams;
            if (Params is object[] && !(Params is System.DBNull))
                objParams = (object[])Params;
            else
            {
                objParams = new object[1];
                objParams[0] = Params;
            }
            
            try
            {
                object p_result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                // The array the service returns through ref objParams is dropped; the caller's
                // Params always comes back as an empty string.
                Params = "";
                return p_result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object p_result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return p_result;
            }

            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] objData;
            // DBNull Data is sent as {""}. Any other value is cast to object[] before the try, so
            // a non-array Data raises InvalidCastException directly instead of a COMException.
            if (Data is System.DBNull)
            {
                objData = new object[1];
                objData[0] = "";
            }
            else
                objData = (object[])Data;
            try
            {
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objData);
            }

            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Takes no arguments, so the reconnect path simply repeats the same call.
        /// </summary>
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
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }

            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }

            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }


        }

        /// <summary>
        /// Row and OwnerData are forwarded as given; unlike AS_GetRecords, no null or DBNull value
        /// is rewritten here.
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
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }

            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
            
        }

        /// <summary>
        /// Params and OwnerData go to the service by ref, so the caller sees whatever values the
        /// service writes back into them.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }

            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

#endregion
//-------------------PROGRAMA--------------------
			
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so InicializaServer later replays this input even if
                // this login fails.
                g_data_in = p_data_in;
                object[] ArrOut;
                // The cast requires p_data_in to be an object[]; otherwise the general handler
                // turns the InvalidCastException into a COMException.
                int retorno = com.ProgramLogin((object[])p_data_in, out ArrOut, out p_txtError);
                p_data_out = ArrOut;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Unlike the other members, this method never reconnects, since InicializaServer
                // itself calls it. Every failure here becomes a COMException carrying only the
                // exception message, without the type name or the session-expired text.
                if (((ICommunicationObject)com).State != CommunicationState.Opened)
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                else
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            
        }
		
		
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] valorIN;
            // As in AS_DataRequest, DBNull becomes {""}, and the cast sits outside the try, so a
            // non-array input throws InvalidCastException without wrapping.
            if (pDataIN is DBNull)
            {
                valorIN = new object[1];
                valorIN[0] = "";
            }
            else
            valorIN = (object[])pDataIN;
         
            object[] valorOUT;
            int retorno;
            try
            {
                // The service's return code is passed back unchanged; this wrapper does not
                // interpret it.
                retorno = com.Generic(valorIN, out valorOUT);
                pDataOUT = valorOUT;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                retorno = com.Generic(valorIN, out valorOUT);
                pDataOUT = valorOUT;
                return retorno;
            }

            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Takes no arguments, so after a reconnect the same request is simply sent again.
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
            catch (CommunicationException)
            {
                InicializaServer();
                return com.BuscarFechaServidor();
            }

            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns nothing, so a reconnect just sends pStCodProg a second time.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                com.ActualizarSalidas(pStCodProg);
            }

            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma is cast to object[] inside the try, so a non-array argument becomes a
        /// COMException through the general handler. pDataOUT is set only after a call completes.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            object[] arrout;
            try
            {
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrout); 
                pDataOUT = arrout;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrout);
                pDataOUT = arrout;
            }

            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The integer result is returned unchanged, both on the first attempt and after a
        /// reconnect.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.GenerarRMT((object[])pDataIN);
            }

            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Has no result; after a reconnect the same array is sent to the service again.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                com.AsignaEmpresa((object[])pDataIN);
            }

            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// pStError comes straight from the service, on the retry path as well; this method never
        /// inspects the return code or the error text.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] arrout;
            try
            {
                int retorno = com.EjecutarSQL((object[])pDataIN, out arrout, out pStError);
                pDataOUT = arrout;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                int retorno = com.EjecutarSQL((object[])pDataIN, out arrout, out pStError);
                pDataOUT = arrout;
                return retorno;
            }

            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

	}
}
