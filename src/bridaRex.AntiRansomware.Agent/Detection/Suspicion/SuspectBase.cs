using System;

namespace bridaRex.AntiRansomware.Agent.Detection.Suspicion
{
    /// <summary>
    /// Sispect Base class
    /// </summary>
    public abstract class SuspectBase : ISuspect
    {
        /// <inheritdoc />
        public string Doubt { get; set; }
        /// <inheritdoc />
        public string EventType { get; set; }
        /// <inheritdoc />
        public string MonitorName { get; set; }
        /// <inheritdoc />
        public string VerifierName { get; set; }
        /// <inheritdoc />
        public DateTime? EventDatetime { get; set; }
        /// <inheritdoc />
        public DateTime MonitorDateTime { get; set; }
        /// <inheritdoc />
        public DateTime? VerifyDatetime { get; set; }
    }
}
