using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Diagnostics;
using System.Data.Odbc;
using System.Security.Principal;

using Allador.Diagnostics;

namespace Allador.Data.Common
{
    /// <summary>
    ///  Factory and helper class for database object.
    /// </summary>
    public class CDbObjectFactory
    {
        /// <summary>
        /// Available database providers.
        /// </summary>
        public enum DataProviderClass
        {
            /// <summary>
            /// Not initialized.
            /// </summary>
            eNone,
            /// <summary>
            /// Represent SQL Server provider, System.Data.SqlClient
            /// </summary>
            eNativeSqlServer,
            /// <summary>
            /// OLE DB provider, System.Data.OleDb.
            /// </summary>
            eOleDb,
            /// <summary>
            /// ODBC provider, System.Data.Odbc.
            /// </summary>
            eOdbc,
            /// <summary>
            /// Oracle provider (ODP.NET).
            /// </summary>
            eOracleOdpDotNetManaged,
            /// <summary>
            /// MySQL provider (MySql.Data.MySqlClient, Connector/NET).
            /// </summary>
            eMySqlConnectorNet,
            /// <summary>
            /// IBM Data Server Provider for .NET (IBM.Data.DB2).
            /// </summary>
            eDb2DataServerDotNet
        }

        /// <summary>
        /// Available database products.
        /// </summary>
        public enum DatabaseProduct
        {
            /// <summary>
            /// Not initialized.
            /// </summary>
            eNone,
            /// <summary>
            /// Oracle.
            /// </summary>
            eOracle,
            /// <summary>
            /// Microsoft SQL Server.
            /// </summary>
            eSqlServer,
            /// <summary>
            /// Microsoft Access.
            /// </summary>
            eMsAccess,
            /// <summary>
            /// MySQL.
            /// </summary>
            eMySql,
            /// <summary>
            /// IBM DB2.
            /// </summary>
            eDb2
        }
        /// <summary>
        /// Get the database specific keyword for an abstracted database keyword.
        /// </summary>
        static public string GetDbKeyword(DbKeyword eKeyword, DatabaseProduct eDatabase)
        {
            // Linear scan over c_DbKeywords; the first entry whose keyword and product both match
            // wins, so a duplicate pair later in the table is never reached.
            foreach (KeywordDescriptor keyword in c_DbKeywords)
            {
                if (keyword.m_eKeyword == eKeyword && keyword.m_eDatabase == eDatabase)
                    return keyword.m_sKeyword;
            }
            // No entry for the pair (for example eMsAccess or eNone, which the table never lists)
            // is traced rather than thrown, so callers get an empty string and must check for it
            // before building SQL.
            CTrace.TraceException("CDbObjectFactory.GetDbKeyword()", 
                                  String.Format(Properties.Resources.IDS_UNKNOWN_KEYWORD,
                                                eKeyword.ToString(), eDatabase.ToString()),
                                  String.Empty);
            // Callers that format this into a statement such as "SELECT {0}" get "SELECT " when
            // the lookup fails, so the failure shows up only when the query runs.
            return String.Empty;
        }
        
        /// <summary>
        /// .Net Data Provider constants for available database.
        /// </summary>
        private class ProviderDescriptor
        {
            /// <summary>
            /// Invariant name used by DbProviderFactories for entries in c_ProviderClasses, or a
            /// lowercase substring matched against the OLE DB Provider keyword for entries in
            /// c_OleDbProviders.
            /// </summary>
            public string m_sProviderName;
            public DataProviderClass m_eProviderClass;
            /// <summary>
            /// eNone here means the product cannot be known from the provider alone, as for the
            /// generic OLE DB and ODBC entries.
            /// </summary>
            public DatabaseProduct m_eDatabase;
            public string m_sDisplayName;

            public ProviderDescriptor(string sProviderName, DataProviderClass eProviderClass,
                                      DatabaseProduct eDatabase, string sDisplayName)
            {
                m_sProviderName = sProviderName;
                m_eProviderClass = eProviderClass;
                m_eDatabase = eDatabase;
                m_sDisplayName = sDisplayName;
            }
        };

        /// <summary>
        /// List of constants for the supported data providers.
        /// </summary>
        static private ProviderDescriptor[] c_ProviderClasses = {
            new ProviderDescriptor("System.Data.SqlClient",
                    DataProviderClass.eNativeSqlServer,
                    DatabaseProduct.eSqlServer,
                    "SQL Server Native Data Provider"),
            new ProviderDescriptor("System.Data.OleDb",
                    DataProviderClass.eOleDb,
                    DatabaseProduct.eNone,
                    "OleDb Data Provider"),
            new ProviderDescriptor("System.Data.Odbc",
                    DataProviderClass.eOdbc,
                    DatabaseProduct.eNone,
                    "ODBC Data Provider"),
            new ProviderDescriptor("Oracle.ManagedDataAccess.Client",
                    DataProviderClass.eOracleOdpDotNetManaged,
                    DatabaseProduct.eOracle,
                    "Oracle Data Provider for .NET, Managed Driver"),
            new ProviderDescriptor("MySql.Data.MySqlClient",
                    DataProviderClass.eMySqlConnectorNet,
                    DatabaseProduct.eMySql,
                    "MySQL Connector/Net"),
            new ProviderDescriptor("IBM.Data.DB2",
                    DataProviderClass.eDb2DataServerDotNet,
                    DatabaseProduct.eDb2,
                    "IBM Data Server Provider for .NET")
        };

