/*
 * Sends time, date, combined date-time, clock type, date type and time zone settings to the
 * terminals the user checks. The checkable device list is filled from the server manager's status
 * when the list box loads. At that point, one trace handler is also subscribed to the five
 * set-result events, and it is removed again when the window closes. Each button builds a single
 * model from the form, then awaits one server manager call per checked device, in list order.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using ObdaLor.Api;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Definition;
using ObdaLor.Api.Helpers;
using ObdaLor.Api.Models;
using ObdaLor.Server.ViewModel;

namespace ObdaLor.Server
{
    /// <summary>
    /// Interaction logic for DateTimeWindow.xaml
    /// </summary>
    public partial class DateTimeWindow
    {
        private readonly ObservableCollection<DeviceListBoxModel> deviceList = new ObservableCollection<DeviceListBoxModel>();
        private readonly TiaraServerManager serverManager;

        public DateTimeWindow(TiaraServerManager serverManager)
        {
            InitializeComponent();
            this.serverManager = serverManager;
            DeviceListBox.ItemsSource = deviceList;
        }

        /// <summary>
        /// Detaching the handlers stops the server manager from calling into a closed window. If
        /// the window closes before the list loaded, removing handlers that were never added does
        /// nothing.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            serverManager.SetTimeEvent -= ServerManagerOnSetTimeOrDateEvent;
            serverManager.SetDateEvent -= ServerManagerOnSetTimeOrDateEvent;
            serverManager.SetDateTimeEvent -= ServerManagerOnSetTimeOrDateEvent;
            serverManager.SetClockTypeEvent -= ServerManagerOnSetTimeOrDateEvent;
            serverManager.SetDateTypeEvent -= ServerManagerOnSetTimeOrDateEvent;

            base.OnClosed(e);
        }

        private async void DeviceListBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            var deviceStatusList = await serverManager.GetStatusAsyncTask();
            foreach (var deviceStatus in deviceStatusList) deviceList.Add(new DeviceListBoxModel(deviceStatus.TerminalName, false));

            // Subscribing only after the list is filled means results are traced only once the
            // window has loaded.
            serverManager.SetTimeEvent += ServerManagerOnSetTimeOrDateEvent;
            serverManager.SetDateEvent += ServerManagerOnSetTimeOrDateEvent;
            serverManager.SetDateTimeEvent += ServerManagerOnSetTimeOrDateEvent;
            serverManager.SetClockTypeEvent += ServerManagerOnSetTimeOrDateEvent;
            serverManager.SetDateTypeEvent += ServerManagerOnSetTimeOrDateEvent;
        }

        /// <summary>
        /// One handler serves all five set-result events, so the trace cannot say which setting a
        /// result belongs to. It only records the terminal name and whether the setting succeeded.
        /// </summary>
        private void ServerManagerOnSetTimeOrDateEvent(object sender, SetActionEventArgs args)
        {
            Protocol.Utility.Trace.WriteLine(Protocol.Utility.TraceLevel.Info,
                                             args.Result ? $"Set Time/Date Done For {args.TerminalName}" : $"Set Time/Date Failed For {args.TerminalName}");
        }

        private async void SetTimeButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // int.Parse throws on empty or non-numeric text. The catch below turns that into
                // an error trace, and nothing is sent.
                var hour = int.Parse(HourTextBox.Text);
                var minute = int.Parse(MinuteTextBox.Text);
                var second = int.Parse(SecondTextBox.Text);
                var time = new TimeModel(hour, minute, second);
                // The same time model is reused for every checked device. If a call throws, the
                // catch ends the loop, so later devices are skipped.
                foreach (DeviceListBoxModel device in deviceList)
                    if (device.IsChecked)
                        await serverManager.SetTimeAsyncTask(time, device.Name).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Protocol.Utility.Trace.WriteLine(Protocol.Utility.TraceLevel.Error, ex.Message);
            }
        }

        private async void SetDateButton_OnClick(object sender, RoutedEventArgs e)
        {
            var date = SetDatePicker.SelectedDate;
            // Without a picked date, the click does nothing.
            if (date == null) return;
            // The date is converted to an epoch value once and shared by all checked devices.
            var dateData = new DateModel(date.Value.GetEpochTime());

            foreach (DeviceListBoxModel device in deviceList)
                if (device.IsChecked)
                    await serverManager.SetDateAsyncTask(dateData, device.Name).ConfigureAwait(false);
        }

        private async void SetDateTimeButton_OnClick(object sender, RoutedEventArgs e)
        {
            var date = SetTimeDatePicker.SelectedDate;
            if (date == null) return;
            try
            {
                var hour = int.Parse(DateHourTextBox.Text);
                var minute = int.Parse(DateMinuteTextBox.Text);
                var second = int.Parse(DateSecondTextBox.Text);

                // AddHours, AddMinutes and AddSeconds carry overflow into larger units. For
                // example, hour 25, minute 0, second 0 gives 01:00:00 on the day after the picked
                // one. Minute 90 adds one hour and thirty minutes.
                var epoch = date.Value.AddHours(hour).AddMinutes(minute).AddSeconds(second).GetEpochTime();
                var dateData = new DateModel(epoch);
                foreach (DeviceListBoxModel device in deviceList)
                    if (device.IsChecked)
                        await serverManager.SetDateTimeAsyncTask(dateData, device.Name).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Protocol.Utility.Trace.WriteLine(Protocol.Utility.TraceLevel.Error, ex.Message);
            }
        }

        private async void SetClockTypeButton_OnClick(object sender, RoutedEventArgs e)
        {
            var type = new ClockTypeModel();

            // IsChecked is a nullable bool, so null counts as unchecked. If neither radio is
            // checked, the method returns without contacting any device.
            if (DigitalClockRadio.IsChecked != null && DigitalClockRadio.IsChecked.Value)
                type.SetClockType(ClockTypes.DIGITAL);
            else if (AnalogClockRadio.IsChecked != null && AnalogClockRadio.IsChecked.Value)
                type.SetClockType(ClockTypes.ANALOG);
            else
                return;
            foreach (DeviceListBoxModel device in deviceList)
                if (device.IsChecked)
                    await serverManager.SetClockTypeAsyncTask(type, device.Name).ConfigureAwait(false);
        }

        private async void SetDateTypeButton_OnClick(object sender, RoutedEventArgs e)
        {
            var type = new DateTypeModel();

            // The Persian radio maps to PersianCalendar and the Gregorian radio to GregorianCalendar.
            if (PersianDateRadio.IsChecked != null && PersianDateRadio.IsChecked.Value)
                type.SetDateType(DateTypes.PersianCalendar);
            else if (GregorianDateRadio.IsChecked != null && GregorianDateRadio.IsChecked.Value)
                type.SetDateType(DateTypes.GregorianCalendar);
            else
                return;
            // As with clock type, nothing is sent unless one of the two radios is checked.
            foreach (DeviceListBoxModel device in deviceList)
                if (device.IsChecked)
                    await serverManager.SetDateTypeAsyncTask(type, device.Name).ConfigureAwait(false);
        }

        private async void SyncDateTimeButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Taking one snapshot of the current time means every checked device gets the same
            // instant, even though later devices are contacted after earlier calls finish.
            var now = DateTime.Now;
            try
            {
                var dateData = new DateModel(now.GetEpochTime(TimeZoneInfo.Local));
                var timeZoneInfo = TimeZoneInfo.Local;
                foreach (DeviceListBoxModel device in deviceList)
                    if (device.IsChecked)
                    {
                        // Each device gets the local time zone first and the date-time second,
                        // before the loop moves on to the next device.
                        await serverManager.SetTimeZoneAsyncTask(timeZoneInfo, device.Name).ConfigureAwait(false);
                        await serverManager.SetDateTimeAsyncTask(dateData, device.Name).ConfigureAwait(false);
                    }
            }
            catch (Exception ex)
            {
                Protocol.Utility.Trace.WriteLine(Protocol.Utility.TraceLevel.Error, ex.Message);
            }
        }
    }
}
