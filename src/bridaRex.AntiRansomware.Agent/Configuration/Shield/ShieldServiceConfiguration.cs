/*
 * Shield service settings holding a task-queue configuration. The settings factory ignores its
 * input and always returns null.
 */
using System.Collections.Generic;
using bridaRex.AntiRansomware.Agent.Configuration.Infrastructure;
using bridaRex.AntiRansomware.Agent.Entities;

namespace bridaRex.AntiRansomware.Agent.Configuration.Shield;
public class ShieldServiceConfiguration
{ 
    public ConcurrentTaskQueueConfiguration Queue { get; set; }
    internal static ShieldServiceConfiguration? FromSettings(List<SettingEntity>? allSettings)
    {
        return null;
    }
}