        /// <summary>
        /// List of constants for the supported OLE DB providers.
        /// </summary>
        static private ProviderDescriptor[] c_OleDbProviders =
        {
            new ProviderDescriptor("msdaora",
                    DataProviderClass.eOleDb,
                    DatabaseProduct.eOracle,
                    "Microsoft OLE DB Provider for Oracle"),
            new ProviderDescriptor("oraoledb",
                    DataProviderClass.eOleDb,
                    DatabaseProduct.eOracle,
                    "Oracle Provider for OLE DB"),
            new ProviderDescriptor("sqloledb",
                    DataProviderClass.eOleDb,
                    DatabaseProduct.eSqlServer,
                    "Microsoft OLE DB Provider for SQL Server"),
            new ProviderDescriptor("microsoft.jet.oledb",
                    DataProviderClass.eOleDb,
                    DatabaseProduct.eMsAccess,
                    "Microsoft Jet OLE DB Provider"),
            new ProviderDescriptor("microsoft.ace.oledb.12.0", // Version: 12.0
                    DataProviderClass.eOleDb,
                    DatabaseProduct.eMsAccess,
                    "Microsoft Office 12.0 Access Database Engine OLE DB Provider")
        };

        /// <summary>
        /// Available abstracted database keywords.
        /// </summary>
        public enum DbKeyword
        {
            /// <summary>
            /// Include a date/time stamp with the result. INCLUDES TIME COMPONENT.
            /// </summary>
            eCurrentTimestamp,
            /// <summary>
            /// The user of the whole database, not assigned using an association. It reports the NTUser when using Windows Authentication.
            /// </summary>
            eSystemUser,
            /// <summary>
            /// The current user as named by the current connection.
            /// </summary>
            eCurrentUser
        };

        /// <summary>
        /// .Net Keyword constants for available database.
        /// </summary>
        private class KeywordDescriptor
        {
            public DatabaseProduct m_eDatabase;
            public DbKeyword m_eKeyword;
            public string m_sKeyword;

            public KeywordDescriptor(DbKeyword eKeyword, DatabaseProduct eDatabase, string sKeyword)
            {
                m_eDatabase = eDatabase;
                m_sKeyword = sKeyword;
                m_eKeyword = eKeyword;
            }
        };

        /// <summary>
        /// List of constants for the supported abstracted keyword.
        /// </summary>
        static private KeywordDescriptor[] c_DbKeywords =
        {
            new KeywordDescriptor(DbKeyword.eCurrentTimestamp, DatabaseProduct.eSqlServer, "CURRENT_TIMESTAMP"),
            new KeywordDescriptor(DbKeyword.eCurrentTimestamp, DatabaseProduct.eOracle, "SYSDATE"),
            new KeywordDescriptor(DbKeyword.eCurrentTimestamp, DatabaseProduct.eMySql, "CURRENT_TIMESTAMP"),
            new KeywordDescriptor(DbKeyword.eCurrentTimestamp, DatabaseProduct.eDb2, "CURRENT_TIMESTAMP"),

            new KeywordDescriptor(DbKeyword.eSystemUser, DatabaseProduct.eSqlServer, "SYSTEM_USER"),
            new KeywordDescriptor(DbKeyword.eSystemUser, DatabaseProduct.eOracle, "USER"),
            new KeywordDescriptor(DbKeyword.eSystemUser, DatabaseProduct.eMySql, "SYSTEM_USER()"),
            new KeywordDescriptor(DbKeyword.eSystemUser, DatabaseProduct.eDb2, "SYSTEM_USER"),

            new KeywordDescriptor(DbKeyword.eCurrentUser, DatabaseProduct.eSqlServer, "CURRENT_USER"),
            new KeywordDescriptor(DbKeyword.eCurrentUser, DatabaseProduct.eOracle, "USER"),
            new KeywordDescriptor(DbKeyword.eCurrentUser, DatabaseProduct.eMySql, "CURRENT_USER()"),
            new KeywordDescriptor(DbKeyword.eCurrentUser, DatabaseProduct.eDb2, "CURRENT_USER")
        };

        /// <summary>
        /// An enumeration of the supported database authentification methods.
        /// </summary>
        public enum eAuthentificationMethod
        {
            /// <summary>
            /// Invalid authentification method.
            /// </summary>
            eInvalid,
            /// <summary>
            /// Database accout credentials.
            /// </summary>
            eDatabaseAuthentification,
            /// <summary>
            /// Windows Integrated Security.
            /// </summary>
            eWindowsAuthentification
        };

        
        /// <summary>
        /// Both fields stay eNone until one of the Initialize methods opens a test connection, and
        /// every Create* method resolves its factory from m_eProviderClass.
        /// </summary>
        private DataProviderClass   m_eProviderClass   = DataProviderClass.eNone;
        private DatabaseProduct     m_eDatabase        = DatabaseProduct.eNone;

        /// <summary>
        /// Only a connection string that opened successfully is stored here; a failed Initialize
        /// leaves the previous value untouched.
        /// </summary>
        private String m_sConnectionString  = String.Empty;
        private String m_sSystemUserName    = String.Empty;
        private String m_sCurrentUserName   = String.Empty;

        /// <summary>
        /// Set by Initialize and its helpers only; the Create* and Get* members never write it, so
        /// after a successful call it still holds what Initialize cleared or set.
        /// </summary>
        private String m_sLastErrorMessage  = String.Empty;
        /// <summary>
        /// Only filled from SqlException.Number, so it stays 0 for every non-SQL Server failure and
        /// is not reset by the overload that takes a provider name.
        /// </summary>
        private int    m_nLastErrorCode     = 0;

