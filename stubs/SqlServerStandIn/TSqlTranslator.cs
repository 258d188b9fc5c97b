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
        private static readonly Regex lockHint = new Regex(@"\b(?:WITH\s*)?\(\s*(?:NOLOCK|UPDLOCK|ROWLOCK|READPAST|HOLDLOCK|XLOCK|PAGLOCK|TABLOCK|READUNCOMMITTED)(?:\s*,?\s*(?:NOLOCK|UPDLOCK|ROWLOCK|READPAST|HOLDLOCK|XLOCK|PAGLOCK|TABLOCK|READUNCOMMITTED))*\s*\)", Options);
        private static readonly HashSet<string> reserved = new HashSet<string>(new[] { "from", "to", "user", "order", "group", "desc", "asc", "end", "default", "check", "table", "all", "where", "select", "new", "old", "limit", "offset", "column" });
        private static readonly Regex bracketName = new Regex(@"\[([^\]\u0001]+)\]", Options);
        private static readonly Regex insertWithoutInto = new Regex(@"\bINSERT\s+(?!INTO\b)(?=[\w""])", Options);
        private static readonly Regex numberGluedToKeyword = new Regex(@"(?<![\w.])(\d+(?:\.\d+)?)(?=(?:where|and|or|order|group|from|then|else|end|when)\b)", Options);
        private static readonly Regex convertToText = new Regex(@"\bCONVERT\s*\(\s*(n?)(var)?char\s*(?:\(\s*(\d+)\s*\))?\s*,", Options);
        private static readonly Regex castOpen = new Regex(@"\bCAST\s*\(", Options);
        private static readonly Regex asVarchar = new Regex(@"\s+AS\s+N?VARCHAR\s*$", Options);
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
            code = Regex.Replace(code, @"\b\w+\.dbo\.(?=\w)", "", Options);
            code = Regex.Replace(code, @"\bdbo\.", "", Options);
            code = Regex.Replace(code, @"\bINFORMATION_SCHEMA\.TABLE_CONSTRAINTS\b", "tsql_information_schema.table_constraints", Options);
            code = convertToText.Replace(code, m => "tsql_convert_text(" + (m.Groups[3].Success ? m.Groups[3].Value : "30") + ", " + (m.Groups[2].Success ? "false" : "true") + ", ");
            code = castToVarchar(code);
            code = Regex.Replace(code, @"\bISNULL\s*\(", "COALESCE(", Options);
            code = insertWithoutInto.Replace(code, "INSERT INTO ");
            code = moveTopToLimit(code);
            code = numberGluedToKeyword.Replace(code, "$1 ");
            if (rowLock && Regex.IsMatch(code, @"^\s*SELECT\b", Options))
                code = code.TrimEnd().TrimEnd(';') + " FOR UPDATE";

            return literal.Replace(code, m => literals[int.Parse(m.Groups[1].Value)]);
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
