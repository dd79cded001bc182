/*
 * Protection engine contract: list or fetch updated rules, survey the whole system under a
 * cancellation token, and invoke everything in one call.
 */
using System.Collections.Generic;
using System.Threading;
using bridaRex.AntiRansomware.Agent.Protection;
using bridaRex.Antiransomware.Protection;

namespace bridaRex.AntiRansomware.Protection;

public interface IProtectionEngine
{
    List<ProtectionRule> GetRules();
    List<ProtectionRule> FetchUpdates();
    GlobalSurveyResult PerformSystemWideSurvey(CancellationToken token);
    GlobalExecutionResult InvokeAll();
}
