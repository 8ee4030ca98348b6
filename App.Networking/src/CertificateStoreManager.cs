/*
 * Adapts CertificateSelector.StoreSession to this part. The constructor wraps the given
 * ICertificateEvents in a private relay that implements the selector's callback interface. Each
 * chain, certificate, key, store and error report from the base then reaches the caller's handler
 * with the same arguments. SelectCertificate hands an entry to the base's selection setter.
 */
namespace App.Networking {
    /// <summary>The certificate selector's store session under this part's names.</summary>
    internal class CertificateStoreManager : CertificateSelector.StoreSession {
        public CertificateStoreManager(object owner, ICertificateEvents events) :
            base(owner, new EventRelay(events)) {
        }

        public void SelectCertificate(CertificateEntry entry) {
            // This part's CertificateEntry is accepted because it derives from the selector's
            // entry type.
            SetSelectedCert(entry);
        }

        private sealed class EventRelay : CertificateSelector.ICertificateCallbacks {
            /// <summary>
            /// Every callback forwards to this object, so a null events throws at the first report
            /// rather than at construction.
            /// </summary>
            private readonly ICertificateEvents events;

            public EventRelay(ICertificateEvents events) {
                this.events = events;
            }

            public void FireCertChain(byte[] certEncoded, string subject, string issuer, string serialNumber, int trustStatus, int trustInfo) {
                events.FireCertChain(certEncoded, subject, issuer, serialNumber, trustStatus, trustInfo);
            }

            public void FireCertList(byte[] certEncoded, string subject, string issuer, string serialNumber, bool hasPrivateKey) {
                events.FireCertList(certEncoded, subject, issuer, serialNumber, hasPrivateKey);
            }

            public void FireKeyList(string keyContainer, int keyType, string algorithm, int keyLength) {
                events.FireKeyList(keyContainer, keyType, algorithm, keyLength);
            }

            public void FireError(int errorCode, string description) {
                events.FireError(errorCode, description);
            }

            public void FireStoreList(string store) {
                events.FireStoreList(store);
            }
        }
    }
}
