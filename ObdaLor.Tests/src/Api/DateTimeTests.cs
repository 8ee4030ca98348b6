using System;
using NUnit.Framework;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Definition;
using ObdaLor.Api.Models;

namespace ObdaLor.Tests.Api
{
    [TestFixture]
    public class DateTimeTests : ServerFixture
    {
        /// <summary>
        /// Each test uses its own terminal name, because the fixture's server stays up across
        /// tests.
        /// </summary>
        private const string Name = "clock1";

        [Test]
        public void DateTimeSettingsReachTheTerminalAndAreReadBack()
        {
            StartTerminal(Name);
            // Date and time go out as separate requests; the read-back below expects them combined
            // into one value.
            Assert.IsTrue(Reply<SetActionEventArgs>("SetDateEvent", () => Server.SetDateAsyncTask(new DateModel(new DateTime(2024, 3, 1)), Name)).Result);
            Assert.IsTrue(Reply<SetActionEventArgs>("SetTimeEvent", () => Server.SetTimeAsyncTask(new TimeModel(10, 20, 30), Name)).Result);
            Assert.IsTrue(Reply<SetActionEventArgs>("SetClockTypeEvent", () => Server.SetClockTypeAsyncTask(new ClockTypeModel(ClockTypes.DIGITAL), Name)).Result);
            Assert.IsTrue(Reply<SetActionEventArgs>("SetDateTypeEvent", () => Server.SetDateTypeAsyncTask(new DateTypeModel(DateTypes.GregorianCalendar), Name)).Result);
            // A custom zone with a Windows-style id and a 3.5-hour offset; the read-back expects
            // its TZDB name, Asia/Tehran.
            Assert.IsTrue(Reply<SetActionEventArgs>("SetTimeZoneEvent", () => Server.SetTimeZoneAsyncTask(TimeZoneInfo.CreateCustomTimeZone("Iran Standard Time", TimeSpan.FromHours(3.5), "Iran", "Iran"), Name)).Result);

            var info = Reply<DeviceDateTimeInfoEventArgs>("GetDateTimeInfoEvent", () => Server.GetDateTimeInfoAsyncTask(Name)).DeviceDateTimeInfoModel;
            Assert.AreEqual(new DateModel(new DateTime(2024, 3, 1, 10, 20, 30)).Date, info.DateModel.Date);
            Assert.AreEqual("Asia/Tehran", info.TimeZoneModel.TimeZone);
            Assert.AreEqual((int)ClockTypes.DIGITAL, info.ClockTypeModel.ClockType);
            Assert.AreEqual((int)DateTypes.GregorianCalendar, info.DateTypeModel.DateType);

            // UTC goes out as its TZDB name; the date and time call sends the date, then the time.
            Reply<SetActionEventArgs>("SetTimeZoneEvent", () => Server.SetTimeZoneAsyncTask(TimeZoneInfo.CreateCustomTimeZone("UTC", TimeSpan.Zero, "UTC", "UTC"), Name));
            // SetTimeEvent is awaited because the time is sent second, so its event means both
            // parts have been handled.
            Reply<SetActionEventArgs>("SetTimeEvent", () => Server.SetDateTimeAsyncTask(new DateModel(new DateTime(2025, 1, 2)), new TimeModel(1, 2, 3), Name));
            info = Reply<DeviceDateTimeInfoEventArgs>("GetDateTimeInfoEvent", () => Server.GetDateTimeInfoAsyncTask(Name)).DeviceDateTimeInfoModel;
            Assert.AreEqual("Etc/UTC", info.TimeZoneModel.TimeZone);
            Assert.AreEqual(new DateModel(new DateTime(2025, 1, 2, 1, 2, 3)).Date, info.DateModel.Date);
        }

        [Test]
        public void DateAndTimeGoInOneSetDateTimeRequest()
        {
            StartTerminal(Name + "b");
            var date = new DateModel(new DateTime(2023, 7, 8, 9, 10, 11));
            // The single-model overload sends date and time in one request and answers with
            // SetDateTimeEvent, not separate date and time events.
            Assert.IsTrue(Reply<SetActionEventArgs>("SetDateTimeEvent", () => Server.SetDateTimeAsyncTask(date, Name + "b")).Result);
            var info = Reply<DeviceDateTimeInfoEventArgs>("GetDateTimeInfoEvent", () => Server.GetDateTimeInfoAsyncTask(Name + "b")).DeviceDateTimeInfoModel;
            Assert.AreEqual(date.Date, info.DateModel.Date);
        }
    }
}
