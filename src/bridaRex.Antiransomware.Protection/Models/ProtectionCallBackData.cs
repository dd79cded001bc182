/*
 * Carries one progress report from the protection engine to its callback: position, messages, and
 * the rule and survey result involved.
 */
using bridaRex.AntiRansomware.Agent.Protection;

namespace bridaRex.Antiransomware.Protection.Models;

public class ProtectionCallBackData
{
    public string SubMessage { get; set; }
    public int Count { get; set; }
    public int Index { get; set; }
    public string MainMessage { get; internal set; }
    public SurveyResult SurvayResult { get; internal set; }
    public ProtectionRule Rule { get; internal set; }
}
