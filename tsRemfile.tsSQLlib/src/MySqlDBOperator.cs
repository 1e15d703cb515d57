/*
 * Runs SQL over a single MySqlConnection for MY_DBOperator callers: statements, DataSet fills,
 * readers and scalar counts. Each call builds a new command; most of these join the open
 * transaction once BeginTrans has set one. The class also serves pages of the fixed table bill.
 * Before paging, the caller calls Create_Command, then stores a filter, an order clause and the
 * matching row total through forSql, OrderBy_Name and TotalCount1. SupplyPageOfData reads these
 * fields and builds a LIMIT-based query that reads the page from the front or from the back of the
 * result, depending on which half it lies in.
 */
using System;
using System.Text;
using System.Data;
using MySql.Data.MySqlClient;
using System.Globalization;
using Microsoft.VisualBasic;

namespace tsRemfile.tsSQLlib
{
    public class MySqlDBOperator: MY_DBOperator
    {
         /// <summary>
         /// Single connection shared by all commands here; Open and Close manage it for callers.
         /// </summary>
         private MySqlConnection conn;

        /// <summary>
        /// Shared adapter exposed through DataAdapter; exeSqlForDataTable replaces its
        /// SelectCommand and command builder on every call.
        /// </summary>
        private MySqlDataAdapter DAdapter;

        private DataSet Ds1;

        private MySqlDataReader DReader;

        /// <summary>
        /// Set by BeginTrans; while inTransaction is true, the exe methods enlist their commands in
        /// it.
        /// </summary>
        private MySqlTransaction trans;

        private bool inTransaction = false;

	    /// <summary>
	    /// All schema and paging queries read this table, and nothing in this class changes it.
	    /// </summary>
	    private string tableName="bill";

	    /// <summary>
	    /// Filter stored by forSql, without the WHERE keyword, which SupplyPageOfData adds.
	    /// </summary>
	    private string SqlStr="";

	    private string columnToSortBy="";

	    /// <summary>
	    /// Order clause body from OrderBy_Name, without ORDER BY; empty means ordering by ts_id.
	    /// </summary>
	    private string OrderByID_str="";

	    /// <summary>
	    /// Row total from TotalCount1; SupplyPageOfData uses it to detect the last page and the
	    /// half a page lies in, so it must match the current filter.
	    /// </summary>
	    private int TotalCount_new=0;
        /// <summary>
        /// Created by Create_Command; Columns and SupplyPageOfData fail on a null command if it has
        /// not run.
        /// </summary>
        private MySqlCommand command;
        private DataColumnCollection columnsValue;
        private string commaSeparatedListOfColumnNamesValue=null;
        /// <summary>
        /// Adapter that fills every page table in SupplyPageOfData.
        /// </summary>
        private MySqlDataAdapter adapter = new MySqlDataAdapter();
        public MySqlDBOperator(String strConnection)
        {
            conn = new MySqlConnection(strConnection);

            DAdapter = new MySqlDataAdapter();

            Ds1 = new DataSet();
        }

        public override IDataAdapter DataAdapter
        {
            get { return DAdapter; }
        }

        public override IDbConnection Connection
        {
            get
            {
                return conn;
            }
        }

        /// <summary>
        /// Calls Open only when the state is not already Open, so a second call does not throw.
        /// </summary>
        public override void Open()
        {
            if (this.conn.State != ConnectionState.Open)
            {
                this.conn.Open();
            }
        }

        public override void Close()
        {
            if (this.conn.State != ConnectionState.Closed)
            {
                this.conn.Close();
            }
        }

        /// <summary>
        /// The connection must already be open for BeginTransaction to succeed.
        /// </summary>
        public override void BeginTrans()
        {
            this.trans = this.conn.BeginTransaction();

            this.inTransaction = true;
        }

        public override void CommitTrans()
        {
            this.trans.Commit();

            this.inTransaction = false;
        }

        public override void RollbackTrans()
        {
            this.trans.Rollback();

            this.inTransaction = false;
        }

        /// <summary>
        /// The affected-row count from ExecuteNonQuery is discarded.
        /// </summary>
        public override void exeSql(string strSql)
        {
            MySqlCommand mycom = new MySqlCommand();

            mycom.Connection = this.conn;

            if (inTransaction)
            {
                mycom.Transaction = this.trans;
            }

            mycom.CommandText = strSql;

            mycom.ExecuteNonQuery();
        }

