// Stand-in for System.Data.OleDb: the Access engine can't be had here, so these classes reuse the
// System.Data.SqlClient stand-in beside this file, which hands the work on to SQLite on the file
// given as "Data Source=<file>". SQLite takes the builder's [ ] quotes as they are.
using System.Data.SqlClient;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : SqlConnection
    {
        public OleDbConnection(string connectionString) : base(connectionString)
        {
        }

        public new OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(((SqliteConnection)this).BeginTransaction());
        }

        public new OleDbCommand CreateCommand()
        {
            return new OleDbCommand { Connection = this };
        }
    }

    public class OleDbTransaction : SqlTransaction
    {
        internal OleDbTransaction(SqliteTransaction inner) : base(inner)
        {
        }
    }

    public class OleDbCommand : SqlCommand
    {
        public new OleDbTransaction Transaction
        {
            get { return (OleDbTransaction)base.Transaction; }
            set { base.Transaction = value; }
        }

        public new OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(Load());
        }
    }

    public class OleDbDataReader : SqlDataReader
    {
        internal OleDbDataReader(DataTable table) : base(table)
        {
        }
    }

    public class OleDbDataAdapter : SqlDataAdapter
    {
    }

    public class OleDbCommandBuilder : SqlCommandBuilder
    {
        public OleDbCommandBuilder(OleDbDataAdapter adapter) : base(adapter)
        {
        }
    }
}
