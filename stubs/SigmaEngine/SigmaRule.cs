// Part of the Sigma engine stand-in (see Program.cs): one Sigma rule read from YAML, and its
// selections matched against a WindowsEvent.

using System.Text;
using System.Text.RegularExpressions;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

namespace SigmaEngine;

public sealed class SigmaRuleException(string message) : Exception(message);

public sealed class SigmaRule
{
    public string Id { get; private init; }
    public string Title { get; private init; }
    public string Level { get; private init; }
    public string File { get; private init; }

    /// <summary>Name of the SigmaRuleScore member the agent reads (Unknown … Critical).</summary>
    public string Score => (Level ?? "").Trim().ToLowerInvariant() switch
    {
        "informational" => "Informational",
        "low" => "Low",
        "medium" => "Medium",
        "high" => "High",
        "critical" => "Critical",
        _ => "Unknown",
    };

    private string _product;
    private int[] _sysmonEventIds;
    private Dictionary<string, ISelection> _selections;
    private ConditionNode _condition;

    public bool Matches(WindowsEvent evt)
    {
        if (_product != null && !_product.Equals("windows", StringComparison.OrdinalIgnoreCase)) return false;
        if (_sysmonEventIds != null && evt.Provider.Equals("Microsoft-Windows-Sysmon", StringComparison.OrdinalIgnoreCase)
            && (evt.EventId is not int id || Array.IndexOf(_sysmonEventIds, id) < 0))
            return false;

        var results = new Dictionary<string, bool>();
        return _condition.Evaluate(name =>
        {
            if (!results.TryGetValue(name, out bool hit))
                results[name] = hit = _selections[name].Matches(evt);
            return hit;
        });
    }

    // ---------------------------------------------------------------- loading

    public static SigmaRule Load(string path)
    {
        var stream = new YamlStream();
        try
        {
            using var reader = new StreamReader(path);
            stream.Load(reader);
        }
        catch (YamlException ex)
        {
            throw new SigmaRuleException("YAML error: " + ex.Message);
        }

        if (stream.Documents.Count == 0) throw new SigmaRuleException("file holds no YAML document.");
        if (stream.Documents.Count > 1) throw new SigmaRuleException("rule collections (several YAML documents) are not supported.");
        if (stream.Documents[0].RootNode is not YamlMappingNode root) throw new SigmaRuleException("the rule is not a YAML mapping.");

        string title = Scalar(root, "title");
        string id = Scalar(root, "id");
        if (string.IsNullOrWhiteSpace(id) && string.IsNullOrWhiteSpace(title))
            throw new SigmaRuleException("the rule has neither id nor title.");

        string product = null, category = null;
        if (Child(root, "logsource") is YamlMappingNode logsource)
        {
            product = Scalar(logsource, "product");
            category = Scalar(logsource, "category");
        }

        if (Child(root, "detection") is not YamlMappingNode detection)
            throw new SigmaRuleException("the rule has no 'detection' mapping.");

        var selections = new Dictionary<string, ISelection>(StringComparer.Ordinal);
        YamlNode conditionNode = null;
        foreach (var (keyNode, valueNode) in detection.Children)
        {
            string key = ((YamlScalarNode)keyNode).Value;
            if (key == "condition") { conditionNode = valueNode; continue; }
            if (key == "timeframe") throw new SigmaRuleException("'timeframe' (correlation) is not supported.");
            selections[key] = ParseSelection(key, valueNode);
        }

        if (selections.Count == 0) throw new SigmaRuleException("'detection' holds no selection.");

        ConditionNode condition = conditionNode switch
        {
            YamlScalarNode s => SigmaCondition.Parse(s.Value, selections.Keys),
            YamlSequenceNode seq when seq.Children.Count > 0 => new OrNode(seq.Children
                .Select(c => SigmaCondition.Parse((c as YamlScalarNode)?.Value
                    ?? throw new SigmaRuleException("'condition' list items must be strings."), selections.Keys))
                .ToArray()),
            _ => throw new SigmaRuleException("'detection' has no 'condition'."),
        };

        return new SigmaRule
        {
            Id = string.IsNullOrWhiteSpace(id) ? title : id,
            Title = title,
            Level = Scalar(root, "level"),
            File = path,
            _product = product,
            _sysmonEventIds = category != null && SysmonCategories.TryGetValue(category, out int[] ids) ? ids : null,
            _selections = selections,
            _condition = condition,
        };
    }

