using System;

using Allador.Data.Common.Properties;

namespace Allador.Data.Common
{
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
}
