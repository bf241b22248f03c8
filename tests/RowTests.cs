/*
 * Integration tests drive CDbRow against a database through the shared DatabaseFixture. A row is
 * built from key and data elements, then generates and runs insert, select, update and delete
 * statements. The same is checked through an ODBC factory, inside a transaction, with optimistic
 * locking stamps and with an identity key. Element names given in mixed case appear in lower case
 * in the statements. The constructor drops and recreates both tables, so rows left by one test do
 * not reach the next.
 */
using System;
using System.Data.Common;
using System.Threading;
using Xunit;
using Factory = Allador.Data.Common.CDbObjectFactory;

namespace Allador.Data.Common.Tests
{
    /// <summary>
    /// The collection attribute makes xUnit share one fixture among these tests and not run them in
    /// parallel with each other, which matters because each test recreates the same tables.
    /// </summary>
    [Collection("Database")]
    public class RowTests
    {
        private readonly DatabaseFixture m_db;

        public RowTests(DatabaseFixture db)
        {
            m_db = db;
            // xUnit builds a new instance for every test, so this runs before each one. The note
            // column's default is read back later, and mut_usr and mut_dat serve the locking test.
            m_db.Execute("DROP TABLE IF EXISTS r_item, r_log",
                         "CREATE TABLE r_item (id INT PRIMARY KEY, name VARCHAR(20) NOT NULL, price DOUBLE, created DATETIME, active TINYINT(1), note VARCHAR(20) DEFAULT 'none', mut_usr VARCHAR(80), mut_dat DATETIME)",
                         "CREATE TABLE r_log (id INT, text VARCHAR(20))");
        }

        private static CDbRow NewItem(Factory factory, int nId)
        {
            CDbRow row = new CDbRow { DbObjectFactory = factory, TableName = "r_item" };
            // The key gets its value at once, while data elements start empty; name is the only
            // data element that is not nullable.
            row.AddKeyElement("ID", typeof(int), nId);
            row.AddDataElement("Name", typeof(string), false);
            row.AddDataElement("price", typeof(double), true);
            CDbValueDateTime created = (CDbValueDateTime)row.AddDataElement("created", typeof(DateTime), true);
            // created is switched to date plus time, so the insert literal carries seconds and the
            // value read back keeps them.
            created.DateTimeFormat = CDbValueDateTime.DtFormat.eShortDateTime;
            row.AddDataElement("active", typeof(bool), true);
            row.AddDataElement("note", typeof(string), true);
            return row;
        }

        private void CrudRoundTrip(Factory factory)
        {
            CDbRow row = NewItem(factory, 1);
            row.SetDbValue("name", "O'Neil");
            row.SetDbValue("price", 2.75);
            row.SetDbValue("created", new DateTime(2026, 12, 24, 18, 30, 15));
            row.SetDbValue("active", true);
            // note is unset and left out of the column list, so the column default applies. The
            // apostrophe is doubled and the boolean is written as 1.
            Assert.Equal("INSERT INTO r_item (id, name, price, created, active) VALUES (1, 'O''Neil', 2.75, STR_TO_DATE('24.12.2026 18:30:15', '%d.%m.%Y %H:%i:%s'), 1)",
                         row.GetInsertStatement());
            Assert.True(row.InsertDb());

            CDbRow read = NewItem(factory, 1);
            // The select lists only data columns and qualifies the key with the table name in the
            // where clause.
            Assert.Equal("SELECT name, price, created, active, note FROM r_item WHERE r_item.id = 1", read.GetSelectStatement());
            Assert.True(read.SelectDb());
            Assert.Equal(("O'Neil", 2.75, new DateTime(2026, 12, 24, 18, 30, 15), true, "none"),
                         ((string)read.GetDbValue("name").Value, (double)read.GetDbValue("price").Value, (DateTime)read.GetDbValue("created").Value,
                          (bool)read.GetDbValue("active").Value, read.GetString("note")));

            // Setting a nullable element to null makes the update write null, which the fresh row
            // below reads back as IsNull.
            read.SetDbValue("price", null);
            read.SetDbValue("note", "paid");
            Assert.True(read.UpdateDb());
            CDbRow again = NewItem(factory, 1);
            Assert.True(again.SelectDb());
            Assert.Equal((true, "paid"), (again.GetDbValue("price").IsNull, again.GetString("note")));

            Assert.Equal("DELETE FROM r_item WHERE r_item.id = 1", again.GetDeleteStatement());
            Assert.True(again.DeleteDb());
            Assert.False(NewItem(factory, 1).SelectDb());
        }

        [Fact]
        public void Crud_OnMariaDb_InsertsSelectsUpdatesAndDeletes()
        {
            CrudRoundTrip(m_db.Factory);
        }

