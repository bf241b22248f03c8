/*
 * Builds typed database value objects, either from a CLR type or from a type name and nullable
 * flag read as text. It then sets the attribute name, nullability and, where given, an initial
 * value. Every named overload goes through the Type-based CreateDbValue, so the range limits
 * chosen there apply to all callers. DefaultDateFormat is static state that is read when each
 * DateTime value is created, so it must be set first to take effect.
 */
using System;

using Allador.Data.Common.Properties;

namespace Allador.Data.Common
{
    public static class CDbValueFactory
    {
        #region Create new value

        /// <summary>
        /// Maps each supported type to a value class and its limits. Narrower integers reuse
        /// CDbValueInt32 with tighter MinValue and MaxValue, so a short value rejects 40000 in
        /// TestValue. uint goes to CDbValueInt64 because uint.MaxValue exceeds Int32.MaxValue.
        /// decimal gets a CDbValueDouble with double limits, and float gets one capped at the float
        /// range. Any other type throws ArgumentException naming the type.
        /// </summary>
        public static CDbValueBase CreateDbValue(Type type)
        {
            if (type == typeof(int))
                return new CDbValueInt32();
            else if (type == typeof(uint))
                return new CDbValueInt64() { MaxValue = uint.MaxValue, MinValue = 0 };
            else if (type == typeof(long))
                return new CDbValueInt64();
            else if (type == typeof(short))
                return new CDbValueInt32() { MaxValue = short.MaxValue, MinValue = short.MinValue };
            else if (type == typeof(byte))
                return new CDbValueInt32() { MaxValue = byte.MaxValue, MinValue = 0 };
            else if (type == typeof(ushort))
                return new CDbValueInt32() { MaxValue = ushort.MaxValue, MinValue = 0 };
            else if (type == typeof(string))
                return new CDbValueString();
            else if (type == typeof(DateTime))
                return new CDbValueDateTime() { DateTimeFormat = DefaultDateFormat };
            else if (type == typeof(double))
                return new CDbValueDouble();
            else if (type == typeof(decimal))
                return new CDbValueDouble();
            else if (type == typeof(float))
                return new CDbValueDouble() { MaxValue = float.MaxValue, MinValue = float.MinValue };
            else if (type == typeof(bool))
                return new CDbValueBoolean();
            else
                throw new ArgumentException(String.Format(Allador.Data.Common.Properties.Resources.IDS_UNSUPPORTED_DATA_TYPE, type.ToString()));
        }

        public static CDbValueBase CreateDbValue(string sAttributeName, Type type)
        {
            CDbValueBase _retVal = CreateDbValue(type);
            _retVal.AttributeName = sAttributeName;

            return _retVal;
        }

        public static CDbValueBase CreateDbValue(string sAttributeName, Type type, bool bNullable)
        {
            CDbValueBase _retVal = CreateDbValue(type);
            _retVal.AttributeName = sAttributeName;
            _retVal.Nullable = bNullable;

            return _retVal;
        }

        /// <summary>
        /// Nullable is set before Value because the Value setter consults Nullable when it receives
        /// null or DBNull, so a null value is judged against the flag passed in here.
        /// </summary>
        public static CDbValueBase CreateDbValue(string sAttributeName, Type type, bool bNullable, object value)
        {
            CDbValueBase _retVal = CreateDbValue(type);
            _retVal.AttributeName = sAttributeName;
            _retVal.Nullable = bNullable;
            _retVal.Value = value;

            return _retVal;
        }

        /// <summary>
        /// The cast needs type to be typeof(DateTime). Another supported type gives a different
        /// class and the cast throws, while an unsupported type throws ArgumentException first.
        /// dtFormat replaces the DefaultDateFormat applied at creation.
        /// </summary>
        public static CDbValueBase CreateDbValue(string sAttributeName, Type type, bool bNullable, DateTime value, CDbValueDateTime.DtFormat dtFormat)
        {
            CDbValueDateTime _retVal = (CDbValueDateTime)CreateDbValue(type);
            _retVal.AttributeName = sAttributeName;
            _retVal.Nullable = bNullable;
            _retVal.DateTimeFormat = dtFormat;
            _retVal.Value = value;

            return _retVal;
        }

        /// <summary>
        /// Static, so one setting affects every DateTime value that any caller creates afterward.
        /// </summary>
        static CDbValueDateTime.DtFormat m_eDateTimeFormat;
        public static CDbValueDateTime.DtFormat DefaultDateFormat
        {
            get { return CDbValueFactory.m_eDateTimeFormat; }
            set { CDbValueFactory.m_eDateTimeFormat = value; }
        }

        #endregion

        #region Instantiation from schema

        /// <summary>
        /// Only the exact text "false" disallows nulls. null, "False", "0" or any other text leave
        /// the value nullable.
        /// </summary>
        public static CDbValueBase CreateDbValue(string sAttibuteName, string sAttributeType, string sAttributeNullable)
        {
            bool bAllowNulls = sAttributeNullable != null ? (sAttributeNullable == "false" ? false : true) : true;

            return CreateDbValue(sAttibuteName, sAttributeType, bAllowNulls);
        }

        /// <summary>
        /// Matches Type.Name, so only "Int32", "Double", "String", "DateTime" and "Boolean" are
        /// recognised. Any other name, such as "Int64" or "Decimal", returns null instead of
        /// throwing, so callers must check the result.
        /// </summary>
        public static CDbValueBase CreateDbValue(string sAttibuteName, string sAttributeType, bool bNullable)
        {
            CDbValueBase _retVal = null;

            if (sAttributeType == typeof(int).Name)
                _retVal = CreateDbValue(sAttibuteName, typeof(int), bNullable);
            else if (sAttributeType == typeof(double).Name)
                _retVal = CreateDbValue(sAttibuteName, typeof(double), bNullable);
            else if (sAttributeType == typeof(string).Name)
                _retVal = CreateDbValue(sAttibuteName, typeof(string), bNullable);
            else if (sAttributeType == typeof(DateTime).Name)
                _retVal = CreateDbValue(sAttibuteName, typeof(DateTime), bNullable);
            else if (sAttributeType == typeof(bool).Name)
                _retVal = CreateDbValue(sAttibuteName, typeof(bool), bNullable);

            return _retVal;
        }

        #endregion
    }
}
