/*
 * Converts between strings and UTF-8 bytes, treating null as empty in both directions, and
 * compares strings ordinally.
 */
using System.Text;

namespace CertificateSelector {
  internal static partial class ByteCodec {
    /// <summary>Text of UTF-8 bytes; "" for null.</summary>
    public static string ToText(byte[] data) {
      return data == null ? "" : Encoding.UTF8.GetString(data);
    }

    public static byte[] ToBytes(string text) {
      return text == null ? new byte[0] : Encoding.UTF8.GetBytes(text);
    }

    public static bool AreEqual(string a, string b) {
      // Compares character codes with no culture or case folding; two nulls count as equal.
      return string.Equals(a, b, System.StringComparison.Ordinal);
    }
  }
}
