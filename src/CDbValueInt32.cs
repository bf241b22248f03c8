using System;

namespace Allador.Data.Common
{
	/// <summary>
	/// Integer database value
	/// </summary>
	public class CDbValueInt32 : CDbValueBase
	{
		#region Protected members
		
		protected int	m_nMaxValue = Int32.MaxValue;
		protected int	m_nMinValue = Int32.MinValue;

		#endregion

		#region Constructors

		/// <summary>
		/// constructor
		/// </summary>
		public CDbValueInt32()
		{
			DataType = typeof(System.Int32);
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="sAttributeName">name of the attribute</param>
		public CDbValueInt32(string sAttributeName)
		{
			DataType = typeof(System.Int32);
			AttributeName = sAttributeName;
		}

        /// <summary>
		/// constructor
		/// </summary>
		/// <param name="sAttributeName">name of the attribute</param>
		/// <param name="value">value</param>
        public CDbValueInt32(string sAttributeName, object value)
		{
			DataType = typeof(System.Int32);
			AttributeName = sAttributeName;
			Value = value;
		}

        /// <summary>
		/// constructor
		/// </summary>
		/// <param name="sAttributeName">name of the attribute</param>
		/// <param name="value">value</param>
		/// <param name="bNullable">value can be null?</param>
        public CDbValueInt32(string sAttributeName, object value, bool bNullable)
		{
			DataType = typeof(System.Int32);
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
						// Stored as a boxed int, which the casts in ValueEquals and
						// AsNullableInt32 depend on.
						m_Value = Convert.ToInt32(value);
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
		public int MaxValue
		{
			get { return m_nMaxValue; }
			set { m_nMaxValue = value; }
		}

		/// <summary>
		/// minimum value
		/// </summary>
		public int MinValue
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
			// An empty string means null; other text is parsed by Convert.ToInt32 in the Value
			// setter, so "1.5" is rejected.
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
				int nValue;
				// TryParse fails on text outside the Int32 range, so such text tests as invalid
				// rather than out of range.
				if (Int32.TryParse(sValue, out nValue))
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
				// Unlike the double version, DBNull yields Nullable directly, without trying a
				// conversion.
				if (value.GetType() == typeof(System.DBNull))
					return Nullable;

				try
				{
					// Convert.ToInt32 rounds fractional numbers, so 2.5 becomes 2 and 3.5 becomes
					// 4; overflow throws and is caught below.
					int i = Convert.ToInt32(value); 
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
		public bool ValueEquals(CDbValueInt32 other)
		{
			if (other == null)
				return false;

			// Two invalid values compare equal; a valid value never equals an invalid one.
			if (!IsValid || !other.IsValid)
				return !IsValid && !other.IsValid;

			if (m_Value == null || other.m_Value == null)
				return (m_Value == null) && (other.m_Value == null);

			return (((int) m_Value) == ((int) other.m_Value));
		}

		/// <summary>
		/// object equality
		/// </summary>
		public override bool ValueEquals(CDbValueBase other)
		{
			return ValueEquals(other as CDbValueInt32);
		}
		
		#endregion

		#region ICloneable Members

		/// <summary>
		/// object cloning
		/// </summary>
		public override object Clone()
		{
			CDbValueInt32 retVal = new CDbValueInt32();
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

		public Int32?	AsNullableInt32()
		{
			Int32? i = new Int32?();
			if (m_Value != null)
				i = (Int32) m_Value;

			return i;
		}
		#endregion
	}
}
