// Part of the WMI stand-in (stubs/Management): WQL "SELECT * | Prop, ... FROM Class [WHERE ...]" with =, <>,
// !=, <, >, <=, >=, LIKE (% _ [set]), AND, OR and parentheses. As in WMI: keywords, property names and string
// comparisons ignore case; in quoted constants '\' escapes \ ' " (any other escape, a bare constant such as
// "OR 'B'", or an unknown property gives "Invalid query "); datetime properties compare as times; a null
// property matches nothing.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// A parsed WQL select query.
    /// </summary>
    internal sealed class WqlQuery
    {
        private static readonly string[] Operators = { "=", "<>", "!=", "<", ">", "<=", ">=" };
        private readonly List<string[]> tokens = new List<string[]>();
        private readonly List<string> selected;
        private Func<ManagementBaseObject, bool> where = o => true;
        private WmiClass cls;
        private int pos;

        /// <summary>
        /// Parses the query up to its class name.
        /// </summary>
        internal WqlQuery(string text)
        {
            Tokenize(text ?? string.Empty);
            // Only SELECT is parsed here, so ASSOCIATORS OF and REFERENCES OF queries, which WMI
            // accepts, give "Invalid query " in this stub.
            Expect("SELECT");
            if (!Accept("*"))
            {
                selected = new List<string>();
                do
                {
                    selected.Add(Name());
                }
                while (Accept(","));
            }
            Expect("FROM");
            ClassName = Name();
        }

        /// <summary>
        /// The class queried.
        /// </summary>
        internal string ClassName { get; private set; }

        /// <summary>
        /// Checks the property names against the class and parses the WHERE clause.
        /// </summary>
        internal void Check(WmiClass queried)
        {
            cls = queried;
            if (selected != null && selected.Any(p => cls.TypeOf(p) == null))
            {
                throw Invalid();
            }
            if (Accept("WHERE"))
            {
                where = Or();
            }
            if (pos != tokens.Count)
            {
                throw Invalid();
            }
        }

        /// <summary>
        /// Whether an object satisfies the WHERE clause.
        /// </summary>
        internal bool Matches(ManagementBaseObject item)
        {
            return where(item);
        }

        /// <summary>
        /// Keeps only the selected and key properties of a result.
        /// </summary>
        internal void Project(ManagementBaseObject item, WmiClass queried)
        {
            if (selected != null)
            {
                item.Properties.Items.RemoveAll(p => !selected.Concat(queried.Keys).Contains(p.Name, StringComparer.OrdinalIgnoreCase));
            }
        }

        private Func<ManagementBaseObject, bool> Or()
        {
            Func<ManagementBaseObject, bool> left = And();
            while (Accept("OR"))
            {
                Func<ManagementBaseObject, bool> a = left, b = And();
                left = o => a(o) || b(o);
            }
            return left;
        }

        private Func<ManagementBaseObject, bool> And()
        {
            Func<ManagementBaseObject, bool> left = Primary();
            while (Accept("AND"))
            {
                Func<ManagementBaseObject, bool> a = left, b = Primary();
                left = o => a(o) && b(o);
            }
            return left;
        }

        private Func<ManagementBaseObject, bool> Primary()
        {
            // Only parenthesised groups and "property operator constant" comparisons are parsed
            // here. So NOT, IS NULL and IS NOT NULL, which WMI's WQL accepts in a WHERE clause,
            // give "Invalid query " in this stub.
            if (Accept("("))
            {
                Func<ManagementBaseObject, bool> inner = Or();
                Expect(")");
                return inner;
            }
            string property = Name();
            string type = cls.TypeOf(property);
            string[] op = Next();
            string[] constant = Next();
            bool like = op[0] == "i" && op[1].Equals("LIKE", StringComparison.OrdinalIgnoreCase);
            if (type == null || type.StartsWith("o") || type.EndsWith("[]") || (!like && (op[0] != "p" || !Operators.Contains(op[1])))
                || constant[0] == "p" || (constant[0] == "i" && !Regex.IsMatch(constant[1], "^(?i:true|false)$")))
            {
                throw Invalid();
            }
            if (like)
            {
                Regex pattern = new Regex(LikePattern(constant[1]), RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return o => o[property] != null && pattern.IsMatch(WmiStore.Text(o[property]));
            }
            Func<object, int> compare;
            DateTime time, other;
            decimal number;
            if (type == "dt" && ManagementDateTimeConverter.TryToUniversal(constant[1], out time))
            {
                compare = v => ManagementDateTimeConverter.TryToUniversal((string)v, out other) ? other.CompareTo(time) : -1;
            }
            else if (type == "b")
            {
                bool flag = constant[0] == "n" ? constant[1] != "0" : bool.Parse(constant[1]);
                compare = v => ((bool)v).CompareTo(flag);
            }
            else if (type.StartsWith("u"))
            {
                if (!decimal.TryParse(constant[1], NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    throw Invalid();
                }
                compare = v => Convert.ToDecimal(v, CultureInfo.InvariantCulture).CompareTo(number);
            }
            else
            {
                compare = v => string.Compare(WmiStore.Text(v), constant[1], StringComparison.OrdinalIgnoreCase);
            }
            return o =>
            {
                object value = o[property];
                if (value == null)
                {
                    return false;
                }
                int c = compare(value);
                switch (op[1])
                {
                    case "=": return c == 0;
                    case "<": return c < 0;
                    case ">": return c > 0;
                    case "<=": return c <= 0;
                    case ">=": return c >= 0;
                    default: return c != 0;
                }
            };
        }

        private static string LikePattern(string like)
        {
            StringBuilder b = new StringBuilder("^");
            for (int i = 0; i < like.Length; i++)
            {
                int end = like[i] == '[' ? like.IndexOf(']', i + 1) : -1;
                if (like[i] == '%' || like[i] == '_')
                {
                    b.Append(like[i] == '%' ? ".*" : ".");
                }
                else if (end > i)
                {
                    string set = like.Substring(i + 1, end - i - 1);
                    b.Append('[').Append(set.StartsWith("^") ? "^" + Regex.Escape(set.Substring(1)) : Regex.Escape(set)).Append(']');
                    i = end;
                }
                else
                {
                    b.Append(Regex.Escape(like[i].ToString()));
                }
            }
            return b.Append('$').ToString();
        }

        private void Tokenize(string text)
        {
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                    {
                        i++;
                    }
                    tokens.Add(new[] { "i", text.Substring(start, i - start) });
                }
                else if (char.IsDigit(c) || (c == '-' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    for (i++; i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'); i++)
                    {
                    }
                    tokens.Add(new[] { "n", text.Substring(start, i - start) });
                }
                else if (c == '\'' || c == '"')
                {
                    StringBuilder value = new StringBuilder();
                    for (i++; i < text.Length && text[i] != c; i++)
                    {
                        if (text[i] == '\\' && (++i == text.Length || "\\'\"".IndexOf(text[i]) < 0))
                        {
                            throw Invalid();
                        }
                        value.Append(text[i]);
                    }
                    if (i++ == text.Length)
                    {
                        throw Invalid();
                    }
                    tokens.Add(new[] { "s", value.ToString() });
                }
                else
                {
                    string two = i + 1 < text.Length ? text.Substring(i, 2) : string.Empty;
                    string op = Operators.Contains(two) ? two : "=<>(),*".IndexOf(c) >= 0 ? c.ToString() : null;
                    if (op == null)
                    {
                        throw Invalid();
                    }
                    tokens.Add(new[] { "p", op });
                    i += op.Length;
                }
            }
        }

        private string[] Next()
        {
            if (pos == tokens.Count)
            {
                throw Invalid();
            }
            return tokens[pos++];
        }

        private string Name()
        {
            string[] token = Next();
            if (token[0] != "i")
            {
                throw Invalid();
            }
            return token[1];
        }

        private bool Accept(string text)
        {
            bool found = pos < tokens.Count && tokens[pos][0] != "s" && tokens[pos][1].Equals(text, StringComparison.OrdinalIgnoreCase);
            pos += found ? 1 : 0;
            return found;
        }

        private void Expect(string text)
        {
            if (!Accept(text))
            {
                throw Invalid();
            }
        }

        private static ManagementException Invalid()
        {
            return new ManagementException("Invalid query ");
        }
    }
}
