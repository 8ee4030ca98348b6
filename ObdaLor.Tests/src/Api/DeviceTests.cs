using System.Threading;
using System.Threading.Tasks;
using NUnit.Framework;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Models;
using ObdaLor.Protocol.Intermediates;

namespace ObdaLor.Tests.Api
{
    [TestFixture]
    public class DeviceTests : ServerFixture
    {
        private const string Name = "device1";

        [Test]
        public void DeviceInfoSettingsAndLiveTrafficFollowTheTerminal()
        {
            var first = new TaskCompletionSource<DeviceSender>();
            // Hooked before the terminal starts, so the info event raised on connection is not
            // missed.
            Server.DeviceInfoEvent += (sender, e) => first.TrySetResult((DeviceSender)sender);
            var terminal = StartTerminal(Name, "Amin 2.1");
            // The generation is expected to follow from the reported version string.
            Assert.AreEqual(ClientHwGenerations.Amin, Await(first).TerminalGeneration);
            Assert.AreEqual("Amin 2.1", Reply<DeviceInfoEventArgs>("DeviceInfoEvent", () => Server.GetDeviceInfoAsyncTask(Name)).DeviceInfo.Version);
            Assert.AreEqual("Amin 2.1", Reply<VersionInfoEventArgs>("VersionInfoEvent", () => Server.GetVersionInfoAsyncTask(Name)).VersionInfoModel.SoftwareVersionName);
            Assert.AreEqual(3, Reply<DeviceStorageInfoEventArgs>("StorageInfoEvent", () => Server.GetStorageInfoAsyncTask(Name)).DeviceStorageModel.TotalTrafficLogs);

            Assert.IsTrue(Reply<SetActionEventArgs>("SetSerialEvent", () => Server.SetDeviceSerialAsyncTask(Name, new DeviceSerialModel("X-77"))).Result);
            Assert.AreEqual("X-77", Reply<DeviceSerialEventArgs>("GetSerialEvent", () => Server.GetDeviceSerialAsyncTask(Name)).DeviceSerialModel.Serial);
            Assert.IsTrue(Reply<SetActionEventArgs>("SetMessageEvent", () => Server.SetMessageAsyncTask(Name, new MessageDataModel(new long[] { 1 }, "Hello", 5, 0))).Result);

            var settings = Reply<TiaraSettingsEventArgs>("TiaraSettingsEvent", () => Server.GetTiaraSettingsAsyncTask(Name)).TiaraSettings;
            // Only the Wi-Fi holder is replaced; the rest of the settings just read are sent back
            // unchanged.
            settings.WiFiSetting = new TiaraSettingsModel.WiFiSettingHolder { WiFiSSID = "Office" };
            Assert.IsTrue(Reply<SetActionEventArgs>("SetTiaraSettingsEvent", () => Server.SetTiaraSettingsAsyncTask(Name, settings)).Result);
            Assert.AreEqual("Office", Reply<TiaraSettingsEventArgs>("TiaraSettingsEvent", () => Server.GetTiaraSettingsAsyncTask(Name)).TiaraSettings.WiFiSetting.WiFiSSID);
            Assert.IsTrue(Reply<SetActionEventArgs>("RebootEvent", () => Server.RebootTiaraAsyncTask(Name)).Result);

            var live = Reply<LiveTrafficEventArgs>("LiveTrafficLogEvent", () => Server.GetLiveTrafficLogAsyncTask(Name)).LiveTraffic;
            Assert.AreEqual(4, live.Id);
            // Once the terminal has handled the stop, a live message already on its way may still arrive.
            var stopped = new TaskCompletionSource<string>();
            terminal.Handled += (t, what) => { if (what == "request StopRealTimeTrafficLog") stopped.TrySetResult(what); };
            Server.StopLiveTrafficLogAsyncTask(Name);
            Await(stopped);
            // After this pause, CountEvents watches every server event, not only live traffic, so
            // any event in the next second fails the test.
            Thread.Sleep(300);
            var count = CountEvents();
            Thread.Sleep(1000);
            Assert.AreEqual(0, count.Value);
        }
    }
}