        //////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Registers with DbProviderFactories the three providers that this library is built
        /// against; OleDb by its type name, because its factory instance is null off Windows.
        /// </summary>
        static CDbObjectFactory()
        {
            DbProviderFactories.RegisterFactory("System.Data.SqlClient", SqlClientFactory.Instance);
            DbProviderFactories.RegisterFactory("System.Data.Odbc", OdbcFactory.Instance);
            DbProviderFactories.RegisterFactory("System.Data.OleDb", typeof(OleDbFactory).AssemblyQualifiedName);
        }

        /// <summary>
        /// Public class constructor;
        /// </summary>
        public CDbObjectFactory() { }
        
        /// <summary>
        /// Initialize current instance for the desired database.
        /// </summary>
        /// <param name="eProviderClass">Data provider class.</param>
        /// <param name="sConnectionString">Database connection string.</param>
        /// <returns>True if initialization is successful, false otherwise.</returns>
        public bool Initialize(CDbObjectFactory.DataProviderClass eProviderClass, String sConnectionString)
        {
            // eOdbc is not dispatched here and falls into the invalid-argument branch; ODBC setup
            // goes through InitializeForOdbc, which also needs the product passed in.
            bool bRitorno = false;
            
            // Cleared up front so a failure message or SQL Server error number from an earlier
            // call does not survive into this one.
            m_sLastErrorMessage = String.Empty;
            m_nLastErrorCode    = 0;
            
            if (eProviderClass == DataProviderClass.eNativeSqlServer)
                bRitorno = InitializeForNativeSqlServer(sConnectionString);
            else if(eProviderClass == DataProviderClass.eOleDb)
                bRitorno = InitializeForOleDb(sConnectionString);
            else if(eProviderClass == DataProviderClass.eOracleOdpDotNetManaged)
                bRitorno = InitializeForOracleOdpDotNetManaged(sConnectionString);
            else if(eProviderClass == DataProviderClass.eMySqlConnectorNet)
                bRitorno = InitializeForMySqlConnectorNet(sConnectionString);
            else if (eProviderClass == DataProviderClass.eDb2DataServerDotNet)
                bRitorno = InitializeForDb2DataServerDotNet(sConnectionString);
            else
                m_sLastErrorMessage = String.Format(Properties.Resources.IDS_INVALID_ARGUMENT,
                                                    eProviderClass.ToString());
            
            return bRitorno;
        }

        /// <summary>
        /// Initialize current instance for the desired database.
        /// </summary>
        /// <param name="sProviderClass">Data provider class name (System.Data.SqlClient, System.Data.OleDb, ...).</param>
        /// <param name="sConnectionString">Database connection string.</param>
        /// <returns>True if initialization is successful, false otherwise.</returns>
        public bool Initialize(string sProviderClass, String sConnectionString)
        {
            bool bRitorno = false;
            
            // Names must match an entry in c_ProviderClasses exactly and with the same case, for
            // example "System.Data.SqlClient"; anything else, including null, gives eNone.
            DataProviderClass eProviderClass = GetProviderClassFromName(sProviderClass);
            if (eProviderClass != DataProviderClass.eNone)
                bRitorno = Initialize(eProviderClass, sConnectionString);
            else
                m_sLastErrorMessage = String.Format(Properties.Resources.IDS_UNSUPPORTED_PROVIDER_CLASS,
                                                    sProviderClass);
            
            return bRitorno;
        }
        
        /// <summary>
        /// Internal method for the initialization of an OLE DB CDbQuery object.
        /// </summary>
        /// <param name="sConnectionString">Database connection string.</param>
        /// <returns>True if the initialization is successful, false otherwise.</returns>
        private bool InitializeForOleDb(String sConnectionString)
        {
            bool bRitorno = false;
            
            try
            {
                // A generic builder is used instead of OleDbConnectionStringBuilder so that only
                // the raw keywords are parsed; assigning the string throws ArgumentException on
                // malformed input, which the catch below reports.
                DbConnectionStringBuilder cDbConnectionStr = new DbConnectionStringBuilder();
                cDbConnectionStr.ConnectionString = sConnectionString;
            
                // The Provider keyword is the only way this class learns which product sits behind
                // OLE DB, so a string without it is rejected before any connection attempt.
                if (cDbConnectionStr.ContainsKey("Provider"))
                {
                    // The match is by substring, so "SQLOLEDB.1" or "Microsoft.Jet.OLEDB.4.0" both
                    // resolve because they contain a listed lowercase name.
                    DatabaseProduct eDb = GetDatabaseFromOleDbProvider((string)cDbConnectionStr["Provider"]);
                    
                    if (eDb != DatabaseProduct.eNone)
                    {
                        // Open and close once to prove the string works; state is only committed
                        // after this succeeds, so a bad string never replaces a working one.
                        OleDbConnection dbConn = new OleDbConnection(sConnectionString);
                        dbConn.Open();
                        dbConn.Close();
                        
                        m_sConnectionString = sConnectionString;
                        m_eProviderClass = DataProviderClass.eOleDb;
                        // m_eDatabase has to be set before the two user-name queries because both
                        // choose their SQL dialect from the Database property.
                        m_eDatabase = eDb;
                        // These run real queries through CreateCommand, which needs
                        // m_eProviderClass and m_sConnectionString already assigned above; a query
                        // failure is traced and leaves the name empty without failing
                        // initialization.
                        m_sSystemUserName = GetSystemUserName();
                        m_sCurrentUserName = GetCurrentUserName();
                        
                        bRitorno = true;
                    }
                    else
                        m_sLastErrorMessage = String.Format(Properties.Resources.IDS_UNSUPPORTED_OLEDB_PROVIDER,
                                                            cDbConnectionStr["Provider"]);
                }
                else
                    m_sLastErrorMessage = Properties.Resources.IDS_MISSING_PROVIDER_KEYWORD;
            }
            catch (Exception e)
            {
                m_sLastErrorMessage = e.Message;
            }

            return bRitorno;
        }

