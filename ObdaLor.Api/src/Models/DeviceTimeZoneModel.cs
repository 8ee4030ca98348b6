/*
 * Wraps a device time zone as a plain string, stored without parsing or validation.
 */
using System;

namespace ObdaLor.Api.Models
{
    public class DeviceTimeZoneModel
    {
        public DeviceTimeZoneModel()
        {
        }

        public DeviceTimeZoneModel(string timeZone)
        {
            TimeZone = timeZone;
        }

        public string TimeZone { get; set; }
    }
}
