/*
 * Answers a hardware request with its request code, device and result flag, plus either a card or
 * a fingerprint payload. Each constructor sets only one of the two and leaves the other null, so a
 * reader must check which one is present.
 */
namespace ObdaLor.Api.Models
{
    public class RemoteHardwareResponse
    {
        public RemoteHardwareResponse()
        {
        }

        public RemoteHardwareResponse(RemoteHardwareFingerprint fingerprint, int requestCode, int device, bool result)
        {
            Fingerprint = fingerprint;
            RequestCode = requestCode;
            Device = device;
            Result = result;
        }

        public RemoteHardwareResponse(RemoteHardwareCard card, int requestCode, int device, bool result)
        {
            Card = card;
            RequestCode = requestCode;
            Device = device;
            Result = result;
        }

        public RemoteHardwareCard Card { get; set; }

        public RemoteHardwareFingerprint Fingerprint { get; set; }

        public int RequestCode { get; set; }

        public int Device { get; set; }

        public bool Result { get; set; }
    }
}
