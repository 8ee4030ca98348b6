namespace ObdaLor.Server.ViewModel
{
	/// <summary>
	/// A terminal in a list of check boxes; the XAML binds Name and IsChecked.
	/// </summary>
	public class DeviceListBoxModel
	{
		public DeviceListBoxModel(string name, bool isChecked)
		{
			Name = name;
			IsChecked = isChecked;
		}

		public string Name { get; private set; }

		public bool IsChecked { get; set; }
	}
}
