/*
 * Describes a device by terminal name and online state, optionally with IP address, version and
 * working mode. Each constructor fills only the fields it takes and leaves the other strings null.
 */
using System;

namespace ObdaLor.Api.Models
{
    public class DeviceInfoModel
    {
        public DeviceInfoModel()
        {
        }

        public DeviceInfoModel(string terminalName, bool isOnLine)
        {
            TerminalName = terminalName;
            IsOnline = isOnLine;
        }

        public DeviceInfoModel(string ipAddress, string version, string terminalName, bool isOnline)
        {
            IpAddress = ipAddress;
            Version = version;
            TerminalName = terminalName;
            IsOnline = isOnline;
        }

        /// <summary>
        /// This is the only constructor that sets WorkingMode.
        /// </summary>
        public DeviceInfoModel(string ipAddress, string version, string terminalName, string workingMode, bool isOnline)
        {
            IpAddress = ipAddress;
            Version = version;
            TerminalName = terminalName;
            WorkingMode = workingMode;
            IsOnline = isOnline;
        }

        public string IpAddress { get; set; }
        public string Version { get; set; }
        public string TerminalName { get; set; }
        public string WorkingMode { get; set; }
        public bool IsOnline { get; set; }
    }
}
