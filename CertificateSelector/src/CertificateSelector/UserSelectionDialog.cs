using System.Resources;
using System.Windows.Forms;

namespace CertificateSelector {
  /// <summary>Asks for another Windows account (DOMAIN\user) and its password (OK / Cancel).</summary>
  internal class UserSelectionDialog : PasteKeyDialog {
    private ResourceManager errors;

    public UserSelectionDialog() : base("Change User", true) {
      OkButton.Click += (sender, e) => {
        if(getUser().Length == 0) {
          // An empty name keeps the dialog open.
          DialogResult = DialogResult.None;
          MessageBox.Show(this, (errors == null ? null : errors.GetString("NoUserName")) ?? "Enter a user name.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
      };
    }

    /// <summary>Where error texts come from; null keeps the built-in English ones.</summary>
    public void setErrors(ResourceManager resources) {
      errors = resources;
    }

    public string getUser() {
      return UserTextBox.Text.Trim();
    }
  }
}
