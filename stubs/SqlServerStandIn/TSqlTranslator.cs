// SQL Server stand-in: rewrites the T-SQL forms that the data-access layer sends into PostgreSQL's
// dialect. Only the forms the jobs use; the SQL Server built-ins PostgreSQL lacks are functions in compat.sql.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn
{
    public static class TSqlTranslator
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        private static readonly Regex quoted = new Regex("'(?:[^']|'')*'|\"[^\"]*\"", Options);
        private static readonly Regex literal = new Regex("\u0001(\\d+)\u0001", Options);
        private static readonly Regex lockHint = new Regex(@"(?:\bWITH\s*)?\(\s*(?:NOLOCK|UPDLOCK|ROWLOCK|READPAST|HOLDLOCK|XLOCK|PAGLOCK|TABLOCK|READUNCOMMITTED)(?:\s*,?\s*(?:NOLOCK|UPDLOCK|ROWLOCK|READPAST|HOLDLOCK|XLOCK|PAGLOCK|TABLOCK|READUNCOMMITTED))*\s*\)", Options);
        private static readonly HashSet<string> reserved = new HashSet<string>(new[] { "from", "to", "user", "order", "group", "desc", "asc", "end", "default", "check", "table", "all", "where", "select", "new", "old", "limit", "offset", "column" });
        private static readonly Regex bracketName = new Regex(@"\[([^\]\u0001]+)\]", Options);
        private static readonly Regex insertWithoutInto = new Regex(@"\bINSERT\s+(?!INTO\b)(?=[\w""])", Options);
        private static readonly Regex numberGluedToKeyword = new Regex(@"(?<![\w.])(\d+(?:\.\d+)?)(?=(?:where|and|or|order|group|from|then|else|end|when)\b)", Options);
        private static readonly Regex top = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*\(?\s*(\d+)\s*\)?", Options);

        /// <summary>The PostgreSQL text of a T-SQL command text.</summary>
        public static string Translate(string sql)
        {
            if (string.IsNullOrEmpty(sql))
                return sql;
            List<string> literals = new List<string>();
            string code = quoted.Replace(sql, m => { literals.Add(m.Value); return "\u0001" + (literals.Count - 1) + "\u0001"; });

            code = Regex.Replace(code, "\\bN(?=\u0001)", "", Options);
            bool rowLock = false;
            code = lockHint.Replace(code, m => { rowLock |= Regex.IsMatch(m.Value, "UPDLOCK|XLOCK", Options); return ""; });
            code = bracketName.Replace(code, m =>
            {
                string name = m.Groups[1].Value;
                string glue = m.Index > 0 && (char.IsLetterOrDigit(code[m.Index - 1]) || code[m.Index - 1] == ')') ? " " : "";
                return glue + (Regex.IsMatch(name, @"^\w+$") && !reserved.Contains(name.ToLowerInvariant()) ? name : "\"" + name + "\"");
            });
            code = Regex.Replace(code, @"\bdbo\.", "", Options);
            code = Regex.Replace(code, @"\bISNULL\s*\(", "COALESCE(", Options);
            code = insertWithoutInto.Replace(code, "INSERT INTO ");
            code = moveTopToLimit(code);
            code = Regex.Replace(code, "\\bAS\\s+\u0001(\\d+)\u0001", m => "AS \"" + literals[int.Parse(m.Groups[1].Value)].Trim('\'').Replace("''", "'") + "\"", Options);
            code = Regex.Replace(code, @"\bDATEDIFF\s*\(\s*(\w+)\s*,", "DATEDIFF('$1',", Options);
            code = updateFromSelf(code);
            code = tempTables(code);
            code = numberGluedToKeyword.Replace(code, "$1 ");
            if (rowLock && Regex.IsMatch(code, @"^\s*SELECT\b", Options))
                code = code.TrimEnd().TrimEnd(';') + " FOR UPDATE";

            return literal.Replace(code, m => literals[int.Parse(m.Groups[1].Value)]);
        }

        private static readonly Regex updateFrom = new Regex(@"^\s*UPDATE\s+(\w+)\s+(SET\s.*?)\s+FROM\s+(\w+)\s+(?:INNER\s+)?JOIN\s+(\w+)\s+ON\s+(.*?)(?:\s+WHERE\s+(.*))?$", Options | RegexOptions.Singleline);

        /// <summary>UPDATE t SET ... FROM t JOIN x ON c WHERE w (or FROM x JOIN t) becomes UPDATE t SET ... FROM x WHERE (c) AND w.</summary>
        private static string updateFromSelf(string code)
        {
            Match m = updateFrom.Match(code);
            if (!m.Success)
                return code;
            // the target is the FROM table or the joined one: the other table stays in FROM
            string other = m.Groups[1].Value.Equals(m.Groups[3].Value, System.StringComparison.OrdinalIgnoreCase) ? m.Groups[4].Value
                         : m.Groups[1].Value.Equals(m.Groups[4].Value, System.StringComparison.OrdinalIgnoreCase) ? m.Groups[3].Value : null;
            if (other == null)
                return code;
            return "UPDATE " + m.Groups[1].Value + " " + m.Groups[2].Value + " FROM " + other + " WHERE (" + m.Groups[5].Value + ")"
                   + (m.Groups[6].Success ? " AND " + m.Groups[6].Value : "");
        }

        /// <summary>
        /// SELECT ... INTO #t: a temporary table made anew (dropped first); the next query of the batch, written
        /// without a separator, gets one.
        /// </summary>
        private static string tempTables(string code)
        {
            MatchCollection into = Regex.Matches(code, @"\bINTO\s+#(\w+)", Options);
            if (into.Count == 0)
                return code;
            string drops = string.Concat(into.Cast<Match>().Select(m => "DROP TABLE IF EXISTS " + m.Groups[1].Value + "; "));
            code = Regex.Replace(code, @"\bINTO\s+#(\w+)", "INTO TEMP $1", Options);
            code = Regex.Replace(code, @"#(\w+)", "$1", Options);
            StringBuilder sb = new StringBuilder();
            int depth = 0;
            for (int i = 0; i < code.Length; i++)
            {
                char c = code[i];
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (depth == 0 && i > 0 && string.Compare(code, i, "SELECT", 0, 6, System.StringComparison.OrdinalIgnoreCase) == 0
                         && !char.IsLetterOrDigit(code[i - 1]) && (i + 6 >= code.Length || !char.IsLetterOrDigit(code[i + 6]))
                         && !Regex.IsMatch(code.Substring(0, i), @"(UNION|ALL|EXCEPT|INTERSECT|;)\s*$", Options)
                         && sb.ToString().Trim().Length > 0)
                    sb.Append("; ");
                sb.Append(c);
            }
            return drops + sb;
        }

        /// <summary>SELECT TOP n ... becomes SELECT ... LIMIT n at the end of its own query (statement or parenthesis).</summary>
        private static string moveTopToLimit(string code)
        {
            Match m;
            while ((m = top.Match(code)).Success)
            {
                int depth = 0, end = code.Length;
                for (int i = m.Index + m.Length; i < code.Length; i++)
                {
                    char c = code[i];
                    if (c == '(') depth++;
                    else if (c == ')' && depth-- == 0) { end = i; break; }
                    else if (c == ';' && depth == 0) { end = i; break; }
                }
                code = code.Substring(0, m.Index) + "SELECT" + m.Groups[1].Value + " " + code.Substring(m.Index + m.Length, end - m.Index - m.Length).TrimEnd()
                       + " LIMIT " + m.Groups[2].Value + code.Substring(end);
            }
            return code;
        }

        /// <summary>A stored procedure call: SELECT * FROM name(@in1, @in2 ...) with the input parameters in their order.</summary>
        public static string ProcedureCall(string procedureName, NpgsqlParameterCollection parameters)
        {
            IEnumerable<string> inputs = parameters.Cast<NpgsqlParameter>()
                .Where(p => p.Direction == System.Data.ParameterDirection.Input || p.Direction == System.Data.ParameterDirection.InputOutput)
                .Select(p => p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName);
            string name = Translate(procedureName.Trim());
            return "SELECT * FROM " + name + "(" + string.Join(", ", inputs) + ")";
        }
    }
}
