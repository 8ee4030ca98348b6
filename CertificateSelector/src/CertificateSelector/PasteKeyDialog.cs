/*
 * Shows a fixed-size modal form with a masked password box and OK and Cancel buttons bound to
 * Enter and Escape. A subclass may add a user name row above it through the protected constructor,
 * and getPass returns what was typed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CertificateSelector {
  /// <summary>Asks for the password of a PFX file (OK / Cancel).</summary>
  internal class PasteKeyDialog : Form {
    protected Button OkButton = new Button();
    protected TextBox UserTextBox;
    private TextBox passwordTextBox;

    public PasteKeyDialog() : this("Enter Password", false) {}

    /// <summary>With askUser, a user name row stands above the password.</summary>
    protected PasteKeyDialog(string title, bool askUser) {
      Text = title;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      int rows = askUser ? 2 : 1;
      // Each row takes 28 pixels, plus 48 for margins and buttons, so one row gives a height of 76
      // and two give 104.
      ClientSize = new Size(320, 48 + rows * 28);
      if(askUser) {
        UserTextBox = AddRow("&User name:", 0, false);
      }
      // The password always takes the last row: row 0 alone, or row 1 under the user name.
      passwordTextBox = AddRow("&Password:", rows - 1, true);
      Button cancel = new Button();
      OkButton.Text = "OK";
      OkButton.DialogResult = DialogResult.OK;
      // The buttons sit 16 pixels below the last row, so they move down as rows are added.
      OkButton.SetBounds(148, rows * 28 + 16, 75, 23);
      cancel.Text = "Cancel";
      cancel.DialogResult = DialogResult.Cancel;
      cancel.SetBounds(233, rows * 28 + 16, 75, 23);
      Controls.Add(OkButton);
      Controls.Add(cancel);
      AcceptButton = OkButton;
      CancelButton = cancel;
    }

    private TextBox AddRow(string label, int row, bool password) {
      Label caption = new Label();
      caption.Text = label;
      caption.SetBounds(12, 15 + row * 28, 90, 20);
      TextBox box = new TextBox();
      box.UseSystemPasswordChar = password;
      box.SetBounds(108, 12 + row * 28, 200, 20);
      Controls.Add(caption);
      Controls.Add(box);
      return box;
    }

    public string getPass() {
      return passwordTextBox.Text;
    }
  }
}
