/*
 * A sealed error type whose constructor hands its code and message to ErrorInfo.
 */
namespace CertificateSelector {
    using System.Runtime.CompilerServices;
    using System.Runtime.Versioning;

    internal sealed class NamedRecord : ErrorInfo {
        public NamedRecord(int code, string message) : base(code, message) {
        }
    }
}
