/*
 * Receives one call per store, certificate, chain entry or key found while listing, and one per
 * error. Every method returns nothing, so an implementer can only observe.
 */
namespace CertificateSelector {
  /// <summary>What a StoreSession reports while it lists stores, certificates and keys.</summary>
  internal interface ICertificateCallbacks {
    void FireCertChain(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, int trustStatus, int trustInfo);
    void FireCertList(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey);
    void FireKeyList(string keyContainer, int keyType, string algId, int keyLen);
    void FireError(int errorCode, string description);
    void FireStoreList(string storeName);
  }
}
