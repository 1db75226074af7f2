/*
 * Exposes the ILowLevelService operations to the rest of the program over a WCF duplex channel.
 * Each method passes its arguments unchanged to base.Channel and returns the service's reply,
 * adding no checks, conversion or state of its own. The InstanceContext given to the constructor
 * holds the local object the service can call back on, so it must exist before the client is
 * built. Channel faults and timeouts reach callers as exceptions from these calls.
 */
namespace ReaderManagement.LowLevelService {
    
    
    /// <summary>
    /// Tells the debugger to step over these one-line forwarding calls instead of into them.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LowLevelServiceClient : System.ServiceModel.DuplexClientBase<ReaderManagement.LowLevelService.ILowLevelService>, ReaderManagement.LowLevelService.ILowLevelService {
        /// <summary>
        /// Initializes the connection to the low-level service.
        /// </summary>
        public LowLevelServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        /// <summary>
        /// Null strings or arrays go to the service as they are, since nothing here checks them.
        /// </summary>
        public int Common_Config(string sHostAddress, string sTemplate, string[] sParameter) {
            return base.Channel.Common_Config(sHostAddress, sTemplate, sParameter);
        }
        
        public int Common_Set(string sControlUnit, string sElement, string sValue) {
            return base.Channel.Common_Set(sControlUnit, sElement, sValue);
        }
        
        public string[] Common_Get(string sControlUnit, string[] sElement) {
            return base.Channel.Common_Get(sControlUnit, sElement);
        }
        
        /// <summary>
        /// Returns nothing itself, and oLink is only carried along with the request.
        /// </summary>
        public void Common_GetAsync(string sControlUnit, string[] sElement, object oLink) {
            base.Channel.Common_GetAsync(sControlUnit, sElement, oLink);
        }
        
        public bool Common_GetAsyncWithFilter(string sControlUnit, string[] sElement, object oLink, string sCondition) {
            return base.Channel.Common_GetAsyncWithFilter(sControlUnit, sElement, oLink, sCondition);
        }
        
        public void Common_SetMarker(string sControlUnit, int nValue) {
            base.Channel.Common_SetMarker(sControlUnit, nValue);
        }
        
        public void Common_SetUserMessage(string sControlUnit, string sText) {
            base.Channel.Common_SetUserMessage(sControlUnit, sText);
        }
        
        /// <summary>
        /// The boolean comes straight from the service. The proxy does not track whether a
        /// subscription is active, so repeated calls are not blocked here.
        /// </summary>
        public bool Common_Subscribe() {
            return base.Channel.Common_Subscribe();
        }
        
        public bool Common_SubscribeFilter(string sCondition) {
            return base.Channel.Common_SubscribeFilter(sCondition);
        }
        
        public bool Common_Unsubscribe() {
            return base.Channel.Common_Unsubscribe();
        }
        
        /// <summary>
        /// The unsigned result is returned unchanged, and an unreachable service shows up as an
        /// exception, not a special value.
        /// </summary>
        public uint Common_Ping() {
            return base.Channel.Common_Ping();
        }
    }
}
