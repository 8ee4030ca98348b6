/*
 * Holds two kinds of hardware read result: RemoteHardwareCard with a card number string, and
 * RemoteHardwareFingerprint with a fingerprint template and an image, both as byte arrays.
 */
namespace ObdaLor.Api.Models
{
    public class RemoteHardwareCard
    {
        public RemoteHardwareCard()
        {
        }

        public RemoteHardwareCard(string cardNumber)
        {
            CardNumber = cardNumber;
        }

        public string CardNumber { get; set; }
    }

    public class RemoteHardwareFingerprint
    {
        public RemoteHardwareFingerprint()
        {
        }

        public RemoteHardwareFingerprint(byte[] fingerprint, byte[] image)
        {
            Fingerprint = fingerprint;
            Image = image;
        }

        public byte[] Fingerprint { get; set; }
        public byte[] Image { get; set; }
    }
}
