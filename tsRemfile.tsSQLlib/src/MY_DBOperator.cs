/*
 * Declares the database-operator contract that the tests drive through one backend each: opening
 * and closing, transactions, statements, filled data sets, readers, counts and paged reads.
 */
using System;
using System.Data;

namespace tsRemfile.tsSQLlib
{
    public abstract class MY_DBOperator
    {
        public abstract IDataAdapter DataAdapter { get; }

        public abstract IDbConnection Connection { get; }

        public abstract void Open();

        public abstract void Close();

        public abstract void BeginTrans();

        public abstract void CommitTrans();

        public abstract void RollbackTrans();

        public abstract void exeSql(string strSql);

        public abstract DataSet exeSqlForDataTable(string QueryString, string srcTable);

        public abstract DataSet exeSqlForDataSet(string QueryString, string srcTable);

        public abstract IDataReader exeSqlDataReader(string QueryString);

        /// <summary>
        /// In the tests SqlStr is a table name with an optional where clause, such as "bill where
        /// amount = 0".
        /// </summary>
        public abstract long RowCount(string SqlStr);

        /// <summary>
        /// In the tests SqlStr is a full scalar query, and a NULL result comes back as 0.
        /// </summary>
        public abstract long Get_Count_timeStr(String SqlStr);

        public abstract void Create_Command();

        public abstract void forSql(string SqlStr1);

        public abstract void TotalCount1(int TotalCount);

        public abstract void OrderBy_Name(string OrderBy_NameStr);

        public abstract DataColumnCollection Columns { get; }

        /// <summary>
        /// In the tests the filter, order and total have already been set, and the call returns up
        /// to rowsPerPage rows starting at offset lowerPageBoundary.
        /// </summary>
        public abstract DataTable SupplyPageOfData(int lowerPageBoundary, int rowsPerPage);
    }
}
