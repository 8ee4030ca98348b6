/*
 * Wraps CertificateSelector.CertificateEntry so this part can build entries from a store given as
 * bytes or as a name, from encoded bytes or from a file, and can read them back under its own
 * getter names.
 */
namespace App.Networking {
    /// <summary>The certificate selector's entry under this part's names.</summary>
    internal class CertificateEntry : CertificateSelector.CertificateEntry {
        public CertificateEntry(int mode, byte[] store, string password, string subject) :
            base(mode, store, password, subject) {
        }

        public CertificateEntry(int mode, string store, string password, string subject) :
            base(mode, store, password, subject) {
        }

        public CertificateEntry(byte[] encoded) :
            base(encoded) {
        }

        public CertificateEntry(string certificateFile) :
            base(certificateFile) {
        }

        public int GetMode() {
            return GetStoreType();
        }

        public string GetPassword() {
            return GetStorePassword();
        }

        /// <summary>
        /// Returns the base's private key text.
        /// </summary>
        public string GetData() {
            return GetPrivateKey();
        }

        /// <summary>
        /// The additional data is the encoded form held by the base entry.
        /// </summary>
        public byte[] GetAdditionalData() {
            return GetEncoded();
        }
    }
}
