/*
 * Fills a grid with one storage-statistics row per online terminal. When the grid loads, the
 * window subscribes to StorageInfoEvent, fetches the device status list, and requests storage info
 * from each online device in turn. Each reply is copied into a DeviceStorageViewModel and added on
 * the grid's dispatcher. The subscription is removed when the window closes.
 */
using System.Collections.ObjectModel;
using System.Windows;

using ObdaLor.Api;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Models;
using ObdaLor.Server.ViewModel;

namespace ObdaLor.Server
{
	public partial class DeviceStorageInfoWindow
	{
		private readonly TiaraServerManager serverManager;
		private readonly ObservableCollection<DeviceStorageViewModel> storageCollection = new ObservableCollection<DeviceStorageViewModel>();

		public DeviceStorageInfoWindow(TiaraServerManager serverManager)
		{
			InitializeComponent();
			this.serverManager = serverManager;
			DeviceStorageDataGrid.ItemsSource = storageCollection;
		}

		protected override void OnClosed(System.EventArgs e)
		{
			serverManager.StorageInfoEvent -= ServerManagerOnStorageInfoEvent;
			base.OnClosed(e);
		}

		private void ServerManagerOnStorageInfoEvent(object sender, DeviceStorageInfoEventArgs args)
		{
			// A null sender passes this cast and is stopped by the next check; a sender of any
			// other type throws.
			var device = (DeviceSender) sender;

			// Replies that lack a terminal name or a storage model add no row.
			if (string.IsNullOrEmpty(device?.TerminalName)) return;
			if (args?.DeviceStorageModel == null) return;

			var model = args.DeviceStorageModel;
			var storage = new DeviceStorageViewModel
			{
				Terminal = device.TerminalName,
				TotalDatabaseFreeSpace = model.TotalDatabaseFreeSpace,
				TotalDatabaseSpace = model.TotalDatabaseSpace,
				TotalDatabaseUsedSpace = model.TotalDatabaseUsedSpace,
				TotalDeviceLogs = model.TotalDeviceLogs,
				TotalErrorLogs = model.TotalErrorLogs,
				TotalFingers = model.TotalFingers,
				TotalFaces = model.TotalFaces,
				TotalTrafficLogs = model.TotalTrafficLogs,
				TotalRemainedTrafficLogs = model.TotalRemainedTrafficLogs,
				TotalUsers = model.TotalUsers
			};
			
			DeviceStorageDataGrid.Dispatcher.Invoke(() => { storageCollection.Add(storage); });
		}

		private async void DeviceStorageDataGrid_OnLoaded(object sender, RoutedEventArgs e)
		{
			// Subscribing before any request is sent means the handler is already attached when
			// replies to these requests are raised.
			serverManager.StorageInfoEvent += ServerManagerOnStorageInfoEvent;
			var status = await serverManager.GetStatusAsyncTask().ConfigureAwait(false);

			foreach (var device in status)
			{
				// Offline devices are skipped and get no row.
				if (device.IsOnline)
				{
					await serverManager.GetStorageInfoAsyncTask(device.TerminalName).ConfigureAwait(false);
				}
			}
		}
	}
}
