/*
 * Fetches fail logs held on the checked terminals, shows them in a grid and marks them synced on
 * the terminal that sent them. Get Logs builds a LogRequestModel from an optional date range and
 * user id and sends it to each checked terminal. Responses come back through RemainedFailLogEvent,
 * whose handler adds the rows to the grid and then sends their ids back in one batch mark request.
 * Rows accumulate across requests until the clear button empties the grid.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using ObdaLor.Api;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Helpers;
using ObdaLor.Api.Models;
using ObdaLor.Server.ViewModel;

namespace ObdaLor.Server
{
    /// <summary>
    /// Interaction logic for RemainedFailLogWindow.xaml
    /// </summary>
    public partial class RemainedFailLogWindow
    {
        private readonly TiaraServerManager serverManager;
        private readonly ObservableCollection<DeviceListBoxModel> deviceList = new ObservableCollection<DeviceListBoxModel>();
        private readonly ObservableCollection<TrafficLogDataModel> trafficLogs = new ObservableCollection<TrafficLogDataModel>();

        public RemainedFailLogWindow(TiaraServerManager serverManager)
        {
            InitializeComponent();
            this.serverManager = serverManager;
            DeviceListBox.ItemsSource = deviceList;
            LogDataGrid.DataContext = trafficLogs;
            // The handler is attached in the constructor and detached in OnClosed.
            this.serverManager.RemainedFailLogEvent += ServerManagerOnRemainedFailLogEvent;
        }

        protected override void OnClosed(System.EventArgs e)
        {
            serverManager.RemainedFailLogEvent -= ServerManagerOnRemainedFailLogEvent;
            base.OnClosed(e);
        }

        private async void ServerManagerOnRemainedFailLogEvent(object sender, LogRequestEventArgs args)
        {
            // A null args or a missing or empty log array does nothing, so no mark request is
            // sent.
            if (args?.TrafficLogModel?.Logs?.Length > 0)
            {
                long[] ids = new long[args.TrafficLogModel.Logs.Length];
                var i = 0;
                // Invoke is synchronous, so ids is fully filled before the mark request below is
                // built.
                LogDataGrid.Dispatcher.Invoke(new System.Action(() =>
                {
                    foreach (TrafficLogDataModel item in args.TrafficLogModel.Logs)
                    {
                        trafficLogs.Add(item);
                        ids[i] = item.Id;
                        i++;
                    }
                }));

                // The ids are marked on the terminal that sent them, only after the rows have been
                // added to the grid.
                await serverManager.BatchMarkFailLogSyncedTask(((DeviceSender)sender).TerminalName,
                    new TrafficLogSyncMarkModel
                    {
                        Ids = ids
                    }).ConfigureAwait(false);
            }
        }

        private async void DeviceListBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            List<DeviceStatusModel> devices = await serverManager.GetStatusAsyncTask();
            foreach (DeviceStatusModel item in devices)
            {
                deviceList.Add(new DeviceListBoxModel(item.TerminalName, false));
            }
        }

        private async void GetLogsButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var request = new LogRequestModel();

            #region Date
            var fromDate = FromDatePicker.SelectedDate;
            var toDate = ToDatePicker.SelectedDate;

            if (fromDate.HasValue)
            {
                // Each date is converted with StaticHelpers.GetEpochTime; an unpicked date leaves
                // that bound unset on the request.
                request.StartDate = StaticHelpers.GetEpochTime(fromDate.Value);
            }

            if (toDate.HasValue)
            {
                request.EndDate = StaticHelpers.GetEpochTime(toDate.Value);
            }

            long userId = 0;
            try
            {
                // Blank or non-numeric text throws and is ignored, leaving userId at 0.
                userId = long.Parse(UserIdTextBox.Text);
            }
            catch (System.Exception)
            {
            }

            // Only a positive id filters by user; 0 or a negative value leaves UserId unset.
            if (userId > 0)
            {
                request.UserId = userId;
            }


            #endregion

            // The same request object goes to each checked terminal in turn, each call awaited
            // before the next.
            foreach (DeviceListBoxModel item in deviceList)
            {
                if (item.IsChecked)
                {
                    await serverManager.GetRemainedFailLogAsyncTask(item.Name, request).ConfigureAwait(false);
                }
            }
        }

        private void ClearGridButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Clearing only removes displayed rows; it does not touch what was already marked
            // synced.
            LogDataGrid.Dispatcher.Invoke(new System.Action(() =>
            {
                trafficLogs.Clear();
            }));
        }
    }
}