        /// <summary>
        /// The MySqlCommandBuilder attached to the shared adapter lets a later Update through
        /// DataAdapter generate insert, update and delete statements for this query. Fill(DataSet)
        /// names the table Table, and the new DataSet replaces Ds1.
        /// </summary>
        public override DataSet exeSqlForDataTable(string QueryString, string srcTable)
        {
            MySqlCommand sqlCommand = new MySqlCommand();

            sqlCommand.Connection = this.conn;

            if (inTransaction)
            {
                sqlCommand.Transaction = this.trans;
            }

            sqlCommand.CommandText = QueryString;

            DAdapter.SelectCommand = sqlCommand;

            MySqlCommandBuilder myBuilder = new MySqlCommandBuilder(DAdapter);

            Ds1 = new DataSet();

            Ds1.Locale = CultureInfo.InvariantCulture;

            this.DAdapter.Fill(Ds1);

            return Ds1;
        }

        /// <summary>
        /// Uses its own adapter with no command builder and names the filled table srcTable, so the
        /// shared adapter is left as it was.
        /// </summary>
        public override DataSet exeSqlForDataSet(string QueryString, string srcTable)
        {
            MySqlCommand sqlCommand = new MySqlCommand();

            sqlCommand.Connection = this.conn;

            if (inTransaction)
            {
                sqlCommand.Transaction = this.trans;
            }

            DataSet pDs = new DataSet();

            MySqlDataAdapter pDAdapter = new MySqlDataAdapter();

            sqlCommand.CommandText = QueryString;

            pDAdapter.SelectCommand = sqlCommand;

            pDAdapter.Fill(pDs, srcTable);

            return pDs;
        }

        /// <summary>
        /// The caller owns the returned reader and must close it before the connection can run
        /// another command.
        /// </summary>
        public override IDataReader exeSqlDataReader(string QueryString)
        {
            MySqlCommand sqlCommand = new MySqlCommand();

            sqlCommand.Connection = this.conn;

            if (inTransaction)
            {
                sqlCommand.Transaction = this.trans;
            }

            sqlCommand.CommandText = QueryString;

            return sqlCommand.ExecuteReader();
        }

        /// <summary>
        /// The parameter hides the SqlStr field and is the text after FROM. Unlike the exe methods,
        /// this command is never given trans.
        /// </summary>
        public override long RowCount(string SqlStr)
        {
            MySqlCommand countCommand = new MySqlCommand();

            countCommand.Connection = this.conn;

            countCommand.CommandText = "SELECT COUNT(*) FROM " + SqlStr;

            return Convert.ToInt64(countCommand.ExecuteScalar());
        }


        /// <summary>
        /// Runs the caller's whole scalar query, once to test for DBNull and again to read the
        /// value, so a NULL result returns 0. Like RowCount, it never assigns trans.
        /// </summary>
        public override long Get_Count_timeStr(String SqlStr)
        {
            MySqlCommand countCommand = new MySqlCommand();

            countCommand.Connection = this.conn;

            countCommand.CommandText = SqlStr;

            return Convert.ToInt64(Information.IsDBNull(countCommand.ExecuteScalar()) ? 0 : countCommand.ExecuteScalar());
        }

        /// <summary>
        /// Replaces the shared command used by Columns and SupplyPageOfData.
        /// </summary>
        public override void Create_Command()
        {
            command = this.conn.CreateCommand();
        }

        public override void TotalCount1(int TotalCount)
        {
            this.TotalCount_new = TotalCount;
        }

        /// <summary>
        /// A blank or whitespace-only filter clears SqlStr; a null argument throws on Trim.
        /// </summary>
        public override void forSql(string SqlStr1)
        {
            if (SqlStr1.Trim().Length > 0)
                this.SqlStr = SqlStr1; //都有查询条件
            else
                this.SqlStr = "";  //都没有查询条件
        }
        public override void OrderBy_Name(string OrderBy_NameStr)
        {
            this.OrderByID_str = OrderBy_NameStr;
        }

