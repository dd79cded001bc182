/*
 * Holds one protection rule: its identity, check method and argument, registry path and item,
 * class, namespace and property names, and default and recommended values.
 */
using bridaRex.Antiransomware.Protection;

namespace bridaRex.AntiRansomware.Agent.Protection;

public class ProtectionRule : IProtectionRule
{
    public int Id { get; set; }

    public string Identifier { get; set; }

    /// <summary>
    /// Category, Operator and Severity are nullable, so a rule may leave any of them unset.
    /// </summary>
    public enProtectionRuleCategory? Category { get; set; }

    public string Name { get; set; }

    public enProtectionRuleMethod Method { get; set; }

    public string MethodArgument { get; set; }

    public string RegistryPath { get; set; }

    public string RegistryItem { get; set; }

    public string ClassName { get; set; }

    public string Namespace { get; set; }

    public string Property { get; set; }

    public string DefaultValue { get; set; }

    public string RecommendedValue { get; set; }

    public enProtectionRuleOperator? Operator { get; set; }

    public enProtectionRuleSeverity? Severity { get; set; }
}
