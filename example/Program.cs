// Prints the columns of table bill and then each of its pages:
// dotnet run --project example -- <MySql|MsSql|MDB> "<connection string>" [rowsPerPage]
using System;
using System.Data;
using System.Linq;
using tsRemfile.tsSQLlib;

MY_DBOperator db = args[0] switch
{
    "MySql" => new MySqlDBOperator(args[1]),
    "MsSql" => new MsSqlDBOperator(args[1]),
    "MDB" => new MDBSqlDBOperator(args[1]),
    _ => throw new ArgumentException("The operator is MySql, MsSql or MDB, not " + args[0]),
};
int rowsPerPage = args.Length > 2 ? int.Parse(args[2]) : 10;

db.Open();
db.Create_Command();
Console.WriteLine(string.Join("\t", db.Columns.Cast<DataColumn>().Select(column => column.ColumnName)));
int total = (int)db.RowCount("bill");
db.TotalCount1(total);
db.forSql("");
db.OrderBy_Name("");
for (int lower = 0; lower < total; lower += rowsPerPage)
{
    Console.WriteLine("-- page " + (lower / rowsPerPage + 1));
    foreach (DataRow row in db.SupplyPageOfData(lower, rowsPerPage).Rows)
        Console.WriteLine(string.Join("\t", row.ItemArray));
}
db.Close();
