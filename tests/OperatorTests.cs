/*
 * Runs the same tests on the MySQL, SQL Server and Access-file operators through the MY_DBOperator
 * calls: connections, statements, transactions, data sets, readers, counts and paged reads. Each
 * test class instance opens its operator and rebuilds table bill in the constructor, and closes it
 * in Dispose. A paged read needs Create_Command, then TotalCount1, forSql and OrderBy_Name before
 * SupplyPageOfData.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using tsRemfile.tsSQLlib;
using Xunit;

// The MySQL tests share table bill on one server.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts on a new table bill: ts_id 1..25, name a shuffled unique text, amount = ts_id % 4.
public abstract class OperatorTests : IDisposable
{
    private const int Rows = 25;

    private readonly MY_DBOperator db;

    protected OperatorTests(MY_DBOperator db)
    {
        this.db = db;
        db.Open();
        db.exeSql("drop table if exists bill");
        db.exeSql("create table bill (ts_id int primary key, name varchar(20), amount int)");
        // All 25 rows go in as one multi-row insert, so every test starts from the same known
        // contents.
        db.exeSql("insert into bill values " + string.Join(", ", Enumerable.Range(1, Rows).Select(id => $"({id}, '{Name(id)}', {id % 4})")));
    }

    public void Dispose()
    {
        db.Close();
    }

    private static string Name(int id)
    {
        // Because 7 and 25 share no factor, id * 7 % 25 takes each value 0..24 once, giving unique
        // names n10..n34; for example, id 1 gives n17 and id 4 gives 28 % 25 = 3, so n13.
        return "n" + (id * 7 % Rows + 10);
    }

    [Fact]
    public void OpensAndClosesTheConnection()
    {
        Assert.Equal(ConnectionState.Open, db.Connection.State);
        db.Close();
        Assert.Equal(ConnectionState.Closed, db.Connection.State);
    }

    [Fact]
    public void ExeSqlRunsStatements()
    {
        db.exeSql("update bill set amount = 9 where ts_id = 1");
        db.exeSql("delete from bill where ts_id = 2");

        Assert.Equal(1, db.RowCount("bill where amount = 9"));
        Assert.Equal(Rows - 1, db.RowCount("bill"));
    }

    [Fact]
    public void CommitKeepsAndRollbackUndoesTheWork()
    {
        db.BeginTrans();
        db.exeSql("delete from bill where ts_id = 1");
        db.CommitTrans();
        db.BeginTrans();
        db.exeSql("delete from bill where ts_id = 2");
        // Inside the open transaction both counting methods already see 23 rows before the
        // rollback.
        Assert.Equal(Rows - 2, db.RowCount("bill"));
        Assert.Equal(Rows - 2, db.Get_Count_timeStr("select count(*) from bill"));
        db.RollbackTrans();

        Assert.Equal(0, db.RowCount("bill where ts_id = 1"));
        Assert.Equal(1, db.RowCount("bill where ts_id = 2"));
    }

    [Fact]
    public void ExeSqlForDataSetFillsTheNamedTable()
    {
        DataSet set = db.exeSqlForDataSet("select * from bill where amount = 0", "bills");

        // amount is 0 only for ids 4, 8, 12, 16, 20 and 24, so six rows.
        Assert.Equal(6, set.Tables["bills"].Rows.Count);
    }

    [Fact]
    public void ExeSqlForDataTableSavesEditsThroughTheDataAdapter()
    {
        DataSet set = db.exeSqlForDataTable("select * from bill", "bill");
        DataTable table = set.Tables[0];
        table.Select("ts_id = 1")[0]["name"] = "edited";
        table.Select("ts_id = 2")[0].Delete();
        // The columns take values in order: ts_id 26, name "added" and amount 5.
        table.Rows.Add(26, "added", 5);

        db.DataAdapter.Update(set);

        Assert.Equal(1, db.RowCount("bill where ts_id = 1 and name = 'edited'"));
        Assert.Equal(0, db.RowCount("bill where ts_id = 2"));
        Assert.Equal(1, db.RowCount("bill where ts_id = 26 and name = 'added'"));
    }

    [Fact]
    public void ExeSqlForDataTableKeepsEachResultApart()
    {
        DataSet first = db.exeSqlForDataTable("select ts_id from bill", "bill");
        DataSet second = db.exeSqlForDataTable("select name from bill where ts_id = 1", "bill");

        Assert.Equal(Rows, first.Tables[0].Rows.Count);
        // Both results use the source table name bill, yet the second keeps only its own name
        // column.
        Assert.Equal(new[] { "name" }, second.Tables[0].Columns.Cast<DataColumn>().Select(column => column.ColumnName));
    }

    [Fact]
    public void ExeSqlDataReaderReadsTheRows()
    {
        using (IDataReader reader = db.exeSqlDataReader("select ts_id, name from bill where ts_id <= 2 order by ts_id"))
        {
            Assert.True(reader.Read());
            Assert.Equal(Name(1), reader["name"]);
            Assert.True(reader.Read());
            Assert.Equal(Name(2), reader["name"]);
            Assert.False(reader.Read());
        }
    }

    [Fact]
    public void RowCountCountsTheRows()
    {
        Assert.Equal(6, db.RowCount("bill where amount = 0"));
    }

    [Fact]
    public void GetCountTimeStrReturnsTheNumberOrZeroForNull()
    {
        Assert.Equal(Rows, db.Get_Count_timeStr("select max(ts_id) from bill"));
        // max over no rows yields NULL, which Get_Count_timeStr reports as 0.
        Assert.Equal(0, db.Get_Count_timeStr("select max(ts_id) from bill where ts_id > 99"));
    }

    [Fact]
    public void ColumnsAreThoseOfBill()
    {
        db.Create_Command();

        Assert.Equal(new[] { "ts_id", "name", "amount" }, db.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
    }

    // With 25 rows and 3 a page, page 1 is the first, 2-4 the first half, 5-8 the second half and
    // 9 the last; with the filter, 19 rows: 1, 2-3, 4-6 and 7.
    [Theory]
    [InlineData("", "")]
    [InlineData("amount > 0", "")]
    [InlineData("", "name ASC")]
    [InlineData("amount > 0", "name ASC")]
    [InlineData("", "name DESC")]
    public void SupplyPageOfDataReturnsEachPage(string filter, string order)
    {
        const int rowsPerPage = 3;
        // Every name has three characters, so an ordinal sort on names matches the SQL name order,
        // and "D2" ids such as "09" before "10" sort in numeric order; the filter keeps the ids
        // where id % 4 > 0, so 19 rows.
        int[] expected = Enumerable.Range(1, Rows).Where(id => filter == "" || id % 4 > 0)
            .OrderBy(id => order == "" ? id.ToString("D2") : Name(id), StringComparer.Ordinal).ToArray();
        if (order.EndsWith("DESC"))
            Array.Reverse(expected);
        db.Create_Command();
        // The total passed in is counted with the same filter that forSql applies.
        db.TotalCount1((int)db.RowCount(filter == "" ? "bill" : "bill where " + filter));
        db.forSql(filter);
        db.OrderBy_Name(order);

        // lower runs 0, 3, … 24, so 25 rows give nine pages and the last page holds one row.
        for (int lower = 0; lower < expected.Length; lower += rowsPerPage)
        {
            DataTable page = db.SupplyPageOfData(lower, rowsPerPage);
            Assert.Equal(expected.Skip(lower).Take(rowsPerPage), page.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["ts_id"])));
        }
    }
}

public class MySqlDBOperatorTests : OperatorTests
{
    /// <summary>
    /// Runs every inherited test against a local MySQL database.
    /// </summary>
    public MySqlDBOperatorTests() : base(new MySqlDBOperator("Server=localhost;Database=tssqllib;Uid=tssqllib;Pwd=tssqllib"))
    {
    }
}

public class MsSqlDBOperatorTests : OperatorTests
{
    /// <summary>
    /// The SQL Server and Access classes each get a fresh temporary file as their data source.
    /// </summary>
    public MsSqlDBOperatorTests() : base(new MsSqlDBOperator("Data Source=" + Path.GetTempFileName()))
    {
    }
}

public class MDBSqlDBOperatorTests : OperatorTests
{
    public MDBSqlDBOperatorTests() : base(new MDBSqlDBOperator("Data Source=" + Path.GetTempFileName()))
    {
    }
}
