/*
 * Lets the user pick devices, a date range and a page, request each checked device's logs, and
 * collect the returned rows in a grid. Device names come from the manager's status list when the
 * list box loads. Requests go out one device at a time. Log rows arrive separately through
 * DeviceLogEvent, which stays subscribed from construction until the window closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

using ObdaLor.Api;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Helpers;
using ObdaLor.Api.Models;
using ObdaLor.Server.ViewModel;

namespace ObdaLor.Server
{
	public partial class DeviceLogWindow
	{
		private readonly TiaraServerManager serverManager;
		/// <summary>
		/// Holds one entry per terminal name, all unchecked at first; IsChecked decides which
		/// devices GetLogsButton queries.
		/// </summary>
		private readonly ObservableCollection<DeviceListBoxModel> deviceList = new ObservableCollection<DeviceListBoxModel>();

		private readonly ObservableCollection<DeviceLogDataModel> deviceLogs = new ObservableCollection<DeviceLogDataModel>();


		public DeviceLogWindow(TiaraServerManager server)
		{
			InitializeComponent();
			serverManager = server;
			DeviceListBox.ItemsSource = deviceList;
			LogDataGrid.DataContext = deviceLogs;
			serverManager.DeviceLogEvent += ServerManagerOnDeviceLogEvent;
		}

		protected override void OnClosed(EventArgs e)
		{
			serverManager.DeviceLogEvent -= ServerManagerOnDeviceLogEvent;
			base.OnClosed(e);
		}

		private void ServerManagerOnDeviceLogEvent(object sender, DeviceLogEventArgs args)
		{
			// A null args, model or log array, or an empty array, skips the dispatcher call
			// entirely.
			if (args?.DeviceLogModel?.Logs?.Length > 0)
			{
				LogDataGrid.Dispatcher.Invoke(() =>
				{
					foreach (var log in args.DeviceLogModel.Logs)
					{
						deviceLogs.Add(log);
					}
				});
			}
		}

		private async void DeviceListBox_OnLoaded(object sender, RoutedEventArgs e)
		{
			var list = await serverManager.GetStatusAsyncTask();
			foreach (var item in list)
			{
				deviceList.Add(new DeviceListBoxModel(item.TerminalName, false));
			}
		}

		private void ClearGridButton_OnClick(object sender, RoutedEventArgs e)
		{
			LogDataGrid.Dispatcher.Invoke(() => { deviceLogs.Clear(); });
		}

		private async void GetLogsButton_OnClick(object sender, RoutedEventArgs e)
		{
			var request = new DeviceLogRequestModel();
			var fromDate = FromDatePicker.SelectedDate;
			var toDate = ToDatePicker.SelectedDate;
			var page = 0;

			try
			{
				// Empty or non-numeric text leaves page at 0.
				page = int.Parse(PageTextBox.Text);
			}
			catch (Exception)
			{
			}

			// Moves the end date to 23:59:59 of the picked day so the whole day is included; a
			// picked date of midnight on the 5th becomes 23:59:59 on the 5th.
			toDate = toDate?.AddHours(23).AddMinutes(59).AddSeconds(59);

			if (fromDate.HasValue) request.StartDate = StaticHelpers.GetEpochTime(fromDate.Value);
			if (toDate.HasValue) request.EndDate = StaticHelpers.GetEpochTime(toDate.Value);

			request.Page = page;

			foreach (var item in deviceList)
			{
				if (item.IsChecked)
				{
					// The call's result is not read; matching logs reach the grid through
					// ServerManagerOnDeviceLogEvent.
					await serverManager.GetDeviceLogAsyncTask(item.Name, request).ConfigureAwait(false);
				}
			}
		}
	}
}
