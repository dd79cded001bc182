/*
 * Records, for each protection-rule field, which CSV column supplies it (by header name and by
 * position) and how that cell's text becomes a typed value. The enum fields use nullable types, so
 * their default is null, not the enum's first member.
 */
using bridaRex.Antiransomware.Protection;

namespace bridaRex.Antiransomware.AgentClient
{
    public class CsvMapping
    {
        public Mapping<string> Identifier { get; set; }
        public Mapping<enProtectionRuleCategory?> Category { get; set; }

        public Mapping<string> Name { get; set; }
        public Mapping<enProtectionRuleMethod?> Method { get; set; }
        public Mapping<string> MethodArgument { get; set; }

        public Mapping<string> RegistryPath { get; set; }
        public Mapping<string> RegistryItem { get; set; }

        public Mapping<string> ClassName { get; set; }
        public Mapping<string> Namespace { get; set; }
        public Mapping<string> Property { get; set; }

        public Mapping<string> DefaultValue { get; set; }
        public Mapping<string> RecommendedValue { get; set; }
        public Mapping<enProtectionRuleOperator?> Operator { get; set; }

        public Mapping<enProtectionRuleSeverity?> Severity { get; set; }

        /// <summary>
        /// Pairs a column name and index with a converter. All three are stored as given, and
        /// nothing checks that the index is in range.
        /// </summary>
        public class Mapping<T>
        {
            public string MappedColumn { get; set; }
            public int MappedColumnIndex { get; set; }
            public Func<string, T> Parser { get; set; }

            public Mapping(string mappedColumn, int mappedColumnIndex, Func<string, T> parser)
            {
                MappedColumn = mappedColumn;
                MappedColumnIndex = mappedColumnIndex;
                Parser = parser;
            }

            public T Parse(string value)
            {
                // With no parser set, this returns default: null for the string and nullable-enum
                // mappings.
                return Parser == null ? default : Parser(value);
            }
        }
    }
}
