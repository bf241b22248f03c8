using System;

using Allador.Data.Common.Properties;

namespace Allador.Data.Common
{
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
}
