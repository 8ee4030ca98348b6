using System;
using NUnit.Framework;
using ObdaLor.Api.Helpers;
using ObdaLor.Protocol.Intermediates;

namespace ObdaLor.Tests.Api
{
    [TestFixture]
    public class StaticHelpersTests
    {
        [Test]
        public void EpochConversionsUseTehranOrTheGivenZone()
        {
            var epoch = StaticHelpers.GetEpochTime(new DateTime(2024, 7, 1, 12, 0, 0));
            Assert.AreEqual(new DateTimeOffset(2024, 7, 1, 8, 30, 0, TimeSpan.Zero).ToUnixTimeMilliseconds(), epoch);
            Assert.AreEqual(new DateTime(2024, 7, 1, 12, 0, 0), StaticHelpers.GetDateTimeFromEpoch(epoch));
            Assert.AreEqual(new DateTime(2024, 7, 1, 8, 30, 0), StaticHelpers.GetDateTimeFromEpoch(epoch, "Etc/UTC"));
            // 2022-03-22 00:30 did not exist in Tehran (clocks went forward), so it gives 0.
            Assert.AreEqual(0, StaticHelpers.GetEpochTime(new DateTime(2022, 3, 22, 0, 30, 0)));
            // 2024-03-31 02:30 did not exist in Berlin: the given-zone form falls back to Berlin's
            // smallest offset (+00:53:28, its old local mean time) instead of throwing.
            var berlin = TimeZoneInfo.CreateCustomTimeZone("W. Europe Standard Time", TimeSpan.FromHours(1), "Berlin", "Berlin");
            Assert.AreEqual(new DateTimeOffset(2024, 3, 31, 2, 30, 0, TimeSpan.Zero).AddSeconds(-(53 * 60 + 28)).ToUnixTimeMilliseconds(),
                new DateTime(2024, 3, 31, 2, 30, 0).GetEpochTime(berlin));
        }

        [Test]
        public void CompatibleTimesUseOneOffsetOfTheSystemZone()
        {
            var utc = new DateTime(2024, 7, 1, 12, 0, 0, DateTimeKind.Utc);
            var epoch = StaticHelpers.GetCompatibleEpochTime(utc);
            Assert.AreEqual(new DateTimeOffset(utc).ToUnixTimeMilliseconds(), epoch);
            // Gen uses the offset in force at that time; Amin the offset of the same day in 2022.
            Assert.AreEqual(utc + TimeZoneInfo.Local.GetUtcOffset(utc), StaticHelpers.GetCompatibleDateTime(epoch, ClientHwGenerations.Gen));
            Assert.AreEqual(utc + TimeZoneInfo.Local.GetUtcOffset(utc.AddDays(-2 * 365)), StaticHelpers.GetCompatibleDateTime(epoch, ClientHwGenerations.Amin));
            Assert.AreEqual(new DateTimeOffset(2024, 7, 1, 12, 0, 0, TimeZoneInfo.Local.GetUtcOffset(utc)).ToUnixTimeMilliseconds(),
                StaticHelpers.GetCompatibleEpochTime(new DateTime(2024, 7, 1, 12, 0, 0, DateTimeKind.Unspecified)));
        }

        [Test]
        public void NamesComeFromTheirEnumerations()
        {
            Assert.AreEqual("Exit", StaticHelpers.GetTrafficName(3));
            Assert.IsNull(StaticHelpers.GetTrafficName(0));
            Assert.AreEqual("Password,Fingerprint", StaticHelpers.GetDeviceNames("1,4"));
            Assert.AreEqual("Id", StaticHelpers.GetDeviceNames("7"));
            Assert.AreEqual(string.Empty, StaticHelpers.GetDeviceNames(null));
            Assert.AreEqual("Admin", StaticHelpers.GetUserType(1));
            Assert.IsNull(StaticHelpers.GetUserType(3));
        }
    }
}
