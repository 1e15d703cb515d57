// Stand-in for System.Data.SqlClient: SQL Server can't be had here, so these classes hand the work
// on to SQLite (Microsoft.Data.Sqlite) on the file given as "Data Source=<file>". Only what
// tsRemfile.tsSQLlib calls is here; "select top N ..." is turned into SQLite's "... LIMIT N".
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : SqliteConnection
    {
        public SqlConnection(string connectionString) : base(connectionString)
        {
        }

        public new SqlTransaction BeginTransaction()
        {
            return new SqlTransaction(base.BeginTransaction());
        }

        // SQLite's own commands, such as COMMIT, still come from SqliteConnection.CreateCommand.
        public new SqlCommand CreateCommand()
        {
            return new SqlCommand { Connection = this };
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }
    }

    public class SqlTransaction
    {
        internal readonly SqliteTransaction Inner;

        internal SqlTransaction(SqliteTransaction inner)
        {
            Inner = inner;
        }

        public void Commit()
        {
            Inner.Commit();
        }

        public void Rollback()
        {
            Inner.Rollback();
        }
    }

    public class SqlCommand : SqliteCommand
    {
        private static readonly Regex Top = new Regex(@"\bselect\s+top\s+(\d+)\s+", RegexOptions.IgnoreCase);

        public new SqlTransaction Transaction
        {
            get;
            set
            {
                field = value;
                base.Transaction = value?.Inner;
            }
        }

        public override string CommandText
        {
            get { return base.CommandText; }
            set { base.CommandText = Limit(value); }
        }

        // Each "select top N ..." becomes "select ... LIMIT N", the LIMIT at the end of that same
        // select: before the parenthesis that closes it, or at the end of the text.
        private static string Limit(string sql)
        {
            for (Match top = Top.Match(sql); top.Success; top = Top.Match(sql))
            {
                int end = top.Index + top.Length;
                for (int depth = 0; end < sql.Length && (depth > 0 || sql[end] != ')'); end++)
                    depth += sql[end] == '(' ? 1 : sql[end] == ')' ? -1 : 0;
                sql = sql.Substring(0, top.Index) + "select " + sql.Substring(top.Index + top.Length, end - top.Index - top.Length)
                    + " LIMIT " + top.Groups[1].Value + sql.Substring(end);
            }
            return sql;
        }

        // As with SQL Server, the reader stays readable after its command is disposed.
        public new SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(Load());
        }

        protected DataTable Load()
        {
            DataTable table = new DataTable();
            using (SqliteDataReader reader = base.ExecuteReader())
                table.Load(reader);
            return table;
        }

        // SQLite refuses KeyInfo and SchemaOnly, which FillSchema and the command builder ask for;
        // its reader gives the key columns all the same.
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return base.ExecuteDbDataReader(behavior & ~(CommandBehavior.KeyInfo | CommandBehavior.SchemaOnly));
        }

        public override SqliteParameter CreateParameter()
        {
            return new SqlParameter();
        }
    }

    // SqliteParameter ignores SourceVersion and cuts text to a Size of 0; the command builder needs
    // the original values in its WHERE clause, and sets Size to 0 meaning no limit.
    internal class SqlParameter : SqliteParameter
    {
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

        public override int Size
        {
            get { return base.Size; }
            set { base.Size = value == 0 ? -1 : value; }
        }
    }

    // Reads the rows that its command loaded, handing each call on to a DataTableReader over them.
    public class SqlDataReader : DbDataReader
    {
        private readonly DataTableReader rows;

        internal SqlDataReader(DataTable table) => rows = table.CreateDataReader();

        public override object this[int ordinal] => rows[ordinal];
        public override object this[string name] => rows[name];
        public override int Depth => rows.Depth;
        public override int FieldCount => rows.FieldCount;
        public override bool HasRows => rows.HasRows;
        public override bool IsClosed => rows.IsClosed;
        public override int RecordsAffected => rows.RecordsAffected;
        public override void Close() => rows.Close();
        public override DataTable GetSchemaTable() => rows.GetSchemaTable();
        public override bool GetBoolean(int ordinal) => rows.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => rows.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => rows.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => rows.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => rows.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => rows.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => rows.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => rows.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => rows.GetDouble(ordinal);
        public override Collections.IEnumerator GetEnumerator() => rows.GetEnumerator();
        public override Type GetFieldType(int ordinal) => rows.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => rows.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => rows.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => rows.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => rows.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => rows.GetInt64(ordinal);
        public override string GetName(int ordinal) => rows.GetName(ordinal);
        public override int GetOrdinal(string name) => rows.GetOrdinal(name);
        public override string GetString(int ordinal) => rows.GetString(ordinal);
        public override object GetValue(int ordinal) => rows.GetValue(ordinal);
        public override int GetValues(object[] values) => rows.GetValues(values);
        public override bool IsDBNull(int ordinal) => rows.IsDBNull(ordinal);
        public override bool NextResult() => rows.NextResult();
        public override bool Read() => rows.Read();
    }

    public class SqlDataAdapter : DbDataAdapter
    {
        public event EventHandler<RowUpdatingEventArgs> RowUpdating;

        protected override void OnRowUpdating(RowUpdatingEventArgs value)
        {
            RowUpdating?.Invoke(this, value);
        }
    }

    public class SqlCommandBuilder : DbCommandBuilder
    {
        public SqlCommandBuilder(SqlDataAdapter adapter)
        {
            DataAdapter = adapter;
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
        {
        }

        protected override string GetParameterName(int parameterOrdinal)
        {
            return "@p" + parameterOrdinal;
        }

        protected override string GetParameterName(string parameterName)
        {
            return "@" + parameterName;
        }

        protected override string GetParameterPlaceholder(int parameterOrdinal)
        {
            return GetParameterName(parameterOrdinal);
        }

        // DbCommandBuilder calls this once to hand its adapter over and once to take it back.
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            if (adapter == DataAdapter)
                ((SqlDataAdapter)adapter).RowUpdating -= OnRowUpdating;
            else
                ((SqlDataAdapter)adapter).RowUpdating += OnRowUpdating;
        }

        private void OnRowUpdating(object sender, RowUpdatingEventArgs e)
        {
            RowUpdatingHandler(e);
        }
    }
}