        /// <summary>
        /// Internal method for the initialization of a CDbQuery object for Oracle.NET Managed libraries.
        /// </summary>
        /// <param name="sConnectionString">Database connection string.</param>
        /// <returns>True if the initialization is successful, false otherwise.</returns>
        private bool InitializeForOracleOdpDotNetManaged(String sConnectionString)
        {
            bool bRitorno = false;
            
            try
            {
                // Assigning the string to the provider's own builder makes the driver validate the
                // keywords first, so a malformed string fails here with the driver's message
                // before any network attempt; GetFactory throws if the provider is not registered.
                CreateConnectionStringBuilder(CDbObjectFactory.DataProviderClass.eOracleOdpDotNetManaged).ConnectionString = sConnectionString;
                
                // Created through DbProviderFactories, so this assembly has no compile-time
                // reference to the Oracle driver.
                DbConnection dbConn = CreateConnection(CDbObjectFactory.DataProviderClass.eOracleOdpDotNetManaged, sConnectionString);
                dbConn.Open();
                dbConn.Close();
                
                m_sConnectionString = sConnectionString;
                m_eProviderClass = DataProviderClass.eOracleOdpDotNetManaged;
                // Assigned before the user-name lookups, which build "SELECT USER FROM DUAL" from
                // this product value.
                m_eDatabase = DatabaseProduct.eOracle;
                m_sSystemUserName = GetSystemUserName();
                m_sCurrentUserName = GetCurrentUserName();
                
                bRitorno = true;
            }
            catch (Exception e)
            {
                m_sLastErrorMessage = e.Message;
            }

            return bRitorno;
        }
        
        /// <summary>
        /// Internal method for the initialization of a CDbQuery object for SQL Server (Native Data Provider).
        /// </summary>
        /// <param name="sConnectionString">Database connection string.</param>
        /// <returns>True if the initialization is successful, false otherwise.</returns>
        private bool InitializeForNativeSqlServer(String sConnectionString)
        {
            bool bRitorno = false;
            
            try
            {
                // The builder is created only to validate the keywords; it throws
                // ArgumentException for an unknown keyword, which the general catch reports.
                SqlConnectionStringBuilder cDbConnectionStr = new SqlConnectionStringBuilder();
                cDbConnectionStr.ConnectionString = sConnectionString;
                
                SqlConnection dbConn = new SqlConnection(sConnectionString);
                dbConn.Open();
                dbConn.Close();
                
                m_sConnectionString = sConnectionString;
                m_eProviderClass = DataProviderClass.eNativeSqlServer;
                m_eDatabase = DatabaseProduct.eSqlServer;
                m_sSystemUserName = GetSystemUserName();
                m_sCurrentUserName = GetCurrentUserName();
                
                bRitorno = true;
            }
            catch (DbException e)
            {
                // SqlException carries the server error number, kept in LastErrorCode so callers
                // can tell, for example, a login failure from a missing database.
                SqlException dbException = e as SqlException;
                
                if (dbException != null)
                    m_nLastErrorCode = dbException.Number;
                
                m_sLastErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                m_sLastErrorMessage = e.Message;
            }

            return bRitorno;
        }
        
        /// <summary>
        /// Internal method for the initialization of a CDbQuery object for MySQL (MySql.Data.MySqlClient).
        /// </summary>
        /// <param name="sConnectionString">Database connection string.</param>
        /// <returns>True if the initialization is successful, false otherwise.</returns>
        private bool InitializeForMySqlConnectorNet(String sConnectionString)
        {
            bool bRitorno = false;
            
            try
            {
                // Same pre-validation as for Oracle: the MySQL builder rejects unknown keywords
                // before a connection is tried.
                CreateConnectionStringBuilder(CDbObjectFactory.DataProviderClass.eMySqlConnectorNet).ConnectionString = sConnectionString;
                
                DbConnection dbConn = CreateConnection(CDbObjectFactory.DataProviderClass.eMySqlConnectorNet, sConnectionString);
                dbConn.Open();
                dbConn.Close();

                m_sConnectionString = sConnectionString;
                m_eProviderClass = DataProviderClass.eMySqlConnectorNet;
                m_eDatabase = DatabaseProduct.eMySql;
                m_sSystemUserName = GetSystemUserName();
                m_sCurrentUserName = GetCurrentUserName();

                bRitorno = true;
            }
            catch (DbException e)
            {
                // A MySQL driver exception is not a SqlException, so this cast yields null and
                // LastErrorCode stays 0 for this provider.
                SqlException dbException = e as SqlException;

                if (dbException != null)
                    m_nLastErrorCode = dbException.Number;

                m_sLastErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                m_sLastErrorMessage = e.Message;
            }

            return bRitorno;
        }

        /// <summary>
        /// Internal method for the initialization of a CDbQuery object for Db2 (IBM.Data.DB2).
        /// </summary>
        /// <param name="sConnectionString">Database connection string.</param>
        /// <returns>True if the initialization is successful, false otherwise.</returns>
        private bool InitializeForDb2DataServerDotNet(String sConnectionString)
        {
            bool bRitorno = false;

            try
            {
                CreateConnectionStringBuilder(CDbObjectFactory.DataProviderClass.eDb2DataServerDotNet).ConnectionString = sConnectionString;

                DbConnection dbConn = CreateConnection(CDbObjectFactory.DataProviderClass.eDb2DataServerDotNet, sConnectionString);
                dbConn.Open();
                dbConn.Close();

                m_sConnectionString = sConnectionString;
                m_eProviderClass = DataProviderClass.eDb2DataServerDotNet;
                m_eDatabase = DatabaseProduct.eDb2;
                m_sSystemUserName = GetSystemUserName();
                m_sCurrentUserName = GetCurrentUserName();

                bRitorno = true;
            }
            catch (DbException e)
            {
                // As with MySQL, a DB2 driver exception is not a SqlException, so only the message
                // is kept.
                SqlException dbException = e as SqlException;

                if (dbException != null)
                    m_nLastErrorCode = dbException.Number;

                m_sLastErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                m_sLastErrorMessage = e.Message;
            }

            return bRitorno;
        }

