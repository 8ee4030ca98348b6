/*
 * Date, time and display conversions built on NodaTime and WPF, with epoch values in Unix
 * milliseconds throughout. A DateTime is read as a wall-clock reading in a zone the method
 * chooses: the fixed Asia/Tehran zone, a named TZDB zone, or a Windows zone mapped to TZDB by
 * GetTimeZoneMappingOrDefault, with GetZonedDateTime settling gaps and overlaps. The remaining
 * helpers turn numeric ids into enum names and image bytes into a BitmapImage.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using NodaTime;
using NodaTime.Extensions;
using NodaTime.TimeZones;
using NodaTime.TimeZones.Cldr;
using ObdaLor.Api.Definition;
using ObdaLor.Protocol.Intermediates;
using ObdaLor.Protocol.Utility;

namespace ObdaLor.Api.Helpers
{
    public static class StaticHelpers
    {
        /// <summary>
        /// The DateTime's Kind is ignored, because LocalDateTime.FromDateTime keeps only its clock
        /// reading; that reading is then placed in timeZone.
        /// </summary>
        private static ZonedDateTime GetZonedDateTime(DateTime dateTime, DateTimeZone timeZone)
        {
            var localDateTime = LocalDateTime.FromDateTime(dateTime);
            try
            {
                return (timeZone.AtStrictly(localDateTime));
            }
            catch (Exception er)
            {
                Trace.WriteLine(TraceLevel.Error, "Error converting date/time, Exception: " + er.Message);

                // Fallback: an ambiguous or skipped time is pinned to the zone's minimum offset
                // rather than rejected, so callers always get a value. ZonedDateTime's own
                // constructor would reject that offset for such a time, so it goes through
                // OffsetDateTime.
                return new OffsetDateTime(localDateTime, timeZone.MinOffset).InZone(timeZone);
            }
        }

        /// <summary>
        /// Maps a Windows zone, or the machine's zone when null, to a NodaTime zone. It uses the
        /// first mapping entry whose Windows id matches and that has a TZDB id; failing that, the
        /// system default id; failing that, Asia/Tehran.
        /// </summary>
        private static DateTimeZone GetTimeZoneMappingOrDefault(TimeZoneInfo windowsZoneInfo)
        {
            if (windowsZoneInfo == null)
            {
                windowsZoneInfo = TimeZoneInfo.Local;
            }

            var zoneSource = TzdbDateTimeZoneSource.Default;
            var zoneId = zoneSource.GetSystemDefaultId();
            foreach (var mapZone in zoneSource.WindowsMapping.MapZones)
            {
                if (mapZone.WindowsId.Equals(windowsZoneInfo.Id) && mapZone.TzdbIds.Count >= 1)
                {
                    zoneId = mapZone.TzdbIds[0];
                    break;
                }
            }

            return DateTimeZoneProviders.Tzdb[zoneId ?? "Asia/Tehran"];
        }

        /// <summary>
        /// Returns null for null or empty input. OnLoad makes EndInit read the whole stream, so the
        /// image stays usable after the using block disposes the MemoryStream.
        /// </summary>
        public static BitmapImage ToImage(byte[] array)
        {
            if (array == null || array.Length == 0)
            {
                return null;
            }

            using (var ms = new System.IO.MemoryStream(array))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                return image;
            }
        }

        /// <summary>
        /// The same conversion, fixed to Asia/Tehran.
        /// </summary>
        public static DateTime GetDateTimeFromEpoch(long time)
        {
            return GetDateTimeFromEpoch(time, "Asia/Tehran");
        }

        /// <summary>
        /// Turns Unix milliseconds into the wall-clock time of a TZDB zone, returned with Kind
        /// Unspecified; for example, 0 with "Etc/UTC" gives 1970-01-01 00:00. An unknown zone id
        /// throws, and the exception is logged and rethrown.
        /// </summary>
        public static DateTime GetDateTimeFromEpoch(long time, string timeZone)
        {
            try
            {
                var epochInstant = Instant.FromUnixTimeMilliseconds(time);
                var zone = DateTimeZoneProviders.Tzdb[timeZone];
                var zonedDateTime = epochInstant.InZone(zone);
                return zonedDateTime.ToDateTimeUnspecified();
            }
            catch (Exception er)
            {
                Trace.WriteLine(TraceLevel.Error, "Error converting date/time, Exception: " + er.Message);
                throw ;
            }
        }

        /// <summary>
        /// Reads the clock reading as Asia/Tehran wall time, so 2024-01-01 03:30 gives
        /// 1704067200000. A time in a gap or overlap, or any other failure, is logged and yields 0.
        /// </summary>
        public static long GetEpochTime(this DateTime dateTime)
        {
            try
            {
                var localDateTime = LocalDateTime.FromDateTime(dateTime);
                var zonedDateTime = DateTimeZoneProviders.Tzdb["Asia/Tehran"].AtStrictly(localDateTime);
                var epochInstant = zonedDateTime.ToInstant();
                return epochInstant.ToUnixTimeMilliseconds();
            }
            catch (Exception er)
            {
                Trace.WriteLine(TraceLevel.Error, "Error converting date/time, Exception: " + er.Message);
                return 0;
            }
        }

        /// <summary>
        /// Reads the DateTime as wall-clock time in the given Windows zone (the machine's zone when
        /// null) and returns Unix milliseconds.
        /// </summary>
        public static long GetEpochTime(this DateTime dateTime, TimeZoneInfo timeZone)
        {
            // Unlike the overload above, a gap or overlap does not give 0 here; GetZonedDateTime
            // settles it on the zone's minimum offset.
            return GetZonedDateTime(dateTime, GetTimeZoneMappingOrDefault(timeZone)).ToInstant().ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Local and Unspecified values are read as wall time in the machine's mapped zone, while a
        /// Utc value is used directly as an instant, so the Kind decides the result.
        /// </summary>
        public static long GetCompatibleEpochTime(DateTime dateTime)
        {
            Instant epochInstant;
            if (dateTime.Kind == DateTimeKind.Local | dateTime.Kind == DateTimeKind.Unspecified)
            {
                var zone = GetTimeZoneMappingOrDefault(null);
                var zonedDateTime = GetZonedDateTime(dateTime, zone);
                epochInstant = zonedDateTime.ToInstant();
            }
            else
            {
                epochInstant = Instant.FromDateTimeUtc(dateTime);
            }
            
            return epochInstant.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Turns Unix milliseconds into wall-clock time using one fixed offset taken from the
        /// system zone. For Amin hardware, when the year in that zone is after 2022, the offset
        /// comes from an instant moved back (year − 2022) × 365 days, so a mid-2025 time uses the
        /// offset in force 1095 days earlier. In every other case the shift is zero and the offset
        /// at the instant itself applies.
        /// </summary>
        public static DateTime GetCompatibleDateTime(long time, ClientHwGenerations hwGeneration)
        {
            var epochInstant = Instant.FromUnixTimeMilliseconds(time);
            var zone = DateTimeZoneProviders.Tzdb.GetSystemDefault();
            var zonedDateTime = epochInstant.InZone(zone);
            var clockOffset = zonedDateTime.GetZoneInterval().WallOffset;
            if (hwGeneration == ClientHwGenerations.Amin || zonedDateTime.Year <= 2022)
            {
                var durationShift = Duration.Zero;
                if (zonedDateTime.Year > 2022)
                {
                    durationShift = Duration.FromDays((zonedDateTime.Year - 2022) * 365);
                }

                var adjustedZonedDateTime = new ZonedDateTime(zonedDateTime.ToInstant() - durationShift, zonedDateTime.Zone, zonedDateTime.Calendar);
                clockOffset = adjustedZonedDateTime.GetZoneInterval().WallOffset;
            }

            var timeZone = DateTimeZone.ForOffset(clockOffset);
            return epochInstant.InZone(timeZone).ToDateTimeUnspecified();
        }

        /// <summary>
        /// Subtracts one before the lookup, so id 1 gives "Normal" and id 2 gives "Enter"; an id
        /// with no member gives null.
        /// </summary>
        public static string GetTrafficName(long trafficTypeId)
        {
            return Enum.GetName(typeof(TrafficTypes), trafficTypeId - 1);
        }

        /// <summary>
        /// Comma-separated verification numbers become comma-separated names, so "4,1" gives
        /// "Fingerprint,Password". A part that is not a number makes int.Parse throw, and a number
        /// with no member adds an empty name before the trailing comma is trimmed.
        /// </summary>
        public static string GetDeviceNames(string device)
        {
            if (string.IsNullOrEmpty(device))
            {
                return string.Empty;
            }

            var devices = device.Length > 1 ? device.Split(',') : new[] { device };

            var names = devices.Aggregate<string, string>(string.Empty, (current, s) => current + (Enum.GetName(typeof(VerificationDevices), int.Parse(s)) + ","));
            return names.Substring(0, names.Length - 1);
        }

        /// <summary>
        /// 1 gives "Admin", 2 gives "User", and any other value gives null.
        /// </summary>
        public static string GetUserType(long id)
        {
            return Enum.GetName(typeof(UserTypes), id);
        }
    }
}
