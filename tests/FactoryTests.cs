/*
 * Checks how CDbObjectFactory is set up and what it reports. Covered are: initialization by
 * provider name or class against the local MariaDB; the messages of refused providers; a failed
 * initialization that leaves an earlier working one in place; ODBC through InitializeForOdbc; the
 * provider objects the factory creates; static name and keyword lookups that need no server; and
 * the connection-string fields it reads back. Most tests build their own factory, so failed
 * Initialize calls cannot disturb the fixture's shared one.
 */
using System;
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;
using Xunit;
using Factory = Allador.Data.Common.CDbObjectFactory;

namespace Allador.Data.Common.Tests
{
    /// <summary>
    /// The collection gives access to the fixture's shared, initialized factory, which
    /// CreateMethods uses.
    /// </summary>
    [Collection("Database")]
    public class FactoryTests
    {
        private readonly DatabaseFixture m_db;

        public FactoryTests(DatabaseFixture db)
        {
            m_db = db;
        }

        [Fact]
        public void Initialize_ByName_ConnectsToMariaDbAndReadsTheUserNames()
        {
            Factory factory = new Factory();

            Assert.True(factory.Initialize("MySql.Data.MySqlClient", DatabaseFixture.MySqlConnectionString));
            Assert.Equal(Factory.DatabaseProduct.eMySql, factory.Database);
            Assert.Equal(Factory.DataProviderClass.eMySqlConnectorNet, factory.ProviderClass);
            Assert.Equal("MySql.Data.MySqlClient", factory.ProviderClassName);
            // MariaDB names users as user@host, so both user names start with the login followed
            // by an at sign.
            Assert.StartsWith("allador@", factory.SystemUserName);
            Assert.StartsWith("allador@", factory.CurrentUserName);
            // A successful Initialize leaves LastErrorMessage empty rather than null.
            Assert.Equal(string.Empty, factory.LastErrorMessage);
        }

        [Fact]
        public void Initialize_RefusedProviders_ReturnFalseWithTheirMessage()
        {
            Factory factory = new Factory();

            // An unknown name fails with a message that quotes it.
            Assert.False(factory.Initialize("No.Such.Provider", DatabaseFixture.MySqlConnectionString));
            Assert.Equal("Unsupported or unknown database provider class: 'No.Such.Provider'", factory.LastErrorMessage);

            // Initialize refuses ODBC whether it is named by class or by provider name.
            // InitializeForOdbc, with the product given by the caller, is the way in.
            Assert.False(factory.Initialize(Factory.DataProviderClass.eOdbc, DatabaseFixture.OdbcConnectionString));
            Assert.Equal("The argument 'eOdbc' is not allowed.", factory.LastErrorMessage);
            Assert.False(factory.Initialize("System.Data.Odbc", DatabaseFixture.OdbcConnectionString));
            Assert.Equal("The argument 'eOdbc' is not allowed.", factory.LastErrorMessage);

            // OLE DB needs a Provider key in the connection string to tell the product, and that
            // provider must be one the factory knows.
            Assert.False(factory.Initialize(Factory.DataProviderClass.eOleDb, "Data Source=orders.mdb"));
            Assert.Equal("Missing argument to specify database type.", factory.LastErrorMessage);
            Assert.False(factory.Initialize(Factory.DataProviderClass.eOleDb, "Provider=Foo.Bar;Data Source=orders.mdb"));
            Assert.Equal("Unsupported OLEDB data provider: 'Foo.Bar'", factory.LastErrorMessage);

            // After only failed calls the factory stays uninitialized: it has no product and an
            // empty connection string.
            Assert.Equal(Factory.DatabaseProduct.eNone, factory.Database);
            Assert.Equal(string.Empty, factory.ConnectionString);
        }

