namespace ReaderManagement.LowLevelService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="LowLevelService.ILowLevelService", CallbackContract=typeof(ReaderManagement.LowLevelService.ILowLevelServiceCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface ILowLevelService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILowLevelService/Common_Config", ReplyAction="http://tempuri.org/ILowLevelService/Common_ConfigResponse")]
        int Common_Config(string sHostAddress, string sTemplate, string[] sParameter);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILowLevelService/Common_Set", ReplyAction="http://tempuri.org/ILowLevelService/Common_SetResponse")]
        int Common_Set(string sControlUnit, string sElement, string sValue);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILowLevelService/Common_Get", ReplyAction="http://tempuri.org/ILowLevelService/Common_GetResponse")]
        string[] Common_Get(string sControlUnit, string[] sElement);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILowLevelService/Common_GetAsync")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(string[]))]
        void Common_GetAsync(string sControlUnit, string[] sElement, object oLink);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILowLevelService/Common_GetAsyncWithFilter", ReplyAction="http://tempuri.org/ILowLevelService/Common_GetAsyncWithFilterResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(string[]))]
        bool Common_GetAsyncWithFilter(string sControlUnit, string[] sElement, object oLink, string sCondition);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILowLevelService/Common_SetMarker")]
        void Common_SetMarker(string sControlUnit, int nValue);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILowLevelService/Common_SetUserMessage")]
        void Common_SetUserMessage(string sControlUnit, string sText);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILowLevelService/Common_Subscribe", ReplyAction="http://tempuri.org/ILowLevelService/Common_SubscribeResponse")]
        bool Common_Subscribe();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILowLevelService/Common_SubscribeFilter", ReplyAction="http://tempuri.org/ILowLevelService/Common_SubscribeFilterResponse")]
        bool Common_SubscribeFilter(string sCondition);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILowLevelService/Common_Unsubscribe", ReplyAction="http://tempuri.org/ILowLevelService/Common_UnsubscribeResponse")]
        bool Common_Unsubscribe();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILowLevelService/Common_Ping", ReplyAction="http://tempuri.org/ILowLevelService/Common_PingResponse")]
        uint Common_Ping();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ILowLevelServiceCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILowLevelService/OnCreateNotice")]
        void OnCreateNotice(string sControlUnit);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILowLevelService/OnDestroyNotice")]
        void OnDestroyNotice(string sControlUnit);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILowLevelService/OnChangeNotice")]
        void OnChangeNotice(string sControlUnit, string[] sChanges, string[] sOldValues, string[] sNewValues);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILowLevelService/OnFloatingNotice")]
        void OnFloatingNotice(string sControlUnit, int nFloatingTime);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILowLevelService/OnAsyncGetReply")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(string[]))]
        void OnAsyncGetReply(string sControlUnit, string[] sObjects, string[] sValues, int nElement, int nCount, object oLink);
    }
}
