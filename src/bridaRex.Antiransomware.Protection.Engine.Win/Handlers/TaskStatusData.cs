/*
 * Status report a handler passes to its callback: the handler itself, the rule, a message, a
 * progress number and any exception.
 */
using bridaRex.AntiRansomware.Agent.Protection;
using System;

namespace bridaRex.Antiransomware.Protection.Engine.Win.Handlers
{
    public class TaskStatusData
    {
      

        /// <summary>
        /// The handlers here always pass 0.
        /// </summary>
        public int Progress { get; set; }

        public string StatusMessage { get; set; }

        public IProtectionHandler Handler { get; set; }

        public IProtectionRule Rule { get; set; }

        public Exception Exception { get; set; }
    }
}
