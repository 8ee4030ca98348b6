using System;
using System.Globalization;

namespace App.Networking
{
    /// <summary>
    /// A point in time, kept in UTC and shown in local time.
    /// </summary>
    internal class DateValue
    {
        private readonly DateTime value;

        public DateValue() : this(DateTime.UtcNow)
        {
        }

        /// <summary>
        /// Reads "yyyyMMddHHmmss+zz:zz", for example "19700101000000+00:00".
        /// </summary>
        public DateValue(string text) : this(DateTimeOffset.ParseExact(text, "yyyyMMddHHmmsszzz", CultureInfo.InvariantCulture).UtcDateTime)
        {
        }

        private DateValue(DateTime value)
        {
            this.value = value;
        }

        internal static DateValue Now()
        {
            return new DateValue();
        }

        internal DateValue AddSeconds(long seconds)
        {
            return new DateValue(value.AddSeconds(seconds));
        }

        internal DateValue Add(int seconds)
        {
            return AddSeconds(seconds);
        }

        /// <summary>
        /// Above zero when this is later than other.
        /// </summary>
        internal int CompareTo(DateValue other)
        {
            return value.CompareTo(other.value);
        }

        internal string Format(string format)
        {
            return value.ToLocalTime().ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The year, so that times of earlier years can be told from this year's.
        /// </summary>
        internal long GetYear()
        {
            return value.ToLocalTime().Year;
        }
    }
}
