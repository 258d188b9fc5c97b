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
        private static readonly Regex updateSet = new Regex(@"^(\s*UPDATE\s+(\w+)\s+SET\b)(.*?)(?=\bWHERE\b|\bFROM\b|$)", Options | RegexOptions.Singleline);
        private static readonly Regex convertToText = new Regex(@"\bCONVERT\s*\(\s*(n?)(var)?char\s*(?:\(\s*(\d+)\s*\))?\s*,", Options);
        private static readonly Regex castOpen = new Regex(@"\bCAST\s*\(", Options);
        private static readonly Regex asVarchar = new Regex(@"\s+AS\s+N?VARCHAR\s*$", Options);
        private static readonly Regex top = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*\(?\s*(\d+)\s*\)?", Options);
        private static readonly Regex lockTimeout = new Regex(@"^\s*SET\s+LOCK_TIMEOUT\s+(-?\d+)\s*;?", Options);
        private static readonly Regex tableChecksum = new Regex(@"\bCHECKSUM_AGG\s*\(\s*BINARY_CHECKSUM\s*\(\s*\*\s*\)\s*\)(\s+FROM\s+)(\w+)", Options);
        private static readonly Regex aliasEqualsCase = new Regex(@"(?<=(?:\bSELECT|,)\s*)(\w+)\s*=\s*(?=CASE\b)", Options);
        private static readonly Regex clauseKeyword = new Regex(@"\b(?:SELECT|FROM|WHERE|SET|ON|HAVING|BY|JOIN|VALUES)\b", Options | RegexOptions.RightToLeft);
        private static readonly Regex caseOrEnd = new Regex(@"\b(CASE|END)\b", Options);
        private static readonly Regex literalComparison = new Regex("(\u0001\\d+\u0001)(?=\\s*(?:=|<>|!=)\\s*\u0001\\d+\u0001)", Options);
        private static readonly Regex spacedComparison = new Regex(@"([<>!])\s+=", Options);
        private static readonly Regex convert = new Regex(@"\bCONVERT\s*\(", Options);
        private static readonly Regex crossApply = new Regex(@"\bCROSS\s+APPLY\b", Options);

        /// <summary>The PostgreSQL text of a T-SQL command text; names qualified by the current database lose the qualifier.</summary>
        public static string Translate(string sql, string database = null)
        {
            if (string.IsNullOrEmpty(sql))
                return sql;
            List<string> literals = new List<string>();
            string code = quoted.Replace(sql, m => { literals.Add(m.Value); return "\u0001" + (literals.Count - 1) + "\u0001"; });

            code = Regex.Replace(code, "\\bN(?=\u0001)", "", Options);
            // SET LOCK_TIMEOUT n before a statement: PostgreSQL's lock_timeout (milliseconds too), as a statement of its own
            string prefix = "";
            Match timeout = lockTimeout.Match(code);
            if (timeout.Success)
            {
                prefix = "SET lock_timeout = " + timeout.Groups[1].Value + "; ";
                code = code.Substring(timeout.Length);
            }
            bool rowLock = false;
            code = lockHint.Replace(code, m => { rowLock |= Regex.IsMatch(m.Value, "UPDLOCK|XLOCK", Options); return ""; });
            code = bracketName.Replace(code, m =>
            {
                string name = m.Groups[1].Value;
                string glue = m.Index > 0 && (char.IsLetterOrDigit(code[m.Index - 1]) || code[m.Index - 1] == ')') ? " " : "";
                return glue + (Regex.IsMatch(name, @"^\w+$") && !reserved.Contains(name.ToLowerInvariant()) ? name : "\"" + name + "\"");
            });
            code = Regex.Replace(code, @"\b\w+\.dbo\.(?=\w)", "", Options);
            code = Regex.Replace(code, @"\bdbo\.", "", Options);
            if (!string.IsNullOrEmpty(database))
                code = Regex.Replace(code, @"\b" + Regex.Escape(database) + @"\s*\.\s*(?=[A-Za-z_""])", "", Options);
            code = caseAliasLast(code);
            code = Regex.Replace(code, @"\bINFORMATION_SCHEMA\.TABLE_CONSTRAINTS\b", "tsql_information_schema.table_constraints", Options);
            code = convertToText.Replace(code, m => "tsql_convert_text(" + (m.Groups[3].Success ? m.Groups[3].Value : "30") + ", " + (m.Groups[2].Success ? "false" : "true") + ", ");
            code = castToVarchar(code);
            code = Regex.Replace(code, @"\bISNULL\s*\(", "COALESCE(", Options);
            code = insertWithoutInto.Replace(code, "INSERT INTO ");
            // UPDATE t SET t.col = ...: the target's columns are not qualified
            code = updateSet.Replace(code, m => m.Groups[1].Value + Regex.Replace(m.Groups[3].Value, @"\b" + m.Groups[2].Value + @"\.(?=\w+\s*=)", "", Options));
            code = moveTopToLimit(code);
            code = spacedComparison.Replace(code, "$1=");
            code = crossApply.Replace(code, "CROSS JOIN LATERAL");
            code = convertToCast(code);
            code = Regex.Replace(code, "\\bAS\\s+\u0001(\\d+)\u0001", m => "AS \"" + literals[int.Parse(m.Groups[1].Value)].Trim('\'').Replace("''", "'") + "\"", Options);
            code = Regex.Replace(code, @"\bDATEDIFF\s*\(\s*(\w+)\s*,", "DATEDIFF('$1',", Options);
            code = updateFromSelf(code);
            code = mergeValues(code);
            code = tempTables(code);
            code = numberGluedToKeyword.Replace(code, "$1 ");
            // a table's checksum: the XOR of the hashes of its rows' text
            code = tableChecksum.Replace(code, "bit_xor(hashtext($2::text))$1$2");
            // two text literals compare without case, as under SQL Server's collation
            code = literalComparison.Replace(code, "$1::citext");
            if (rowLock && Regex.IsMatch(code, @"^\s*SELECT\b", Options))
                code = code.TrimEnd().TrimEnd(';') + " FOR UPDATE";

            return literal.Replace(prefix + code, m => literals[int.Parse(m.Groups[1].Value)]);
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

        private static readonly Regex merge = new Regex(@"^\s*MERGE\s+(?:INTO\s+)?(\w+)\s+(?:AS\s+)?(\w+)\s+USING\s*\(\s*VALUES\s*\((.*?)\)\s*\)\s*(?:AS\s+)?(\w+)\s*\((.*?)\)\s*ON\s+(.*?)\s+WHEN\s+MATCHED\s+THEN\s+UPDATE\s+SET\s+(.*?)\s+WHEN\s+NOT\s+MATCHED\s+THEN\s+INSERT\s*\((.*?)\)\s*VALUES\s*\((.*?)\)\s*;?\s*$", Options | RegexOptions.Singleline);

        /// <summary>
        /// MERGE t AS target USING (VALUES (v, ...)) AS source (c, ...) ON ... WHEN MATCHED THEN UPDATE SET target.c = source.c ...
        /// WHEN NOT MATCHED THEN INSERT (...) VALUES (source.c ...): PostgreSQL's MERGE INTO over one row, each source.c written as its
        /// value (an untyped parameter so takes the type of the column it meets) and the SET columns unqualified.
        /// </summary>
        private static string mergeValues(string code)
        {
            Match m = merge.Match(code);
            if (!m.Success)
                return code;
            List<string> values = m.Groups[3].Value.Split(',').Select(v => v.Trim()).ToList();
            List<string> columns = m.Groups[5].Value.Split(',').Select(c => c.Trim().ToLowerInvariant()).ToList();
            System.Func<string, string> bind = text => Regex.Replace(text, @"\b" + m.Groups[4].Value + @"\.(\w+)", c => values[columns.IndexOf(c.Groups[1].Value.ToLowerInvariant())], Options);
            string set = Regex.Replace(m.Groups[7].Value, @"\b" + m.Groups[2].Value + @"\.(?=\w+\s*=)", "", Options);
            return "MERGE INTO " + m.Groups[1].Value + " AS " + m.Groups[2].Value + " USING (SELECT 1) AS " + m.Groups[4].Value + " ON " + bind(m.Groups[6].Value)
                   + " WHEN MATCHED THEN UPDATE SET " + bind(set) + " WHEN NOT MATCHED THEN INSERT (" + m.Groups[8].Value + ") VALUES (" + bind(m.Groups[9].Value) + ")";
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

        /// <summary>CAST(x AS VARCHAR) without a length: SQL Server's text of x (a date in its default style), 30 characters at most.</summary>
        private static string castToVarchar(string code)
        {
            Match m;
            int from = 0;
            while ((m = castOpen.Match(code, from)).Success)
            {
                int start = m.Index + m.Length, depth = 0, end = -1;
                for (int i = start; i < code.Length && end < 0; i++)
                {
                    if (code[i] == '(') depth++;
                    else if (code[i] == ')' && depth-- == 0) end = i;
                }
                from = start;
                Match type = end < 0 ? Match.Empty : asVarchar.Match(code.Substring(start, end - start));
                if (type.Success)
                    code = code.Substring(0, m.Index) + "tsql_convert_text(30, false, " + code.Substring(start, type.Index) + ")" + code.Substring(end + 1);
            }
            return code;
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

        /// <summary>In a select list, alias = CASE ... END becomes CASE ... END AS alias.</summary>
        private static string caseAliasLast(string code)
        {
            for (Match m = aliasEqualsCase.Match(code); m.Success; m = aliasEqualsCase.Match(code, m.Index + 1))
            {
                Match clause = clauseKeyword.Match(code, m.Index);
                if (!clause.Success || !clause.Value.Equals("SELECT", System.StringComparison.OrdinalIgnoreCase))
                    continue;
                int depth = 0, end = -1;
                for (Match k = caseOrEnd.Match(code, m.Index + m.Length); k.Success && end < 0; k = k.NextMatch())
                {
                    depth += k.Value.Equals("CASE", System.StringComparison.OrdinalIgnoreCase) ? 1 : -1;
                    if (depth == 0)
                        end = k.Index + k.Length;
                }
                if (end < 0)
                    continue;
                code = code.Substring(0, m.Index) + code.Substring(m.Index + m.Length, end - m.Index - m.Length) + " AS " + m.Groups[1].Value + code.Substring(end);
            }
            return code;
        }

        /// <summary>CONVERT(type, x) becomes CAST(x AS type); with a style, CAST(tsql_style(x, style) AS type).</summary>
        private static string convertToCast(string code)
        {
            Match m;
            while ((m = convert.Match(code)).Success)
            {
                List<string> args = new List<string>();
                int depth = 0, start = m.Index + m.Length, end = -1;
                for (int i = start; i < code.Length && end < 0; i++)
                {
                    char c = code[i];
                    if (c == '(') depth++;
                    else if (c == ',' && depth == 0) { args.Add(code.Substring(start, i - start).Trim()); start = i + 1; }
                    else if (c == ')' && depth-- == 0) { args.Add(code.Substring(start, i - start).Trim()); end = i; }
                }
                if (end < 0 || args.Count < 2)
                    break;
                string value = args.Count > 2 ? "tsql_style(" + args[1] + ", " + args[2] + ")" : args[1];
                code = code.Substring(0, m.Index) + "CAST(" + value + " AS " + args[0] + ")" + code.Substring(end + 1);
            }
            return code;
        }

        /// <summary>A stored procedure call: SELECT * FROM name(@in1, @in2 ...) with the input parameters in their order,
        /// or bound by name (name => @name) when the function's argument names hold every one of them.</summary>
        public static string ProcedureCall(string procedureName, NpgsqlParameterCollection parameters, ICollection<string> argumentNames = null)
        {
            List<string> inputs = parameters.Cast<NpgsqlParameter>()
                .Where(p => p.Direction == System.Data.ParameterDirection.Input || p.Direction == System.Data.ParameterDirection.InputOutput)
                .Select(p => p.ParameterName.TrimStart('@')).ToList();
            bool byName = argumentNames != null && inputs.Count > 0 && inputs.All(p => argumentNames.Contains(p.ToLowerInvariant()));
            string name = Translate(procedureName.Trim());
            return "SELECT * FROM " + name + "(" + string.Join(", ", inputs.Select(p => (byName ? p + " => @" : "@") + p)) + ")";
        }
    }
}
