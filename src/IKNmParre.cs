/*
 * Declares, under a fixed COM GUID, the methods COM clients call on this component: Set_Appserver
 * takes two strings, a login returns a status code and error text, and the remote operations take
 * object-typed arguments so variant arrays can cross COM.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmParreBD
{
    [ComVisible(true)]
    [Guid("D8A1C256-C926-4CFD-97B1-CFBAFEF51A96")]
    public interface IKNmParre
    {
        void Set_Appserver(string valueA, string valueB);
        #region Metodos
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        #endregion
    }
}
