/*
 * Exposes to COM callers an object that forwards each call to a WCF service channel, converting
 * COM-style arguments such as DBNull or boxed arrays into the object arrays the contract takes,
 * and wrapping failures caught around each service call in a COMException. Set_Appserver must run
 * first to build the channel, and ProgramLogin next, because both store the values that
 * InicializaServer later replays to rebuild the channel and log in again. Some methods catch a
 * CommunicationException, call InicializaServer and resend the request once; the others only
 * report the failure. Dispose closes the channel, or aborts it when it is faulted.
 */
using System;
using System.Runtime.InteropServices; //Para importar la Interop
using KNmVicarBD.ServiceReference;
using KactusDiscovery;
using System.ServiceModel;

namespace KNmVicarBD
{
    [ProgId("KNmVicarBD.KNmVicar")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("AF2A93C6-61F1-4446-BD96-F46FA5B50F4F")]
    [ComVisible(true)]
    public class KNmVicar : IKNmVicar, Midas.IAppServer, System.IDisposable
    {
        /// <summary>
        /// The service channel used by every public call; it is null until Set_Appserver runs, so
        /// an earlier call gets a NullReferenceException, which the general catch turns into a
        /// COMException.
        /// </summary>
        private IBridgeService com;
        /// <summary>
        /// g_data_in holds the input of the last ProgramLogin call so InicializaServer can log in
        /// again with it; g_data_out only receives the output of that repeated login.
        /// </summary>
        private object g_data_in, g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Address and service name from the last Set_Appserver call, kept so InicializaServer can
        /// rebuild the channel with the same values.
        /// </summary>
        private string g_serverAddress, g_serviceName;
        /// <summary>
        /// Appended after the exception type name in timeout and transport messages: a timeout in
        /// AS_DataRequest yields "System.TimeoutException" followed directly by this text, while
        /// BuscarFechaServidor, EjecutarSQL and the methods between them put two spaces in between.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmVicar()
        {
        }

