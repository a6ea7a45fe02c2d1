/*
 * Exposes a COM object (ProgId KNmPasalBD.KNmPasal) that forwards the data calls of IKNmPasal and
 * Midas.IAppServer over a WCF channel to the IKNmPasalWCF service, and turns WCF failures into
 * COMException for the COM caller. A caller first calls Set_Appserver to build the channel and
 * then ProgramLogin. The arguments of both are kept in fields, so InicializaServer can rebuild the
 * channel and log in again. Several methods do that after a CommunicationException and then retry
 * the call once, while others only report the error. Variant inputs such as DBNull or single
 * values are reshaped into object arrays before they are sent.
 */
using System;
using KNmPasalBD;
using KNmPasalBD.ServiceReference;
using KactusDiscovery;
using System.Runtime.InteropServices;

namespace KNmPasalBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("3E16530C-EC9C-4989-ACAC-2874DD459527")]
    [ProgId("KNmPasalBD.KNmPasal")]
    public class KNmPasal : IKNmPasal, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Text added after an exception's full type name for timeouts and for some communication
        /// errors. The Midas methods and Generic add it with nothing in between, giving
        /// "System.TimeoutException" followed directly by this sentence. The other IKNmPasal
        /// methods put two spaces between the type name and the text.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Null until Set_Appserver runs. Any call made before that fails with a
        /// NullReferenceException inside its try block, and the COM caller receives it as a
        /// COMException.
        /// </summary>
        private IKNmPasalWCF com;
        /// <summary>
        /// Last input handed to ProgramLogin. InicializaServer replays it on every reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the output and the error text of the replayed login in InicializaServer.
        /// Only g_Txterror is read afterwards, as the text of the thrown COMException.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;


        /// <summary>
        /// Arguments of the last Set_Appserver call, kept so the channel can be rebuilt with the
        /// same values.
        /// </summary>
        private string g_valueA;
        private string g_valueB;


        /// <summary>
        /// Public parameterless constructor, as needed to create the object through COM. The
        /// channel is not built here, so Set_Appserver must be called before any other method.
        /// </summary>
        public KNmPasal()
        {

        }
        /// <summary>
        /// Rebuilds the channel and logs in again with the saved arguments. A login result of 1
        /// becomes a COMException, so a failed reconnect stops the caller's retry before the
        /// request is sent again. ProgramLogin turns communication errors and timeouts into a
        /// return of 1, so those failures also surface here as COMException.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }


        }

        #region Implementación de Midas.IAppServer

        /// <summary>
        /// On a communication error this reconnects, logs in again and retries once. A second
        /// failure inside the catch block escapes as the raw WCF exception, not as a COMException.
        /// On a timeout it reconnects and logs in again, but reports the failure without a retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            object RETURN;

            try
            {

                RETURN = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (RETURN == null)
                {
                    // A null result is returned as DBNull.Value, which COM marshals as a Null
                    // variant instead of Empty.
                    return DBNull.Value;
                }

                else
                {
                    return RETURN;
                }

            }

            catch (System.ServiceModel.FaultException Ex)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // above the CommunicationException catch. Otherwise a fault raised by the service
                // would cause a reconnect and a retry. Only the fault's message reaches the
                // caller.
                throw new COMException(Ex.Message);
            }

            catch (System.ServiceModel.CommunicationException Ex)
            {
                InicializaServer();
                RETURN = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (RETURN == null)
                {
                    return DBNull.Value;
                }

                else
                {
                    return RETURN;
                }
            }


            catch (System.TimeoutException Ex)
            {
                // The server may have applied the delta before the time-out, so it is not sent again.
                InicializaServer();
                throw new COMException(Ex.GetType().FullName + Message);

            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }


        }
        /// <summary>
        /// Reshapes Params into the object[] the service expects. DBNull becomes [""], an array is
        /// passed through unchanged, and any other value, such as 5, becomes the one-element array
        /// [5]. A null CommandText is sent as "". Unlike AS_ApplyUpdates, a timeout here also
        /// reconnects and retries once. A failure during either retry escapes the catch block as
        /// the raw exception.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {


            object[] ParamsEnviarNet;

            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }

            if (Params is Object[] && !(Params is DBNull))
            {
                ParamsEnviarNet = (object[])Params;
            }

            else
            {
                ParamsEnviarNet = new object[1];
                ParamsEnviarNet[0] = Params;
            }

            object RETURN;


            try
            {

                RETURN = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsEnviarNet, ref OwnerData);
                // The caller's Params comes back as "". The array the service may have updated by
                // reference stays local to this method.
                Params = "";
                return RETURN;

            }

            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }

            catch (System.ServiceModel.CommunicationException Ex)
            {
                InicializaServer();
                RETURN = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsEnviarNet, ref OwnerData);
                Params = "";
                return RETURN;

            }


            catch (System.TimeoutException Ex)
            {

                InicializaServer();

                RETURN = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsEnviarNet, ref OwnerData);
                Params = "";
                return RETURN;

            }

            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }
        /// <summary>
        /// A DBNull Data is sent as [""]. Anything else is cast to object[] before the try block,
        /// so a value that is not an array surfaces as a plain InvalidCastException rather than a
        /// COMException. A communication error reconnects and retries once, while a timeout is only
        /// reported.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] ParamsEnviarNet;

            if (!(Data is DBNull))
            {

                ParamsEnviarNet = (object[])Data;
            }

            else
            {
                ParamsEnviarNet = new object[1];
                ParamsEnviarNet[0] = "";
            }


            try
            {

                return com.AS_DataRequest(ProviderName, ParamsEnviarNet);

            }

            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }

            catch (System.ServiceModel.CommunicationException Ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, ParamsEnviarNet);

            }


            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);

            }

            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }








        }
        /// <summary>
        /// A communication error reconnects and retries once. A timeout is reported without
        /// reconnecting. AS_GetParams and AS_RowRequest follow the same pattern.
        /// </summary>
        public object AS_GetProviderNames()
        {


            try
            {

                return com.AS_GetProviderNames();

            }

            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }

            catch (System.ServiceModel.CommunicationException Ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();

            }


            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);

            }

            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {



            try
            {

                return com.AS_GetParams(ProviderName, ref OwnerData);

            }

            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }

            catch (System.ServiceModel.CommunicationException Ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }


            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);

            }

            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }


        }
        /// <summary>
        /// Row is sent as it arrives, without the array reshaping that AS_DataRequest applies to
        /// Data.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {


            try
            {

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }

            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }

            catch (System.ServiceModel.CommunicationException Ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }


            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);

            }

            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        /// <summary>
        /// This is the only Midas method that neither reconnects nor retries. A communication error
        /// is reported with just its message, and the channel is left unchanged.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {

                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);


            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }

            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.Message);
            }

            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        #endregion Implementación de Midas.IAppServer

        #region Implementación de IKNmPasal

        /// <summary>
        /// Returns the service's code, where 1 means an error described in p_txtError.
        /// Communication errors and timeouts do not throw. They return 1 with the exception
        /// message, and p_data_out is set to the boxed integer 0, which lets InicializaServer raise
        /// its own COMException. Any other failure, including an input that is not an object array,
        /// arrives as a COMException carrying only the message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {

            try
            {

                // Stored before the cast. An input that is not an array is therefore kept and
                // replayed on a later reconnect, where it fails the cast again.
                g_data_in = p_data_in;

                Object[] Params = ((object[])p_data_in);


                int intResultado;

                Object[] objTemp;

                intResultado = com.ProgramLogin(Params, out objTemp, out p_txtError);
                p_data_out = objTemp;
                return intResultado;


            }

            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }

            catch (System.ServiceModel.CommunicationException Ex)
            {

                p_data_out = 0;
                p_txtError = Ex.Message;
                return 1;
            }

            catch (System.TimeoutException Ex)
            {



                p_data_out = 0;
                p_txtError = Ex.Message;
                return 1;
            }

            catch (Exception Ex)
            {
                throw new COMException(Ex.Message);
            }

        }
        /// <summary>
        /// A DBNull input is sent as [""]. Other input is cast to object[] outside the try block.
        /// No reconnect happens here: communication errors and timeouts both become a COMException
        /// with the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] ParamsEnviarNet;


            if (pDataIN is DBNull)
            {
                ParamsEnviarNet = new Object[1];
                ParamsEnviarNet[0] = "";
            }
            else
            {
                ParamsEnviarNet = ((object[])pDataIN);
            }


            try
            {



                int intResultado;

                Object[] objTemp;

                intResultado = com.Generic(ParamsEnviarNet, out objTemp);
                pDataOUT = objTemp;
                return intResultado;


            }

            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }

            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }

            catch (System.TimeoutException Ex)
            {

                throw new COMException(Ex.GetType().FullName + Message);
            }

            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        /// <summary>
        /// Returns the server's date and time. Every failure becomes a COMException, and none of
        /// them triggers a reconnect. The four methods that follow handle errors the same way.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {

            try
            {

                return com.BuscarFechaServidor();
            }

            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }

            catch (System.ServiceModel.CommunicationException Ex)
            {

                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }

            catch (System.TimeoutException Ex)
            {

                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }

            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }

        /// <summary>
        /// The program code is forwarded unchanged, and no result is returned.
        /// </summary>
        public void ActualizarSalidas(String pStCodProg)
        {

            try
            {
                com.ActualizarSalidas(pStCodProg);
            }

            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }

            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }

            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }

            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }

        /// <summary>
        /// The cast of pArrPrograma sits inside the try block, so a value of the wrong type is
        /// reported as a COMException naming System.InvalidCastException. The service's output
        /// array is handed back as pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua,
                                                                               String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                Object[] pArrProgramaArreglo = ((object[])pArrPrograma);
                Object[] objTemp;

                com.BuscarPathProgramaArreglo(pArrProgramaArreglo, pStParams, pStTipUsua, pStCodUsua, out objTemp);
                pDataOUT = objTemp;

            }

            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }

            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }

            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }

            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }

        /// <summary>
        /// Returns the service's integer result as it is. The input must be an object array.
        /// </summary>
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                Object[] pRMT = ((object[])pDataIN);

                return com.GenerarRMT(pRMT);

            }

            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }

            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }

            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }

            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }

        /// <summary>
        /// Sends the object array to the service and gets no result back.
        /// </summary>
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                Object[] pEmpresa = ((object[])pDataIN);
                com.AsignaEmpresa(pEmpresa);


            }

            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }

            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }

            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }

            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }
        /// <summary>
        /// A dropped connection triggers one reconnect, a fresh login and a single retry with the
        /// same input. A timeout triggers the reconnect and login, but is reported without a retry.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {


            try
            {
                Object[] pSQL = ((object[])pDataIN);

                int intResultado;

                Object[] objTemp;


                intResultado = com.EjecutarSQL(pSQL, out objTemp, out pStError);

                pDataOUT = objTemp;
                return intResultado;

            }

            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }

            catch (System.ServiceModel.CommunicationException Ex)
            {

                // If the replayed login returns 1, InicializaServer throws a COMException and the
                // statement is not sent again.
                InicializaServer();

                // The input is cast again because pSQL from the try block is out of scope here. If
                // this retry fails, the exception leaves the method without being wrapped.
                Object[] pSQL = ((object[])pDataIN);

                int intResultado;

                Object[] objTemp;

                intResultado = com.EjecutarSQL(pSQL, out objTemp, out pStError);

                pDataOUT = objTemp;
                return intResultado;
            }

            catch (System.TimeoutException Ex)
            {

                // The server may have run the statement before the time-out, so it is not sent again.
                InicializaServer();
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }

            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }
        #endregion Implementación de IKNmPasal

        #region Implementación de Métodos Generales
        /// <summary>
        /// This aborts the previous channel and replaces it. It also stores the arguments so that
        /// InicializaServer can reconnect.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;

            if (com != null)
            {
                ((System.ServiceModel.IClientChannel)com).Abort();
            }

            // Nothing here repeats the login. Callers other than InicializaServer must call
            // ProgramLogin after this.
            com = new ServiceWrapper<IKNmPasalWCF>(valueA, valueB).Channel;

        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                // Any other state is closed normally.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }

                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }
        #endregion Implementación de Métodos Generales
    }
}
