using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Data.OleDb;
using Allador.Data.Common;
using Allador.Diagnostics;

using Allador.Data.Common.Properties;

namespace Allador.Data.Common
{
    public class CDbTest
    {
        protected CDbObjectFactory m_DbObjectFactory;
        protected DbConnection m_DbConnection;
        protected String m_sMessage = "";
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
        /// The message builds up step by step as a report. The table test and the sequence test
        /// both run even when one of them fails. Only a failed factory initialization skips both.
        /// The return value is true only if every step succeeded.
        /// </summary>
        public virtual bool RunTest(String sProviderName, String sConnectionString)
        {
            bool bError = false;

            m_sMessage = string.Empty;
            m_DbObjectFactory = new CDbObjectFactory();

            // This assignment overwrites the empty string set just above. From here on, text is
            // only appended.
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

        private bool TestTables()
        {
            bool bError = false;

            // The loop carries on past a failing table so that each descriptor gets tested.
            // m_bTestOk is only ever set to true here and is never reset.
            foreach (TableDescriptor tableDescr in m_TableDescriptorList)
            {
                DbCommand schemaCommand = null;
                try
                {
                    DataTable schemaTable = new DataTable(tableDescr.m_sTableName);
                    // Only the key column is selected. FillSchema with SchemaType.Source reads
                    // column metadata without loading any rows, so the table exists if this
                    // succeeds.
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
        /// Any exception from key generation counts as a failed test instead of reaching the
        /// caller.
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
    public class CDbValue
    {
        private String m_sDataType;
        private String m_sAttributeName;
        private Object m_Value;
        private int m_nPrecision;
        private bool m_bNullable;

        private const int c_nDefaultPrecision = 0;

        /// <summary>
        /// Getter for DataType
        /// </summary>
        public String DataType
        {
            get { return m_sDataType; }
        }

        /// <summary>
        /// Getter for IsNull
        /// </summary>
        public bool IsNull 
        { 
            get { return ( m_Value == null ); } 
        } 

        /// <summary>
        /// Getter/setter for value
        /// </summary>
        public object Value        
        {
            get 
            { 
                if ( m_Value != null )
                    return m_Value;
                else
                    throw new System.NullReferenceException("CDbValue.Value is null");
            }
            set 
            { 
                if ( value != null )
                {
                    // DBNull, as read from a DataSet, is stored as null whatever Nullable says.
                    // This setter never rejects a null.
                    if ( value.GetType().ToString() == "System.DBNull" )
                        // value is DBNull (otained from queried DataSet)
                        m_Value = null;
					else
					{
						// check data type, before converting
						if ( m_sDataType != "" )
						{
							// Types are compared by their full name string, such as
							// "System.Int32". Any other type goes through ConvertValue, which may
							// throw FormatException, OverflowException or ArgumentException.
							if ( m_sDataType == value.GetType().ToString() )
								m_Value = value;
							else
								m_Value = ConvertValue(value,m_sDataType);
						}
						else
						{
							// While no data type is set, the first non-null value fixes the type
							// for every later assignment and string test.
							m_Value = value;
							m_sDataType = value.GetType().ToString();
						}
					}
                
                }
                else 
                    m_Value = null; 
            } 
        }

        /// <summary>
        /// Getter for AttributeName
        /// </summary>
        public String AttributeName
        {
            get { return m_sAttributeName; }
            // The name is stored in lower case, so the WHERE clause always uses the lower-case
            // column name.
            set { m_sAttributeName = value.ToLower(); }
        }

        /// <summary>
        /// Getter/setter for precision; only relevant for datetime values
        /// </summary>
        public int Precision 
        {
            get { return m_nPrecision; }
            set { m_nPrecision = value; } 
        } 

        /// <summary>
        /// Getter/setter for nullable attribute
        /// </summary>
        public bool Nullable
        {
            get { return m_bNullable; } 
            set { m_bNullable = value;} 
        } 
        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public CDbValue()
        {
            m_sDataType = "";
            m_sAttributeName = "";
            m_Value = null;
            m_nPrecision = c_nDefaultPrecision;
            m_bNullable = false;
        }

        /// <summary>
        /// Constructor for the CDbValue class
        /// </summary>
        /// <param name="sAttributeName">Attribute name</param>
        /// <param name="value">Attribute value</param>
        public CDbValue(string sAttributeName, Object value)
        {
            m_sDataType = "";
            m_sAttributeName = sAttributeName.ToLower();
            Value = value;
            m_nPrecision = c_nDefaultPrecision;
            m_bNullable = false;
        }

        /// <summary>
        /// Constructor for the CDbValue class
        /// </summary>
        /// <param name="sAttributeName">Attribute name</param>
        /// <param name="sDataType">Attribute data type</param>

        public CDbValue(string sAttributeName, string sDataType)
        {
            m_sAttributeName = sAttributeName.ToLower();
            m_sDataType = sDataType;
            m_Value = null;
            m_nPrecision = c_nDefaultPrecision;
            m_bNullable = false;
        }

        #endregion

        /// <summary>
        /// Converts the value by parsing its ToString() text with the current culture. A wrong or
        /// out-of-range input throws and is not reported through a return value.
        /// </summary>
        private Object ConvertValue(Object value, String sDataType)
        {
            Object objRetVal=null;

            if (sDataType == "System.Int32")
                objRetVal = Int32.Parse(value.ToString());
            else if (sDataType == "System.Int64")
                objRetVal = Int64.Parse(value.ToString());
            else if (sDataType == "System.Int16")
                objRetVal = Int16.Parse(value.ToString());
            else if (sDataType == "System.Double")
                objRetVal = Double.Parse(value.ToString());
            else if (sDataType == "System.String")
                objRetVal = value.ToString();
            else if (sDataType == "System.DateTime")
                objRetVal = DateTime.Parse(value.ToString());
            else if (sDataType == "System.Double")
                objRetVal = Double.Parse(value.ToString());
            else if (sDataType == "System.Boolean")
            {
                bool bValue;
        
                // Parse and set bool
                if (bool.TryParse(value.ToString(), out bValue) == false)
                {
                    // not boolean: try int
                    int nValue;
                    // Text that is neither "True" nor "False" must parse as Int32, or this throws.
                    // Any non-zero number becomes true, so "5" gives true.
                    nValue = Int32.Parse(value.ToString());
                    // convert int to boolean
                    bValue = (nValue == 0) ? false : true;
                }
                objRetVal = bValue;
            }
            else
                throw new System.ArgumentException("DataType is not undefined.");

            return objRetVal;
        }

        /// <summary>
        /// Set value from string
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        public bool SetString(string sValue)
        {
            bool bOk = false;
            // An empty string clears the value only when it is nullable. Otherwise the method
            // returns false and leaves the old value in place.
            if (sValue == "")
            {
                // empty string
                if (Nullable == true)
                {
                    m_Value = null;
                    bOk = true;
                }

            }
            else
            {
                // try to parse string value
                Object objValue = TestStringPrivate(sValue);
                // A string that fails to parse leaves the current value unchanged and returns
                // false.
                if (objValue != null)
                {
                    m_Value = objValue;
                    bOk = true;
                }

            }
            return bOk;
        }


        public bool TestString(string sValue)
        {
            return (TestStringPrivate(sValue) != null);
        }

        /// <summary>
        /// Returns null when the string does not fit the data type. It throws ArgumentException
        /// when no known type is set, and that includes a value whose type was never set.
        /// </summary>
        private Object TestStringPrivate(string sValue)
        {
            Object objRetVal=null;

            if ((m_bNullable == false) && (sValue == ""))
                return null;

            // check that string is convertible to the internal data type
            if (m_sDataType == "System.Boolean")
            {
                // "True" and "False" are read as words; otherwise only "0" maps to false, and every
                // other string, including an empty string on a nullable value, becomes true.
                bool bValue;
                if (bool.TryParse(sValue, out bValue))
                    objRetVal = bValue;
                else
                    objRetVal = ((sValue == "0") ? false : true);
            }
            else if (m_sDataType == "System.Int32")
            {
                int nValue = 0;
                if ( Int32.TryParse(sValue, out nValue) )
                    objRetVal = nValue;
            }
            else if (m_sDataType == "System.Int64")
            {
                long nValue = 0;
                if (Int64.TryParse(sValue, out nValue))
                    objRetVal = nValue;
            }
            else if (m_sDataType == "System.Int16")
            {
                Int16 nValue = 0;
                if (Int16.TryParse(sValue, out nValue))
                    objRetVal = nValue;
            }
            else if (m_sDataType == "System.Double")
            {
                double nValue = 0;
                if (Double.TryParse(sValue, out nValue))
                    objRetVal = nValue;
            }
            else if (m_sDataType == "System.DateTime")
            {
                DateTime nValue = new DateTime();
                // DateTime.TryParse uses the current culture, so the accepted date order depends
                // on the machine's settings.
                if (DateTime.TryParse(sValue, out nValue))
                    objRetVal = nValue;
            }
            else if (m_sDataType == "System.String")
            {
                objRetVal = sValue;
            }

            else
                throw new System.ArgumentException("DataType is undefined.");

            return objRetVal;
        }

        /// <summary>
        /// Return value as string
        /// </summary>
        /// <returns></returns>
        public string GetString()
        {
            if (m_Value != null)
            {
                // Precision 3 keeps the time part through ToString(). Any other precision gives
                // the short date only.
                if ((m_sDataType == "System.DateTime") && (m_nPrecision != 3))
                {
                    return string.Format("{0:d}", m_Value);
                }
                return m_Value.ToString();
            }
            else
                return "";

        }


        /// <summary>
        /// Return value as string using provided format string
        /// </summary>
        /// <param name="sFormat">Format string</param>
        /// <returns></returns>
        public string GetString(string sFormat)
        {
            if (m_Value == null)
                return "";
            else
            {
                    // use as format string string.Format
                    return (string.Format(sFormat, m_Value));

            }

        }


        /// <summary>
        /// Return value suitable for SQL query
        /// </summary>
        /// <param name="dbProduct">Database Product</param>
        /// <returns>Return value suitable for SQL query</returns>
        public string GetSqlString(CDbObjectFactory.DatabaseProduct dbProduct)
        {
            string sRetVal;

            if ( m_Value == null )
                sRetVal = "null";
            else
            {
                if ( m_sDataType == "System.DateTime" )
                {
                    switch (dbProduct)
                    {
                        case CDbObjectFactory.DatabaseProduct.eOracle : sRetVal = FormatDateForOracle(); break;
                        case CDbObjectFactory.DatabaseProduct.eSqlServer : sRetVal = FormatDateForSqlServer(); break;
                        case CDbObjectFactory.DatabaseProduct.eMsAccess: sRetVal = FormatDateForAccess(); break;
                        default : sRetVal = m_Value.ToString(); break;
                    }
                } 
                else if ( m_sDataType == "System.String" )
                {
                    string sValue = m_Value as string;
                    // Single quotes are doubled so the literal stays closed. For example, it's
                    // becomes 'it''s'.
                    sRetVal = "'" + sValue.Replace("'", "''") + "'";
                }
                else if ( m_sDataType == "System.Boolean" )
                {
                    // Booleans are written as 1 or 0 because the SQL carries no boolean literal.
                    sRetVal = System.Convert.ToInt16(m_Value).ToString();
                }
                else
                    // Numbers are written with the invariant culture, so a double keeps its point.
                    sRetVal = System.Convert.ToString(m_Value, System.Globalization.CultureInfo.InvariantCulture);
            }

            return sRetVal;
        }
        private string FormatDateForOracle()
        {
            DateTime temp = (DateTime)m_Value;
            // Precision 3 adds the time down to whole seconds and drops the milliseconds. D2 and
            // D4 pad the parts, so day 5 becomes "05" and year 7 becomes "0007".
            if (m_nPrecision == 3)
                return string.Format("TO_DATE('{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}', 'dd.mm.yyyy HH24:MI:SS')",
                    temp.Day, temp.Month, temp.Year,temp.Hour,temp.Minute,temp.Second);
            else
                return string.Format("TO_DATE('{0:D2}.{1:D2}.{2:D4}', 'dd.mm.yyyy')",
                    temp.Day, temp.Month, temp.Year);
        }

        private string FormatDateForSqlServer()
        {
            DateTime temp = (DateTime)m_Value;
            // Style 104 tells SQL Server to read the text as dd.mm.yyyy, which matches the order
            // of the parts here.
            if (m_nPrecision == 3)
                return string.Format("convert(datetime, '{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}', 104)",
                    temp.Day, temp.Month, temp.Year, temp.Hour, temp.Minute, temp.Second);
            else
                return string.Format("convert(datetime, '{0:D2}.{1:D2}.{2:D4}', 104)",
                    temp.Day, temp.Month, temp.Year);
        }

        private string FormatDateForAccess()
        {
            DateTime temp = (DateTime)m_Value;
            return string.Format("<Not implemented>",
                temp.Day, temp.Month, temp.Year);
        }



        /// <summary>
        /// Return where clause for this db value
        /// </summary>
        /// <param name="dbProduct">Database Product</param>
        /// <returns>Where clause for this db value</returns>
        public string GetSqlWhereClause(CDbObjectFactory.DatabaseProduct dbProduct)
        {
            // A null value gives "name IS NULL", because "= null" never matches in SQL.
            if (m_Value == null)
                return (m_sAttributeName + " IS NULL");
            return (m_sAttributeName + " = " + GetSqlString(dbProduct));
        }


    }





    public class CDbValueBase:ICloneable
    {
        private String m_sAttributeName = String.Empty;
        /// <summary>
        /// Until a derived constructor sets the type, DataType is DBNull.
        /// </summary>
        private Type m_tDataType = typeof(DBNull);
        protected Object m_Value = null;
        private bool m_bNullable = false;
        private object m_tag;

        public Type DataType
        {
            get { return m_tDataType; }
            set { m_tDataType = value; }
        }

        public bool IsNull
        {
            get { return (m_Value == null); }
        }

        /// <summary>
        /// Getter that returns whether the value is set properly (or null if it is nullable)
        /// </summary>
        public bool IsValid
        {
            // A null value counts as valid only when the attribute is nullable.
            get { return (m_bNullable || (m_Value != null)); }
        }

        /// <summary>
        /// Getter/setter for value
        /// </summary>
        public virtual Object Value
        {
            get
            {
                throw new System.NotImplementedException(Resources.IDS_NO_BASE_IMPLEMENTATION);
            }
            set
            {
                throw new System.NotImplementedException(Resources.IDS_NO_BASE_IMPLEMENTATION);
            }
        }
 
        /// <summary>
        /// name of database attribute (column)
        /// </summary>
        public String AttributeName
        {
            get { return m_sAttributeName; }
            set { m_sAttributeName = value; }
        }
 
        public bool Nullable
        {
            get { return m_bNullable; }
            set { m_bNullable = value;}
        }
 

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public CDbValueBase()
        {
        }
        #endregion

        /// <summary>
        /// Set value from string (this method is virtual in base class so you have to override it in the derived class)
        /// </summary>
        /// <param name="sValue"></param>
        public virtual void SetString(string sValue)
        {
            throw new System.NotImplementedException(Resources.IDS_NO_BASE_IMPLEMENTATION);
        }

        /// <summary>
        /// Test if a string can be converted to the data type used in this value (this method is virtual in base class so you have to override it in the derived class)
        /// </summary>
        /// <param name="sValue"></param>
        public virtual bool TestString(string sValue)
        {
            throw new System.NotImplementedException(Resources.IDS_NO_BASE_IMPLEMENTATION);
        }

        /// <summary>
        /// Test if a value can be converted to the data type used in this value (this method is virtual in base class so you have to override it in the derived class)
        /// </summary>
        /// <param name="value"></param>
        public virtual bool TestValue(object value)
        {
            throw new System.NotImplementedException(Resources.IDS_NO_BASE_IMPLEMENTATION);
        }

        /// <summary>
        /// Clears the value (always nullable)
        /// </summary>
        public virtual void ClearValue()
        {
            // Clears the value without checking Nullable, so a non-nullable value can become null
            // here and IsValid then reports false.
            m_Value = null;
        }

		/// <summary>
		/// Return value as string 
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return (GetString());
		}

        /// <summary>
        /// Return value as string 
        /// </summary>
        /// <returns></returns>
        public virtual string GetString()
        {
            if (m_Value == null)
                return string.Empty;
            else
                return (m_Value.ToString());
        }

        /// <summary>
        /// Return value as string using provided format string
        /// </summary>
        /// <param name="sFormat">Format string</param>
        /// <returns></returns>
        public virtual string GetString(string sFormat)
        {
            if (m_Value == null)
                return string.Format(sFormat,"");
            else
                return (string.Format(sFormat, m_Value));

        }

        /// <summary>
        /// Returns the value or Dbnull if the value is null
        /// </summary>
        /// <returns></returns>
        public virtual object GetValueOrDbNull()
        {
            object retVal;
            // Returns DBNull.Value in place of null, the form ADO.NET parameters expect.
            if (this.IsNull) retVal = DBNull.Value; else retVal = this.Value;
            return retVal;
        }


        /// <summary>
        /// Return value suitable for SQL query
        /// </summary>
        /// <param name="dbProduct">Database Product</param>
        /// <returns>Return value suitable for SQL query</returns>
        public virtual string GetSqlString(CDbObjectFactory.DatabaseProduct dbProduct)
        {
            // Base "default" implementation:
            // -> So we dont explicitly have to override this method in sub-classes
            //    (especially when data type is same as built-in .NET types (bool, int, double,...)
            if (m_Value != null)
                return m_Value.ToString();
            else
                return "null";
        }

        public virtual string GetSqlClause(CDbObjectFactory.DatabaseProduct dbProduct)
        {
            string retVal;
            if (!IsNull)
            {
                retVal = AttributeName + " = " + GetSqlString(dbProduct);
            }
            else
            {
                // IS NULL is used because "= null" never matches in SQL.
                retVal = AttributeName + " IS NULL";
            }
            return retVal;
        }


        /// <summary>
        /// Tests this value for equality against the value of another value that is either a CDbValue or on of its derived classes
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public virtual bool ValueEquals(CDbValueBase other)
        {
            throw new NotImplementedException(Resources.IDS_NO_BASE_IMPLEMENTATION);
        }


        public virtual object Clone()
        {
            throw new NotImplementedException(Resources.IDS_NO_BASE_IMPLEMENTATION);
        }

		public object Tag
		{
			get
			{
				return m_tag;
			}
			set
			{
				m_tag = value;
			}
		}
    }









    public class CDbValueBoolean : CDbValueBase
    {
        /// <summary>
        /// The value is stored and returned as a bool even when it was assigned as a number.
        /// </summary>
        public override Object Value
        {
            get
            {
                if (m_Value != null)
                    return (m_Value); // returnes boolean value, not int!
                else
                    return (null);
            }
            set
            {
                // assign value
                if ((value != null) && (value.GetType() != typeof(DBNull)))
                {
                    bool bValue;
                    // A real bool is taken as it is. Other input goes through its text: "True" or
                    // "False" first, and otherwise an Int32 where any non-zero number is true.
                    // Text that is neither throws FormatException or OverflowException.
                    if (value.GetType() == typeof(bool))
                        bValue = (bool)value;
                    else if (bool.TryParse(value.ToString(), out bValue) == false)
                    {
                        // not boolean: try int
                        int nValue;
                        nValue = Int32.Parse(value.ToString());
                        // convert int to boolean
                        bValue = (nValue == 0) ? false : true;
                    }

                    m_Value = bValue;
                }
                else
                {
                    // Both null and DBNull are rejected unless the value is nullable.
                    if (Nullable)
                        m_Value = null;
                    else
                        throw new System.ArgumentNullException(Resources.IDS_ARGUMENT_NULL + ": " + AttributeName);
                }
            }
        }

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public CDbValueBoolean()
        {
            DataType = typeof(bool);
        }

      

        /// <summary>
        /// Constructor setting the attribute name
        /// </summary>
        /// <param name="sAttributeName"></param>
        public CDbValueBoolean(string sAttributeName)
        {
            DataType = typeof(bool);
            AttributeName = sAttributeName;
        }

        /// <summary>
        /// Constructor setting the attribute name and the value
        /// </summary>
        /// <param name="sAttributeName"></param>
        public CDbValueBoolean(string sAttributeName, Object value)
        {
            DataType = typeof(bool);
            AttributeName = sAttributeName;
            Value = value;
        }
        #endregion

        public override void SetString(string sValue)
        {
            // An empty string means null. For a non-nullable value this throws
            // ArgumentNullException.
            this.Value = (sValue != string.Empty) ? sValue : null;
        }

        /// <summary>
        /// Test if a string can be converted to the data type used in this value (this method is virtual in base class so you have to override it in the derived class)
        /// </summary>
        /// <param name="sValue"></param>
        public override bool TestString(string sValue)
        {
            bool bRetVal = false;

            // A null or empty string is acceptable only for a nullable value.
            if (string.IsNullOrEmpty(sValue))
                bRetVal = Nullable;
            else
            {
                bool bValue;
                if (bool.TryParse(sValue, out bValue))
                    bRetVal = true;
                else
                {
                    int nValue;
                    if (Int32.TryParse(sValue, out nValue))
                        bRetVal = ((nValue == 0) || (nValue == 1)); // must be either 0 or 1
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Test if a value can be converted to the data type used in this value (this method is virtual in base class so you have to override it in the derived class)
        /// </summary>
        /// <param name="value"></param>
        public override bool TestValue(object value)
        {
            if (value == null)
                return Nullable;
            // DBNull is accepted exactly when the value is nullable, as the Value setter does.
            if (value.GetType() == typeof(DBNull))
                return Nullable;
            if (value.GetType() == typeof(bool))
                return true;
            try
            {
                bool bValue;
                if (bool.TryParse(value.ToString(), out bValue) == false)
                {
                    // not boolean: try int
                    int nValue;
                    // The parse is done only to see whether it throws. The resulting bool is
                    // thrown away.
                    nValue = Int32.Parse(value.ToString());
                    // convert int to boolean
                    bValue = (nValue == 0) ? false : true;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override string GetSqlString(CDbObjectFactory.DatabaseProduct dbProduct)
        {
            // The value is always a bool here because the setter only stores bool or null.
            if (m_Value == null)
                return "null";
            else
            {
                // convert boolean to number
                if ((bool)m_Value == false)
                    return "0";
                else
                    return "1";
            }
        }

        /// <summary>
        /// Overloaded, strongly typed method for equality testing, used internally
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool ValueEquals(CDbValueBoolean other)
        {
            if (other == null) { return false; }
            // Two invalid values count as equal. An invalid value never equals a valid one.
            if (!this.IsValid || !other.IsValid)
            {
                return ((!this.IsValid) && (!other.IsValid));
            }
            if ((m_Value == null) || (other.m_Value == null))
            {
                return ((m_Value == null) && (other.m_Value == null));
            }

            return (((bool)this.m_Value) == ((bool)other.m_Value));
        }

        /// <summary>
        /// Strongly typed method for equality testing, used also to override the Equals method of the base class.
        /// Will return false if other is not of the same type or derived type as this
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public override bool ValueEquals(CDbValueBase other)
        {
            // An argument of another type becomes null through "as", which makes the result false.
            return ValueEquals(other as CDbValueBoolean);
        }

        public override object Clone()
        {
            CDbValueBoolean clone = new CDbValueBoolean();
            clone.Nullable = true;
            clone.AttributeName = this.AttributeName;
            clone.Value = this.Value;
            clone.Nullable = this.Nullable;
            return clone;
        }

        public override string GetString()
        {
            string sRetVal=string.Empty;
            if (m_Value != null)
            {
				// The text comes from the yes/no resources, so it is localized and cannot be read
				// back by bool.TryParse.
				sRetVal = ((bool)m_Value == true) ? Resources.IDS_YES : Resources.IDS_NO;
            }
            return sRetVal;
        }

        public override string GetString(string sFormat)
        {
			// The format is applied to the yes/no text, not to the bool, so numeric or boolean
			// format specifiers have no effect.
			return string.Format(sFormat, GetString());
        }




    }




    public class CDbValueDateTime : CDbValueBase
    {
        private static DateTime s_dtMinValue =System.DateTime.MinValue;
        private static DateTime s_dtMaxValue = System.DateTime.MaxValue;
        private static DtFormat s_eDateTimeFormat = DtFormat.eShortDateOnly;



        public override Object Value
        {
            get
            {
                if (m_Value != null)
                    return (m_Value);
                else
                    return (null);
            }
            set
            {
                // assign value
                if ((value != null) && (value.GetType() != typeof(DBNull)))
                {
                    // The range check runs before the conversion, so a value outside MinValue and
                    // MaxValue throws ArgumentOutOfRangeException and the old value stays.
                    if (TestValue(value))
                    {
                        m_Value = System.Convert.ToDateTime(value);
                    }
                    else
                        throw new System.ArgumentOutOfRangeException(Resources.IDS_ARGUMENT_OUT_OF_RANGE + ": " + AttributeName);
                }
                else
                {
                    // Both null and DBNull are rejected unless the value is nullable.
                    if (Nullable)
                        m_Value = null;
                    else
                        throw new System.ArgumentNullException(Resources.IDS_ARGUMENT_NULL + ": " + AttributeName);
                }
            }
        }

        /// <summary>
        /// Each instance copies the static bounds and format when it is built. Changing
        /// StaticMinValue, StaticMaxValue or StaticDateTimeFormat later affects only objects
        /// created after the change.
        /// </summary>
        protected DateTime m_dtMaxValue = s_dtMaxValue;
        protected DateTime m_dtMinValue = s_dtMinValue;
        protected DtFormat m_eDateTimeFormat = StaticDateTimeFormat;
        public DateTime MaxValue
        {
            get { return (m_dtMaxValue); }
            set { m_dtMaxValue = value; }
        }

        public DateTime MinValue
        {
            get { return (m_dtMinValue); }
            set { m_dtMinValue = value; }
        }

        /// <summary>
        /// Defines the date format used when the value is converted to a string
        /// </summary>
        public DtFormat DateTimeFormat
        {
            get { return m_eDateTimeFormat; }
            set { m_eDateTimeFormat = value; }
        }

       




        /// <summary>
        /// The static DateTimeMinValue will be replaced by DateTime.MinValue when this object is created
        /// This property allows to override this behaviour.
        /// </summary>
        public static DateTime StaticMinValue
        {
            get { return (s_dtMinValue); }
            set { s_dtMinValue = value; }
        }
        /// <summary>
        /// The static DateTimeMaxValue will be replaced by DateTime.MaxValue when this object is created
        /// This property allows to override this behaviour.
        /// </summary>
        public static DateTime StaticMaxValue
        {
            get { return (s_dtMaxValue); }
            set { s_dtMaxValue = value; }
        }


        /// <summary>
        /// Defines the global default setting for the date format used when the value is converted to a string
        /// The static DateTimeFormat will be set to this value when this object is created
        /// </summary>
        public static DtFormat StaticDateTimeFormat
        {
            get { return s_eDateTimeFormat; }
            set { s_eDateTimeFormat = value; }
        }

        public enum DtFormat
        {
            eShortDateOnly=0,
            eShortTimeOnly=1,
            /// <summary>
            /// Date and time, seconds and milliseconds always truncated to be 0
            /// </summary>
            eShortDateTime = 2,
            eShortDateTimeExact = 3
        }

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public CDbValueDateTime()
        {
            DataType = typeof(DateTime);
        }
        /// <summary>
        /// Constructor setting the attribute name
        /// </summary>
        /// <param name="sAttributeName"></param>
        public CDbValueDateTime(string sAttributeName)
        {
            DataType = typeof(DateTime);
            AttributeName = sAttributeName;
        }

        /// <summary>
        /// Constructor setting the attribute name and the value
        /// </summary>
        /// <param name="sAttributeName"></param>
        /// <param name="value"></param>
        public CDbValueDateTime(string sAttributeName, Object value)
        {
            DataType = typeof(DateTime);
            AttributeName = sAttributeName;
            Value = value;
        }

        /// <summary>
        /// Constructor setting the attribute name and the value
        /// </summary>
        /// <param name="sAttributeName"></param>
        /// <param name="value"></param>
        /// <param name="bNullable"></param>
        public CDbValueDateTime(string sAttributeName, Object value, bool bNullable)
        {
            DataType = typeof(DateTime);
            AttributeName = sAttributeName;
            Nullable = bNullable;
            Value = value;
        }

      





        #endregion

        public override void SetString(string sValue)
        {
            // An empty string means null. For a non-nullable value this throws
            // ArgumentNullException.
            this.Value = (sValue != string.Empty) ? sValue : null;
        }

        /// <summary>
        /// Test if a string can be converted to the data type used in this value (this method is virtual in base class so you have to override it in the derived class)
        /// </summary>
        /// <param name="sValue"></param>
        public override bool TestString(string sValue)
        {
            bool bRetVal = false;

            if (string.IsNullOrEmpty(sValue))
                bRetVal = Nullable;
            else
            {
                DateTime dtValue;
                // A string that parses must still lie within MinValue and MaxValue.
                if (DateTime.TryParse(sValue, out dtValue))
                    bRetVal = TestValue(dtValue);
            }

            return bRetVal;
        }

        /// <summary>
        /// Test if a value can be converted to the data type used in this value (this method is virtual in base class so you have to override it in the derived class)
        /// </summary>
        /// <param name="value"></param>
        public override bool TestValue(object value)
        {
            if (value == null)
                return Nullable;
            // A DBNull that gets past this check fails Convert.ToDateTime inside the try, so the
            // method returns false.
            if ((value.GetType() == typeof(DBNull)) && ( ! Nullable ))
                return false;
            try
            {
                DateTime dtValue = System.Convert.ToDateTime(value);
                // Both bounds are inclusive. A value equal to MinValue or MaxValue passes.
                if (dtValue > m_dtMaxValue)
                    return false;
                if (dtValue < m_dtMinValue)
                    return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        public override string GetString()
        {
            if (m_Value != null)
            {
                // eShortDateOnly uses the short date pattern and eShortTimeOnly the long time
                // pattern. Both date-and-time formats print the short date followed by the long
                // time.
                if (m_eDateTimeFormat == DtFormat.eShortDateOnly)
                    return (string.Format("{0:d}", m_Value));
                else if (m_eDateTimeFormat == DtFormat.eShortTimeOnly)
                    return (string.Format("{0:T}", m_Value));
                else
                    return (string.Format("{0:d} {1:T}", m_Value, m_Value));
            }
            else
                return string.Empty;
        }
        /// <summary>
        /// Return value suitable for SQL query
        /// </summary>
        /// <param name="dbProduct">Database Product</param>
        /// <returns>Return value suitable for SQL query</returns>
        public override string GetSqlString(CDbObjectFactory.DatabaseProduct dbProduct)
        {
            if (m_Value != null)
            {
                switch (dbProduct)
                {
                    case CDbObjectFactory.DatabaseProduct.eOracle: return FormatDateForOracle(); 
                    case CDbObjectFactory.DatabaseProduct.eSqlServer: return FormatDateForSqlServer(); 
                    case CDbObjectFactory.DatabaseProduct.eMsAccess: return FormatDateForAccess();
                    case CDbObjectFactory.DatabaseProduct.eMySql: return FormatDateForMySql(); 
                    case CDbObjectFactory.DatabaseProduct.eDb2: return FormatDateForDb2(); 
                    // A product not listed here throws NotSupportedException instead of producing
                    // a literal.
                    default: throw new NotSupportedException(Resources.IDS_DB_NOT_SUPPORTED);
                }
            }
            else
                return "null";
        }
        private string FormatDateForOracle()
        {
            DateTime temp = (DateTime)m_Value;
            // The date-only form omits the time. Every other format, including
            // eShortDateTimeExact, is written down to whole seconds.
            if (m_eDateTimeFormat == DtFormat.eShortDateOnly)
                return string.Format("TO_DATE('{0:D2}.{1:D2}.{2:D4}', 'dd.mm.yyyy')",
                    temp.Day, temp.Month, temp.Year);
            else if (m_eDateTimeFormat == DtFormat.eShortTimeOnly)
                return string.Format("TO_DATE('{0:D2}:{1:D2}:{2:D2}', 'HH24:MI:SS')",
                    temp.Hour, temp.Minute, temp.Second);
            else
                return string.Format("TO_DATE('{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}', 'dd.mm.yyyy HH24:MI:SS')",
                    temp.Day, temp.Month, temp.Year, temp.Hour, temp.Minute, temp.Second);
        }

        private string FormatDateForSqlServer()
        {
            DateTime temp = (DateTime)m_Value;
            // Only eShortDateTimeExact adds milliseconds, padded to three digits, so 7 ms becomes
            // ".007".
            if (m_eDateTimeFormat == DtFormat.eShortDateOnly)
                return string.Format("convert(datetime, '{0:D2}.{1:D2}.{2:D4}', 104)",
                    temp.Day, temp.Month, temp.Year);
            else if (m_eDateTimeFormat == DtFormat.eShortTimeOnly)
                return string.Format("convert(datetime, '{0:D2}:{1:D2}:{2:D2}', 104)",
                    temp.Hour, temp.Minute, temp.Second);
            else if (m_eDateTimeFormat == DtFormat.eShortDateTimeExact)
                return string.Format("convert(datetime, '{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}.{6:D3}', 104)",
                 temp.Day, temp.Month, temp.Year, temp.Hour, temp.Minute, temp.Second, temp.Millisecond);
            else
                return string.Format("convert(datetime, '{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}', 104)",
                    temp.Day, temp.Month, temp.Year, temp.Hour, temp.Minute, temp.Second);
        }

        private string FormatDateForMySql()
        {
            DateTime temp = (DateTime)m_Value;
            if (m_eDateTimeFormat == DtFormat.eShortDateOnly)
                return string.Format("STR_TO_DATE('{0:D2}.{1:D2}.{2:D4}', '%d.%m.%Y')",
                    temp.Day, temp.Month, temp.Year);
            else if (m_eDateTimeFormat == DtFormat.eShortTimeOnly)
                return string.Format("STR_TO_DATE('{0:D2}:{1:D2}:{2:D2}', '%H:%i:%s')",
                    temp.Hour, temp.Minute, temp.Second);
            else if (m_eDateTimeFormat == DtFormat.eShortDateTimeExact)
                return string.Format("STR_TO_DATE('{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}.{6:D3}', '%d.%m.%Y %H:%i:%s.%f')",
                 temp.Day, temp.Month, temp.Year, temp.Hour, temp.Minute, temp.Second, temp.Millisecond);
            else
                return string.Format("STR_TO_DATE('{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}', '%d.%m.%Y %H:%i:%s')",
                    temp.Day, temp.Month, temp.Year, temp.Hour, temp.Minute, temp.Second);
        }

        private string FormatDateForDb2()
        {
            DateTime temp = (DateTime)m_Value;
            // DB2 literals put the parts in year-month-day order, and timestamps separate the time
            // parts with dots. For example, 9:05:03 becomes 09.05.03.
            if (m_eDateTimeFormat == DtFormat.eShortDateOnly)
                return string.Format("DATE('{0:D4}-{1:D2}-{2:D2}')",
                    temp.Year, temp.Month, temp.Day);
            else if (m_eDateTimeFormat == DtFormat.eShortTimeOnly)
                return string.Format("TIME ('{0:D2}:{1:D2}:{2:D2}')",
                    temp.Hour, temp.Minute, temp.Second);
            else if (m_eDateTimeFormat == DtFormat.eShortDateTimeExact)
                return string.Format("TIMESTAMP ('{0:D4}-{1:D2}-{2:D2} {3:D2}.{4:D2}.{5:D2}.{6:D3}')",
                 temp.Year, temp.Month, temp.Day, temp.Hour, temp.Minute, temp.Second, temp.Millisecond);
            else
                return string.Format("TIMESTAMP ('{0:D4}-{1:D2}-{2:D2} {3:D2}.{4:D2}.{5:D2}')",
                 temp.Year, temp.Month, temp.Day, temp.Hour, temp.Minute, temp.Second);
        }


        private string FormatDateForAccess()
        {
            throw new NotImplementedException(Resources.IDS_NOT_IMPLEMENTED);
        }

        /// <summary>
        /// Overloaded, strongly typed method for equality testing, also used internally
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool ValueEquals(CDbValueDateTime other)
        {
            if (other == null) { return false; }
            if (!this.IsValid || !other.IsValid)
            {
                return ((!this.IsValid) && (!other.IsValid));
            }

            if ((m_Value == null) || (other.m_Value == null) )
            {
                return ((m_Value == null) && (other.m_Value == null));
            }

            // Compared only when both sides are valid and non-null, so the casts cannot meet a
            // null.
            return (((DateTime)this.m_Value) == ((DateTime)other.m_Value));
        }

        /// <summary>
        /// Strongly typed method for equality testing, used also to override the Equals method of the base class.
        /// Will return false if other is not of the same type or derived type as this
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public override bool ValueEquals(CDbValueBase other)
        {
            return ValueEquals(other as CDbValueDateTime);
        }

        public override object Clone()
        {
            // The clone first becomes nullable so that copying a null Value cannot throw, and only
            // then takes the source's Nullable flag. MinValue and MaxValue are copied before the
            // value, so the clone checks it against the source's bounds.
            CDbValueDateTime clone = new CDbValueDateTime();
            clone.Nullable = true;
            clone.m_eDateTimeFormat = this.m_eDateTimeFormat;
            clone.m_dtMinValue = this.m_dtMinValue;
            clone.m_dtMaxValue = this.m_dtMaxValue;
            clone.AttributeName = this.AttributeName;
            clone.Value = this.Value;
            clone.Nullable = this.Nullable;
            return clone;
        }

        public DateTime? AsNullableDateTime()
        {
            DateTime? retVal=null;
            if (this.m_Value != null)
            {
                // A null value maps to a DateTime? with no value.
                retVal = new DateTime?(((DateTime)m_Value));
            }
            return retVal;
        }



    }






}
