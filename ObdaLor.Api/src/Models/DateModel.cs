/*
 * Holds a point in time as whole milliseconds since the Unix epoch, built either from a DateTime
 * or from a ready millisecond count.
 */
using System;

namespace ObdaLor.Api.Models
{
    public class DateModel
    {
        public DateModel()
        {

        }
        public DateModel(DateTime date)
        {
            // The span is taken with no time-zone conversion, and the cast to long drops
            // fractional milliseconds.
            var timestampSpan = date - new DateTime(1970, 1, 1);
            Date = (long)timestampSpan.TotalMilliseconds;
        }

        public DateModel(long date)
        {
            Date = date;
        }

        public long Date { get; set; }
    }
}
