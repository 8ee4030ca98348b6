namespace App.Networking {
    /// <summary>The certificate selector's user switch under this part's names.</summary>
    internal class UserProfileManager : CertificateSelector.UserManager {
        public void ChangeUser(string userName, string password) {
            LogonUser(userName, password);
        }

        public void RestoreUser() {
            LogoffUser();
        }
    }
}