        /// <summary>
        /// Initialize current instance for the desired database via ODBC.
        /// </summary>
        /// <param name="sConnectionString">ODBC Connection string.</param>
        /// <returns>True if initialization is successful, false otherwise.</returns>
        public bool InitializeForOdbc(String sConnectionString, DatabaseProduct eDatabase)
        {
            // The caller supplies the product because an ODBC string does not name it; the value
            // is trusted and used as given, including eNone.
            bool bRitorno = false;

            try
            {
                OdbcConnectionStringBuilder cDbConnectionStr = new OdbcConnectionStringBuilder();
                // Assigning parses the string, so malformed input throws here and is reported
                // through the catch.
                cDbConnectionStr.ConnectionString = sConnectionString;

                OdbcConnection dbConn = new OdbcConnection(sConnectionString);
                dbConn.Open();
                dbConn.Close();

                m_sConnectionString = sConnectionString;
                m_eProviderClass = DataProviderClass.eOdbc;
                // Unlike the other paths, the user names are not queried here, so SystemUserName
                // and CurrentUserName keep whatever they held before unless set through their
                // setters.
                m_eDatabase = eDatabase;
                bRitorno = true;
            }
            catch (Exception e)
            {
                m_sLastErrorMessage = e.Message;
            }

            return bRitorno;
        }

        //////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Get the database product corrisponding to a specific OLE DB 4.0 provider.
        /// </summary>
        /// <param name="sOleDbProvider">The name of the provider.</param>
        /// <returns>The database product if provider is supported. DatabaseProduct.eNone otherwise.</returns>
        static public DatabaseProduct GetDatabaseFromOleDbProvider(String sOleDbProvider)
        {
            // Lowercased because the table holds lowercase names and Contains is case-sensitive; a
            // null argument throws NullReferenceException here.
            sOleDbProvider = sOleDbProvider.ToLower();
            // Table order matters: the first entry whose name is contained in the provider string
            // wins.
            foreach (ProviderDescriptor desc in c_OleDbProviders)
            {
                if (sOleDbProvider.Contains(desc.m_sProviderName))
                    return desc.m_eDatabase;
            }
            
            return DatabaseProduct.eNone;
        }

        /// <summary>
        /// Get the provider class enumeration value corresponding to a specific provider name.
        /// </summary>
        /// <param name="sProviderClass">The name of the provider.</param>
        /// <returns>The provider class if provider is supported. DataProviderClass.eNone otherwise.</returns>
        static public DataProviderClass GetProviderClassFromName(string sProviderClass)
        {
            // Exact, case-sensitive comparison against the invariant names.
            foreach (ProviderDescriptor desc in c_ProviderClasses)
            {
                if (sProviderClass == desc.m_sProviderName)
                    return desc.m_eProviderClass;
            }

            return DataProviderClass.eNone;
        }

        /// <summary>
        /// Get the provider name corresponding to a specific provider class.
        /// </summary>
        /// <param name="eProviderClass">The provider class.</param>
        /// <returns>The provider name if provider is supported. Properties.Resources.IDS_UNKNOWN_PROVIDER_CLASS otherwise.</returns>
        static public string GetProviderNameFromClass(DataProviderClass eProviderClass)
        {
            foreach (ProviderDescriptor desc in c_ProviderClasses)
            {
                if (eProviderClass == desc.m_eProviderClass)
                    return desc.m_sProviderName;
            }

            // The fallback is a resource message rather than null or empty, so passing the result
            // to DbProviderFactories.GetFactory throws instead of silently succeeding.
            return Properties.Resources.IDS_UNKNOWN_PROVIDER_CLASS;
        }

        /// <summary>
        /// Get the provider display name corresponding to a specific provider class.
        /// </summary>
        /// <param name="eProviderClass">The provider class.</param>
        /// <returns>The provider display name if provider is supported. Properties.Resources.IDS_UNKNOWN_PROVIDER_CLASS otherwise.</returns>
        static public string GetProviderDisplayNameFromClass(DataProviderClass eProviderClass)
        {
            foreach (ProviderDescriptor desc in c_ProviderClasses)
            {
                if (eProviderClass == desc.m_eProviderClass)
                    return desc.m_sDisplayName;
            }

            return Properties.Resources.IDS_UNKNOWN_PROVIDER_CLASS;
        }

        /// <summary>
        /// Get the provider display name corresponding to a specific provider name.
        /// </summary>
        /// <param name="sProvider">The provider name.</param>
        /// <returns>The provider display name if provider is supported. Properties.Resources.IDS_UNKNOWN_PROVIDER_CLASS otherwise.</returns>
        static public string GetProviderDisplayNameFromName(string sProvider)
        {
            foreach (ProviderDescriptor desc in c_ProviderClasses)
            {
                if (sProvider == desc.m_sProviderName)
                    return desc.m_sDisplayName;
            }

            return Properties.Resources.IDS_UNKNOWN_PROVIDER_CLASS;
        }

        //////////////////////////////////////////////////////////////////////
        /// <summary>
        /// The brand, affected by the type of provider class.
        /// </summary>
        public DatabaseProduct Database
        {
            get { return this.m_eDatabase; }
        }

