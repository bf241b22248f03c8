/*
 * Sets up a MySQL provider, connects through one CDbObjectFactory, recreates three example tables
 * and fills ex_color, then runs an order with two lines through the whole round trip. The steps
 * are: check the schema with CDbTest, insert through the entity classes, reload, update, read
 * through a code table cache and a DataTable, then delete and count what is left. The single
 * factory is the shared state; every later step takes it as an argument. It must be initialized
 * first, and the tables must exist before any entity or cache call.
 */
using System;
using System.Data;
using System.Data.Common;
using Allador.Data.Common;
using Allador.Data.Common.CodeTableCache;
using Allador.Data.Common.Entities;
using MySql.Data.MySqlClient;

namespace Allador.Data.Common.Example
{
    /// <summary>
    /// An order with its lines, mapped onto the table ex_order.
    /// </summary>
    public class COrder : CEntityBase
    {
        /// <summary>
        /// Maps the order onto ex_order with key ord_id; its column descriptors name the same five
        /// columns that the CREATE TABLE statement for ex_order below defines.
        /// </summary>
        public COrder()
            : base("ex_order", "ord_id", new CDbColumnDescriptorBase[] {
                new CDbColumnDescriptorInt32("ord_id", CDbColumnDescriptorBase.eColumnType.ePrimaryKey, 1, null, null),
                new CDbColumnDescriptorString("customer", CDbColumnDescriptorBase.eColumnType.eRequired, 1, 40, null),
                new CDbColumnDescriptorDateTime("ins_dat", CDbColumnDescriptorBase.eColumnType.eNullable, null, null, null, CDbValueDateTime.DtFormat.eShortDateTime),
                new CDbColumnDescriptorString("mut_usr", CDbColumnDescriptorBase.eColumnType.eNullable, 0, 80, null),
                new CDbColumnDescriptorDateTime("mut_dat", CDbColumnDescriptorBase.eColumnType.eNullable, null, null, null, CDbValueDateTime.DtFormat.eShortDateTimeExact) })
        {
            // Registers COrderLine as the child type of an order; Main puts COrderLine objects
            // into ChildEntities before inserting.
            ChildEntityTypes.Add(typeof(COrderLine));
        }
    }

    /// <summary>
    /// One line of an order, mapped onto the table ex_order_line; ord_id is the parent's key.
    /// </summary>
    public class COrderLine : CEntityBase
    {
        /// <summary>
        /// Maps one order line onto ex_order_line with key line_id; its seven descriptors match the
        /// columns of the ex_order_line CREATE TABLE statement in Main.
        /// </summary>
        public COrderLine()
            : base("ex_order_line", "line_id", new CDbColumnDescriptorBase[] {
                new CDbColumnDescriptorInt32("line_id", CDbColumnDescriptorBase.eColumnType.ePrimaryKey, 1, null, null),
                new CDbColumnDescriptorInt32("ord_id", CDbColumnDescriptorBase.eColumnType.eRequired, 1, null, null),
                new CDbColumnDescriptorString("article", CDbColumnDescriptorBase.eColumnType.eRequired, 1, 40, null),
                new CDbColumnDescriptorDouble("quantity", CDbColumnDescriptorBase.eColumnType.eRequired, 0, null, 1),
                new CDbColumnDescriptorDateTime("ins_dat", CDbColumnDescriptorBase.eColumnType.eNullable, null, null, null, CDbValueDateTime.DtFormat.eShortDateTime),
                new CDbColumnDescriptorString("mut_usr", CDbColumnDescriptorBase.eColumnType.eNullable, 0, 80, null),
                new CDbColumnDescriptorDateTime("mut_dat", CDbColumnDescriptorBase.eColumnType.eNullable, null, null, null, CDbValueDateTime.DtFormat.eShortDateTimeExact) })
        {
        }
    }

