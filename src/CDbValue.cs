/*
 * Holds one column value with its lower-cased attribute name and a data type kept as a .NET type
 * name string. The type is fixed either by the constructor or by the first non-null value
 * assigned. The Value setter and the string methods convert input into that type, and the Sql
 * methods render it as a literal or a where clause for a given database product. Null is kept as a
 * null m_Value, and DBNull from query results is stored as null too.
 */
using System;

namespace Allador.Data.Common
{
    public class CDbValue
    {
        /// <summary>
        /// Full type name such as "System.Int32"; an empty string means the type is not yet known.
        /// </summary>
        private String m_sDataType;
        private String m_sAttributeName;
        private Object m_Value;
        /// <summary>
        /// 3 means date and time in GetString and the date formatters; any other value means date
        /// only.
        /// </summary>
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
            // Throws on null instead of returning it, so callers check IsNull before reading.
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
                    // DBNull, as it comes from a filled DataSet, is stored as null.
                    if ( value.GetType().ToString() == "System.DBNull" )
                        // value is DBNull (otained from queried DataSet)
                        m_Value = null;
					else
					{
						// check data type, before converting
						if ( m_sDataType != "" )
						{
							// A value of the declared type is stored as it is; any other value
							// goes through ConvertValue. For example, the string "42" becomes the
							// Int32 42 when the type is System.Int32.
							if ( m_sDataType == value.GetType().ToString() )
								m_Value = value;
							else
								m_Value = ConvertValue(value,m_sDataType);
						}
						else
						{
							// An untyped value adopts the type of the first non-null value
							// assigned, and later values are converted to that type.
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
            // Names are stored lower-cased, so "Customer" is written as "customer" in where
            // clauses.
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
            // m_sDataType is cleared just before, so the setter takes the branch that adopts the
            // type of the given value.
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
        /// Converts by parsing the value's ToString text with the current culture, and throws the
        /// parse exception when the text does not fit. A boolean accepts "True" or "False", or else
        /// an integer where 0 is false and any other number is true, so "2" becomes true. A type
        /// name not listed throws ArgumentException.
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
            // An empty string sets null only when the value is nullable. Otherwise, and also when
            // parsing fails, it returns false and keeps the old value.
            bool bOk = false;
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
                if (objValue != null)
                {
                    m_Value = objValue;
                    bOk = true;
                }

            }
            return bOk;
        }


        /// <summary>
        /// Runs the same parse as SetString without storing the result.
        /// </summary>
        public bool TestString(string sValue)
        {
            return (TestStringPrivate(sValue) != null);
        }

        private Object TestStringPrivate(string sValue)
        {
            Object objRetVal=null;

            // A non-nullable value rejects an empty string; a nullable one goes on to parsing,
            // where for example an Int32 still fails on "".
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
                // Uses DateTime.TryParse with the current culture, so the accepted date order
                // depends on the machine settings.
                DateTime nValue = new DateTime();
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
            // A DateTime whose precision is not 3 is shown with the short date pattern "d", which
            // drops the time; every other value uses ToString.
            if (m_Value != null)
            {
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
            // The format string receives the value as argument {0}; a null value gives an empty
            // string without formatting.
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
            // Null becomes the literal null. A string is quoted with its single quotes doubled, so
            // O'Brien becomes 'O''Brien'. A boolean becomes 1 or 0, and a date is formatted for
            // the given product.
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
                        // Other products get the DateTime's ToString text, which depends on the
                        // current culture.
                        default : sRetVal = m_Value.ToString(); break;
                    }
                } 
                else if ( m_sDataType == "System.String" )
                {
                    string sValue = m_Value as string;
                    sRetVal = "'" + sValue.Replace("'", "''") + "'";
                }
                else if ( m_sDataType == "System.Boolean" )
                {
                    // Convert.ToInt16 turns true into 1 and false into 0.
                    sRetVal = System.Convert.ToInt16(m_Value).ToString();
                }
                else
                    // Numbers are written with the invariant culture, so a double keeps its point.
                    sRetVal = System.Convert.ToString(m_Value, System.Globalization.CultureInfo.InvariantCulture);
            }

            return sRetVal;
        }
        /// <summary>
        /// Writes day.month.year padded by D2 and D4, with the time only for precision 3, and names
        /// the same layout in TO_DATE's format mask.
        /// </summary>
        private string FormatDateForOracle()
        {
            DateTime temp = (DateTime)m_Value;
            if (m_nPrecision == 3)
                return string.Format("TO_DATE('{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}', 'dd.mm.yyyy HH24:MI:SS')",
                    temp.Day, temp.Month, temp.Year,temp.Hour,temp.Minute,temp.Second);
            else
                return string.Format("TO_DATE('{0:D2}.{1:D2}.{2:D4}', 'dd.mm.yyyy')",
                    temp.Day, temp.Month, temp.Year);
        }

        /// <summary>
        /// Style 104 of CONVERT reads dd.mm.yyyy, which matches the day.month.year text built here;
        /// the time is added only for precision 3.
        /// </summary>
        private string FormatDateForSqlServer()
        {
            DateTime temp = (DateTime)m_Value;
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
            // A non-null value gives, for example, customer = 'Miller' for attribute customer
            // holding Miller.
            return (m_sAttributeName + " = " + GetSqlString(dbProduct));
        }


    }
}