        [Fact]
        public void Initialize_UnreachableServers_ReturnFalseAndKeepTheWorkingConnection()
        {
            Factory factory = new Factory();
            Assert.True(factory.Initialize("MySql.Data.MySqlClient", DatabaseFixture.MySqlConnectionString));

            // Port 1 with a two-second timeout makes the SQL Server attempt fail quickly.
            Assert.False(factory.Initialize(Factory.DataProviderClass.eNativeSqlServer, "Data Source=localhost,1;Connect Timeout=2;User ID=sa;Password=x"));
            Assert.NotEqual(string.Empty, factory.LastErrorMessage);

            string sWrongPassword = new MySqlConnectionStringBuilder(DatabaseFixture.MySqlConnectionString) { Password = "wrong" }.ConnectionString;
            // The server's access-denied text reaches LastErrorMessage, while LastErrorCode stays
            // 0.
            Assert.False(factory.Initialize(Factory.DataProviderClass.eMySqlConnectorNet, sWrongPassword));
            Assert.Contains("Access denied", factory.LastErrorMessage);
            Assert.Equal(0, factory.LastErrorCode);

            // Neither failure replaced the settings of the first, successful Initialize.
            Assert.Equal(DatabaseFixture.MySqlConnectionString, factory.ConnectionString);
            Assert.Equal(Factory.DatabaseProduct.eMySql, factory.Database);
        }

        [Fact]
        public void InitializeForOdbc_WithDeclaredProduct_RunsQueriesThroughTheDriver()
        {
            Factory factory = new Factory();

            // An ODBC connection does not reveal the product, so the caller declares eMySql. The
            // scalar query then runs through the driver.
            Assert.True(factory.InitializeForOdbc(DatabaseFixture.OdbcConnectionString, Factory.DatabaseProduct.eMySql), factory.LastErrorMessage);
            Assert.Equal(Factory.DataProviderClass.eOdbc, factory.ProviderClass);
            Assert.Equal(Factory.DatabaseProduct.eMySql, factory.Database);
            int? nResult = null;
            Assert.True(CDbHelper.ExecuteScalar(factory, "SELECT 40 + 2", ref nResult));
            Assert.Equal(42, nResult);

            // An unknown driver makes InitializeForOdbc return false.
            Assert.False(new Factory().InitializeForOdbc("Driver={No Such Driver}", Factory.DatabaseProduct.eMySql));
        }

        [Fact]
        public void CreateMethods_MakeTheProvidersObjects()
        {
            Factory factory = m_db.Factory;

            Assert.IsType<MySqlConnection>(factory.CreateConnection());
            Assert.IsType<MySqlConnectionStringBuilder>(factory.CreateConnectionStringBuilder());
            // Given a class, CreateConnectionStringBuilder builds that class's builder, here SQL
            // Server's, whatever provider the factory itself uses.
            Assert.IsType<System.Data.SqlClient.SqlConnectionStringBuilder>(factory.CreateConnectionStringBuilder(Factory.DataProviderClass.eNativeSqlServer));
            // CreateCommand attaches a new connection of the factory's type and leaves it closed
            // for the caller to open.
            DbCommand command = factory.CreateCommand("SELECT 7");
            Assert.Equal("SELECT 7", command.CommandText);
            Assert.IsType<MySqlConnection>(command.Connection);
            Assert.Equal(ConnectionState.Closed, command.Connection.State);

            DataTable table = new DataTable();
            // The adapter's Fill opens and closes the closed connection by itself.
            factory.CreateDataAdapter("SELECT 1 AS a UNION SELECT 2").Fill(table);
            Assert.Equal(2, table.Rows.Count);

            DbParameter parameter = factory.CreateParameter("@p", DbType.Int32, ParameterDirection.Output);
            Assert.IsType<MySqlParameter>(parameter);
            Assert.Equal(("@p", DbType.Int32, ParameterDirection.Output), (parameter.ParameterName, parameter.DbType, parameter.Direction));

            // A factory that was never initialized throws ArgumentException rather than returning
            // null.
            Assert.Throws<ArgumentException>(() => new Factory().CreateConnection());
        }

