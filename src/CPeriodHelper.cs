/*
 * Turns a named relative period into a start and end DateTime pair, and supplies a label for each
 * period. Labels come from a static descriptor table that every instance shares, and lookups scan
 * it linearly. EvaluatePeriod and EvaluatePeriodUTC only choose the reference time, local or UTC,
 * and hand it to EvaluateDateSpan, which does all the calendar arithmetic. Weeks start on Monday,
 * and most periods end at 23:59:59.999 on their last day.
 */
using System;

namespace Allador.Data.Common
{
	/// <summary>
	/// helper class for periodical selection
	/// </summary>
	public class CPeriodHelper
	{
		#region Member classes and enumarators

		/// <summary>
		/// Pairs a period with its display text. ToString returns the text, so a descriptor shows
		/// as its label wherever it is converted to a string.
		/// </summary>
		public class PeriodDescriptor
		{
			ePeriod		m_ePeriod;
			string		m_sText;

			public PeriodDescriptor(ePeriod period, string sText)
			{
				m_ePeriod = period;
				m_sText = sText;
			}

			public ePeriod Period { get { return m_ePeriod; } }
			public string Text { get { return m_sText; } }

			public override string ToString()
			{
				return m_sText;
			}
		}

		/// <summary>
		/// Values start at 1, so 0 matches no descriptor and falls to the default branch of
		/// EvaluateDateSpan.
		/// </summary>
		public enum ePeriod { eLastHour = 1, eToday, eYesterday, eThisWeek, eLastWeek, eThisMonth, eLastMonth, eThisYear, eLastYear, eAll, eTomorrow, eNextWeek, eNextMonth, eNextYear, eFuture };

		#endregion
		
		#region Period descriptors

		/// <summary>
		/// Resource labels are fetched once, during static initialisation, so a later culture
		/// change does not alter them.
		/// </summary>
		static private PeriodDescriptor[] m_PeriodDescriptors =
		{
			new PeriodDescriptor(ePeriod.eLastHour, Allador.Data.Common.Properties.Resources.IDS_LAST_HOUR),
			new PeriodDescriptor(ePeriod.eToday, Allador.Data.Common.Properties.Resources.IDS_TODAY),
			new PeriodDescriptor(ePeriod.eYesterday, Allador.Data.Common.Properties.Resources.IDS_YESTERDAY),
			new PeriodDescriptor(ePeriod.eThisWeek, Allador.Data.Common.Properties.Resources.IDS_THIS_WEEK),
			new PeriodDescriptor(ePeriod.eLastWeek, Allador.Data.Common.Properties.Resources.IDS_LAST_WEEK),
			new PeriodDescriptor(ePeriod.eThisMonth, Allador.Data.Common.Properties.Resources.IDS_THIS_MONTH),
			new PeriodDescriptor(ePeriod.eLastMonth, Allador.Data.Common.Properties.Resources.IDS_LAST_MONTH),
			new PeriodDescriptor(ePeriod.eThisYear, Allador.Data.Common.Properties.Resources.IDS_THIS_YEAR),
			new PeriodDescriptor(ePeriod.eLastYear, Allador.Data.Common.Properties.Resources.IDS_LAST_YEAR),
			new PeriodDescriptor(ePeriod.eAll, Allador.Data.Common.Properties.Resources.IDS_ALL),
			new PeriodDescriptor(ePeriod.eTomorrow, Allador.Data.Common.Properties.Resources.IDS_TOMORROW),
			new PeriodDescriptor(ePeriod.eNextWeek, Allador.Data.Common.Properties.Resources.IDS_NEXT_WEEK),
			new PeriodDescriptor(ePeriod.eNextMonth, Allador.Data.Common.Properties.Resources.IDS_NEXT_MONTH),
			new PeriodDescriptor(ePeriod.eNextYear, Allador.Data.Common.Properties.Resources.IDS_NEXT_YEAR),
			new PeriodDescriptor(ePeriod.eFuture, Allador.Data.Common.Properties.Resources.IDS_FUTURE)
		};

