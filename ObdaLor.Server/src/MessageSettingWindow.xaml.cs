/*
 * Sends one text message with display and hidden durations to every checked terminal. The send
 * button parses an optional comma-separated user id list and the two durations, builds a single
 * MessageDataModel, and hands it to each checked terminal in turn. Each terminal's outcome comes
 * back through SetMessageEvent, whose handler writes a green or red status line. The handler is
 * attached in the constructor and removed when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using ObdaLor.Api;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Models;
using ObdaLor.Server.ViewModel;

namespace ObdaLor.Server
{
    /// <summary>
    /// Interaction logic for MessageSettingWindow.xaml
    /// </summary>
    public partial class MessageSettingWindow
    {
        private readonly TiaraServerManager serverManager;

        public MessageSettingWindow(TiaraServerManager serverManager)
        {
            InitializeComponent();
            this.serverManager = serverManager;
            DeviceListBox.ItemsSource = deviceList;
            // Subscribing here means responses are handled even if the device list has not
            // finished loading.
            this.serverManager.SetMessageEvent += ServerManagerOnSetMessageEvent;
        }

        protected override void OnClosed(EventArgs e)
        {
            serverManager.SetMessageEvent -= ServerManagerOnSetMessageEvent;
            base.OnClosed(e);
        }

        /// <summary>
        /// Each response overwrites the status, so with several terminals only the last response to
        /// arrive stays visible.
        /// </summary>
        private void ServerManagerOnSetMessageEvent(object sender, SetActionEventArgs args)
        {
            if (args.Result)
            {
                // The status text is changed through the dispatcher because this handler may run
                // off the UI thread.
                StatusTextBlock.Dispatcher.Invoke(new Action(() =>
                {
                    StatusTextBlock.Text = "Message Saved.";
                    StatusTextBlock.Foreground = System.Windows.Media.Brushes.Green;
                }));
            }
            else
            {
                StatusTextBlock.Dispatcher.Invoke(new Action(() =>
                {
                    StatusTextBlock.Text = "Unable To Save Message.";
                    StatusTextBlock.Foreground = System.Windows.Media.Brushes.Red;
                }));
            }
        }

        private async void SendButton_OnClick(object sender, RoutedEventArgs e)
        {
            // When the box is empty, users stays null and the message is built without a user
            // list.
            long[] users = null;
            if (!string.IsNullOrEmpty(UsersTextBox.Text))
            {
                // Example: "12, 34" splits into "12" and " 34"; long.Parse accepts the surrounding
                // whitespace and gives [12, 34].
                string[] userIds = UsersTextBox.Text.Split(',');
                users = new long[userIds.Length];
                for (int i = 0; i < userIds.Length; i++)
                {
                    try
                    {
                        // An entry that fails to parse, or is empty as after a trailing comma,
                        // is logged to the console and nothing is sent.
                        users[i] = long.Parse(userIds[i]);
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine(exception);
                        // The status can be set directly because nothing has been awaited yet, so
                        // this still runs on the UI thread.
                        StatusTextBlock.Text = "Invalid User Id.";
                        StatusTextBlock.Foreground = System.Windows.Media.Brushes.Red;
                        return;
                    }
                }
            }

            // A blank duration box leaves its value at 0.
            var displayDuration = 0;
            var hiddenDuration = 0;
            if (!string.IsNullOrEmpty(DisplayDurationTextBox.Text))
            {
                // Any text that is not a whole int, such as "1.5", stops the send before anything
                // is built.
                if (!int.TryParse(DisplayDurationTextBox.Text, out displayDuration))
                {
                    StatusTextBlock.Text = "Invalid Duration.";
                    StatusTextBlock.Foreground = System.Windows.Media.Brushes.Red;
                    return;
                }
            }

            if (!string.IsNullOrEmpty(HiddenDurationTextBox.Text))
            {
                if (!int.TryParse(HiddenDurationTextBox.Text, out hiddenDuration))
                {
                    StatusTextBlock.Text = "Invalid Duration.";
                    StatusTextBlock.Foreground = System.Windows.Media.Brushes.Red;
                    return;
                }
            }

            // The same message instance is passed to every checked terminal.
            var message = new MessageDataModel
            {
                Users = users,
                Message = MessageTextBox.Text,
                DisplayDuration = displayDuration,
                HiddenDuration = hiddenDuration
            };

            foreach (DeviceListBoxModel item in deviceList)
            {
                if (item.IsChecked)
                {
                    // Terminals are sent to one after another; after the first await the loop may
                    // continue off the UI thread.
                    await serverManager.SetMessageAsyncTask(item.Name, message).ConfigureAwait(false);
                }
            }
        }

        private readonly ObservableCollection<DeviceListBoxModel> deviceList =
            new ObservableCollection<DeviceListBoxModel>();

        /// <summary>
        /// The terminal list is filled from the manager's current status when the list box loads.
        /// </summary>
        private async void DeviceListBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            List<DeviceStatusModel> devices = await serverManager.GetStatusAsyncTask();
            foreach (DeviceStatusModel item in devices)
            {
                deviceList.Add(new DeviceListBoxModel(item.TerminalName, false));
            }
        }
    }
}
