// Part of the stand-in back end: reads the CQL that the search client sends, clauses of
// index="value" joined by " and ", and matches them against an instance.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace RalbeTec.Reshare.Stubs
{
    public class Cql
    {
        public string Index { get; private set; }
        public string Value { get; private set; }

        public static List<Cql> Parse(string query)
        {
            var clauses = new List<Cql>();
            var position = 0;
            // Only index="value" clauses joined by " and " are read, so or, not and enclosing
            // parentheses, which CQL defines, end in a FormatException here.
            while (position < query.Length)
            {
                var equals = query.IndexOf("=\"", position, StringComparison.Ordinal);
                if (equals < 0)
                {
                    throw new FormatException($"Invalid CQL at {position}: {query}");
                }

                var value = new StringBuilder();
                var end = equals + 2;
                for (; end < query.Length && query[end] != '"'; end++)
                {
                    value.Append(query[end] == '\\' ? query[++end] : query[end]);
                }
                if (end >= query.Length)
                {
                    throw new FormatException($"Unterminated CQL value: {query}");
                }

                clauses.Add(new Cql { Index = query.Substring(position, equals - position).Trim(), Value = value.ToString() });
                position = end + 1;
                if (query.Substring(position).StartsWith(" and ", StringComparison.Ordinal))
                {
                    position += " and ".Length;
                }
                else if (position < query.Length)
                {
                    throw new FormatException($"Invalid CQL at {position}: {query}");
                }
            }
            return clauses;
        }

        public bool Matches(JObject instance)
        {
            if (Value == "*")
            {
                return true;
            }

            IEnumerable<string> values;
            var pattern = Value;
            switch (Index)
            {
                case "isbn":
                    values = instance["identifiers"].Where(i => (string)i["type"] == "isbn").Select(i => ((string)i["value"]).Replace("-", ""));
                    pattern = pattern.Replace("-", "");
                    break;
                case "identifiers":
                    values = instance["identifiers"].Select(i => (string)i["value"]);
                    break;
                case "contributors":
                    values = instance["contributors"].Select(c => (string)c["name"]);
                    break;
                default:
                    values = new[] { (string)instance[Index] };
                    break;
            }

            // Only a trailing * acts as a wildcard here, giving a case-insensitive prefix match,
            // while CQL also lets * and ? mask characters elsewhere in a term.
            return values.Any(v => v != null && (pattern.EndsWith("*")
                ? v.StartsWith(pattern.TrimEnd('*'), StringComparison.OrdinalIgnoreCase)
                : string.Equals(v, pattern, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
