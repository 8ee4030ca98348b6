/*
 * Receives what CertificateStoreManager reports; its relay forwards each selector callback to the
 * member here with the same name and arguments.
 */
namespace App.Networking {
    /// <summary>What CertificateStoreManager reports while it lists stores, certificates and keys.</summary>
    internal interface ICertificateEvents {
        /// <summary>
        /// trustStatus and trustInfo come through from the selector unchanged.
        /// </summary>
        void FireCertChain(byte[] certEncoded, string subject, string issuer, string serialNumber, int trustStatus, int trustInfo);
        void FireCertList(byte[] certEncoded, string subject, string issuer, string serialNumber, bool hasPrivateKey);
        void FireKeyList(string keyContainer, int keyType, string algorithm, int keyLength);
        void FireError(int errorCode, string description);
        void FireStoreList(string store);
    }
}
