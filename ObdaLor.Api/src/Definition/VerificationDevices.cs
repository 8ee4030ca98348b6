/*
 * Verification methods by number; GetDeviceNames uses these names to turn "4,1" into
 * "Fingerprint,Password".
 */
namespace ObdaLor.Api.Definition
{
    public enum VerificationDevices
    {
        Unknown         = 0,
        Password        = 1,
        ContactLessCard = 2,
        MifareCard      = 3,
        Fingerprint     = 4,
        Face            = 5,
        External        = 6,
        Id              = 7,
    }
}
