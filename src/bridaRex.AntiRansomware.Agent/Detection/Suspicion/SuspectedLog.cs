using bridaRex.AntiRansomware.Agent.Detection.LogEvent;
using System;
using System.Collections.Generic;

namespace bridaRex.AntiRansomware.Agent.Detection.Suspicion
{
    /// <summary>
    /// Suspected process event
    /// </summary>
    public class SuspectedLog : SuspectedProcess, ISuspectedLog
    {
        /// <summary>
        /// Attribute to hold user
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Command line of LogEvent
        /// </summary>
        public string CommandLine { get; set; }

        /// <summary>
        /// Image of LogEvent
        /// </summary>
        public string Image { get; set; }

        /// <inheritdoc />
        public DateTime? TimeEventLogged { get; set; }

        /// <inheritdoc />
        public List<EventData> EventDatas { get; set; } = new();
    }
}
