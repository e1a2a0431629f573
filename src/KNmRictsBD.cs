/*
 * Exposes a remote WCF service to COM clients. Each public method forwards its call through the
 * channel in com, reshaping COM variants such as DBNull or a single value into the object arrays
 * the service contract takes, and raising service failures as COMException. Set_Appserver must run
 * first to build the channel, and ProgramLogin should run next: it records its input, so
 * InicializaServer can rebuild the channel and log in again. AS_ApplyUpdates, AS_GetRecords and
 * EjecutarSQL do this and repeat the call once after a communication failure or a timeout.
 * AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest do it only after a
 * communication failure, and the remaining methods raise the failure at once. Dispose closes or
 * aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmRictsBD.ServiceReference;

namespace KNmRictsBD
{
    /// <summary>
    /// COM clients see the non-Midas operations through this interface, identified by its fixed
    /// Guid; clients bound to it depend on that Guid and on the member order.
    /// </summary>
    [ComVisible(true)]
    [Guid("8B268AE7-2FE0-434D-A2F1-B92D773FF8EA")]
    public interface IKNmRicts
    {
        void Set_Appserver(string pStServidor, string pStServicio);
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
    /// AutoDual exposes every public member, including the Midas.IAppServer methods, through a
    /// generated dual class interface; the ProgId lets scripts and late-bound clients create the
    /// class by name.
    /// </summary>
    [Guid("48900F89-A7D4-4289-97A2-3164C51AA60C")]
    [ProgId("KNmRictsBD.KNmRicts")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmRicts : Midas.IAppServer, IKNmRicts, IDisposable
    {
        /// <summary>
        /// Replaces the exception's own text when a timeout, and in some methods a communication
        /// failure, is raised to the client; it is prefixed with the exception type name.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs. A call made before that hits a NullReferenceException,
        /// which the catch-all handlers wrap as a COMException.
        /// </summary>
        private IKNmRictsWCF com;
        /// <summary>
        /// The last input given to ProgramLogin, replayed by InicializaServer; g_data_out and
        /// g_Txterror are written only by that replayed login.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// The server and service values from the last Set_Appserver call, reused when
        /// InicializaServer rebuilds the channel.
        /// </summary>
        private string g_servidor;
        private string g_servicio;

        /// <summary>
        /// Rebuilds the channel from the last Set_Appserver values and logs in again with the last
        /// ProgramLogin input, so it only works after both have been called once. A failed login
        /// (result 1) is raised with its error text instead of a retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);
            // ProgramLogin turns an unreachable server into result 1, so a reconnect that cannot
            // reach the server also ends here with the communication error text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            g_servidor = pStServidor;
            g_servicio = pStServicio;
            // Each call replaces the channel held in com, so later calls and reconnects use the
            // newest server and service pair.
            com = new KactusDiscovery.ServiceWrapper<IKNmRictsWCF>(pStServidor, pStServicio).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// FaultException derives from CommunicationException, so its catch must stay first;
        /// otherwise faults reported by the service would trigger a reconnect and a repeated call.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object vRet = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a Null
                // variant rather than an Empty one.
                if (vRet == null)
                    return DBNull.Value;
                return vRet;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the call once. The repeated call sits outside any
                // handler, so if it fails, its exception leaves the method unwrapped.
                InicializaServer();

                object vRet = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (vRet == null)
                    return DBNull.Value;
                return vRet;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object vRet = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (vRet == null)
                    return DBNull.Value;
                return vRet;
            }
            catch (Exception exc)
            {
                // The type name and the message are joined with no separator, for example
                // "System.InvalidCastException" followed directly by the cast message.
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// The service contract requires a string and an object array. A null CommandText becomes
        /// "", a DBNull Params becomes "", and any non-array Params is wrapped in a one-element
        /// array: Params 5 is sent as {5}, DBNull as {""}, and an existing object[] as is.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";

            object[] arrParams;
            if (Params is object[])
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            try
            {
                object vRet = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                //recetea los parametros
                Params = "";
                return vRet;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                object vRet = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                //recetea los parametros
                Params = "";
                return vRet;
            }
            catch (TimeoutException)
            {
                // Unlike AS_DataRequest and the methods after it, this method also retries after a
                // timeout.
                InicializaServer();

                object vRet = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                //recetea los parametros
                Params = "";
                return vRet;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Any value other than DBNull is cast straight to object[]. The cast sits before the try,
        /// so a scalar raises InvalidCastException to the caller unwrapped; a null passes the cast
        /// and is sent as a null array.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrData;
            if (!(Data is DBNull))
            {
                arrData = (object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding "", matching the substitution in
                // AS_GetRecords and Generic.
                arrData = new object[1];
                arrData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException exc)
            {
                // Timeouts are not retried here; the client sees the type name followed directly
                // by the inactivity text in Message.
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats once after a communication failure; an error in the
                // repeated call is not wrapped.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                // OwnerData is passed by reference again on the repeated call, so the client
                // receives whatever the successful call leaves in it.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// No reconnect happens here; a communication failure is raised with its own message, as a
        /// fault is.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Keeps the input for InicializaServer before casting, so a later reconnect repeats this
        /// same login. A communication failure or timeout is not raised: it returns 1, as a refused
        /// login does, with the exception text in p_txtError and p_data_out set to 0.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] arrDatos = (object[])p_data_in;
                object[] arrRetorno;
                int intRetorno = com.ProgramLogin(arrDatos, out arrRetorno, out p_txtError);
                p_data_out = arrRetorno;
                return intRetorno;
            }
            catch (FaultException exc)
            {
                // Faults reported by the service are raised, not turned into result 1, so the
                // client can tell a service error from an unreachable server.
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                p_data_out = 0;
                p_txtError = exc.Message;
                return 1;
            }
            catch (TimeoutException exc)
            {
                p_data_out = 0;
                p_txtError = exc.Message;
                return 1;
            }
            catch (Exception exc)
            {
                // Other errors, such as a non-array p_data_in failing the cast, carry only the
                // message, without the type name that most other methods prefix.
                throw new COMException(exc.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrDatos;
            // A DBNull input is sent as {""}. Any other value is cast outside the try, so a
            // non-array raises InvalidCastException unwrapped.
            if (pDataIN is DBNull)
            {
                arrDatos = new object[1];
                arrDatos[0] = "";
            }
            else
            {
                arrDatos = (object[])pDataIN;
            }
            try
            {
                object[] arrRetorno;
                int intRetorno = com.Generic(arrDatos, out arrRetorno);
                pDataOUT = arrRetorno;
                return intRetorno;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                // Generic never reconnects: both a communication failure and a timeout report the
                // type name followed by the inactivity text.
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                // From here on, the type name and the message are separated by two spaces, unlike
                // the AS_ methods.
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // A void call, so success shows only as the absence of an exception.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try here, so a non-array input comes back as a
                // COMException that names InvalidCastException.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] arrReturn;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrReturn);
                // pDataOUT receives the service's result array as an object, so COM sees it as a
                // variant array.
                pDataOUT = arrReturn;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The service's integer is returned unchanged; this wrapper gives it no meaning.
                object[] arrDatos = (object[])pDataIN;
                return com.GenerarRMT(arrDatos);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Like GenerarRMT, the input must already be an object array; DBNull is not
                // substituted here.
                object[] arrDatos = (object[])pDataIN;
                com.AsignaEmpresa(arrDatos);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrDatos = (object[])pDataIN;
                object[] arrReturn;
                // pStError is filled by the service on success; on a repeated call it comes from
                // the second attempt.
                int retorno = com.EjecutarSQL(arrDatos, out arrReturn, out pStError);
                pDataOUT = arrReturn;
                return retorno;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                // After reconnecting, the input is cast again and the call is repeated once; if
                // that attempt fails, its exception propagates unwrapped.
                object[] arrDatos = (object[])pDataIN;
                object[] arrReturn;
                int retorno = com.EjecutarSQL(arrDatos, out arrReturn, out pStError);
                pDataOUT = arrReturn;
                return retorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object[] arrDatos = (object[])pDataIN;
                object[] arrReturn;
                int retorno = com.EjecutarSQL(arrDatos, out arrReturn, out pStError);
                pDataOUT = arrReturn;
                return retorno;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// A faulted channel is aborted because Close would throw on it; any other state is closed
        /// normally, and aborted if Close throws. This does nothing if Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // The object in com must implement IClientChannel, or this cast throws
                // InvalidCastException.
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    try
                    {
                        channel.Close();
                    }
                    catch (Exception)
                    {
                        channel.Abort();
                        // Rethrows after the abort, so the channel's resources are freed and the
                        // caller still learns that Close failed.
                        throw;
                    }
                }
            }
        }
    }
}
