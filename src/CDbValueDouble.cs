using System;
using System.Globalization;

namespace Allador.Data.Common
{
	/// <summary>
	/// double database value
	/// </summary>
	public class CDbValueDouble : CDbValueBase
	{
		#region Protected members

		/// <summary>
		/// Shared by every instance; it seeds m_nPrecision and m_sFormatString of instances created
		/// after a change.
		/// </summary>
		protected static int	s_nDefaultPrecision = 2;
		protected int		m_nPrecision = s_nDefaultPrecision;
		/// <summary>
		/// The format string is built from the default precision once, when the instance is
		/// created; changing DefaultPrecision later does not touch existing instances, and only the
		/// Precision setter rebuilds it.
		/// </summary>
		private string	m_sFormatString = String.Format("{{0:f{0}}}", s_nDefaultPrecision);
		protected double	m_dMaxValue = Double.MaxValue;
		protected double	m_dMinValue = Double.MinValue;

		#endregion

		#region Constructors

		/// <summary>
		/// constructor
		/// </summary>
		public CDbValueDouble()
		{
			DataType = typeof(double);
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="sAttributeName">name of the attribute</param>
		public CDbValueDouble(string sAttributeName)
		{
			DataType = typeof(double);
			AttributeName = sAttributeName;
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="sAttributeName">name of the attribute</param>
		/// <param name="value">value</param>
		public CDbValueDouble(string sAttributeName, object value)
		{
			DataType = typeof(double);
			AttributeName = sAttributeName;
			Value = value;
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="sAttributeName">name of the attribute</param>
		/// <param name="value">value</param>
		/// <param name="bNullable">value can be null?</param>
		public CDbValueDouble(string sAttributeName, object value, bool bNullable)
		{
			DataType = typeof(double);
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
				// DBNull is handled like null, so a database null either clears the value or
				// throws, depending on Nullable.
				if ((value != null) && (value.GetType() != typeof(System.DBNull)))
				{
					if (TestValue(value))
					{
						// Stored as a boxed double, which the casts in ValueEquals and
						// AsNullableDouble depend on.
						m_Value = Convert.ToDouble(value);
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
		public double MaxValue
		{
			get { return m_dMaxValue; }
			set { m_dMaxValue = value; }
		}

		/// <summary>
		/// minimum value
		/// </summary>
		public double MinValue
		{
			get { return m_dMinValue; }
			set { m_dMinValue = value; }
		}

		/// <summary>
		/// default precision - number of decimal digits
		/// </summary>
		static public int DefaultPrecision
		{
			get { return s_nDefaultPrecision; }
			set { s_nDefaultPrecision = value; }
		}

		/// <summary>
		/// precision - number of decimal digits
		/// </summary>
		public int Precision
		{
			get { return m_nPrecision; }
			set
			{
				m_nPrecision = value;
				// Setting Precision overwrites any custom FormatString; for example, 3 gives
				// "{0:f3}".
				FormatString = "{0:f" + m_nPrecision + "}";
			}
		}

		/// <summary>
		/// format string using in conversion to string
		/// </summary>
		public string FormatString
		{
			get { return m_sFormatString; }
			set { m_sFormatString = value; }
		}

		#endregion

		#region Conversion methods

		/// <summary>
		/// overrides conversion to string
		/// </summary>
		/// <returns>string representation</returns>
		public override string GetString()
		{
			if (m_Value == null)
				return String.Empty;
			else
				return String.Format(m_sFormatString, m_Value);
		}

		/// <summary>
		/// overrides conversion to string which can be embeded into sql expression
		/// </summary>
		/// <returns>string representation</returns>
		public override string GetSqlString(CDbObjectFactory.DatabaseProduct dbProduct)
		{
			if (m_Value == null)
                return "null";
			else
                return GetString().Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
		}

		/// <summary>
		/// overrides conversion from string
		/// </summary>
		/// <param name="sValue">string representation</param>
		public override void SetString(string sValue)
		{
			Value = (sValue == String.Empty) ? null : sValue;
		}

		#endregion

		#region Value test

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
				double dValue;
				// TryParse uses the current culture, the same as GetString, so a formatted value
				// can be tested again.
				if (double.TryParse(sValue, out dValue))
				{
					bRetVal = TestValue(dValue);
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
				if (value.GetType() == typeof(System.DBNull) && !Nullable)
					return false;

				try
				{
					double d = Convert.ToDouble(value); 
					if (d > m_dMaxValue)
						return false;

					if (d < m_dMinValue)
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

		#region Comparison

		/// <summary>
		/// object equality
		/// </summary>
		public bool ValueEquals(CDbValueDouble other)
		{
			if (other == null)
				return false;

			// Two invalid values compare equal; a valid value never equals an invalid one.
			if (!IsValid || !other.IsValid)
				return !IsValid && !other.IsValid;

			if (m_Value == null || other.m_Value == null)
				return (m_Value == null) && (other.m_Value == null);

			double a = (double) m_Value;
			double b = (double) other.m_Value;

			// The tolerance is 10 to the power of minus Precision, computed in decimal to avoid
			// binary rounding; for example, Precision 2 gives 0.01, so 1.004 equals 1.009.
			decimal one = 1.0M;
			for (int i = 0; i < m_nPrecision; i++)
				one /= 10.0M;

			return (Math.Abs(a - b) < (double) one);

		}

		/// <summary>
		/// object equality
		/// </summary>
		public override bool ValueEquals(CDbValueBase other)
		{
			return ValueEquals(other as CDbValueDouble);
		}
		
		#endregion
		
		#region ICloneable Members

		/// <summary>
		/// object cloning
		/// </summary>
		public override object Clone()
		{
			CDbValueDouble retVal = new CDbValueDouble();
			// Nullable is raised first so that copying a null Value cannot throw; the real setting
			// is restored afterwards.
			retVal.Nullable = true;
			retVal.AttributeName = AttributeName;
			retVal.Value = Value;
			retVal.Nullable = Nullable;
			retVal.m_nPrecision = m_nPrecision;
			retVal.m_sFormatString = m_sFormatString;
			retVal.m_dMinValue = m_dMinValue;
			retVal.m_dMaxValue = m_dMaxValue;

			return retVal;
		}
		
		#endregion

		#region Conversion to native type

		public double?	AsNullableDouble()
		{
			// Returns null when no value is stored; otherwise the stored boxed double is unboxed.
			double? d = new double?();
			if (m_Value != null)
				d = (double) m_Value;

			return d;
		}
		#endregion
	}
}