        /// <summary>
        /// FillSchema reads column metadata without rows; the collection is cached, so later calls
        /// skip the query and do not see schema changes.
        /// </summary>
        public override DataColumnCollection Columns
        {
            get
            {
                if (columnsValue != null)
                    return columnsValue;
                else
                {
                    command.CommandText = "SELECT * FROM " + tableName;
                    MySqlDataAdapter adapter = new MySqlDataAdapter();
                    adapter.SelectCommand = command;
                    DataTable table = new DataTable();
                    table.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    adapter.FillSchema(table, SchemaType.Source);
                    this.columnsValue = table.Columns;
                    return columnsValue;
                }
            }
        }
        /// <summary>
        /// Joins the cached column names with a comma and space, so columns a and b give a, b;
        /// built once, then cached.
        /// </summary>
        private string CommaSeparatedListOfColumnNames
        {
            get
            {
                if (commaSeparatedListOfColumnNamesValue != null)
                    return commaSeparatedListOfColumnNamesValue;
                else
                {
                    StringBuilder sb = new StringBuilder();
                    bool first = true;
                    foreach (DataColumn column in Columns)
                    {
                        if (first == false) sb.Append(", ");
                        sb.Append(column.ColumnName);
                        first = false;
                    }

                    this.commaSeparatedListOfColumnNamesValue = sb.ToString();
                    return commaSeparatedListOfColumnNamesValue;
                }
            }
        }

