using System;

namespace bridaRex.AntiRansomware.Agent.Detection.Suspicion
{
    /// <summary>
    /// Suspected ProcessCreate event
    /// </summary>
    public class SuspectedProcess : SuspectedFile, ISuspectedProcess
    {
        /// <inheritdoc />
        public uint ProcessId { get; set; }

        /// <inheritdoc />
        public Guid? ProcessGuid { get; set; }
    }
}
