// Part of the SQL Server stand-in: runs what the client sends on SQLite.
//
// Statements are rewritten only where T-SQL differs from SQLite (TSql.cs). A procedure is the file
// procedures/NAME.sql: its first line "-- PARAMETERS: @A, @B, ..." gives the order of its
// parameters, and its statements run with them bound by name. "SET @X = expr" assigns @X (an
// output parameter comes back to the client) and "RETURN expr" gives the return status; any
// other SELECT is a result set for the client.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class Database
    {
        public readonly string ConnectionString;
        private readonly string procedures;
        private long transactions;

        public Database(string file, string home)
        {
            ConnectionString = new SqliteConnectionStringBuilder { DataSource = file, DefaultTimeout = 30 }.ToString();
            procedures = Path.Combine(home, "procedures");
            var fresh = !File.Exists(file);
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = fresh ? File.ReadAllText(Path.Combine(home, "schema.sql")) : "SELECT 1";
            command.ExecuteNonQuery();
            command.CommandText = "PRAGMA journal_mode=WAL";
            command.ExecuteNonQuery();
        }

        public Session Open() => new Session(this);

        public long NextTransaction() => Interlocked.Increment(ref transactions);

        /// <summary>The procedure's parameter names in order and its body, or null when there is none.</summary>
        public (List<string> Parameters, string Body)? Procedure(string name)
        {
            var file = Path.Combine(procedures, name + ".sql");
            if (!Regex.IsMatch(name, @"^\w+$") || !File.Exists(file)) return null;
            var text = File.ReadAllText(file);
            var header = Regex.Match(text, @"^--\s*PARAMETERS:(.*)$", RegexOptions.Multiline);
            var names = header.Success ? header.Groups[1].Value.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList() : new List<string>();
            return (names, text);
        }
    }

    public class Session : IDisposable
    {
        private readonly Database database;
        private readonly SqliteConnection connection;
        private SqliteTransaction transaction;
        public long TransactionId;
        public string Name = "ERP";

        public Session(Database database)
        {
            this.database = database;
            connection = new SqliteConnection(database.ConnectionString);
            connection.Open();
        }

        public void Dispose()
        {
            transaction?.Dispose();
            connection.Dispose();
        }

        public void Begin()
        {
            transaction = connection.BeginTransaction();
            TransactionId = database.NextTransaction();
        }

        public void Commit()
        {
            transaction?.Commit();
            transaction = null;
        }

        public void Rollback()
        {
            transaction?.Rollback();
            transaction = null;
        }

        /// <summary>A SQL batch, or the statement of sp_executesql with its parameters.</summary>
        public void Execute(string sql, Dictionary<string, object> values, TdsWriter reply, List<RpcParameter> outputs)
        {
            try
            {
                var variables = new Dictionary<string, object>(values.Select(v => KeyValuePair.Create(Key(v.Key), v.Value)), StringComparer.OrdinalIgnoreCase);
                foreach (var statement in TSql.Split(sql))
                {
                    Run(statement, variables, reply, 0xFD);
                }
                var ordinal = 0;
                foreach (var output in outputs ?? new List<RpcParameter>())
                {
                    ReturnValue(reply, ++ordinal, output, variables.GetValueOrDefault(Key(output.Name)));
                }
                reply.Done(0, 0, false);
            }
            catch (Exception e)
            {
                Fail(reply, e);
            }
        }

        /// <summary>An RPC naming a procedure (CommandType.StoredProcedure), parameters by name.</summary>
        public void Call(string name, List<RpcParameter> parameters, TdsWriter reply)
        {
            try
            {
                var variables = new Dictionary<string, object>(parameters.Select(p => KeyValuePair.Create(Key(p.Name), p.Value)), StringComparer.OrdinalIgnoreCase);
                RunProcedure(database.Procedure(name) ?? throw new KeyNotFoundException($"Could not find stored procedure '{name}'."), variables, reply);
                var ordinal = 0;
                foreach (var output in parameters.Where(p => p.Output))
                {
                    ReturnValue(reply, ++ordinal, output, variables.GetValueOrDefault(Key(output.Name)));
                }
                reply.Done(0, 0, false, 0xFE);
            }
            catch (Exception e)
            {
                Fail(reply, e);
            }
        }

        private static string Key(string name) => name.StartsWith("@") ? name : "@" + name;

        private static void Fail(TdsWriter reply, Exception e)
        {
            var message = e.Message;
            var number = message.Contains("no such table") ? 208 : message.Contains("no such column") ? 207 : message.Contains("syntax error") ? 102 : e is KeyNotFoundException ? 2812 : 50000;
            reply.Error(number, message);
            reply.Done(0x02, 0, false);
        }

        private static void ReturnValue(TdsWriter reply, int ordinal, RpcParameter parameter, object value)
        {
            reply.Byte(0xAC).UInt16((ushort)ordinal).BVarChar(Key(parameter.Name)).Byte(1).Int32(0).UInt16(0x0009);
            var kind = parameter.Kind;
            reply.TypeInfo(kind, 4);
            reply.Value(kind, 4, Convert(value, kind));
        }

        private void RunProcedure((List<string> Parameters, string Body) procedure, Dictionary<string, object> variables, TdsWriter reply)
        {
            variables["@RETURN_VALUE"] = 0L;
            foreach (var statement in TSql.Split(procedure.Body))
            {
                if (Run(statement, variables, reply, 0xFF)) break;
            }
            reply.Byte(0x79).Int32((int)System.Convert.ToInt64(variables["@RETURN_VALUE"] ?? 0L));
        }

        /// <summary>Runs one statement; true when it was a RETURN.</summary>
        private bool Run(string statement, Dictionary<string, object> variables, TdsWriter reply, byte doneToken)
        {
            var call = TSql.ProcedureCall(statement, name => database.Procedure(name) != null);
            if (call != null)
            {
                var procedure = database.Procedure(call.Value.Name).Value;
                var arguments = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (var i = 0; i < call.Value.Arguments.Count && i < procedure.Parameters.Count; i++)
                {
                    arguments[procedure.Parameters[i]] = Evaluate(call.Value.Arguments[i], variables);
                }
                RunProcedure(procedure, arguments, reply);
                reply.Done(0, 0, true, 0xFE);
                return false;
            }

            var sql = TSql.Translate(statement);
            if (sql == null) return false;
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            foreach (Match parameter in Regex.Matches(sql, @"@\w+"))
            {
                if (!command.Parameters.Contains(parameter.Value))
                {
                    command.Parameters.AddWithValue(parameter.Value, Bind(variables.GetValueOrDefault(parameter.Value)));
                }
            }
            using var reader = command.ExecuteReader();
            if (reader.FieldCount == 0)
            {
                reply.Done(0x10, reader.RecordsAffected, true, doneToken, 0xC5);
                return false;
            }

            var columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            if (columns.All(c => c.StartsWith("@")))
            {
                // An assignment: SET @X = ..., or RETURN.
                for (var i = 0; i < columns.Count; i++)
                {
                    variables[columns[i]] = rows.Count == 0 ? null : rows[0][i] is DBNull ? null : rows[0][i];
                }
                return columns.Contains("@RETURN_VALUE") && sql.Contains(TSql.ReturnMarker);
            }

            var kinds = columns.Select((c, i) => TSql.Kind(SafeTypeName(reader, i), rows.Select(r => r[i]).FirstOrDefault(v => v is not DBNull))).ToList();
            reply.ColumnMetadata(columns.Select((c, i) => (c, kinds[i].Kind, kinds[i].Scale)).ToList());
            foreach (var row in rows)
            {
                reply.Byte(0xD1);
                for (var i = 0; i < row.Length; i++)
                {
                    reply.Value(kinds[i].Kind, kinds[i].Scale, Convert(row[i], kinds[i].Kind));
                }
            }
            reply.Done(0x10, rows.Count, true, doneToken);
            return false;
        }

        private static string SafeTypeName(SqliteDataReader reader, int ordinal)
        {
            try { return reader.GetDataTypeName(ordinal); } catch (Exception) { return ""; }
        }

        private object Evaluate(string argument, Dictionary<string, object> variables)
        {
            argument = Regex.Replace(argument, @"\s+OUT(PUT)?\s*$", "", RegexOptions.IgnoreCase).Trim();
            if (Regex.IsMatch(argument, @"^@\w+$")) return variables.GetValueOrDefault(argument);
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = "SELECT " + TSql.Translate("SELECT " + argument).Substring(7);
            var value = command.ExecuteScalar();
            return value is DBNull ? null : value;
        }

        /// <summary>A value as SQLite stores it.</summary>
        private static object Bind(object value) => value switch
        {
            null => DBNull.Value,
            DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
            Guid g => g.ToString().ToUpperInvariant(),
            decimal m when m == decimal.Truncate(m) && Math.Abs(m) < long.MaxValue => (long)m,
            decimal m => (double)m,
            bool b => b ? 1L : 0L,
            _ => value,
        };

        /// <summary>A value that SQLite gave back, as the CLR type that the column's kind stands for.</summary>
        public static object Convert(object value, ColumnKind kind)
        {
            if (value == null || value is DBNull) return null;
            var invariant = CultureInfo.InvariantCulture;
            switch (kind)
            {
                case ColumnKind.Int: case ColumnKind.BigInt: return System.Convert.ToInt64(value, invariant);
                case ColumnKind.Decimal: return value is string s ? decimal.Parse(s, NumberStyles.Float, invariant) : System.Convert.ToDecimal(value, invariant);
                case ColumnKind.Float: return System.Convert.ToDouble(value, invariant);
                case ColumnKind.Bit: return value is string b ? b == "1" || b.Equals("true", StringComparison.OrdinalIgnoreCase) : System.Convert.ToInt64(value, invariant) != 0;
                case ColumnKind.DateTime: return value is DateTime d ? d : DateTime.Parse(System.Convert.ToString(value, invariant), invariant);
                case ColumnKind.Guid: return value is byte[] g ? new Guid(g) : value is Guid guid ? guid : Guid.Parse(System.Convert.ToString(value, invariant));
                case ColumnKind.Binary: return value is byte[] bytes ? bytes : System.Text.Encoding.UTF8.GetBytes(System.Convert.ToString(value, invariant));
                default: return value is byte[] raw ? System.Text.Encoding.UTF8.GetString(raw) : System.Convert.ToString(value, invariant);
            }
        }
    }
}
