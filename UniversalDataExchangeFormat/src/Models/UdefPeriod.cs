using System;
using System.Xml.Serialization;

namespace UniversalDataExchangeFormat.Models
{
	/// <summary>
	/// Type for period information
	/// </summary>
	public class UdefPeriod
	{
		/// <summary>
		/// Plain backing fields with no validation: any int, including zero or negative, is stored
		/// as given, and PeriodName stays null until set.
		/// </summary>
		private int m_year;
		private int m_periodType;
		private int m_periodNumber;
		private string m_periodName;

		/// <summary>
		/// Get or set the calendar year
		/// </summary>
		public int Year
		{
			get { return m_year; }
			set { m_year = value; }
		}

		/// <summary>
		/// Get or set the definition of the period type of the given period
		/// </summary>
		public int PeriodType
		{
			get { return m_periodType; }
			set { m_periodType = value; }
		}

		/// <summary>
		/// Get or set the sequential number of the given period within the given year
		/// </summary>
		public int PeriodNumber
		{
			get { return m_periodNumber; }
			set { m_periodNumber = value; }
		}

		/// <summary>
		/// Get or set the name or alias associated with the given period if applicable
		/// </summary>
		public string PeriodName
		{
			// Null means no name was set; the getter returns it unchanged, so callers must handle
			// null.
			get { return m_periodName; }
			set { m_periodName = value; }
		}

	}
}
