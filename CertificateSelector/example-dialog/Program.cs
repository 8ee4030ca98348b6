using System;
using System.Windows.Forms;

namespace CertificateSelector.Example {
  /// <summary>Opens the certificate dialog and prints the subject of the certificate or key picked.</summary>
  internal static class Program {
    /// <summary>The dialog's owner: the selection is reached through its protected members.</summary>
    private sealed class Owner : CertificateSelectorForm {
      public CertificateEntry Pick() {
        return ShowDialog() == DialogResult.OK ? CurrentEntry() : null;
      }
    }

    [STAThread]
    private static int Main() {
      using(Owner dialog = new Owner()) {
        CertificateEntry picked = dialog.Pick();
        if(picked == null) {
          Console.WriteLine("Nothing picked.");
          return 1;
        }
        Console.WriteLine("Picked: " + picked.GetSubject());
        return 0;
      }
    }
  }
}
