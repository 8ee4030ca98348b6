/*
 * Runs a read, modify, write and reboot chain on checked terminals. Get Settings asks each checked
 * device for its settings. When TiaraSettingsEvent reports success, the settings are logged as
 * JSON, FingerprintOnTheCard is cleared, and the model is sent back. When SetTiaraSettingsEvent
 * reports success, that terminal is rebooted, and RebootEvent appends the outcome. All three
 * handlers are attached in the constructor and removed on close.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

using Newtonsoft.Json;

using ObdaLor.Api;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Models;
using ObdaLor.Server.ViewModel;

namespace ObdaLor.Server
{
	public partial class DeviceSettingsWindow
	{
		private readonly TiaraServerManager serverManager;
		private readonly ObservableCollection<DeviceListBoxModel> deviceList = new ObservableCollection<DeviceListBoxModel>();

		public DeviceSettingsWindow(TiaraServerManager serverManager)
		{
			InitializeComponent();
			this.serverManager = serverManager;
			DeviceListBox.ItemsSource = deviceList;

			this.serverManager.TiaraSettingsEvent += ServerManagerOnTiaraSettingsEvent;
			this.serverManager.SetTiaraSettingsEvent += ServerManagerOnSetTiaraSettingsEvent;
			this.serverManager.RebootEvent += ServerManagerOnRebootEvent;
		}

		protected override void OnClosed(EventArgs e)
		{
			serverManager.TiaraSettingsEvent -= ServerManagerOnTiaraSettingsEvent;
			serverManager.SetTiaraSettingsEvent -= ServerManagerOnSetTiaraSettingsEvent;
			serverManager.RebootEvent -= ServerManagerOnRebootEvent;
			base.OnClosed(e);
		}

		private void ServerManagerOnRebootEvent(object sender, SetActionEventArgs args)
		{
			SettingsTextBlock.Dispatcher.Invoke(() => { SettingsTextBlock.Text += $"\r\nTerminal {args.TerminalName} Reboot Result: {args.Result}\r\n"; });
		}

		private async void ServerManagerOnSetTiaraSettingsEvent(object sender, SetActionEventArgs args)
		{
			SettingsTextBlock.Dispatcher.Invoke(() =>
			{
				SettingsTextBlock.Text += $"\r\nTerminal {args.TerminalName} Setting Update Result: {args.Result}\r\n";
			});
			// The reboot is requested only when the device reports that the write succeeded; a
			// failed write only appends its result.
			if (args.Result)
			{
				await serverManager.RebootTiaraAsyncTask(args.TerminalName).ConfigureAwait(false);
			}
		}

		private void ServerManagerOnTiaraSettingsEvent(object sender, TiaraSettingsEventArgs args)
		{
			var device = (DeviceSender) sender;

			// A failed read does nothing, so no settings are written back for that terminal.
			if (args.Result)
			{
				try
				{
					// Serializing before the change below means the logged JSON shows the settings
					// as the device sent them.
					var jsonSettings = JsonConvert.SerializeObject(args.TiaraSettings);

					SettingsTextBlock.Dispatcher.Invoke(() => { SettingsTextBlock.Text += $"{device.TerminalName} : {jsonSettings}\r\n"; });

					var model = args.TiaraSettings;
					// The received object is changed in place and reused as the write request, so
					// every other setting goes back unchanged.
					model.ApprovalSetting.FingerprintOnTheCard = false;
					serverManager.SetTiaraSettingsAsyncTask(device.TerminalName, model);
				}
				catch (Exception e)
				{
					// A failure while serializing or setting the flag, such as a null
					// ApprovalSetting, is appended to the text block instead of leaving the
					// handler.
					SettingsTextBlock.Dispatcher.Invoke(() => { SettingsTextBlock.Text += $"{device.TerminalName} : Exception: {e.Message}\r\n"; });
				}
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

		private async void GetSettingsButton_OnClick(object sender, RoutedEventArgs e)
		{
			foreach (var item in deviceList)
			{
				if (item.IsChecked)
				{
					await serverManager.GetTiaraSettingsAsyncTask(item.Name).ConfigureAwait(false);
				}
			}
		}
	}
}
