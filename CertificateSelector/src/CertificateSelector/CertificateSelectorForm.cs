/*
 * Shows a tabbed dialog where the user picks a certificate from a user store, a system store or a
 * PFX file, or a key from PEM, PPK, public key or SSH files or text, and keeps the pick in
 * selectedCert for CurrentEntry. The store and PFX tabs work through one StoreSession. updateCert
 * sets its store type, store and password, and a List call then makes the session call back into
 * FireStoreList or FireCertList on this form. Those callbacks fill the scratch lists storeList and
 * certsIncluded, which initCombo and updateStoreListView copy into the controls. The PEM, PPK,
 * public key and SSH tabs skip the listing and build a CertificateEntry straight from a path or
 * pasted text. ShowEntry runs these steps in reverse to put a saved entry back on screen, and
 * pkOnly drops the public-key tabs and any certificate without a private key.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Resources;

namespace CertificateSelector {
  /// <summary>Displays a form listing all certificates in a given certificate store so the user may select one.</summary>
  internal class CertificateSelectorForm : Form, ICertificateCallbacks {
    #region UI
    /// <summary>
    /// The controls are protected, like CurrentEntry and ShowEntry, so a subclass such as the
    /// example program's dialog owner can reach them.
    /// </summary>
    protected CheckBox ShowPasswordCheckBox;
    protected Button CancelDialogButton;
    protected Button OkButton;
    protected Button ClearButton;
    protected TabControl MainTabs;
    protected TabPage SystemStoreTab;
    protected TabPage UserStoreTab;
    protected TabPage PfxTab;
    protected TabPage PemTab;
    protected TabPage PpkTab;
    protected TabPage PublicKeyTab;
    protected TabPage SshKeyTab;
    protected GroupBox SystemStoreGroup;
    protected GroupBox SystemCertificatesGroup;
    protected ComboBox SystemStoreComboBox;
    protected ListView SystemCertificateList;
    protected ColumnHeader SystemIssuedToHeader;
    protected ColumnHeader SystemIssuedByHeader;
    protected ColumnHeader SystemExpirationHeader;
    protected GroupBox UserCertificatesGroup;
    protected ListView UserCertificateList;
    protected ColumnHeader UserIssuedToHeader;
    protected ColumnHeader UserIssuedByHeader;
    protected ColumnHeader UserExpirationHeader;
    protected GroupBox UserStoreGroup;
    protected ComboBox UserStoreComboBox;
    protected GroupBox UserAccountGroup;
    protected GroupBox PfxCertificatesGroup;
    protected ListView PfxCertificateList;
    protected ColumnHeader PfxIssuedToHeader;
    protected ColumnHeader PfxIssuedByHeader;
    protected ColumnHeader PfxExpirationHeader;
    protected GroupBox PfxFileGroup;
    protected Button PfxOpenButton;
    protected GroupBox PemKeyGroup;
    protected TextBox PemKeyTextBox;
    protected GroupBox PpkKeyGroup;
    protected TextBox PpkKeyTextBox;
    protected TextBox PfxPathTextBox;
    protected GroupBox PublicKeyDataGroup;
    protected TextBox PublicKeyDataTextBox;
    protected GroupBox PublicKeyGroup;
    protected Button PublicKeyOpenButton;
    protected Button PublicKeyBrowseButton;
    protected TextBox PublicKeyPathTextBox;
    protected OpenFileDialog CertificateOpenDialog;
    protected Label CurrentUserLabel;
    protected Button ChangeUserButton;
    protected Label PfxPasswordLabel;
    protected TextBox PfxPasswordTextBox;
    protected Label PfxLocationLabel;
    protected GroupBox PemFileGroup;
    protected Label PemPasswordLabel;
    protected TextBox PemPasswordTextBox;
    protected Label PemLocationLabel;
    protected Button PemOpenButton;
    protected TextBox PemPathTextBox;
    protected Button PemBrowseButton;
    protected GroupBox PpkFileGroup;
    protected Label PpkPasswordLabel;
    protected TextBox PpkPasswordTextBox;
    protected Label PpkLocationLabel;
    protected Button PpkOpenButton;
    protected TextBox PpkPathTextBox;
    protected Button PpkBrowseButton;
    protected GroupBox SshKeyDataGroup;
    protected TextBox SshKeyTextBox;
    protected GroupBox SshKeyGroup;
    protected Button SshOpenButton;
    protected TextBox SshPathTextBox;
    protected Button SshBrowseButton;
    private ResourceManager _resourceManager;
    #endregion

    /// <summary>
    /// This is the entry that CurrentEntry hands out. List clicks, updateSelectedCert and the file
    /// and paste updaters set it. Clear sets it to null, and so does emptying the public key or SSH
    /// text.
    /// </summary>
    private CertificateEntry selectedCert = null;
    /// <summary>
    /// The session's current store type, store and password are shared state. FireCertList copies
    /// them into every entry it builds, so they have to describe the store being listed.
    /// </summary>
    private StoreSession _certStore = null;
    /// <summary>
    /// This is used only by the change-user handler, which logs on with the typed credentials or
    /// logs off after a failure.
    /// </summary>
    private UserManager _userStore = null;
    /// <summary>
    /// This is a scratch buffer that FireCertList fills during a ListCertificates call.
    /// updateStoreListView empties it before and after each fill.
    /// </summary>
    private ArrayList certsIncluded = new ArrayList();
    /// <summary>
    /// This is a scratch buffer that FireStoreList fills during a List*Stores call. initCombo
    /// empties it before and after.
    /// </summary>
    private ArrayList storeList = new ArrayList();
    /// <summary>
    /// When this is set, FireCertList skips certificates without a private key, the public key and
    /// SSH tabs are removed, and the PEM browse filter offers only private key files.
    /// </summary>
    private bool pkOnly = false;
    static IFormatProvider ifp = System.Globalization.CultureInfo.InvariantCulture;
    /// <summary>
    /// This parses an expiry such as "05-Mar-2030 14:00:00" with the invariant culture, so month
    /// names must be English, and shows it as a short date in the current culture. Any other format
    /// throws, which aborts filling the whole list.
    /// </summary>
    private static string ddmmmyyyyyHHmmss2ddmmyyyyyHHmmss(string s) {
      // ToShortDateString drops the time, so under an en-US current culture "05-Mar-2030 14:00:00"
      // becomes "3/5/2030".
      return DateTime.ParseExact(s, "dd-MMM-yyyy HH:mm:ss", ifp).ToShortDateString();
    }

    /// <summary>Initializes a new instance of the CertificateSelectorForm class.</summary>
    public CertificateSelectorForm() : this(false) {}

    /// <summary>Initializes a new instance of the CertificateSelectorForm class.</summary>
    public CertificateSelectorForm(bool pkOnly) {
      // This has to be set before the first listing at the end of the constructor, because
      // FireCertList reads it while filling the user store list.
      this.pkOnly = pkOnly;
      InitializeComponent();
      // The session must exist before any store tab is selected, since selecting one lists stores
      // and certificates through it and the results come back through this form's
      // ICertificateCallbacks members.
      _certStore = new StoreSession(this, this);
      _userStore = new UserManager();

      // In private-key mode, both public-key-only tabs are removed and the form is renamed.
      if(pkOnly) {
        Name = "PrivateKeySelectorForm";
        Text = "Select a Private Key";
        MainTabs.TabPages.Remove(PublicKeyTab);
        MainTabs.TabPages.Remove(SshKeyTab);
      }
      // User Store is the start tab. formEnableDisable is then called directly to fill the store
      // combo for it.
      MainTabs.SelectedTab = UserStoreTab;
      formEnableDisable(null, null);
    }

    #region InitializeComponent
    /// <summary>
    /// Creates every control, lays out the seven tabs and wires the events. OK carries
    /// DialogResult.OK and Cancel carries DialogResult.Cancel, so either one closes a modal
    /// ShowDialog. Several buttons share btnOpen_Click or btnPEMOpen_Click, which is why those
    /// handlers branch on the sender.
    /// </summary>
    private void InitializeComponent() {
      CancelDialogButton = new System.Windows.Forms.Button();
      OkButton = new System.Windows.Forms.Button();
      this.ClearButton = new System.Windows.Forms.Button();
      CertificateOpenDialog = new System.Windows.Forms.OpenFileDialog();
      MainTabs = new System.Windows.Forms.TabControl();
      UserStoreTab = new System.Windows.Forms.TabPage();
      UserAccountGroup = new System.Windows.Forms.GroupBox();
      CurrentUserLabel = new System.Windows.Forms.Label();
      ChangeUserButton = new System.Windows.Forms.Button();
      UserCertificatesGroup = new System.Windows.Forms.GroupBox();
      UserCertificateList = new System.Windows.Forms.ListView();
      UserIssuedToHeader = new System.Windows.Forms.ColumnHeader();
      UserIssuedByHeader = new System.Windows.Forms.ColumnHeader();
      UserExpirationHeader = new System.Windows.Forms.ColumnHeader();
      UserStoreGroup = new System.Windows.Forms.GroupBox();
      UserStoreComboBox = new System.Windows.Forms.ComboBox();
      SystemStoreTab = new System.Windows.Forms.TabPage();
      SystemCertificatesGroup = new System.Windows.Forms.GroupBox();
      SystemCertificateList = new System.Windows.Forms.ListView();
      SystemIssuedToHeader = new System.Windows.Forms.ColumnHeader();
      SystemIssuedByHeader = new System.Windows.Forms.ColumnHeader();
      SystemExpirationHeader = new System.Windows.Forms.ColumnHeader();
      SystemStoreGroup = new System.Windows.Forms.GroupBox();
      SystemStoreComboBox = new System.Windows.Forms.ComboBox();
      PfxTab = new System.Windows.Forms.TabPage();
      PfxCertificatesGroup = new System.Windows.Forms.GroupBox();
      PfxCertificateList = new System.Windows.Forms.ListView();
      PfxIssuedToHeader = new System.Windows.Forms.ColumnHeader();
      PfxIssuedByHeader = new System.Windows.Forms.ColumnHeader();
      PfxExpirationHeader = new System.Windows.Forms.ColumnHeader();
      PfxFileGroup = new System.Windows.Forms.GroupBox();
      this.ShowPasswordCheckBox = new System.Windows.Forms.CheckBox();
      PfxPasswordLabel = new System.Windows.Forms.Label();
      PfxPathTextBox = new System.Windows.Forms.TextBox();
      PfxPasswordTextBox = new System.Windows.Forms.TextBox();
      PfxOpenButton = new System.Windows.Forms.Button();
      PfxLocationLabel = new System.Windows.Forms.Label();
      PemTab = new System.Windows.Forms.TabPage();
      PemFileGroup = new System.Windows.Forms.GroupBox();
      PemPasswordLabel = new System.Windows.Forms.Label();
      PemPasswordTextBox = new System.Windows.Forms.TextBox();
      PemLocationLabel = new System.Windows.Forms.Label();
      PemOpenButton = new System.Windows.Forms.Button();
      PemPathTextBox = new System.Windows.Forms.TextBox();
      PemBrowseButton = new System.Windows.Forms.Button();
      PemKeyGroup = new System.Windows.Forms.GroupBox();
      PemKeyTextBox = new System.Windows.Forms.TextBox();
      PpkTab = new System.Windows.Forms.TabPage();
      PpkFileGroup = new System.Windows.Forms.GroupBox();
      PpkPasswordLabel = new System.Windows.Forms.Label();
      PpkPasswordTextBox = new System.Windows.Forms.TextBox();
      PpkLocationLabel = new System.Windows.Forms.Label();
      PpkOpenButton = new System.Windows.Forms.Button();
      PpkPathTextBox = new System.Windows.Forms.TextBox();
      PpkBrowseButton = new System.Windows.Forms.Button();
      PpkKeyGroup = new System.Windows.Forms.GroupBox();
      PpkKeyTextBox = new System.Windows.Forms.TextBox();
      PublicKeyTab = new System.Windows.Forms.TabPage();
      PublicKeyDataGroup = new System.Windows.Forms.GroupBox();
      PublicKeyDataTextBox = new System.Windows.Forms.TextBox();
      PublicKeyGroup = new System.Windows.Forms.GroupBox();
      PublicKeyOpenButton = new System.Windows.Forms.Button();
      PublicKeyPathTextBox = new System.Windows.Forms.TextBox();
      PublicKeyBrowseButton = new System.Windows.Forms.Button();
      SshKeyTab = new System.Windows.Forms.TabPage();
      SshKeyDataGroup = new System.Windows.Forms.GroupBox();
      SshKeyTextBox = new System.Windows.Forms.TextBox();
      SshKeyGroup = new System.Windows.Forms.GroupBox();
      SshOpenButton = new System.Windows.Forms.Button();
      SshPathTextBox = new System.Windows.Forms.TextBox();
      SshBrowseButton = new System.Windows.Forms.Button();
      MainTabs.SuspendLayout();
      UserStoreTab.SuspendLayout();
      UserAccountGroup.SuspendLayout();
      UserCertificatesGroup.SuspendLayout();
      UserStoreGroup.SuspendLayout();
      SystemStoreTab.SuspendLayout();
      SystemCertificatesGroup.SuspendLayout();
      SystemStoreGroup.SuspendLayout();
      PfxTab.SuspendLayout();
      PfxCertificatesGroup.SuspendLayout();
      PfxFileGroup.SuspendLayout();
      PemTab.SuspendLayout();
      PemFileGroup.SuspendLayout();
      PemKeyGroup.SuspendLayout();
      PpkTab.SuspendLayout();
      PpkFileGroup.SuspendLayout();
      PpkKeyGroup.SuspendLayout();
      PublicKeyTab.SuspendLayout();
      PublicKeyDataGroup.SuspendLayout();
      PublicKeyGroup.SuspendLayout();
      SshKeyTab.SuspendLayout();
      SshKeyDataGroup.SuspendLayout();
      SuspendLayout();
      // 
      // CancelDialogButton
      // 
      CancelDialogButton.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
      CancelDialogButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      CancelDialogButton.Location = new System.Drawing.Point(525, 334);
      CancelDialogButton.Name = "CancelDialogButton";
      CancelDialogButton.Size = new System.Drawing.Size(75, 23);
      CancelDialogButton.TabIndex = 6;
      CancelDialogButton.Text = "Cancel";
      // 
      // OkButton
      // 
      OkButton.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
      OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      OkButton.Location = new System.Drawing.Point(444, 334);
      OkButton.Name = "OkButton";
      OkButton.Size = new System.Drawing.Size(75, 23);
      OkButton.TabIndex = 5;
      OkButton.Text = "OK";
      OkButton.Enabled = false;
      // 
      // ClearButton
      // 
      this.ClearButton.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
      this.ClearButton.Location = new System.Drawing.Point(12, 334);
      this.ClearButton.Name = "ClearButton";
      this.ClearButton.Size = new System.Drawing.Size(75, 23);
      this.ClearButton.TabIndex = 6;
      this.ClearButton.Text = "Clear";
      this.ClearButton.Click += new System.EventHandler(btnClear_Click);
      this.ClearButton.Enabled = false;
      // 
      // MainTabs
      // 
      MainTabs.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      MainTabs.Controls.Add((Control) SystemStoreTab);
      MainTabs.Controls.Add((Control) UserStoreTab);
      MainTabs.Controls.Add((Control) PfxTab);
      MainTabs.Controls.Add((Control) PemTab);
      MainTabs.Controls.Add((Control) PpkTab);
      MainTabs.Controls.Add((Control) PublicKeyTab);
      MainTabs.Controls.Add((Control) SshKeyTab);
      MainTabs.Location = new System.Drawing.Point(12, 12);
      MainTabs.Name = "MainTabs";
      MainTabs.SelectedIndex = 0;
      MainTabs.Size = new System.Drawing.Size(588, 316);
      MainTabs.TabIndex = 7;
      MainTabs.SelectedIndexChanged += new System.EventHandler(this.formEnableDisable);
      // 
      // UserStoreTab
      // 
      UserStoreTab.Controls.Add((Control) UserAccountGroup);
      UserStoreTab.Controls.Add((Control) UserCertificatesGroup);
      UserStoreTab.Controls.Add((Control) UserStoreGroup);
      UserStoreTab.Location = new System.Drawing.Point(4, 22);
      UserStoreTab.Name = "UserStoreTab";
      UserStoreTab.Size = new System.Drawing.Size(580, 290);
      UserStoreTab.TabIndex = 1;
      UserStoreTab.Text = "User Store";
      // 
      // UserAccountGroup
      // 
      UserAccountGroup.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
      UserAccountGroup.Controls.Add(CurrentUserLabel);
      UserAccountGroup.Controls.Add(ChangeUserButton);
      UserAccountGroup.Location = new System.Drawing.Point(329, 3);
      UserAccountGroup.Name = "UserAccountGroup";
      UserAccountGroup.Size = new System.Drawing.Size(248, 46);
      UserAccountGroup.TabIndex = 1;
      UserAccountGroup.TabStop = false;
      UserAccountGroup.Text = "User Account";
      // 
      // CurrentUserLabel
      // 
      CurrentUserLabel.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      CurrentUserLabel.Location = new System.Drawing.Point(6, 22);
      CurrentUserLabel.Name = "CurrentUserLabel";
      CurrentUserLabel.Size = new System.Drawing.Size(155, 18);
      CurrentUserLabel.TabIndex = 0;
      CurrentUserLabel.Text = "Current User";
      // 
      // ChangeUserButton
      // 
      ChangeUserButton.Location = new System.Drawing.Point(167, 17);
      ChangeUserButton.Name = "ChangeUserButton";
      ChangeUserButton.Size = new System.Drawing.Size(75, 23);
      ChangeUserButton.TabIndex = 1;
      ChangeUserButton.Text = "Change...";
      ChangeUserButton.Click += new System.EventHandler(changeUserButton_Click);
      // 
      // UserCertificatesGroup
      // 
      UserCertificatesGroup.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      UserCertificatesGroup.Controls.Add((Control) UserCertificateList);
      UserCertificatesGroup.Location = new System.Drawing.Point(3, 55);
      UserCertificatesGroup.Name = "UserCertificatesGroup";
      UserCertificatesGroup.Size = new System.Drawing.Size(574, 232);
      UserCertificatesGroup.TabIndex = 2;
      UserCertificatesGroup.TabStop = false;
      UserCertificatesGroup.Text = "Certificates";
      // 
      // UserCertificateList
      // 
      UserCertificateList.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      UserCertificateList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
        UserIssuedToHeader, 
        UserIssuedByHeader, 
        UserExpirationHeader});
      UserCertificateList.Location = new System.Drawing.Point(6, 19);
      UserCertificateList.Name = "UserCertificateList";
      UserCertificateList.MultiSelect = false;
      UserCertificateList.HideSelection = false;
      UserCertificateList.FullRowSelect = true;
      UserCertificateList.Size = new System.Drawing.Size(562, 207);
      UserCertificateList.TabIndex = 0;
      UserCertificateList.View = System.Windows.Forms.View.Details;
      UserCertificateList.Click += new System.EventHandler(certListView_Click);
      // 
      // UserIssuedToHeader
      // 
      UserIssuedToHeader.Text = "Issued To";
      UserIssuedToHeader.Width = 204;
      // 
      // UserIssuedByHeader
      // 
      UserIssuedByHeader.Text = "Issued By";
      UserIssuedByHeader.Width = 204;
      // 
      // UserExpirationHeader
      // 
      UserExpirationHeader.Text = "Expiration Date";
      UserExpirationHeader.Width = 150;
      // 
      // UserStoreGroup
      // 
      UserStoreGroup.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
      UserStoreGroup.Controls.Add((Control) UserStoreComboBox);
      UserStoreGroup.Location = new System.Drawing.Point(3, 3);
      UserStoreGroup.Name = "UserStoreGroup";
      UserStoreGroup.Size = new System.Drawing.Size(320, 46);
      UserStoreGroup.TabIndex = 0;
      UserStoreGroup.TabStop = false;
      UserStoreGroup.Text = "Store";
      // 
      // UserStoreComboBox
      // 
      UserStoreComboBox.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      UserStoreComboBox.Location = new System.Drawing.Point(6, 19);
      UserStoreComboBox.Name = "UserStoreComboBox";
      UserStoreComboBox.Size = new System.Drawing.Size(308, 21);
      UserStoreComboBox.TabIndex = 0;
      UserStoreComboBox.SelectedIndexChanged += new System.EventHandler(surStoreCombo_SelectedIndexChanged);
      // 
      // SystemStoreTab
      // 
      SystemStoreTab.Controls.Add((Control) SystemCertificatesGroup);
      SystemStoreTab.Controls.Add((Control) SystemStoreGroup);
      SystemStoreTab.Location = new System.Drawing.Point(4, 22);
      SystemStoreTab.Name = "SystemStoreTab";
      SystemStoreTab.Size = new System.Drawing.Size(580, 290);
      SystemStoreTab.TabIndex = 0;
      SystemStoreTab.Text = "System Store";
      // 
      // SystemCertificatesGroup
      // 
      SystemCertificatesGroup.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      SystemCertificatesGroup.Controls.Add((Control) SystemCertificateList);
      SystemCertificatesGroup.Location = new System.Drawing.Point(3, 55);
      SystemCertificatesGroup.Name = "SystemCertificatesGroup";
      SystemCertificatesGroup.Size = new System.Drawing.Size(574, 232);
      SystemCertificatesGroup.TabIndex = 1;
      SystemCertificatesGroup.TabStop = false;
      SystemCertificatesGroup.Text = "Certificates";
      // 
      // SystemCertificateList
      // 
      SystemCertificateList.AllowColumnReorder = true;
      SystemCertificateList.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      SystemCertificateList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
        SystemIssuedToHeader, 
        SystemIssuedByHeader, 
        SystemExpirationHeader});
      SystemCertificateList.Location = new System.Drawing.Point(6, 19);
      SystemCertificateList.Name = "SystemCertificateList";
      SystemCertificateList.MultiSelect = false;
      SystemCertificateList.HideSelection = false;
      SystemCertificateList.FullRowSelect = true;
      SystemCertificateList.Size = new System.Drawing.Size(562, 207);
      SystemCertificateList.TabIndex = 0;
      SystemCertificateList.View = System.Windows.Forms.View.Details;
      SystemCertificateList.Click += new System.EventHandler(certListView_Click);
      // 
      // SystemIssuedToHeader
      // 
      SystemIssuedToHeader.Text = "Issued To";
      SystemIssuedToHeader.Width = 204;
      // 
      // SystemIssuedByHeader
      // 
      SystemIssuedByHeader.Text = "Issued By";
      SystemIssuedByHeader.Width = 204;
      // 
      // SystemExpirationHeader
      // 
      SystemExpirationHeader.Text = "Expiration Date";
      SystemExpirationHeader.Width = 150;
      // 
      // SystemStoreGroup
      // 
      SystemStoreGroup.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      SystemStoreGroup.Controls.Add((Control) SystemStoreComboBox);
      SystemStoreGroup.Location = new System.Drawing.Point(3, 3);
      SystemStoreGroup.Name = "SystemStoreGroup";
      SystemStoreGroup.Size = new System.Drawing.Size(574, 46);
      SystemStoreGroup.TabIndex = 0;
      SystemStoreGroup.TabStop = false;
      SystemStoreGroup.Text = "Store";
      // 
      // SystemStoreComboBox
      // 
      SystemStoreComboBox.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      SystemStoreComboBox.Location = new System.Drawing.Point(6, 19);
      SystemStoreComboBox.Name = "SystemStoreComboBox";
      SystemStoreComboBox.Size = new System.Drawing.Size(562, 21);
      SystemStoreComboBox.TabIndex = 0;
      SystemStoreComboBox.SelectedIndexChanged += new System.EventHandler(this.sysStoreCombo_SelectedIndexChanged);
      // 
      // PfxTab
      // 
      PfxTab.Controls.Add((Control) PfxCertificatesGroup);
      PfxTab.Controls.Add((Control) PfxFileGroup);
      PfxTab.Location = new System.Drawing.Point(4, 22);
      PfxTab.Name = "PfxTab";
      PfxTab.Size = new System.Drawing.Size(580, 290);
      PfxTab.TabIndex = 2;
      PfxTab.Text = "PFX File";
      // 
      // PfxCertificatesGroup
      // 
      PfxCertificatesGroup.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      PfxCertificatesGroup.Controls.Add((Control) PfxCertificateList);
      PfxCertificatesGroup.Location = new System.Drawing.Point(3, 83);
      PfxCertificatesGroup.Name = "PfxCertificatesGroup";
      PfxCertificatesGroup.Size = new System.Drawing.Size(574, 204);
      PfxCertificatesGroup.TabIndex = 1;
      PfxCertificatesGroup.TabStop = false;
      PfxCertificatesGroup.Text = "Certificates";
      // 
      // PfxCertificateList
      // 
      PfxCertificateList.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      PfxCertificateList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
        PfxIssuedToHeader, 
        PfxIssuedByHeader, 
        PfxExpirationHeader});
      PfxCertificateList.Location = new System.Drawing.Point(6, 19);
      PfxCertificateList.Name = "PfxCertificateList";
      PfxCertificateList.MultiSelect = false;
      PfxCertificateList.HideSelection = false;
      PfxCertificateList.FullRowSelect = true;
      PfxCertificateList.Size = new System.Drawing.Size(562, 179);
      PfxCertificateList.TabIndex = 0;
      PfxCertificateList.View = System.Windows.Forms.View.Details;
      PfxCertificateList.Click += new System.EventHandler(certListView_Click);
      // 
      // PfxIssuedToHeader
      // 
      PfxIssuedToHeader.Text = "Issued To";
      PfxIssuedToHeader.Width = 204;
      // 
      // PfxIssuedByHeader
      // 
      PfxIssuedByHeader.Text = "Issued By";
      PfxIssuedByHeader.Width = 204;
      // 
      // PfxExpirationHeader
      // 
      PfxExpirationHeader.Text = "Expiration Date";
      PfxExpirationHeader.Width = 150;
      // 
      // PfxFileGroup
      // 
      PfxFileGroup.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
      PfxFileGroup.Controls.Add((Control) this.ShowPasswordCheckBox);
      PfxFileGroup.Controls.Add((Control) PfxPasswordLabel);
      PfxFileGroup.Controls.Add((Control) PfxPathTextBox);
      PfxFileGroup.Controls.Add((Control) PfxPasswordTextBox);
      PfxFileGroup.Controls.Add((Control) PfxOpenButton);
      PfxFileGroup.Controls.Add((Control) PfxLocationLabel);
      PfxFileGroup.Location = new System.Drawing.Point(3, 3);
      PfxFileGroup.Name = "PfxFileGroup";
      PfxFileGroup.Size = new System.Drawing.Size(574, 74);
      PfxFileGroup.TabIndex = 0;
      PfxFileGroup.TabStop = false;
      PfxFileGroup.Text = "PFX File";
      // 
      // ShowPasswordCheckBox
      // 
      this.ShowPasswordCheckBox.AutoSize = true;
      this.ShowPasswordCheckBox.Location = new System.Drawing.Point(466, 49);
      this.ShowPasswordCheckBox.Name = "ShowPasswordCheckBox";
      this.ShowPasswordCheckBox.Size = new System.Drawing.Size(102, 17);
      this.ShowPasswordCheckBox.TabIndex = 5;
      this.ShowPasswordCheckBox.Text = "Show Password";
      this.ShowPasswordCheckBox.UseVisualStyleBackColor = true;
      this.ShowPasswordCheckBox.CheckedChanged += new System.EventHandler(this.formControlChanged);
      // 
      // PfxPasswordLabel
      // 
      PfxPasswordLabel.Location = new System.Drawing.Point(6, 50);
      PfxPasswordLabel.Name = "PfxPasswordLabel";
      PfxPasswordLabel.Size = new System.Drawing.Size(120, 13);
      PfxPasswordLabel.TabIndex = 3;
      PfxPasswordLabel.Text = "Password (Optional):";
      // 
      // PfxPathTextBox
      // 
      PfxPathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      PfxPathTextBox.Location = new System.Drawing.Point(132, 18);
      PfxPathTextBox.Name = "PfxPathTextBox";
      PfxPathTextBox.Size = new System.Drawing.Size(328, 20);
      PfxPathTextBox.TabIndex = 1;
      // 
      // PfxPasswordTextBox
      // 
      PfxPasswordTextBox.Location = new System.Drawing.Point(132, 47);
      PfxPasswordTextBox.Name = "PfxPasswordTextBox";
      PfxPasswordTextBox.Size = new System.Drawing.Size(328, 20);
      PfxPasswordTextBox.TabIndex = 4;
      PfxPasswordTextBox.UseSystemPasswordChar = true;
      // 
      // PfxOpenButton
      // 
      PfxOpenButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
      PfxOpenButton.Location = new System.Drawing.Point(466, 16);
      PfxOpenButton.Name = "PfxOpenButton";
      PfxOpenButton.Size = new System.Drawing.Size(75, 23);
      PfxOpenButton.TabIndex = 2;
      PfxOpenButton.Text = "Open";
      PfxOpenButton.Click += new System.EventHandler(btnOpen_Click);
      // 
      // PfxLocationLabel
      // 
      PfxLocationLabel.Location = new System.Drawing.Point(6, 21);
      PfxLocationLabel.Name = "PfxLocationLabel";
      PfxLocationLabel.Size = new System.Drawing.Size(120, 13);
      PfxLocationLabel.TabIndex = 0;
      PfxLocationLabel.Text = "PFX File Location:";
      // 
      // PemTab
      // 
      PemTab.Controls.Add((Control) PemFileGroup);
      PemTab.Controls.Add((Control) PemKeyGroup);
      PemTab.Location = new System.Drawing.Point(4, 22);
      PemTab.Name = "PemTab";
      PemTab.Size = new System.Drawing.Size(580, 290);
      PemTab.TabIndex = 3;
      PemTab.Text = "PEM";
      // 
      // PemFileGroup
      // 
      PemFileGroup.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
      PemFileGroup.Controls.Add((Control) PemPasswordLabel);
      PemFileGroup.Controls.Add((Control) PemPasswordTextBox);
      PemFileGroup.Controls.Add((Control) PemLocationLabel);
      PemFileGroup.Controls.Add((Control) PemOpenButton);
      PemFileGroup.Controls.Add((Control) PemPathTextBox);
      PemFileGroup.Controls.Add((Control) PemBrowseButton);
      PemFileGroup.Location = new System.Drawing.Point(3, 3);
      PemFileGroup.Name = "PemFileGroup";
      PemFileGroup.Size = new System.Drawing.Size(574, 74);
      PemFileGroup.TabIndex = 0;
      PemFileGroup.TabStop = false;
      PemFileGroup.Text = "PEM File";
      // 
      // PemPasswordLabel
      // 
      PemPasswordLabel.Location = new System.Drawing.Point(6, 50);
      PemPasswordLabel.Name = "PemPasswordLabel";
      PemPasswordLabel.Size = new System.Drawing.Size(120, 13);
      PemPasswordLabel.TabIndex = 3;
      PemPasswordLabel.Text = "Password (Optional):";
      // 
      // PemPasswordTextBox
      // 
      PemPasswordTextBox.Location = new System.Drawing.Point(132, 47);
      PemPasswordTextBox.Name = "PemPasswordTextBox";
      PemPasswordTextBox.Size = new System.Drawing.Size(200, 20);
      PemPasswordTextBox.TabIndex = 4;
      PemPasswordTextBox.UseSystemPasswordChar = true;
      // 
      // PemLocationLabel
      // 
      PemLocationLabel.Location = new System.Drawing.Point(6, 21);
      PemLocationLabel.Name = "PemLocationLabel";
      PemLocationLabel.Size = new System.Drawing.Size(120, 13);
      PemLocationLabel.TabIndex = 0;
      PemLocationLabel.Text = "PEM File Location:";
      // 
      // PemOpenButton
      // 
      PemOpenButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
      PemOpenButton.Location = new System.Drawing.Point(493, 45);
      PemOpenButton.Name = "bPEMOpen";
      PemOpenButton.Size = new System.Drawing.Size(75, 23);
      PemOpenButton.TabIndex = 5;
      PemOpenButton.Text = "Open";
      PemOpenButton.Click += new System.EventHandler(btnPEMOpen_Click);
      // 
      // PemPathTextBox
      // 
      PemPathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      PemPathTextBox.Location = new System.Drawing.Point(132, 18);
      PemPathTextBox.Name = "PemPathTextBox";
      PemPathTextBox.Size = new System.Drawing.Size(355, 20);
      PemPathTextBox.TabIndex = 1;
      // 
      // PemBrowseButton
      // 
      PemBrowseButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
      PemBrowseButton.Location = new System.Drawing.Point(493, 16);
      PemBrowseButton.Name = "bPEMBrowse";
      PemBrowseButton.Size = new System.Drawing.Size(75, 23);
      PemBrowseButton.TabIndex = 2;
      PemBrowseButton.Text = "Browse...";
      PemBrowseButton.Click += new System.EventHandler(btnOpen_Click);
      // 
      // PemKeyGroup
      // 
      PemKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      PemKeyGroup.Controls.Add((Control) PemKeyTextBox);
      PemKeyGroup.Location = new System.Drawing.Point(3, 83);
      PemKeyGroup.Name = "PemKeyGroup";
      PemKeyGroup.Size = new System.Drawing.Size(574, 204);
      PemKeyGroup.TabIndex = 1;
      PemKeyGroup.TabStop = false;
      PemKeyGroup.Text = "PEM-Encoded Key";
      // 
      // PemKeyTextBox
      // 
      PemKeyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      PemKeyTextBox.Font = new System.Drawing.Font("Courier New", 8.25F);
      PemKeyTextBox.Location = new System.Drawing.Point(6, 19);
      PemKeyTextBox.Multiline = true;
      PemKeyTextBox.Name = "PemKeyTextBox";
      PemKeyTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      PemKeyTextBox.Size = new System.Drawing.Size(562, 179);
      PemKeyTextBox.TabIndex = 0;
      // 
      // PpkTab
      // 
      PpkTab.Controls.Add((Control) PpkFileGroup);
      PpkTab.Controls.Add((Control) PpkKeyGroup);
      PpkTab.Location = new System.Drawing.Point(4, 22);
      PpkTab.Name = "PpkTab";
      PpkTab.Size = new System.Drawing.Size(580, 290);
      PpkTab.TabIndex = 3;
      PpkTab.Text = "PPK";
      // 
      // PpkFileGroup
      // 
      PpkFileGroup.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
      PpkFileGroup.Controls.Add((Control) PpkPasswordLabel);
      PpkFileGroup.Controls.Add((Control) PpkPasswordTextBox);
      PpkFileGroup.Controls.Add((Control) PpkLocationLabel);
      PpkFileGroup.Controls.Add((Control) PpkOpenButton);
      PpkFileGroup.Controls.Add((Control) PpkPathTextBox);
      PpkFileGroup.Controls.Add((Control) PpkBrowseButton);
      PpkFileGroup.Location = new System.Drawing.Point(3, 3);
      PpkFileGroup.Name = "PpkFileGroup";
      PpkFileGroup.Size = new System.Drawing.Size(574, 74);
      PpkFileGroup.TabIndex = 0;
      PpkFileGroup.TabStop = false;
      PpkFileGroup.Text = "PPK File";
      // 
      // PpkPasswordLabel
      // 
      PpkPasswordLabel.Location = new System.Drawing.Point(6, 50);
      PpkPasswordLabel.Name = "PpkPasswordLabel";
      PpkPasswordLabel.Size = new System.Drawing.Size(120, 13);
      PpkPasswordLabel.TabIndex = 3;
      PpkPasswordLabel.Text = "Password (Optional):";
      // 
      // PpkPasswordTextBox
      // 
      PpkPasswordTextBox.Location = new System.Drawing.Point(132, 47);
      PpkPasswordTextBox.Name = "PpkPasswordTextBox";
      PpkPasswordTextBox.Size = new System.Drawing.Size(200, 20);
      PpkPasswordTextBox.TabIndex = 4;
      PpkPasswordTextBox.UseSystemPasswordChar = true;
      // 
      // PpkLocationLabel
      // 
      PpkLocationLabel.Location = new System.Drawing.Point(6, 21);
      PpkLocationLabel.Name = "PpkLocationLabel";
      PpkLocationLabel.Size = new System.Drawing.Size(120, 13);
      PpkLocationLabel.TabIndex = 0;
      PpkLocationLabel.Text = "PPK File Location:";
      // 
      // PpkOpenButton
      // 
      PpkOpenButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
      PpkOpenButton.Location = new System.Drawing.Point(493, 45);
      PpkOpenButton.Name = "bPPKOpen";
      PpkOpenButton.Size = new System.Drawing.Size(75, 23);
      PpkOpenButton.TabIndex = 5;
      PpkOpenButton.Text = "Open";
      PpkOpenButton.Click += new System.EventHandler(btnPEMOpen_Click);
      // 
      // PpkPathTextBox
      // 
      PpkPathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      PpkPathTextBox.Location = new System.Drawing.Point(132, 18);
      PpkPathTextBox.Name = "PpkPathTextBox";
      PpkPathTextBox.Size = new System.Drawing.Size(355, 20);
      PpkPathTextBox.TabIndex = 1;
      // 
      // PpkBrowseButton
      // 
      PpkBrowseButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
      PpkBrowseButton.Location = new System.Drawing.Point(493, 16);
      PpkBrowseButton.Name = "bPPKBrowse";
      PpkBrowseButton.Size = new System.Drawing.Size(75, 23);
      PpkBrowseButton.TabIndex = 2;
      PpkBrowseButton.Text = "Browse...";
      PpkBrowseButton.Click += new System.EventHandler(btnOpen_Click);
      // 
      // PpkKeyGroup
      // 
      PpkKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      PpkKeyGroup.Controls.Add((Control) PpkKeyTextBox);
      PpkKeyGroup.Location = new System.Drawing.Point(3, 83);
      PpkKeyGroup.Name = "PpkKeyGroup";
      PpkKeyGroup.Size = new System.Drawing.Size(574, 204);
      PpkKeyGroup.TabIndex = 1;
      PpkKeyGroup.TabStop = false;
      PpkKeyGroup.Text = "PEM-Encoded Key";
      // 
      // PpkKeyTextBox
      // 
      PpkKeyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      PpkKeyTextBox.Font = new System.Drawing.Font("Courier New", 8.25F);
      PpkKeyTextBox.Location = new System.Drawing.Point(6, 19);
      PpkKeyTextBox.Multiline = true;
      PpkKeyTextBox.Name = "PpkKeyTextBox";
      PpkKeyTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      PpkKeyTextBox.Size = new System.Drawing.Size(562, 179);
      PpkKeyTextBox.TabIndex = 0;
      // 
      // PublicKeyTab
      // 
      PublicKeyTab.Controls.Add((Control) PublicKeyDataGroup);
      PublicKeyTab.Controls.Add((Control) PublicKeyGroup);
      PublicKeyTab.Location = new System.Drawing.Point(4, 22);
      PublicKeyTab.Name = "PublicKeyTab";
      PublicKeyTab.Size = new System.Drawing.Size(580, 290);
      PublicKeyTab.TabIndex = 4;
      PublicKeyTab.Text = "Public Key / Certificate";
      // 
      // PublicKeyDataGroup
      // 
      PublicKeyDataGroup.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      PublicKeyDataGroup.Controls.Add((Control) PublicKeyDataTextBox);
      PublicKeyDataGroup.Location = new System.Drawing.Point(3, 55);
      PublicKeyDataGroup.Name = "PublicKeyDataGroup";
      PublicKeyDataGroup.Size = new System.Drawing.Size(574, 232);
      PublicKeyDataGroup.TabIndex = 1;
      PublicKeyDataGroup.TabStop = false;
      PublicKeyDataGroup.Text = "Public Key Data";
      // 
      // PublicKeyDataTextBox
      // 
      PublicKeyDataTextBox.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      PublicKeyDataTextBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
      PublicKeyDataTextBox.Location = new System.Drawing.Point(6, 19);
      PublicKeyDataTextBox.Multiline = true;
      PublicKeyDataTextBox.Name = "PublicKeyDataTextBox";
      PublicKeyDataTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      PublicKeyDataTextBox.Size = new System.Drawing.Size(562, 207);
      PublicKeyDataTextBox.TabIndex = 0;
      PublicKeyDataTextBox.ModifiedChanged += new System.EventHandler(pubKeyStoreTextBox_ModifiedChanged);
      // 
      // PublicKeyGroup
      // 
      PublicKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      PublicKeyGroup.Controls.Add((Control) PublicKeyOpenButton);
      PublicKeyGroup.Controls.Add((Control) PublicKeyPathTextBox);
      PublicKeyGroup.Controls.Add((Control) PublicKeyBrowseButton);
      PublicKeyGroup.Location = new System.Drawing.Point(3, 3);
      PublicKeyGroup.Name = "PublicKeyGroup";
      PublicKeyGroup.Size = new System.Drawing.Size(574, 46);
      PublicKeyGroup.TabIndex = 0;
      PublicKeyGroup.TabStop = false;
      PublicKeyGroup.Text = "Public Key";
      // 
      // PublicKeyOpenButton
      // 
      PublicKeyOpenButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
      PublicKeyOpenButton.Location = new System.Drawing.Point(493, 17);
      PublicKeyOpenButton.Name = "PublicKeyOpenButton";
      PublicKeyOpenButton.Size = new System.Drawing.Size(75, 23);
      PublicKeyOpenButton.TabIndex = 2;
      PublicKeyOpenButton.Text = "Open";
      PublicKeyOpenButton.Click += new System.EventHandler(btnPEMOpen_Click);
      // 
      // PublicKeyPathTextBox
      // 
      PublicKeyPathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      PublicKeyPathTextBox.Location = new System.Drawing.Point(6, 19);
      PublicKeyPathTextBox.Name = "PublicKeyPathTextBox";
      PublicKeyPathTextBox.Size = new System.Drawing.Size(400, 20);
      PublicKeyPathTextBox.TabIndex = 0;
      // 
      // PublicKeyBrowseButton
      // 
      PublicKeyBrowseButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
      PublicKeyBrowseButton.Location = new System.Drawing.Point(412, 17);
      PublicKeyBrowseButton.Name = "PublicKeyBrowseButton";
      PublicKeyBrowseButton.Size = new System.Drawing.Size(75, 23);
      PublicKeyBrowseButton.TabIndex = 1;
      PublicKeyBrowseButton.Text = "Browse...";
      PublicKeyBrowseButton.Click += new System.EventHandler(btnOpen_Click);
      // 
      // SshKeyTab
      // 
      SshKeyTab.Controls.Add((Control) SshKeyGroup);
      SshKeyTab.Controls.Add((Control) SshKeyDataGroup);
      SshKeyTab.Location = new System.Drawing.Point(4, 22);
      SshKeyTab.Name = "SshKeyTab";
      SshKeyTab.Size = new System.Drawing.Size(580, 290);
      SshKeyTab.TabIndex = 5;
      SshKeyTab.Text = "SSH Public Key";
      // 
      // SshKeyDataGroup
      // 
      SshKeyDataGroup.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      SshKeyDataGroup.Controls.Add((Control) SshKeyTextBox);
      SshKeyDataGroup.Location = new System.Drawing.Point(3, 55);
      SshKeyDataGroup.Name = "SshKeyDataGroup";
      SshKeyDataGroup.Size = new System.Drawing.Size(574, 232);
      SshKeyDataGroup.TabIndex = 1;
      SshKeyDataGroup.TabStop = false;
      SshKeyDataGroup.Text = "SSH Public Key Data";
      // 
      // SshKeyTextBox
      // 
      SshKeyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      SshKeyTextBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
      SshKeyTextBox.Location = new System.Drawing.Point(6, 19);
      SshKeyTextBox.Multiline = true;
      SshKeyTextBox.Name = "SshKeyTextBox";
      SshKeyTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      SshKeyTextBox.Size = new System.Drawing.Size(562, 207);
      SshKeyTextBox.TabIndex = 0;
      SshKeyTextBox.ModifiedChanged += new System.EventHandler(sshKeyStoreTextBox_ModifiedChanged);
      // 
      // SshKeyGroup
      // 
      SshKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      SshKeyGroup.Controls.Add((Control) SshOpenButton);
      SshKeyGroup.Controls.Add((Control) SshPathTextBox);
      SshKeyGroup.Controls.Add((Control) SshBrowseButton);
      SshKeyGroup.Location = new System.Drawing.Point(3, 3);
      SshKeyGroup.Name = "SshKeyGroup";
      SshKeyGroup.Size = new System.Drawing.Size(574, 46);
      SshKeyGroup.TabIndex = 0;
      SshKeyGroup.TabStop = false;
      SshKeyGroup.Text = "SSH Public Key";
      // 
      // SshOpenButton
      // 
      SshOpenButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
      SshOpenButton.Location = new System.Drawing.Point(493, 17);
      SshOpenButton.Name = "SshOpenButton";
      SshOpenButton.Size = new System.Drawing.Size(75, 23);
      SshOpenButton.TabIndex = 2;
      SshOpenButton.Text = "Open";
      SshOpenButton.Click += new System.EventHandler(btnPEMOpen_Click);
      // 
      // SshPathTextBox
      // 
      SshPathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      SshPathTextBox.Location = new System.Drawing.Point(6, 19);
      SshPathTextBox.Name = "SshPathTextBox";
      SshPathTextBox.Size = new System.Drawing.Size(400, 20);
      SshPathTextBox.TabIndex = 0;
      // 
      // SshBrowseButton
      // 
      SshBrowseButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
      SshBrowseButton.Location = new System.Drawing.Point(412, 17);
      SshBrowseButton.Name = "SshBrowseButton";
      SshBrowseButton.Size = new System.Drawing.Size(75, 23);
      SshBrowseButton.TabIndex = 1;
      SshBrowseButton.Text = "Browse...";
      SshBrowseButton.Click += new System.EventHandler(btnOpen_Click);
      // 
      // CertificateSelectorForm
      // 
      AcceptButton = OkButton;
      CancelButton = CancelDialogButton;
      ClientSize = new System.Drawing.Size(612, 369);
      Controls.Add(MainTabs);
      Controls.Add(OkButton);
      Controls.Add(this.ClearButton);
      Controls.Add(CancelDialogButton);
      FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      Name = "CertificateSelectorForm";
      StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      Text = "Select a Public Key or Certificate";
      MainTabs.ResumeLayout(false);
      UserStoreTab.ResumeLayout(false);
      UserAccountGroup.ResumeLayout(false);
      UserCertificatesGroup.ResumeLayout(false);
      UserStoreGroup.ResumeLayout(false);
      SystemStoreTab.ResumeLayout(false);
      SystemCertificatesGroup.ResumeLayout(false);
      SystemStoreGroup.ResumeLayout(false);
      PfxTab.ResumeLayout(false);
      PfxCertificatesGroup.ResumeLayout(false);
      PfxFileGroup.ResumeLayout(false);
      PfxFileGroup.PerformLayout();
      PemTab.ResumeLayout(false);
      PemFileGroup.ResumeLayout(false);
      PemFileGroup.PerformLayout();
      PemKeyGroup.ResumeLayout(false);
      PemKeyGroup.PerformLayout();
      PpkTab.ResumeLayout(false);
      PpkFileGroup.ResumeLayout(false);
      PpkFileGroup.PerformLayout();
      PpkKeyGroup.ResumeLayout(false);
      PpkKeyGroup.PerformLayout();
      PublicKeyTab.ResumeLayout(false);
      PublicKeyDataGroup.ResumeLayout(false);
      PublicKeyDataGroup.PerformLayout();
      PublicKeyGroup.ResumeLayout(false);
      PublicKeyGroup.PerformLayout();
      SshKeyTab.ResumeLayout(false);
      SshKeyDataGroup.ResumeLayout(false);
      SshKeyDataGroup.PerformLayout();
      SshKeyGroup.ResumeLayout(false);
      SshKeyGroup.PerformLayout();
      ResumeLayout(false);
    }
    #endregion

    #region EventHandlers
    /// <summary>
    /// This clears only the list selections. Text in the file and paste tabs stays as it is.
    /// </summary>
    private void btnClear_Click(object sender, System.EventArgs e) {
      SystemCertificateList.SelectedItems.Clear();
      UserCertificateList.SelectedItems.Clear();
      PfxCertificateList.SelectedItems.Clear();
      // From here on CurrentEntry returns null until another entry is chosen.
      selectedCert = null;
      ClearButton.Enabled = false;
    }

    /// <summary>
    /// Any tab switch disables OK until a new entry is chosen. Only the store tabs reload their
    /// content here. The file tabs keep whatever they last showed.
    /// </summary>
    private void formEnableDisable(object sender, System.EventArgs e) {
      // In the designer, store access is skipped.
      if(DesignMode) return;

      OkButton.Enabled = false;

      // The system tab reloads by listing the system stores, and the first store's certificates
      // follow through the combo's change event.
      if(MainTabs.SelectedTab == SystemStoreTab) {
        initCombo(1, SystemStoreComboBox);
      }
      else if(MainTabs.SelectedTab == UserStoreTab) {
        // The user tab goes through refreshUserStrTab so the account label is renewed along with
        // the store list.
        refreshUserStrTab();
      }
    }

    /// <summary>
    /// The chain, key-list and error callbacks have empty bodies. Only FireCertList and
    /// FireStoreList feed data to the form.
    /// </summary>
    void ICertificateCallbacks.FireCertChain(byte[] certEncoded, string flags, string objAlg, string objTime, int depth, int status) {
    }

    void ICertificateCallbacks.FireCertList(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey) {
      // In private-key mode, certificates without a private key are never added, so they never
      // show up in any list.
      if(pkOnly && !hasPrivateKey) {
        return;
      }
      // Each entry takes the store type, store and password that are current on _certStore at
      // callback time. This is why updateCert has to run before ListCertificates.
      certsIncluded.Add(new CertificateEntry(_certStore.GetStoreType(), _certStore.GetStore(), _certStore.GetStorePassword(), certSubject));
    }

    void ICertificateCallbacks.FireKeyList(string keyType, int pubKeyBits, string pubKeyFingerprint, int privateKeyBits) {
    }

    /// <summary>
    /// Errors reported through this callback show nothing. The message boxes in this form appear
    /// only from caught exceptions.
    /// </summary>
    void ICertificateCallbacks.FireError(int errorCode, string description) {
    }

    void ICertificateCallbacks.FireStoreList(string storeName) {
      // initCombo reads these names as soon as the listing call returns.
      storeList.Add(storeName);
    }
    #endregion

    #region EventHelpers

    /// <summary>Returns the selected certificate entry.</summary>
    protected CertificateEntry CurrentEntry() {
      // This returns null when nothing has been picked, after Clear, or after the public key or
      // SSH text was emptied.
      return selectedCert;
    }

    /// <summary>Shows the given certificate entry on the tab that matches its store type.</summary>
    protected void ShowEntry(CertificateEntry value) {
      // One try wraps the whole reload, so a missing file, a wrong password or an unparsable
      // expiry date ends in a single error box, and any tab switch already made stays in place.
      try {
        if(value != null) {
          // The store-type numbers map to tabs as follows: 0 user, 1 system, 2 PFX, 6 PEM, 14 PPK,
          // 8/9 public key, 10/13 SSH. Any other value leaves the tab unchanged and selects
          // nothing. The second switch below must keep the same mapping.
          switch(value.GetStoreType()) {
            case 0:
              MainTabs.SelectedTab = UserStoreTab;
              break;
            case 1:
              MainTabs.SelectedTab = SystemStoreTab;
              break;
            case 2:
              MainTabs.SelectedTab = PfxTab;
              break;
            case 6:
              MainTabs.SelectedTab = PemTab;
              break;
            case 14:
              MainTabs.SelectedTab = PpkTab;
              break;
            case 8:
            case 9:
              MainTabs.SelectedTab = PublicKeyTab;
              break;
            case 10:
            case 13:
              MainTabs.SelectedTab = SshKeyTab;
              break;
          }
        }
        else {
          // With no entry to show, the dialog falls back to the System Store tab and its first
          // store.
          MainTabs.SelectedTab = SystemStoreTab;
        }
        // This must run after the tab switch and before selection. It refills the store combo for
        // store tabs, which also reloads the list, so updateSelectedCert then has rows to match
        // against.
        formEnableDisable(null, null);

        if(value != null) {
          switch(value.GetStoreType()) {
            case 0:
              // Picking the entry's store in the combo loads that store's list.
              UserStoreComboBox.SelectedItem = ByteCodec.ToText(value.GetStore());
              // This runs against the list that the combo change has just loaded, matching the
              // saved entry by subject.
              updateSelectedCert(UserCertificateList, value);
              break;
            case 1:
              SystemStoreComboBox.SelectedItem = ByteCodec.ToText(value.GetStore());
              updateSelectedCert(SystemCertificateList, value);
              break;
            // A PFX file is reloaded from the saved path and password, so a moved file or a
            // changed password ends in the error box below.
            case 2:
              PfxPathTextBox.Text = ByteCodec.ToText(value.GetStore());
              PfxPasswordTextBox.Text = value.GetStorePassword();
              // The session's type, path and password must be set before listing, because
              // FireCertList stamps them onto each row's entry.
              updateCert(2, PfxPathTextBox.Text, PfxPasswordTextBox.Text);
              updateStoreListView(PfxCertificateList);
              updateSelectedCert(PfxCertificateList, value);
              break;
            case 6:
              updatePEMStore(value);
              break;
            case 14:
              updatePPKStore(value);
              break;
            case 8:
            case 9:
              updatePubKeyStore(value);
              break;
            case 10:
            case 13:
              updateSSHStore(value);
              break;
          }
        }
      }
      catch(Exception ex) {
        MessageBox.Show(this, ex.Message, "Error Reloading Certificate", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
    #endregion

    private void refreshUserStrTab() {
      String dmn = Environment.UserDomainName;
      String usr = Environment.UserName;

      // An empty domain shows only the user name, without a leading backslash.
      if(dmn.Length > 0) {
        CurrentUserLabel.Text = dmn + "\\" + usr;
      }
      else {
        CurrentUserLabel.Text = usr;
      }
      // Type 0 lists the user stores. Selecting the first one loads its certificates into
      // UserCertificateList.
      initCombo(0, UserStoreComboBox);
    }

    #region initialize combos
    // Initialize the cert store selector combo.
    private void initCombo(int storeType, ComboBox strCombo) {
      // storeList is filled by FireStoreList during the List*Stores call below. It is cleared on
      // both sides so names from an earlier listing never leak into this combo.
      storeList.Clear();
      strCombo.Items.Clear();

      // The store type is set before listing so the session lists the matching kind of store.
      _certStore.SetStoreType(storeType);
      switch(storeType) {
        case 0:
          _certStore.ListUserStores();
          break;
        case 1:
          _certStore.ListSystemStores();
          break;
      }
      foreach(string name in storeList) {
        strCombo.Items.Add(name);
      }
      if(strCombo.Items.Count > 0) {
        // Setting SelectedIndex raises SelectedIndexChanged, which loads that store's certificates
        // at once. An empty store list leaves the certificate list as it was.
        strCombo.SelectedIndex = 0;
      }
      // The buffer is emptied again so the names do not remain in memory until the next listing.
      storeList.Clear();
    }
    #endregion

    #region Display certificate information
    /// <summary>
    /// The store name or file path is stored as bytes through ByteCodec.ToBytes. ShowEntry and the
    /// updaters turn it back with ByteCodec.ToText. The store tabs pass an empty password.
    /// </summary>
    private void updateCert(int storeType, string keyStore, string pass) {
      _certStore.SetStoreType(storeType);
      _certStore.SetStorePassword(pass);
      _certStore.SetStore(ByteCodec.ToBytes(keyStore));
    }

    /// <summary>Lists the certificates of the selected user store.</summary>
    private void surStoreCombo_SelectedIndexChanged(object sender, System.EventArgs e) {
        // The combo holds plain store names, so the selected item is the store to open.
        updateCert(0, (string) ((ComboBox) sender).SelectedItem, "");
        updateStoreListView(UserCertificateList);
    }

    private void sysStoreCombo_SelectedIndexChanged(object sender, System.EventArgs e) {
        updateCert(1, (string) ((ComboBox) sender).SelectedItem, "");
        updateStoreListView(SystemCertificateList);
    }

    /// <summary>
    /// Rebuilds a list from whatever store is currently set on _certStore, so updateCert must run
    /// first. FireCertList collects the rows into certsIncluded during ListCertificates, and the
    /// list is cleared before and after so one fill never picks up rows from another. When the list
    /// is not empty, the first row is selected and OK and Clear are enabled.
    /// </summary>
    private void updateStoreListView(ListView LV) {
      LV.Items.Clear();
      LV.Focus();

      certsIncluded.Clear();
      _certStore.ListCertificates();

      foreach(CertificateEntry cert in certsIncluded) {
        ListViewItem row = new ListViewItem();
        row.Text = cert.GetSubject();
        row.SubItems.Add(cert.GetIssuer());
        row.SubItems.Add(ddmmmyyyyyHHmmss2ddmmyyyyyHHmmss(cert.GetExpirationDate()));
        // The entry rides on the row's Tag, so clicks and updateSelectedCert recover it without
        // searching certsIncluded.
        row.Tag = cert;
        LV.Items.Add(row);
      }
      certsIncluded.Clear();

      if(LV.Items.Count > 0) {
        // The first row's entry is matched by subject like any other. For rows with subjects A, B
        // and A, both A rows are marked and selectedCert ends on the third row.
        updateSelectedCert(LV, (CertificateEntry) LV.Items[0].Tag);
      }
    }
    #endregion

    #region Control updaters
    private void certListView_Click(object sender, EventArgs e) {
      // All three certificate lists share this handler, so the sender decides which list is read.
      ListView LV = sender as ListView;
      if(LV == null || LV.SelectedItems.Count <= 0) {
        return;
      }
      selectedCert = (CertificateEntry)LV.SelectedItems[0].Tag;
      // Only a click passes the entry to the session as well. updateSelectedCert and the file
      // updaters change selectedCert alone.
      _certStore.SetSelectedCert(selectedCert);
      // OK and Clear become enabled only once a row has actually been clicked.
      ClearButton.Enabled = OkButton.Enabled = true;
    }

    private void updateSelectedCert(ListView LV, CertificateEntry value) {
      // Earlier marks are cleared first, so after a fill only rows with the matching subject stay
      // selected.
      LV.SelectedItems.Clear();
      LV.Focus();

      foreach(ListViewItem li in LV.Items) {
        CertificateEntry item = (CertificateEntry) li.Tag;
        // Matching is by subject only. When several rows share a subject, each one is marked and
        // selectedCert ends on the last match. When nothing matches, the list is left unselected
        // and the previous selectedCert stays.
        if(ByteCodec.AreEqual(value.GetSubject(), item.GetSubject())) {
          li.Selected = true;
          li.Focused = true;
          selectedCert = item;
          ClearButton.Enabled = OkButton.Enabled = true;
        }
      }
    }

    private void btnOpen_Click(object sender, EventArgs e) {
      // Pop up a file dialog; a chosen PFX file is opened right away.
      if(sender == PfxOpenButton) {
        // DoFileDlg returns true only when the user confirms a file. Cancelling leaves the path
        // text and the list as they were.
        if(DoFileDlg(PfxPathTextBox, "PFX Files (*.pfx;*.p12)|*.pfx;*.p12")) {
          // If loading with the typed password throws, BrowsePFX prompts for a password instead of
          // reporting the error.
          try {
            updateCert(2, PfxPathTextBox.Text, PfxPasswordTextBox.Text);
            updateStoreListView(PfxCertificateList);
          }
          catch(Exception) {
            BrowsePFX();
          }
        }
      }
      else if(sender == PublicKeyBrowseButton) {
        // The public key, SSH and PPK Browse buttons only fill a path. Their Open buttons do the
        // loading.
        DoFileDlg(PublicKeyPathTextBox, "Certificate Files (*.cer;*.der)|*.cer;*.der");
      }
      else if(sender == SshBrowseButton) {
        DoFileDlg(SshPathTextBox, "SSH Public Key Files (*)|*");
      }
      else if(sender == PpkBrowseButton) {
        DoFileDlg(PpkPathTextBox, "PuTTY Private Key Files (*.ppk)|*.ppk");
      }
      else {
        // The Browse buttons for PEM and any other unlisted sender end up here.
        if(pkOnly) {
          DoFileDlg(PemPathTextBox, "Private Key Files (*.pem;*.priv)|*.pem;*.priv");
        } else {
          DoFileDlg(PemPathTextBox, "Public Key Files (*.pem;*.pub)|*.pem;*.pub|Private Key Files (*.priv)|*.priv");
        }
      }
    }

    private void BrowsePFX() {
      // The dialog is used here only for its password, read through getPass after OK.
      PasteKeyDialog dlg = new PasteKeyDialog();
      bool loaded = false;

      // The prompt repeats until a password loads the file or the user cancels. The password box
      // is only updated when a load succeeds.
      while(!loaded) {
        try {
          // Cancel breaks out with loaded false. A load that throws keeps loaded false, so the
          // prompt opens again.
          if(dlg.ShowDialog(this) == DialogResult.OK) {
            updateCert(2, PfxPathTextBox.Text, dlg.getPass());
            updateStoreListView(PfxCertificateList);
            loaded = true;
          } else break;
        }
        catch {
          loaded = false;
        }
      }
      if(loaded) PfxPasswordTextBox.Text = dlg.getPass();
      // The dialog is created outside a using block, so it is disposed here once the loop ends.
      dlg.Dispose();
    }

    private bool DoFileDlg(System.Windows.Forms.TextBox txt, string extensions) {
      // An "All Files" choice is always appended after the given filters.
      CertificateOpenDialog.Filter = extensions + "|All Files (*.*)|*.*";
      if(CertificateOpenDialog.ShowDialog() == DialogResult.OK) {
        txt.Text = CertificateOpenDialog.FileName;
        return true;
      }
      return false;
    }

    private void updatePEMStore(CertificateEntry value) {
      // The path, password and key text are refilled from the entry, so a reloaded entry shows
      // what it was built from.
      PemPathTextBox.Text = ByteCodec.ToText(value.GetStore());
      PemPasswordTextBox.Text = value.GetStorePassword();
      PemKeyTextBox.Text = value.GetPrivateKey();
      String s = ByteCodec.ToText(value.GetEncoded());
      // Encoded data, when present, goes on a new line below the private key text. An empty value
      // adds nothing.
      if(s.Length > 0) {
        PemKeyTextBox.Text += "\r\n" + s;
      }
      // No list is involved here. The entry itself becomes the selection and OK is enabled.
      selectedCert = value;
      ClearButton.Enabled = OkButton.Enabled = true;
    }

    private void updatePPKStore(CertificateEntry value) {
      PpkPathTextBox.Text = ByteCodec.ToText(value.GetStore());
      PpkPasswordTextBox.Text = value.GetStorePassword();
      PpkKeyTextBox.Text = value.GetPrivateKey();
      // This matches the PEM updater: the encoded data, when present, goes on its own line after
      // the private key text.
      String s = ByteCodec.ToText(value.GetEncoded());
      if(s.Length > 0) {
        PpkKeyTextBox.Text += "\r\n" + s;
      }
      selectedCert = value;
      ClearButton.Enabled = OkButton.Enabled = true;
    }

    private void pubKeyStoreTextBox_ModifiedChanged(object sender, EventArgs e) {
      // Only edits made by the user are acted on. The updater resets Modified to false after
      // rewriting the text, so that write does not re-enter this handler.
      if(PublicKeyDataTextBox.Modified) {
        try {
          String inputvar = PublicKeyDataTextBox.Text;

          // Clearing the box drops the selection and disables OK and Clear.
          if(inputvar.Length == 0) {
            updatePubKeyStore(null);
          }
          else {
            // If the CertificateEntry constructor throws, the updater is skipped, so the earlier
            // selection and OK state remain and the error box explains the failure.
            updatePubKeyStore(new CertificateEntry(ByteCodec.ToBytes(inputvar)));
          }
        }
        catch(Exception ex) {
          MessageBox.Show(this, ex.Message, "Error Parsing Public Key Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
    }

    private void updatePubKeyStore(CertificateEntry value) {
      if(value != null) {
        // Type 8 is shown from its file path and encoded data. Any other type shows the store
        // bytes as the key text and clears the path.
        if(value.GetStoreType() == 8) {
          // The path box shows the file the entry was read from, and the data box shows its
          // encoded form.
          PublicKeyPathTextBox.Text = ByteCodec.ToText(value.GetStore());
          PublicKeyDataTextBox.Text = ByteCodec.ToText(value.GetEncoded());
        }
        else {
          PublicKeyPathTextBox.Text = "";
          // Here the store bytes themselves are the key text, so the path no longer applies and is
          // blanked.
          PublicKeyDataTextBox.Text = ByteCodec.ToText(value.GetStore());
        }
        ClearButton.Enabled = OkButton.Enabled = true;
      }
      else {
        ClearButton.Enabled = OkButton.Enabled = false;
      }
      // This is reset after the text is rewritten so the programmatic change is not taken as a
      // user edit.
      PublicKeyDataTextBox.Modified = false;
      // This is assigned last, so a null value clears the selection after OK and Clear have been
      // disabled.
      selectedCert = value;
    }

    private void sshKeyStoreTextBox_ModifiedChanged(object sender, EventArgs e) {
      if(SshKeyTextBox.Modified) {
        try {
          String inputvar = SshKeyTextBox.Text;

          if(inputvar.Length == 0) {
            updateSSHStore(null);
          }
          else {
            // Pasted SSH text becomes a type 10 entry, while an SSH key opened from a file becomes
            // type 13.
            updateSSHStore(new CertificateEntry(10, ByteCodec.ToBytes(inputvar), "", "*"));
          }
        }
        catch(Exception ex) {
          MessageBox.Show(this, ex.Message, "Error Parsing SSH Public Key Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
    }

    private void updateSSHStore(CertificateEntry value) {
      if(value != null) {
        // The box is rewritten with the entry's encoded form, so pasted text can come back
        // reformatted.
        SshKeyTextBox.Text = ByteCodec.ToText(value.GetEncoded());
        ClearButton.Enabled = OkButton.Enabled = true;
      }
      else {
        ClearButton.Enabled = OkButton.Enabled = false;
      }
      // Like the public key box, Modified is reset after the write so the programmatic change is
      // not handled as a user edit.
      SshKeyTextBox.Modified = false;
      selectedCert = value;
    }

    private void btnPEMOpen_Click(object sender, EventArgs e) {
      try {
        if(sender == PemOpenButton) {
          // Each Open button builds its entry straight from the current path and password boxes.
          // If the constructor throws, the selection stays unchanged and an error box appears.
          updatePEMStore(new CertificateEntry(6, PemPathTextBox.Text, PemPasswordTextBox.Text, "*"));
        }
        else if(sender == PpkOpenButton) {
          updatePPKStore(new CertificateEntry(14, PpkPathTextBox.Text, PpkPasswordTextBox.Text, "*"));
        }
        else if(sender == PublicKeyOpenButton) {
          updatePubKeyStore(new CertificateEntry(PublicKeyPathTextBox.Text));
        }
        else if(sender == SshOpenButton) {
          updateSSHStore(new CertificateEntry(13, SshPathTextBox.Text, "", "*"));
        }
      }
      catch(Exception ex) {
        MessageBox.Show(this, ex.Message, "Error Opening File", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    #endregion

    private void changeUserButton_Click(object sender, EventArgs e) {
      try {
        UserSelectionDialog f = new UserSelectionDialog();

        // The dialog's error texts come from this form's resource manager, as returned by
        // GetResources.
        f.setErrors(GetResources());
        if(f.ShowDialog(this) == DialogResult.OK) {

          // The store list is refreshed only after a logon succeeds. Any failure, including one
          // thrown by the dialog, logs the user off before the error is shown.
          _userStore.LogonUser(f.getUser(), f.getPass());
          // The user tab is rebuilt after logon, refreshing the account label and listing the
          // stores again.
          refreshUserStrTab();
        }
      }
      catch(Exception ex) {
        _userStore.LogoffUser();
        MessageBox.Show(this, ex.Message, "Failed User Change", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    #region Event Handlers
    private void formControlChanged(object sender, System.EventArgs e) {
      if(sender == ShowPasswordCheckBox) {
        // The box shows plain text when the checkbox is checked. This affects only the PFX
        // password.
        PfxPasswordTextBox.UseSystemPasswordChar = !ShowPasswordCheckBox.Checked;
      }
    }
    #endregion

    /// <summary>Returns the resource manager for errors.</summary>
    public System.Resources.ResourceManager GetResources() {
      // This is the resource manager passed to the change-user dialog's setErrors.
      return _resourceManager;
    }
  }
}
