using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CertificateSelector {
  /// <summary>
  /// Holds a store type, store and password, lists store names and the certificates of the store,
  /// and reports each through ICertificateCallbacks as it goes.
  /// Store types: 0 user store, 1 machine store, 2 PFX file (store is its path).
  /// </summary>
  internal class StoreSession {
    // .NET cannot enumerate store names, so the names X509Store knows are tried and those that open are listed.
    private static readonly string[] knownStores = { "My", "Root", "CA", "Trust", "Disallowed", "AddressBook", "AuthRoot", "TrustedPeople", "TrustedPublisher" };
    private ICertificateCallbacks callbacks;
    private int storeType = 0;
    private byte[] store = ByteCodec.ToBytes("My");
    private string storePassword = "";
    private CertificateEntry selectedCert;

    public StoreSession(object owner, ICertificateCallbacks callbacks) {
      this.callbacks = callbacks;
    }

    public int GetStoreType() { return storeType; }
    public void SetStoreType(int value) { storeType = value; }
    public byte[] GetStore() { return store; }
    public void SetStore(byte[] value) { store = value; }
    public string GetStorePassword() { return storePassword; }
    public void SetStorePassword(string value) { storePassword = value; }
    public void SetSelectedCert(CertificateEntry value) { selectedCert = value; }

    public void ListUserStores() { ListStores(StoreLocation.CurrentUser); }

    public void ListSystemStores() { ListStores(StoreLocation.LocalMachine); }

    private void ListStores(StoreLocation location) {
      foreach(string name in knownStores) {
        X509Store s = new X509Store(name, location);
        try {
          s.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
        }
        catch(CryptographicException) {
          continue;
        }
        finally {
          s.Close();
        }
        callbacks.FireStoreList(name);
      }
    }

    /// <summary>Reports every certificate of the current store; a PFX with a wrong password throws.</summary>
    public void ListCertificates() {
      foreach(X509Certificate2 cert in OpenCertificates(storeType, store, storePassword)) {
        callbacks.FireCertList(cert.RawData, cert.Subject, cert.Issuer, cert.SerialNumber, cert.HasPrivateKey);
      }
    }

    /// <summary>The certificates of a user (0) or machine (1) store by name, or of a PFX file (2) by path.</summary>
    internal static X509Certificate2Collection OpenCertificates(int storeType, byte[] store, string password) {
      string name = ByteCodec.ToText(store);
      if(storeType == 2) {
        X509Certificate2Collection pfx = new X509Certificate2Collection();
        pfx.Import(name, password, X509KeyStorageFlags.DefaultKeySet);
        return pfx;
      }
      X509Store s = new X509Store(name, storeType == 0 ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
      try {
        s.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
        // A collection of their own: closing the store empties the store's collection under Mono.
        return new X509Certificate2Collection(s.Certificates);
      }
      finally {
        s.Close();
      }
    }
  }
}
