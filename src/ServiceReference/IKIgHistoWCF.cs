using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KIgHistoBD.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://valrevia", ConfigurationName = "ServiceReference.IKIgHistoWCF", SessionMode = SessionMode.Required)]
    public interface IKIgHistoWCF
    {
        [OperationContract(Action = "http://valrevia/IKIgHistoWCF/AS_ApplyUpdates", ReplyAction = "http://valrevia/IKIgHistoWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://valrevia/IKIgHistoWCF/AS_GetRecords", ReplyAction = "http://valrevia/IKIgHistoWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://valrevia/IKIgHistoWCF/AS_DataRequest", ReplyAction = "http://valrevia/IKIgHistoWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://valrevia/IKIgHistoWCF/AS_GetProviderNames", ReplyAction = "http://valrevia/IKIgHistoWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://valrevia/IKIgHistoWCF/AS_GetParams", ReplyAction = "http://valrevia/IKIgHistoWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://valrevia/IKIgHistoWCF/AS_RowRequest", ReplyAction = "http://valrevia/IKIgHistoWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://valrevia/IKIgHistoWCF/AS_Execute", ReplyAction = "http://valrevia/IKIgHistoWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://valrevia/IKIgHistoWCF/ProgramLogin", ReplyAction = "http://valrevia/IKIgHistoWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://valrevia/IKIgHistoWCF/Generic", ReplyAction = "http://valrevia/IKIgHistoWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://valrevia/IKIgHistoWCF/BuscarFechaServidor", ReplyAction = "http://valrevia/IKIgHistoWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://valrevia/IKIgHistoWCF/ActualizarSalidas", ReplyAction = "http://valrevia/IKIgHistoWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://valrevia/IKIgHistoWCF/BuscarPathProgramaArreglo", ReplyAction = "http://valrevia/IKIgHistoWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://valrevia/IKIgHistoWCF/GenerarRMT", ReplyAction = "http://valrevia/IKIgHistoWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://valrevia/IKIgHistoWCF/AsignaEmpresa", ReplyAction = "http://valrevia/IKIgHistoWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://valrevia/IKIgHistoWCF/EjecutarSQL", ReplyAction = "http://valrevia/IKIgHistoWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
