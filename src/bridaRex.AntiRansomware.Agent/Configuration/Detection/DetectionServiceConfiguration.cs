/*
 * Groups the verification, shield-monitor and event-log settings used for detection, and builds
 * them from stored settings by passing the same list to each section's own factory.
 */
using System.Collections.Generic;
using bridaRex.AntiRansomware.Agent.Configuration.Infrastructure;
using bridaRex.AntiRansomware.Agent.Entities;

namespace bridaRex.AntiRansomware.Agent.Configuration.Detection;

public class DetectionServiceConfiguration
{
    public VerificationConfigurations VerificationService { get; set; } = new();
    
    public ShieldMonitorServiceConfiguration ShieldMonitorService { get; set; } = new();
    public EventLogMonitorConfiguration EventLogMonitor { get; set; } = new();

    /// <summary>
    /// Always returns a new object, despite the nullable return type. Section factories that return
    /// null, as the verification and event-log ones shown do, leave those properties null even
    /// though their initializers create instances.
    /// </summary>
    internal static DetectionServiceConfiguration? FromSettings(List<SettingEntity>? allSettings)
    {
        return new()
        {
           VerificationService = VerificationConfigurations.FromSettings(allSettings),
           ShieldMonitorService = ShieldMonitorServiceConfiguration.FromSettings(allSettings),
           EventLogMonitor = EventLogMonitorConfiguration.FromSettings(allSettings)   
        };
    }
}
