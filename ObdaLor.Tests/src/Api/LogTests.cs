using System.Linq;
using NUnit.Framework;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Models;

namespace ObdaLor.Tests.Api
{
    [TestFixture]
    public class LogTests : ServerFixture
    {
        private const string Name = "logs1";

        /// <summary>
        /// Makes the call and returns the ids from the reply's TrafficLogModel, in reply order.
        /// </summary>
        private long[] Ids(string eventName, System.Action call)
        {
            return Reply<LogRequestEventArgs>(eventName, call).TrafficLogModel.Logs.Select(l => l.Id).ToArray();
        }

        [Test]
        public void LogsAreReadMarkedSyncedAndDeleted()
        {
            StartTerminal(Name);
            var all = new LogRequestModel(0, 0, 0, 0);
            CollectionAssert.AreEqual(new long[] { 1, 2, 3 }, Ids("TrafficLogEvent", () => Server.GetTrafficLogAsyncTask(Name, all)));
            Assert.IsTrue(Reply<SetActionEventArgs>("MarkTrafficLogSyncedEvent", () => Server.MarkTrafficLogSyncedAsyncTask(Name, new IdModel(1))).Result);
            CollectionAssert.AreEqual(new long[] { 2, 3 }, Ids("RemainedTrafficLogEvent", () => Server.GetRemainedTrafficLogAsyncTask(Name, all)));
            Assert.IsTrue(Reply<SetActionEventArgs>("BatchMarkTrafficLogSyncedEvent", () => Server.BatchMarkTrafficLogSyncedTask(Name, new TrafficLogSyncMarkModel(new long[] { 2, 3 }))).Result);
            CollectionAssert.IsEmpty(Ids("RemainedTrafficLogEvent", () => Server.GetRemainedTrafficLogAsyncTask(Name, all)));

            CollectionAssert.AreEqual(new long[] { 1, 2, 3 }, Ids("FailLogEvent", () => Server.GetFailLogAsyncTask(Name, all)));
            // Marking an id the terminal does not hold, 9 here, is answered with a false result.
            Assert.IsFalse(Reply<SetActionEventArgs>("MarkFailLogSyncedEvent", () => Server.MarkFailLogSyncedAsyncTask(Name, new IdModel(9))).Result);
            Assert.IsTrue(Reply<SetActionEventArgs>("BatchMarkFailLogSyncedEvent", () => Server.BatchMarkFailLogSyncedTask(Name, new TrafficLogSyncMarkModel(new long[] { 1, 2 }))).Result);
            // Batch-marking 1 and 2 leaves only fail log 3 remaining.
            CollectionAssert.AreEqual(new long[] { 3 }, Ids("RemainedFailLogEvent", () => Server.GetRemainedFailLogAsyncTask(Name, all)));

            var request = new DeviceLogRequestModel(0, 0, 0);
            Assert.AreEqual(3, Reply<DeviceLogEventArgs>("DeviceLogEvent", () => Server.GetDeviceLogAsyncTask(Name, request)).DeviceLogModel.Logs.Length);
            // The delete clears all three device logs, so the same request then returns an empty
            // array.
            Assert.IsTrue(Reply<SetActionEventArgs>("DeviceLogDeleteEvent", () => Server.DeleteDeviceLogAsyncTask(Name)).Result);
            Assert.IsEmpty(Reply<DeviceLogEventArgs>("DeviceLogEvent", () => Server.GetDeviceLogAsyncTask(Name, request)).DeviceLogModel.Logs);
        }
    }
}