        /// <summary>
        /// The data provider class used for the database connection.
        /// </summary>
        public DataProviderClass ProviderClass
        {
            get { return this.m_eProviderClass; }
        }

        /// <summary>
        /// The data provider class used for the database connection.
        /// </summary>
        public string ProviderClassName
        {
            // Before initialization ProviderClass is eNone, which has no table entry, so this
            // returns the unknown-provider message.
            get { return GetProviderNameFromClass(this.ProviderClass); }
        }
        
        /// <summary>
        /// The database connection string.
        /// </summary>
        public String ConnectionString
        {
            get { return this.m_sConnectionString; }
        }

        /// <summary>
        /// Computed from the stored connection string on every read.
        /// </summary>
        public eAuthentificationMethod AuthentificationMethod
        {
            get { return GetAuthentificationMethod(); }
        }

        /// <summary>
        /// The user of the whole database, not assigned using an association.
        /// It reports the NTUser when using Windows Authentication.
        /// </summary>
        public string SystemUserName
        {
            get { return m_sSystemUserName; }
            // Writable so a caller can supply the names on paths that do not query them, such as
            // ODBC.
            set { m_sSystemUserName = value; }
        }

        /// <summary>
        /// The current user as named by the current connection.
        /// </summary>
        public string CurrentUserName
        {
            get { return m_sCurrentUserName; }
            set { m_sCurrentUserName = value; }
        }

        /// <summary>
        /// The database user name if any.
        /// </summary>
        public String Username
        {
            get { return GetUsername(); }
        }
        
        /// <summary>
        /// Get the password for the connection string if any.
        /// </summary>
        public String Password
        {
            get { return GetPassword(); }
        }

        /// <summary>
        /// Get the datasource from the connection string if any.
        /// </summary>
        public string Datasource
        {
            get { return GetDatasource(); }
        }

        /// <summary>
        /// Get the database name from the connection string if any.
        /// </summary>
        public string InitialCatalog
        {
            get { return GetInitialCatalog(); }
        }
        
        /// <summary>
        /// Error message for the last executed database operation.
        /// </summary>
        public String LastErrorMessage
        {
            get { return this.m_sLastErrorMessage; }
        }

        /// <summary>
        /// An export error code for the type of database.
        /// </summary>
        public int LastErrorCode
        {
            get { return this.m_nLastErrorCode; }
        }

        //////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Create and initialize a connection string builder for the specific data provider.
        /// </summary>
        /// <returns>An object derived from DbConnectionStringBuilder.</returns>
        public DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return CreateConnectionStringBuilder(m_eProviderClass);
        }

        /// <summary>
        /// Create and initialize a connection string builder for the specific data provider.
        /// </summary>
        /// <returns>An object derived from DbConnectionStringBuilder.</returns>
        public DbConnectionStringBuilder CreateConnectionStringBuilder(DataProviderClass eProviderClass)
        {
            return DbProviderFactories.GetFactory(GetProviderNameFromClass(eProviderClass)).CreateConnectionStringBuilder();
        }

        /// <summary>
        /// Create a specific data provider connection.
        /// </summary>
        /// <returns>An object derived from DbConnection.</returns>
        public DbConnection CreateConnection()
        {
            return CreateConnection(m_eProviderClass, m_sConnectionString);
        }

        public virtual DbConnection CreateConnection(DataProviderClass eProviderClass, string sConnectionString)
        {
            // Throws if the provider name is not registered with DbProviderFactories, including
            // eNone before initialization; the connection is returned closed and its disposal
            // belongs to the caller.
            DbConnection connection = DbProviderFactories.GetFactory(GetProviderNameFromClass(eProviderClass)).CreateConnection();
            connection.ConnectionString = sConnectionString;
            return connection;
        }

        /// <summary>
        /// Create a specific data provider command.
        /// </summary>
        /// <returns>An object derived from DbCommand.</returns>
        public DbCommand CreateCommand(string sCommand)
        {
            // Each call creates a new, unopened connection owned by the returned command; the
            // caller has to open it and close or dispose it.
            DbConnection connection = CreateConnection();
            return CreateCommand(connection, sCommand);
        }

        /// <summary>
        /// Create a specific data provider command.
        /// </summary>
        /// <returns>An object derived from DbCommand.</returns>
        public DbCommand CreateCommand(DbConnection dbConnection)
        {
            // The factory comes from the stored provider class, not from the connection passed in,
            // so a connection from another provider gives a mismatched command.
            DbCommand command = DbProviderFactories.GetFactory(GetProviderNameFromClass(m_eProviderClass)).CreateCommand();
            command.Connection = dbConnection;
            return command;
        }

        /// <summary>
        /// Create a specific data provider command.
        /// </summary>
        /// <returns>An object derived from DbCommand.</returns>
        public DbCommand CreateCommand(DbConnection dbConnection, string sCommand)
        {
            DbCommand command = CreateCommand(dbConnection);
            command.CommandText = sCommand;
            return command;
        }

        /// <summary>
        /// Create a specific data provider data adapter.
        /// </summary>
        /// <returns>An object derived from DbDataAdapter.</returns>
        public DbDataAdapter CreateDataAdapter()
        {
            return DbProviderFactories.GetFactory(GetProviderNameFromClass(m_eProviderClass)).CreateDataAdapter();
        }

        /// <summary>
        /// Create a specific data provider data adapter.
        /// </summary>
        /// <returns>An object derived from DbDataAdapter.</returns>
        public DbDataAdapter CreateDataAdapter(DbCommand selectCommand)
        {
            // The adapter gets only a select command; insert, update and delete stay null until
            // assigned.
            DbDataAdapter dataAdapter = CreateDataAdapter();
            dataAdapter.SelectCommand = selectCommand;
            return dataAdapter;
        }

