/*
 * Exercises SqliteHelper.Instance and Global against a real SQLite file, covering seeded
 * configuration, invoice and company rows, and backup with rollback. Each test gets a fresh
 * database, because xunit builds a new class instance per test and the TestSetup constructor
 * points Global.DatabasePath at a new temporary folder. Tests read results back through the same
 * helper, so each one checks a write and a query together.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Jalsaria.Helper;
using Microsoft.Data.Sqlite;
using VelroDex;
using Xunit;

namespace Jalsaria.Tests
{
    public class StoreTests : TestSetup
    {
        /// <summary>
        /// Sets only the fields the store tests touch; callers override date to control list order
        /// and status to pick rows for DeleteImportedInvoiceInfo.
        /// </summary>
        private static InvoiceInfo Buyer(string key, string name, string code, string status = "未导入", string date = "2026-01-01 10:00:00")
        {
            return new InvoiceInfo { InvoiceKey = key, TaxpayerName = name, TaxpayerCode = code, Status = status, UpdateDate = date };
        }

        /// <summary>
        /// Keeps the table's row order, so comparing the array checks order as well as membership.
        /// </summary>
        private static string[] Keys(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => r["InvoiceKey"].ToString()).ToArray();
        }

        [Fact]
        public void NewDatabaseHasSeededSystemConfig()
        {
            var rows = SqliteHelper.Instance.GetSystemConfig().Rows.Cast<DataRow>().Select(r => r["key"].ToString());
            // Sorting first makes the check independent of query order while still requiring
            // exactly these three keys.
            Assert.Equal(new[] { "COMMNUM", "ISCONTINUE", "VERSION" }, rows.OrderBy(k => k));
        }

        [Fact]
        public void AddedBuyerIsFoundAndUpdated()
        {
            InvoiceInfo buyer = Buyer("k1", "甲公司", "9111");
            // The row must be absent before the add, or the later true would prove nothing.
            Assert.False(SqliteHelper.Instance.IsExistInvoiceInfo(buyer));

            Assert.Equal(1, SqliteHelper.Instance.AddInvoiceInfo(buyer));
            Assert.True(SqliteHelper.Instance.IsExistInvoiceInfo(buyer));

            buyer.Status = "已导入";
            Assert.Equal(1, SqliteHelper.Instance.UpdateInvoiceInfo(buyer));
            DataTable rows = SqliteHelper.Instance.GetInvoiceInfo();
            Assert.Single(rows.Rows);
            Assert.Equal("已导入", rows.Rows[0]["STATUS"]);
        }

        [Fact]
        public void ListIsNewestFirstAndSearchMatchesNameOrTaxNumber()
        {
            SqliteHelper.Instance.AddInvoiceInfo(Buyer("old", "甲公司", "9111", date: "2026-01-01 10:00:00"));
            SqliteHelper.Instance.AddInvoiceInfo(Buyer("new", "乙公司", "9222", date: "2026-02-01 10:00:00"));

            // Both rows share everything but key and UpdateDate, so the later date coming first
            // shows the list sorts by UpdateDate descending.
            Assert.Equal(new[] { "new", "old" }, Keys(SqliteHelper.Instance.GetInvoiceInfo()));
            // A single character of the name is enough, so the name match is partial.
            Assert.Equal(new[] { "old" }, Keys(SqliteHelper.Instance.GetInvoiceInfo("甲")));
            // "922" is only a substring of "9222", so the tax code match is partial too; "丙" below
            // matches neither field.
            Assert.Equal(new[] { "new" }, Keys(SqliteHelper.Instance.GetInvoiceInfo("922")));
            Assert.Empty(Keys(SqliteHelper.Instance.GetInvoiceInfo("丙")));
        }

        [Fact]
        public void DeletesRemoveOnlyTheirRows()
        {
            foreach (string key in new[] { "a", "b", "c", "d", "e" })
            {
                // Only "e" gets the other status, so DeleteImportedInvoiceInfo below should remove
                // exactly one row.
                SqliteHelper.Instance.AddInvoiceInfo(Buyer(key, "公司" + key, key, key == "e" ? "已导入" : "未导入"));
            }

            Assert.Equal(1, SqliteHelper.Instance.DeleteImportedInvoiceInfo());
            // Name and code are blank, so the delete must match on InvoiceKey alone.
            Assert.Equal(1, SqliteHelper.Instance.DeleteInvoiceInfo(Buyer("a", "", "")));
            Assert.Equal(2, SqliteHelper.Instance.DeleteCheckedInvoiceInfo(new List<string> { "b", "c" }));
            Assert.Equal(new[] { "d" }, Keys(SqliteHelper.Instance.GetInvoiceInfo()));
            // Returns 1 because only "d" survives the earlier deletes.
            Assert.Equal(1, SqliteHelper.Instance.DeleteAllInvoiceInfo());
            Assert.Empty(Keys(SqliteHelper.Instance.GetInvoiceInfo()));
        }

        [Fact]
        public void EnterInfoIsAddedAndUpdatedBySeq()
        {
            EnterInfo company = new EnterInfo { TaxpayerSeq = "s1", TaxpayerCode = "9111", TaxDeviceNo = "499", TaxpayerName = "甲公司", Address = "旧址" };
            Assert.Equal(1, SqliteHelper.Instance.AddEnterInfo(company));

            company.Address = "新址";
            // Returning 1 and the changed Address below show the row was found again by its
            // unchanged TaxpayerSeq.
            Assert.Equal(1, SqliteHelper.Instance.UpdateEnterInfo(company));

            DataTable rows = SqliteHelper.Instance.GetEnterInfo();
            Assert.Single(rows.Rows);
            Assert.Equal("新址", rows.Rows[0]["Address"]);
        }

        [Fact]
        public void UpdateIsContinueIsTrueOnlyWhenTheRowChanged()
        {
            // The seeded ISCONTINUE row exists, so one row changes and the result is true.
            Assert.True(Global.UpdateIsContinue("1"));

            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Global.DatabasePath))
            {
                connection.Open();
                // A separate connection removes the row, so the next update changes nothing and
                // returns false.
                new SqliteCommand("DELETE FROM t_system_info WHERE key = 'ISCONTINUE'", connection).ExecuteNonQuery();
            }
            Assert.False(Global.UpdateIsContinue("1"));
        }

        [Fact]
        public void RollBackRestoresOnlyAMissingOrEmptyDatabase()
        {
            SqliteHelper.Instance.AddInvoiceInfo(Buyer("saved", "甲公司", "9111"));
            // This first backup holds the "saved" row.
            Global.BackupDatabase();

            File.WriteAllBytes(Global.DatabasePath, new byte[0]);
            // Backing up a zero-byte file must not lose "saved", as the rollback check that
            // follows shows.
            Global.BackupDatabase();
            Global.RollBackDatabase();
            Assert.Equal(new[] { "saved" }, Keys(SqliteHelper.Instance.GetInvoiceInfo()));

            File.Delete(Global.DatabasePath);
            // A missing file is also restored from the backup.
            Global.RollBackDatabase();
            Assert.Equal(new[] { "saved" }, Keys(SqliteHelper.Instance.GetInvoiceInfo()));

            SqliteHelper.Instance.DeleteAllInvoiceInfo();
            // The file still has its tables, just no rows, so rollback leaves it alone and "saved"
            // stays deleted.
            Global.RollBackDatabase();
            Assert.Empty(Keys(SqliteHelper.Instance.GetInvoiceInfo()));
        }

        [Fact]
        public void FilterNullClearsOnlyTheTextNull()
        {
            // Covers three letter cases of "NULL", a real value, a null and an empty string.
            InvoiceInfo info = new InvoiceInfo { Address = "NULL", Bank = "null", BankAccount = "6222", MailAddress = null, Phone = "", Telephone = "Null" };

            Global.FilterNull(ref info);

            Assert.Equal(new[] { "", "", "6222", null, "", "" }, new[] { info.Address, info.Bank, info.BankAccount, info.MailAddress, info.Phone, info.Telephone });
        }
    }
}
