/*
 * Holds optional Sigma verification settings for event-log monitoring. Its settings factory
 * ignores its input and always returns null.
 */
using System.Collections.Generic;
using bridaRex.AntiRansomware.Agent.Entities;

namespace bridaRex.AntiRansomware.Agent.Configuration.Detection;

public class EventLogMonitorConfiguration
{
    public SigmaVerificationServiceConfiguration? SigmaVerificationServiceConfiguration { get; set; } 

    internal static EventLogMonitorConfiguration? FromSettings(List<SettingEntity>? allSettings)
    {
        return null;
    }
}
