/*
 * Runs a multi-page certificate wizard for four tasks: create a certificate authority, create a
 * user certificate, install a new certificate, or install an existing one. The task page sets
 * Mode. Each page's Initialize handler then picks its NextPage from Mode,
 * Program.ExtendedWizardMode and Program.RecordingMode, so the route through the pages is decided
 * one page at a time. Every page has a Validate method, driven by TextChanged and similar events,
 * that marks bad fields with "!" and gates AllowNext. The save, upload and batch pages build a
 * Personalization from the controls through GetSettings, run it, and mirror its StateChanged
 * reports into page state; NoClose blocks closing meanwhile. When a repeat is requested,
 * IsRestarting makes each page forward itself automatically.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Media;
using System.Windows.Forms;
using AeroWizard;
using CommonLib;
using LocalizationLib;
using static LocalizationLib.Localization;

namespace DevicePersonalization
{
    internal partial class Wizard : Form
    {
        /// <summary>
        /// Command id registered with the system menu in OnHandleCreated and matched in
        /// OnSysCommand; both places must use the same value.
        /// </summary>
        private const int SYSMENU_ABOUT_ID = 0x1;

        /// <summary>
        /// Path check passed to InitKeyFile, so the same key-file guessing works with IsValidFile
        /// on the load page (the file must exist) and IsValidPath on the save page (the path only
        /// needs to parse).
        /// </summary>
        private delegate bool IsValid(string path);

        /// <summary>
        /// Created only once the window handle exists, so it stays null for any messages WndProc
        /// receives before that.
        /// </summary>
        private SystemMenu _systemMenu;

        /// <summary>
        /// Current task. GetSettings copies it into Personalization.PersonalizationTask, and every
        /// Initialize and Validate method branches on it, so it must be set before the page
        /// controls are reset.
        /// </summary>
        private Personalization.Task Mode { get; set; }
        /// <summary>
        /// Set by the upload page's Commit from the repeat checkbox. While true, OnFormClosing
        /// restarts the wizard instead of closing, and each Initialize handler calls
        /// AutoForwardPage to skip past the pages it has already filled.
        /// </summary>
        private bool IsRestarting { get; set; }
        /// <summary>
        /// Raised around each running action so that OnFormClosing cancels any close request until
        /// the action returns.
        /// </summary>
        private bool NoClose { get; set; }

        /// <summary>
        /// The Tag values tie each command link to its task, and StartWizardTask reads them back to
        /// switch Mode. Only extended mode shows the create-certificate and install-existing links.
        /// The version is appended after TranslateForm, so the translated caption keeps its suffix.
        /// </summary>
        public Wizard()
        {
            this.InitializeComponent();
            this.clCreateCA.Tag = Personalization.Task.CreateCertificateAuthority;
            this.clInstallNewCert.Tag = Personalization.Task.InstallNew;
            this.clCreateCert.Tag = Personalization.Task.CreateUserCertificate;
            this.clInstallExistingCert.Tag = Personalization.Task.InstallExisting;
            if (Program.ExtendedWizardMode)
            {
                this.clCreateCert.Visible = true;
                this.clInstallExistingCert.Visible = true;
            }
            Localization.TranslateForm(this, null);
            this.Text += " v" + Application.ProductVersion;
            this.IsRestarting = false;
            this.checkBoxRepeat.Checked = false;
            // Resets every page to the program defaults for the default task; setting the text
            // boxes here also runs their validators once.
            this.ResetWizardSettings(Program.Defaults.PersonalizationTask);
        }

        /// <summary>
        /// Snapshots every page's inputs into a new Personalization, whichever pages the current
        /// route used. ClientRootCA has three values: the typed file path for "other", string.Empty
        /// for "selected", and null for "none". Any exception while building the object, for
        /// example from the day conversion, makes this return null, and every caller then skips its
        /// action.
        /// </summary>
        private Personalization GetSettings()
        {
            try
            {
                var settings = new Personalization()
                {
                    LoadCertFile = this.textBoxLoadCertFile.Text,
                    LoadKeyFile = this.textBoxLoadKeyFile.Text,
                    LoadPassword = this.textBoxLoadPassword.Text,

                    SaveCertFile = this.textBoxSaveCertFile.Text,
                    SaveKeyFile = this.textBoxSaveKeyFile.Text,
                    SavePassword = this.textBoxSavePassword.Text,

                    ClientRootCA = this.radioButtonOtherClientCA.Checked ? this.textBoxClientCertFile.Text :
                                   this.radioButtonSelectedClientCA.Checked ? string.Empty :
                                   null,


                    Country = this.textBoxCountry.Text,
                    CommonName = this.textBoxCommonName.Text,
                    Organization = this.textBoxOrganization.Text,
                    OrganizationUnit = this.textBoxOrganizationUnit.Text,
                    ValidDays = Convert.ToInt32(Math.Round(this.numericUpDownValidDays.Value, 0)),

                    PersonalizationTask = this.Mode
                };
                return settings;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Shows "!" beside an invalid field and clears it for a valid one. It returns the flag
        /// unchanged, so callers can fold the label update and the AllowNext calculation into a
        /// single expression.
        /// </summary>
        private static bool UpdateStatusLabel(Label label, bool valid)
        {
            label.Text = valid ? string.Empty : @"!";
            return valid;
        }

        /// <summary>
        /// Used only while IsRestarting. It moves on to page.NextPage unless the page is a finish
        /// page, cannot go forward, or has no next page. In those cases the automatic run stops
        /// there and IsRestarting is cleared so that later page entries behave normally.
        /// </summary>
        private void AutoForwardPage(WizardPage page)
        {
            if (page.IsFinishPage || !page.AllowNext || page.NextPage == null)
            {
                this.IsRestarting = false;
                return;
            }

            // Blocks Back on the page being entered, so the user cannot return into pages that
            // were skipped automatically.
            page.NextPage.AllowBack = false;
            this.wizardCtrl.NextPage(page.NextPage, false);
        }
        /// <summary>
        /// An existing file is required for inputs the wizard will read: the certificates and keys
        /// on the load page and the client CA file.
        /// </summary>
        private static bool IsValidFile(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Accepts any path that Path.GetFullPath can resolve, even if the file does not exist yet,
        /// for files the wizard will create. An empty string makes GetFullPath throw, so an empty
        /// box counts as invalid.
        /// </summary>
        private static bool IsValidPath(string path)
        {
            try
            {
                Path.GetFullPath(path);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills an empty key-file box from the certificate path by replacing its extension. For
        /// example, "C:\ca\root.crt" becomes "C:\ca\root.key". A key path the user has already
        /// typed is never overwritten.
        /// </summary>
        private static void InitKeyFile(TextBox keyFile, TextBox certFile, IsValid validateCert)
        {
            if (string.IsNullOrEmpty(keyFile.Text) && validateCert(certFile.Text))
            {
                try
                {
                    // Errors from ChangeExtension are swallowed, which leaves the key box empty
                    // and its "!" marker showing.
                    keyFile.Text = Path.ChangeExtension(certFile.Text, @"key");
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The certAuthority flag only chooses the fallback folder for the dialog; it does not
        /// change the filter.
        /// </summary>
        private bool BrowseCertificateFile(TextBox textBox, bool load, bool certAuthority)
        {
            return BrowseFile(textBox, load, _(@"Certificate files (*.crt;*.cer;*.pem;*.der)|*.crt;*.cer;*.pem;*.der|All files (*.*)|*.*"), @"crt", certAuthority);
        }
        private bool BrowseKeyFile(TextBox textBox, bool load, bool certAuthority)
        {
            return BrowseFile(textBox, load, _(@"Key files (*.key;*.pem)|*.key;*.pem|All files (*.*)|*.*"), @"key", certAuthority);
        }
        /// <summary>
        /// Shows an open dialog when load is true and a save dialog otherwise, seeded from the
        /// box's current text. Only an OK result writes the chosen file back into the box. That
        /// assignment raises TextChanged, so the page revalidates without an explicit call. Returns
        /// whether the user confirmed.
        /// </summary>
        private bool BrowseFile(TextBox textBox, bool load, string filter, string defaultExt, bool certAuthority = false)
        {
            using FileDialog dialog = load ? new OpenFileDialog() : new SaveFileDialog();
            dialog.Filter = filter;
            dialog.DefaultExt = defaultExt;
            try
            {
                // Pre-selects just the file-name part of the current text.
                dialog.FileName = Path.GetFileName(textBox.Text);
            }
            catch (Exception)
            {
                // FileDialog.FileName is set to String.Empty by default
            }
            try
            {
                // Starts in the folder of the current text. If getting that folder throws, the
                // fallback is the configured CA save directory for CA files and the dialog default
                // for everything else.
                dialog.InitialDirectory = Path.GetDirectoryName(textBox.Text);
            }
            catch (Exception)
            {
                try
                {
                    dialog.InitialDirectory = certAuthority ? Program.SystemSettings.CertificateAuthoritySaveDirectory : null;
                }
                catch (Exception)
                {
                    // InitialDirectory property is not set by default
                }
            }
            // On cancel the box keeps its previous text.
            if (dialog.ShowDialog(this) != DialogResult.OK)
                return false;

            textBox.Text = dialog.FileName;
            return true;
        }

        /// <summary>
        /// Mode is assigned first because resetting the text boxes raises TextChanged, and the
        /// validators read Mode to decide which fields are required. Each reset method also clears
        /// that page's action results.
        /// </summary>
        private void ResetWizardSettings(Personalization.Task mode)
        {
            this.Mode = mode;

            this.ResetLoadPage();
            this.ResetCertPage();
            this.ResetSavePage();
            this.ResetClientCAPage();
            this.ResetInstallPage();
            this.ResetUploadPage();
            this.ResetBatchPage();
            this.ResetWizardSheet();
        }
        /// <summary>
        /// Clears only the result state of the three action pages and the button captions, leaving
        /// the typed values in place so a restart can reuse them.
        /// </summary>
        private void ResetWizardActions()
        {
            this.SetSavePageState(TaskAction.ActionState.Reset);
            this.SetUploadPageState(TaskAction.ActionState.Reset);
            this.SetBatchPageState(TaskAction.ActionState.Reset);
            this.ResetWizardSheet();
        }

        /// <summary>
        /// Restores the default captions that the install, save and batch pages replace while they
        /// are shown.
        /// </summary>
        private void ResetWizardSheet()
        {
            this.wizardCtrl.NextButtonText = _(@"&Next");
            this.wizardCtrl.FinishButtonText = _(@"&Finish");
        }

        protected override void WndProc(ref Message m)
        {
            // The null check covers messages that arrive before OnHandleCreated has created the
            // menu. HandleMsg sees each message before the base handling, which is how the About
            // command reaches OnSysCommand.
            _systemMenu?.HandleMsg(ref m);
            base.WndProc(ref m);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // The system menu needs a window handle, so it is built here rather than in the
            // constructor.
            this._systemMenu = new SystemMenu(this, OnSysCommand);
            this._systemMenu.AddSeparator();
            this._systemMenu.AddCommand(_(@"&About..."), SYSMENU_ABOUT_ID);
            // Tooltips are set here so that the translated texts are used. The common-name tooltip
            // changes with Mode and is set by the certificate page instead.
            string info = _(@"Valid characters: a-z A-Z 0-9 ( ) : . - , <space>");
            this.toolTipInfo.SetToolTip(this.textBoxCountry, _(@"ISO 3166-1 alpha-2 country code"));
            this.toolTipInfo.SetToolTip(this.textBoxOrganization, info);
            this.toolTipInfo.SetToolTip(this.textBoxOrganizationUnit, info);
        }

        /// <summary>
        /// Invoked by SystemMenu for added commands; only the About id is handled.
        /// </summary>
        protected void OnSysCommand(int id)
        {
            if (id == SYSMENU_ABOUT_ID)
            {
                using (var form = new AboutBox(Program.Copyright))
                    form.ShowDialog();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // While an action runs, every close request is refused, whatever its reason.
            if (this.NoClose)
            {
                e.Cancel = true;
                return;
            }
            // A user close while a repeat is pending does not close the form. It resets the
            // install checkbox and the action-page results, then restarts the pages. The task page
            // then reuses the current Mode, and each page forwards itself with the values kept
            // from the previous run.
            if (e.CloseReason == CloseReason.UserClosing && this.IsRestarting)
            {
                e.Cancel = true;
                this.ResetInstallPage();
                this.ResetWizardActions();
                this.wizardCtrl.RestartPages();
                return;
            }
        }

        #region Task Page Callbacks

        /// <summary>
        /// This handler moves past the task page straight away whenever the task matches one of the
        /// four cases, so the link choice only shows for any other default value. Because
        /// allowTaskPage is left false here, Back is disabled on the target page.
        /// </summary>
        private void wizpgTask_Initialize(object sender, WizardPageInitEventArgs e)
        {
            this.wizardCtrl.Title = this.Text;

            // On a restart the previous run's task is repeated; otherwise the configured default
            // task is used.
            var mode = this.IsRestarting ? this.Mode : Program.Defaults.PersonalizationTask;
            switch (mode)
            {
                case Personalization.Task.CreateCertificateAuthority:
                    this.SetWizardStartPage(this.clCreateCA.AccessibilityObject.Name, this.wizpgCert);
                    break;
                case Personalization.Task.CreateUserCertificate:
                    this.SetWizardStartPage(this.clCreateCert.AccessibilityObject.Name, this.wizpgLoad);
                    break;
                case Personalization.Task.InstallNew:
                    this.SetWizardStartPage(this.clInstallNewCert.AccessibilityObject.Name, this.wizpgLoad);
                    break;
                case Personalization.Task.InstallExisting:
                    this.SetWizardStartPage(this.clInstallExistingCert.AccessibilityObject.Name, this.wizpgLoad);
                    break;
            }
        }

        private void clCreateCA_Click(object sender, EventArgs e)
        {
            this.StartWizardTask(sender as Control, this.wizpgCert);
        }

        private void clInstallNewCert_Click(object sender, EventArgs e)
        {
            this.StartWizardTask(sender as Control, this.wizpgLoad);
        }

        private void clCreateCert_Click(object sender, EventArgs e)
        {
            this.StartWizardTask(sender as Control, this.wizpgLoad);
        }

        private void clInstallExistingCert_Click(object sender, EventArgs e)
        {
            this.StartWizardTask(sender as Control, this.wizpgLoad);
        }

        /// <summary>
        /// Switches Mode only when a different link is chosen. Picking the same task again keeps
        /// the user's earlier entries, while a different task resets all pages to the defaults.
        /// Back stays enabled so the user can return to the task list.
        /// </summary>
        private void StartWizardTask(Control starterControl, WizardPage page)
        {
            // The cast relies on the Tag values assigned in the constructor.
            var mode = (Personalization.Task)starterControl.Tag;
            if (this.Mode != mode)
            {
                this.ResetWizardSettings(mode);
            }
            this.SetWizardStartPage(starterControl.AccessibilityObject.Name, page, true);
        }

        /// <summary>
        /// Puts the chosen link's accessible name into the wizard header, sets whether Back may
        /// return to the task page, and navigates.
        /// </summary>
        private void SetWizardStartPage(string title, WizardPage page, bool allowTaskPage = false)
        {
            this.wizardCtrl.Title = title;
            page.AllowBack = allowTaskPage;
            this.wizardCtrl.NextPage(page);
        }

        #endregion // Task Page

        #region Load Page Callbacks

        /// <summary>
        /// The page loads a CA for the create-user and install-new tasks, and a user certificate
        /// for install-existing. Any other mode returns early, which skips both validation and
        /// automatic forwarding.
        /// </summary>
        private void wizpgLoad_Initialize(object sender, WizardPageInitEventArgs e)
        {
            switch (this.Mode)
            {
                case Personalization.Task.CreateUserCertificate:
                case Personalization.Task.InstallNew:
                    this.wizpgLoad.Text = _(@"Select Certificate Authority");
                    // CA paths are taken from the system settings only when the boxes are empty,
                    // so values the user has typed survive a revisit.
                    if (string.IsNullOrEmpty(this.textBoxLoadCertFile.Text))
                        this.textBoxLoadCertFile.Text = Program.SystemSettings.CertificateAuthorityCertificateFile;
                    if (string.IsNullOrEmpty(this.textBoxLoadKeyFile.Text))
                        this.textBoxLoadKeyFile.Text = Program.SystemSettings.CertificateAuthorityPrivateKeyFile;
                    // The visible password marker reflects that a CA key needs a password in these
                    // modes; ValidateLoadPage also enforces the password only when the mode is not
                    // InstallExisting.
                    this.labelLoadPasswordStatus.Visible = true;
                    this.wizpgLoad.NextPage = this.wizpgCert;
                    break;
                case Personalization.Task.InstallExisting:
                    this.wizpgLoad.Text = _(@"Select User Certificate");
                    this.labelLoadPasswordStatus.Visible = false;
                    // Extended mode first asks about a client CA. Otherwise recording mode goes
                    // straight to batch generation, and a normal run goes to the install page.
                    this.wizpgLoad.NextPage = Program.ExtendedWizardMode ? this.wizpgClientCA :
                                              Program.RecordingMode ? this.wizpgBatch :
                                              this.wizpgInstall;
                    break;
                default:
                    return;
            }

            this.ValidateLoadPage();

            // Validation runs first so that AutoForwardPage sees the AllowNext value for the
            // current inputs.
            if (this.IsRestarting)
                this.AutoForwardPage(wizpgLoad);
        }

        private void buttonLoadCertFile_Click(object sender, EventArgs e)
        {
            // The CA-directory fallback applies to every mode except InstallExisting, where a user
            // certificate is loaded.
            this.BrowseCertificateFile(this.textBoxLoadCertFile, true, this.Mode != Personalization.Task.InstallExisting);
            // The key box is filled only when the chosen certificate file exists.
            InitKeyFile(this.textBoxLoadKeyFile, this.textBoxLoadCertFile, IsValidFile);
        }

        private void buttonLoadKeyFile_Click(object sender, EventArgs e)
        {
            this.BrowseKeyFile(this.textBoxLoadKeyFile, true, this.Mode != Personalization.Task.InstallExisting);
        }

        private void textBoxLoad_TextChanged(object sender, EventArgs e)
        {
            this.ValidateLoadPage();
        }

        /// <summary>
        /// Fills the key path when focus leaves a typed certificate path, in the same way as after
        /// browsing.
        /// </summary>
        private void textBoxLoadCertFile_Leave(object sender, EventArgs e)
        {
            InitKeyFile(this.textBoxLoadKeyFile, this.textBoxLoadCertFile, IsValidFile);
        }

        private void ResetLoadPage()
        {
            this.textBoxLoadCertFile.Text = Program.Defaults.LoadCertFile;
            this.textBoxLoadKeyFile.Text = Program.Defaults.LoadKeyFile;
            this.textBoxLoadPassword.Text = Program.Defaults.LoadPassword;
        }

        /// <summary>
        /// Each check is written as UpdateStatusLabel(...) &amp;&amp; allowNext rather than the
        /// reverse, so an earlier failure does not short-circuit the later label updates and every
        /// field shows its own marker.
        /// </summary>
        private void ValidateLoadPage()
        {
            var allowNext = true;
            allowNext = UpdateStatusLabel(this.labelLoadCertFileStatus, IsValidFile(this.textBoxLoadCertFile.Text)) && allowNext;
            allowNext = UpdateStatusLabel(this.labelLoadKeyFileStatus, IsValidFile(this.textBoxLoadKeyFile.Text)) && allowNext;
            // The password must be non-blank in every mode except InstallExisting.
            if (this.Mode != Personalization.Task.InstallExisting)
                allowNext = UpdateStatusLabel(this.labelLoadPasswordStatus, !string.IsNullOrWhiteSpace(this.textBoxLoadPassword.Text)) && allowNext;
            // Recording mode lets the user continue with invalid or missing files; the "!" markers
            // still show.
            this.wizpgLoad.AllowNext = allowNext || Program.RecordingMode;
        }

        #endregion // Load Page

        #region Certificate Page Callbacks

        /// <summary>
        /// Sets the page title, the route onward and the common-name tooltip for each creating
        /// task. Other modes return before validation.
        /// </summary>
        private void wizpgCert_Initialize(object sender, WizardPageInitEventArgs e)
        {
            var info = _(@"Valid characters: a-z A-Z 0-9 ( ) : . - <space>");
            switch (this.Mode)
            {
                case Personalization.Task.CreateCertificateAuthority:
                    this.wizpgCert.Text = _(@"Specify Certificate Authority Information");
                    this.wizpgCert.NextPage = this.wizpgSave;
                    this.toolTipInfo.SetToolTip(this.textBoxCommonName, info);
                    break;
                case Personalization.Task.CreateUserCertificate:
                    this.wizpgCert.Text = _(@"Specify User Certificate Information");
                    this.wizpgCert.NextPage = this.wizpgSave;
                    this.toolTipInfo.SetToolTip(this.textBoxCommonName, info);
                    break;
                case Personalization.Task.InstallNew:
                    this.wizpgCert.Text = _(@"Specify User Certificate Information");
                    // Install-new follows the same three-way route as the load page for
                    // install-existing: client CA in extended mode, then batch when recording,
                    // otherwise install.
                    this.wizpgCert.NextPage = Program.ExtendedWizardMode ? this.wizpgClientCA :
                                              Program.RecordingMode ? this.wizpgBatch :
                                              this.wizpgInstall;
                    // Only install-new appends the placeholder hint; the same mode flag is passed
                    // to the common-name character and text checks.
                    this.toolTipInfo.SetToolTip(this.textBoxCommonName, info + _(@" {placeholder}"));
                    break;
                default:
                    return;
            }

            this.ValidateCertPage();

            if (this.IsRestarting)
                this.AutoForwardPage(wizpgCert);
        }

        /// <summary>
        /// Blocks a typed character that is invalid or that would exceed CountryLength, and beeps.
        /// Control characters such as backspace and Ctrl+V pass this filter, so pasted text is only
        /// cleaned in TextChanged.
        /// </summary>
        private void textBoxCountry_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) &&
                (!SecureBoardCertificate.IsValidCountryCharacter(e.KeyChar) ||
                 (sender as TextBox).Text.Length >= SecureBoardCertificate.CountryLength))
            {
                e.Handled = true;
                SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// Replaces the text with the cleaned value from ValidateCountry, which also covers pasted
        /// input. The designer's upper-casing still applies before this runs.
        /// </summary>
        private void textBoxCountry_TextChanged(object sender, EventArgs e)
        {
            (sender as TextBox).Text = SecureBoardCertificate.ValidateCountry((sender as TextBox).Text);
            this.ValidateCertPage();
        }

        /// <summary>
        /// Same filter as the country box without the length limit, with the character set
        /// depending on whether the task is install-new.
        /// </summary>
        private void textBoxCommonName_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) &&
                !SecureBoardCertificate.IsValidCommonNameCharacter(e.KeyChar, this.Mode == Personalization.Task.InstallNew))
            {
                e.Handled = true;
                SystemSounds.Beep.Play();
            }
        }

        private void textBoxCommonName_TextChanged(object sender, EventArgs e)
        {
            (sender as TextBox).Text = SecureBoardCertificate.ValidateCommonName((sender as TextBox).Text, this.Mode == Personalization.Task.InstallNew);
            this.ValidateCertPage();
        }

        /// <summary>
        /// Shared by the organization and organization-unit boxes.
        /// </summary>
        private void textBoxCert_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) &&
                !SecureBoardCertificate.IsValidOrganizationCharacter(e.KeyChar))
            {
                e.Handled = true;
                SystemSounds.Beep.Play();
            }
        }

        private void textBoxCert_TextChanged(object sender, EventArgs e)
        {
            (sender as TextBox).Text = SecureBoardCertificate.ValidateOrganization((sender as TextBox).Text);
            this.ValidateCertPage();
        }

        /// <summary>
        /// NumericUpDown.Value throws ArgumentOutOfRangeException outside the designer range of 1
        /// to 36500. The catch clamps the value instead: a default of 50000 becomes 36500, and a
        /// default of 0 becomes 1.
        /// </summary>
        private void ResetCertPage()
        {
            this.textBoxCountry.Text = Program.Defaults.Country;
            this.textBoxCommonName.Text = Program.Defaults.CommonName;
            this.textBoxOrganization.Text = Program.Defaults.Organization;
            this.textBoxOrganizationUnit.Text = Program.Defaults.OrganizationUnit;
            try
            {
                this.numericUpDownValidDays.Value = Program.Defaults.ValidDays;
            }
            catch (ArgumentOutOfRangeException)
            {
                this.numericUpDownValidDays.Value = (Program.Defaults.ValidDays > this.numericUpDownValidDays.Maximum) ? this.numericUpDownValidDays.Maximum : this.numericUpDownValidDays.Minimum;
            }
        }

        /// <summary>
        /// The country must be exactly CountryLength characters, and the common name and
        /// organization must not be blank. The organization unit and the valid days are not
        /// checked.
        /// </summary>
        private void ValidateCertPage()
        {
            bool allowNext = true;
            allowNext = UpdateStatusLabel(this.labelCountryStatus, (textBoxCountry.TextLength == SecureBoardCertificate.CountryLength)) && allowNext;
            allowNext = UpdateStatusLabel(this.labelCommonNameStatus, !string.IsNullOrWhiteSpace(this.textBoxCommonName.Text)) && allowNext;
            allowNext = UpdateStatusLabel(this.labelOrganizationStatus, !string.IsNullOrWhiteSpace(this.textBoxOrganization.Text)) && allowNext;
            // As on the load page, recording mode overrides a failed check.
            this.wizpgCert.AllowNext = allowNext || Program.RecordingMode;
        }

        #endregion // Certificate Page

        #region Save Page Callbacks

        /// <summary>
        /// In recording mode the save page is an intermediate step to the batch page. Otherwise it
        /// is the finish page and its Finish button reads "Generate".
        /// </summary>
        private void wizpgSave_Initialize(object sender, WizardPageInitEventArgs e)
        {
            if (Program.RecordingMode)
            {
                this.wizpgSave.IsFinishPage = false;
                this.wizpgSave.NextPage = this.wizpgBatch;
            }
            else
            {
                this.wizpgSave.IsFinishPage = true;
                this.wizpgSave.NextPage = null;
                this.wizardCtrl.FinishButtonText = _(@"&Generate");
            }

            // Clears any result shown by an earlier run but keeps the current AllowBack, which the
            // commit handler uses as its "not yet generated" flag.
            this.SetSavePageState(TaskAction.ActionState.Run);
            this.ValidateSavePage();

            if (this.IsRestarting)
                this.AutoForwardPage(wizpgSave);
        }

        /// <summary>
        /// The CA save directory is offered only while creating a CA.
        /// </summary>
        private void buttonSaveCertFile_Click(object sender, EventArgs e)
        {
            this.BrowseCertificateFile(this.textBoxSaveCertFile, false, this.Mode == Personalization.Task.CreateCertificateAuthority);
            // Uses IsValidPath because the certificate file may not exist yet.
            InitKeyFile(this.textBoxSaveKeyFile, this.textBoxSaveCertFile, IsValidPath);
        }
        private void buttonSaveKeyFile_Click(object sender, EventArgs e)
        {
            this.BrowseKeyFile(this.textBoxSaveKeyFile, false, this.Mode == Personalization.Task.CreateCertificateAuthority);
        }

        private void textBoxSave_TextChanged(object sender, EventArgs e)
        {
            this.ValidateSavePage();
        }

        private void textBoxSaveCertFile_Leave(object sender, EventArgs e)
        {
            InitKeyFile(this.textBoxSaveKeyFile, this.textBoxSaveCertFile, IsValidPath);
        }

        /// <summary>
        /// Restores the normal Finish caption when leaving backward from the finish-page form of
        /// this page.
        /// </summary>
        private void wizpgSave_Rollback(object sender, WizardPageConfirmEventArgs e)
        {
            if (this.wizpgSave.IsFinishPage)
            {
                this.wizardCtrl.FinishButtonText = _(@"&Finish");
            }
        }

        /// <summary>
        /// The first Generate click is cancelled as a navigation and runs certificate creation
        /// instead. Success sets AllowBack to false, so the next click passes the guard and
        /// finishes the wizard. After a failure AllowBack stays true, so clicking again retries.
        /// </summary>
        private void wizpgSave_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            if (!this.wizpgSave.IsFinishPage || !this.wizpgSave.AllowBack) return;
            e.Cancel = true;
            this.RunCreateCertificate();
        }

        /// <summary>
        /// The confirm box is filled with the same default password, so a preset password already
        /// matches.
        /// </summary>
        private void ResetSavePage()
        {
            this.textBoxSaveCertFile.Text = Program.Defaults.SaveCertFile;
            this.textBoxSaveKeyFile.Text = Program.Defaults.SaveKeyFile;
            this.textBoxSavePassword.Text = Program.Defaults.SavePassword;
            this.textBoxConfirmPassword.Text = Program.Defaults.SavePassword;
            this.SetSavePageState(TaskAction.ActionState.Reset);
        }

        /// <summary>
        /// With CA creation both passwords must be non-blank and equal. For other tasks an empty
        /// password is accepted as long as the two boxes match.
        /// </summary>
        private void ValidateSavePage()
        {
            bool allowNext = true;
            bool passwordMatch = textBoxConfirmPassword.Text == textBoxSavePassword.Text;
            allowNext = UpdateStatusLabel(this.labelSaveCertFileStatus, IsValidPath(this.textBoxSaveCertFile.Text)) && allowNext;
            allowNext = UpdateStatusLabel(this.labelSaveKeyFileStatus, IsValidPath(this.textBoxSaveKeyFile.Text)) && allowNext;
            if (this.Mode == Personalization.Task.CreateCertificateAuthority)
            {
                allowNext = UpdateStatusLabel(this.labelSavePasswordStatus, !string.IsNullOrWhiteSpace(this.textBoxSavePassword.Text)) && allowNext;
                allowNext = UpdateStatusLabel(this.labelConfirmPasswordStatus, !string.IsNullOrWhiteSpace(this.textBoxConfirmPassword.Text) && passwordMatch) && allowNext;
            }
            else
            {
                // Clears any leftover "!" from a previous CA run, since the password is optional
                // here.
                UpdateStatusLabel(this.labelSavePasswordStatus, true);
                allowNext = UpdateStatusLabel(this.labelConfirmPasswordStatus, passwordMatch) && allowNext;
            }
            // A password mismatch blocks Next even in recording mode. For example, "abc" against
            // "abd" gives false whatever the other checks return.
            this.wizpgSave.AllowNext = passwordMatch && (allowNext || Program.RecordingMode);
        }

        /// <summary>
        /// GetSettings creates a new Personalization on every call, so the StateChanged handler is
        /// attached to a fresh object and handlers from earlier attempts do not pile up.
        /// CreateCertificate runs synchronously, and NoClose covers the whole call.
        /// </summary>
        private void RunCreateCertificate()
        {
            var settings = this.GetSettings();
            if (null == settings) return;

            this.NoClose = true;
            settings.StateChanged += (sender, e) => this.SetSavePageState(e.State, e.Message);
            settings.CreateCertificate();
            this.NoClose = false;
        }

        /// <summary>
        /// Maps action progress onto the save page. Reset re-enables Back and Cancel. Run and
        /// Working show progress text. Succeeded locks the page and shows the success icon. Failed
        /// only shows the message and failure icon, so Back stays as it was and the user can retry.
        /// </summary>
        private void SetSavePageState(TaskAction.ActionState state, string message = null)
        {
            switch (state)
            {
                case TaskAction.ActionState.Reset:
                    this.wizpgSave.AllowBack = true;
                    this.wizpgSave.AllowCancel = true;
                    this.wizpgSave.ShowCancel = true;
                    this.labelSaveStatus.Text = null;
                    this.labelSaveResult.Text = null;
                    // The previous image is disposed before it is dropped.
                    this.pictureBoxSaveResult.Image?.Dispose();
                    this.pictureBoxSaveResult.Image = null;
                    break;
                case TaskAction.ActionState.Run:
                    this.wizpgSave.AllowCancel = true;
                    this.wizpgSave.ShowCancel = true;
                    this.labelSaveStatus.Text = message;
                    this.labelSaveResult.Text = null;
                    this.pictureBoxSaveResult.Image?.Dispose();
                    this.pictureBoxSaveResult.Image = null;
                    break;
                case TaskAction.ActionState.Working:
                    this.labelSaveStatus.Text = message;
                    this.labelSaveResult.Text = null;
                    break;
                case TaskAction.ActionState.Succeeded:
                    this.wizpgSave.AllowBack = false;
                    this.wizpgSave.AllowCancel = false;
                    this.wizpgSave.ShowCancel = false;
                    // The "Finished" caption applies only when this page is the finish page.
                    if (this.wizpgSave.IsFinishPage)
                    {
                        this.wizardCtrl.FinishButtonText = _(@"&Finished");
                    }
                    this.labelSaveStatus.Text = null;
                    this.labelSaveResult.Text = message;
                    this.pictureBoxSaveResult.Image = Properties.Resources.Success_Icon;
                    break;
                case TaskAction.ActionState.Failed:
                    this.labelSaveResult.Text = message;
                    this.pictureBoxSaveResult.Image = Properties.Resources.Failure_Icon;
                    break;
            }
        }

        #endregion // Save Page

        #region Client CA Page Callbacks

        /// <summary>
        /// The client CA page is reached only in extended mode and leads to batch generation when
        /// recording, otherwise to the install page.
        /// </summary>
        private void wizpgClientCA_Initialize(object sender, WizardPageInitEventArgs e)
        {
            this.wizpgClientCA.NextPage = Program.RecordingMode ? this.wizpgBatch : this.wizpgInstall;

            // With install-existing the load page holds a user certificate rather than a CA, so
            // the "selected" option is disabled and a checked "selected" option moves to "other".
            if (this.Mode == Personalization.Task.InstallExisting)
            {
                if (this.radioButtonSelectedClientCA.Checked)
                {
                    this.radioButtonOtherClientCA.Checked = true;
                }
                this.radioButtonSelectedClientCA.Enabled = false;
            }
            else
            {
                this.radioButtonSelectedClientCA.Enabled = true;
            }

            // The system-settings CA file is only a starting value for an empty box.
            if (string.IsNullOrEmpty(this.textBoxClientCertFile.Text))
                this.textBoxClientCertFile.Text = Program.SystemSettings.CertificateAuthorityCertificateFile;

            this.ValidateClientCAPage();

            if (this.IsRestarting)
                this.AutoForwardPage(wizpgClientCA);
        }

        private void radioButtonClient_CheckedChanged(object sender, EventArgs e)
        {
            ValidateClientCAPage();
        }

        private void buttonClientCertFile_Click(object sender, EventArgs e)
        {
            this.BrowseCertificateFile(this.textBoxClientCertFile, true, true);
        }

        private void textBoxClient_TextChanged(object sender, EventArgs e)
        {
            ValidateClientCAPage();
        }

        /// <summary>
        /// The defaults choose the radio button in this order: UseClientRootCA false means none,
        /// UseClientRootCAFromLoad means selected, and anything else means other.
        /// </summary>
        private void ResetClientCAPage()
        {
            this.textBoxClientCertFile.Text = Program.Defaults.ClientRootCA;
            if (!Program.Defaults.UseClientRootCA)
                this.radioButtonNoClientCA.Checked = true;
            else if (Program.Defaults.UseClientRootCAFromLoad)
                this.radioButtonSelectedClientCA.Checked = true;
            else
                this.radioButtonOtherClientCA.Checked = true;
        }

        /// <summary>
        /// The file controls are enabled only for "other". The file marker is always updated, but
        /// only the "other" choice makes a missing file block Next; recording mode overrides that
        /// as well.
        /// </summary>
        private void ValidateClientCAPage()
        {
            this.labelClientCertFile.Enabled = this.radioButtonOtherClientCA.Checked;
            this.textBoxClientCertFile.Enabled = this.radioButtonOtherClientCA.Checked;
            this.buttonClientCertFile.Enabled = this.radioButtonOtherClientCA.Checked;
            this.labelClientCertFileStatus.Enabled = this.radioButtonOtherClientCA.Checked;

            var allowNextClientCertFile = true;
            allowNextClientCertFile = UpdateStatusLabel(this.labelClientCertFileStatus, IsValidFile(this.textBoxClientCertFile.Text)) && allowNextClientCertFile;

            var allowNext = true;
            if (this.radioButtonOtherClientCA.Checked)
                allowNext = allowNextClientCertFile && allowNext;
            this.wizpgClientCA.AllowNext = allowNext || Program.RecordingMode;
        }

        #endregion // Client CA Page

        #region Install Page Callbacks

        /// <summary>
        /// Next is relabelled "Upload" because leaving this page forward enters the upload page,
        /// which starts the upload.
        /// </summary>
        private void wizpgInstall_Initialize(object sender, WizardPageInitEventArgs e)
        {
            this.wizardCtrl.NextButtonText = _(@"&Upload");
            this.ValidateInstallPage();

            if (this.IsRestarting)
                this.AutoForwardPage(wizpgInstall);
        }

        private void checkBoxReset_CheckedChanged(object sender, EventArgs e)
        {
            this.ValidateInstallPage();
        }

        /// <summary>
        /// Both leaving directions restore the normal Next caption.
        /// </summary>
        private void wizpgInstall_Rollback(object sender, WizardPageConfirmEventArgs e)
        {
            this.wizardCtrl.NextButtonText = _(@"&Next");
        }

        private void wizpgInstall_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            this.wizardCtrl.NextButtonText = _(@"&Next");
        }

        private void ResetInstallPage()
        {
            this.checkBoxReset.Checked = false;
        }

        /// <summary>
        /// Next stays disabled until the reset checkbox is ticked, and the page title switches
        /// between the reset prompt and the upload prompt accordingly. Recording mode does not
        /// override this check.
        /// </summary>
        private void ValidateInstallPage()
        {
            bool allowNext = true;
            allowNext = this.checkBoxReset.Checked && allowNext;
            this.wizpgInstall.AllowNext = allowNext;
            if (allowNext)
                this.wizpgInstall.Text = _(@"Upload Certificate to Device");
            else
                this.wizpgInstall.Text = _(@"Reset Device Certificate Store");
        }

        #endregion // Install Page

        #region Upload Page Callbacks

        /// <summary>
        /// The upload starts as soon as the page is entered. The handler is async void because it
        /// is an event handler; awaiting keeps the UI responsive while Back, Cancel and Next stay
        /// disabled until a result arrives.
        /// </summary>
        private async void wizpgUpload_Initialize(object sender, WizardPageInitEventArgs e)
        {
            this.wizardCtrl.FinishButtonText = _(@"&Finished");
            this.SetUploadPageState(TaskAction.ActionState.Run);
            await this.RunUploadAsync();
        }

        private void wizpgUpload_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            // Read by OnFormClosing when the wizard closes after Finish, to decide whether to
            // restart instead of closing.
            this.IsRestarting = this.checkBoxRepeat.Checked;
        }

        private void ResetUploadPage()
        {
            this.SetUploadPageState(TaskAction.ActionState.Reset);
        }

        /// <summary>
        /// Same pattern as RunCreateCertificate, except the action is awaited, so NoClose stays set
        /// across the whole asynchronous upload.
        /// </summary>
        private async Task RunUploadAsync()
        {
            var settings = this.GetSettings();
            if (null == settings) return;

            this.NoClose = true;
            settings.StateChanged += (sender, e) => this.SetUploadPageState(e.State, e.Message);
            await settings.UploadCertificateAsync();
            this.NoClose = false;
        }

        /// <summary>
        /// Succeeded enables Next so the wizard can finish. Failed re-enables Back and Cancel
        /// instead, so the user can change settings or leave. Both states stop the marquee by
        /// switching the bar to blocks.
        /// </summary>
        private void SetUploadPageState(TaskAction.ActionState state, string message = null)
        {
            switch (state)
            {
                case TaskAction.ActionState.Reset:
                    this.wizpgUpload.AllowNext = false;
                    this.wizpgUpload.AllowBack = false;
                    this.wizpgUpload.AllowCancel = false;
                    this.wizpgUpload.ShowCancel = false;
                    this.progressBarInstall.Style = ProgressBarStyle.Marquee;
                    this.progressBarInstall.Value = 0;
                    this.labelUploadStatus.Text = null;
                    this.labelUploadResult.Text = null;
                    this.pictureBoxUploadResult.Image?.Dispose();
                    this.pictureBoxUploadResult.Image = null;
                    break;
                case TaskAction.ActionState.Run:
                    this.wizpgUpload.AllowNext = false;
                    this.wizpgUpload.AllowBack = false;
                    this.wizpgUpload.AllowCancel = false;
                    this.wizpgUpload.ShowCancel = false;
                    this.progressBarInstall.Style = ProgressBarStyle.Marquee;
                    this.progressBarInstall.Value = 0;
                    this.labelUploadStatus.Text = message;
                    this.labelUploadResult.Text = null;
                    this.pictureBoxUploadResult.Image?.Dispose();
                    this.pictureBoxUploadResult.Image = null;
                    break;
                case TaskAction.ActionState.Working:
                    this.labelUploadStatus.Text = message;
                    this.labelUploadResult.Text = null;
                    break;
                case TaskAction.ActionState.Succeeded:
                    this.wizpgUpload.AllowNext = true;
                    this.wizpgUpload.AllowBack = false;
                    this.wizpgUpload.AllowCancel = false;
                    this.wizpgUpload.ShowCancel = false;
                    this.progressBarInstall.Style = ProgressBarStyle.Blocks;
                    this.progressBarInstall.Value = 0;
                    this.labelUploadStatus.Text = null;
                    this.labelUploadResult.Text = message;
                    this.pictureBoxUploadResult.Image = Properties.Resources.Success_Icon;
                    break;
                case TaskAction.ActionState.Failed:
                    this.wizpgUpload.AllowNext = false;
                    this.wizpgUpload.AllowBack = true;
                    this.wizpgUpload.AllowCancel = true;
                    this.wizpgUpload.ShowCancel = true;
                    this.progressBarInstall.Style = ProgressBarStyle.Blocks;
                    this.progressBarInstall.Value = 0;
                    this.labelUploadResult.Text = message;
                    this.pictureBoxUploadResult.Image = Properties.Resources.Failure_Icon;
                    break;
            }
        }

        #endregion // Upload Page

        #region Batch Page Callbacks

        /// <summary>
        /// The batch page is always a finish page, so its Finish button becomes "Generate" each
        /// time it is entered.
        /// </summary>
        private void wizpgBatch_Initialize(object sender, WizardPageInitEventArgs e)
        {
            this.wizardCtrl.FinishButtonText = _(@"&Generate");
            this.SetBatchPageState(TaskAction.ActionState.Run);
            this.ValidateBatchPage();

            if (this.IsRestarting)
                this.AutoForwardPage(wizpgBatch);
        }

        private void buttonSaveBatchFile_Click(object sender, EventArgs e)
        {
            // The batch file is shown without the CA-directory fallback.
            this.BrowseFile(this.textBoxSaveBatchFile, false, _(@"Batch files (*.bat;*.cmd)|*.bat;*.cmd|All files (*.*)|*.*"), @"bat");
        }

        private void textBoxSaveBatchFile_TextChanged(object sender, EventArgs e)
        {
            this.ValidateBatchPage();
        }

        private void wizpgBatch_Rollback(object sender, WizardPageConfirmEventArgs e)
        {
            this.wizardCtrl.FinishButtonText = _(@"&Finish");
        }

        /// <summary>
        /// Uses the same two-click scheme as the save page: a first click while Back is allowed
        /// writes the batch file and cancels the navigation, and after success the next click
        /// finishes.
        /// </summary>
        private void wizpgBatch_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            if (!this.wizpgBatch.AllowBack) return;
            e.Cancel = true;
            this.RunCreateBatch();
        }

        private void ResetBatchPage()
        {
            // The null-conditional keeps a missing recording target as an empty box rather than
            // throwing.
            this.textBoxSaveBatchFile.Text = Program.RecordingTarget?.Trim();
            this.checkBoxSilent.Checked = false;
            this.SetBatchPageState(TaskAction.ActionState.Reset);
        }

        /// <summary>
        /// The batch path only needs to parse; unlike the other pages, recording mode is not an
        /// override here.
        /// </summary>
        private void ValidateBatchPage()
        {
            bool allowNext = true;
            allowNext = UpdateStatusLabel(this.labelSaveBatchFileStatus, IsValidPath(this.textBoxSaveBatchFile.Text)) && allowNext;
            this.wizpgBatch.AllowNext = allowNext;
        }

        /// <summary>
        /// Passes the trimmed batch path, this executable's path, the silent flag and the
        /// extended-mode flag, with the collected settings, to CreateTaskBatch.
        /// </summary>
        private void RunCreateBatch()
        {
            var settings = this.GetSettings();
            if (null == settings) return;

            this.NoClose = true;
            settings.StateChanged += (sender, e) => this.SetBatchPageState(e.State, e.Message);
            settings.CreateTaskBatch(this.textBoxSaveBatchFile.Text.Trim(), Application.ExecutablePath, this.checkBoxSilent.Checked, Program.ExtendedWizardMode);
            this.NoClose = false;
        }

        /// <summary>
        /// Mirrors SetSavePageState for the batch page. The only difference is that success always
        /// sets the "Finished" caption, because this page is always a finish page.
        /// </summary>
        private void SetBatchPageState(TaskAction.ActionState state, string message = null)
        {
            switch (state)
            {
                case TaskAction.ActionState.Reset:
                    this.wizpgBatch.AllowBack = true;
                    this.wizpgBatch.AllowCancel = true;
                    this.wizpgBatch.ShowCancel = true;
                    this.labelBatchStatus.Text = null;
                    this.labelBatchResult.Text = null;
                    this.pictureBoxBatchResult.Image?.Dispose();
                    this.pictureBoxBatchResult.Image = null;
                    break;
                case TaskAction.ActionState.Run:
                    this.wizpgBatch.AllowCancel = true;
                    this.wizpgBatch.ShowCancel = true;
                    this.labelBatchStatus.Text = message;
                    this.labelBatchResult.Text = null;
                    this.pictureBoxBatchResult.Image?.Dispose();
                    this.pictureBoxBatchResult.Image = null;
                    break;
                case TaskAction.ActionState.Working:
                    this.labelBatchStatus.Text = message;
                    this.labelBatchResult.Text = null;
                    break;
                case TaskAction.ActionState.Succeeded:
                    this.wizpgBatch.AllowBack = false;
                    this.wizpgBatch.AllowCancel = false;
                    this.wizpgBatch.ShowCancel = false;
                    this.wizardCtrl.FinishButtonText = _(@"&Finished");
                    this.labelBatchStatus.Text = null;
                    this.labelBatchResult.Text = message;
                    this.pictureBoxBatchResult.Image = Properties.Resources.Success_Icon;
                    break;
                case TaskAction.ActionState.Failed:
                    this.labelBatchResult.Text = message;
                    this.pictureBoxBatchResult.Image = Properties.Resources.Failure_Icon;
                    break;
            }
        }

        #endregion // Batch Page
    }
}