		/// <summary>
		/// Returns the static array itself, not a copy, so an entry replaced through it is seen by
		/// every instance.
		/// </summary>
		public PeriodDescriptor[] PeriodDescriptors { get { return m_PeriodDescriptors; } }

		/// <summary>
		/// Returns the first descriptor whose Period matches, or null if none does (for example for
		/// 0).
		/// </summary>
		public PeriodDescriptor GetPeriodDescriptor(ePeriod period)
		{
			PeriodDescriptor pd = null;
			foreach (PeriodDescriptor apd in m_PeriodDescriptors)
			{
				if (apd.Period == period)
				{
					pd = apd;
					break;
				}
			}

			return pd;
		}

		/// <summary>
		/// Falls back to an empty string when no descriptor exists for the period.
		/// </summary>
		public string GetPeriodLabel(ePeriod period)
		{
			string sPeriodLabel = String.Empty;
			PeriodDescriptor pd = GetPeriodDescriptor(period);
			if (pd != null)
			{
				sPeriodLabel = pd.Text;
			}

			return sPeriodLabel;
		}

		#endregion

		#region Period evaluation

		public void EvaluatePeriod(ePeriod period, out DateTime dateFrom, out DateTime dateTo)
		{
			DateTime dateReference = DateTime.Now;

			EvaluateDateSpan(period, dateReference, out dateFrom, out dateTo);
		}

		public void EvaluatePeriodUTC(ePeriod period, out DateTime dateFrom, out DateTime dateTo)
		{
			DateTime dateReference = DateTime.UtcNow;

			EvaluateDateSpan(period, dateReference, out dateFrom, out dateTo);
		}

