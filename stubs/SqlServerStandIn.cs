// STAND-IN FOR SQL SERVER.
// The application was written for Microsoft SQL Server (ADO.NET provider System.Data.SqlClient), which
// cannot be had here. This file answers for the invariant name "System.Data.SqlClient" and hands all the
// work on to PostgreSQL through Npgsql. Web.config names SqlServerStandInServices as the EF6 provider of
// that invariant name (<entityFramework><providers>); the services in turn give EF6 the factory below.
//  - SqlServerStandInServices: EF6 provider services. The model stays a SQL Server one (SSDL
//    Provider="System.Data.SqlClient", ProviderManifestToken "2008"); the manifest and the T-SQL text come
//    from EF6's own System.Data.Entity.SqlServer.SqlProviderServices and are run through SqlDialect.
//  - SqlClientStandInFactory / StandInConnection / StandInCommand / StandInParameter(Collection) /
//    StandInTransaction / StandInDataReader: ADO.NET classes wrapping NpgsqlConnection. The connection
//    string is an Npgsql one. Every command text (EF's and the raw SQL of ExecuteStoreQuery/Command)
//    is rewritten from T-SQL to PostgreSQL at execution.
//  - Two SQL Server behaviours the code relies on: several readers open at once on one connection
//    (each result is read in full and the Npgsql reader closed before the reader is handed out), and
//    typed getters convert (COUNT/SUM give bigint/numeric in PostgreSQL and are read as int).
// The schema must use boolean for the model's bit columns and int4 (serial) for identity columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServer;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace Stubs
{
    /// <summary>
    /// CreateDataAdapter, CreateCommandBuilder and CreateDataSourceEnumerator are not overridden,
    /// so they give null from the DbProviderFactory base. SqlClientFactory returns SqlClient
    /// objects for them.
    /// </summary>
    public sealed class SqlClientStandInFactory : DbProviderFactory
    {
        public static readonly SqlClientStandInFactory Instance = new SqlClientStandInFactory();
        public override DbConnection CreateConnection() { return new StandInConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(); }
        public override DbParameter CreateParameter() { return new StandInParameter(); }
        /// <summary>
        /// Gives an Npgsql builder, where SqlClientFactory gives a SqlConnectionStringBuilder with
        /// SQL Server keywords.
        /// </summary>
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new NpgsqlConnectionStringBuilder(); }
    }

    public sealed class SqlServerStandInServices : DbProviderServices
    {
        public static SqlServerStandInServices Instance { get; } = new SqlServerStandInServices();

        // The framework's own SqlClient row cannot be replaced through <DbProviderFactories> (Mono, like .NET 4,
        // puts its built-in providers first and drops a config row with the same invariant name), so EF6 is told
        // here, as a resolver of the registered provider, which factory and invariant name belong together.
        public override object GetService(Type type, object key)
        {
            if (type == typeof(DbProviderFactory) && "System.Data.SqlClient".Equals(key)) return SqlClientStandInFactory.Instance;
            if (type == typeof(IProviderInvariantName) && key is SqlClientStandInFactory) return InvariantName.Instance;
            return base.GetService(type, key);
        }

        sealed class InvariantName : IProviderInvariantName
        {
            public static readonly InvariantName Instance = new InvariantName();
            public string Name { get { return "System.Data.SqlClient"; } }
        }

        /// <summary>
        /// Always "2008", without asking the server. SqlProviderServices derives the token from the
        /// connected server's version.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection) { return "2008"; }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SqlProviderServices.Instance.GetProviderManifest(string.IsNullOrEmpty(manifestToken) ? "2008" : manifestToken);
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            DbCommand sql = SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree).CreateCommand();
            var cmd = new StandInCommand { CommandText = sql.CommandText, CommandType = sql.CommandType };
            foreach (DbParameter p in sql.Parameters)
                cmd.Parameters.Add(new StandInParameter { ParameterName = p.ParameterName, DbType = p.DbType, Direction = p.Direction, IsNullable = p.IsNullable, Size = p.Size, Value = p.Value });
            // store columns the rewrite must know by type: bit (compared with 1/0) and strings (+ is concatenation)
            var bits = new HashSet<string>(); var strings = new HashSet<string>(); var others = new HashSet<string>();
            foreach (var t in commandTree.MetadataWorkspace.GetItems<EntityType>(DataSpace.SSpace))
                foreach (var p in t.Properties)
                {
                    string type = p.TypeUsage.EdmType.Name.ToLowerInvariant(), name = p.Name.ToLowerInvariant();
                    if (type == "bit") bits.Add(name);
                    (type.Contains("char") || type.Contains("text") ? strings : others).Add(name);
                }
            strings.ExceptWith(others);
            cmd.BitColumns = bits; cmd.StringColumns = strings;
            return CreateCommandDefinition(cmd);
        }
    }

    /// <summary>T-SQL (as EF6's SQL Server generator and the application's raw SQL write it) to PostgreSQL.</summary>
    internal static class SqlDialect
    {
        const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        static readonly Regex Literal = new Regex("'(?:[^']|'')*'");
        static readonly Regex TypeInCast = new Regex(@"\bAS\s+(nvarchar|varchar|nchar|ntext|datetime2|datetime|smalldatetime|datetimeoffset|bit|uniqueidentifier|tinyint|varbinary|binary|image)\b(\s*\(\s*(max|\d+)\s*\))?(?=\s*\))", I);

        public static string Rewrite(string sql, ICollection<string> bitColumns = null, ICollection<string> stringColumns = null)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            // 1. outside string literals: names, N'' prefixes, types, functions
            var sb = new StringBuilder(); int at = 0;
            foreach (Match lit in Literal.Matches(sql))
            {
                string code = RewriteCode(sql.Substring(at, lit.Index - at));
                if (Regex.IsMatch(code, @"(?<![\w@#$""\]])[Nn]$")) code = code.Substring(0, code.Length - 1);   // N'..'
                sb.Append(code).Append(lit.Value); at = lit.Index + lit.Length;
            }
            string s = sb.Append(RewriteCode(sql.Substring(at))).ToString();

            // 2. statement forms of EF's update pipeline
            //    INSERT t(..) VALUES (..) SELECT [id] FROM t WHERE @@ROWCOUNT > 0 AND [id] = scope_identity()  → INSERT .. RETURNING id
            var m = Regex.Match(Mask(s), @"^(\s*(?:INSERT|UPDATE)\b.*?)\s*\bSELECT\s+(.*?)\s+FROM\s+\S+(?:\s+AS\s+\S+)?\s+WHERE\s+@@ROWCOUNT\s*>\s*0\b.*$", I | RegexOptions.Singleline);
            if (m.Success)
                s = s.Substring(0, m.Groups[1].Length) + "\nRETURNING " + Regex.Replace(s.Substring(m.Groups[2].Index, m.Groups[2].Length), @"""\w+""\.", "");
            s = Regex.Replace(s, @"^(\s*)INSERT\s+(?!INTO\b)", "$1INSERT INTO ", I);
            s = Regex.Replace(s, @"^(\s*)DELETE\s+(?!FROM\b)(?:\S+\s+(?=FROM\b))?(FROM\s+)?", "$1DELETE FROM ", I);

            // 3. SELECT TOP (n) ... → SELECT ... LIMIT n, at the end of that SELECT's own scope (also covers
            //    the row_number() OVER paging EF writes for Skip/Take with the 2008 token)
            while ((m = Regex.Match(Mask(s), @"\bSELECT(\s+DISTINCT)?\s+TOP\s*(?:\(\s*([^()]+?)\s*\)|(\d+)\b)", I)).Success)
            {
                int end = ScopeEnd(Mask(s), m.Index + m.Length);
                while (end > m.Index + m.Length && char.IsWhiteSpace(s[end - 1])) end--;
                s = s.Substring(0, m.Index) + "SELECT" + m.Groups[1].Value + s.Substring(m.Index + m.Length, end - m.Index - m.Length)
                    + " LIMIT " + m.Groups[2].Value + m.Groups[3].Value + s.Substring(end);
            }
            // 4. CHARINDEX(a, b) → strpos(b, a)
            while ((m = Regex.Match(Mask(s), @"\bCHARINDEX\s*\(", I)).Success)
            {
                var args = Args(s, m.Index + m.Length - 1, out int close);
                s = s.Substring(0, m.Index) + "strpos(" + (args.Count == 2 ? args[1].Trim() + ", " + args[0].Trim() : string.Join(",", args)) + ")" + s.Substring(close + 1);
            }
            // 5. CROSS APPLY → CROSS JOIN LATERAL, OUTER APPLY (..) AS x → LEFT JOIN LATERAL (..) AS x ON true
            s = Regex.Replace(s, @"\bCROSS\s+APPLY\b", "CROSS JOIN LATERAL", I);
            while ((m = Regex.Match(Mask(s), @"\bOUTER\s+APPLY\s*\(", I)).Success)
            {
                Args(s, m.Index + m.Length - 1, out int close);
                var alias = Regex.Match(s.Substring(close + 1), @"^\s*AS\s+(""[^""]*""|\w+)", I);
                int after = close + 1 + (alias.Success ? alias.Length : 0);
                s = s.Substring(0, m.Index) + "LEFT JOIN LATERAL (" + s.Substring(m.Index + m.Length, after - m.Index - m.Length) + " ON true" + s.Substring(after);
            }
            // 6. bit columns compared with 1/0 (PostgreSQL boolean), either way round
            if (bitColumns != null && bitColumns.Count > 0)
            {
                string col = @"(?:""\w+""\.)?""(?:" + string.Join("|", bitColumns.Select(Regex.Escape)) + @")""", mask = Mask(s);
                // PostgreSQL has no boolean = integer comparison, so "isactive" = 1 becomes
                // "isactive" = true, and 0 <> "x" becomes "x" <> false. Matches inside string
                // literals are left alone.
                s = Regex.Replace(s, "(?<c>" + col + @")\s*(?<o>=|<>)\s*(?<v>[01])(?![\w.])|(?<![\w.])(?<v>[01])\s*(?<o>=|<>)\s*(?<c>" + col + ")", x =>
                    mask[x.Index] == '_' ? x.Value : x.Groups["c"].Value + " " + x.Groups["o"].Value + (x.Groups["v"].Value == "1" ? " true" : " false"));
            }
            // 7. date/time constants: convert(datetime2, '2020-01-01 00:00:00.0000000', 121) → CAST('...' AS timestamp)
            string mask2 = Mask(s);
            s = Regex.Replace(s, @"\bconvert\s*\(\s*(datetime2|datetime|date|time|datetimeoffset)\s*,\s*('[^']*')\s*,\s*121\s*\)", x =>
            {
                string t = x.Groups[1].Value.ToLowerInvariant();
                return mask2[x.Index] == '_' ? x.Value : "CAST(" + x.Groups[2].Value + " AS " + (t == "date" || t == "time" ? t : t == "datetimeoffset" ? "timestamptz" : "timestamp") + ")";
            }, I);
            // 8. string concatenation: + beside a string literal or a string column → ||
            return Concat(s, stringColumns);
        }

        static string RewriteCode(string c)
        {
            c = Regex.Replace(c, @"\[dbo\]\.|\bdbo\.", "", I);
            // [Users] becomes "users". PostgreSQL quoted names are case-sensitive, so the schema
            // must use lowercase names, whereas SQL Server matches bracketed names under the
            // database collation.
            c = Regex.Replace(c, @"\[([^\]]*)\]", x => "\"" + x.Groups[1].Value.ToLowerInvariant() + "\"");
            c = Regex.Replace(c, @"\bcast\s*\(\s*([01])\s+as\s+bit\s*\)", x => x.Groups[1].Value == "1" ? "true" : "false", I);
            c = TypeInCast.Replace(c, x =>
            {
                string t = x.Groups[1].Value.ToLowerInvariant(), len = x.Groups[3].Value.ToLowerInvariant();
                switch (t)
                {
                    case "nvarchar": case "varchar": return "AS " + (len == "" ? "varchar" : len == "max" ? "text" : "varchar(" + len + ")");
                    case "nchar": return "AS char" + (len == "" ? "" : "(" + len + ")");
                    case "ntext": return "AS text";
                    case "bit": return "AS boolean";
                    case "uniqueidentifier": return "AS uuid";
                    case "tinyint": return "AS smallint";
                    case "datetimeoffset": return "AS timestamptz";
                    case "varbinary": case "binary": case "image": return "AS bytea";
                    default: return "AS timestamp";   // datetime, datetime2, smalldatetime
                }
            });
            // The results differ for trailing spaces: SQL Server's LEN('ab  ') is 2, while
            // PostgreSQL's length on varchar or text counts them and gives 4.
            c = Regex.Replace(c, @"\bLEN\s*\(", "length(", I);
            c = Regex.Replace(c, @"\bCOUNT_BIG\s*\(", "count(", I);
            // LOCALTIMESTAMP is the start time of the current PostgreSQL transaction, so every
            // statement in one transaction sees the same value. SQL Server's GETDATE and
            // SYSDATETIME read the clock for each statement.
            c = Regex.Replace(c, @"\b(SysDateTime|GETDATE)\s*\(\s*\)", "LOCALTIMESTAMP", I);
            return c;
        }

        /// <summary>The text with the inside of string literals blanked, same length, so scans ignore them.</summary>
        static string Mask(string s)
        {
            return Literal.Replace(s, x => "'" + new string('_', x.Length - 2) + "'");
        }

        /// <summary>Where the SELECT clause starting at from ends: an unmatched ')', a ';', UNION/INTERSECT/EXCEPT or the end.</summary>
        static int ScopeEnd(string mask, int from)
        {
            int depth = 0;
            for (int i = from; i < mask.Length; i++)
            {
                char ch = mask[i];
                if (ch == '(') depth++;
                else if (ch == ')') { if (depth-- == 0) return i; }
                else if (depth == 0 && (ch == ';' || ((i == 0 || !char.IsLetterOrDigit(mask[i - 1])) && Regex.IsMatch(mask.Substring(i, Math.Min(10, mask.Length - i)), @"^(UNION|INTERSECT|EXCEPT)\b", I))))
                    return i;
            }
            return mask.Length;
        }

        /// <summary>The top-level arguments of the call whose '(' is at open; close gets the matching ')'.</summary>
        static List<string> Args(string s, int open, out int close)
        {
            string mask = Mask(s); var args = new List<string>(); int depth = 0, start = open + 1;
            for (int i = open + 1; i < s.Length; i++)
            {
                if (mask[i] == '(') depth++;
                else if (mask[i] == ',' && depth == 0) { args.Add(s.Substring(start, i - start)); start = i + 1; }
                else if (mask[i] == ')' && depth-- == 0) { args.Add(s.Substring(start, i - start)); close = i; return args; }
            }
            throw new ArgumentException("Unbalanced parentheses in SQL: " + s);
        }

        static string Concat(string s, ICollection<string> stringColumns)
        {
            string mask = Mask(s); var sb = new StringBuilder(s);
            for (int i = mask.Length - 1; i >= 0; i--)
            {
                if (mask[i] != '+') continue;
                int p = i - 1; while (p >= 0 && char.IsWhiteSpace(s[p])) p--;
                int n = i + 1; while (n < s.Length && char.IsWhiteSpace(s[n])) n++;
                bool str = (p >= 0 && s[p] == '\'') || (n < s.Length && s[n] == '\'');
                if (!str && stringColumns != null && stringColumns.Count > 0)
                {
                    if (p > 0 && s[p] == '"') { int q = s.LastIndexOf('"', p - 1); str = q >= 0 && stringColumns.Contains(s.Substring(q + 1, p - q - 1)); }
                    var next = Regex.Match(s.Substring(n), @"^(?:""[^""]*""\.)?""([^""]*)""");
                    str |= next.Success && stringColumns.Contains(next.Groups[1].Value);
                }
                if (str) { sb.Remove(i, 1); sb.Insert(i, "||"); }
            }
            return sb.ToString();
        }
    }

    public sealed class StandInConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();
        public StandInConnection() { Inner.StateChange += (s, e) => OnStateChange(e); }
        public StandInConnection(string connectionString) : this() { ConnectionString = connectionString; }

        public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        public override int ConnectionTimeout { get { return Inner.ConnectionTimeout; } }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.Host; } }
        public override string ServerVersion { get { return "10.00.1600"; } }   // SQL Server 2008, as the model's token says
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }
        public override void EnlistTransaction(System.Transactions.Transaction transaction) { Inner.EnlistTransaction(transaction); }
        protected override DbProviderFactory DbProviderFactory { get { return SqlClientStandInFactory.Instance; } }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new StandInTransaction(this, Inner.BeginTransaction(isolationLevel));
        }
        protected override DbCommand CreateDbCommand() { return new StandInCommand { Connection = this }; }
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }

    public sealed class StandInTransaction : DbTransaction
    {
        readonly StandInConnection connection;
        internal readonly NpgsqlTransaction Inner;
        internal StandInTransaction(StandInConnection connection, NpgsqlTransaction inner) { this.connection = connection; Inner = inner; }
        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }

    public sealed class StandInCommand : DbCommand, ICloneable
    {
        readonly StandInParameterCollection parameters = new StandInParameterCollection();
        StandInConnection connection;
        StandInTransaction transaction;
        internal ICollection<string> BitColumns, StringColumns;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get { return connection; } set { connection = (StandInConnection)value; } }
        protected override DbTransaction DbTransaction { get { return transaction; } set { transaction = (StandInTransaction)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbParameter CreateDbParameter() { return new StandInParameter(); }
        /// <summary>
        /// Both do nothing. SqlCommand.Cancel tries to stop a running command, and
        /// SqlCommand.Prepare prepares it on the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }

        public object Clone()
        {
            var c = new StandInCommand { CommandText = CommandText, CommandTimeout = CommandTimeout, CommandType = CommandType, UpdatedRowSource = UpdatedRowSource,
                connection = connection, transaction = transaction, BitColumns = BitColumns, StringColumns = StringColumns };
            foreach (DbParameter p in parameters)
                c.parameters.Add(new StandInParameter { ParameterName = p.ParameterName, Direction = p.Direction, IsNullable = p.IsNullable, Size = p.Size, Value = p.Value,
                    SourceColumn = p.SourceColumn, DbTypeSet = !(p is StandInParameter) || ((StandInParameter)p).DbTypeSet, DbTypeValue = p.DbType });
            return c;
        }

        NpgsqlCommand Build()
        {
            if (connection == null) throw new InvalidOperationException("The command has no connection.");
            var cmd = new NpgsqlCommand(SqlDialect.Rewrite(CommandText, BitColumns, StringColumns), connection.Inner)
            {
                CommandType = CommandType, CommandTimeout = CommandTimeout,
                Transaction = transaction != null ? transaction.Inner : null
            };
            foreach (DbParameter p in parameters)
            {
                // Size is not passed on, so values are never cut to it as SqlParameter does, and
                // Npgsql chooses the column length itself.
                var np = new NpgsqlParameter { ParameterName = p.ParameterName.TrimStart('@', ':'), Direction = p.Direction, Value = p.Value ?? DBNull.Value };
                bool set = !(p is StandInParameter) || ((StandInParameter)p).DbTypeSet;
                if (set)
                    switch (p.DbType)
                    {
                        // PostgreSQL text has no ANSI/Unicode split, so AnsiString is sent as
                        // String. SqlClient sends AnsiString as varchar and String as nvarchar.
                        case DbType.AnsiString: case DbType.AnsiStringFixedLength: case DbType.StringFixedLength: case DbType.String: case DbType.Xml: np.DbType = DbType.String; break;
                        case DbType.Byte: case DbType.SByte: np.DbType = DbType.Int16; break;
                        case DbType.Currency: case DbType.VarNumeric: np.DbType = DbType.Decimal; break;
                        case DbType.DateTime2: case DbType.DateTime: np.DbType = DbType.DateTime; break;
                        case DbType.Object: break;
                        default: np.DbType = p.DbType; break;   // Int32 → integer, Guid → uuid, Boolean → boolean, Double → float8 ...
                    }
                cmd.Parameters.Add(np);
            }
            return cmd;
        }

        void CopyOut(NpgsqlCommand cmd)
        {
            for (int i = 0; i < parameters.Count; i++)
                if (parameters[i].Direction != ParameterDirection.Input) parameters[i].Value = cmd.Parameters[i].Value;
        }

        public override int ExecuteNonQuery()
        {
            using (var cmd = Build()) { int n = cmd.ExecuteNonQuery(); CopyOut(cmd); return n; }
        }

        public override object ExecuteScalar()
        {
            using (var r = ExecuteDbDataReader(CommandBehavior.Default))
                return r.Read() && r.FieldCount > 0 ? r.GetValue(0) : null;
        }

        /// <summary>
        /// Every row of every result is read into memory before returning. CommandBehavior is
        /// ignored apart from CloseConnection, whereas SqlDataReader streams rows and honours
        /// SequentialAccess, SingleRow and SchemaOnly.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var sets = new List<StandInDataReader.ResultSet>(); int affected;
            using (var cmd = Build())
            {
                using (var r = cmd.ExecuteReader())
                {
                    do
                    {
                        if (r.FieldCount == 0) continue;
                        var set = new StandInDataReader.ResultSet { Names = new string[r.FieldCount], Types = new Type[r.FieldCount], TypeNames = new string[r.FieldCount] };
                        for (int i = 0; i < r.FieldCount; i++) { set.Names[i] = r.GetName(i); set.Types[i] = r.GetFieldType(i); set.TypeNames[i] = r.GetDataTypeName(i); }
                        while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); set.Rows.Add(row); }
                        sets.Add(set);
                    } while (r.NextResult());
                    r.Close();
                    affected = r.RecordsAffected;
                }
                CopyOut(cmd);
            }
            // The connection is closed here, before the reader is even returned. SqlClient closes
            // it only when the reader is closed.
            if ((behavior & CommandBehavior.CloseConnection) != 0) connection.Close();
            return new StandInDataReader(sets, affected);
        }
    }

    public sealed class StandInParameter : DbParameter
    {
        internal bool DbTypeSet;
        internal DbType DbTypeValue = DbType.String;
        public override DbType DbType { get { return DbTypeValue; } set { DbTypeValue = value; DbTypeSet = true; } }
        public override void ResetDbType() { DbTypeValue = DbType.String; DbTypeSet = false; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = "";
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
    }

    public sealed class StandInParameterCollection : DbParameterCollection
    {
        readonly List<DbParameter> items = new List<DbParameter>();
        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return ((ICollection)items).SyncRoot; } }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }
        public override int Add(object value) { items.Add((DbParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf((DbParameter)value); }
        public override int IndexOf(string parameterName)
        {
            string n = (parameterName ?? "").TrimStart('@', ':');
            return items.FindIndex(p => string.Equals((p.ParameterName ?? "").TrimStart('@', ':'), n, StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int index, object value) { items.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { items.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { items.RemoveAt(Found(parameterName)); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return items[Found(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { items[Found(parameterName)] = value; }
        int Found(string name) { int i = IndexOf(name); if (i < 0) throw new IndexOutOfRangeException("No parameter " + name); return i; }
    }

    /// <summary>A fully buffered reader: the Npgsql reader is already closed, so other commands may run meanwhile.</summary>
    public sealed class StandInDataReader : DbDataReader
    {
        internal sealed class ResultSet
        {
            public string[] Names = new string[0]; public Type[] Types = new Type[0]; public string[] TypeNames = new string[0];
            public readonly List<object[]> Rows = new List<object[]>();
        }
        readonly List<ResultSet> sets;
        readonly int affected;
        int setIndex, row = -1;
        bool closed;

        internal StandInDataReader(List<ResultSet> sets, int affected)
        {
            this.sets = sets.Count > 0 ? sets : new List<ResultSet> { new ResultSet() };
            this.affected = affected;
        }
        ResultSet Set { get { return sets[setIndex]; } }
        object Raw(int i)
        {
            if (row < 0 || row >= Set.Rows.Count) throw new InvalidOperationException("No current row.");
            return Set.Rows[row][i];
        }
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public override int Depth { get { return 0; } }
        public override int FieldCount { get { return Set.Names.Length; } }
        public override bool HasRows { get { return Set.Rows.Count > 0; } }
        public override bool IsClosed { get { return closed; } }
        public override int RecordsAffected { get { return affected; } }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override bool Read()
        {
            if (row < Set.Rows.Count) row++;
            return row < Set.Rows.Count;
        }
        public override bool NextResult()
        {
            if (setIndex + 1 >= sets.Count) return false;
            setIndex++; row = -1; return true;
        }
        /// <summary>
        /// Close only sets a flag, so Read and the getters keep working afterwards. SqlDataReader
        /// throws InvalidOperationException once closed.
        /// </summary>
        public override void Close() { closed = true; }
        public override string GetName(int ordinal) { return Set.Names[ordinal]; }
        public override int GetOrdinal(string name)
        {
            int i = Array.IndexOf(Set.Names, name);
            if (i < 0) i = Array.FindIndex(Set.Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (i < 0) throw new IndexOutOfRangeException(name);
            return i;
        }
        public override Type GetFieldType(int ordinal) { return Set.Types[ordinal]; }
        public override string GetDataTypeName(int ordinal) { return Set.TypeNames[ordinal]; }
        public override object GetValue(int ordinal) { return Raw(ordinal); }
        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = Raw(i);
            return n;
        }
        public override bool IsDBNull(int ordinal) { return Raw(ordinal) is DBNull || Raw(ordinal) == null; }
        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(Raw(ordinal), Inv); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(Raw(ordinal), Inv); }
        public override char GetChar(int ordinal) { var v = Raw(ordinal); return v is string ? ((string)v)[0] : Convert.ToChar(v, Inv); }
        public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(Raw(ordinal), Inv); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(Raw(ordinal), Inv); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(Raw(ordinal), Inv); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(Raw(ordinal), Inv); }
        public override Guid GetGuid(int ordinal) { var v = Raw(ordinal); return v is Guid ? (Guid)v : new Guid(v.ToString()); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(Raw(ordinal), Inv); }
        /// <summary>
        /// A PostgreSQL count(*) arrives as Int64, so 5L gives 5, and a value such as 3000000000
        /// throws OverflowException from Convert. SqlDataReader.GetInt32 on a bigint column throws
        /// InvalidCastException.
        /// </summary>
        public override int GetInt32(int ordinal) { return Convert.ToInt32(Raw(ordinal), Inv); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(Raw(ordinal), Inv); }
        public override string GetString(int ordinal) { var v = Raw(ordinal); return v as string ?? Convert.ToString(v, Inv); }
        public override T GetFieldValue<T>(int ordinal)
        {
            var v = Raw(ordinal);
            if (v is T || v == null || v is DBNull) return (T)v;
            var t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(t == typeof(Guid) ? new Guid(v.ToString()) : Convert.ChangeType(v, t, Inv));
        }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var b = (byte[])Raw(ordinal);
            if (buffer == null) return b.Length;
            int n = (int)Math.Max(0, Math.Min(length, b.Length - dataOffset));
            Array.Copy(b, dataOffset, buffer, bufferOffset, n);
            return n;
        }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var c = GetString(ordinal);
            if (buffer == null) return c.Length;
            int n = (int)Math.Max(0, Math.Min(length, c.Length - dataOffset));
            c.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this, false); }
        /// <summary>
        /// Always null. SqlDataReader returns a DataTable describing each column.
        /// </summary>
        public override DataTable GetSchemaTable() { return null; }
    }
}
