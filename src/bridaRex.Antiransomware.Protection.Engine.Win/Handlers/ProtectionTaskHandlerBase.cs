/*
 * Common base for rule handlers. It keeps the status callback given to the constructor and gives
 * subclasses InvokeCallBack, which wraps a rule, message, progress and optional exception into
 * TaskStatusData. Subclasses supply Name, Method, Invoke, SetDefault and Survey.
 */
using bridaRex.AntiRansomware.Agent.Protection;
using System;

namespace bridaRex.Antiransomware.Protection.Engine.Win.Handlers
{
    public abstract class ProtectionTaskHandlerBase : IProtectionHandler
    {


        /// <summary>
        /// May be null, in which case InvokeCallBack does nothing.
        /// </summary>
        protected Action<TaskStatusData> callBack;

        protected abstract string Name { get; }

        protected abstract enProtectionRuleMethod Method { get; }

        public abstract ExecutionResult Invoke(ProtectionRule rule);
        public abstract ExecutionResult SetDefault(ProtectionRule rule);
        public abstract SurveyResult Survey(ProtectionRule rule);

        public ProtectionTaskHandlerBase(Action<TaskStatusData> callBack)
        {
            this.callBack = callBack;
        }
      
        protected void InvokeCallBack(ProtectionRule rule, string statusMessage, int progress, Exception ex = null)
        {
            // Handler is set to this, so a receiver can tell which handler sent the report.
            callBack?.Invoke(
                new TaskStatusData
                {
                    Handler = this,
                    Rule = rule,
                    StatusMessage = statusMessage,
                    Progress=progress,
                    Exception = ex

                }) ;
        }
    }
}
