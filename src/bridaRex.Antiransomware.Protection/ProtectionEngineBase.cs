/*
 * Runs protection rules through handlers keyed by each rule's method and reports progress through
 * the callback stored for Init. Rules must first be added with InjectRules, which skips
 * identifiers already held. PerformSystemWideSurvey then asks each rule's handler for a survey and
 * sorts the outcomes into passed, failed and ignored. The survey loop rereads the shared token
 * field, so either Stop method can end it by putting a cancelled token there.
 */
using bridaRex.Antiransomware.Protection.Models;
using bridaRex.AntiRansomware.Agent.Protection;
using bridaRex.AntiRansomware.Protection;

namespace bridaRex.Antiransomware.Protection;

public abstract class ProtectionEngineBase : IProtectionEngine
{
    /// <summary>
    /// Rules whose method has no entry here are skipped by InvokeAll and listed as ignored by the
    /// survey.
    /// </summary>
    protected Dictionary<enProtectionRuleMethod, IProtectionHandler> Handlers;
    protected Action<ProtectionCallBackData> callBack;
    /// <summary>
    /// Replaced by PerformSystemWideSurvey and by the Stop methods; the survey loop reads this
    /// field, not its parameter.
    /// </summary>
    protected CancellationToken token;

    public abstract void Init(Action<ProtectionCallBackData> callBack);

    protected void SendToApi(GlobalExecutionResult result)
    {

    }

    public List<ProtectionRule> Rules { get; private set; }
    public bool IsBusy { get; protected set; }

    protected ProtectionEngineBase()
    {
        Handlers = new Dictionary<enProtectionRuleMethod, IProtectionHandler>();
    }

    public ImportResult Import(GlobalExecutionResult result)
    {
        return null;
    }

    public GlobalExecutionResult InvokeAll()
    {
        var rules = GetRules();

        foreach (var rule in rules)
        {
            if (Handlers.ContainsKey(rule.Method))
            {
                Handlers[rule.Method].Invoke(rule);
            }
        }

        return new GlobalExecutionResult();
    }

    public List<ProtectionRule> GetRules()
    {
        return new List<ProtectionRule>();
    }

    public List<ProtectionRule> FetchUpdates()
    {
        return new List<ProtectionRule>();
    }

    public void InjectRules(List<ProtectionRule> protectionRules)
    {
        if (Rules == null)
        {
            Rules = new List<ProtectionRule>();
        }

        // Index counts every incoming item, duplicates included: three items with the second
        // already held give callbacks at Index 1 and 3, both with Count 3.
        var index = 0;
        foreach (var item in protectionRules)
        {
            index++;

            if (!Rules.Any(x => x.Identifier == item.Identifier))
            {
                Rules.Add(item);

                callBack?.Invoke(new ProtectionCallBackData
                {
                    MainMessage = $"Importing Rules",
                    SubMessage = $"{item?.Name ?? ""}",
                    Count = protectionRules.Count,
                    Index = index,
                    Rule = item,
                });

            }
        }
    }

    public void StopSystemWideSurvey()
    {
        // Cancelling the linked source cancels only the new token, not the caller's; storing it
        // makes the survey loop stop at its next check.
        var stopTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        token = stopTokenSource.Token;

        stopTokenSource.Cancel();
    }

    public GlobalSurveyResult PerformSystemWideSurvey(CancellationToken cancellationToken)
    {
        this.token = cancellationToken;

        // Clears IsBusy as soon as the caller's token is cancelled, before the loop reaches its
        // next check.
        this.token.Register(() =>
        {
            IsBusy = false;
        });

        IsBusy = true;

        GlobalSurveyResult globalSurveyResult = new GlobalSurveyResult();
        var index = 0;
        // Rules must be non-null here, so InjectRules has to run first; grouping runs rules of one
        // method together.
        var groupedRules = Rules.GroupBy(x => x.Method);

        foreach (var group in groupedRules)
        {
            foreach (var rule in group)
            {
                // Index also counts rules without a handler, which send no callback, so reported
                // indexes can skip numbers.
                index++;

                if (Handlers.ContainsKey(rule.Method))
                {
                    if (token.IsCancellationRequested)
                    {
                        // Leaves only the inner loop; the check after it ends the outer one.
                        break;
                    }

                    var surveyResult = Handlers[rule.Method].Survey(rule) ?? new SurveyResult();

                    callBack?.Invoke(new ProtectionCallBackData()
                    {
                        MainMessage = $"Searching {group.Key}",
                        SubMessage = $"{rule?.Name ?? ""}",
                        Count = Rules.Count,
                        Index = index,
                        SurvayResult = surveyResult,
                        Rule = rule
                    });

                    if (surveyResult.Passed)
                        globalSurveyResult.PassedSurveyResults.Add(surveyResult);
                    else
                        globalSurveyResult.FailedSurveyResults.Add(surveyResult);
                }
                else
                {
                    globalSurveyResult.IgnoredRules.Add(new SurveyResult
                    {
                        Rule = rule,
                    });
                }
            }

            if (token.IsCancellationRequested)
            {
                break;
            }
        }

        IsBusy = false;

        // Sent even after cancellation; Index equal to Count marks the survey as finished.
        callBack?.Invoke(new ProtectionCallBackData()
        {
            MainMessage = $"Searching Finished",
            SubMessage = $"",
            Count = Rules.Count,
            Index = Rules.Count,
        });

        return globalSurveyResult;
    }

    public void StopHardening()
    {
        // Works like StopSystemWideSurvey, leaving a cancelled token in the shared field.
        var stopTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        token = stopTokenSource.Token;

        stopTokenSource.Cancel();
    }
}
