using System;

namespace Allador.Data.Common
{
	/// <summary>
	/// Integer database value
	/// </summary>
	public class CDbValueInt64 : CDbValueBase
	{
		#region Protected members
		
		protected Int64	m_nMaxValue = Int64.MaxValue;
		protected Int64	m_nMinValue = Int64.MinValue;

		#endregion

		#region Constructors

		/// <summary>
		/// constructor
		/// </summary>
		public CDbValueInt64()
		{
			DataType = typeof(System.Int64);
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="sAttributeName">name of the attribute</param>
		public CDbValueInt64(string sAttributeName)
		{
			DataType = typeof(System.Int64);
			AttributeName = sAttributeName;
		}

        /// <summary>
		/// constructor
		/// </summary>
		/// <param name="sAttributeName">name of the attribute</param>
		/// <param name="value">value</param>
        public CDbValueInt64(string sAttributeName, object value)
		{
			DataType = typeof(System.Int64);
			AttributeName = sAttributeName;
			Value = value;
		}

        /// <summary>
		/// constructor
		/// </summary>
		/// <param name="sAttributeName">name of the attribute</param>
		/// <param name="value">value</param>
		/// <param name="bNullable">value can be null?</param>
        public CDbValueInt64(string sAttributeName, object value, bool bNullable)
		{
			DataType = typeof(System.Int64);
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
				// DBNull is treated like null: the value is cleared if nullable, otherwise an
				// exception is thrown.
				if ((value != null) && (value.GetType() != typeof(System.DBNull)))
				{
					if (TestValue(value))
					{
						// Stored as a boxed Int64, which the casts in ValueEquals and
						// AsNullableInt64 depend on.
						m_Value = Convert.ToInt64(value);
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
		/// maximum value
		/// </summary>
		public Int64 MaxValue
		{
			get { return m_nMaxValue; }
			set { m_nMaxValue = value; }
		}

		/// <summary>
		/// minimum value
		/// </summary>
		public Int64 MinValue
		{
			get { return m_nMinValue; }
			set { m_nMinValue = value; }
		}

		#endregion

		#region Conversion methods

		/// <summary>
		/// overrides conversion from string
		/// </summary>
		/// <param name="sValue">string representation</param>
		public override void SetString(string sValue)
		{
			// An empty string means null; other text is converted by Convert.ToInt64 in the Value
			// setter.
			Value = (sValue == String.Empty) ? null : sValue;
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
			bool bRetVal = false;

			if (String.IsNullOrEmpty(sValue))
			{
				bRetVal = Nullable;
			}
			else
			{
				Int64 nValue;
				// Text outside the Int64 range fails TryParse and so tests as invalid.
				if (Int64.TryParse(sValue, out nValue))
				{
					bRetVal = TestValue(nValue);
				}
			}

			return bRetVal;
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
				// DBNull yields Nullable directly, without trying a conversion.
				if (value.GetType() == typeof(System.DBNull))
					return Nullable;

				try
				{
					// Convert.ToInt64 rounds fractional numbers to the nearest even integer on
					// ties; overflow throws and is caught below.
					Int64 i = Convert.ToInt64(value); 
					if (i > m_nMaxValue)
						return false;

					if (i < m_nMinValue)
						return false;
				}
				catch
				{
					return false;
				}

				return true;
			}
		}

		#endregion

		#region	Comparison

		/// <summary>
		/// object equality
		/// </summary>
		public bool ValueEquals(CDbValueInt64 other)
		{
			if (other == null)
				return false;

			// Two invalid values compare equal; a valid value never equals an invalid one.
			if (!IsValid || !other.IsValid)
				return !IsValid && !other.IsValid;

			if (m_Value == null || other.m_Value == null)
				return (m_Value == null) && (other.m_Value == null);

			return (((Int64) m_Value) == ((Int64) other.m_Value));
		}

		/// <summary>
		/// object equality
		/// </summary>
		public override bool ValueEquals(CDbValueBase other)
		{
			return ValueEquals(other as CDbValueInt64);
		}
		
		#endregion

		#region ICloneable Members

		/// <summary>
		/// object cloning
		/// </summary>
		public override object Clone()
		{
			CDbValueInt64 retVal = new CDbValueInt64();
			// Nullable is raised temporarily so that copying a null Value does not throw.
			retVal.Nullable = true;
			retVal.AttributeName = AttributeName;
			retVal.Value = Value;
			retVal.Nullable = Nullable;
			retVal.m_nMinValue = m_nMinValue;
			retVal.m_nMaxValue = m_nMaxValue;

			return retVal;
		}
		
		#endregion

		#region Conversion to native type

		public Int64?	AsNullableInt64()
		{
			Int64? i = new Int64?();
			if (m_Value != null)
				i = (Int64) m_Value;

			return i;
		}
		#endregion
	}
}
