/*
 * Describes hardening rules. Each rule has an identifier, a name, a class name and namespace, a
 * category, a severity, the method used for it, and default and recommended values kept as
 * strings. The enums list the comparison operators, categories, methods and severities, plus the
 * survey status.
 */
using bridaRex.AntiRansomware.Agent.Protection;

namespace bridaRex.Antiransomware.Protection;

public interface IProtectionRule
{
    /// <summary>
    /// Category and Severity are nullable, so a rule may carry neither.
    /// </summary>
    enProtectionRuleCategory? Category { get; set; }
    string ClassName { get; set; }
    string DefaultValue { get; set; }
    string Identifier { get; set; }
    enProtectionRuleMethod Method { get; set; }
    string Name { get; set; }
    string Namespace { get; set; }
    string RecommendedValue { get; set; }
    enProtectionRuleSeverity? Severity { get; set; }
}

/// <summary>
/// Comparison operators with implicit values zero to three, starting at Equals.
/// </summary>
public enum enProtectionRuleOperator
{
    Equals,GreaterOrEqual,SmallerOrEqual,Contains
}

public enum enProtectionRuleCategory
{
    Features,
    AccountPolicies,
    UserRightsAssignment,
    SecurityOptions,
    WindowsFirewall,
    AdvancedAuditPolicyConfiguration,
    AdministrativeTemplatesControlPanel,
    AdministrativeTemplatesNetwork,
    AdministrativeTemplatesPowerShellCore,
    AdministrativeTemplatesPrinters,
    AdministrativeTemplatesStartMenuandTaskbar,
    AdministrativeTemplatesSystem,
    AdministrativeTemplatesWindowsComponents,
    MicrosoftDefenderAntivirus,
    MicrosoftDefenderExploitGuard,
    PowerShell,
    MSSecurityGuide,
    MSSLegacy,
    ScheduledTask,
    SystemServices,
}

public enum enProtectionRuleMethod
{
    /// <summary>
    /// Unknown is the zero value, so a Method that was never set reads as Unknown.
    /// </summary>
    Unknown,
    WindowsOptionalFeature,
    Secedit,
    Accountpolicy,
    AccessCheck,
    Registry,
    Auditpol,
    RegistryList,
    CimInstance,
    BitLockerVolume,
    MpComputerStatus,
    MpPreferenceExclusion,
    MpPreferenceAsr,
    ScheduledTask,
    Service,
    Processmitigation,
    BcdEdit,
    FirewallRule,
}

/// <summary>
/// Severities with implicit values zero to two, Low to High.
/// </summary>
public enum enProtectionRuleSeverity
{
    Low,Medium,High
}

/// <summary>
/// Survey result status; an Empty result gets no grid row.
/// </summary>
public enum enProtectionRuleSurvayStatus
{
    Empty
}
