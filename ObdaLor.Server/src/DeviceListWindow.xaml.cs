/*
 * Shows the server manager's device status list in a grid, which is filled once when the window's
 * dock panel loads.
 */
using System.Windows;

using ObdaLor.Api;

namespace ObdaLor.Server
{
	public partial class DeviceListWindow
	{
		private readonly TiaraServerManager serverManager;

		public DeviceListWindow(TiaraServerManager serverManager)
		{
			InitializeComponent();
			this.serverManager = serverManager;
		}

		private async void DeviceListDockPanel_OnLoaded(object sender, RoutedEventArgs e)
		{
			DeviceListDataGrid.ItemsSource = await serverManager.GetStatusAsyncTask();
		}
	}
}
