using System;
using System.ServiceModel;


namespace AppServerBridge.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmFaRevWCF", SessionMode = System.ServiceModel.SessionMode.Required)]
    public interface IAppServerService
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFaRevWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmFaRevWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFaRevWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmFaRevWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFaRevWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmFaRevWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFaRevWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmFaRevWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFaRevWCF/AS_GetParams", ReplyAction="http://kactus/IKNmFaRevWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFaRevWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmFaRevWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFaRevWCF/AS_Execute", ReplyAction="http://kactus/IKNmFaRevWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFaRevWCF/ProgramLogin", ReplyAction="http://kactus/IKNmFaRevWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFaRevWCF/Generic", ReplyAction="http://kactus/IKNmFaRevWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFaRevWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmFaRevWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFaRevWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmFaRevWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFaRevWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmFaRevWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFaRevWCF/GenerarRMT", ReplyAction="http://kactus/IKNmFaRevWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFaRevWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmFaRevWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFaRevWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmFaRevWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFaRevWCF/ManageTransaction", ReplyAction="http://kactus/IKNmFaRevWCF/ManageTransactionResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int ManageTransaction(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
