/*
 * Pairs a request code with a device number, both plain ints with no range check.
 */
namespace ObdaLor.Api.Models
{
    public class RemoteHardwareRequest
    {
        public RemoteHardwareRequest()
        {
        }

        public RemoteHardwareRequest(int requestCode, int device)
        {
            RequestCode = requestCode;
            Device = device;
        }

        public int RequestCode { get; set; }

        public int Device { get; set; }
    }
}
