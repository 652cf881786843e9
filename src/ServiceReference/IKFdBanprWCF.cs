namespace KFdBanprBD.ServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKFdBanprWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKFdBanprWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdBanprWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKFdBanprWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        System.Object AS_ApplyUpdates(string ProviderName, System.Object Delta, int MaxErrors, out int ErrorCount, ref System.Object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdBanprWCF/AS_GetRecords", ReplyAction="http://kactus/IKFdBanprWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        System.Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref System.Object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdBanprWCF/AS_DataRequest", ReplyAction="http://kactus/IKFdBanprWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        System.Object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdBanprWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKFdBanprWCF/AS_GetProviderNamesResponse")]
        System.Object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdBanprWCF/AS_GetParams", ReplyAction="http://kactus/IKFdBanprWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        System.Object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdBanprWCF/AS_RowRequest", ReplyAction="http://kactus/IKFdBanprWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        System.Object AS_RowRequest(string ProviderName, System.Object Row, int RequestType, ref System.Object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdBanprWCF/AS_Execute", ReplyAction="http://kactus/IKFdBanprWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref System.Object Params, ref System.Object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdBanprWCF/ProgramLogin", ReplyAction="http://kactus/IKFdBanprWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdBanprWCF/Generic", ReplyAction="http://kactus/IKFdBanprWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdBanprWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKFdBanprWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdBanprWCF/ActualizarSalidas", ReplyAction="http://kactus/IKFdBanprWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdBanprWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKFdBanprWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdBanprWCF/GenerarRMT", ReplyAction="http://kactus/IKFdBanprWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdBanprWCF/AsignaEmpresa", ReplyAction="http://kactus/IKFdBanprWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdBanprWCF/EjecutarSQL", ReplyAction="http://kactus/IKFdBanprWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
