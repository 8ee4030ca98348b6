/*
 * One-byte remote authentication codes, numbered 0x00 to 0x06 in order, with Unknown set apart at
 * 0xFF.
 */
namespace ObdaLor.Api.Definition
{
    public enum RemoteAuthenticationCodes : byte
    {
        Unknown              = 0xFF,
        UserInformation      = 0x00,
        VerifyUserId         = 0x01,
        VerifyCard           = 0x02,
        VerifyPassword       = 0x03,
        VerifyFingerprint    = 0x04,
        VerifyFace           = 0x05,
        AdminExist           = 0x06,
    }
}
