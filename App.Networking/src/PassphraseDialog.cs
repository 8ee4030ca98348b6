namespace App.Networking {
    /// <summary>The certificate selector's PFX password prompt under this part's names.</summary>
    internal class PassphraseDialog : CertificateSelector.PasteKeyDialog {
        public string GetPassword() {
            return getPass();
        }
    }
}
