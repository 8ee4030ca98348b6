/*
 * Copies user records from the checked source terminals to the checked destination terminals
 * through the TiaraServerManager. The start button asks each checked source for its user id list,
 * and the list handler splits the ids into slices of at most BatchSize and requests user info for
 * each slice. The info handler then sends each batch it receives to every destination checked at
 * that moment. Requests go out as awaited manager tasks, while results come back through four
 * manager events that are subscribed after the device lists load and removed on close. Log appends
 * to the on-screen log from any thread.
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
    /// Interaction logic for MassUserInfoCopyWindow.xaml
    /// </summary>
    public partial class MassUserInfoCopyWindow
    {
        private readonly TiaraServerManager serverManager;

        public MassUserInfoCopyWindow(TiaraServerManager serverManager)
        {
            InitializeComponent();
            this.serverManager = serverManager;
            // The list boxes are bound to the empty collections here, and ObservableCollection
            // shows the items as the Loaded handler adds them.
            SourceListBox.ItemsSource = sourceDeviceList;
            DestListBox.ItemsSource = destDeviceList;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Removing the handlers stops a closed window from reacting to later manager events
            // and lets the manager drop its references to it.
            serverManager.DeleteAllUsersEvent -= ServerManagerOnDeleteAllUsersEvent;
            serverManager.UserListEvent -= ServerManagerOnUserListEvent;
            serverManager.MassUserInfoEvent -= ServerManagerOnMassUserInfoEvent;
            serverManager.MassUserInsertEvent -= ServerManagerOnMassUserInsertEvent;
            base.OnClosed(e);
        }

        private async void MassUserInfoCopyWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The bound lists are filled back on the UI thread; the handlers run on the manager's
            // threads, which is why Log marshals through the dispatcher.
            List<DeviceStatusModel> devices = await serverManager.GetStatusAsyncTask();
            foreach (DeviceStatusModel item in devices)
            {
                // Each terminal gets a separate item in each list, so checking it as a source does
                // not check it as a destination.
                sourceDeviceList.Add(new DeviceListBoxModel(item.TerminalName, false));
                destDeviceList.Add(new DeviceListBoxModel(item.TerminalName, false));
            }

            // Handlers are attached only after the device lists are filled.
            serverManager.DeleteAllUsersEvent += ServerManagerOnDeleteAllUsersEvent;
            serverManager.UserListEvent += ServerManagerOnUserListEvent;
            serverManager.MassUserInfoEvent += ServerManagerOnMassUserInfoEvent;
            serverManager.MassUserInsertEvent += ServerManagerOnMassUserInsertEvent;
        }

        private void ServerManagerOnMassUserInsertEvent(object sender, MassUserActionEventArgs args)
        {
            // A null args is treated the same as a false Result.
            if (args == null || !args.Result)
            {
                Log($"{((DeviceSender) sender).TerminalName} failed to add users.");
                return;
            }

            Log($"Users added to {((DeviceSender)sender).TerminalName}.");
        }

        private async void ServerManagerOnMassUserInfoEvent(object sender, MassUserInfoEventArgs args)
        {
            // An empty user array is reported as a failure even when Result is true.
            if (args == null || !args.Result || args.Users?.UserInfoModels == null || args.Users.UserInfoModels.Length == 0)
            {
                Log($"{((DeviceSender)sender).TerminalName} failed to send user informations.");
                return;
            }

            // Destination checkboxes are read when each batch arrives, not when the copy started,
            // so changing them mid-copy changes where later batches go.
            foreach (DeviceListBoxModel item in destDeviceList)
            {
                if (item.IsChecked)
                {
                    Log($"Sending users to {item.Name}");
                    Log($"First user id: {args.Users.UserInfoModels[0].Id}");
                    // Each checked destination gets the batch in turn, and the next one waits for
                    // the previous insert task to finish.
                    await serverManager.MassUserInsertTask(item.Name, args.Users).ConfigureAwait(false);
                }
            }
        }

        private async void ServerManagerOnUserListEvent(object sender, UserListEventArgs args)
        {
            var deviceSender = (DeviceSender)sender;
            if (args?.UserListModel?.UserIds != null && args.UserListModel.UserIds.Length != 0)
            {
                Log($"{DateTime.Now}:User List Received From {deviceSender.TerminalName}");
                int length = args.UserListModel.UserIds.Length;
                int steps = 0;
                int remained = 0;
                // Example: 250 ids gives steps 2 and remained 50, then steps 3; 40 ids gives one
                // step; 200 ids gives exactly 2 steps.
                if (length < BatchSize)
                {
                    steps = 1;
                    remained = length;
                }
                else
                {
                    steps = length / BatchSize;
                    remained = length % BatchSize;
                    if (remained > 0)
                        steps++;
                }

                // With 250 ids the steps pass ids[0]–ids[99], ids[100]–ids[199] and
                // ids[200]–ids[249]; only the first and last id of each slice are sent, not the
                // ids between them.
                for (int i = 0; i < steps; i++)
                {
                    long from, to;
                    // The last step ends at the final id, so it also covers a remainder shorter
                    // than BatchSize.
                    if (i == steps - 1) // If Last Time
                    {
                        from = args.UserListModel.UserIds[i * BatchSize];
                        to = args.UserListModel.UserIds[length - 1];
                        await serverManager.GetMassUserInfoTask(deviceSender.TerminalName, new MassUserIdModel(from, to)).ConfigureAwait(false);
                    }
                    else
                    {
                        from = args.UserListModel.UserIds[i * BatchSize];
                        to = args.UserListModel.UserIds[(i * BatchSize) + (BatchSize - 1)];
                        await serverManager.GetMassUserInfoTask(deviceSender.TerminalName, new MassUserIdModel(from, to)).ConfigureAwait(false);
                    }

                    // The range is logged only after its request task has completed.
                    Log($"Device: {deviceSender.TerminalName}, From: {from}, To: {to}");
                }
            }
            else if (args != null && !args.Result)
            {
                // Reached only when the id list is missing or empty and Result is false; an empty
                // list with a true Result logs nothing.
                Log($"{DateTime.Now}:Get User List Failed From {deviceSender.TerminalName}");
            }
        }

        private void ServerManagerOnDeleteAllUsersEvent(object sender, SetActionEventArgs args)
        {
            // The terminal name comes from args rather than from the sender.
            Log(args.Result ? $"Terminal {args.TerminalName} Cleared!" : $"Delete All User Failed For Terminal {args.TerminalName}");
        }

        private async void StartCopyButton_OnClick(object sender, RoutedEventArgs e)
        {
            await GetUsers().ConfigureAwait(false);
        }

        private Task GetUsers()
        {
            // Task.Run moves the request loop off the UI thread.
            return Task.Run(async () =>
            {
                foreach (DeviceListBoxModel item in sourceDeviceList)
                {
                    if (item.IsChecked)
                    {
                        Log($"Get User List From Terminal {item.Name}");
                        // Sources are asked one at a time; the returned ids are processed by
                        // ServerManagerOnUserListEvent, not here.
                        await serverManager.GetUserListAsyncTask(item.Name).ConfigureAwait(false);
                    }
                }
            });
        }

        /// <summary>
        /// Clears every checked destination in turn, independently of the copy flow.
        /// </summary>
        private async void DeleteAllUsersButton_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (DeviceListBoxModel item in destDeviceList)
            {
                if (item.IsChecked)
                {
                    Log($"Delete All Information From Terminal {item.Name}");
                    await serverManager.DeleteAllUsersAsyncTask(item.Name).ConfigureAwait(false);
                }
            }
        }

        private void Log(string log)
        {
            // Invoke blocks until the text is appended, so lines appear in the order Log is
            // called, whatever thread calls it.
            LogTextBlock.Dispatcher.Invoke(new Action(() =>
            {
                LogTextBlock.Text += $"{log}{Environment.NewLine}";
            }));
        }

        private readonly ObservableCollection<DeviceListBoxModel> sourceDeviceList =
            new ObservableCollection<DeviceListBoxModel>();

        private readonly ObservableCollection<DeviceListBoxModel> destDeviceList = new ObservableCollection<DeviceListBoxModel>();
        /// <summary>
        /// Largest number of ids covered by one user-info request.
        /// </summary>
        private const int BatchSize = 100;
    }
}
