/*
 * Shows the date and time settings reported by online terminals in a grid. The handler is attached
 * in the constructor, before any request is sent, so no reply is missed. When the grid loads, each
 * online terminal is asked for its settings. The replies arrive through the server manager's
 * event, not from the awaited calls, and each valid reply adds a row on the UI thread. The handler
 * is removed when the window closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ObdaLor.Api;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Definition;
using ObdaLor.Api.Models;
using ObdaLor.Server.ViewModel;

namespace ObdaLor.Server
{
    /// <summary>
    /// Interaction logic for DeviceDateTimeInfoWindow.xaml
    /// </summary>
    public partial class DeviceDateTimeInfoWindow
    {
        private readonly ObservableCollection<DeviceDateTimeInfoViewModel> deviceDateTimeInfoCollection = new ObservableCollection<DeviceDateTimeInfoViewModel>();
        private readonly TiaraServerManager serverManager;

        public DeviceDateTimeInfoWindow(TiaraServerManager serverManager)
        {
            InitializeComponent();
            this.serverManager                       =  serverManager;
            DeviceDateTimeInfoDataGrid.ItemsSource   =  deviceDateTimeInfoCollection;
            this.serverManager.GetDateTimeInfoEvent  += ServerManagerOnGetDateTimeInfoEvent;
        }

        protected override void OnClosed(EventArgs e)
        {
            serverManager.GetDateTimeInfoEvent -= ServerManagerOnGetDateTimeInfoEvent;
            base.OnClosed(e);
        }

        /// <summary>
        /// Replies without a terminal name, or without a date, clock type or date type model, are
        /// dropped. The time zone may be missing, in which case null is passed to the row.
        /// </summary>
        private void ServerManagerOnGetDateTimeInfoEvent(object sender, DeviceDateTimeInfoEventArgs args)
        {
            var deviceSender = (DeviceSender) sender;
            if (string.IsNullOrEmpty(deviceSender?.TerminalName)) return;

            if (args?.DeviceDateTimeInfoModel?.DateModel == null || args.DeviceDateTimeInfoModel.ClockTypeModel == null ||
                args.DeviceDateTimeInfoModel.DateTypeModel == null) return;

            // The grid's collection must be changed on its dispatcher thread, so the row is added
            // through Dispatcher.Invoke.
            DeviceDateTimeInfoDataGrid.Dispatcher.Invoke(() =>
            {
                deviceDateTimeInfoCollection.Add(new DeviceDateTimeInfoViewModel(deviceSender.TerminalName, args.DeviceDateTimeInfoModel.DateModel.Date,
                                                                                 args.DeviceDateTimeInfoModel.DateTypeModel.GetDateType(),
                                                                                 args.DeviceDateTimeInfoModel.ClockTypeModel.GetClockType(),
                                                                                 args.DeviceDateTimeInfoModel.TimeZoneModel?.TimeZone));
            });
        }


        private async  void DeviceDateTimeInfoDataGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The requests go out one after another. Offline terminals are skipped, so they get no
            // row.
            var deviceStatusList =  await serverManager.GetStatusAsyncTask().ConfigureAwait(false);
            foreach (var deviceStatus in deviceStatusList)
            {
                if(!deviceStatus.IsOnline) continue;
                await serverManager.GetDateTimeInfoAsyncTask(deviceStatus.TerminalName).ConfigureAwait(false);
            }


        }
    }
}
