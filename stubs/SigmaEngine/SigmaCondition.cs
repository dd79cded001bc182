// Part of the Sigma engine stand-in (see Program.cs): the `condition` of a Sigma rule.
//
//   expr    := and ('or' and)*
//   and     := not ('and' not)*
//   not     := 'not' not | primary
//   primary := '(' expr ')' | ('1' | 'any' | 'all') 'of' (name-pattern | 'them') | name
//
// Names may hold `*` wildcards only after `of`. `them` means every selection whose name does not
// start with `_`. Keywords are case-insensitive. Aggregations (`| count() ...`) and `near` are refused.

using System.Text.RegularExpressions;

namespace SigmaEngine;

public abstract class ConditionNode
{
    /// <param name="selection">result of the selection with that name</param>
    public abstract bool Evaluate(Func<string, bool> selection);
}

public sealed class SelectionNode(string name) : ConditionNode
{
    public override bool Evaluate(Func<string, bool> selection) => selection(name);
}

public sealed class NotNode(ConditionNode inner) : ConditionNode
{
    public override bool Evaluate(Func<string, bool> selection) => !inner.Evaluate(selection);
}

public sealed class AndNode(ConditionNode[] items) : ConditionNode
{
    public override bool Evaluate(Func<string, bool> selection) => items.All(i => i.Evaluate(selection));
}

public sealed class OrNode(ConditionNode[] items) : ConditionNode
{
    public override bool Evaluate(Func<string, bool> selection) => items.Any(i => i.Evaluate(selection));
}

public static class SigmaCondition
{
    public static ConditionNode Parse(string condition, IEnumerable<string> selectionNames)
    {
        if (string.IsNullOrWhiteSpace(condition)) throw new SigmaRuleException("'condition' is empty.");
        if (condition.Contains('|')) throw new SigmaRuleException("aggregations in 'condition' ('|') are not supported.");

        var parser = new Parser(Tokenize(condition), selectionNames.ToArray(), condition);
        ConditionNode node = parser.ParseOr();
        if (!parser.AtEnd) throw parser.Error($"unexpected '{parser.Peek}'");
        return node;
    }

    private static List<string> Tokenize(string text)
        => Regex.Matches(text, @"\(|\)|[^\s()]+").Select(m => m.Value).ToList();

    private sealed class Parser(List<string> tokens, string[] names, string text)
    {
        private int _pos;

        public bool AtEnd => _pos >= tokens.Count;
        public string Peek => AtEnd ? null : tokens[_pos];

        public SigmaRuleException Error(string what) => new($"condition '{text}': {what}.");

        private bool Accept(string keyword)
        {
            if (AtEnd || !tokens[_pos].Equals(keyword, StringComparison.OrdinalIgnoreCase)) return false;
            _pos++;
            return true;
        }

        private string Next() => AtEnd ? throw Error("ends too early") : tokens[_pos++];

        public ConditionNode ParseOr()
        {
            var items = new List<ConditionNode> { ParseAnd() };
            while (Accept("or")) items.Add(ParseAnd());
            return items.Count == 1 ? items[0] : new OrNode(items.ToArray());
        }

        private ConditionNode ParseAnd()
        {
            var items = new List<ConditionNode> { ParseNot() };
            while (Accept("and")) items.Add(ParseNot());
            return items.Count == 1 ? items[0] : new AndNode(items.ToArray());
        }

        private ConditionNode ParseNot()
            => Accept("not") ? new NotNode(ParseNot()) : ParsePrimary();

        private ConditionNode ParsePrimary()
        {
            string token = Next();
            if (token == "(")
            {
                ConditionNode inner = ParseOr();
                if (!Accept(")")) throw Error("missing ')'");
                return inner;
            }

            string lower = token.ToLowerInvariant();
            if (lower is ")" or "and" or "or" or "of" or "near") throw Error($"unexpected '{token}'");

            if (lower is "1" or "any" or "all" && Accept("of"))
            {
                string target = Next();
                string[] matched = target.Equals("them", StringComparison.OrdinalIgnoreCase)
                    ? names.Where(n => !n.StartsWith('_')).ToArray()
                    : names.Where(n => Wildcard(target).IsMatch(n)).ToArray();
                if (matched.Length == 0) throw Error($"'{target}' names no selection");
                ConditionNode[] items = matched.Select(n => (ConditionNode)new SelectionNode(n)).ToArray();
                return lower == "all" ? new AndNode(items) : new OrNode(items);
            }

            if (!names.Contains(token)) throw Error($"no selection named '{token}'");
            return new SelectionNode(token);
        }

        private static Regex Wildcard(string pattern)
            => new("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$");
    }
}