        [Fact]
        public void Crud_ThroughOdbc_InsertsSelectsUpdatesAndDeletes()
        {
            Factory odbc = new Factory();
            // The ODBC factory uses the eMySql dialect, so the statement texts expected in
            // CrudRoundTrip hold for it too; the failure message is shown if setup fails.
            Assert.True(odbc.InitializeForOdbc(DatabaseFixture.OdbcConnectionString, Factory.DatabaseProduct.eMySql), odbc.LastErrorMessage);
            CrudRoundTrip(odbc);
        }

        [Fact]
        public void Crud_InATransaction_IsRolledBackWithIt()
        {
            // Every call below passes the transaction, so it runs on that connection and sees its
            // uncommitted changes.
            using (DbConnection connection = m_db.Factory.CreateConnection())
            {
                connection.Open();
                DbTransaction transaction = connection.BeginTransaction();
                CDbRow row = NewItem(m_db.Factory, 2);
                row.SetDbValue("name", "cup");
                Assert.True(row.InsertDb(transaction));
                CDbRow read = NewItem(m_db.Factory, 2);
                Assert.True(read.SelectDb(transaction));
                read.SetDbValue("note", "in tx");
                Assert.True(read.UpdateDb(transaction));
                Assert.True(read.SelectDb(transaction));
                Assert.Equal("in tx", read.GetString("note"));
                // A row selected without the transaction does not find the uncommitted insert.
                Assert.False(NewItem(m_db.Factory, 2).SelectDb());
                Assert.True(read.DeleteDb(transaction));
                Assert.False(read.SelectDb(transaction));
                // The row is inserted again after the delete, so a row exists when the rollback
                // runs; the check after the block shows the rollback removed it.
                Assert.True(row.InsertDb(transaction));
                transaction.Rollback();
            }
            Assert.False(NewItem(m_db.Factory, 2).SelectDb());
        }

        [Fact]
        public void Select_FailsOnTwoMatchingRowsAndOnErrors()
        {
            // Two rows share id 5, so a select by that key matches both and must fail, while id 6
            // matches one row.
            m_db.Insert("r_log", new object[] { 5, "a" }, new object[] { 5, "b" }, new object[] { 6, "c" });
            CDbRow row = new CDbRow { DbObjectFactory = m_db.Factory, TableName = "r_log" };
            row.AddKeyElement("id", typeof(int), 5);
            row.AddDataElement("text", typeof(string), true);
            // The failure surfaces as a false return, and the reason is read from the captured
            // trace text.
            using (TraceCapture trace = new TraceCapture())
            {
                Assert.False(row.SelectDb());
                Assert.Contains("expecting only one row.", trace.Text);
            }
            // The key value is changed in place through DbKey, and the same row object then
            // selects the other row.
            row.DbKey.GetDbValue("id").Value = 6;
            Assert.True(row.SelectDb());
            Assert.Equal("c", row.GetString("text"));

            // Without a factory each operation returns false and traces the reason instead of
            // throwing.
            CDbRow noFactory = NewItem(null, 1);
            using (TraceCapture trace = new TraceCapture())
            {
                Assert.False(noFactory.SelectDb());
                Assert.False(noFactory.InsertDb());
                Assert.False(noFactory.DeleteDb());
                Assert.Contains("The DbObjectFactory is null.", trace.Text);
            }

            CDbRow wrongTable = NewItem(m_db.Factory, 1);
            wrongTable.TableName = "r_none";
            // A missing table makes select and update return false, but an unknown attribute name
            // in SetDbValue throws ArgumentException.
            Assert.False(wrongTable.SelectDb());
            Assert.False(wrongTable.UpdateDb());
            Assert.Throws<ArgumentException>(() => wrongTable.SetDbValue("missing", 1));
        }

