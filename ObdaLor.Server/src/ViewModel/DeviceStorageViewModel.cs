/*
 * Holds one terminal's storage counters as plain settable longs. It does not implement
 * INotifyPropertyChanged, so changes made after binding are not pushed to the bound row.
 */
namespace ObdaLor.Server.ViewModel
{
	/// <summary>
	/// A row of DeviceStorageInfoWindow's grid: a terminal's storage counters.
	/// </summary>
	public class DeviceStorageViewModel
	{
		public string Terminal { get; set; }

		public long TotalDatabaseFreeSpace { get; set; }

		public long TotalDatabaseSpace { get; set; }

		public long TotalDatabaseUsedSpace { get; set; }

		public long TotalDeviceLogs { get; set; }

		public long TotalErrorLogs { get; set; }

		public long TotalFingers { get; set; }

		public long TotalFaces { get; set; }

		public long TotalTrafficLogs { get; set; }

		public long TotalRemainedTrafficLogs { get; set; }

		public long TotalUsers { get; set; }
	}
}
