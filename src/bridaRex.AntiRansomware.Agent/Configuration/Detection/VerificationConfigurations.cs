/*
 * Pairs optional task-queue settings with optional YARA verifier settings for verification. The
 * settings factory ignores its input and always returns null.
 */
using System.Collections.Generic;
using bridaRex.AntiRansomware.Agent.Configuration.Infrastructure;
using bridaRex.AntiRansomware.Agent.Entities;

namespace bridaRex.AntiRansomware.Agent.Configuration.Detection;

public class VerificationConfigurations
{
    public ConcurrentTaskQueueConfiguration? VerificationQueue { get; set; }
    public YaraVerifierConfig? YaraVerifier { get; set; }
    internal static VerificationConfigurations? FromSettings(List<SettingEntity>? allSettings)
    {
        return null;
    }
}
