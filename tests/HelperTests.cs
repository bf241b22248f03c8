/*
 * Exercises CDbHelper and CDbCommand on h_item, which the constructor rebuilds before every test
 * with three rows. Row 1 is pen at 1.5 with a date and active. Row 2 has NULL in every column
 * except id and active, which is false. Row 3 is ink at 9.25 with no date and active. On failure
 * the helpers return false or null rather than throwing, leave the caller's ref value unchanged,
 * and write the failing SQL with the server's message to the trace listeners. Transaction
 * overloads run on the transaction's connection, so they see rows it has not committed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Xunit;

namespace Allador.Data.Common.Tests
{
    [Collection("Database")]
    public class HelperTests
    {
        private readonly DatabaseFixture m_db;

        public HelperTests(DatabaseFixture db)
        {
            m_db = db;
            m_db.Execute("DROP TABLE IF EXISTS h_item",
                         "CREATE TABLE h_item (id INT PRIMARY KEY, name VARCHAR(20), price DOUBLE, created DATETIME, active TINYINT(1))");
            // Insert binds each value as a parameter and turns null into DBNull, so row 2 holds
            // real NULLs.
            m_db.Insert("h_item", new object[] { 1, "pen", 1.5, new DateTime(2026, 12, 24, 10, 30, 0), true },
                        new object[] { 2, null, null, null, false }, new object[] { 3, "ink", 9.25, null, true });
        }

        [Fact]
        public void ExecuteScalar_ConvertsTheFirstValueOrGivesNull()
        {
            int? nCount = null;
            string sName = null;
            double? dPrice = null;
            DateTime? dtCreated = null;
            bool? bActive = null;

            Assert.True(CDbHelper.ExecuteScalar(m_db.Factory, "SELECT COUNT(*) FROM h_item", ref nCount));
            Assert.True(CDbHelper.ExecuteScalar(m_db.Factory, "SELECT name FROM h_item WHERE id = 3", ref sName));
            Assert.True(CDbHelper.ExecuteScalar(m_db.Factory, "SELECT price FROM h_item WHERE id = 1", ref dPrice));
            Assert.True(CDbHelper.ExecuteScalar(m_db.Factory, "SELECT created FROM h_item WHERE id = 1", ref dtCreated));
            Assert.True(CDbHelper.ExecuteScalar(m_db.Factory, "SELECT active FROM h_item WHERE id = 2", ref bActive));
            // Each ref target gets the first column of the first row converted to its type; the
            // TINYINT(1) column arrives as a bool.
            Assert.Equal((3, "ink", 1.5, new DateTime(2026, 12, 24, 10, 30, 0), false), (nCount.Value, sName, dPrice.Value, dtCreated.Value, bActive.Value));

            // A NULL string becomes an empty string, while a query with no row sets the nullable
            // DateTime to null.
            Assert.True(CDbHelper.ExecuteScalar(m_db.Factory, "SELECT name FROM h_item WHERE id = 2", ref sName));
            Assert.True(CDbHelper.ExecuteScalar(m_db.Factory, "SELECT created FROM h_item WHERE id = 99", ref dtCreated));
            Assert.Equal((string.Empty, (DateTime?)null), (sName, dtCreated));

            nCount = 5;
            // On failure the call returns false, leaves the 5 in place, and puts the server's
            // message, which names the table, into LastErrorMessage.
            Assert.False(CDbHelper.ExecuteScalar(m_db.Factory, "SELECT COUNT(*) FROM h_missing", ref nCount));
            Assert.Equal(5, nCount);
            Assert.Contains("h_missing", CDbHelper.LastErrorMessage);
        }

        [Fact]
        public void ExecuteScalar_InATransaction_SeesItsUncommittedRows()
        {
            using (DbConnection connection = m_db.Factory.CreateConnection())
            {
                connection.Open();
                DbTransaction transaction = connection.BeginTransaction();
                int nAffected = 0;
                // The insert runs inside the transaction and stays uncommitted.
                Assert.True(CDbHelper.ExecuteNonQuery(transaction, "INSERT INTO h_item (id, name) VALUES (4, 'cap')", ref nAffected));

                int? nCount = null;
                string sName = null;
                double? dPrice = null;
                // Starting from DateTime.Now proves that a NULL created value really overwrites
                // the variable with null.
                DateTime? dtCreated = DateTime.Now;
                bool? bActive = null;
                // This overload takes the factory as well as the transaction. The count of 4 is
                // the three fixture rows plus the uncommitted id 4.
                Assert.True(CDbHelper.ExecuteScalar(m_db.Factory, transaction, "SELECT COUNT(*) FROM h_item", ref nCount));
                Assert.True(CDbHelper.ExecuteScalar(transaction, "SELECT name FROM h_item WHERE id = 4", ref sName));
                Assert.True(CDbHelper.ExecuteScalar(transaction, "SELECT price FROM h_item WHERE id = 3", ref dPrice));
                Assert.True(CDbHelper.ExecuteScalar(transaction, "SELECT created FROM h_item WHERE id = 4", ref dtCreated));
                Assert.True(CDbHelper.ExecuteScalar(transaction, "SELECT active FROM h_item WHERE id = 1", ref bActive));
                Assert.Equal((4, "cap", 9.25, (DateTime?)null, true), (nCount.Value, sName, dPrice.Value, dtCreated, bActive.Value));
                Assert.True(CDbHelper.ExecuteScalar(transaction, "SELECT COUNT(*) FROM h_item", ref nCount));
                Assert.Equal(4, nCount);
                transaction.Rollback();
            }

            // Rollback dropped the insert, so a fresh connection counts 3 again.
            int? nAfter = null;
            Assert.True(CDbHelper.ExecuteScalar(m_db.Factory, "SELECT COUNT(*) FROM h_item", ref nAfter));
            Assert.Equal(3, nAfter);

            int? nUnchanged = 8;
            // A null transaction makes the call return false and leaves the 8 untouched.
            Assert.False(CDbHelper.ExecuteScalar((DbTransaction)null, "SELECT 1", ref nUnchanged));
            Assert.Equal(8, nUnchanged);
        }

        [Fact]
        public void ExecuteNonQuery_ReportsAffectedRowsAndFailures()
        {
            int nAffected = 0;
            // Rows 1 and 3 are active, so two rows change; the delete then removes only row 3.
            Assert.True(CDbHelper.ExecuteNonQuery(m_db.Factory, "UPDATE h_item SET active = 0 WHERE active = 1", ref nAffected));
            Assert.Equal(2, nAffected);
            Assert.True(CDbHelper.ExecuteNonQuery(m_db.Factory, "DELETE FROM h_item WHERE id = 3", ref nAffected, 5));
            Assert.Equal(1, nAffected);

            // With the last argument 1, a three-second SLEEP makes the call fail.
            Assert.False(CDbHelper.ExecuteNonQuery(m_db.Factory, "SELECT SLEEP(3)", ref nAffected, 1));
            Assert.False(CDbHelper.ExecuteNonQuery(m_db.Factory, "DELETE FROM h_nowhere"));
            Assert.Contains("h_nowhere", CDbHelper.LastErrorMessage);

            using (DbConnection connection = m_db.Factory.CreateConnection())
            {
                connection.Open();
                DbTransaction transaction = connection.BeginTransaction();
                // Rows 1 and 2 remain, so the transaction deletes two. A failing statement inside
                // it returns false, and Rollback keeps both rows.
                Assert.True(CDbHelper.ExecuteNonQuery(transaction, "DELETE FROM h_item", ref nAffected));
                Assert.Equal(2, nAffected);
                Assert.False(CDbHelper.ExecuteNonQuery(transaction, "DELETE FROM h_nothing", ref nAffected));
                transaction.Rollback();
            }
            Assert.Equal(2, CDbHelper.ReadInt32List(m_db.Factory, "SELECT id FROM h_item").Count);
        }

        [Fact]
        public void ReadMethods_ReadListsAndTablesOrGiveNull()
        {
            // The list readers follow the select's order and map NULL names to "", as
            // ExecuteScalar does. A query with no rows gives an empty list, not null.
            Assert.Equal(new List<int> { 3, 2, 1 }, CDbHelper.ReadInt32List(m_db.Factory, "SELECT id FROM h_item ORDER BY id DESC"));
            Assert.Equal(new List<string> { "pen", "", "ink" }, CDbHelper.ReadStringList(m_db.Factory, "SELECT name FROM h_item ORDER BY id"));
            Assert.Equal(new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(1, "pen"), new KeyValuePair<int, string>(2, "") },
                         CDbHelper.ReadKeyValuePairList(m_db.Factory, "SELECT id, name FROM h_item WHERE id < 3 ORDER BY id"));
            Assert.Empty(CDbHelper.ReadInt32List(m_db.Factory, "SELECT id FROM h_item WHERE id > 10"));

            // ReadDataTable keeps the column names and leaves NULL as DBNull.Value rather than "".
            DataTable table = CDbHelper.ReadDataTable(m_db.Factory, "SELECT id, name, price FROM h_item ORDER BY id", 10);
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal(new[] { "id", "name", "price" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName, table.Columns[2].ColumnName });
            Assert.Equal(9.25, table.Rows[2]["price"]);
            Assert.Equal(DBNull.Value, table.Rows[1]["name"]);

            // A column of the wrong type, a missing table or a missing second column makes the
            // readers return null.
            Assert.Null(CDbHelper.ReadInt32List(m_db.Factory, "SELECT name FROM h_item"));
            Assert.Null(CDbHelper.ReadStringList(m_db.Factory, "SELECT name FROM h_none"));
            Assert.Null(CDbHelper.ReadKeyValuePairList(m_db.Factory, "SELECT id FROM h_item"));
            Assert.Null(CDbHelper.ReadDataTable(m_db.Factory, "SELECT * FROM h_none"));
        }

        [Fact]
        public void ToSqlString_WritesTheFactorysProductLiterals()
        {
            // Quotes are doubled, null becomes the bare word null, and true becomes 1.
            Assert.Equal("'it''s'", CDbHelper.ToSqlString(m_db.Factory, "it's"));
            Assert.Equal("null", CDbHelper.ToSqlString(m_db.Factory, null));
            Assert.Equal("1", CDbHelper.ToSqlString(m_db.Factory, true));
            DateTime dt = new DateTime(2026, 12, 24, 10, 30, 5);
            // A DateTime passed as object is written as a date only. With eShortDateTime the time
            // is added, and both forms go through STR_TO_DATE.
            Assert.Equal("STR_TO_DATE('24.12.2026', '%d.%m.%Y')", CDbHelper.ToSqlString(m_db.Factory, (object)dt));
            Assert.Equal("STR_TO_DATE('24.12.2026 10:30:05', '%d.%m.%Y %H:%i:%s')",
                         CDbHelper.ToSqlString(m_db.Factory, dt, CDbValueDateTime.DtFormat.eShortDateTime));

            // The exact format must keep milliseconds: the server reads the literal back as the
            // same DateTime, 7 ms included.
            string sLiteral = CDbHelper.ToSqlString(m_db.Factory, dt.AddMilliseconds(7), CDbValueDateTime.DtFormat.eShortDateTimeExact);
            DataTable table = CDbHelper.ReadDataTable(m_db.Factory, "SELECT " + sLiteral + " AS d");
            Assert.Equal(dt.AddMilliseconds(7), (DateTime)table.Rows[0][0]);
        }

        [Fact]
        public void CDbCommand_ForwardsToTheProviderCommandAndTracesFailures()
        {
            // CDbCommand wraps the factory's command. Parameters, timeout and connection are those
            // of the inner command, whose connection the caller must open.
            CDbCommand command = new CDbCommand(m_db.Factory.CreateCommand("SELECT name FROM h_item WHERE id = @id"));
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@id";
            parameter.Value = 3;
            command.Parameters.Add(parameter);
            command.CommandTimeout = 7;
            Assert.Equal(7, command.DbCommand.CommandTimeout);
            command.Connection.Open();
            Assert.Equal("ink", command.ExecuteScalar());
            using (DbDataReader reader = command.ExecuteReader())
            {
                Assert.True(reader.Read());
                Assert.Equal("ink", reader.GetString(0));
            }

            // Ids 1 and 2 match id < 3, so two rows change.
            command.CommandText = "UPDATE h_item SET name = 'x' WHERE id < 3";
            Assert.Equal(2, command.ExecuteNonQuery());

            using (TraceCapture trace = new TraceCapture())
            {
                // On failure the wrapper returns 0, null or a null reader instead of throwing, and
                // it traces the SQL together with the server's message.
                command.CommandText = "DELETE FROM h_absent";
                Assert.Equal(0, command.ExecuteNonQuery());
                Assert.Null(command.ExecuteScalar());
                Assert.Null(command.ExecuteReader());
                Assert.Null(command.ExecuteReader(CommandBehavior.SingleRow));
                Assert.Contains("SQL: DELETE FROM h_absent", trace.Text);
                Assert.Contains("h_absent' doesn't exist", trace.Text);
            }
            // Called through a DbCommand reference, ExecuteReader throws; the null on failure
            // comes only from CDbCommand's own overloads.
            Assert.ThrowsAny<DbException>(() => ((DbCommand)command).ExecuteReader());
            command.Connection.Close();

            // Disposing the wrapper disposes the inner command, which raises its Disposed event.
            bool bDisposed = false;
            command.DbCommand.Disposed += delegate { bDisposed = true; };
            using (DbCommand disposable = command)
            {
            }
            Assert.True(bDisposed);
        }

        [Fact]
        public void Failures_ReachTheTraceListenersWithTheirSql()
        {
            // ExecuteNonQuery, ReadDataTable and InitCodeTableCache each trace the statement after
            // "SQL: " along with the server's message.
            using (TraceCapture trace = new TraceCapture())
            {
                Assert.False(CDbHelper.ExecuteNonQuery(m_db.Factory, "UPDATE h_gone SET a = 1"));
                Assert.Null(CDbHelper.ReadDataTable(m_db.Factory, "SELECT b FROM h_gone"));
                Assert.False(new CodeTableCache.CCodeTableCache().InitCodeTableCache(m_db.Factory, "gone", "SELECT c FROM h_gone"));

                string sText = trace.Text;
                Assert.Contains("SQL: UPDATE h_gone SET a = 1", sText);
                Assert.Contains("SQL: SELECT b FROM h_gone", sText);
                Assert.Contains("SQL: SELECT c FROM h_gone", sText);
                Assert.Contains("h_gone' doesn't exist", sText);
            }
        }
    }
}
