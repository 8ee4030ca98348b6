/*
 * Lets the user choose terminals and close their connections. When the list box loads, it asks the
 * server manager for every terminal's status and lists each one by name, unchecked. The close
 * button then walks that list and asks the server manager to close each checked terminal.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using ObdaLor.Api;
using ObdaLor.Server.ViewModel;

namespace ObdaLor.Server
{
    /// <summary>
    /// Interaction logic for ConnectionDropWindow.xaml
    /// </summary>
    public partial class ConnectionDropWindow
    {
        private readonly ObservableCollection<DeviceListBoxModel> deviceList = new ObservableCollection<DeviceListBoxModel>();
        private readonly TiaraServerManager serverManager;

        public ConnectionDropWindow(TiaraServerManager serverManager)
        {
            InitializeComponent();
            this.serverManager = serverManager;
            DeviceListBox.ItemsSource = this.deviceList;
        }

        /// <summary>
        /// Terminals are closed one at a time in list order, because each close call is awaited
        /// before the next starts.
        /// </summary>
        private async void CloseConnectionButton_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (DeviceListBoxModel device in deviceList)
                if (device.IsChecked)
                    await serverManager.CloseTerminalAsyncTask(device.Name).ConfigureAwait(false);
        }

        private async void DeviceListBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            var deviceStatusList = await serverManager.GetStatusAsyncTask();
            // Rows appear as they are added because this collection is the list box's item source.
            foreach (var deviceStatus in deviceStatusList) deviceList.Add(new DeviceListBoxModel(deviceStatus.TerminalName, false));
        }
    }
}
