namespace ObdaLor.Api.Models
{
    /// <summary>
    /// کلاس ارسال لیست دستگاه ها و حالت اتصال
    /// </summary>
    public class DeviceSender
    {
        public DeviceSender()
        {
        }

        /// <summary>
        /// The hardware generation defaults to Gen when the caller does not pass one.
        /// </summary>
        public DeviceSender(string name, bool connected, Protocol.Intermediates.ClientHwGenerations hwGeneration = Protocol.Intermediates.ClientHwGenerations.Gen)
        {
            TerminalName = name;
            IsConnected = connected;
            TerminalGeneration = hwGeneration;
        }

        /// <summary>
        /// نام دستگاه
        /// </summary>
        public string TerminalName { get; set; }

        /// <summary>
        /// وضعیت اتصال
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// نسل دستگاه
        /// </summary>
        public Protocol.Intermediates.ClientHwGenerations TerminalGeneration { get; set; }
    }
}
