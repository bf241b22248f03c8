using System;

using Allador.Data.Common.Properties;

namespace Allador.Data.Common
{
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
