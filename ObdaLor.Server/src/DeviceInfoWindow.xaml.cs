/*
 * Lists device information pushed by the server manager in a grid. Both handlers are attached when
 * the grid loads and detached when the window closes. Each one appends a row through the grid's
 * dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using ObdaLor.Api;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Models;

namespace ObdaLor.Server
{
    /// <summary>
    /// Interaction logic for DeviceInfoWindow.xaml
    /// </summary>
    public partial class DeviceInfoWindow
    {
        private readonly ObservableCollection<DeviceInfoModel> deviceInfoList = new ObservableCollection<DeviceInfoModel>();
        private readonly TiaraServerManager serverManager;

        public DeviceInfoWindow(TiaraServerManager serverManager)
        {
            InitializeComponent();
            DeviceInfoDataGrid.ItemsSource = deviceInfoList;
            this.serverManager = serverManager;
        }

        protected override void OnClosed(EventArgs e)
        {
            serverManager.DeviceInfoEvent -= ServerManagerOnDeviceInfoEvent;
            serverManager.DeviceConnectionClosedEvent -= ServerManagerOnDeviceConnectionClosedEvent;
            base.OnClosed(e);
        }

        /// <summary>
        /// A closed connection adds a new row instead of changing an existing one. The sender is
        /// read as a string, and any other type becomes a null name.
        /// </summary>
        private void ServerManagerOnDeviceConnectionClosedEvent(object sender)
        {
            DeviceInfoDataGrid.Dispatcher.Invoke(() =>
            {
                deviceInfoList.Add(new DeviceInfoModel(sender as string, false));
            });
        }

        private void ServerManagerOnDeviceInfoEvent(object sender, DeviceInfoEventArgs args)
        {
            // Each event appends the received model as is, so repeated reports from one device
            // produce several rows.
            DeviceInfoDataGrid.Dispatcher.Invoke(() => { deviceInfoList.Add(args.DeviceInfo); });
        }

        private void DeviceInfoDataGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            serverManager.DeviceInfoEvent += ServerManagerOnDeviceInfoEvent;
            serverManager.DeviceConnectionClosedEvent += ServerManagerOnDeviceConnectionClosedEvent;
        }
    }
}