		/// <summary>
		/// Boundaries built with new DateTime(...) take Kind Unspecified, whatever the reference's
		/// Kind. Values derived by adding to or subtracting from the reference keep its Kind.
		/// </summary>
		public void EvaluateDateSpan(ePeriod period, DateTime dateReference, out DateTime dateFrom, out DateTime dateTo)
		{
			switch (period)
			{
				case ePeriod.eLastHour:
					// Goes back 59:59.999, so from 10:30:00.000 the span starts at 09:30:00.001
					// and is just under one hour.
					dateFrom = dateReference - new TimeSpan(0, 0, 59, 59, 999);
					dateTo = dateReference;
					break;
				case ePeriod.eToday:
					dateFrom = new DateTime(dateReference.Year, dateReference.Month, dateReference.Day, 0, 0, 0, 0);
					dateTo = new DateTime(dateReference.Year, dateReference.Month, dateReference.Day, 23, 59, 59, 999);
					break;
				case ePeriod.eYesterday:
					dateFrom = new DateTime(dateReference.Year, dateReference.Month, dateReference.Day, 0, 0, 0, 0) - new TimeSpan(1, 0, 0, 0, 0);
                    // Yesterday's midnight plus 23:59:59.999 gives the last millisecond of that
                    // same day.
                    dateTo = dateFrom + new TimeSpan(0, 23, 59, 59, 999);
					break;
				case ePeriod.eThisWeek:
					// ((int)DayOfWeek + 6) % 7 counts days since Monday: Sunday 0 gives 6, Monday
					// 1 gives 0, Wednesday 3 gives 2. Subtracting that from today's midnight lands
					// on this week's Monday, and the end is the following Sunday at 23:59:59.999.
					dateFrom = new DateTime(dateReference.Year, dateReference.Month, dateReference.Day, 0, 0, 0, 0) - new TimeSpan(((int) dateReference.DayOfWeek + 6) % 7, 0, 0, 0);
                    dateTo = dateFrom + new TimeSpan(6, 23, 59, 59, 999);
					break;
				case ePeriod.eLastWeek:
					// Adds 7 to the days-since-Monday offset to reach the Monday of the previous
					// week.
					dateFrom = new DateTime(dateReference.Year, dateReference.Month, dateReference.Day, 0, 0, 0, 0) - new TimeSpan(((int) dateReference.DayOfWeek + 6) % 7 + 7, 0, 0, 0);
                    dateTo = dateFrom + new TimeSpan(6, 23, 59, 59, 999);
					break;
				case ePeriod.eThisMonth:
					dateFrom = new DateTime(dateReference.Year, dateReference.Month, 1, 0, 0, 0, 0);
					// DaysInMonth handles month length and leap years, so February in a leap year
					// ends on day 29.
					dateTo = new DateTime(dateReference.Year, dateReference.Month, DateTime.DaysInMonth(dateReference.Year, dateReference.Month), 23, 59, 59, 999);
					break;
				case ePeriod.eLastMonth:
					int nearestYear = dateReference.Year;
					int nearestMonth = dateReference.Month - 1;

					// January wraps to December of the previous year.
					if (nearestMonth == 0)
					{
						nearestYear--;
						nearestMonth = 12;
					}

					dateFrom = new DateTime(nearestYear, nearestMonth, 1, 0, 0, 0, 0);
					dateTo = new DateTime(nearestYear, nearestMonth, DateTime.DaysInMonth(nearestYear, nearestMonth), 23, 59, 59, 999);
					break;
				case ePeriod.eThisYear:
					dateFrom = new DateTime(dateReference.Year, 1, 1, 0, 0, 0, 0);
					dateTo = new DateTime(dateReference.Year, 12, 31, 23, 59, 59, 999);
					break;
				case ePeriod.eLastYear:
					dateFrom = new DateTime(dateReference.Year - 1, 1, 1, 0, 0, 0, 0);
					dateTo = new DateTime(dateReference.Year - 1, 12, 31, 23, 59, 59, 999);
					break;
				case ePeriod.eAll:
					// A fixed range from the start of 1800 to the end of 2999, not
					// DateTime.MinValue and MaxValue.
					dateFrom = new DateTime(1800, 1, 1, 0, 0, 0, 0);
					dateTo = new DateTime(2999, 12, 31, 23, 59, 59, 999);
					break;
				case ePeriod.eTomorrow:
					dateFrom = new DateTime(dateReference.Year, dateReference.Month, dateReference.Day, 0, 0, 0, 0) + new TimeSpan(1, 0, 0, 0, 0);
                    dateTo = dateFrom + new TimeSpan(0, 23, 59, 59, 999);
					break;
				case ePeriod.eNextWeek:
					// 7 minus the days since Monday gives the days to the next Monday: Monday
					// gives 7, Sunday gives 1.
					dateFrom = new DateTime(dateReference.Year, dateReference.Month, dateReference.Day, 0, 0, 0, 0) + new TimeSpan(7 - ((int) dateReference.DayOfWeek + 6) % 7, 0, 0, 0);
                    dateTo = dateFrom + new TimeSpan(6, 23, 59, 59, 999);
					break;
				case ePeriod.eNextMonth:
					int currYear = dateReference.Year;
					int currMonth = dateReference.Month + 1;

					// December wraps to January of the next year.
					if (currMonth == 13)
					{
						currYear++;
						currMonth = 1;
					}

					dateFrom = new DateTime(currYear, currMonth, 1, 0, 0, 0, 0);
					dateTo = new DateTime(currYear, currMonth, DateTime.DaysInMonth(currYear, currMonth), 23, 59, 59, 999);
					break;
				case ePeriod.eNextYear:
					dateFrom = new DateTime(dateReference.Year + 1, 1, 1, 0, 0, 0, 0);
					dateTo = new DateTime(dateReference.Year + 1, 12, 31, 23, 59, 59, 999);
					break;
				case ePeriod.eFuture:
					// Starts at tomorrow's midnight and is open-ended up to DateTime.MaxValue.
					dateFrom = new DateTime(dateReference.Year, dateReference.Month, dateReference.Day, 0, 0, 0, 0) + new TimeSpan(1, 0, 0, 0, 0);
					dateTo = DateTime.MaxValue;
					break;
				default:
					// Any other value, including 0, yields an empty span at the reference instant.
					dateFrom = dateReference;
					dateTo = dateReference;
					break;
			}
		}

		#endregion
	}
}
