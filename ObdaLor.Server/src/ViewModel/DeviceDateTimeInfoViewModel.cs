namespace ObdaLor.Server.ViewModel
{
	/// <summary>
	/// A row of DeviceDateTimeInfoWindow's grid: a terminal's date (epoch milliseconds), date
	/// type, clock type and time zone.
	/// </summary>
	public class DeviceDateTimeInfoViewModel
	{
		public DeviceDateTimeInfoViewModel(string terminalName, long date, int dateType, int clockType, string timeZone)
		{
			TerminalName = terminalName;
			Date = date;
			DateType = dateType;
			ClockType = clockType;
			TimeZone = timeZone;
		}

		public string TerminalName { get; private set; }

		public long Date { get; private set; }

		public int DateType { get; private set; }

		public int ClockType { get; private set; }

		public string TimeZone { get; private set; }
	}
}
