/*
 * Exposes a WCF application-server client to COM callers: each public method forwards its
 * arguments over the channel held in com, reshaping COM variants (DBNull, scalars, object) into
 * the object[] values the service contract expects, and converts exceptions into COMException.
 * Set_Appserver must run first, since com stays null until it is called. Several of the AS_
 * methods and EjecutarSQL handle a CommunicationException or TimeoutException by calling
 * InicializaServer and then retrying once. That reconnect reuses the server and port saved by
 * Set_Appserver and the login data saved by the last ProgramLogin call, so both must have been
 * called earlier. Dispose releases the channel.
 */
using KactusDiscovery;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPlcocBD.ServiceReference;

namespace KNmPlcocBD
{
    /// <summary>
    /// COM contract for the service calls that are not part of IAppServer; the fixed Guid keeps COM
    /// clients bound to the same interface identity across builds.
    /// </summary>
    [ComVisible(true), Guid("CE7C37AD-AD17-4161-90CB-C10888C1BB9B")]
    public interface IKNmPlcoc
    {
        void Set_Appserver(string servidor, string puerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual lets COM clients call members both by early binding and through IDispatch, and the
    /// ProgId is the name used to create the object from COM.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmPlcocBD.KNmPlcoc"), Guid("03061CF3-FFCE-48DE-AA5D-9F7BE3DC1201")]
    public class KNmPlcoc : IKNmPlcoc, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the service; it is replaced by every Set_Appserver call and by every
        /// reconnect through InicializaServer.
        /// </summary>
        private ServiceReference.IAppServerService com;
        /// <summary>
        /// Login payload from the last ProgramLogin call, replayed by InicializaServer after a
        /// reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Outputs of the replayed login, kept only so that InicializaServer has out targets and an
        /// error text to throw.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values kept by Set_Appserver so that InicializaServer can open a new channel to
        /// the same server.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// Rebuilds the channel and logs in again with the saved data. Only a ProgramLogin result
        /// of 1 throws. A result of 0, which ProgramLogin also returns when its own call hits a
        /// communication error or a timeout, lets the caller go on to retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Forwards a delta to the service. A null reply is returned as DBNull.Value, which COM
        /// receives as a null variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its clause must stay ahead of
            // the CommunicationException clause. Otherwise a service-reported fault would trigger
            // a reconnect, and the compiler rejects that order anyway.
            try
            {
                object r = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (r == null) return DBNull.Value;
                return r;
            }
            catch (System.ServiceModel.FaultException exe)
            { throw new COMException(exe.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry runs inside a catch block, so if it fails its exception is not caught
                // by the sibling clauses and reaches the caller without being wrapped.
                InicializaServer();
                object r = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (r == null) return DBNull.Value;
                return r;
            }
            catch (System.TimeoutException)
            {
                // TimeoutException is not a CommunicationException, so it needs its own clause;
                // here it reconnects and retries just like a communication error.
                InicializaServer();
                object r = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (r == null) return DBNull.Value;
                return r;
            }
            catch (Exception exe)
            { throw new COMException(exe.GetType().FullName + exe.Message); }
        }

        /// <summary>
        /// Text used for timeouts, and in several methods for communication errors, placed after
        /// the exception's type name. For example, a timeout gives "System.TimeoutException"
        /// directly followed by this text.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM passes no parameters as DBNull and a single parameter as a scalar, while the
        /// contract needs object[]. Params = 5 becomes {5}, and DBNull becomes {""}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] parametros;
            if (Params is object[]) parametros = (object[])Params;
            else { parametros = new object[1]; parametros[0] = Params; }
            try
            {
                // Params is set to an empty string after the call, so anything the service writes
                // back into parametros does not reach the caller.
                object r = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData); Params = "";
                return r;
            }
            catch (System.ServiceModel.FaultException exe)
            { throw new COMException(exe.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object r = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData); Params = ""; return r;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object r = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData); Params = "";
                return r;
            }
            catch (Exception exe)
            { throw new COMException(exe.GetType().FullName + exe.Message); }
        }

        /// <summary>
        /// Data is cast to object[] outside the try block, so a non-array value fails with
        /// InvalidCastException and not with COMException. DBNull becomes the one-element array
        /// {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametros;
            if (!(Data is DBNull)) parametros = (object[])Data;
            else { parametros = new object[1]; parametros[0] = ""; }
            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (System.ServiceModel.FaultException exe)
            { throw new COMException(exe.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects on a communication error only; a timeout is reported with the
                // inactivity text and is not retried.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception exe)
            { throw new COMException(exe.GetType().FullName + exe.Message); }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest: a single retry after a communication error, and no retry
        /// after a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException exe)
            { throw new COMException(exe.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception exe)
            { throw new COMException(exe.GetType().FullName + exe.Message); }
        }

        /// <summary>
        /// OwnerData is passed by ref both to the first call and to the retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exe)
            { throw new COMException(exe.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception exe)
            { throw new COMException(exe.GetType().FullName + exe.Message); }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exe)
            { throw new COMException(exe.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception exe)
            { throw new COMException(exe.GetType().FullName + exe.Message); }
        }

        /// <summary>
        /// Unlike the other AS_ methods, this never reconnects; a communication error is turned
        /// straight into a COMException carrying its message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exe)
            { throw new COMException(exe.Message); }
            catch (System.ServiceModel.CommunicationException exe)
            { throw new COMException(exe.Message); }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception exe)
            { throw new COMException(exe.GetType().FullName + exe.Message); }
        }

        /// <summary>
        /// Saves p_data_in before casting it, so a later InicializaServer replays exactly what the
        /// caller passed. Communication errors and timeouts are reported by returning 0 with the
        /// message in p_txtError and p_data_out set to 0, not by throwing.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast runs, so g_data_in is replaced even when the cast then
                // fails.
                g_data_in = p_data_in;
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int r = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return r;
            }
            catch (System.ServiceModel.FaultException exe)
            { throw new COMException(exe.Message); }
            catch (System.ServiceModel.CommunicationException exe)
            { p_data_out = 0; p_txtError = exe.Message; return 0; }
            catch (System.TimeoutException ex)
            { p_data_out = 0; p_txtError = ex.Message; return 0; }
            catch (Exception exe)
            { throw new COMException(exe.Message); }
        }

        /// <summary>
        /// Opens no channel; a caller must use Set_Appserver before any service method.
        /// </summary>
        public KNmPlcoc()
        { }

        /// <summary>
        /// Aborts the old channel, which is often faulted, then replaces it and keeps both values
        /// so InicializaServer can build an identical one later.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            // Saved before the channel is built, so InicializaServer reconnects to these values
            // even if building the channel fails.
            g_servidor = servidor;
            g_puerto = puerto;
            // Abort is used here because Close can throw or block when the channel is faulted or
            // still busy.
            if (com != null) ((IClientChannel)com).Abort();
            // ServiceWrapper is built from the same two values, and only its Channel is kept.
            com = new ServiceWrapper<IAppServerService>(servidor, puerto).Channel;
        }


        private void OnChannelFaulted(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Close throws on a faulted channel, so a faulted channel is aborted instead. If
        /// Set_Appserver was never called, nothing happens.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
        }

        /// <summary>
        /// DBNull becomes {""}, and any other value must already be an object[], so a scalar throws
        /// InvalidCastException. There is no reconnect: communication errors and timeouts both
        /// surface as the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parametros;
            if (pDataIN is DBNull) { parametros = new object[1]; parametros[0] = ""; }
            else parametros = (object[])pDataIN;
            try
            {
                object[] pDataOUT1;
                int m = com.Generic(parametros, out pDataOUT1);
                pDataOUT = pDataOUT1;
                return m;
            }
            catch (System.ServiceModel.FaultException exe)
            { throw new COMException(exe.Message); }
            catch (System.ServiceModel.CommunicationException exe)
            { throw new COMException(exe.GetType().FullName + Message); }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception exe)
            { throw new COMException(exe.GetType().FullName + exe.Message); }
        }

        /// <summary>
        /// Returns the service's DateTime without conversion. Error texts here join the type name
        /// and the message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException exe)
            { throw new COMException(exe.Message); }
            catch (System.ServiceModel.CommunicationException exe)
            { throw new COMException(exe.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception exe)
            { throw new COMException(exe.GetType().FullName + "  " + exe.Message); }
        }

        /// <summary>
        /// Void pass-through that does not reconnect; failures surface as COMException in the same
        /// formats as BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException exe)
            { throw new COMException(exe.Message); }
            catch (System.ServiceModel.CommunicationException exe)
            { throw new COMException(exe.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception exe)
            { throw new COMException(exe.GetType().FullName + "  " + exe.Message); }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The cast is inside the try block, so a wrong type
        /// comes back as a COMException that names InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] parametros = (object[])pArrPrograma;
                object[] pDataOUT1;
                com.BuscarPathProgramaArreglo(parametros, pStParams, pStTipUsua, pStCodUsua, out pDataOUT1);
                pDataOUT = pDataOUT1;
            }
            catch (System.ServiceModel.FaultException exe)
            { throw new COMException(exe.Message); }
            catch (System.ServiceModel.CommunicationException exe)
            { throw new COMException(exe.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception exe)
            { throw new COMException(exe.GetType().FullName + "  " + exe.Message); }
        }

        /// <summary>
        /// Returns the service's integer result unchanged. The input must be an object[], and its
        /// cast failures are wrapped like those in BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                return com.GenerarRMT(parametros);
            }
            catch (System.ServiceModel.FaultException exe)
            { throw new COMException(exe.Message); }
            catch (System.ServiceModel.CommunicationException exe)
            { throw new COMException(exe.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception exe)
            { throw new COMException(exe.GetType().FullName + "  " + exe.Message); }
        }

        /// <summary>
        /// Sends the array as it is and returns nothing; it does not reconnect.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                com.AsignaEmpresa(parametros);
            }
            catch (System.ServiceModel.FaultException exe)
            { throw new COMException(exe.Message); }
            catch (System.ServiceModel.CommunicationException exe)
            { throw new COMException(exe.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception exe)
            { throw new COMException(exe.GetType().FullName + "  " + exe.Message); }
        }

        /// <summary>
        /// Retries once after a communication error or a timeout, following the same reconnect path
        /// as AS_ApplyUpdates.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                object[] pDataOUT2;
                int r = com.EjecutarSQL(parametros, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return r;
            }
            catch (System.ServiceModel.FaultException ex)
            { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                // The cast is repeated because parametros declared in the try block is out of
                // scope in this catch block.
                object[] parametros = (object[])pDataIN;
                object[] pDataOUT1;
                int r = com.EjecutarSQL(parametros, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return r;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();

                // Same retry as the communication-error branch; an exception raised in this retry
                // reaches the caller unwrapped.
                object[] parametros = (object[])pDataIN;
                object[] pDataOUT1;
                int r = com.EjecutarSQL(parametros, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return r;
            }

            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }

        }
    }
}
