/*
 * Declares a COM-visible set of operations: login, generic, SQL, transaction and lookup calls.
 * Arrays are taken and returned as plain object so COM variants can carry them.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace AppServerBridge
{
    /// <summary>
    /// The fixed Guid keeps the interface identity that COM clients bind to stable.
    /// </summary>
    [ComVisible(true), Guid("C8E8A33B-DF09-4CAB-8F7B-14BC2F1504AC")]
    public interface IAppServerCom
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out  object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int ManageTransaction(object pDataIn, out object pDataOut, out string pStError);
    }
}