    public static class Program
    {
        /// <summary>
        /// Returns 1 when the connection cannot be initialized and 0 once every step has run; the
        /// database check result is only printed and does not stop the run.
        /// </summary>
        public static int Main()
        {
            // A calling program registers the third-party providers it uses.
            DbProviderFactories.RegisterFactory("MySql.Data.MySqlClient", MySqlClientFactory.Instance);
            // An ALLADOR_MYSQL_CS environment variable overrides the built-in local connection
            // string.
            string sConnectionString = Environment.GetEnvironmentVariable("ALLADOR_MYSQL_CS")
                ?? "Data Source=127.0.0.1;Port=3307;Initial Catalog=allador;User ID=allador;Password=allador";

            CDbObjectFactory factory = new CDbObjectFactory();
            // The provider name must match the one just registered with DbProviderFactories; on
            // failure Initialize returns false and LastErrorMessage holds the reason.
            if (!factory.Initialize("MySql.Data.MySqlClient", sConnectionString))
            {
                Console.WriteLine("Connection failed: " + factory.LastErrorMessage);
                return 1;
            }
            Console.WriteLine("Connected to {0} as {1} (current user {2})", factory.Database, factory.SystemUserName, factory.CurrentUserName);

            // The drop uses IF EXISTS so that a repeated run starts from empty tables instead of
            // failing on the CREATE statements.
            foreach (string sStatement in new[] {
                "DROP TABLE IF EXISTS ex_order, ex_order_line, ex_color",
                "CREATE TABLE ex_order (ord_id INT PRIMARY KEY, customer VARCHAR(40) NOT NULL, ins_dat DATETIME DEFAULT CURRENT_TIMESTAMP, mut_usr VARCHAR(80), mut_dat DATETIME)",
                "CREATE TABLE ex_order_line (line_id INT PRIMARY KEY, ord_id INT NOT NULL, article VARCHAR(40) NOT NULL, quantity DOUBLE NOT NULL, ins_dat DATETIME DEFAULT CURRENT_TIMESTAMP, mut_usr VARCHAR(80), mut_dat DATETIME)",
                "CREATE TABLE ex_color (code VARCHAR(10) PRIMARY KEY, val INT NOT NULL, label VARCHAR(40) NOT NULL)" })
            {
                CDbHelper.ExecuteNonQuery(factory, sStatement);
            }
            foreach (object[] color in new[] { new object[] { "red", 1, "Red" }, new object[] { "grn", 2, "Green" } })
            {
                // Each color row gets its own parameterized command; the values travel as
                // parameters instead of being pasted into the SQL text.
                DbCommand insert = factory.CreateCommand("INSERT INTO ex_color (code, val, label) VALUES (@code, @val, @label)");
                insert.Parameters.Add(Parameter(factory, "@code", DbType.String, color[0]));
                insert.Parameters.Add(Parameter(factory, "@val", DbType.Int32, color[1]));
                insert.Parameters.Add(Parameter(factory, "@label", DbType.String, color[2]));
                // The command's connection is opened just for this insert and closed right after
                // it, so no connection stays open between rows.
                insert.Connection.Open();
                insert.ExecuteNonQuery();
                insert.Connection.Close();
            }
            Console.WriteLine("Created tables ex_order, ex_order_line and ex_color");

            // Registers both entity tables so the check queries each one by its key column; the
            // check also tries a key sequence query.
            CDbTest dbTest = new CDbTest();
            dbTest.AddTableDescriptor(new TableDescriptor("ex_order", "ord_id"));
            dbTest.AddTableDescriptor(new TableDescriptor("ex_order_line", "line_id"));
            bool bTestOk = dbTest.RunTest("MySql.Data.MySqlClient", sConnectionString);
            // Message separates its steps with newlines; they are replaced by "; " so the whole
            // report prints on one line.
            Console.WriteLine("Database check ({0}): {1}", bTestOk ? "passed" : "not passed", dbTest.Message.Replace("\n", "; "));

            COrder order = new COrder();
            // SetValue takes text, so the key is given as "1" and the customer as a plain string.
            order.SetValue("ord_id", "1");
            order.SetValue("customer", "Miller");
            foreach (string sLine in new[] { "10:Pencil:12", "11:Paper:2.5" })
            {
                // "11:Paper:2.5" splits into id "11", article "Paper" and quantity "2.5".
                string[] parts = sLine.Split(':');
                COrderLine line = new COrderLine();
                line.SetValue("line_id", parts[0]);
                line.SetValue("article", parts[1]);
                // The quantity is parsed with the invariant culture, so "2.5" means two and a half
                // under any locale; the double is assigned through Value instead of SetValue.
                line.GetDbValue("quantity").Value = double.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture);
                order.ChildEntities.Add(line);
            }
            // Insert uses the factory stored on the row, so it has to be set before InsertDb is
            // called.
            order.DbRow.DbObjectFactory = factory;
            Console.WriteLine("Inserted order 1 with two lines: {0}", order.InsertDb(null));

