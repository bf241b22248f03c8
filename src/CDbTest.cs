/*
 * Checks a database setup: RunTest creates and initializes its own factory, then tries each
 * registered table and a key sequence query. Each step adds its outcome to a readable report in
 * Message, and RunTest returns true only if every step passes. Tables must be added with
 * AddTableDescriptor before RunTest. If the connection fails, neither check runs. Otherwise both
 * checks run, even when the table check fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Allador.Data.Common.Properties;

namespace Allador.Data.Common
{
    public class CDbTest
    {
        protected CDbObjectFactory m_DbObjectFactory;
        protected DbConnection m_DbConnection;
        protected String m_sMessage = "";
        /// <summary>
        /// Tables to check, in the order they were added; an empty list makes the table check pass.
        /// </summary>
        protected List<TableDescriptor> m_TableDescriptorList = new List<TableDescriptor>();

        public CDbTest() 
        { 
        }

        // Methods
        public void AddTableDescriptor(TableDescriptor tableDescriptor)
        {
            m_TableDescriptorList.Add(tableDescriptor);
        }

        /// <summary>
        /// Getter for Message
        /// </summary>
        public String Message
        {
            get { return m_sMessage; }
        }

        /// <summary>
        /// Message is rebuilt on every call. Each step adds its label, then OK or an error text
        /// followed by "\n", and a failed connection adds the factory's error text.
        /// </summary>
        public virtual bool RunTest(String sProviderName, String sConnectionString)
        {
            bool bError = false;

            m_sMessage = string.Empty;
            m_DbObjectFactory = new CDbObjectFactory();

            m_sMessage = Resources.IDS_TEST_CONNECTION;
            if (m_DbObjectFactory.Initialize(sProviderName, sConnectionString) == true)
            {
                // connecting
                m_DbConnection = m_DbObjectFactory.CreateConnection();
                m_sMessage += Resources.IDS_OK + "\n";

                // test availability of tables
                m_sMessage += Resources.IDS_TEST_TABLES;
                if (TestTables() == true)
                    m_sMessage += Resources.IDS_OK + "\n";
                else
                {
                    // error: tables missing
                    bError = true;
                    m_sMessage += Resources.IDS_ERROR + "\n";
                }

                // test sequences for key generation
                m_sMessage += Resources.IDS_TEST_SEQUENCES;
                if (TestSequences() == true)
                    m_sMessage += Resources.IDS_OK + "\n";
                else
                {
                    // error: sequences missing
                    bError = true;
                    m_sMessage += Resources.IDS_ERROR + "\n";
                }

            }
            else
            {
                bError = true;
                m_sMessage += String.Format(Resources.IDS_ERROR + ": {0}\n", m_DbObjectFactory.LastErrorMessage);
            }

            return !bError;
        }

        /// <summary>
        /// For each table, selects its key column and loads only the schema into a DataTable. Any
        /// exception counts as a failure, and the loop carries on with the remaining tables.
        /// m_bTestOk is set only on success and left as it was on failure.
        /// </summary>
        private bool TestTables()
        {
            bool bError = false;

            foreach (TableDescriptor tableDescr in m_TableDescriptorList)
            {
                DbCommand schemaCommand = null;
                try
                {
                    DataTable schemaTable = new DataTable(tableDescr.m_sTableName);
                    // The SQL is built by joining the descriptor's key and table names, so a wrong
                    // name shows up as an exception caught below.
                    schemaCommand = m_DbObjectFactory.CreateCommand("SELECT " + tableDescr.m_sKeyName + " FROM " + tableDescr.m_sTableName);
                    DbDataAdapter schemaQuery = m_DbObjectFactory.CreateDataAdapter(schemaCommand);
                    schemaCommand.Connection.Open();
                    schemaQuery.FillSchema(schemaTable, SchemaType.Source);
                    tableDescr.m_bTestOk = true;
                }
                catch
                {
                    bError = true;
                }
                finally
                {
                    // The connection is closed for a missing table too.
                    if (schemaCommand != null)
                        schemaCommand.Connection.Close();
                }
            }
            return !bError;
        }




        /// <summary>
        /// Builds a one-element Int32 key and asks it for a new key for table "dummy"; the check
        /// passes only when QueryNewKey returns true without throwing.
        /// </summary>
        private bool TestSequences()
        {
            bool bOk = false;

            try
            {
                // create dummy CKey
                CDbKey dummyKey = new CDbKey();
                dummyKey.AddKeyElement("dummy_id", Type.GetType("System.Int32"));

                // query test with dummy_id; table "dummy" is mapped to table descriptor which uses
                // "dummy_sequence" for key generation
                bOk = dummyKey.QueryNewKey("dummy", m_DbObjectFactory);
            }
            catch
            {
                bOk = false;
            }
            return bOk;

        }





    }
}