        /// <summary>
        /// Create a specific data provider data adapter.
        /// </summary>
        /// <returns>An object derived from DbDataAdapter.</returns>
        public DbDataAdapter CreateDataAdapter(DbCommand selectCommand, DbCommand insertCommand, DbCommand updateCommand, DbCommand deleteCommand)
        {
            DbDataAdapter dataAdapter = CreateDataAdapter();
            dataAdapter.SelectCommand = selectCommand;
            dataAdapter.InsertCommand = insertCommand;
            dataAdapter.UpdateCommand = updateCommand;
            dataAdapter.DeleteCommand = deleteCommand;
            return dataAdapter;
        }

        /// <summary>
        /// Create a specific data provider data adapter.
        /// </summary>
        /// <returns>An object derived from DbDataAdapter.</returns>
        public DbDataAdapter CreateDataAdapter(string sSelectCommand)
        {
            // The adapter's connection is new and closed; DbDataAdapter.Fill opens and closes a
            // closed connection by itself.
            DbConnection dbConnection = CreateConnection();
            DbCommand selectCommand = CreateCommand(dbConnection, sSelectCommand);
            return CreateDataAdapter(selectCommand);
        }

        /// <summary>
        /// Create a specific data provider parameter.
        /// </summary>
        /// <returns>An object derived from DbParameter.</returns>
        public DbParameter CreateParameter()
        {
            return DbProviderFactories.GetFactory(GetProviderNameFromClass(m_eProviderClass)).CreateParameter();
        }

        /// <summary>
        /// Create a specific data provider parameter.
        /// </summary>
        /// <returns>An object derived from DbParameter.</returns>
        public DbParameter CreateParameter(string sParameterName, DbType dbType, ParameterDirection eDirection)
        {
            DbParameter parameter = CreateParameter();
            parameter.ParameterName = sParameterName;
            // DbType is set on the provider's own parameter type, which maps it to its native
            // type.
            parameter.DbType = dbType;
            parameter.Direction = eDirection;

            return parameter;
        }

        //////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Update the password in connection string.
        /// </summary>
        /// <param name="sPassword">The new password.</param>
        /// <returns>True if the operation successds. False otherwise.</returns>
        public bool UpdatePassword(String sPassword)
        {
            bool bRitorno = false;
            // Before a successful Initialize the string is empty and nothing is changed.
            if (this.m_sConnectionString != String.Empty)
            {
                // The generic builder keeps keywords as written, so only a key named Password is
                // matched; a string that spells it "Pwd" is left unchanged and returns false.
                DbConnectionStringBuilder dbConnString = new DbConnectionStringBuilder();
                dbConnString.ConnectionString = this.m_sConnectionString;

                if (dbConnString.ContainsKey("Password"))
                {
                    dbConnString["Password"] = sPassword;
                    // Rebuilding from the builder can change quoting and spacing of the rest of
                    // the string, but the stored connection is not reopened or checked here.
                    this.m_sConnectionString = dbConnString.ConnectionString;
                    bRitorno = true;
                }
            }

            return bRitorno;
        }
        
        //////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Get the authentification method for the connection string if any.
        /// </summary>
        /// <returns>An eAuthentificationMethod enum value.</returns>
        private eAuthentificationMethod GetAuthentificationMethod()
        {
            // Defaults to database authentication whenever Integrated Security is absent,
            // including for an empty connection string.
            eAuthentificationMethod eRitorno = eAuthentificationMethod.eDatabaseAuthentification;

            DbConnectionStringBuilder dbConnString = new DbConnectionStringBuilder();
            dbConnString.ConnectionString = m_sConnectionString;

            // "Integrated Security=false" or "=no" keeps database authentication.
            String sIntegratedSecurity = dbConnString.ContainsKey("Integrated Security") ? dbConnString["Integrated Security"].ToString().Trim().ToLower() : "false";
            if (sIntegratedSecurity != "false" && sIntegratedSecurity != "no")
                eRitorno = eAuthentificationMethod.eWindowsAuthentification;

            return eRitorno;
        }

        /// <summary>
        /// Retrieve the database user name if any.
        /// </summary>
        /// <returns>The database user name if any or String.Empty otherwise.</returns>
        private String GetUsername()
        {
            String sRitorno = String.Empty;
            if (m_sConnectionString != String.Empty)
            {
                DbConnectionStringBuilder dbConnString = new DbConnectionStringBuilder();
                dbConnString.ConnectionString = m_sConnectionString;

                // With Windows authentication, the current Windows identity is returned even if a
                // User ID is also in the string.
                if (GetAuthentificationMethod() == eAuthentificationMethod.eWindowsAuthentification)
                    sRitorno = WindowsIdentity.GetCurrent().Name;
                else if (dbConnString.ContainsKey("User ID"))
                    sRitorno = (string)dbConnString["User ID"];
            }
            
            return sRitorno;
        }

        /// <summary>
        /// Retrieve the password for the connection string if any.
        /// </summary>
        /// <returns>The password for the connection string or String.Empty.</returns>
        private String GetPassword()
        {
            String sRitorno = String.Empty;
            if (m_sConnectionString != String.Empty)
            {
                DbConnectionStringBuilder dbConnString = new DbConnectionStringBuilder();
                dbConnString.ConnectionString = m_sConnectionString;

                if (dbConnString.ContainsKey("Password"))
                    sRitorno = (string)dbConnString["Password"];
            }

            return sRitorno;
        }

