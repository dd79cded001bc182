/*
 * Scheduled-jobs settings with no members; the settings factory ignores its input and always
 * returns null.
 */
using System.Collections.Generic;
using bridaRex.AntiRansomware.Agent.Entities;

namespace bridaRex.AntiRansomware.Agent.Configuration.Infrastructure;

public class ScheduledJobsServiceConfiguration
{
    internal static ScheduledJobsServiceConfiguration? FromSettings(List<SettingEntity>? allSettings)
    {
        return null;
    }
}
