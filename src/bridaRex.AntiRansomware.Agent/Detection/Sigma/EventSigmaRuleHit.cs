using bridaRex.AntiRansomware.Agent.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace bridaRex.AntiRansomware.Agent.Detection.Sigma;

/// <summary>
/// Sigma Hits for Event
/// </summary>
public class EventSigmaRuleHit
{
    /// <summary>
    /// SHA256 hash of event logline 
    /// </summary>
    public string Hash { get; set; } = null!;

    /// <summary>
    /// List of Sigma Hits
    /// </summary>
    [JsonProperty("sigma_rule_hits")]
    public List<SigmaRuleHit> SigmaRuleHits { get; set; } = new();
}

/// <summary>
/// One rule hit. The score is written as the enum name string, not its number, so renaming enum
/// members changes the JSON.
/// </summary>
public class SigmaRuleHit
{
    /// <summary>
    /// Sigma Rule Score
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [JsonProperty("sigma_rule_score")]
    public SigmaRuleScore SigmaRuleScore { get; set; }

    /// <summary>
    /// GUID
    /// </summary>
    public string Id { get; set; } = null!;
}
