/*
 * Exposes to COM clients a component that forwards each IKNmParre and Midas.IAppServer call to a
 * remote WCF service through the channel held in com, converting variant arguments to the object[]
 * forms the contract expects. Set_Appserver must run first, since it builds the channel.
 * ProgramLogin records its input so that InicializaServer can build a new channel and log in
 * again. Several methods catch a lost connection, and a few also a timeout, then reconnect and
 * retry once. Most other failures are rethrown as COMException so COM callers receive an error
 * HRESULT.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmParreBD
{
    /// <summary>
    /// AutoDual generates a dual class interface over the public members, so late-bound COM clients
    /// can call them by name, and the ProgId lets them create the object from that string.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("1CE0BF76-0EAD-464D-8D0D-7101D02E9EEE")]
    [ProgId("KNmParreBD.KNmParre")]
    public class KNmParre :
        IKNmParre,
        Midas.IAppServer,
        IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, then replaced on every Set_Appserver call and every
        /// reconnect.
        /// </summary>
        ServiceReference.IKNmParreWCF com;
        /// <summary>
        /// Placed after the exception type name when timeouts, and in several methods lost
        /// connections, are reported, instead of the exception's own message.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// g_data_in holds the input last passed to ProgramLogin; InicializaServer sends it again
        /// and writes the replayed login's outputs into the other two fields.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;

        /// <summary>
        /// Values last given to Set_Appserver, reused by InicializaServer to rebuild the channel.
        /// </summary>
        string g_valueA;
        string g_valueB;

        /// <summary>
        /// Builds no channel, so until Set_Appserver runs com is null and remote calls fail inside
        /// their try blocks.
        /// </summary>
        public KNmParre()
        {

        }

        /// <summary>
        /// Rebuilds the channel from the stored values and replays the stored login, since the
        /// contract requires a session and a new channel starts a new one. Only a return of 1 from
        /// ProgramLogin stops the retry; a lost connection or timeout inside ProgramLogin returns
        /// 0, so the caller still retries on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // g_Txterror holds the error text the service returned with the failed login.
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// The values are stored before the channel is built so that a later reconnect can reuse
        /// them.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // A new wrapper replaces the channel, once the previous one is released as Dispose
            // does.
            Dispose();
            com = new ServiceWrapper<ServiceReference.IKNmParreWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region Midas
        /// <summary>
        /// ApplyUpdates method for Midas (Data Snap)
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta,
           int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so it must be caught first;
            // otherwise a server-side fault would be taken for a lost connection and the delta
            // sent again.
            try
            {
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a null
                // variant rather than an empty one.
                if (res == null)
                {
                    return DBNull.Value;
                }
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The delta is sent once more on the rebuilt channel. An exception from this
                // second call is not handled by the sibling clauses, so it reaches the caller as
                // it is.
                InicializaServer();
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                {
                    return DBNull.Value;
                }
                return res;
            }
            catch (TimeoutException)
            {
                // Here a timeout is retried like a lost connection, unlike AS_DataRequest and the
                // other read methods, which report timeouts without retrying.
                InicializaServer();
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                {
                    return DBNull.Value;
                }
                return res;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// GetRecords method for Midas (Data Snap)
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count,
                                      out int RecsOut, int Options, string CommandText,
                                       ref object Params,
           ref object OwnerData)
        {
            // The contract takes Params as object[], so the variant is normalized first: a null
            // CommandText becomes an empty string, and DBNull Params become an empty string that
            // is then wrapped like any scalar.
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] mParams;
            // An array is passed as it is; any other value is wrapped in a one-element array. For
            // example, Params = 5 is sent as {5}, and DBNull as {""}.
            if (Params is object[] && !(Params is DBNull))
            {
                mParams = (object[])Params;
            }
            else
            {
                mParams = new object[1] { Params };
            }

            try
            {
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref mParams, ref OwnerData);
                // The array the service returned in mParams is not copied back, so after the call
                // returns the caller sees an empty string in Params.
                Params = "";
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref mParams, ref OwnerData);
                Params = "";
                return res;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref mParams, ref OwnerData);
                Params = "";
                return res;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// DataRequest method for Midas (Data Snap)
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] mData;
            // The cast runs before the try block, so any type other than object[] or DBNull
            // reaches the caller as InvalidCastException. DBNull is sent as a one-element array
            // holding an empty string.
            if (!(Data is DBNull))
            {
                mData = (object[])Data;
            }
            else
            {
                mData = new object[1] { "" };
            }
            try
            {
                return com.AS_DataRequest(ProviderName, mData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only a lost connection is retried here, sending the same mData once on the
                // rebuilt channel.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, mData);
            }
            catch (TimeoutException ex)
            {
                // The text is the type name joined directly to Message, with no separator and
                // without the original exception text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// GetProviderNames method for Midas (Data Snap)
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
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// GetParams method for Midas (Data Snap)
        /// </summary>
        public object AS_GetParams(string ProviderName,
            ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// RowRequest method for Midas (Data Snap)
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType,
           ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Execute method for Midas (Data Snap)
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText,
           ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // AS_Execute never reconnects: a lost connection keeps its own message, while a
                // timeout gets the fixed Message text.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        #endregion

        #region Metodos

        /// <summary>
        /// Returns the service's status code, and InicializaServer treats 1 as a failed login. A
        /// lost connection or timeout does not throw; it returns 0, with p_data_out set to a boxed
        /// 0 and the exception message in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so a later reconnect replays exactly what
                // the COM caller sent.
                g_data_in = p_data_in;
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int res = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Generic never reconnects, and a cast error raised before the try block escapes without
        /// being wrapped.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] rDataIN;
            // DBNull becomes {""}; any other value must already be an object[].
            if (pDataIN is DBNull)
            {
                rDataIN = new object[] { "" };
            }
            else
            {
                rDataIN = (object[])pDataIN;
            }
            try
            {
                object[] pDataOUT1;
                int res = com.Generic(rDataIN, out pDataOUT1);
                pDataOUT = pDataOUT1;
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }       

        /// <summary>
        /// Reported errors join the type name, two spaces, and then either Message or the
        /// exception's own text.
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
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // This cast is inside the try block, so a wrong input type is reported as a
                // COMException naming InvalidCastException.
                object[] pDataIN = (object[])pArrPrograma;
                object[] pDataOUT1;
                com.BuscarPathProgramaArreglo(pDataIN, pStParams, pStTipUsua, pStCodUsua, out pDataOUT1);
                pDataOUT = pDataOUT1;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pData = (object[])pDataIN;
                return com.GenerarRMT(pData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pData = (object[])pDataIN;
                com.AsignaEmpresa(pData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Of the methods in this region, only EjecutarSQL reconnects, retrying once after either a
        /// lost connection or a timeout.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pData = (object[])pDataIN;
                object[] pDataOUT1;
                int result = com.EjecutarSQL(pData, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the try block's locals are out of scope here.
                object[] pData = (object[])pDataIN;
                object[] pDataOUT1;
                int result = com.EjecutarSQL(pData, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pData = (object[])pDataIN;
                object[] pDataOUT1;
                int result = com.EjecutarSQL(pData, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return result;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion        

        /// <summary>
        /// Closes or aborts the channel but leaves com set. Set_Appserver calls this before it
        /// replaces the channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // Close on a faulted channel throws, so a faulted channel is aborted instead.
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }


    }
}
