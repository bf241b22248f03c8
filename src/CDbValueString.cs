using System;

namespace Allador.Data.Common
{
	/// <summary>
	/// string database value
	/// </summary>
	public class CDbValueString : CDbValueBase
	{
		#region Protected members
		
		protected int	m_nMaxLength = int.MaxValue;
		protected int	m_nMinLength;

		#endregion

		#region Constructors

		/// <summary>
		/// constructor
		/// </summary>
		public CDbValueString()
		{
			DataType = typeof(System.String);
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="sAttributeName">name of the attribute</param>
		public CDbValueString(string sAttributeName)
		{
			DataType = typeof(System.String);
			AttributeName = sAttributeName;
		}

        /// <summary>
		/// constructor
		/// </summary>
		/// <param name="sAttributeName">name of the attribute</param>
		/// <param name="value">value</param>
        public CDbValueString(string sAttributeName, object value)
		{
			DataType = typeof(System.String);
			AttributeName = sAttributeName;
			Value = value;
		}

        /// <summary>
		/// constructor
		/// </summary>
		/// <param name="sAttributeName">name of the attribute</param>
		/// <param name="value">value</param>
		/// <param name="bNullable">value can be null?</param>
        public CDbValueString(string sAttributeName, object value, bool bNullable)
		{
			DataType = typeof(System.String);
			AttributeName = sAttributeName;
			Nullable = bNullable;
			Value = value;
		}

        #endregion

        #region Public properties

		/// <summary>
		/// Value property
		/// </summary>
		public override object Value
		{
			get
			{
				if (m_Value != null)
					return m_Value;
				else
					return null;
			}
			set
			{
				// An empty string is treated like null, so a non-nullable string can never hold
				// the empty string.
				if ((value != null) && (value.GetType() != typeof(System.DBNull)) && (value.ToString() != String.Empty))
				{
					if (TestString(value.ToString()))
					{
						// Any object is stored as its ToString text, so m_Value is always a string
						// or null.
						m_Value = value.ToString();
					}
					else
					{
						throw new ArgumentOutOfRangeException(Allador.Data.Common.Properties.Resources.IDS_ARGUMENT_OUT_OF_RANGE + ": " + AttributeName);
					}
				}
				else
				{
					if (Nullable)
						m_Value = null;
					else
						throw new ArgumentNullException(Allador.Data.Common.Properties.Resources.IDS_ARGUMENT_NULL + ": " + AttributeName);
				}
			}
		}

		/// <summary>
		/// maximum length
		/// </summary>
		public int MaxLength
		{
			get { return m_nMaxLength; }
			set { m_nMaxLength = value; }
		}

		/// <summary>
		/// minimum length
		/// </summary>
		public int MinLength
		{
			get { return m_nMinLength; }
			set { m_nMinLength = value; }
		}

		#endregion

		#region Conversion methods

		/// <summary>
		/// overrides conversion from string
		/// </summary>
		/// <param name="sValue">string representation</param>
		public override void SetString(string sValue)
		{
			Value = sValue;
		}

		#endregion

		#region Value test method

		/// <summary>
		/// overrides test of string value
		/// </summary>
		/// <param name="sValue">string representation</param>
		/// <returns>true if value is in range and type correct</returns>
		public override bool TestString(string sValue)
		{ 
			// Empty text is rejected only when not nullable; length limits are still checked
			// afterwards, so MinLength above zero rejects it too.
			if ((sValue == String.Empty) && (!Nullable))
				return false;

			// TestString throws a NullReferenceException on null input; callers pass null through
			// TestValue instead.
			if (sValue.Length > m_nMaxLength)
				return false;

			if (sValue.Length < m_nMinLength)
				return false;

			return true;
		}

		/// <summary>
		/// overrides test of object value
		/// </summary>
		/// <param name="value">string representation</param>
		/// <returns>true if value is in range and type correct</returns>
		public override bool TestValue(object value)
		{
			if (value == null)
			{
				return Nullable;
			}
			else
			{
				// If DBNull is allowed, its ToString text, which is empty, is then checked against
				// the length limits.
				if (value.GetType() == typeof(System.DBNull) && !Nullable)
					return false;

				return TestString(value.ToString());
			}
		}

		#endregion

		#region Conversion

		/// <summary>
		/// overrides conversion to string which can be embeded into sql expression
		/// </summary>
		/// <returns>string representation</returns>
		public override string GetSqlString(CDbObjectFactory.DatabaseProduct dbProduct)
		{
			if (m_Value == null)
				return "null";
			else
			{
                string s = (string)m_Value;
                // Each single quote is doubled so the text stays inside one SQL literal; for
                // example, O'Neil becomes 'O''Neil'.
                return "'" + s.Replace("'", "''") + "'";
			}
		}

		#endregion

		#region	Comparison

		/// <summary>
		/// object equality
		/// </summary>
		public bool ValueEquals(CDbValueString other)
		{
			if (other == null)
				return false;

			if (!IsValid || !other.IsValid)
				return !IsValid && !other.IsValid;

			if (m_Value == null || other.m_Value == null)
				return (m_Value == null) && (other.m_Value == null);

			// String.Equals compares ordinally and is case-sensitive.
			return (String.Equals((string) m_Value, (string) other.m_Value));
		}

		/// <summary>
		/// object equality
		/// </summary>
		public override bool ValueEquals(CDbValueBase other)
		{
			return ValueEquals(other as CDbValueString);
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// object cloning
		/// </summary>
		public override object Clone()
		{
			CDbValueString retVal = new CDbValueString();
			// Nullable is raised temporarily so that copying a null Value does not throw.
			retVal.Nullable = true;
			retVal.AttributeName = AttributeName;
			retVal.Value = Value;
			retVal.Nullable = Nullable;
			retVal.m_nMinLength = m_nMinLength;
			retVal.m_nMaxLength = m_nMaxLength;

			return retVal;
		}
		
		#endregion
	}
}
