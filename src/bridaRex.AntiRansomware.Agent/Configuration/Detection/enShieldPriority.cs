/*
 * Three shield priorities, Low to High, with implicit values zero to two.
 */
namespace bridaRex.AntiRansomware.Agent.Configuration.Detection;

public enum enShieldPriority
{
    Low,
    Medium,
    High
}
