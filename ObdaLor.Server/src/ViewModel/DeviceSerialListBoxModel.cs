using System.ComponentModel;

namespace ObdaLor.Server.ViewModel
{
	/// <summary>
	/// A terminal with its serial; the serial arrives after the row is shown, so the view is told
	/// of the change.
	/// </summary>
	public class DeviceSerialListBoxModel : INotifyPropertyChanged
	{
		private string serial;

		public DeviceSerialListBoxModel(string name, string serial, bool isChecked)
		{
			Name = name;
			this.serial = serial;
			IsChecked = isChecked;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string Name { get; private set; }

		public bool IsChecked { get; set; }

		public string Serial
		{
			get { return serial; }
			set
			{
				serial = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Serial)));
			}
		}
	}
}
