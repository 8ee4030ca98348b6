namespace ObdaLor.Api.Models
{
    /// <summary>
    /// کلاس وضعیت دستگاه
    /// </summary>
    public class DeviceStatusModel
    {
        /// <summary>
        /// Minimal status payload: the terminal name and whether it is connected.
        /// </summary>
        public DeviceStatusModel()
        {
        }

        public DeviceStatusModel(string terminalName, bool isOnline)
        {
            TerminalName = terminalName;
            IsOnline = isOnline;
        }

        /// <summary>
        /// نام دستگاه
        /// </summary>
        public string TerminalName { get; set; }
        /// <summary>
        /// وضعیت اتصال
        /// </summary>
        public bool IsOnline { get; set; }
    }
}