        /// <summary>
        /// Retrieve the datasource for the connection string if any.
        /// </summary>
        /// <returns>The datasource for the connection string or String.Empty.</returns>
        private string GetDatasource()
        {
            string sRitorno = String.Empty;
            if (m_sConnectionString != String.Empty)
            {
                DbConnectionStringBuilder dbConnString = new DbConnectionStringBuilder();
                dbConnString.ConnectionString = m_sConnectionString;

                // The key must be spelled "Data Source"; aliases such as "Server" are not
                // recognized by the generic builder and give an empty result.
                if (dbConnString.ContainsKey("Data Source"))
                    sRitorno = (string)dbConnString["Data Source"];
            }

            return sRitorno;
        }

        /// <summary>
        /// Retrieve the database name for the connection string if any.
        /// </summary>
        /// <returns>The database name for the connection string or String.Empty.</returns>
        private string GetInitialCatalog()
        {
            string sRitorno = String.Empty;
            if (m_sConnectionString != String.Empty)
            {
                DbConnectionStringBuilder dbConnString = new DbConnectionStringBuilder();
                dbConnString.ConnectionString = m_sConnectionString;

                // Likewise only "Initial Catalog" is matched; a string using "Database" returns
                // empty.
                if (dbConnString.ContainsKey("Initial Catalog"))
                    sRitorno = (string)dbConnString["Initial Catalog"];
            }

            return sRitorno;
        }
        
        //////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Retrieve the current user name for the database connection.
        /// </summary>
        /// <returns>The current user name namec by the current connection.</returns>
        private String GetCurrentUserName()
        {
            String sRitorno = String.Empty;
            String sResult = String.Empty;
            String sSelectCommand = String.Empty;

            // SQL Server and MySQL accept a SELECT without a FROM clause; Oracle needs DUAL and
            // DB2 needs sysibm.sysdummy1.
            if (Database == DatabaseProduct.eSqlServer || Database == DatabaseProduct.eMySql)
                sSelectCommand = String.Format("SELECT {0}",
                                               GetDbKeyword(DbKeyword.eCurrentUser, Database));
            else if (Database == DatabaseProduct.eOracle)
                sSelectCommand = String.Format("SELECT {0} FROM DUAL",
                                               GetDbKeyword(DbKeyword.eCurrentUser, Database));
            else if (Database == DatabaseProduct.eDb2)
                sSelectCommand = String.Format("SELECT {0} FROM sysibm.sysdummy1;",
                                               GetDbKeyword(DbKeyword.eCurrentUser, Database));
            else if (Database == DatabaseProduct.eMsAccess)
                return "ACCESS";
            else
                throw new NotSupportedException();
            
            // On a failed query the error is only traced and an empty name is returned.
            if (ExecuteScalar(sSelectCommand, ref sResult))
                sRitorno = sResult;
            
            return sRitorno;                                           
        }

        /// <summary>
        /// Retrieve the system user name for the database connection.
        /// </summary>
        /// <returns>The user of the whole database, not assigned using an association.</returns>
        private String GetSystemUserName()
        {
            String sRitorno = String.Empty;
            String sResult = String.Empty;
            String sSelectCommand = String.Empty;

            // Same dialect choice as GetCurrentUserName, but using the system-user keyword, for
            // example "SELECT SYSTEM_USER()" on MySQL.
            if (Database == DatabaseProduct.eSqlServer || Database == DatabaseProduct.eMySql)
                sSelectCommand = String.Format("SELECT {0}",
                                               GetDbKeyword(DbKeyword.eSystemUser, Database));
            else if (Database == DatabaseProduct.eOracle)
                sSelectCommand = String.Format("SELECT {0} FROM DUAL",
                                               GetDbKeyword(DbKeyword.eSystemUser, Database));
            else if (Database == DatabaseProduct.eDb2)
                sSelectCommand = String.Format("SELECT {0} FROM sysibm.sysdummy1;",
                                               GetDbKeyword(DbKeyword.eSystemUser, Database));
            else if (Database == DatabaseProduct.eMsAccess)
                return "ACCESS";
            else
                throw new NotSupportedException();
            
            if (ExecuteScalar(sSelectCommand, ref sResult))
                sRitorno = sResult;
            
            return sRitorno;           
        }

        /// <summary>
        /// Execute a select command returning a single result.
        /// </summary>
        /// <param name="sSelectCommand">Provider SQL dialect string representing a select statement.</param>
        /// <param name="sResult">Database operation result.</param>
        /// <returns>True if the operation was successful, false otherwise.</returns>
        private bool ExecuteScalar(string sSelectCommand, ref string sResult)
        {
            bool bRitorno = false;
            DbCommand cDbCommand = null;

            try
            {
                // The command owns a new connection, so each call opens and closes its own
                // connection; the finally block closes it on every path.
                cDbCommand = CreateCommand(sSelectCommand);
                cDbCommand.Connection.Open();
                object objResult = cDbCommand.ExecuteScalar();

                // NULL results from the database come back as DBNull and are mapped to an empty
                // string, so a true return with an empty result is possible.
                if (objResult != null && objResult != DBNull.Value)
                    sResult = Convert.ToString(objResult);
                else
                    sResult = String.Empty;

                bRitorno = true;
            }
            catch (DbException e)
            {
                // Database errors are traced with the SQL text; no exception reaches the caller,
                // who sees only the false return.
                CTrace.TraceException(e.StackTrace, e.Message, cDbCommand == null ? "" : cDbCommand.CommandText);
            }
            catch (Exception e)
            {
                CTrace.TraceException(e.StackTrace, e.Message, String.Empty);
            }
            finally
            {
                // Connection can be null only if creating the command failed part way; Close on an
                // already closed connection does nothing.
                if (cDbCommand != null && cDbCommand.Connection != null)
                    cDbCommand.Connection.Close();
            }

            return bRitorno;
        }
    }
}