    /// <summary>Sysmon event ids of the Sigma logsource categories that Sysmon records carry.</summary>
    private static readonly Dictionary<string, int[]> SysmonCategories = new(StringComparer.OrdinalIgnoreCase)
    {
        ["process_creation"] = [1],
        ["file_change"] = [2],
        ["network_connection"] = [3],
        ["sysmon_status"] = [4, 16],
        ["process_termination"] = [5],
        ["driver_load"] = [6],
        ["image_load"] = [7],
        ["create_remote_thread"] = [8],
        ["raw_access_thread"] = [9],
        ["process_access"] = [10],
        ["file_event"] = [11],
        ["registry_add"] = [12],
        ["registry_delete"] = [12],
        ["registry_set"] = [13],
        ["registry_rename"] = [14],
        ["registry_event"] = [12, 13, 14],
        ["create_stream_hash"] = [15],
        ["pipe_created"] = [17, 18],
        ["wmi_event"] = [19, 20, 21],
        ["dns_query"] = [22],
        ["file_delete"] = [23, 26],
        ["clipboard_capture"] = [24],
        ["process_tampering"] = [25],
        ["file_block_executable"] = [27],
        ["file_block_shredding"] = [28],
        ["file_executable_detected"] = [29],
        ["sysmon_error"] = [255],
    };

    private static YamlNode Child(YamlMappingNode map, string key)
        => map.Children.TryGetValue(new YamlScalarNode(key), out YamlNode node) ? node : null;

    private static string Scalar(YamlMappingNode map, string key)
        => (Child(map, key) as YamlScalarNode)?.Value;

    private static bool IsNull(YamlScalarNode s)
        => s.Style == ScalarStyle.Plain && (s.Value is null or "" or "~" or "null" or "Null" or "NULL");

    private static ISelection ParseSelection(string name, YamlNode node)
    {
        switch (node)
        {
            case YamlMappingNode map:
                return ParseMap(name, map);
            case YamlSequenceNode seq when seq.Children.Count > 0 && seq.Children.All(c => c is YamlMappingNode):
                return new AnySelection(seq.Children.Select(c => (ISelection)ParseMap(name, (YamlMappingNode)c)).ToArray());
            case YamlSequenceNode seq when seq.Children.Count > 0 && seq.Children.All(c => c is YamlScalarNode):
                return new KeywordSelection(seq.Children.Select(c => Pattern(((YamlScalarNode)c).Value, "contains", false)).ToArray());
            case YamlScalarNode s when !IsNull(s):
                return new KeywordSelection([Pattern(s.Value, "contains", false)]);
            default:
                throw new SigmaRuleException($"selection '{name}' is neither a map, a list of maps nor a list of keywords.");
        }
    }

    private static MapSelection ParseMap(string selectionName, YamlMappingNode map)
    {
        var matchers = new List<FieldMatcher>();
        foreach (var (keyNode, valueNode) in map.Children)
        {
            string[] parts = ((YamlScalarNode)keyNode).Value.Split('|');
            string field = parts[0];
            string where = $"selection '{selectionName}', field '{((YamlScalarNode)keyNode).Value}'";

            string kind = null; // contains / startswith / endswith / re / exists
            bool all = false, cased = false;
            var regexOptions = RegexOptions.None;
            foreach (string modifier in parts.Skip(1))
            {
                switch (modifier.ToLowerInvariant())
                {
                    case "contains" or "startswith" or "endswith" or "re" or "exists":
                        if (kind != null) throw new SigmaRuleException($"{where}: modifiers '{kind}' and '{modifier}' cannot be combined.");
                        kind = modifier.ToLowerInvariant();
                        break;
                    case "all": all = true; break;
                    case "cased": cased = true; break;
                    case "i" when kind == "re": regexOptions |= RegexOptions.IgnoreCase; break;
                    case "m" when kind == "re": regexOptions |= RegexOptions.Multiline; break;
                    case "s" when kind == "re": regexOptions |= RegexOptions.Singleline; break;
                    default: throw new SigmaRuleException($"{where}: modifier '{modifier}' is not supported.");
                }
            }

            if (valueNode is YamlMappingNode) throw new SigmaRuleException($"{where}: a value cannot be a map.");
            List<YamlScalarNode> values = valueNode is YamlSequenceNode seq
                ? seq.Children.Select(c => c as YamlScalarNode ?? throw new SigmaRuleException($"{where}: list items must be plain values.")).ToList()
                : [(YamlScalarNode)valueNode];
            if (values.Count == 0) throw new SigmaRuleException($"{where}: empty list.");

            if (kind == "exists")
            {
                if (values.Count != 1 || !bool.TryParse(values[0].Value, out bool exists))
                    throw new SigmaRuleException($"{where}: 'exists' takes true or false.");
                matchers.Add(new FieldMatcher(field, exists ? FieldMatcher.Presence.MustExist : FieldMatcher.Presence.MustBeMissing, [], false));
                continue;
            }

            bool nullValue = values.Count == 1 && IsNull(values[0]);
            if (nullValue)
            {
                matchers.Add(new FieldMatcher(field, FieldMatcher.Presence.MissingOrEmpty, [], false));
                continue;
            }

            var patterns = new List<Regex>();
            foreach (YamlScalarNode value in values)
            {
                if (IsNull(value)) throw new SigmaRuleException($"{where}: null inside a list is not supported.");
                try
                {
                    patterns.Add(kind == "re"
                        ? new Regex(value.Value, regexOptions | RegexOptions.CultureInvariant, MatchTimeout)
                        : Pattern(value.Value, kind, cased));
                }
                catch (ArgumentException ex)
                {
                    throw new SigmaRuleException($"{where}: bad regular expression: {ex.Message}");
                }
            }
            matchers.Add(new FieldMatcher(field, FieldMatcher.Presence.Any, patterns.ToArray(), all));
        }
        return new MapSelection(matchers.ToArray());
    }

