/*
 * Declares the COM-visible interface, under a fixed GUID, that KNmVicar implements for channel
 * setup, login and the other calls it forwards to the bridge service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmVicarBD
{
    [System.Runtime.InteropServices.Guid("782D116F-3456-4314-A582-458CC10F8490")]
    [ComVisible(true)]
    public interface IKNmVicar
    {
        /// <summary>
        /// Call this first: every other member here goes through the channel it creates.
        /// </summary>
        void Set_Appserver(string serverAddress, string serviceName);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
