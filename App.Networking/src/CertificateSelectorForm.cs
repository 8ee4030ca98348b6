/*
 * A Windows Forms dialog for picking a certificate or key from a user or system certificate store,
 * a PFX file, a PEM or PPK file, a public key or certificate file, or an SSH public key. The
 * result is a CertificateEntry kept in selectedCertificate and read back through
 * GetSelectedCertificate. For the store tabs, LoadStores asks the manager to list stores, and
 * FireStoreList collects the names, which are copied into the combo. Selecting a combo item runs
 * OpenStore and then LoadCertificates, whose ListCertificates call feeds FireCertList, and each
 * resulting row keeps its entry in Tag. The file and key tabs build entries directly from their
 * boxes instead. The manager's current type, store and password are shared state, so OpenStore
 * must run before any listing of certificates.
 */
namespace App.Networking {
    /// <summary>
    /// The form implements ICertificateEvents so the manager it creates can call back into it.
    /// FireCertList and FireStoreList do work, and the other callbacks are empty.
    /// </summary>
    internal class CertificateSelectorForm : System.Windows.Forms.Form, ICertificateEvents {
        /// <summary>
        /// Parses an expiration date like "05-Mar-2030 14:00:00" and shows it in the local short
        /// date format. Invariant culture means the month must be an English abbreviation. Any
        /// other layout throws FormatException, which aborts filling the list.
        /// </summary>
        private static string FormatDate(string date) {
            // Under an en-US culture, "05-Mar-2030 14:00:00" becomes "3/5/2030", because the short
            // date string drops the time of day.
            return System.DateTime.ParseExact(date, "dd-MMM-yyyy HH:mm:ss", invariantCulture).ToShortDateString();
        }

        /// <summary>
        /// Defaults to public-key mode, which keeps all seven tabs and lists certificates whether
        /// or not they carry a private key.
        /// </summary>
        public CertificateSelectorForm() :
            this(false) {
        }
        /// <summary>
        /// The current choice returned by GetSelectedCertificate, where null means nothing is
        /// picked. It is set by clicks, preselection, the Load methods and SetSelectedCertificate,
        /// and reset by Clear.
        /// </summary>
        private CertificateEntry selectedCertificate = null;

        /// <summary>
        /// Holds the store type, store and password set by OpenStore, which FireCertList reads back
        /// into each entry.
        /// </summary>
        private CertificateStoreManager certificateManager = null;

        /// <summary>
        /// Switches, and on failure restores, the account whose user stores are listed.
        /// </summary>
        private UserProfileManager userProfileManager = null;

        /// <summary>
        /// A buffer filled by FireCertList during a single ListCertificates call. LoadCertificates
        /// empties it before and after each use.
        /// </summary>
        private System.Collections.ArrayList certificates = new System.Collections.ArrayList();

        /// <summary>
        /// A buffer filled by FireStoreList during a store listing. LoadStores empties it before
        /// and after each listing.
        /// </summary>
        private System.Collections.ArrayList stores = new System.Collections.ArrayList();

        /// <summary>
        /// Set once in the constructor. It decides which tabs exist, whether FireCertList keeps
        /// certificates without a private key, and which filter the PEM Browse button offers.
        /// </summary>
        private bool privateKeyOnly = false;

        /// <summary>
        /// Exposed through Resources and handed to the user change dialog.
        /// </summary>
        private System.Resources.ResourceManager resources;

