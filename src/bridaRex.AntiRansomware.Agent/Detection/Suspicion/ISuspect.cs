/*
 * Common fields of a suspected item: doubt text, event type, the monitor and verifier names, and
 * three timestamps, of which only the monitor time is non-nullable.
 */
using System;

namespace bridaRex.AntiRansomware.Agent.Detection.Suspicion;

public interface ISuspect
{
   string Doubt { get; set; }
   string EventType { get; set; }
   string MonitorName { get; set; }
   string VerifierName { get; set; }
   DateTime? EventDatetime { get; set; }
   DateTime MonitorDateTime { get; set; }
   DateTime? VerifyDatetime { get; set; }
}
