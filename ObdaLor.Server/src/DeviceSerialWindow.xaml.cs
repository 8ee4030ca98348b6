/*
 * Reads and writes serial numbers for terminals picked from a checklist. Rows start with the
 * serial "None" and are filled in when GetSerialEvent reports back for a terminal. Send writes one
 * serial from the text box to every checked device. SetSerialEvent turns each result into a green
 * or red message. Both handlers are attached in the constructor and detached on close, so the
 * manager stops calling into a closed window.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

using ObdaLor.Api;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Models;
using ObdaLor.Protocol.Utility;
using ObdaLor.Server.ViewModel;

namespace ObdaLor.Server
{
	public partial class DeviceSerialWindow
	{
		private readonly TiaraServerManager serverManager;
		private readonly ObservableCollection<DeviceSerialListBoxModel> deviceList = new ObservableCollection<DeviceSerialListBoxModel>();

		public DeviceSerialWindow(TiaraServerManager serverManager)
		{
			InitializeComponent();
			this.serverManager = serverManager;
			DeviceListBox.ItemsSource = deviceList;

			this.serverManager.GetSerialEvent += ServerManagerOnGetSerialEvent;
			this.serverManager.SetSerialEvent += ServerManagerOnSetSerialEvent;
		}

		protected override void OnClosed(System.EventArgs e)
		{
			serverManager.GetSerialEvent -= ServerManagerOnGetSerialEvent;
			serverManager.SetSerialEvent -= ServerManagerOnSetSerialEvent;
			base.OnClosed(e);
		}

		private void ServerManagerOnSetSerialEvent(object sender, SetActionEventArgs args)
		{
			// Each result overwrites the previous message, so with several terminals only the last
			// reported one stays visible.
			MessageTextBlock.Dispatcher.Invoke(() =>
			{
				if (args.Result)
				{
					MessageTextBlock.Foreground = Brushes.Green;
					MessageTextBlock.Text = $"Set Serial Done For {args.TerminalName}";
				}
				else
				{
					MessageTextBlock.Foreground = Brushes.Red;
					MessageTextBlock.Text = $"Set Serial Failed For {args.TerminalName}";
				}
			});
		}


		private void ServerManagerOnGetSerialEvent(object sender, DeviceSerialEventArgs args)
		{
			// The sender's terminal name decides which rows to update; a sender of any other type
			// throws at this cast.
			var caller = (DeviceSender) sender;

			if (!string.IsNullOrEmpty(args?.DeviceSerialModel?.Serial))
			{
				foreach (var device in deviceList)
				{
					// Every row whose name matches gets the serial, not just the first one.
					if (device.Name.Equals(caller.TerminalName))
					{
						device.Serial = args.DeviceSerialModel.Serial;
						Trace.WriteLine(TraceLevel.Info, $"Device Serial : {device.Serial}");
					}
				}
			}
		}

		private async void DeviceListBox_OnLoaded(object sender, RoutedEventArgs e)
		{
			var list = await serverManager.GetStatusAsyncTask();
			foreach (var item in list)
			{
				deviceList.Add(new DeviceSerialListBoxModel(item.TerminalName, "None", false));
			}
		}

		private async void GetSerialButton_OnClick(object sender, RoutedEventArgs e)
		{
			foreach (var device in deviceList)
			{
				if (device.IsChecked)
				{
					await serverManager.GetDeviceSerialAsyncTask(device.Name).ConfigureAwait(false);
				}
			}
		}

		private async void SendButton_OnClick(object sender, RoutedEventArgs e)
		{
			// An empty box stops here, before any device is contacted.
			if (string.IsNullOrEmpty(SerialTextBox.Text))
			{
				MessageTextBlock.Foreground = Brushes.Red;
				MessageTextBlock.Text = "Please Enter Serial Number";
				return;
			}

			MessageTextBlock.Foreground = Brushes.Black;
			MessageTextBlock.Text = "Sending...";

			foreach (var device in deviceList)
			{
				if (device.IsChecked)
				{
					await serverManager.SetDeviceSerialAsyncTask(device.Name, new DeviceSerialModel(SerialTextBox.Text));
				}
			}

			// Shown once all awaited set calls return; a SetSerialEvent raised afterwards replaces
			// it with that terminal's outcome.
			MessageTextBlock.Foreground = Brushes.Green;
			MessageTextBlock.Text = "Sent!";
		}
	}
}