        [Fact]
        public void OptimisticLocking_StampsTheUpdateAndFindsAStaleRow()
        {
            CDbRow row = NewItem(m_db.Factory, 3);
            row.SetDbValue("name", "lamp");
            Assert.True(row.InsertDb());
            Assert.False(row.IsLocked());

            row.AddDataElement("mut_usr", typeof(string), true);
            // Only mut_usr is added by hand, yet GetDbValue finds mut_dat after
            // EnableOptimisticLocking, set to the exact date-time format.
            row.EnableOptimisticLocking("mut_usr", "mut_dat");
            Assert.Equal(CDbValueDateTime.DtFormat.eShortDateTimeExact, ((CDbValueDateTime)row.GetDbValue("mut_dat")).DateTimeFormat);
            Assert.False(row.IsLocked());
            // With locking on, the update stamps the user column with a fixed text and sets the
            // date column to CURRENT_TIMESTAMP.
            Assert.EndsWith("mut_usr = 'allador', mut_dat = CURRENT_TIMESTAMP WHERE r_item.id = 3", row.GetUpdateStatement());
            Assert.True(row.UpdateDb());

            CDbRow first = NewItem(m_db.Factory, 3);
            CDbRow second = NewItem(m_db.Factory, 3);
            foreach (CDbRow loaded in new[] { first, second })
            {
                loaded.AddDataElement("mut_usr", typeof(string), true);
                // The third argument replaces the user text written by updates, as the reread of
                // second below shows.
                loaded.EnableOptimisticLocking("mut_usr", "mut_dat", "batch");
                Assert.True(loaded.SelectDb());
            }
            Assert.Equal("allador", first.GetString("mut_usr"));
            // The stamp read back is the database time of the update above, so it lies within a
            // minute of now.
            Assert.True(DateTime.Now - (DateTime)first.GetDbValue("mut_dat").Value < TimeSpan.FromMinutes(1));
            Assert.False(first.IsLocked());

            // The DATETIME column keeps whole seconds. Waiting over a second makes the new stamp
            // differ from the one second loaded; without the wait, IsLocked could miss the change.
            Thread.Sleep(1100);
            Assert.True(first.UpdateDb());
            // second still holds the old stamp, so it reports the row as changed, with or without
            // a transaction.
            Assert.True(second.IsLocked());
            using (DbConnection connection = m_db.Factory.CreateConnection())
            {
                connection.Open();
                Assert.True(second.IsLocked(connection.BeginTransaction()));
            }
            // Selecting again loads the new stamp and clears the locked state.
            Assert.True(second.SelectDb());
            Assert.Equal("batch", second.GetString("mut_usr"));
            Assert.False(second.IsLocked());

            // Once locking is disabled, the update writes mut_usr as an ordinary value instead of
            // stamping it.
            second.DisableOptimisticLocking();
            Assert.Contains("mut_usr = 'batch'", second.GetUpdateStatement());

            CDbRow mixedCase = NewItem(m_db.Factory, 3);
            mixedCase.AddDataElement("Mut_Usr", typeof(string), true);
            mixedCase.AddDataElement("Mut_Dat", typeof(DateTime), true);
            // Mixed-case names are accepted, and the statement still ends with the lower-case
            // column names.
            mixedCase.EnableOptimisticLocking("Mut_Usr", "Mut_Dat");
            Assert.EndsWith("mut_usr = 'allador', mut_dat = CURRENT_TIMESTAMP WHERE r_item.id = 3", mixedCase.GetUpdateStatement());
        }

        [Fact]
        public void FailingStatements_CloseTheConnectionTheyOpened()
        {
            // The factory comes from OneConnectionFactory, and the select after each failing call
            // must still get a connection from it.
            Factory factory = DatabaseFixture.OneConnectionFactory();
            CDbRow row = NewItem(factory, 4);
            row.SetDbValue("name", "desk");
            Assert.True(row.InsertDb());
            CDbRow broken = NewItem(factory, 4);
            broken.TableName = "r_none";
            // With a table that does not exist each write fails, and IsLocked lets the database
            // exception through instead of returning false.
            broken.EnableOptimisticLocking("mut_usr", "mut_dat");

            foreach (Func<bool> failing in new Func<bool>[] { broken.InsertDb, broken.UpdateDb, broken.DeleteDb })
            {
                Assert.False(failing());
                Assert.True(row.SelectDb());
            }
            Assert.ThrowsAny<DbException>(() => broken.IsLocked());
            Assert.True(row.SelectDb());
        }

        [Fact]
        public void IdentityKey_IsLeftToTheDatabaseAndReadBackWithScopeIdentity()
        {
            CDbRow row = new CDbRow { DbObjectFactory = m_db.Factory, TableName = "orders" };
            // The identity element becomes key element 0. The insert leaves it out, along with the
            // unset remark, and appends a query for the generated identity.
            CDbValueBase id = row.AddIdentityKeyElement("ord_id");
            row.AddDataElement("customer", typeof(string), false, "Miller");
            row.AddDataElement("remark", typeof(string), true);
            Assert.Same(id, row.DbKey.GetDbValue(0));
            Assert.True(row.DbKey.IsIdentity);
            Assert.Equal("INSERT INTO orders (customer) VALUES ('Miller'); SELECT SCOPE_IDENTITY()", row.GetInsertStatement());
            Assert.True(row.QueryNewKey());

            // A row takes one identity element; adding a second throws.
            Assert.Throws<ArgumentException>(() => row.AddIdentityKeyElement("second_id"));
            CDbKey key = new CDbKey("ord_id");
            // A bare name makes an identity key, and QueryNewKey refuses it with a message because
            // the database sets that column itself.
            Assert.False(key.QueryNewKey("orders", m_db.Factory));
            Assert.Equal("Cannot set identity column, the set value will be disgarded by the system.", key.LastErrorMessage);
        }
    }
}
