/*
 * Checks three things the program's data code does on the SQL Server Compact database that
 * App.Start opens: customer search by name ignoring Cyrillic letter case, deletion of old exported
 * orders and payments up to a date, and the computed columns of debt documents. Each test inserts
 * its own rows, with ids or numbers in the 5000 range, through App.Execute. It then checks the
 * data code's results or queries the tables with App.Scalar, and deletes the rows in a finally
 * block so the shared database is left as it was.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using SollaVan.Business;
using SollaVan.DataSource;
using Xunit;

namespace SollaVan.Tests
{
    /// <summary>
    /// What the program relies on from SQL Server Compact, through its own data code.
    /// </summary>
    public class DataTests
    {
        [Fact]
        public void CustomerSearchFoldsCyrillicCase()
        {
            App.Start();
            // Two of the three names start with the searched letters in different cases, one mixed
            // case and one all capitals; the third name does not contain them.
            App.Execute("INSERT INTO Customer (Id, Code, Name, Address, CurrentSaldo) VALUES (5001, '5001', 'Иванов И.И.', 'Тула', 10.5)");
            App.Execute("INSERT INTO Customer (Id, Code, Name, Address, CurrentSaldo) VALUES (5002, '5002', 'ИВАНОВА М.', 'Орёл', 0)");
            App.Execute("INSERT INTO Customer (Id, Code, Name, Address, CurrentSaldo) VALUES (5003, '5003', 'Петров', 'Тула', 0)");
            try
            {
                // The search text is lower case, so it can match both rows only if case is folded
                // for Cyrillic letters.
                SqlCeResultSet rs = Services.GetCustomerResultSet("Name", "ива");
                List<SqlCeUpdatableRecord> rows = rs.ResultSetView.Select(r => r.UpdatableRecord).ToList();
                // The ids are sorted before the comparison, so the order the result set returns
                // them in does not matter.
                Assert.Equal(new[] { 5001, 5002 }, rows.Select(r => r.GetInt32(r.GetOrdinal("Id"))).OrderBy(i => i));
                SqlCeUpdatableRecord first = rows.Single(r => r.GetInt32(r.GetOrdinal("Id")) == 5001);
                // Checks that the decimal balance 10.5 and the Cyrillic address come back
                // unchanged through the result set.
                Assert.Equal(10.5m, first.GetDecimal(first.GetOrdinal("CurrentSaldo")));
                Assert.Equal("Тула", first.GetString(first.GetOrdinal("Address")));
            }
            finally
            {
                App.Execute("DELETE FROM Customer WHERE Id BETWEEN 5001 AND 5003");
            }
        }

        [Fact]
        public void DeleteOldDataRemovesOnlyExportedDocumentsOlderThanTheDate()
        {
            App.Start();
            // The limit is midnight seven days ago; every row below is placed one day or one hour
            // on either side of it.
            DateTime limit = DateTime.Today.AddDays(-7);
            int before = (int)App.Scalar("SELECT COUNT(*) FROM [Order]");
            // Status 1 marks an exported document: order 5001 is a day older than the limit and
            // should go, 5002 has the same date but status 0 and should stay, and 5003 is a day
            // newer and should stay.
            App.Execute("INSERT INTO [Order] (NDoc, DateDoc, IdCustomer, Summa, Status) VALUES (5001, '" + limit.AddDays(-1).ToString("yyyy-MM-dd") + "', 5001, 1, 1)");
            // The order's Id comes from an identity column, so @@IDENTITY fetches it to link the
            // order line to this order.
            int oldExported = Convert.ToInt32(App.Scalar("SELECT @@IDENTITY"));
            App.Execute("INSERT INTO OrderItem (IdOrder, IdProduct, Quantity, Price) VALUES (" + oldExported + ", 5001, 1, 1)");
            App.Execute("INSERT INTO [Order] (NDoc, DateDoc, IdCustomer, Summa, Status) VALUES (5002, '" + limit.AddDays(-1).ToString("yyyy-MM-dd") + "', 5001, 1, 0)");
            App.Execute("INSERT INTO [Order] (NDoc, DateDoc, IdCustomer, Summa, Status) VALUES (5003, '" + limit.AddDays(1).ToString("yyyy-MM-dd") + "', 5001, 1, 1)");
            // The two payments lie one hour before and one hour after the limit, so the test shows
            // the time of day counts, not just the date.
            App.Execute("INSERT INTO Cash (NDoc, DateDoc, IdCustomer, Summa, Status) VALUES (5001, '" + limit.AddHours(-1).ToString("yyyy-MM-dd HH:mm") + "', 5001, 1, 1)");
            App.Execute("INSERT INTO Cash (NDoc, DateDoc, IdCustomer, Summa, Status) VALUES (5002, '" + limit.AddHours(1).ToString("yyyy-MM-dd HH:mm") + "', 5001, 1, 1)");
            try
            {
                Assert.True(Services.DeleteOldData(limit));
                Assert.Equal(2, App.Scalar("SELECT COUNT(*) FROM [Order] WHERE NDoc IN (5002, 5003)"));
                Assert.Equal(0, App.Scalar("SELECT COUNT(*) FROM [Order] WHERE NDoc = 5001"));
                Assert.Equal(0, App.Scalar("SELECT COUNT(*) FROM OrderItem WHERE IdOrder = " + oldExported));
                // Only payment 5002, an hour after the limit, is left for customer 5001.
                Assert.Equal(5002, App.Scalar("SELECT NDoc FROM Cash WHERE IdCustomer = 5001"));
                // The total ends at the starting count plus the two kept orders, so no order that
                // existed before the test was removed either.
                Assert.Equal(before + 2, App.Scalar("SELECT COUNT(*) FROM [Order]"));
            }
            finally
            {
                App.Execute("DELETE FROM [Order] WHERE IdCustomer = 5001");
                App.Execute("DELETE FROM Cash WHERE IdCustomer = 5001");
            }
        }

        [Fact]
        public void DebtDocumentsGiveDaysOverdueAndTheRemainder()
        {
            App.Start();
            // Document 5001 fell due three days ago, with Summa 100 and SummaCash 30, while
            // SummaOpl and SummaReturn are both zero.
            App.Execute("INSERT INTO Document (Id, IdCustomer, NDoc, DateDoc, SrokOpl, Summa, SummaSaldo, SummaOpl, SummaReturn, SummaCash, Note, PayToday, IdSubject)"
                + " VALUES (5001, 5001, 'Н-1', '" + DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd") + "', '" + DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd") + "', 100, 100, 0, 0, 30, 'долг', 1, 0)");
            // Document 5002 is due in five days and has nothing paid.
            App.Execute("INSERT INTO Document (Id, IdCustomer, NDoc, DateDoc, SrokOpl, Summa, SummaSaldo, SummaOpl, SummaReturn, SummaCash, Note, PayToday, IdSubject)"
                + " VALUES (5002, 5001, 'Н-2', '" + DateTime.Today.ToString("yyyy-MM-dd") + "', '" + DateTime.Today.AddDays(5).ToString("yyyy-MM-dd") + "', 50, 50, 0, 0, 0, '', 0, 0)");
            try
            {
                DocumentsResultSet all = new DocumentsResultSet(5001, null, false, 0);
                Dictionary<int, SqlCeUpdatableRecord> rows = all.ResultSetView.Select(r => r.UpdatableRecord).ToDictionary(r => r.GetInt32(r.GetOrdinal("Id")));
                // Expired counts days past SrokOpl: 3 for the overdue document and -5 for the one
                // due in five days.
                Assert.Equal(3, rows[5001].GetInt32(rows[5001].GetOrdinal("Expired")));
                Assert.Equal(-5, rows[5002].GetInt32(rows[5002].GetOrdinal("Expired")));
                // The remainder is 100 less the 30 in SummaCash, which gives 70.
                Assert.Equal(70m, rows[5001].GetDecimal(rows[5001].GetOrdinal("SummaOst")));
                Assert.Equal(DateTime.Today.AddDays(-3), rows[5001].GetDateTime(rows[5001].GetOrdinal("SrokOpl")));

                // Passing today's date as the second argument, or true as the third, each leaves
                // only one of the two documents.
                Assert.Single(new DocumentsResultSet(5001, DateTime.Today, false, 0).ResultSetView);
                Assert.Single(new DocumentsResultSet(5001, null, true, 0).ResultSetView);
            }
            finally
            {
                App.Execute("DELETE FROM Document WHERE IdCustomer = 5001");
            }
        }
    }
}
