using bridaRex.Antiransomware.Protection.Engine.Win.Handlers;
using System;

namespace bridaRex.Antiransomware.Protection.Engine.Win
{
    /// <summary>
    /// Windows engine that registers one handler per rule method; status from every handler is
    /// routed to HandlerCallBack.
    /// </summary>
    public class ProtectionEngine : ProtectionEngineBase
    {

        public override void Init(Action<Models.ProtectionCallBackData> callBackAction)
        {
            callBack = callBackAction;
            // Adding a method key that is already registered throws, if Handlers is a Dictionary,
            // so Init is meant to run once per instance.
            Handlers.Add(AntiRansomware.Agent.Protection.enProtectionRuleMethod.Registery, new RegistryHandler(HandlerCallBack));
            Handlers.Add(AntiRansomware.Agent.Protection.enProtectionRuleMethod.AccessCheck, new AccessCheckHandler(HandlerCallBack));
        }

        public void HandlerCallBack(TaskStatusData callBackData)
        {
        }

        public Object PerformHardening(System.Threading.CancellationToken cancellationToken)
        { return null; }
        
    }
}
