/*
 * Integration tests for the code table cache manager, the database check runner and the role
 * permission helpers, all run against the database behind DatabaseFixture. Each test first
 * rebuilds the c_color table, so every fact starts from the same three rows. The permission test
 * swaps the static permission implementation and restores it in a finally block, because that
 * state outlives the test.
 */
using System;
using System.Collections.Specialized;
using Allador.Data.Common.CodeTableCache;
using Xunit;

namespace Allador.Data.Common.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection do not run in parallel with each other, which matters
    /// because every test drops and recreates c_color.
    /// </summary>
    [Collection("Database")]
    public class CodeTableAndCheckTests
    {
        private readonly DatabaseFixture m_db;

        public CodeTableAndCheckTests(DatabaseFixture db)
        {
            m_db = db;
            // xUnit creates a new instance for each fact, so this drop and create runs before
            // every test.
            m_db.Execute("DROP TABLE IF EXISTS c_color",
                         "CREATE TABLE c_color (code VARCHAR(10) PRIMARY KEY, val INT NOT NULL, label VARCHAR(20) NOT NULL)");
            // "grn" and "lime" share value 2 and label "Green", so the reverse lookups below have
            // two candidate rows.
            m_db.Insert("c_color", new object[] { "red", 1, "Red" }, new object[] { "grn", 2, "Green" }, new object[] { "lime", 2, "Green" });
        }

        [Fact]
        public void CodeTableCacheManager_LoadsTablesAndLooksUpCodes()
        {
            CCodeTableCacheManager manager = new CCodeTableCacheManager();
            Assert.True(manager.AddCodeTableCache(m_db.Factory, "Color", "SELECT code, val, label FROM c_color ORDER BY code"));
            // c_size is never created here, so adding this cache fails and Count stays at 1.
            Assert.False(manager.AddCodeTableCache(m_db.Factory, "size", "SELECT code FROM c_size"));
            Assert.Equal(1, manager.Count);

            int nValue = 0;
            string sText = null;
            Assert.True(manager.GetValueByKey("COLOR", "red", ref nValue));
            Assert.Equal(1, nValue);
            Assert.True(manager.GetValueByLabel("color", "Green", ref nValue));
            Assert.Equal(2, nValue);
            // Value 2 matches both "grn" and "lime". The expected key is "grn", which comes first
            // under the query's ORDER BY code.
            Assert.True(manager.GetKeyByValue("color", 2, ref sText));
            Assert.Equal("grn", sText);
            Assert.True(manager.GetLabelByKey("color", "lime", ref sText));
            Assert.Equal("Green", sText);
            Assert.True(manager.GetLabelByValue("color", 1, ref sText));
            Assert.Equal("Red", sText);
            Assert.True(manager.GetValueAndLabelByKey("color", "grn", ref nValue, ref sText));
            Assert.Equal((2, "Green"), (nValue, sText));
            Assert.False(manager.GetValueByKey("color", "blue", ref nValue));
            Assert.False(manager.GetLabelByValue("color", 7, ref sText));
            Assert.Equal("'grn', 'lime', 'red'", manager.GetCodeList("color"));
            int? nInList = null;
            Assert.True(CDbHelper.ExecuteScalar(m_db.Factory, "SELECT COUNT(*) FROM c_color WHERE code IN (" + manager.GetCodeList("color") + ")", ref nInList));
            Assert.Equal(3, nInList);
            Assert.Equal(3, manager.GetCodetableCache("color").GetCodeTableEntries().Count);

            int nCaches = 0;
            foreach (CCodeTableCache cache in manager)
                nCaches += cache.CodeTableName == "color" ? 1 : 0;
            Assert.Equal(1, nCaches);
            // Both loops walk the same manager. With one cache the inner body runs once, which
            // raises nCaches from 1 to 2.
            foreach (CCodeTableCache cache in manager)
                foreach (CCodeTableCache inner in manager)
                    nCaches++;
            Assert.Equal(2, nCaches);

            ArgumentException error = Assert.Throws<ArgumentException>(() => manager.GetLabelByKey("size", "xl", ref sText));
            Assert.Equal("Unknown code table: size", error.Message);
            // After clearing, even the registered "color" table is unknown and throws.
            manager.ClearCodetableCaches();
            Assert.Throws<ArgumentException>(() => manager.GetCodeList("color"));
        }

        [Fact]
        public void DbTest_ReportsConnectionTablesAndSequences()
        {
            CDbTest test = new CDbTest();
            TableDescriptor present = new TableDescriptor("c_color", "code");
            TableDescriptor missing = new TableDescriptor("c_missing", "id");
            test.AddTableDescriptor(present);
            // The run returns false even though the connection and table steps pass, because the
            // sequence step reports ERROR. Each line joins a step name and its status with no
            // separator.
            Assert.False(test.RunTest("MySql.Data.MySqlClient", DatabaseFixture.MySqlConnectionString));
            Assert.Equal("Database connectionOK\nDetect database tablesOK\nDetect database sequencesERROR\n", test.Message);
            Assert.True(present.m_bTestOk);

            test.AddTableDescriptor(missing);
            // One missing table turns the whole tables step to ERROR and sets that descriptor's
            // m_bTestOk to false.
            Assert.False(test.RunTest("MySql.Data.MySqlClient", DatabaseFixture.MySqlConnectionString));
            Assert.Equal("Database connectionOK\nDetect database tablesERROR\nDetect database sequencesERROR\n", test.Message);
            Assert.False(missing.m_bTestOk);

            // An unknown provider stops the run after the connection step, and the message names
            // the provider.
            Assert.False(test.RunTest("Oracle.DataAccess.Client", DatabaseFixture.MySqlConnectionString));
            Assert.Equal("Database connectionERROR: Unsupported or unknown database provider class: 'Oracle.DataAccess.Client'\n", test.Message);

            CDbTest oneConnection = new CDbTest();
            TableDescriptor afterMissing = new TableDescriptor("c_color", "code");
            oneConnection.AddTableDescriptor(missing);
            oneConnection.AddTableDescriptor(afterMissing);
            // With the fixture's OneConnectionString, the failed check on the missing table still
            // lets the later descriptor pass.
            Assert.False(oneConnection.RunTest("MySql.Data.MySqlClient", DatabaseFixture.OneConnectionString));
            Assert.True(afterMissing.m_bTestOk);
        }

        /// <summary>
        /// Always returning true makes the swapped implementation visible in the asserts below.
        /// </summary>
        private class TAlwaysMember : CDbPermissionsImpl
        {
            public override bool IsRoleMember(string sUsername, string sRolename, CDbObjectFactory dbObjectFactory)
            {
                return true;
            }
        }

        [Fact]
        public void Permissions_AreSqlServerAndOracleOnlyAndTheImplementationCanBeSwapped()
        {
            // Against the MySQL factory every call returns false or an empty result, and a trace
            // message reports the adaptor as unsupported.
            using (TraceCapture trace = new TraceCapture())
            {
                Assert.False(CDbPermissions.IsRoleMember("allador", "reader", m_db.Factory));
                Assert.False(CDbPermissions.IsRoleMember("reader", m_db.Factory));
                Assert.Empty(CDbPermissions.GetUserRoles(m_db.Factory));
                Assert.False(CDbPermissions.HasObjectPermission("c_color", "SELECT", m_db.Factory));
                Assert.False(CDbPermissions.GrantRole("allador", "reader", m_db.Factory));
                Assert.False(CDbPermissions.RevokeRole("allador", "reader", m_db.Factory));
                Assert.Contains("is not a supported database adaptor.", trace.Text);
            }
            CDbObjectFactory oneConnection = DatabaseFixture.OneConnectionFactory();
            int? nColors = null;
            // The failed permission check must leave the one-connection factory usable for the
            // scalar query that follows.
            Assert.False(CDbPermissions.HasObjectPermission("c_color", "SELECT", oneConnection));
            Assert.True(CDbHelper.ExecuteScalar(oneConnection, "SELECT COUNT(*) FROM c_color", ref nColors));
            // A factory with no username is rejected with an ArgumentException.
            Assert.Equal("Username cannot be empty.",
                         Assert.Throws<ArgumentException>(() => CDbPermissions.GetUserRoles(new CDbObjectFactory())).Message);

            CDbPermissionsImpl standard = CDbPermissions.Instance;
            try
            {
                CDbPermissions.SetDbPermissionImpl(new TAlwaysMember());
                Assert.True(CDbPermissions.IsRoleMember("anyone", "admin", m_db.Factory));
                Assert.True(CDbPermissions.IsRoleMember("admin", m_db.Factory));
            }
            finally
            {
                CDbPermissions.SetDbPermissionImpl(null);
            }
            Assert.NotSame(standard, CDbPermissions.Instance);
            Assert.False(CDbPermissions.IsRoleMember("anyone", "admin", m_db.Factory));
        }
    }
}
