/*
 * Exposes a WCF service to COM callers. KFdBanpr implements the Midas.IAppServer methods and the
 * IKFdBanpr methods, turns COM variants such as DBNull or boxed arrays into the object[] shapes
 * that IKFdBanprWCF expects, and forwards each call over the single channel held in com.
 * Set_Appserver must run first to build that channel, and ProgramLogin should follow, because its
 * input is stored and replayed by InicializaServer whenever the session is rebuilt. Failures are
 * mapped to COMException: server faults pass their own message, while connection losses and
 * timeouts carry the exception type name plus the inactivity text. Some methods rebuild the
 * session and retry once, some rebuild and still throw, and others only throw; ProgramLogin
 * instead reports transport failures through its return value.
 */
using System;

using System.Runtime.InteropServices;
using System.ServiceModel;

using KactusDiscovery;

using KFdBanprBD.ServiceReference;

namespace KFdBanprBD
{
    /// <summary>
    /// COM clients bind to the non-app-server operations through this interface and its fixed GUID,
    /// so changing a signature or the GUID breaks clients registered against the current
    /// definition.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [Guid("5F520F83-991A-4DE1-9883-A4ECE8E56AFE")]
    public interface IKFdBanpr
    {
        /// <summary>
        /// Must be called before any other member, since it creates the channel that every call
        /// goes through.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Returns 1 with p_txtError filled when the connection is lost or times out; any other
        /// result comes straight from the service.
        /// </summary>
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
        
    }

    /// <summary>
    /// ComVisible with an AutoDual class interface lets COM clients bind early or late to the
    /// public members, and the ProgId lets them create the object by that name.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("B4B51C47-9D19-4546-832C-DB0BCF862B43")]
    [ProgIdAttribute("KFdBanprBD.KFdBanpr")]



    public class KFdBanpr : Midas.IAppServer, IKFdBanpr, IDisposable
    {

        /// <summary>
        /// Appended after the exception type name in the COMException text for connection losses
        /// and timeouts; in the app-server methods the two are joined with no separator, in the
        /// others with two spaces.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs, and replaced on each call of it.
        /// </summary>
        private IKFdBanprWCF com;

