// Part of the Sigma engine stand-in (see Program.cs): the gRPC service SigmaEngineCommunicationRpc.

using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using bridaRex.AntiRansomware.Agent.Protos;
using Grpc.Core;

namespace SigmaEngine;

public sealed class SigmaEngineService : SigmaEngineCommunicationRpc.SigmaEngineCommunicationRpcBase
{
    // Replaced as a whole by a successful SetRuleDirectory; read without locks.
    private volatile IReadOnlyList<SigmaRule> _rules = [];

    public override Task<RuleDirectoryResponse> SetRuleDirectory(RuleDirectoryRequest request, ServerCallContext context)
    {
        string folder = request.RuleDirectoryPath;
        Program.Log($"SetRuleDirectory '{folder}'");
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
        {
            Program.Log("  folder does not exist; previous rules kept.");
            return Task.FromResult(new RuleDirectoryResponse { Success = false });
        }

        var rules = new List<SigmaRule>();
        int failed = 0;
        IEnumerable<string> files;
        try
        {
            files = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
                .Where(f => f.EndsWith(".yml", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".yaml", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Program.Log($"  cannot list the folder: {ex.Message}; previous rules kept.");
            return Task.FromResult(new RuleDirectoryResponse { Success = false });
        }

        foreach (string file in files)
        {
            try
            {
                SigmaRule rule = SigmaRule.Load(file);
                rules.Add(rule);
                Program.Log($"  loaded {rule.Id} ({rule.Score}) {rule.Title} from {file}");
            }
            catch (Exception ex) when (ex is SigmaRuleException or IOException or UnauthorizedAccessException)
            {
                failed++;
                Program.Log($"  FAILED {file}: {ex.Message}");
            }
        }

        bool success = rules.Count > 0 && failed == 0;
        if (success) _rules = rules;
        Program.Log(success
            ? $"  {rules.Count} rule(s) in force."
            : $"  {rules.Count} loaded, {failed} failed; previous {_rules.Count} rule(s) kept.");
        return Task.FromResult(new RuleDirectoryResponse { Success = success });
    }

    public override Task<VerifyEventLogResponse> VerifyEventLog(VerifyEventLogRequest request, ServerCallContext context)
    {
        string xml = request.EventLogData ?? "";
        WindowsEvent evt = WindowsEvent.TryParse(xml, out string error);
        if (evt == null)
        {
            Program.Log($"VerifyEventLog: Clean, unreadable event ({error})");
            return Task.FromResult(new VerifyEventLogResponse { Status = VerifyEventLogResponse.Types.MatchStatus.Clean, Message = error });
        }

        List<SigmaRule> hits = _rules.Where(r => r.Matches(evt)).ToList();
        if (hits.Count == 0)
        {
            Program.Log($"VerifyEventLog: Clean (EventID {evt.EventId}, {_rules.Count} rule(s) tried)");
            return Task.FromResult(new VerifyEventLogResponse { Status = VerifyEventLogResponse.Types.MatchStatus.Clean, Message = "" });
        }

        var result = new HitReport
        {
            Hash = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(xml))),
            SigmaRuleHits = hits.Select(r => new RuleHit { SigmaRuleScore = r.Score, Id = r.Id }).ToList(),
        };
        string message = JsonSerializer.Serialize(result);
        Program.Log($"VerifyEventLog: Malicious, {string.Join(", ", hits.Select(h => $"{h.Id} ({h.Score}) {h.Title}"))}");
        return Task.FromResult(new VerifyEventLogResponse { Status = VerifyEventLogResponse.Types.MatchStatus.Malicious, Message = message });
    }

    // The JSON that src/bridaRex.AntiRansomware.Agent/Detection/Sigma/EventSigmaRuleHit.cs reads.
    private sealed class HitReport
    {
        public string Hash { get; init; }

        [JsonPropertyName("sigma_rule_hits")]
        public List<RuleHit> SigmaRuleHits { get; init; }
    }

    private sealed class RuleHit
    {
        [JsonPropertyName("sigma_rule_score")]
        public string SigmaRuleScore { get; init; }

        public string Id { get; init; }
    }
}