            // Reloads the order by key into a fresh object, so the output shows what the database
            // holds and not the in-memory order.
            COrder loaded = Load(factory, 1);
            Console.WriteLine("Selected order {0} of {1}, inserted {2}, lines: {3}", loaded.DbKey, loaded.GetDbValue("customer"),
                              loaded.GetDbValue("ins_dat"), Lines(loaded));

            loaded.SetValue("customer", "Miller & Sons");
            // Saves the changed customer through the same factory, then loads the order again so
            // the printed mut_usr and mut_dat come from the database.
            bool bUpdated = loaded.SaveRecursive(factory, null, true, false);
            COrder updated = Load(factory, 1);
            Console.WriteLine("Updated with optimistic locking: {0}, customer {1}, changed by {2} at {3}", bUpdated,
                              updated.GetDbValue("customer"), updated.GetDbValue("mut_usr"), updated.GetDbValue("mut_dat"));

            CCodeTableCacheManager codeTables = new CCodeTableCacheManager();
            // Builds a cache named "color" from the query's code, val and label columns; the two
            // rows inserted earlier are its contents.
            codeTables.AddCodeTableCache(factory, "color", "SELECT code, val, label FROM ex_color");
            string sLabel = string.Empty;
            // sLabel must be initialized because it is passed by ref; the label looked up for
            // "grn" is the one inserted as "Green".
            codeTables.GetLabelByKey("color", "grn", ref sLabel);
            Console.WriteLine("Code table color: codes {0}, label of grn is {1}", codeTables.GetCodeList("color"), sLabel);

            // Reads the lines straight into a DataTable, ordered by line_id, and prints each row's
            // values joined by commas.
            DataTable table = CDbHelper.ReadDataTable(factory, "SELECT line_id, article, quantity FROM ex_order_line ORDER BY line_id");
            foreach (DataRow row in table.Rows)
                Console.WriteLine("Data table row: {0}", string.Join(", ", row.ItemArray));

            // The lines are deleted before the order. The non-short-circuit &= still calls Delete
            // on every entity after one fails, and any false makes bDeleted false.
            bool bDeleted = true;
            foreach (CEntityBase line in updated.ChildEntities)
                bDeleted &= line.Delete(factory, null);
            bDeleted &= updated.Delete(factory, null);
            int? nLeft = null;
            // The count is returned by ref into a nullable int and should be 0 once order 1 is
            // gone.
            CDbHelper.ExecuteScalar(factory, "SELECT COUNT(*) FROM ex_order", ref nLeft);
            Console.WriteLine("Deleted order 1 and its lines: {0}, orders left: {1}", bDeleted, nLeft);
            return 0;
        }

        /// <summary>
        /// Creates an input parameter through the factory, so its type fits the registered
        /// provider, and sets its value.
        /// </summary>
        private static DbParameter Parameter(CDbObjectFactory factory, string sName, DbType dbType, object value)
        {
            DbParameter parameter = factory.CreateParameter(sName, dbType, ParameterDirection.Input);
            parameter.Value = value;
            return parameter;
        }

        /// <summary>
        /// Only the key is set, as an int through Value, before SelectDb fills the other columns
        /// for that key.
        /// </summary>
        private static COrder Load(CDbObjectFactory factory, int nOrderId)
        {
            COrder order = new COrder();
            order.GetDbValue("ord_id").Value = nOrderId;
            order.SelectDb(factory);
            return order;
        }

        /// <summary>
        /// Builds one bracketed entry per child line, such as "[10 Pencil x 12]", and puts them one
        /// after another with no separator; an order without lines gives an empty string.
        /// </summary>
        private static string Lines(CEntityBase order)
        {
            string sLines = string.Empty;
            foreach (CEntityBase line in order.ChildEntities)
                sLines += string.Format("[{0} {1} x {2}]", line.GetDbValue("line_id"), line.GetDbValue("article"), line.GetDbValue("quantity"));
            return sLines;
        }
    }
}
