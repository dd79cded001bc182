/*
 * Sigma rule levels from Unknown (zero) up to Critical (five).
 */
namespace bridaRex.AntiRansomware.Agent.Enums;

public enum SigmaRuleScore
{
    Unknown,
    Informational,
    Low,
    Medium,
    High,
    Critical
}
