// Part of the SQL Server stand-in: the T-SQL forms that SQLite does not take, rewritten; and the
// column types that the client is given.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class TSql
    {
        public const string ReturnMarker = "/*RETURN*/";
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex StatementStart = new Regex(@"^(SELECT|INSERT|UPDATE|DELETE|DECLARE|EXEC|EXECUTE|RETURN|IF|SET\s+(@|NOCOUNT|XACT_ABORT|ANSI_\w+|TRANSACTION|DATEFORMAT|LANGUAGE|ARITHABORT|QUOTED_IDENTIFIER|CONCAT_NULL_YIELDS_NULL|IMPLICIT_TRANSACTIONS|LOCK_TIMEOUT|DEADLOCK_PRIORITY))\b", RegexOptions.IgnoreCase);

        /// <summary>
        /// Splits a batch into statements: at ';' and where a line starts a new statement (T-SQL
        /// needs no separator), outside strings, brackets and parentheses.
        /// </summary>
        public static List<string> Split(string sql)
        {
            var statements = new List<string>();
            var current = new StringBuilder();
            var depth = 0;
            for (var i = 0; i < sql.Length; i++)
            {
                var c = sql[i];
                if (c == '\'' || c == '[' || c == '"')
                {
                    var close = c == '[' ? ']' : c;
                    var end = i + 1;
                    while (end < sql.Length && !(sql[end] == close && (end + 1 >= sql.Length || sql[end + 1] != close || close == ']'))) end += sql[end] == close ? 2 : 1;
                    current.Append(sql, i, Math.Min(end + 1, sql.Length) - i);
                    i = end;
                    continue;
                }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    current.Append('\n');
                    continue;
                }
                if (c == '(') depth++;
                if (c == ')') depth--;
                if (c == ';' && depth == 0)
                {
                    Add(statements, current);
                    continue;
                }
                if (c == '\n' && depth == 0)
                {
                    var rest = sql.Substring(i + 1).TrimStart();
                    var previous = current.ToString().TrimEnd();
                    if (StatementStart.IsMatch(rest) && previous.Length > 0 && !Regex.IsMatch(previous, @"(\bUNION|\bALL|\bEXCEPT|\bINTERSECT|\bELSE|\bTHEN|,|\(|=)$", RegexOptions.IgnoreCase)
                        && !(Regex.IsMatch(rest, @"^SELECT\b", RegexOptions.IgnoreCase) && Regex.IsMatch(previous, @"^\s*(INSERT|IF)\b", RegexOptions.IgnoreCase) && !Regex.IsMatch(previous, @"\bVALUES\s*\(.*\)$", Options)))
                    {
                        Add(statements, current);
                        continue;
                    }
                }
                current.Append(c);
            }
            Add(statements, current);
            return statements;
        }

        private static void Add(List<string> statements, StringBuilder current)
        {
            var text = current.ToString().Trim();
            if (text.Length > 0) statements.Add(text);
            current.Clear();
        }

        /// <summary>A statement that calls a procedure: NAME args, EXEC NAME args.</summary>
        public static (string Name, List<string> Arguments)? ProcedureCall(string statement, Func<string, bool> exists)
        {
            var match = Regex.Match(statement, @"^(?:EXEC(?:UTE)?\s+)?(?:@\w+\s*=\s*)?\[?(?:dbo\]?\.\[?)?(\w+)\]?(?:\s+(.*))?$", Options);
            if (!match.Success || !exists(match.Groups[1].Value)) return null;
            var arguments = new List<string>();
            var text = match.Groups[2].Value;
            var current = new StringBuilder();
            var depth = 0;
            var quoted = false;
            foreach (var c in text)
            {
                if (c == '\'') quoted = !quoted;
                if (!quoted && c == '(') depth++;
                if (!quoted && c == ')') depth--;
                if (!quoted && depth == 0 && c == ',')
                {
                    arguments.Add(current.ToString().Trim());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            if (current.ToString().Trim().Length > 0) arguments.Add(current.ToString().Trim());
            // A named argument (@NAME = value) is given by position too.
            return (match.Groups[1].Value, arguments.Select(a => Regex.Replace(a, @"^@\w+\s*=\s*", "")).ToList());
        }

        /// <summary>One statement in SQLite's form, or null when SQLite has nothing to do.</summary>
        public static string Translate(string statement)
        {
            var sql = statement.Trim();
            if (Regex.IsMatch(sql, @"^IF\s+db_id\s*\(", Options)) return "SELECT 1";
            if (Regex.IsMatch(sql, @"^SET\s+(?!@)", Options)) return null;
            var declare = Regex.Match(sql, @"^DECLARE\s+(@\w+)\s+[\w\(\), ]+?(?:\s*=\s*(.*))?$", Options);
            if (declare.Success) sql = $"SET {declare.Groups[1].Value} = {(declare.Groups[2].Success ? declare.Groups[2].Value : "NULL")}";
            var assignment = Regex.Match(sql, @"^SET\s+(@\w+)\s*=\s*(.*)$", Options);
            if (assignment.Success) sql = $"SELECT {assignment.Groups[2].Value} AS [{assignment.Groups[1].Value}]";
            var back = Regex.Match(sql, @"^RETURN\b\s*(.*)$", Options);
            if (back.Success) sql = $"SELECT {(back.Groups[1].Value.Length > 0 ? back.Groups[1].Value : "0")} AS [@RETURN_VALUE] {ReturnMarker}";

            sql = Regex.Replace(sql, @"(\[dbo\]|\bdbo)\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
            sql = Regex.Replace(sql, @"^INSERT\s+(?!INTO\b)", "INSERT INTO ", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"@@ROWCOUNT", "changes()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bscope_identity\s*\(\s*\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now','localtime')", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bserverproperty\s*\(\s*'EngineEdition'\s*\)", "3", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bserverproperty\s*\([^)]*\)", "NULL", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.TABLES\b", "(SELECT 'ERP' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM sqlite_master WHERE type IN ('table', 'view'))", RegexOptions.IgnoreCase);
            return Top(sql);
        }

        /// <summary>SELECT TOP (n) becomes LIMIT n at the end of that SELECT.</summary>
        private static string Top(string sql)
        {
            Match top;
            while ((top = Regex.Match(sql, @"\bSELECT(\s+DISTINCT)?\s+(TOP\s*(?:\(\s*([^)]*?)\s*\)|(\d+)))", RegexOptions.IgnoreCase)).Success)
            {
                var limit = top.Groups[3].Success ? top.Groups[3].Value : top.Groups[4].Value;
                var depth = 0;
                var end = top.Index + top.Length;
                var quoted = false;
                for (; end < sql.Length; end++)
                {
                    if (sql[end] == '\'') quoted = !quoted;
                    if (quoted) continue;
                    if (sql[end] == '(') depth++;
                    if (sql[end] == ')' && --depth < 0) break;
                }
                sql = sql.Substring(0, end) + $" LIMIT {limit}" + sql.Substring(end);
                sql = sql.Remove(top.Groups[2].Index, top.Groups[2].Length);
            }
            return sql;
        }

        /// <summary>The kind of a result column: from its declared type, else from its first value.</summary>
        public static (ColumnKind Kind, byte Scale) Kind(string declared, object sample)
        {
            var type = (declared ?? "").ToUpperInvariant();
            var scale = Regex.Match(type, @"\(\s*\d+\s*,\s*(\d+)\s*\)");
            if (type.StartsWith("UNIQUEIDENTIFIER")) return (ColumnKind.Guid, (byte)0);
            if (type.StartsWith("NUMERIC") || type.StartsWith("DECIMAL") || type.Contains("MONEY")) return (ColumnKind.Decimal, scale.Success ? byte.Parse(scale.Groups[1].Value) : (byte)4);
            if (type.StartsWith("BIGINT")) return (ColumnKind.BigInt, (byte)0);
            if (Regex.IsMatch(type, @"^(INT|INTEGER|SMALLINT|TINYINT)\b")) return sample is long l && (l > int.MaxValue || l < int.MinValue) ? (ColumnKind.BigInt, (byte)0) : (ColumnKind.Int, (byte)0);
            if (type.StartsWith("BIT")) return (ColumnKind.Bit, (byte)0);
            if (type.StartsWith("DATE") || type.StartsWith("SMALLDATETIME")) return (ColumnKind.DateTime, (byte)0);
            if (type.Contains("BINARY") || type.Contains("BLOB") || type.Contains("IMAGE")) return sample is string ? (ColumnKind.Text, (byte)0) : (ColumnKind.Binary, (byte)0);
            if (type.StartsWith("FLOAT") || type.StartsWith("REAL") || type.StartsWith("DOUBLE")) return (ColumnKind.Float, (byte)0);
            return (ColumnKind.Text, (byte)0);
        }
    }
}