        /// <summary>
        /// Login payload kept by ProgramLogin so InicializaServer can log in again on a fresh
        /// channel with the same data.
        /// </summary>
        object g_data_in = null;
        /// <summary>
        /// Receive the outputs of the replayed login in InicializaServer; g_Txterror becomes the
        /// exception text when that login returns 1.
        /// </summary>
        object g_data_out = null;
        string g_Txterror = null;
        /// <summary>
        /// Endpoint arguments from the last Set_Appserver call, reused when the channel is rebuilt.
        /// </summary>
        string g_valueA = null;
        string g_valueB = null;

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                Object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, so the COM caller receives a Null
                // variant rather than an empty one.
                if (Result == null)
                    return DBNull.Value;
                else
                    return Result;
            }
            //Excepciones ocurridas aqui y cuando se consumen los metodos
            catch (FaultException ex)
            {
                // Server faults reach the caller with the service's own message; this catch comes
                // before the CommunicationException one because FaultException derives from it.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The server may already have applied the delta, so it is not sent again: the
                // channel is rebuilt and the caller gets the inactivity text.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (TimeoutException ex)
            {
                // Treated like a connection loss: the session is rebuilt but the delta is not
                // resent.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM inputs and calls the service; on a connection loss or timeout it
        /// rebuilds the session and repeats the same request once.
        /// </summary>
        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A Null variant becomes an empty string, which the next step wraps, so the service
            // receives { "" } instead of DBNull.
            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] aParams;

            // The contract takes object[]; a single value such as a string is wrapped in a
            // one-element array, while an array is passed unchanged.
            if (Params is object[])
                aParams = (object[])Params;
            else
            {
                aParams = new object[1];
                aParams[0] = Params;
            }

            try
            {
                Object RetVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = ""; // VB usa la propiedad de arreglo paa enviar el CommandText como parte de Params, por tanto Params debe ser vacio
                return RetVal;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The retry runs outside any handler of this try, so a second failure, or the
                // COMException from a failed re-login, reaches the caller as thrown.
                InicializaServer();

                Object RetVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = ""; // VB usa la propiedad de arreglo paa enviar el CommandText como parte de Params, por tanto Params debe ser vacio
                return RetVal;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();

                Object RetVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = ""; // VB usa la propiedad de arreglo paa enviar el CommandText como parte de Params, por tanto Params debe ser vacio
                return RetVal;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_DataRequest(string ProviderName, Object Data)
        {
            object[] aData;
            // This cast runs before the try, so a Data value that is not an array raises
            // InvalidCastException directly instead of a COMException; a Null variant is sent as {
            // "" }.
            if (!(Data is System.DBNull))
                aData = (object[])Data;
            else
            {
                aData = new object[1];
                aData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Only a connection loss gets a rebuilt session and a single retry; a timeout is
                // reported without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the AS_DataRequest pattern: one retry on a fresh session after a connection
        /// loss, none after a timeout.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// No reconnect or retry here: a connection loss is reported with only its message, a
        /// timeout with the type name and inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Rebuilds the channel from the stored endpoint values and replays the stored login, so
        /// the new session is logged in before any retry uses it.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);

            // A result of 1 is treated as a failed login and its error text is raised to the COM
            // caller. ProgramLogin itself turns communication failures and timeouts into a 1
            // result, so a second connection loss here throws that failure's text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                 throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }


        /// <summary>
        /// Creates no channel; until Set_Appserver is called com is null, and any service call
        /// fails with a NullReferenceException wrapped in a COMException.
        /// </summary>
        public KFdBanpr()
        { }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            
            // Each call aborts and replaces the channel, so every later call, including the retries
            // in the catch blocks, uses the most recent endpoint values.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The IClientChannel casts here and in Dispose require the Channel object to implement
            // that interface.
            com = new ServiceWrapper<IKFdBanprWCF>(valueA, valueB).Channel;
        }

        #region Implementacion IKFdBanpr
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast so InicializaServer replays exactly what the caller
                // passed; a value that is not an array fails the cast and surfaces as a
                // COMException with that message.
                g_data_in = p_data_in;
                Object[] aData = (Object[])p_data_in;
                Object[] aDataOut;
                int RetVal = com.ProgramLogin(aData, out aDataOut, out p_txtError);
                p_data_out = aDataOut;
                return RetVal;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // On a connection loss or timeout the method returns 1 with a boxed 0 as output
                // and the exception message as error text instead of throwing; InicializaServer
                // relies on this to detect a failed reconnect.
                p_data_out = 0;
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] aData;
            // A Null variant is sent as { "" }; any other value must be an array, or the cast
            // throws InvalidCastException outside the try.
            if (!(pDataIN is System.DBNull))
                aData = (Object[])pDataIN;
            else
            {
                aData = new object[1];
                aData[0] = "";
            }

            try
            {
                Object[] aDataOut;
                int RetVal = com.Generic(aData, out aDataOut);
                pDataOUT = aDataOut;
                return RetVal;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No reconnect: connection losses and timeouts only raise the inactivity text, and
                // the channel stays as it is until another method rebuilds it.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        //Implementacion de cada metodo del WCF

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // No retry or reconnect; failures of any kind become a COMException.
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a pArrPrograma that is not an array becomes a
                // COMException carrying the type name and message.
                Object[] aData = (Object[])pArrPrograma;
                Object[] aDataOut;
                com.BuscarPathProgramaArreglo(aData, pStParams, pStTipUsua, pStCodUsua, out aDataOut);
                pDataOUT = aDataOut;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                Object[] aData = (Object[])pDataIN;
                return com.GenerarRMT(aData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                Object[] aData = (Object[])pDataIN;
                com.AsignaEmpresa(aData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                 throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                Object[] aData = (Object[])pDataIN;
                Object[] aDataOut;
                int RetVal = com.EjecutarSQL(aData, out aDataOut, out pStError);
                pDataOUT = aDataOut;
                return RetVal;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The server may already have run the statement, so it is not sent again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                // If the re-login fails, the COMException from InicializaServer is thrown instead
                // of this one, so the caller sees the login error rather than the inactivity text.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        #endregion
        private void OnChannelFaulted(Object sender, EventArgs e)
        { }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because Close on it would throw; any other state is
                // closed normally.
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }

    }
}
