/*
 * Holds a Sigma rule path. Its settings factory ignores the given settings and always returns
 * null.
 */
using System.Collections.Generic;
using bridaRex.AntiRansomware.Agent.Entities;

namespace bridaRex.AntiRansomware.Agent.Configuration.Detection;

public class SigmaVerificationServiceConfiguration
{
    public string RulePath { get; set; }

    internal static SigmaVerificationServiceConfiguration? FromSettings(List<SettingEntity>? allSettings)
    {
        return null;
    }
}
