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
            Handlers.Add(enProtectionRuleMethod.Registry, new RegistryHandler(HandlerCallBack));
            Handlers.Add(enProtectionRuleMethod.AccessCheck, new AccessCheckHandler(HandlerCallBack));
        }

        public void HandlerCallBack(TaskStatusData callBackData)
        {
        }

        /// <summary>
        /// Applies every rule's recommended value through the handler registered for its method,
        /// then surveys the rules, so each one is reported with the value now in place.
        /// </summary>
        public Object PerformHardening(System.Threading.CancellationToken cancellationToken)
        {
            token = cancellationToken;

            token.Register(() =>
            {
                IsBusy = false;
            });

            IsBusy = true;

            var index = 0;
            foreach (var rule in Rules)
            {
                index++;

                if (token.IsCancellationRequested)
                {
                    break;
                }

                if (Handlers.ContainsKey(rule.Method))
                {
                    Handlers[rule.Method].Invoke(rule);

                    callBack?.Invoke(new Models.ProtectionCallBackData()
                    {
                        MainMessage = $"Hardening {rule.Method}",
                        SubMessage = $"{rule?.Name ?? ""}",
                        Count = Rules.Count,
                        Index = index,
                        Rule = rule
                    });
                }
            }

            // After StopHardening the token passed on is the stopped one, so the survey then ends at
            // once.
            return PerformSystemWideSurvey(token);
        }
        
    }
}
