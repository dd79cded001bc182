/*
 * Per-rule handler that invokes, sets to default, or surveys a single protection rule.
 */
using bridaRex.AntiRansomware.Agent.Protection;

namespace bridaRex.Antiransomware.Protection;

public interface IProtectionHandler
{
    ExecutionResult Invoke(ProtectionRule rule);
    ExecutionResult SetDefault(ProtectionRule rule);
    SurveyResult Survey(ProtectionRule rule);
}
