using System;
using System.ServiceModel;

namespace KNmRictsBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmRictsWCF", SessionMode = SessionMode.Required)]
    public interface IKNmRictsWCF
    {
        [OperationContract(Action = "http://kactus/IKNmRictsWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmRictsWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        [OperationContract(Action = "http://kactus/IKNmRictsWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmRictsWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        [OperationContract(Action = "http://kactus/IKNmRictsWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmRictsWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        [OperationContract(Action = "http://kactus/IKNmRictsWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmRictsWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        [OperationContract(Action = "http://kactus/IKNmRictsWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmRictsWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        [OperationContract(Action = "http://kactus/IKNmRictsWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmRictsWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        [OperationContract(Action = "http://kactus/IKNmRictsWCF/AS_Execute", ReplyAction = "http://kactus/IKNmRictsWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmRictsWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmRictsWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmRictsWCF/Generic", ReplyAction = "http://kactus/IKNmRictsWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmRictsWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmRictsWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmRictsWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmRictsWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        [OperationContract(Action = "http://kactus/IKNmRictsWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmRictsWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmRictsWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmRictsWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmRictsWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmRictsWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmRictsWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmRictsWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

    }
}
