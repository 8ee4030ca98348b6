/*
 * Thin pass-throughs from CertificateHelper to CertificateSelector.ByteCodec, converting between
 * text and bytes and comparing strings.
 */
namespace App.Networking {
    internal static partial class CertificateHelper {
        /// <summary>Text of UTF-8 bytes; "" for null.</summary>
        public static string ToText(byte[] data) {
            return CertificateSelector.ByteCodec.ToText(data);
        }

        public static byte[] ToBytes(string text) {
            return CertificateSelector.ByteCodec.ToBytes(text);
        }

        public static bool AreEqual(string a, string b) {
            return CertificateSelector.ByteCodec.AreEqual(a, b);
        }
    }
}