        /// <summary>
        /// Set_Appserver disposes the current channel and builds a new one from the stored address,
        /// then the stored login input is sent again. Only a return code of 1 counts as failure and
        /// raises a COMException with the server's error text; any other code is accepted.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_serverAddress, g_serviceName);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        /// <summary>
        /// A FaultException keeps only the server's message, a CommunicationException triggers one
        /// reconnect and resend, and any other exception is reported with its type name in front.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object _obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value so the COM caller receives a Null variant
                // rather than an empty one.
                if (_obj == null)
                    return System.DBNull.Value;
                else
                    return _obj;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                // Single retry: if this second call throws, the exception leaves the method as it
                // is, because a throw inside a catch clause is not handled by the other clauses of
                // the same try.
                object _obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (_obj == null)
                    return System.DBNull.Value;
                else
                    return _obj;
            }
            catch (System.TimeoutException ex)
            {
                // Here a timeout is handled like a dropped connection: reconnect and log in again.
                // The delta is not sent again, as the server may already have applied it.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                // Catch-all for everything else, including a null channel; the type name is joined
                // to the message with no separator.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        /// <summary>
        /// A null CommandText becomes an empty string, and Params becomes an object array, passed
        /// through when it already is one and otherwise wrapped as a single element: DBNull gives
        /// {""} and a boxed 5 gives {5}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) { CommandText = ""; }
            if (Params is System.DBNull) { Params = ""; }
            object[] para;
            if (Params is object[] && !(Params is System.DBNull))
            { para = (object[])Params; }
            else
            { para = new object[] { Params }; }
            try
            {
                object _obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref para, ref OwnerData);
                // Params is reset to an empty string on success, so values the service writes back
                // into para do not reach the caller through Params.
                Params = "";
                return _obj; //rsData
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Here both a transport failure and a timeout reconnect and resend the same
                // request once; a failure of that resend is not converted by the catches below.
                InicializaServer();
                object _obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref para, ref OwnerData);
                Params = "";
                return _obj; //rsData
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                object _obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref para, ref OwnerData);
                Params = "";
                return _obj; //rsData
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull, sent as {""}, or an object array. The cast runs before the try, so
        /// any other type raises an InvalidCastException that skips the handling below.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] inp;
            if (!(Data is System.DBNull))
            { inp = (object[])Data; }
            else
            { inp = new object[] { "" }; }
            try
            {
                return com.AS_DataRequest(ProviderName, inp);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A transport failure reconnects and resends once; a timeout only reports Message,
                // without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, inp);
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
        /// Same handling as AS_DataRequest for a call with no arguments.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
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

        /// <summary>
        /// OwnerData is passed by reference, so the service may replace the caller's value;
        /// failures are handled like AS_DataRequest.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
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
        /// Row and RequestType are passed through unchanged; error handling matches AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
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
        /// Unlike the other AS_ methods, a transport failure here neither reconnects nor retries
        /// and is reported with the exception's own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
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
        /// Replaces the channel. The old channel is released first, as Dispose does, and the values
        /// are stored for later reconnects.
        /// </summary>
        public void Set_Appserver(string serverAddress, string serviceName)
        {
            Dispose();
            g_serverAddress = serverAddress;
            g_serviceName = serviceName;
            // Dispose later casts this channel to IClientChannel, so the channel ServiceWrapper
            // returns has to implement that interface.
            com = new ServiceWrapper<IBridgeService>(serverAddress, serviceName).Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// Passes the service's return code through; InicializaServer treats 1 as failure. The
        /// input is stored before the call, so even a rejected login is what gets replayed on
        /// reconnect. Input that is neither null nor an object array fails the cast inside the try
        /// and comes back as a COMException with only the cast message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] inp = (object[])p_data_in;
                object[] outp;
                int _fnrpta = com.ProgramLogin(inp, out outp, out p_txtError);
                p_data_out = outp;
                return _fnrpta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A transport failure returns 1, the failure code, with the message in p_txtError
                // instead of throwing, so InicializaServer throws it during a reconnect.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                // A timeout is treated like a transport failure; in both cases p_data_out is a
                // boxed 0 rather than an array.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as {""}, and the output array is returned in pDataOUT. The cast
        /// runs outside the try, and neither transport failures nor timeouts reconnect here.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] inp;
            if (pDataIN is System.DBNull)
            {
                inp = new object[] { "" };
            }
            else
            {
                inp = (object[])pDataIN;
            }
            try
            {
                object[] outp;
                int _fnrpta = com.Generic(inp, out outp);
                pDataOUT = outp;
                return _fnrpta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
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
        /// Returns the server's DateTime unchanged; a transport failure or timeout is reported with
        /// Message and does not reconnect.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the code string and returns nothing; failures are reported as in
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast sits inside the try, so a non-null, non-array pArrPrograma is reported as a
        /// COMException naming InvalidCastException, unlike Generic.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] inp = (object[])pArrPrograma;
                object[] outp;
                com.BuscarPathProgramaArreglo(inp, pStParams, pStTipUsua, pStCodUsua, out outp);
                pDataOUT = outp;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer unchanged; the input is cast inside the try, as in
        /// BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] inp = (object[])pDataIN;
                return com.GenerarRMT(inp);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the object array and returns nothing; there is no reconnect on a transport failure
        /// or timeout.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] inp = (object[])pDataIN;
                com.AsignaEmpresa(inp);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's code with the output array in pDataOUT and the error text in
        /// pStError. A transport failure reconnects and resends once.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] inp = (object[])pDataIN;
                object[] outp;
                int _fnrpta = com.EjecutarSQL(inp, out outp, out pStError);
                pDataOUT = outp;
                return _fnrpta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                // Cast again because variables declared inside the try block are not in scope in
                // its catch clauses.
                object[] inp = (object[])pDataIN;
                object[] outp;
                int _fnrpta = com.EjecutarSQL(inp, out outp, out pStError);
                pDataOUT = outp;
                return _fnrpta;
            }
            catch (System.TimeoutException ex)
            {
                // Timeouts reconnect and log in again here too, but the statement is not sent
                // again, as it may already have run on the server.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws; otherwise it
        /// is closed. com keeps its reference afterwards; only Set_Appserver assigns a new channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)com).Abort();
                else
                    ((System.ServiceModel.IClientChannel)com).Close();
            }
        }
    }
}
