using System;
using System.Data.Common;
using System.Diagnostics;
using System.Text;
using MySql.Data.MySqlClient;
using Xunit;

namespace Allador.Data.Common.Tests
{
    /// <summary>
    /// The local MariaDB that scripts/db.sh starts, reached the way a calling program does: the
    /// program registers MySql.Data, then initializes a factory from the connection-string setting.
    /// </summary>
    public class DatabaseFixture
    {
        public static readonly string MySqlConnectionString =
            Environment.GetEnvironmentVariable("ALLADOR_MYSQL_CS")
            ?? "Data Source=127.0.0.1;Port=3307;Initial Catalog=allador;User ID=allador;Password=allador";

        public static readonly string OdbcConnectionString =
            Environment.GetEnvironmentVariable("ALLADOR_ODBC_CS")
            ?? "Driver={MariaDB Unicode};Server=127.0.0.1;Port=3307;Database=allador;User=allador;Password=allador";

        /// <summary>
        /// A pool of one connection that waits two seconds for it: a connection that a failing
        /// call leaves open makes the next call on such a factory fail.
        /// </summary>
        public static readonly string OneConnectionString = MySqlConnectionString + ";Max Pool Size=1;Connection Timeout=2";

        public CDbObjectFactory Factory { get; } = new CDbObjectFactory();

        public DatabaseFixture()
        {
            RegisterMySql();
            Assert.True(Factory.Initialize("MySql.Data.MySqlClient", MySqlConnectionString), Factory.LastErrorMessage);
        }

        public static CDbObjectFactory OneConnectionFactory()
        {
            CDbObjectFactory factory = new CDbObjectFactory();
            Assert.True(factory.Initialize("MySql.Data.MySqlClient", OneConnectionString), factory.LastErrorMessage);
            return factory;
        }

        public static void RegisterMySql()
        {
            DbProviderFactories.RegisterFactory("MySql.Data.MySqlClient", MySqlClientFactory.Instance);
        }

        public void Execute(params string[] statements)
        {
            foreach (string sStatement in statements)
                Assert.True(CDbHelper.ExecuteNonQuery(Factory, sStatement), CDbHelper.LastErrorMessage);
        }

        /// <summary>
        /// Inserts test rows, each value as a parameter.
        /// </summary>
        public void Insert(string sTable, params object[][] rows)
        {
            foreach (object[] row in rows)
            {
                DbCommand command = Factory.CreateCommand(string.Empty);
                string[] names = new string[row.Length];
                for (int i = 0; i < row.Length; i++)
                {
                    DbParameter parameter = Factory.CreateParameter();
                    parameter.ParameterName = names[i] = "@p" + i;
                    parameter.Value = row[i] ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }
                command.CommandText = string.Format("INSERT INTO {0} VALUES ({1})", sTable, string.Join(", ", names));
                using (command.Connection)
                {
                    command.Connection.Open();
                    command.ExecuteNonQuery();
                }
            }
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }

    /// <summary>
    /// Collects what reaches the System.Diagnostics.Trace listeners while it is alive.
    /// </summary>
    public sealed class TraceCapture : TraceListener
    {
        private readonly StringBuilder m_text = new StringBuilder();

        public TraceCapture()
        {
            Trace.Listeners.Add(this);
        }

        public string Text
        {
            get { lock (m_text) return m_text.ToString(); }
        }

        public override void Write(string message)
        {
            lock (m_text) m_text.Append(message);
        }

        public override void WriteLine(string message)
        {
            lock (m_text) m_text.AppendLine(message);
        }

        protected override void Dispose(bool disposing)
        {
            Trace.Listeners.Remove(this);
            base.Dispose(disposing);
        }
    }
}