        /// <summary>
        /// When privateKeyOnly is true, the form offers only sources that can carry a private key,
        /// and FireCertList drops certificates without one.
        /// </summary>
        public CertificateSelectorForm(bool privateKeyOnly) {
            // The flag must be set before the handler call at the end of the constructor, because
            // that call lists certificates and so runs FireCertList, which reads it.
            this.privateKeyOnly = privateKeyOnly;
            // The controls must exist before the tab code below touches MainTabs and before any
            // handler runs.
            InitializeComponent();
            // The form is passed for both constructor arguments, and it is the ICertificateEvents
            // receiver for the listing callbacks.
            certificateManager = new CertificateStoreManager(this, this);
            userProfileManager = new UserProfileManager();
            if (this.privateKeyOnly) {
                // The name and title set in InitializeComponent describe public key or certificate
                // selection, so they are replaced to match private-key mode.
                Name = "PrivateKeySelectorForm";
                Text = "Select a Private Key";
                // Removing these tabs means SetSelectedCertificate cannot show them in private-key
                // mode, even for a mode 8, 9, 10 or 13 entry.
                MainTabs.TabPages.Remove(PublicKeyTab);
                MainTabs.TabPages.Remove(SshPublicKeyTab);
            }

            // The user store tab is selected first, even though the system store tab was added
            // first and has index 0.
            MainTabs.SelectedTab = UserStoreTab;
            // The handler is called directly so the user stores load whether or not changing the
            // selected tab raised SelectedIndexChanged at this point.
            MainTabs_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Builds every control while layout is suspended. Each list is wired to CertList_Click and
        /// each combo to its own store handler. The PFX Open button and all four Browse buttons go
        /// to BrowseButton_Click, and the other Open buttons go to OpenButton_Click. OK and Clear
        /// start disabled.
        /// </summary>
        private void InitializeComponent() {
            CancelButton = new System.Windows.Forms.Button();
            OkButton = new System.Windows.Forms.Button();
            ClearButton = new System.Windows.Forms.Button();
            OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            MainTabs = new System.Windows.Forms.TabControl();
            UserStoreTab = new System.Windows.Forms.TabPage();
            UserAccountGroup = new System.Windows.Forms.GroupBox();
            CurrentUserLabel = new System.Windows.Forms.Label();
            ChangeUserButton = new System.Windows.Forms.Button();
            UserCertificatesGroup = new System.Windows.Forms.GroupBox();
            UserCertList = new System.Windows.Forms.ListView();
            UserIssuedToColumn = new System.Windows.Forms.ColumnHeader();
            UserIssuedByColumn = new System.Windows.Forms.ColumnHeader();
            UserExpirationColumn = new System.Windows.Forms.ColumnHeader();
            UserStoreGroup = new System.Windows.Forms.GroupBox();
            UserStoreCombo = new System.Windows.Forms.ComboBox();
            SystemStoreTab = new System.Windows.Forms.TabPage();
            SystemCertificatesGroup = new System.Windows.Forms.GroupBox();
            SystemCertList = new System.Windows.Forms.ListView();
            SystemIssuedToColumn = new System.Windows.Forms.ColumnHeader();
            SystemIssuedByColumn = new System.Windows.Forms.ColumnHeader();
            SystemExpirationColumn = new System.Windows.Forms.ColumnHeader();
            SystemStoreGroup = new System.Windows.Forms.GroupBox();
            SystemStoreCombo = new System.Windows.Forms.ComboBox();
            PfxFileTab = new System.Windows.Forms.TabPage();
            PfxCertificatesGroup = new System.Windows.Forms.GroupBox();
            PfxCertList = new System.Windows.Forms.ListView();
            PfxIssuedToColumn = new System.Windows.Forms.ColumnHeader();
            PfxIssuedByColumn = new System.Windows.Forms.ColumnHeader();
            PfxExpirationColumn = new System.Windows.Forms.ColumnHeader();
            PfxFileGroup = new System.Windows.Forms.GroupBox();
            ShowPasswordCheckBox = new System.Windows.Forms.CheckBox();
            PfxPasswordLabel = new System.Windows.Forms.Label();
            PfxPathText = new System.Windows.Forms.TextBox();
            PfxPasswordText = new System.Windows.Forms.TextBox();
            PfxOpenButton = new System.Windows.Forms.Button();
            PfxLocationLabel = new System.Windows.Forms.Label();
            PemFileTab = new System.Windows.Forms.TabPage();
            PemFileGroup = new System.Windows.Forms.GroupBox();
            PemPasswordLabel = new System.Windows.Forms.Label();
            PemPasswordText = new System.Windows.Forms.TextBox();
            PemLocationLabel = new System.Windows.Forms.Label();
            PemOpenButton = new System.Windows.Forms.Button();
            PemPathText = new System.Windows.Forms.TextBox();
            PemBrowseButton = new System.Windows.Forms.Button();
            PemKeyGroup = new System.Windows.Forms.GroupBox();
            PemKeyText = new System.Windows.Forms.TextBox();
            PpkFileTab = new System.Windows.Forms.TabPage();
            PpkFileGroup = new System.Windows.Forms.GroupBox();
            PpkPasswordLabel = new System.Windows.Forms.Label();
            PpkPasswordText = new System.Windows.Forms.TextBox();
            PpkLocationLabel = new System.Windows.Forms.Label();
            PpkOpenButton = new System.Windows.Forms.Button();
            PpkPathText = new System.Windows.Forms.TextBox();
            PpkBrowseButton = new System.Windows.Forms.Button();
            PpkKeyGroup = new System.Windows.Forms.GroupBox();
            PpkKeyText = new System.Windows.Forms.TextBox();
            PublicKeyTab = new System.Windows.Forms.TabPage();
            PublicKeyDataGroup = new System.Windows.Forms.GroupBox();
            PublicKeyDataText = new System.Windows.Forms.TextBox();
            PublicKeyGroup = new System.Windows.Forms.GroupBox();
            PublicKeyOpenButton = new System.Windows.Forms.Button();
            PublicKeyPathText = new System.Windows.Forms.TextBox();
            PublicKeyBrowseButton = new System.Windows.Forms.Button();
            SshPublicKeyTab = new System.Windows.Forms.TabPage();
            SshKeyDataGroup = new System.Windows.Forms.GroupBox();
            SshKeyDataText = new System.Windows.Forms.TextBox();
            SshKeyGroup = new System.Windows.Forms.GroupBox();
            SshOpenButton = new System.Windows.Forms.Button();
            SshPathText = new System.Windows.Forms.TextBox();
            SshBrowseButton = new System.Windows.Forms.Button();
            MainTabs.SuspendLayout();
            UserStoreTab.SuspendLayout();
            UserAccountGroup.SuspendLayout();
            UserCertificatesGroup.SuspendLayout();
            UserStoreGroup.SuspendLayout();
            SystemStoreTab.SuspendLayout();
            SystemCertificatesGroup.SuspendLayout();
            SystemStoreGroup.SuspendLayout();
            PfxFileTab.SuspendLayout();
            PfxCertificatesGroup.SuspendLayout();
            PfxFileGroup.SuspendLayout();
            PemFileTab.SuspendLayout();
            PemFileGroup.SuspendLayout();
            PemKeyGroup.SuspendLayout();
            PpkFileTab.SuspendLayout();
            PpkFileGroup.SuspendLayout();
            PpkKeyGroup.SuspendLayout();
            PublicKeyTab.SuspendLayout();
            PublicKeyDataGroup.SuspendLayout();
            PublicKeyGroup.SuspendLayout();
            SshPublicKeyTab.SuspendLayout();
            SshKeyDataGroup.SuspendLayout();
            SuspendLayout();
            // 
            // btnCancel
            // 
            CancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            CancelButton.Location = new System.Drawing.Point(525, 334);
            CancelButton.Name = "btnCancel";
            CancelButton.Size = new System.Drawing.Size(75, 23);
            CancelButton.TabIndex = 6;
            CancelButton.Text = "Cancel";
            // 
            // btnOK
            // 
            OkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            OkButton.Location = new System.Drawing.Point(444, 334);
            OkButton.Name = "btnOK";
            OkButton.Size = new System.Drawing.Size(75, 23);
            OkButton.TabIndex = 5;
            OkButton.Text = "OK";
            OkButton.Enabled = false;
            // 
            // btnClear
            // 
            ClearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            ClearButton.Location = new System.Drawing.Point(12, 334);
            ClearButton.Name = "btnClear";
            ClearButton.Size = new System.Drawing.Size(75, 23);
            ClearButton.TabIndex = 6;
            ClearButton.Text = "Clear";
            ClearButton.Click += new System.EventHandler(ClearButton_Click);
            ClearButton.Enabled = false;
            // 
            // tcMain
            // 
            MainTabs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            MainTabs.Controls.Add(SystemStoreTab);
            MainTabs.Controls.Add(UserStoreTab);
            MainTabs.Controls.Add(PfxFileTab);
            MainTabs.Controls.Add(PemFileTab);
            MainTabs.Controls.Add(PpkFileTab);
            MainTabs.Controls.Add(PublicKeyTab);
            MainTabs.Controls.Add(SshPublicKeyTab);
            MainTabs.Location = new System.Drawing.Point(12, 12);
            MainTabs.Name = "tcMain";
            MainTabs.SelectedIndex = 0;
            MainTabs.Size = new System.Drawing.Size(588, 316);
            MainTabs.TabIndex = 7;
            MainTabs.SelectedIndexChanged += new System.EventHandler(MainTabs_SelectedIndexChanged);
            // 
            // tpSS
            // 
            SystemStoreTab.Controls.Add(SystemCertificatesGroup);
            SystemStoreTab.Controls.Add(SystemStoreGroup);
            SystemStoreTab.Location = new System.Drawing.Point(4, 22);
            SystemStoreTab.Name = "tpSS";
            SystemStoreTab.Size = new System.Drawing.Size(580, 290);
            SystemStoreTab.TabIndex = 0;
            SystemStoreTab.Text = "System Store";
            // 
            // gbSSCertificates
            // 
            SystemCertificatesGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            SystemCertificatesGroup.Controls.Add(SystemCertList);
            SystemCertificatesGroup.Location = new System.Drawing.Point(3, 55);
            SystemCertificatesGroup.Name = "gbSSCertificates";
            SystemCertificatesGroup.Size = new System.Drawing.Size(574, 232);
            SystemCertificatesGroup.TabIndex = 1;
            SystemCertificatesGroup.TabStop = false;
            SystemCertificatesGroup.Text = "Certificates";
            // 
            // lvSS
            // 
            SystemCertList.AllowColumnReorder = true;
            SystemCertList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            SystemCertList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            SystemIssuedToColumn,
            SystemIssuedByColumn,
            SystemExpirationColumn});
            SystemCertList.Location = new System.Drawing.Point(6, 19);
            SystemCertList.Name = "lvSS";
            SystemCertList.MultiSelect = false;
            SystemCertList.HideSelection = false;
            SystemCertList.FullRowSelect = true;
            SystemCertList.Size = new System.Drawing.Size(562, 207);
            SystemCertList.TabIndex = 0;
            SystemCertList.View = System.Windows.Forms.View.Details;
            SystemCertList.Click += new System.EventHandler(CertList_Click);
            // 
            // columnHeader1
            // 
            SystemIssuedToColumn.Text = "Issued To";
            SystemIssuedToColumn.Width = 204;
            // 
            // columnHeader2
            // 
            SystemIssuedByColumn.Text = "Issued By";
            SystemIssuedByColumn.Width = 204;
            // 
            // columnHeader3
            // 
            SystemExpirationColumn.Text = "Expiration Date";
            SystemExpirationColumn.Width = 150;
            // 
            // gbSSStore
            // 
            SystemStoreGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            SystemStoreGroup.Controls.Add(SystemStoreCombo);
            SystemStoreGroup.Location = new System.Drawing.Point(3, 3);
            SystemStoreGroup.Name = "gbSSStore";
            SystemStoreGroup.Size = new System.Drawing.Size(574, 46);
            SystemStoreGroup.TabIndex = 0;
            SystemStoreGroup.TabStop = false;
            SystemStoreGroup.Text = "Store";
            // 
            // cmbSSStore
            // 
            SystemStoreCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            SystemStoreCombo.Location = new System.Drawing.Point(6, 19);
            SystemStoreCombo.Name = "cmbSSStore";
            SystemStoreCombo.Size = new System.Drawing.Size(562, 21);
            SystemStoreCombo.TabIndex = 0;
            SystemStoreCombo.SelectedIndexChanged += new System.EventHandler(SystemStoreCombo_SelectedIndexChanged);
            // 
            // tpUS
            // 
            UserStoreTab.Controls.Add(UserAccountGroup);
            UserStoreTab.Controls.Add(UserCertificatesGroup);
            UserStoreTab.Controls.Add(UserStoreGroup);
            UserStoreTab.Location = new System.Drawing.Point(4, 22);
            UserStoreTab.Name = "tpUS";
            UserStoreTab.Size = new System.Drawing.Size(580, 290);
            UserStoreTab.TabIndex = 1;
            UserStoreTab.Text = "User Store";
            // 
            // gbUSUser
            // 
            UserAccountGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            UserAccountGroup.Controls.Add(CurrentUserLabel);
            UserAccountGroup.Controls.Add(ChangeUserButton);
            UserAccountGroup.Location = new System.Drawing.Point(329, 3);
            UserAccountGroup.Name = "gbUSUser";
            UserAccountGroup.Size = new System.Drawing.Size(248, 46);
            UserAccountGroup.TabIndex = 1;
            UserAccountGroup.TabStop = false;
            UserAccountGroup.Text = "User Account";
            // 
            // lblUSUser
            // 
            CurrentUserLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            CurrentUserLabel.Location = new System.Drawing.Point(6, 22);
            CurrentUserLabel.Name = "lblUSUser";
            CurrentUserLabel.Size = new System.Drawing.Size(155, 18);
            CurrentUserLabel.TabIndex = 0;
            CurrentUserLabel.Text = "Current User";
            // 
            // btnUSChangeUser
            // 
            ChangeUserButton.Location = new System.Drawing.Point(167, 17);
            ChangeUserButton.Name = "btnUSChangeUser";
            ChangeUserButton.Size = new System.Drawing.Size(75, 23);
            ChangeUserButton.TabIndex = 1;
            ChangeUserButton.Text = "Change...";
            ChangeUserButton.Click += new System.EventHandler(ChangeUserButton_Click);
            // 
            // gbUSCertificates
            // 
            UserCertificatesGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            UserCertificatesGroup.Controls.Add(UserCertList);
            UserCertificatesGroup.Location = new System.Drawing.Point(3, 55);
            UserCertificatesGroup.Name = "gbUSCertificates";
            UserCertificatesGroup.Size = new System.Drawing.Size(574, 232);
            UserCertificatesGroup.TabIndex = 2;
            UserCertificatesGroup.TabStop = false;
            UserCertificatesGroup.Text = "Certificates";
            // 
            // lvUS
            // 
            UserCertList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            UserCertList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            UserIssuedToColumn,
            UserIssuedByColumn,
            UserExpirationColumn});
            UserCertList.Location = new System.Drawing.Point(6, 19);
            UserCertList.Name = "lvUS";
            UserCertList.MultiSelect = false;
            UserCertList.HideSelection = false;
            UserCertList.FullRowSelect = true;
            UserCertList.Size = new System.Drawing.Size(562, 207);
            UserCertList.TabIndex = 0;
            UserCertList.View = System.Windows.Forms.View.Details;
            UserCertList.Click += new System.EventHandler(CertList_Click);
            // 
            // columnHeader7
            // 
            UserIssuedToColumn.Text = "Issued To";
            UserIssuedToColumn.Width = 204;
            // 
            // columnHeader8
            // 
            UserIssuedByColumn.Text = "Issued By";
            UserIssuedByColumn.Width = 204;
            // 
            // columnHeader9
            // 
            UserExpirationColumn.Text = "Expiration Date";
            UserExpirationColumn.Width = 150;
            // 
            // gbUSStore
            // 
            UserStoreGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            UserStoreGroup.Controls.Add(UserStoreCombo);
            UserStoreGroup.Location = new System.Drawing.Point(3, 3);
            UserStoreGroup.Name = "gbUSStore";
            UserStoreGroup.Size = new System.Drawing.Size(320, 46);
            UserStoreGroup.TabIndex = 0;
            UserStoreGroup.TabStop = false;
            UserStoreGroup.Text = "Store";
            // 
            // cmbUSStore
            // 
            UserStoreCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            UserStoreCombo.Location = new System.Drawing.Point(6, 19);
            UserStoreCombo.Name = "cmbUSStore";
            UserStoreCombo.Size = new System.Drawing.Size(308, 21);
            UserStoreCombo.TabIndex = 0;
            UserStoreCombo.SelectedIndexChanged += new System.EventHandler(UserStoreCombo_SelectedIndexChanged);
            // 
            // tpFile
            // 
            PfxFileTab.Controls.Add(PfxCertificatesGroup);
            PfxFileTab.Controls.Add(PfxFileGroup);
            PfxFileTab.Location = new System.Drawing.Point(4, 22);
            PfxFileTab.Name = "tpFile";
            PfxFileTab.Size = new System.Drawing.Size(580, 290);
            PfxFileTab.TabIndex = 2;
            PfxFileTab.Text = "PFX File";
            // 
            // gbFileCertificates
            // 
            PfxCertificatesGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            PfxCertificatesGroup.Controls.Add(PfxCertList);
            PfxCertificatesGroup.Location = new System.Drawing.Point(3, 83);
            PfxCertificatesGroup.Name = "gbFileCertificates";
            PfxCertificatesGroup.Size = new System.Drawing.Size(574, 204);
            PfxCertificatesGroup.TabIndex = 1;
            PfxCertificatesGroup.TabStop = false;
            PfxCertificatesGroup.Text = "Certificates";
            // 
            // lvFile
            // 
            PfxCertList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            PfxCertList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            PfxIssuedToColumn,
            PfxIssuedByColumn,
            PfxExpirationColumn});
            PfxCertList.Location = new System.Drawing.Point(6, 19);
            PfxCertList.Name = "lvFile";
            PfxCertList.MultiSelect = false;
            PfxCertList.HideSelection = false;
            PfxCertList.FullRowSelect = true;
            PfxCertList.Size = new System.Drawing.Size(562, 179);
            PfxCertList.TabIndex = 0;
            PfxCertList.View = System.Windows.Forms.View.Details;
            PfxCertList.Click += new System.EventHandler(CertList_Click);
            // 
            // columnHeader12
            // 
            PfxIssuedToColumn.Text = "Issued To";
            PfxIssuedToColumn.Width = 204;
            // 
            // columnHeader11
            // 
            PfxIssuedByColumn.Text = "Issued By";
            PfxIssuedByColumn.Width = 204;
            // 
            // columnHeader10
            // 
            PfxExpirationColumn.Text = "Expiration Date";
            PfxExpirationColumn.Width = 150;
            // 
            // gbFileSelectedCert
            // 
            PfxFileGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            PfxFileGroup.Controls.Add(ShowPasswordCheckBox);
            PfxFileGroup.Controls.Add(PfxPasswordLabel);
            PfxFileGroup.Controls.Add(PfxPathText);
            PfxFileGroup.Controls.Add(PfxPasswordText);
            PfxFileGroup.Controls.Add(PfxOpenButton);
            PfxFileGroup.Controls.Add(PfxLocationLabel);
            PfxFileGroup.Location = new System.Drawing.Point(3, 3);
            PfxFileGroup.Name = "gbFileSelectedCert";
            PfxFileGroup.Size = new System.Drawing.Size(574, 74);
            PfxFileGroup.TabIndex = 0;
            PfxFileGroup.TabStop = false;
            PfxFileGroup.Text = "PFX File";
            // 
            // chkShowPassword
            // 
            ShowPasswordCheckBox.AutoSize = true;
            ShowPasswordCheckBox.Location = new System.Drawing.Point(466, 49);
            ShowPasswordCheckBox.Name = "chkShowPassword";
            ShowPasswordCheckBox.Size = new System.Drawing.Size(102, 17);
            ShowPasswordCheckBox.TabIndex = 5;
            ShowPasswordCheckBox.Text = "Show Password";
            ShowPasswordCheckBox.UseVisualStyleBackColor = true;
            ShowPasswordCheckBox.CheckedChanged +=  ShowPasswordCheckBox_CheckedChanged;
            // 
            // Label1
            // 
            PfxPasswordLabel.Location = new System.Drawing.Point(6, 50);
            PfxPasswordLabel.Name = "Label1";
            PfxPasswordLabel.Size = new System.Drawing.Size(120, 13);
            PfxPasswordLabel.TabIndex = 3;
            PfxPasswordLabel.Text = "Password (Optional):";
            // 
            // txtFilePath
            // 
            PfxPathText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            PfxPathText.Location = new System.Drawing.Point(132, 18);
            PfxPathText.Name = "txtFilePath";
            PfxPathText.Size = new System.Drawing.Size(328, 20);
            PfxPathText.TabIndex = 1;
            // 
            // txtFilePass
            // 
            PfxPasswordText.Location = new System.Drawing.Point(132, 47);
            PfxPasswordText.Name = "txtFilePass";
            PfxPasswordText.Size = new System.Drawing.Size(328, 20);
            PfxPasswordText.TabIndex = 4;
            PfxPasswordText.UseSystemPasswordChar = true;
            // 
            // btnFileOpen
            // 
            PfxOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            PfxOpenButton.Location = new System.Drawing.Point(466, 16);
            PfxOpenButton.Name = "btnFileOpen";
            PfxOpenButton.Size = new System.Drawing.Size(75, 23);
            PfxOpenButton.TabIndex = 2;
            PfxOpenButton.Text = "Open";
            PfxOpenButton.Click +=  BrowseButton_Click;
            // 
            // Label2
            // 
            PfxLocationLabel.Location = new System.Drawing.Point(6, 21);
            PfxLocationLabel.Name = "Label2";
            PfxLocationLabel.Size = new System.Drawing.Size(120, 13);
            PfxLocationLabel.TabIndex = 0;
            PfxLocationLabel.Text = "PFX File Location:";
            // 
            // tpPEM
            // 
            PemFileTab.Controls.Add(PemFileGroup);
            PemFileTab.Controls.Add(PemKeyGroup);
            PemFileTab.Location = new System.Drawing.Point(4, 22);
            PemFileTab.Name = "tpPEM";
            PemFileTab.Size = new System.Drawing.Size(580, 290);
            PemFileTab.TabIndex = 3;
            PemFileTab.Text = "PEM";
            // 
            // gbPEMSelectedCert
            // 
            PemFileGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            PemFileGroup.Controls.Add(PemPasswordLabel);
            PemFileGroup.Controls.Add(PemPasswordText);
            PemFileGroup.Controls.Add(PemLocationLabel);
            PemFileGroup.Controls.Add(PemOpenButton);
            PemFileGroup.Controls.Add(PemPathText);
            PemFileGroup.Controls.Add(PemBrowseButton);
            PemFileGroup.Location = new System.Drawing.Point(3, 3);
            PemFileGroup.Name = "gbPEMSelectedCert";
            PemFileGroup.Size = new System.Drawing.Size(574, 74);
            PemFileGroup.TabIndex = 0;
            PemFileGroup.TabStop = false;
            PemFileGroup.Text = "PEM File";
            // 
            // Label4
            // 
            PemPasswordLabel.Location = new System.Drawing.Point(6, 50);
            PemPasswordLabel.Name = "Label4";
            PemPasswordLabel.Size = new System.Drawing.Size(120, 13);
            PemPasswordLabel.TabIndex = 3;
            PemPasswordLabel.Text = "Password (Optional):";
            // 
            // txtPEMFilePass
            // 
            PemPasswordText.Location = new System.Drawing.Point(132, 47);
            PemPasswordText.Name = "txtPEMFilePass";
            PemPasswordText.Size = new System.Drawing.Size(200, 20);
            PemPasswordText.TabIndex = 4;
            PemPasswordText.UseSystemPasswordChar = true;
            // 
            // Label3
            // 
            PemLocationLabel.Location = new System.Drawing.Point(6, 21);
            PemLocationLabel.Name = "Label3";
            PemLocationLabel.Size = new System.Drawing.Size(120, 13);
            PemLocationLabel.TabIndex = 0;
            PemLocationLabel.Text = "PEM File Location:";
            // 
            // bPEMOpen
            // 
            PemOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            PemOpenButton.Location = new System.Drawing.Point(493, 45);
            PemOpenButton.Name = "bPEMOpen";
            PemOpenButton.Size = new System.Drawing.Size(75, 23);
            PemOpenButton.TabIndex = 5;
            PemOpenButton.Text = "Open";
            PemOpenButton.Click +=  OpenButton_Click;
            // 
            // txtPEMFilePath
            // 
            PemPathText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            PemPathText.Location = new System.Drawing.Point(132, 18);
            PemPathText.Name = "txtPEMFilePath";
            PemPathText.Size = new System.Drawing.Size(355, 20);
            PemPathText.TabIndex = 1;
            // 
            // bPEMBrowse
            // 
            PemBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            PemBrowseButton.Location = new System.Drawing.Point(493, 16);
            PemBrowseButton.Name = "bPEMBrowse";
            PemBrowseButton.Size = new System.Drawing.Size(75, 23);
            PemBrowseButton.TabIndex = 2;
            PemBrowseButton.Text = "Browse...";
            PemBrowseButton.Click +=  BrowseButton_Click;
            // 
            // gbPEMKeyData
            // 
            PemKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            PemKeyGroup.Controls.Add(PemKeyText);
            PemKeyGroup.Location = new System.Drawing.Point(3, 83);
            PemKeyGroup.Name = "gbPEMKeyData";
            PemKeyGroup.Size = new System.Drawing.Size(574, 204);
            PemKeyGroup.TabIndex = 1;
            PemKeyGroup.TabStop = false;
            PemKeyGroup.Text = "PEM-Encoded Key";
            // 
            // txtPEMKeyData
            // 
            PemKeyText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            PemKeyText.Font = new System.Drawing.Font("Courier New", 8.25F);
            PemKeyText.Location = new System.Drawing.Point(6, 19);
            PemKeyText.Multiline = true;
            PemKeyText.Name = "txtPEMKeyData";
            PemKeyText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            PemKeyText.Size = new System.Drawing.Size(562, 179);
            PemKeyText.TabIndex = 0;
            // 
            // tpPPK
            // 
            PpkFileTab.Controls.Add(PpkFileGroup);
            PpkFileTab.Controls.Add(PpkKeyGroup);
            PpkFileTab.Location = new System.Drawing.Point(4, 22);
            PpkFileTab.Name = "tpPPK";
            PpkFileTab.Size = new System.Drawing.Size(580, 290);
            PpkFileTab.TabIndex = 3;
            PpkFileTab.Text = "PPK";
            // 
            // gbPPKSelectedCert
            // 
            PpkFileGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            PpkFileGroup.Controls.Add(PpkPasswordLabel);
            PpkFileGroup.Controls.Add(PpkPasswordText);
            PpkFileGroup.Controls.Add(PpkLocationLabel);
            PpkFileGroup.Controls.Add(PpkOpenButton);
            PpkFileGroup.Controls.Add(PpkPathText);
            PpkFileGroup.Controls.Add(PpkBrowseButton);
            PpkFileGroup.Location = new System.Drawing.Point(3, 3);
            PpkFileGroup.Name = "gbPPKSelectedCert";
            PpkFileGroup.Size = new System.Drawing.Size(574, 74);
            PpkFileGroup.TabIndex = 0;
            PpkFileGroup.TabStop = false;
            PpkFileGroup.Text = "PPK File";
            // 
            // Label41
            // 
            PpkPasswordLabel.Location = new System.Drawing.Point(6, 50);
            PpkPasswordLabel.Name = "Label41";
            PpkPasswordLabel.Size = new System.Drawing.Size(120, 13);
            PpkPasswordLabel.TabIndex = 3;
            PpkPasswordLabel.Text = "Password (Optional):";
            // 
            // txtPPKFilePass
            // 
            PpkPasswordText.Location = new System.Drawing.Point(132, 47);
            PpkPasswordText.Name = "txtPPKFilePass";
            PpkPasswordText.Size = new System.Drawing.Size(200, 20);
            PpkPasswordText.TabIndex = 4;
            PpkPasswordText.UseSystemPasswordChar = true;
            // 
            // Label31
            // 
            PpkLocationLabel.Location = new System.Drawing.Point(6, 21);
            PpkLocationLabel.Name = "Label31";
            PpkLocationLabel.Size = new System.Drawing.Size(120, 13);
            PpkLocationLabel.TabIndex = 0;
            PpkLocationLabel.Text = "PPK File Location:";
            // 
            // bPPKOpen
            // 
            PpkOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            PpkOpenButton.Location = new System.Drawing.Point(493, 45);
            PpkOpenButton.Name = "bPPKOpen";
            PpkOpenButton.Size = new System.Drawing.Size(75, 23);
            PpkOpenButton.TabIndex = 5;
            PpkOpenButton.Text = "Open";
            PpkOpenButton.Click +=  OpenButton_Click;
            // 
            // txtPPKFilePath
            // 
            PpkPathText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            PpkPathText.Location = new System.Drawing.Point(132, 18);
            PpkPathText.Name = "txtPPKFilePath";
            PpkPathText.Size = new System.Drawing.Size(355, 20);
            PpkPathText.TabIndex = 1;
            // 
            // bPPKBrowse
            // 
            PpkBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            PpkBrowseButton.Location = new System.Drawing.Point(493, 16);
            PpkBrowseButton.Name = "bPPKBrowse";
            PpkBrowseButton.Size = new System.Drawing.Size(75, 23);
            PpkBrowseButton.TabIndex = 2;
            PpkBrowseButton.Text = "Browse...";
            PpkBrowseButton.Click +=  BrowseButton_Click;
            // 
            // gbPPKKeyData
            // 
            PpkKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            PpkKeyGroup.Controls.Add(PpkKeyText);
            PpkKeyGroup.Location = new System.Drawing.Point(3, 83);
            PpkKeyGroup.Name = "gbPPKKeyData";
            PpkKeyGroup.Size = new System.Drawing.Size(574, 204);
            PpkKeyGroup.TabIndex = 1;
            PpkKeyGroup.TabStop = false;
            PpkKeyGroup.Text = "PEM-Encoded Key";
            // 
            // txtPPKKeyData
            // 
            PpkKeyText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            PpkKeyText.Font = new System.Drawing.Font("Courier New", 8.25F);
            PpkKeyText.Location = new System.Drawing.Point(6, 19);
            PpkKeyText.Multiline = true;
            PpkKeyText.Name = "txtPPKKeyData";
            PpkKeyText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            PpkKeyText.Size = new System.Drawing.Size(562, 179);
            PpkKeyText.TabIndex = 0;
            // 
            // tpPubKey
            // 
            PublicKeyTab.Controls.Add(PublicKeyDataGroup);
            PublicKeyTab.Controls.Add(PublicKeyGroup);
            PublicKeyTab.Location = new System.Drawing.Point(4, 22);
            PublicKeyTab.Name = "tpPubKey";
            PublicKeyTab.Size = new System.Drawing.Size(580, 290);
            PublicKeyTab.TabIndex = 4;
            PublicKeyTab.Text = "Public Key / Certificate";
            // 
            // gbPubKeyData
            // 
            PublicKeyDataGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            PublicKeyDataGroup.Controls.Add(PublicKeyDataText);
            PublicKeyDataGroup.Location = new System.Drawing.Point(3, 55);
            PublicKeyDataGroup.Name = "gbPubKeyData";
            PublicKeyDataGroup.Size = new System.Drawing.Size(574, 232);
            PublicKeyDataGroup.TabIndex = 1;
            PublicKeyDataGroup.TabStop = false;
            PublicKeyDataGroup.Text = "Public Key Data";
            // 
            // txtPubKeyData
            // 
            PublicKeyDataText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            PublicKeyDataText.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            PublicKeyDataText.Location = new System.Drawing.Point(6, 19);
            PublicKeyDataText.Multiline = true;
            PublicKeyDataText.Name = "txtPubKeyData";
            PublicKeyDataText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            PublicKeyDataText.Size = new System.Drawing.Size(562, 207);
            PublicKeyDataText.TabIndex = 0;
            PublicKeyDataText.ModifiedChanged += new System.EventHandler(PublicKeyDataText_ModifiedChanged);
            // 
            // gbPubKeyPath
            // 
            PublicKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            PublicKeyGroup.Controls.Add(PublicKeyOpenButton);
            PublicKeyGroup.Controls.Add(PublicKeyPathText);
            PublicKeyGroup.Controls.Add(PublicKeyBrowseButton);
            PublicKeyGroup.Location = new System.Drawing.Point(3, 3);
            PublicKeyGroup.Name = "gbPubKeyPath";
            PublicKeyGroup.Size = new System.Drawing.Size(574, 46);
            PublicKeyGroup.TabIndex = 0;
            PublicKeyGroup.TabStop = false;
            PublicKeyGroup.Text = "Public Key";
            // 
            // btnPubKeyOpen
            // 
            PublicKeyOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            PublicKeyOpenButton.Location = new System.Drawing.Point(493, 17);
            PublicKeyOpenButton.Name = "btnPubKeyOpen";
            PublicKeyOpenButton.Size = new System.Drawing.Size(75, 23);
            PublicKeyOpenButton.TabIndex = 2;
            PublicKeyOpenButton.Text = "Open";
            PublicKeyOpenButton.Click +=  OpenButton_Click;
            // 
            // txtPubKeyPath
            // 
            PublicKeyPathText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            PublicKeyPathText.Location = new System.Drawing.Point(6, 19);
            PublicKeyPathText.Name = "txtPubKeyPath";
            PublicKeyPathText.Size = new System.Drawing.Size(400, 20);
            PublicKeyPathText.TabIndex = 0;
            // 
            // btnPubKeyBrowse
            // 
            PublicKeyBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            PublicKeyBrowseButton.Location = new System.Drawing.Point(412, 17);
            PublicKeyBrowseButton.Name = "btnPubKeyBrowse";
            PublicKeyBrowseButton.Size = new System.Drawing.Size(75, 23);
            PublicKeyBrowseButton.TabIndex = 1;
            PublicKeyBrowseButton.Text = "Browse...";
            PublicKeyBrowseButton.Click +=  BrowseButton_Click;
            // 
            // tpSSH
            // 
            SshPublicKeyTab.Controls.Add(SshKeyGroup);
            SshPublicKeyTab.Controls.Add(SshKeyDataGroup);
            SshPublicKeyTab.Location = new System.Drawing.Point(4, 22);
            SshPublicKeyTab.Name = "tpSSH";
            SshPublicKeyTab.Size = new System.Drawing.Size(580, 290);
            SshPublicKeyTab.TabIndex = 5;
            SshPublicKeyTab.Text = "SSH Public Key";
            // 
            // gbSSHPubKeyData
            // 
            SshKeyDataGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            SshKeyDataGroup.Controls.Add(SshKeyDataText);
            SshKeyDataGroup.Location = new System.Drawing.Point(3, 55);
            SshKeyDataGroup.Name = "gbSSHPubKeyData";
            SshKeyDataGroup.Size = new System.Drawing.Size(574, 232);
            SshKeyDataGroup.TabIndex = 1;
            SshKeyDataGroup.TabStop = false;
            SshKeyDataGroup.Text = "SSH Public Key Data";
            // 
            // txtSSHPubKeyData
            // 
            SshKeyDataText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            SshKeyDataText.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            SshKeyDataText.Location = new System.Drawing.Point(6, 19);
            SshKeyDataText.Multiline = true;
            SshKeyDataText.Name = "txtSSHPubKeyData";
            SshKeyDataText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            SshKeyDataText.Size = new System.Drawing.Size(562, 207);
            SshKeyDataText.TabIndex = 0;
            SshKeyDataText.ModifiedChanged += new System.EventHandler(SshKeyDataText_ModifiedChanged);
            // 
            // gbSSHPubKeyPath
            // 
            SshKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            SshKeyGroup.Controls.Add(SshOpenButton);
            SshKeyGroup.Controls.Add(SshPathText);
            SshKeyGroup.Controls.Add(SshBrowseButton);
            SshKeyGroup.Location = new System.Drawing.Point(3, 3);
            SshKeyGroup.Name = "gbSSHPubKeyPath";
            SshKeyGroup.Size = new System.Drawing.Size(574, 46);
            SshKeyGroup.TabIndex = 0;
            SshKeyGroup.TabStop = false;
            SshKeyGroup.Text = "SSH Public Key";
            // 
            // btnSSHPubKeyOpen
            // 
            SshOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            SshOpenButton.Location = new System.Drawing.Point(493, 17);
            SshOpenButton.Name = "btnSSHPubKeyOpen";
            SshOpenButton.Size = new System.Drawing.Size(75, 23);
            SshOpenButton.TabIndex = 2;
            SshOpenButton.Text = "Open";
            SshOpenButton.Click +=  OpenButton_Click;
            // 
            // txtSSHPubKeyPath
            // 
            SshPathText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            SshPathText.Location = new System.Drawing.Point(6, 19);
            SshPathText.Name = "txtSSHPubKeyPath";
            SshPathText.Size = new System.Drawing.Size(400, 20);
            SshPathText.TabIndex = 0;
            // 
            // btnSSHPubKeyBrowse
            // 
            SshBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            SshBrowseButton.Location = new System.Drawing.Point(412, 17);
            SshBrowseButton.Name = "btnSSHPubKeyBrowse";
            SshBrowseButton.Size = new System.Drawing.Size(75, 23);
            SshBrowseButton.TabIndex = 1;
            SshBrowseButton.Text = "Browse...";
            SshBrowseButton.Click +=  BrowseButton_Click;
            // 
            // CertificateSelectorForm
            // 
            AcceptButton = OkButton;
            base.CancelButton = CancelButton;
            ClientSize = new System.Drawing.Size(612, 369);
            Controls.Add(MainTabs);
            Controls.Add(OkButton);
            Controls.Add(ClearButton);
            Controls.Add(CancelButton);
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
            PfxFileTab.ResumeLayout(false);
            PfxCertificatesGroup.ResumeLayout(false);
            PfxFileGroup.ResumeLayout(false);
            PfxFileGroup.PerformLayout();
            PemFileTab.ResumeLayout(false);
            PemFileGroup.ResumeLayout(false);
            PemFileGroup.PerformLayout();
            PemKeyGroup.ResumeLayout(false);
            PemKeyGroup.PerformLayout();
            PpkFileTab.ResumeLayout(false);
            PpkFileGroup.ResumeLayout(false);
            PpkFileGroup.PerformLayout();
            PpkKeyGroup.ResumeLayout(false);
            PpkKeyGroup.PerformLayout();
            PublicKeyTab.ResumeLayout(false);
            PublicKeyDataGroup.ResumeLayout(false);
            PublicKeyDataGroup.PerformLayout();
            PublicKeyGroup.ResumeLayout(false);
            PublicKeyGroup.PerformLayout();
            SshPublicKeyTab.ResumeLayout(false);
            SshKeyDataGroup.ResumeLayout(false);
            SshKeyDataGroup.PerformLayout();
            SshKeyGroup.ResumeLayout(false);
            SshKeyGroup.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Clears only the three certificate lists and the current choice. Text on the PEM, PPK,
        /// public key and SSH tabs is left as it is.
        /// </summary>
        private void ClearButton_Click(object sender, System.EventArgs e) {
            // Deselecting rows in code raises no Click, so CertList_Click does not run and the
            // choice is reset explicitly below.
            SystemCertList.SelectedItems.Clear();
            UserCertList.SelectedItems.Clear();
            PfxCertList.SelectedItems.Clear();
            this.selectedCertificate = null;
            ClearButton.Enabled = false;
        }

        private void MainTabs_SelectedIndexChanged(object sender, System.EventArgs e) {
            // In the designer, no manager calls are made.
            if (DesignMode)
                return;
            // OK stays disabled after every tab switch until something on the new tab is picked or
            // loaded.
            OkButton.Enabled = false;
            // Only the two store tabs load on a switch. The file and key tabs wait for their Open
            // or Browse buttons.
            if (MainTabs.SelectedTab == SystemStoreTab) {
                // Store type 1 lists system stores, and 0 lists user stores. Filling the combo
                // selects its first store, which in turn loads that store's certificates.
                LoadStores(1, SystemStoreCombo);
            } else if (MainTabs.SelectedTab == UserStoreTab) {
                LoadUserStore();
            }
        }

        /// <summary>
        /// The chain, key list and error callbacks are required by ICertificateEvents but ignored
        /// here.
        /// </summary>
        void ICertificateEvents.FireCertChain(byte[] certEncoded, string subject, string issuer, string serialNumber, int trustStatus, int trustInfo) {

        }

        /// <summary>
        /// This callback runs once per certificate during ListCertificates and only collects
        /// entries. LoadCertificates reads them afterwards. The entry records the manager's current
        /// store type, password and store, so OpenStore must be called first.
        /// </summary>
        void ICertificateEvents.FireCertList(byte[] certEncoded, string subject, string issuer, string serialNumber, bool hasPrivateKey) {
            // Only the subject among these arguments goes into the entry. The issuer and
            // expiration date shown later are read from the entry itself.
            if (!privateKeyOnly || hasPrivateKey)
                certificates.Add(new CertificateEntry(certificateManager.GetStoreType(), certificateManager.GetStore(), certificateManager.GetStorePassword(), subject));
        }

        void ICertificateEvents.FireKeyList(string keyContainer, int keyType, string algorithm, int keyLength) {

        }

        void ICertificateEvents.FireError(int errorCode, string description) {

        }

        /// <summary>
        /// Runs once per store during ListUserStores or ListSystemStores and collects into stores,
        /// which LoadStores then copies into the combo.
        /// </summary>
        void ICertificateEvents.FireStoreList(string store) {
            // Names are appended in callback order, which becomes the combo order, so the first
            // store reported is the one preselected.
            stores.Add(store);
        }

        protected CertificateEntry GetSelectedCertificate() {
            // Null until something is picked, and null again after Clear or after the data box on
            // the public key or SSH tab is emptied.
            return selectedCertificate;
        }

        /// <summary>
        /// Shows an entry the way it was chosen. First it switches to the tab for its mode, then
        /// reloads that tab, then selects or refills the entry. Modes not listed here leave the tab
        /// unchanged and restore nothing.
        /// </summary>
        protected void SetSelectedCertificate(CertificateEntry entry) {
            try {
                if (entry != null) {
                    switch (entry.GetMode()) {
                        case 0:
                            MainTabs.SelectedTab = UserStoreTab;
                            break;
                        case 1:
                            MainTabs.SelectedTab = SystemStoreTab;
                            break;
                        case 2:
                            MainTabs.SelectedTab = PfxFileTab;
                            break;
                        case 6:
                            MainTabs.SelectedTab = PemFileTab;
                            break;
                        case 14:
                            MainTabs.SelectedTab = PpkFileTab;
                            break;
                        case 8:
                        case 9:
                            MainTabs.SelectedTab = PublicKeyTab;
                            break;
                        case 10:
                        case 13:
                            MainTabs.SelectedTab = SshPublicKeyTab;
                            break;
                    }
                } else {
                    // With no entry, the form falls back to the system store tab.
                    MainTabs.SelectedTab = SystemStoreTab;
                }

                // The reload must run before the second switch. Loading stores selects the first
                // store and its first certificate, and the selection below then overrides that
                // default.
                MainTabs_SelectedIndexChanged(null, null);

                if (entry != null) {
                    switch (entry.GetMode()) {
                        case 0:
                            // Picking the entry's store in the combo loads that store's list.
                            UserStoreCombo.SelectedItem = CertificateHelper.ToText(entry.GetStore());
                            // The list rows are new entries from the reload, so the saved entry is
                            // found by its subject through SelectCertificateInList rather than by
                            // reference.
                            SelectCertificateInList(UserCertList, entry);
                            break;
                        case 1:
                            SystemStoreCombo.SelectedItem = CertificateHelper.ToText(entry.GetStore());
                            SelectCertificateInList(SystemCertList, entry);
                            break;
                        case 2:
                            // A PFX entry keeps the file path as its store bytes. The file is
                            // reopened with the saved password before its certificate is matched.
                            PfxPathText.Text = CertificateHelper.ToText(entry.GetStore());
                            PfxPasswordText.Text = entry.GetPassword();
                            OpenStore(2, PfxPathText.Text, PfxPasswordText.Text);
                            LoadCertificates(PfxCertList);
                            SelectCertificateInList(PfxCertList, entry);
                            break;
                        case 6:
                            // PEM, PPK, public key and SSH entries carry their own data, so they
                            // are shown without opening a store or listing certificates.
                            LoadPemFile(entry);
                            break;
                        case 14:
                            LoadPpkFile(entry);
                            break;
                        case 8:
                        case 9:
                            // LoadPublicKey tells modes 8 and 9 apart by itself.
                            LoadPublicKey(entry);
                            break;
                        case 10:
                        case 13:
                            LoadSshKey(entry);
                            break;
                    }
                }
            } catch (System.Exception ex) {
                // Any failure while restoring, such as a missing file or a wrong password, is only
                // reported. The tab stays switched, and the entry may be only partly shown.
                System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Reloading Certificate", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Refreshes the account label and lists the user stores. It runs on a switch to the tab
        /// and after a user change.
        /// </summary>
        private void LoadUserStore() {
            string domain = System.Environment.UserDomainName;
            string userName = System.Environment.UserName;
            // On a machine without a domain name, only the user name is shown, without a
            // backslash.
            if (domain.Length > 0) {
                // For a domain D and a user U, the label reads D\U.
                CurrentUserLabel.Text = domain + "\\" + userName;
            } else {
                CurrentUserLabel.Text = userName;
            }

            LoadStores(0, UserStoreCombo);
        }

        /// <summary>
        /// Store types other than 0 and 1 list nothing, yet they still empty the combo.
        /// </summary>
        private void LoadStores(int storeType, System.Windows.Forms.ComboBox combo) {
            // The shared stores list is emptied before and after listing. Then a later listing
            // never sees names from an earlier one.
            stores.Clear();
            combo.Items.Clear();
            certificateManager.SetStoreType(storeType);
            switch (storeType) {
                case 0:
                    certificateManager.ListUserStores();
                    break;
                case 1:
                    certificateManager.ListSystemStores();
                    break;
            }

            // The buffer is copied only after the listing call returns, because the callbacks
            // collect names during that call.
            foreach (string store in stores) {
                combo.Items.Add(store);
            }

            if (combo.Items.Count > 0) {
                // Setting SelectedIndex raises SelectedIndexChanged on the combo, and that handler
                // opens the store and lists its certificates. An empty combo leaves the
                // certificate list as it was.
                combo.SelectedIndex = 0;
            }

            stores.Clear();
        }

        /// <summary>
        /// Called with type 0 or 1 for the store combos and type 2 for PFX files. Callers then run
        /// LoadCertificates against the store it leaves open.
        /// </summary>
        private void OpenStore(int storeType, string store, string password) {
            certificateManager.SetStoreType(storeType);
            certificateManager.SetStorePassword(password);
            // The store name or path goes to the manager as bytes, and the manager opens it with
            // the given type and password.
            certificateManager.SetStore(CertificateHelper.ToBytes(store));
        }

        private void UserStoreCombo_SelectedIndexChanged(object sender, System.EventArgs e) {
            // Store names from the combo are opened with an empty password.
            OpenStore(0, (string) ((System.Windows.Forms.ComboBox) sender).SelectedItem, "");
            LoadCertificates(UserCertList);
        }

        /// <summary>
        /// Same steps as the user store handler, with store type 1.
        /// </summary>
        private void SystemStoreCombo_SelectedIndexChanged(object sender, System.EventArgs e) {
            OpenStore(1, (string) ((System.Windows.Forms.ComboBox) sender).SelectedItem, "");
            LoadCertificates(SystemCertList);
        }

        /// <summary>
        /// Rebuilds one list from the store the manager has open. Each row shows the subject,
        /// issuer and formatted expiration date, and keeps its entry in Tag for clicks and
        /// matching.
        /// </summary>
        private void LoadCertificates(System.Windows.Forms.ListView list) {
            list.Items.Clear();
            // The list gets focus here so a selected row shows highlighted.
            list.Focus();
            // Cleared before listing, because FireCertList appends to the same shared list for
            // every store type.
            certificates.Clear();
            certificateManager.ListCertificates();
            foreach (CertificateEntry entry in certificates) {
                System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem();
                item.Text = entry.GetSubject();
                item.SubItems.Add(entry.GetIssuer());
                // A FormatException here leaves the list partly filled. The buffer stays as it is
                // until the next load clears it at the start.
                item.SubItems.Add(FormatDate(entry.GetExpirationDate()));
                item.Tag = entry;
                list.Items.Add(item);
            }

            certificates.Clear();
            if (list.Items.Count > 0) {
                // The first certificate is preselected, which also enables OK and Clear without a
                // click.
                SelectCertificateInList(list, (CertificateEntry) list.Items[0].Tag);
            }
        }

        private void CertList_Click(object sender, System.EventArgs e) {
            System.Windows.Forms.ListView list = sender as System.Windows.Forms.ListView;
            // A click on empty space selects nothing, so the choice and the buttons are left as
            // they were.
            if ((list != null) && (list.SelectedItems.Count > 0)) {
                selectedCertificate = (CertificateEntry) list.SelectedItems[0].Tag;
                // The manager is told which certificate was clicked, in addition to the form
                // keeping it as the choice.
                certificateManager.SelectCertificate(selectedCertificate);
                // One chained assignment enables both buttons.
                ClearButton.Enabled = OkButton.Enabled = true;
            }
        }

        /// <summary>
        /// When no row matches the subject, the selection is cleared but the previous choice and
        /// the button states are left untouched.
        /// </summary>
        private void SelectCertificateInList(System.Windows.Forms.ListView list, CertificateEntry entry) {
            list.SelectedItems.Clear();
            list.Focus();
            foreach (System.Windows.Forms.ListViewItem item in list.Items) {
                CertificateEntry itemEntry = (CertificateEntry) item.Tag;
                // Entries are matched by subject only. Every row with an equal subject gets
                // selected, and the last such row becomes the choice.
                if ((CertificateHelper.AreEqual(entry.GetSubject(), itemEntry.GetSubject()))) {
                    item.Selected = true;
                    item.Focused = true;
                    selectedCertificate = itemEntry;
                    ClearButton.Enabled = OkButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// The handler tells the tabs apart by sender. The PEM Browse button is the one that
        /// reaches the final else.
        /// </summary>
        private void BrowseButton_Click(object sender, System.EventArgs e) {
            // The PFX "Open" button is wired to this handler. It is the only browse that loads the
            // file at once. The other tabs need their own Open button.
            if (sender == PfxOpenButton) {
                // A cancelled file dialog returns false, and nothing is opened.
                if ((BrowseForFile(PfxPathText, "PFX Files (*.pfx;*.p12)|*.pfx;*.p12"))) {
                    try {
                        OpenStore(2, PfxPathText.Text, PfxPasswordText.Text);
                        LoadCertificates(PfxCertList);
                    } catch (System.Exception) {
                        // Any failure to open the PFX is treated as needing a password, so the
                        // user is asked for one.
                        PromptForPfxPassword();
                    }
                }
            } else if (sender == PublicKeyBrowseButton) {
                // These browses only fill the path box. The tab's Open button then loads the file.
                BrowseForFile(PublicKeyPathText, "Certificate Files (*.cer;*.der)|*.cer;*.der");
            } else if (sender == SshBrowseButton) {
                BrowseForFile(SshPathText, "SSH Public Key Files (*)|*");
            } else if (sender == PpkBrowseButton) {
                BrowseForFile(PpkPathText, "PuTTY Private Key Files (*.ppk)|*.ppk");
            } else {
                // In private-key mode the PEM tab offers only private key files. Otherwise public
                // key files are listed first.
                if (privateKeyOnly) {
                    BrowseForFile(PemPathText, "Private Key Files (*.pem;*.priv)|*.pem;*.priv");
                } else {
                    BrowseForFile(PemPathText, "Public Key Files (*.pem;*.pub)|*.pem;*.pub|Private Key Files (*.priv)|*.priv");
                }
            }
        }

        private void PromptForPfxPassword() {
            // One dialog is reused across retries and disposed at the end.
            PassphraseDialog dialog = new PassphraseDialog();
            bool opened = false;
            // Keeps asking until the store opens or the user cancels. A wrong password just shows
            // the dialog again.
            while (!opened) {
                try {
                    // Each OK retries the path in the box with the password just entered. Cancel
                    // leaves the loop with opened still false.
                    if (System.Windows.Forms.DialogResult.OK == dialog.ShowDialog(this)) {
                        OpenStore(2, PfxPathText.Text, dialog.GetPassword());
                        LoadCertificates(PfxCertList);
                        opened = true;
                    } else {
                        break;
                    }
                } catch  {
                    // A failed attempt keeps opened false, so the loop shows the dialog again.
                    opened = false;
                }
            }

            // The password field is updated only after a password that actually opened the file. A
            // cancel leaves it unchanged.
            if (opened)
                PfxPasswordText.Text = dialog.GetPassword();
            dialog.Dispose();
        }

        private bool BrowseForFile(System.Windows.Forms.TextBox target, string filter) {
            // "All Files" is always added after the given filter, so the file types named above
            // are shown first.
            OpenFileDialog.Filter = filter + "|All Files (*.*)|*.*";
            // The path box changes only on OK, and the return value tells the caller whether to
            // open the file. For a filter "PFX Files (*.pfx;*.p12)|*.pfx;*.p12", the dialog offers
            // two choices, PFX files and all files.
            if (OpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                target.Text = OpenFileDialog.FileName;
                return true;
            } else {
                return false;
            }
        }

        private void LoadPemFile(CertificateEntry entry) {
            // The path and password come back from the entry, so reloading a saved entry refills
            // both boxes.
            PemPathText.Text = CertificateHelper.ToText(entry.GetStore());
            PemPasswordText.Text = entry.GetPassword();
            PemKeyText.Text = entry.GetData();
            string additional = CertificateHelper.ToText(entry.GetAdditionalData());
            // Extra data from the entry is shown below the key, separated by a CRLF line break.
            // Empty extra data adds nothing.
            if (additional.Length > 0) {
                PemKeyText.Text += "\r\n" + additional;
            }

            // Unlike the store lists, no row is selected here, and the entry itself becomes the
            // choice.
            selectedCertificate = entry;
            ClearButton.Enabled = OkButton.Enabled = true;
        }

        /// <summary>
        /// Same steps as LoadPemFile, applied to the PPK tab's boxes.
        /// </summary>
        private void LoadPpkFile(CertificateEntry entry) {
            PpkPathText.Text = CertificateHelper.ToText(entry.GetStore());
            PpkPasswordText.Text = entry.GetPassword();
            PpkKeyText.Text = entry.GetData();
            string additional = CertificateHelper.ToText(entry.GetAdditionalData());
            if (additional.Length > 0) {
                PpkKeyText.Text += "\r\n" + additional;
            }

            selectedCertificate = entry;
            ClearButton.Enabled = OkButton.Enabled = true;
        }

        private void PublicKeyDataText_ModifiedChanged(object sender, System.EventArgs e) {
            // Only reacts when the user edits the text. The Load methods reset Modified, so text
            // set in code does not parse again.
            if (PublicKeyDataText.Modified) {
                try {
                    string data = PublicKeyDataText.Text;
                    if (data.Length == 0) {
                        // Clearing all text clears the choice and disables OK and Clear.
                        LoadPublicKey(null);
                    } else {
                        // If the constructor throws, the error is shown below and the previous
                        // choice stays in place.
                        LoadPublicKey(new CertificateEntry(CertificateHelper.ToBytes(data)));
                    }
                } catch (System.Exception ex) {
                    System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Parsing Public Key Data", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }
            }
        }

        /// <summary>
        /// A null entry clears the choice but leaves the path and data boxes as they are.
        /// </summary>
        private void LoadPublicKey(CertificateEntry entry) {
            if (entry != null) {
                // For mode 8 the store holds the file path and the extra data holds the key text.
                // For other modes the store holds the key text itself, so the path box is emptied.
                if (entry.GetMode() == 8) {
                    PublicKeyPathText.Text = CertificateHelper.ToText(entry.GetStore());
                    PublicKeyDataText.Text = CertificateHelper.ToText(entry.GetAdditionalData());
                } else {
                    PublicKeyPathText.Text = "";
                    PublicKeyDataText.Text = CertificateHelper.ToText(entry.GetStore());
                }

                ClearButton.Enabled = OkButton.Enabled = true;
            } else {
                ClearButton.Enabled = OkButton.Enabled = false;
            }

            // Reset after setting Text so the next user edit raises ModifiedChanged again.
            PublicKeyDataText.Modified = false;
            selectedCertificate = entry;
        }

        private void SshKeyDataText_ModifiedChanged(object sender, System.EventArgs e) {
            if (SshKeyDataText.Modified) {
                try {
                    string data = SshKeyDataText.Text;
                    if (data.Length == 0) {
                        // Emptying the box clears the choice and disables OK and Clear.
                        LoadSshKey(null);
                    } else {
                        // Text typed or pasted by the user becomes a mode 10 entry. A file opened
                        // with the Open button becomes mode 13.
                        LoadSshKey(new CertificateEntry(10, CertificateHelper.ToBytes(data), "", "*"));
                    }
                } catch (System.Exception ex) {
                    System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Parsing SSH Public Key Data", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }
            }
        }

        private void LoadSshKey(CertificateEntry entry) {
            if (entry != null) {
                // For either SSH mode, the key text shown comes from the entry's extra data.
                SshKeyDataText.Text = CertificateHelper.ToText(entry.GetAdditionalData());
                ClearButton.Enabled = OkButton.Enabled = true;
            } else {
                ClearButton.Enabled = OkButton.Enabled = false;
            }

            // Without this reset, Modified would stay true, and later user edits would raise no
            // ModifiedChanged.
            SshKeyDataText.Modified = false;
            selectedCertificate = entry;
        }

        private void OpenButton_Click(object sender, System.EventArgs e) {
            try {
                if (sender == PemOpenButton) {
                    // Each Open button builds an entry from its tab's path and password fields. A
                    // bad path or password is reported by the catch below.
                    LoadPemFile(new CertificateEntry(6, PemPathText.Text, PemPasswordText.Text, "*"));
                } else if (sender == PpkOpenButton) {
                    // The mode numbers used here, 6, 14 and 13, match the cases
                    // SetSelectedCertificate switches on, so entries built here can be shown again
                    // later.
                    LoadPpkFile(new CertificateEntry(14, PpkPathText.Text, PpkPasswordText.Text, "*"));
                } else if (sender == PublicKeyOpenButton) {
                    LoadPublicKey(new CertificateEntry(PublicKeyPathText.Text));
                } else if (sender == SshOpenButton) {
                    LoadSshKey(new CertificateEntry(13, SshPathText.Text, "", "*"));
                }
            } catch (System.Exception ex) {
                System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Opening File", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        private void ChangeUserButton_Click(object sender, System.EventArgs e) {
            try {
                // A fresh dialog is created on each click and given this form's resource manager.
                UserChangeDialog dialog = new UserChangeDialog();
                dialog.SetResources(Resources);
                if (dialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK) {
                    // Changing the user switches which account's user stores are listed. The label
                    // and stores are reloaded from the new account.
                    userProfileManager.ChangeUser(dialog.GetUserName(), dialog.GetPassword());
                    LoadUserStore();
                }
            } catch (System.Exception ex) {
                // Any failure, including one while loading the new user's stores, switches back to
                // the previous user before showing the error.
                userProfileManager.RestoreUser();
                System.Windows.Forms.MessageBox.Show(this, ex.Message, "Failed User Change", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        private void ShowPasswordCheckBox_CheckedChanged(object sender, System.EventArgs e) {
            if (sender == ShowPasswordCheckBox) {
                // Only the PFX password box can be toggled. The PEM and PPK password boxes always
                // stay masked.
                PfxPasswordText.UseSystemPasswordChar = !ShowPasswordCheckBox.Checked;
            }
        }

        /// <summary>
        /// Read by ChangeUserButton_Click to pass to the user change dialog.
        /// </summary>
        public System.Resources.ResourceManager Resources {
            get { return resources; }
        }

        /// <summary>
        /// Used by FormatDate so month abbreviations parse the same way under any user culture.
        /// </summary>
        private static System.IFormatProvider invariantCulture = System.Globalization.CultureInfo.InvariantCulture;

        protected System.Windows.Forms.CheckBox ShowPasswordCheckBox;
        /// <summary>
        /// Declared new to hide Form.CancelButton. InitializeComponent assigns this button to
        /// base.CancelButton, so Esc still closes the dialog with Cancel.
        /// </summary>
        protected new System.Windows.Forms.Button CancelButton;
        protected System.Windows.Forms.Button OkButton;
        protected System.Windows.Forms.Button ClearButton;
        /// <summary>
        /// The tabs are added in this order: system store, user store, PFX, PEM, PPK, public key
        /// and SSH.
        /// </summary>
        protected System.Windows.Forms.TabControl MainTabs;
        protected System.Windows.Forms.TabPage SystemStoreTab;
        protected System.Windows.Forms.TabPage UserStoreTab;
        protected System.Windows.Forms.TabPage PfxFileTab;
        protected System.Windows.Forms.TabPage PemFileTab;
        protected System.Windows.Forms.TabPage PpkFileTab;
        protected System.Windows.Forms.TabPage PublicKeyTab;
        protected System.Windows.Forms.TabPage SshPublicKeyTab;
        protected System.Windows.Forms.GroupBox SystemStoreGroup;
        protected System.Windows.Forms.GroupBox SystemCertificatesGroup;
        protected System.Windows.Forms.ComboBox SystemStoreCombo;
        protected System.Windows.Forms.ListView SystemCertList;
        protected System.Windows.Forms.ColumnHeader SystemIssuedToColumn;
        protected System.Windows.Forms.ColumnHeader SystemIssuedByColumn;
        protected System.Windows.Forms.ColumnHeader SystemExpirationColumn;
        protected System.Windows.Forms.GroupBox UserCertificatesGroup;
        protected System.Windows.Forms.ListView UserCertList;
        protected System.Windows.Forms.ColumnHeader UserIssuedToColumn;
        protected System.Windows.Forms.ColumnHeader UserIssuedByColumn;
        protected System.Windows.Forms.ColumnHeader UserExpirationColumn;
        protected System.Windows.Forms.GroupBox UserStoreGroup;
        protected System.Windows.Forms.ComboBox UserStoreCombo;
        protected System.Windows.Forms.GroupBox UserAccountGroup;
        protected System.Windows.Forms.GroupBox PfxCertificatesGroup;
        protected System.Windows.Forms.ListView PfxCertList;
        protected System.Windows.Forms.ColumnHeader PfxIssuedToColumn;
        protected System.Windows.Forms.ColumnHeader PfxIssuedByColumn;
        protected System.Windows.Forms.ColumnHeader PfxExpirationColumn;
        protected System.Windows.Forms.GroupBox PfxFileGroup;
        protected System.Windows.Forms.Button PfxOpenButton;
        protected System.Windows.Forms.GroupBox PemKeyGroup;
        protected System.Windows.Forms.TextBox PemKeyText;
        protected System.Windows.Forms.GroupBox PpkKeyGroup;
        protected System.Windows.Forms.TextBox PpkKeyText;
        protected System.Windows.Forms.TextBox PfxPathText;
        protected System.Windows.Forms.GroupBox PublicKeyDataGroup;
        /// <summary>
        /// ModifiedChanged on this box and on SshKeyDataText drives the parsing of typed or pasted
        /// keys.
        /// </summary>
        protected System.Windows.Forms.TextBox PublicKeyDataText;
        protected System.Windows.Forms.GroupBox PublicKeyGroup;
        protected System.Windows.Forms.Button PublicKeyOpenButton;
        protected System.Windows.Forms.Button PublicKeyBrowseButton;
        protected System.Windows.Forms.TextBox PublicKeyPathText;
        /// <summary>
        /// One file dialog is shared by every Browse button, and BrowseForFile replaces its filter
        /// on each use.
        /// </summary>
        protected System.Windows.Forms.OpenFileDialog OpenFileDialog;
        protected System.Windows.Forms.Label CurrentUserLabel;
        protected System.Windows.Forms.Button ChangeUserButton;
        protected System.Windows.Forms.Label PfxPasswordLabel;
        protected System.Windows.Forms.TextBox PfxPasswordText;
        protected System.Windows.Forms.Label PfxLocationLabel;
        protected System.Windows.Forms.GroupBox PemFileGroup;
        protected System.Windows.Forms.Label PemPasswordLabel;
        protected System.Windows.Forms.TextBox PemPasswordText;
        protected System.Windows.Forms.Label PemLocationLabel;
        protected System.Windows.Forms.Button PemOpenButton;
        protected System.Windows.Forms.TextBox PemPathText;
        protected System.Windows.Forms.Button PemBrowseButton;
        protected System.Windows.Forms.GroupBox PpkFileGroup;
        protected System.Windows.Forms.Label PpkPasswordLabel;
        protected System.Windows.Forms.TextBox PpkPasswordText;
        protected System.Windows.Forms.Label PpkLocationLabel;
        protected System.Windows.Forms.Button PpkOpenButton;
        protected System.Windows.Forms.TextBox PpkPathText;
        protected System.Windows.Forms.Button PpkBrowseButton;
        protected System.Windows.Forms.GroupBox SshKeyDataGroup;
        protected System.Windows.Forms.TextBox SshKeyDataText;
        protected System.Windows.Forms.GroupBox SshKeyGroup;
        protected System.Windows.Forms.Button SshOpenButton;
        protected System.Windows.Forms.Button SshBrowseButton;
        protected System.Windows.Forms.TextBox SshPathText;
    }
}
