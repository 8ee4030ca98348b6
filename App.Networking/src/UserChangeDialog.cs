namespace App.Networking {
    /// <summary>The certificate selector's change-user prompt under this part's names.</summary>
    internal class UserChangeDialog : CertificateSelector.UserSelectionDialog {
        public void SetResources(System.Resources.ResourceManager resources) {
            setErrors(resources);
        }

        public string GetUserName() {
            return getUser();
        }

        public string GetPassword() {
            return getPass();
        }
    }
}