        /// <summary>
        /// Returns one page of tableName. lowerPageBoundary is the zero-based first row index and
        /// rowsPerPage the page size, which must be positive; the stored filter, order and total
        /// decide the query.
        /// </summary>
        public override DataTable SupplyPageOfData(int lowerPageBoundary, int rowsPerPage)
        {
            string Sql_Order_ASC, Sql_Order_DESC, Sql_Order;

            long rowsFromEnd; //标记变量

            int PageIndex;

            int PageSize = rowsPerPage;



            string SqlStr_Where = "";

            string SqlStr_Where2 = "";

            DataTable tblPage;

            string Sql;

            Sql = ""; //最终查询的SQL语句 包含排序

            Sql_Order_ASC = "";  //正序

            Sql_Order_DESC = "";  //逆序

            Sql_Order = "";



            PageSize = rowsPerPage;

            // Example: boundary 40 with 20 rows per page gives page 3. A boundary of 30 gives 2.5,
            // which Math.Round rounds to the even value 2.
            PageIndex = (int)Math.Round((double)lowerPageBoundary / PageSize + 1);

            int MaxRows = TotalCount_new;




            // Without a custom order, every clause uses ts_id, which the key-seek queries below
            // also compare against.
            if (OrderByID_str.Length == 0)
            {
                Sql_Order_ASC = "Order By ts_id ASC"; //正序排序语句

                Sql_Order_DESC = "Order By ts_id DESC"; //逆序排序语句

                Sql_Order = "Order By ts_id ASC";  //排序sql语句
            }
            else
            {
                Sql_Order = "Order By " + OrderByID_str;//左翻sql语句,包含了排序

                Sql_Order_ASC = "Order By " + OrderByID_str;//左翻排序语句

                // Reverses the order by swapping ASC and DESC through a NUL placeholder, so name
                // ASC, ts_id DESC becomes name DESC, ts_id ASC. Only uppercase tokens change.
                Sql_Order_DESC = "Order By " + OrderByID_str.Replace("ASC", "\0").Replace("DESC", "ASC").Replace("\0", "DESC");//右翻排序语句
            }



            //'SqlStr是合并后的查询字符串
            if (SqlStr.Trim().Length > 0)
            {
                // SqlStr_Where filters plain subqueries; SqlStr_Where2 ends in and, or is a bare
                // Where, so a ts_id comparison can follow it.
                SqlStr_Where = "where " + SqlStr;//包含本来字符串 查询
                SqlStr_Where2 = "Where " + SqlStr + " and ";//包含本来字符串 查询
            }
            else
            {
                SqlStr_Where = "";
                SqlStr_Where2 = "Where";
            }



            //如果是第一页就很简单了

            if (PageIndex == 1)
            {

                // The first page is the first PageSize rows in the requested order; LIMIT follows
                // ORDER BY inside the derived table.
                Sql = "select * from (select * from " + tableName + " " + SqlStr_Where + " " + Sql_Order + " LIMIT " + PageSize + ") as tmp " + Sql_Order;

            }
            else
            {

                //'如果是最后页面

                if (PageIndex >= (double)MaxRows / PageSize)
                {

                    // Last page: with 95 rows in pages of 20, page 5 qualifies (5 >= 4.75) and
                    // rowsFromEnd = |100 - 95 - 20| = 15. The last 15 rows are read in reverse,
                    // then re-sorted forward and capped at PageSize.
                    rowsFromEnd = Math.Abs(PageSize * PageIndex - MaxRows - PageSize); //取相反数

                    // rowsFromEnd is 0 only when PageSize*PageIndex - MaxRows equals PageSize;
                    // forcing 1 keeps the inner LIMIT above 0.
                    if (rowsFromEnd == 0) rowsFromEnd = 1;

                    Sql = "select * from (select * from " + tableName + " " + SqlStr_Where + " " + Sql_Order_DESC + " LIMIT " + rowsFromEnd + ") as tmp " + Sql_Order_ASC + " LIMIT " + PageSize + "";
                }

                else
                {

                    //'如果是中间页面―――指标判断――使用的表 - 开始

                    int SelectPage = (int)Math.Round(Convert.ToDouble(MaxRows) / Convert.ToDouble(PageSize) / 2);

                    if (OrderByID_str.Length == 0)
                    {
                        if (PageIndex <= SelectPage)
                        {
                            // Front half by key: skips the first PageSize*(PageIndex-1) rows (40
                            // for page 3) through their largest ts_id, then takes the next
                            // PageSize rows. This relies on ts_id order being the row order.
                            Sql = "select * from " + tableName + " " + SqlStr_Where2 + " ts_id >(select max(ts_id) from (select ts_id from " + tableName + " " + SqlStr_Where + " " + Sql_Order + " LIMIT " + (PageSize * (PageIndex - 1)) + ") as tmp ) " + Sql_Order + " LIMIT " + PageSize + "";
                        }
                        else
                        {
                            // Back half by key: with 200 rows, page 7 finds the smallest of the
                            // last 60 ts_id values. It takes the 20 rows below it in descending
                            // order (rows 121 to 140), then re-sorts them ascending.
                            Sql = "select * from (select * from " + tableName + " " + SqlStr_Where2 + " ts_id <(select Min(ts_id) from (select ts_id from " + tableName + " " + SqlStr_Where + " " + Sql_Order_DESC + " LIMIT " + (MaxRows - (PageSize * PageIndex)) + ") as tmp) " + Sql_Order_DESC + " LIMIT " + PageSize + ") AS TMP " + Sql_Order_ASC + " LIMIT " + PageSize + "";
                        }
                    }
                    else
                    {
                        if (PageIndex <= SelectPage)
                        {
                            // Front half with a custom order: reads PageSize*PageIndex rows, keeps
                            // the last PageSize by reversing, then restores the order; page 3 of
                            // 20 keeps rows 41 to 60.
                            Sql = "select * from (select * from (select * from " + tableName + " " + SqlStr_Where + " " + Sql_Order_ASC + " LIMIT " + (PageSize * PageIndex) + ") as tmp " + Sql_Order_DESC + " LIMIT " + PageSize + ") as tmp " + Sql_Order_ASC + " LIMIT " + PageSize + "";
                        }
                        else
                        {
                            // Back half with a custom order: with 200 rows, page 7 reads the last
                            // 200-(140-20) = 80 rows in reverse, restores forward order and keeps
                            // the first 20, rows 121 to 140.
                            Sql = "select * from (select * from (select * from " + tableName + " " + SqlStr_Where + " " + Sql_Order_DESC + " LIMIT " + (MaxRows - ((PageSize * PageIndex) - PageSize)) + ") as tmp " + Sql_Order_ASC + " LIMIT " + PageSize + ") as tmp " + Sql_Order_ASC + " LIMIT " + PageSize + "";
                        }
                    }
                }
            }

            // Fill opens the connection when it is closed and closes it again afterwards.
            command.CommandText = Sql;
            adapter.SelectCommand = command;
            tblPage = new DataTable();
            tblPage.Locale = System.Globalization.CultureInfo.InvariantCulture;
            adapter.Fill(tblPage);
            return tblPage;
        }

    }
}
