/*
 * Declares the COM-visible interface that KBiPlRed implements, listing the operations it forwards
 * to its WCF service, in addition to the IAppServer members.
 */
using System;
using System.Runtime.InteropServices;

namespace KBiPlRedBD
{
    /// <summary>
    /// The fixed Guid is the interface identity that COM clients bind to.
    /// </summary>
    [ComVisible(true), Guid("5D64A421-3176-48F5-A853-88E0A5D8AD64")]
    public interface IKBiPlRed
    {
        void Set_Appserver(string host, string port); 
        int ProgramLogin(object p_data_in,out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