    private static readonly TimeSpan MatchTimeout = TimeSpan.FromSeconds(1);

    /// <summary>A Sigma string value as an anchored regex: `*` and `?` are wildcards, `\` escapes
    /// `*`, `?` and `\`, any other `\` is literal. Case-insensitive unless cased.</summary>
    private static Regex Pattern(string value, string kind, bool cased)
    {
        var sb = new StringBuilder("^");
        if (kind is "contains" or "endswith") sb.Append(".*");
        for (int i = 0; i < value.Length; i++)
        {
            char c = value[i];
            if (c == '\\' && i + 1 < value.Length && value[i + 1] is '*' or '?' or '\\')
            {
                sb.Append(Regex.Escape(value[++i].ToString()));
            }
            else if (c == '*') sb.Append(".*");
            else if (c == '?') sb.Append('.');
            else sb.Append(Regex.Escape(c.ToString()));
        }
        if (kind is "contains" or "startswith") sb.Append(".*");
        sb.Append('$');

        var options = RegexOptions.Singleline | RegexOptions.CultureInvariant;
        if (!cased) options |= RegexOptions.IgnoreCase;
        return new Regex(sb.ToString(), options, MatchTimeout);
    }

    // ---------------------------------------------------------------- selections

    private interface ISelection
    {
        bool Matches(WindowsEvent evt);
    }

    /// <summary>A map: every field must match.</summary>
    private sealed class MapSelection(FieldMatcher[] fields) : ISelection
    {
        public bool Matches(WindowsEvent evt) => fields.All(f => f.Matches(evt));
    }

    /// <summary>A list of maps: any of them.</summary>
    private sealed class AnySelection(ISelection[] items) : ISelection
    {
        public bool Matches(WindowsEvent evt) => items.Any(i => i.Matches(evt));
    }

    /// <summary>A list of keywords: any of them found in any field value.</summary>
    private sealed class KeywordSelection(Regex[] keywords) : ISelection
    {
        public bool Matches(WindowsEvent evt) => keywords.Any(k => evt.Fields.Values.Any(v => SafeMatch(k, v)));
    }

    private sealed class FieldMatcher(string field, FieldMatcher.Presence presence, Regex[] patterns, bool all)
    {
        public enum Presence { Any, MustExist, MustBeMissing, MissingOrEmpty }

        public bool Matches(WindowsEvent evt)
        {
            bool found = evt.Fields.TryGetValue(field, out string value);
            return presence switch
            {
                Presence.MustExist => found,
                Presence.MustBeMissing => !found,
                Presence.MissingOrEmpty => !found || value.Length == 0,
                _ => found && (all ? patterns.All(p => SafeMatch(p, value)) : patterns.Any(p => SafeMatch(p, value))),
            };
        }
    }

    private static bool SafeMatch(Regex regex, string value)
    {
        try { return regex.IsMatch(value); }
        catch (RegexMatchTimeoutException) { return false; }
    }
}