        [Fact]
        public void ProviderLookups_NeedNoServer()
        {
            Assert.Equal(Factory.DataProviderClass.eOleDb, Factory.GetProviderClassFromName("System.Data.OleDb"));
            // The provider name lookup is case sensitive, so the lower-case name maps to eNone.
            Assert.Equal(Factory.DataProviderClass.eNone, Factory.GetProviderClassFromName("system.data.oledb"));
            Assert.Equal("IBM.Data.DB2", Factory.GetProviderNameFromClass(Factory.DataProviderClass.eDb2DataServerDotNet));
            // Unknown classes and names yield the text "Unknown provider class" rather than null.
            Assert.Equal("Unknown provider class", Factory.GetProviderNameFromClass(Factory.DataProviderClass.eNone));
            Assert.Equal("MySQL Connector/Net", Factory.GetProviderDisplayNameFromClass(Factory.DataProviderClass.eMySqlConnectorNet));
            Assert.Equal("ODBC Data Provider", Factory.GetProviderDisplayNameFromName("System.Data.Odbc"));
            Assert.Equal("Unknown provider class", Factory.GetProviderDisplayNameFromName("Foo"));

            // The OLE DB provider name, version suffix included, picks the product; MSDASQL gives
            // eNone.
            Assert.Equal(Factory.DatabaseProduct.eSqlServer, Factory.GetDatabaseFromOleDbProvider("SQLOLEDB.1"));
            Assert.Equal(Factory.DatabaseProduct.eOracle, Factory.GetDatabaseFromOleDbProvider("OraOLEDB.Oracle"));
            Assert.Equal(Factory.DatabaseProduct.eMsAccess, Factory.GetDatabaseFromOleDbProvider("Microsoft.ACE.OLEDB.12.0"));
            Assert.Equal(Factory.DatabaseProduct.eNone, Factory.GetDatabaseFromOleDbProvider("MSDASQL"));

            // Each keyword is spelled to suit the given product.
            Assert.Equal("SYSDATE", Factory.GetDbKeyword(Factory.DbKeyword.eCurrentTimestamp, Factory.DatabaseProduct.eOracle));
            Assert.Equal("CURRENT_USER()", Factory.GetDbKeyword(Factory.DbKeyword.eCurrentUser, Factory.DatabaseProduct.eMySql));
            Assert.Equal("SYSTEM_USER", Factory.GetDbKeyword(Factory.DbKeyword.eSystemUser, Factory.DatabaseProduct.eDb2));
            // A keyword with no spelling for the product returns an empty string and writes its
            // complaint to the trace listeners, where TraceCapture collects it.
            using (TraceCapture trace = new TraceCapture())
            {
                Assert.Equal(string.Empty, Factory.GetDbKeyword(Factory.DbKeyword.eCurrentTimestamp, Factory.DatabaseProduct.eMsAccess));
                Assert.Contains("The argument `provider` is not recognized.", trace.Text);
            }
        }

        [Fact]
        public void ConnectionStringReaders_ReadTheStoredString()
        {
            Factory factory = new Factory();
            // Before Initialize, the readers give empty strings and UpdatePassword fails.
            Assert.Equal(string.Empty, factory.Username);
            Assert.False(factory.UpdatePassword("new"));

            Assert.True(factory.Initialize("MySql.Data.MySqlClient", DatabaseFixture.MySqlConnectionString));
            MySqlConnectionStringBuilder expected = new MySqlConnectionStringBuilder(DatabaseFixture.MySqlConnectionString);
            // Each reader must match MySqlConnectionStringBuilder's parse of the same string.
            Assert.Equal(expected.UserID, factory.Username);
            Assert.Equal(expected.Password, factory.Password);
            Assert.Equal(expected.Server, factory.Datasource);
            Assert.Equal(expected.Database, factory.InitialCatalog);
            Assert.Equal(Factory.eAuthentificationMethod.eDatabaseAuthentification, factory.AuthentificationMethod);

            // The semicolon in the new password must not split the stored string: the password
            // reads back whole, and the user ID is kept.
            Assert.True(factory.UpdatePassword("n3w;pw"));
            Assert.Equal("n3w;pw", factory.Password);
            Assert.Equal(expected.UserID, factory.Username);
        }
    }
}
