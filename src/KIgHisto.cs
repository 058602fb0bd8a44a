/*
 * Exposes a remote data service to COM clients by forwarding each public method to a WCF channel
 * held in com. Along the way it turns COM variants such as DBNull into the object arrays the
 * contract takes, and turns failures into COMException. Set_Appserver must run first to build the
 * channel. ProgramLogin records its input so that InicializaServer can later rebuild the channel
 * from the saved host and port and log in again. AS_GetRecords, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams and AS_RowRequest reconnect and repeat the call once after a
 * transport failure. AS_ApplyUpdates and EjecutarSQL reconnect and then throw, and most other
 * methods just throw.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KIgHistoBD.ServiceReference;

namespace KIgHistoBD
{
    /// <summary>
    /// Registered for COM with an automatic dual class interface, so both late-bound and
    /// early-bound clients reach these methods; the ProgId is the name that scripts pass to create
    /// the object.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("4C688C4B-981D-42F9-B4BB-C3F32B9BFE86")]
    [ProgId("KIgHistoBD.KIgHisto")]
    public class KIgHisto : IKIgHisto, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy for the session-based contract; it is null until Set_Appserver runs and is
        /// replaced on each reconnect.
        /// </summary>
        private IKIgHistoWCF com;
        /// <summary>
        /// Last login input, kept so that InicializaServer can log in again after a reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Written only by the login inside InicializaServer; g_Txterror then supplies the
        /// COMException text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused to rebuild the channel.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Appended to the exception type name whenever a transport failure or timeout is reported,
        /// telling the user to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves com null, so any forwarding call made before Set_Appserver fails with a
        /// NullReferenceException, which the general handlers wrap in a COMException.
        /// </summary>
        public KIgHisto()
        {
        }

        /// <summary>
        /// Reconnects on a transport failure or timeout but does not send the delta again, as the
        /// service may already have applied it; the caller gets a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, which COM marshals as a null variant instead
                // of an empty one.
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of the next one; otherwise a service fault would trigger a reconnect. The
                // fault text is passed on unchanged.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // If the new login fails, the COMException thrown by InicializaServer replaces
                // this one.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments and calls the service; on a transport failure or a timeout
        /// it reconnects and repeats the same call once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // DBNull becomes an empty string, which the next step wraps in a one-element array.
            // For example, DBNull is sent as {""}, a single value 5 as {5}, and an existing
            // object[] unchanged.
            if (Params is DBNull)
                Params = "";

            object[] parameters;
            if (Params is object[])
            {
                parameters = (object[])Params;
            }
            else
            {
                parameters = new object[1];
                parameters[0] = Params;
            }

            object result;
            try
            {
                // The service can rewrite parameters through ref, but that array is never handed
                // back to the caller.
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                // After every successful call the caller's Params is reset to an empty string,
                // whatever was passed in.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // An exception from this second call is not caught by the sibling handlers, so it
                // reaches the caller as thrown rather than wrapped.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] data;
            if (!(Data is DBNull))
            {
                // Any value other than DBNull must be an object[]; a different type throws
                // InvalidCastException here, before the try, so that exception reaches the caller
                // without a COMException wrapper.
                data = (object[])Data;
            }
            else
            {
                data = new object[1];
                data[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // One retry after reconnecting; as in AS_GetRecords, a failure of the retry
                // propagates unwrapped.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_GetRecords, a timeout here is not retried; the caller only gets the
                // log-in-again message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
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
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only transport failures get a retry here; timeouts go to the next handler.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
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
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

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
            catch (CommunicationException)
            {
                InicializaServer();
                // The same single retry as the other read methods; OwnerData keeps whatever the
                // first attempt wrote to it.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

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
                // Transport failures are rethrown without reconnecting, so the channel stays as it
                // is until another method reconnects.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so even input whose login fails here is what
                // InicializaServer replays later.
                g_data_in = p_data_in;
                // The cast sits inside the try, so input that is not an array surfaces as a
                // COMException carrying only the cast message.
                object[] dataIn = (object[])p_data_in;
                object[] dataOut;
                int result = com.ProgramLogin(dataIn, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport errors are not thrown here: the caller gets 1, a placeholder output
                // and the error text. InicializaServer relies on this so it does not recurse into
                // another reconnect.
                p_data_out = 0;
                // p_data_out receives the integer 0 rather than an array, so the caller must check
                // the result before reading it.
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIn;
            // DBNull is sent as the one-element array {""}; any other value that is not an array
            // throws InvalidCastException before the try.
            if (pDataIN is DBNull)
            {
                dataIn = new object[1];
                dataIn[0] = "";
            }
            else
            {
                dataIn = (object[])pDataIN;
            }

            try
            {
                object[] dataOut;
                int result = com.Generic(dataIn, out dataOut);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No reconnect is attempted here; the caller is only told to log in again.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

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
                // From here on the messages put two spaces between the type name and the text,
                // unlike the AS_ methods.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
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
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pDataOUT is assigned only on success; every failure path throws instead.
                object[] programs = (object[])pArrPrograma;
                object[] dataOut;
                com.BuscarPathProgramaArreglo(programs, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A wrong input type is caught by the general handler and reported with its type
                // name.
                object[] dataIn = (object[])pDataIN;
                return com.GenerarRMT(dataIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // As in GenerarRMT, the cast inside the try turns bad input into a COMException.
                object[] dataIn = (object[])pDataIN;
                com.AsignaEmpresa(dataIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataIn = (object[])pDataIN;
                object[] dataOut;
                // pStError comes from the service only when the call returns; every failure path
                // throws instead of filling it.
                int result = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The statement is not run again after the reconnect, as it may already have run.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                // A timeout takes the same path as a transport failure: reconnect, then report the
                // log-in-again message.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from the last Set_Appserver arguments and logs in again with the
        /// last login data. A login result of 1, which a transport failure during the login also
        /// gives, is treated as failure.
        /// </summary>
        private void InicializaServer()
        {
            // Reuses the saved host and port, so it rewrites them with the same values and
            // replaces com with a new channel.
            Set_Appserver(g_host, g_port);
            // Only a result of exactly 1 counts as failure; any other code, including other error
            // codes, lets the reconnect stand.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            // Saved before the channel is built, so InicializaServer can rebuild from them later.
            g_host = valueA;
            g_port = valueB;
            // Each call builds a fresh channel and drops the reference to the previous one; the
            // reconnect path depends on this to get a usable channel after a fault.
            com = new ValreviaDiscovery.ServiceWrapper<IKIgHistoWCF>(valueA, valueB).Channel;
        }

        public void Dispose()
        {
            // There is nothing to release if Set_Appserver was never called.
            if (com != null)
            {
                // WCF channel proxies implement IClientChannel, which exposes the state check and
                // the shutdown calls.
                IClientChannel channel = (IClientChannel)com;
                // Calling Close on a faulted WCF channel throws, so a faulted channel is aborted
                // instead.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                    return;
                }
                // Close ends the required session gracefully and waits for pending work, unlike
                // Abort.
                channel.Close();
            }
        }
    }
}
