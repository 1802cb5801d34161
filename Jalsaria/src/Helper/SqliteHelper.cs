/*
 * Every public method opens its own connection through Open, runs one statement through Query or
 * Execute, and closes it before returning, so no connection or transaction is held between calls.
 * Open also builds a new database: it creates the folder, and when the file was missing it runs
 * the embedded schema script on the fresh connection. Query hands back every value as text, so
 * callers read columns by name without type checks. Arguments reach SQL only as bound parameters
 * made by Command, never by joining them into the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Microsoft.Data.Sqlite;
using VelroDex;

namespace Jalsaria.Helper
{
    /// <summary>
    /// The local store at Global.DatabasePath. A missing database is made from the schema that
    /// ships with the program (DB\Jalsaria.sql). An int result is the count of rows changed.
    /// Connections are not pooled, so no file handle outlives a call and the backup can replace
    /// the file.
    /// </summary>
    public class SqliteHelper
    {
        /// <summary>
        /// Made once when the type loads, and the private constructor stops any other instance; it
        /// holds no state, since each call opens its own connection.
        /// </summary>
        private static readonly SqliteHelper instance = new SqliteHelper();

        public static SqliteHelper Instance
        {
            get { return instance; }
        }

        private SqliteHelper()
        { }

        private SqliteConnection Open()
        {
            // Checked before the connection opens, because opening a SQLite connection in the
            // default mode creates an empty file, after which the schema script would never run.
            bool exists = File.Exists(Global.DatabasePath);
            if (!exists)
            {
                // GetFullPath makes a bare file name such as "a.db" still yield a folder;
                // GetDirectoryName of the bare name is empty, and CreateDirectory throws on an
                // empty path.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Global.DatabasePath)));
            }
            SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Global.DatabasePath, Pooling = false }.ToString());
            connection.Open();
            if (!exists)
            {
                // The resource name is the default namespace, the DB folder and the file name
                // joined by dots; any other name gives a null stream, and StreamReader then throws
                // ArgumentNullException.
                using (Stream stream = typeof(SqliteHelper).Assembly.GetManifestResourceStream("Jalsaria.DB.Jalsaria.sql"))
                using (StreamReader reader = new StreamReader(stream))
                using (SqliteCommand command = new SqliteCommand(reader.ReadToEnd(), connection))
                {
                    // The whole script goes in one command; Microsoft.Data.Sqlite runs each of its
                    // statements in turn, so it may hold several CREATE TABLE and INSERT
                    // statements.
                    command.ExecuteNonQuery();
                }
            }
            return connection;
        }

        private DataTable Query(string sql, params object[] values)
        {
            using (SqliteConnection connection = Open())
            using (SqliteCommand command = Command(connection, sql, values))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                DataTable table = new DataTable();
                // Columns are untyped and take the reader's names, so "SELECT *" yields the
                // table's own column names in table order.
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add(reader.GetName(i));
                }
                while (reader.Read())
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // SQL NULL becomes an empty string and every other value its ToString, so
                        // an INTEGER 5 is read back as "5"; a stored empty string and NULL look
                        // the same here.
                        row[i] = reader.IsDBNull(i) ? "" : reader.GetValue(i).ToString();
                    }
                    table.Rows.Add(row);
                }
                // The table is filled before the using blocks dispose the reader, command and
                // connection, so it stays usable after the connection closes.
                return table;
            }
        }

        private int Execute(string sql, params object[] values)
        {
            using (SqliteConnection connection = Open())
            using (SqliteCommand command = Command(connection, sql, values))
            {
                // The count of rows changed, so an UPDATE or DELETE whose key matches nothing
                // returns 0 and raises no error.
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>Values go in as @p0, @p1 ... in their order.</summary>
        private static SqliteCommand Command(SqliteConnection connection, string sql, object[] values)
        {
            SqliteCommand command = new SqliteCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
            {
                // A null argument is bound as DBNull.Value, so it stores SQL NULL.
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        public DataTable GetSystemConfig()
        {
            return Query("SELECT key, value FROM t_system_info");
        }

        public int UpdateIsContinue(string isContinue)
        {
            return UpdateSystemInfo("ISCONTINUE", isContinue);
        }

        public int UpdateSystemInfo(string key, string value)
        {
            // The key is @p0 and the value @p1 because numbering follows argument order, not
            // position in the SQL; a key with no row changes nothing and nothing is inserted.
            return Execute("UPDATE t_system_info SET value = @p1 WHERE key = @p0", key, value);
        }

        public DataTable GetEnterInfo()
        {
            return Query("SELECT * FROM t_enter_info");
        }

        public int AddEnterInfo(EnterInfo info)
        {
            // Twelve values fill @p0 to @p11 in column order, so the argument list must keep
            // exactly the order of the column list.
            return Execute("INSERT INTO t_enter_info (TaxpayerSeq, TaxpayerCode, TaxDeviceNo, TaxpayerName, Address, Telephone, Bank, BankAccount, Phone, MailAddress, STATUS, UpdateDate) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
                info.TaxpayerSeq, info.TaxpayerCode, info.TaxDeviceNo, info.TaxpayerName, info.Address, info.Telephone, info.Bank, info.BankAccount, info.Phone, info.MailAddress, info.STATUS, info.UpdateDate);
        }

        public int UpdateEnterInfo(EnterInfo info)
        {
            // TaxpayerSeq, as @p0, only picks the row and is never changed, so a company record
            // cannot be moved to another seq here.
            return Execute("UPDATE t_enter_info SET TaxpayerCode = @p1, TaxDeviceNo = @p2, TaxpayerName = @p3, Address = @p4, Telephone = @p5, Bank = @p6, BankAccount = @p7, Phone = @p8, MailAddress = @p9, STATUS = @p10, UpdateDate = @p11 WHERE TaxpayerSeq = @p0",
                info.TaxpayerSeq, info.TaxpayerCode, info.TaxDeviceNo, info.TaxpayerName, info.Address, info.Telephone, info.Bank, info.BankAccount, info.Phone, info.MailAddress, info.STATUS, info.UpdateDate);
        }

        /// <summary>Every buyer record, newest first.</summary>
        public DataTable GetInvoiceInfo()
        {
            // UpdateDate is compared as stored, so it sorts by date only if the values are text in
            // a sortable form.
            return Query("SELECT * FROM t_invoice_info ORDER BY UpdateDate DESC");
        }

        /// <summary>The buyer records whose name or tax number holds the search text, newest first.</summary>
        public DataTable GetInvoiceInfo(string search)
        {
            // Wrapping the text in % gives a substring match on either column; an empty search
            // becomes "%%" and matches every row whose name or code is not NULL, and a % or _
            // typed by the user acts as a wildcard.
            return Query("SELECT * FROM t_invoice_info WHERE TaxpayerName LIKE @p0 OR TaxpayerCode LIKE @p0 ORDER BY UpdateDate DESC", "%" + search + "%");
        }

        public bool IsExistInvoiceInfo(InvoiceInfo info)
        {
            // Existence is decided by InvoiceKey alone; the other fields are not compared.
            return Query("SELECT InvoiceKey FROM t_invoice_info WHERE InvoiceKey = @p0", info.InvoiceKey).Rows.Count > 0;
        }

        public int AddInvoiceInfo(InvoiceInfo info)
        {
            // The record's Status property fills the STATUS column.
            return Execute("INSERT INTO t_invoice_info (InvoiceKey, TaxpayerName, TaxpayerCode, Telephone, Address, Bank, BankAccount, Phone, MailAddress, STATUS, UpdateDate) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                info.InvoiceKey, info.TaxpayerName, info.TaxpayerCode, info.Telephone, info.Address, info.Bank, info.BankAccount, info.Phone, info.MailAddress, info.Status, info.UpdateDate);
        }

        public int UpdateInvoiceInfo(InvoiceInfo info)
        {
            return Execute("UPDATE t_invoice_info SET TaxpayerName = @p1, TaxpayerCode = @p2, Telephone = @p3, Address = @p4, Bank = @p5, BankAccount = @p6, Phone = @p7, MailAddress = @p8, STATUS = @p9, UpdateDate = @p10 WHERE InvoiceKey = @p0",
                info.InvoiceKey, info.TaxpayerName, info.TaxpayerCode, info.Telephone, info.Address, info.Bank, info.BankAccount, info.Phone, info.MailAddress, info.Status, info.UpdateDate);
        }

        public int DeleteInvoiceInfo(InvoiceInfo info)
        {
            return Execute("DELETE FROM t_invoice_info WHERE InvoiceKey = @p0", info.InvoiceKey);
        }

        public int DeleteCheckedInvoiceInfo(List<string> keys)
        {
            // One placeholder per key, so three keys give "IN (@p0, @p1, @p2)" and bind to the
            // keys in list order.
            string[] names = new string[keys.Count];
            for (int i = 0; i < keys.Count; i++)
            {
                names[i] = "@p" + i;
            }
            return Execute("DELETE FROM t_invoice_info WHERE InvoiceKey IN (" + string.Join(", ", names) + ")", keys.ToArray());
        }

        public int DeleteAllInvoiceInfo()
        {
            return Execute("DELETE FROM t_invoice_info");
        }

        public int DeleteImportedInvoiceInfo()
        {
            // Removes only the rows marked 已导入; XmlService gives newly scanned rows the other
            // mark, 未导入, so those rows stay.
            return Execute("DELETE FROM t_invoice_info WHERE STATUS = @p0", "已导入");
        }
    }
}
