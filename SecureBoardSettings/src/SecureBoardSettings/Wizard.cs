/*
 * Drives a Windows Forms wizard that exports SECURE BOARD settings to a registry file or imports
 * them from one. The constructor registers the export and import tasks. Selecting a task either
 * calls ReadSbSettings on the shared Defaults object or clears it. On import, the load page parses
 * the chosen file with SecureBoardRegFile.Load and copies its values into Defaults. The settings
 * page then shows each value in a label with a checkbox, and GetSettings turns the checked boxes
 * into a Settings result.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using AeroWizard;
using DalriLin;
using CommonLib;
using static LocalizationLib.Localization;

namespace SecureBoardSettings
{
    internal class Wizard : GalveRelBase
    {
        #region Wizard

        /// <summary>
        /// Designer component container; it is disposed in Dispose only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private WizardPage wizpgSettings;
        private WizardPage wizpgDummy;
        private TableLayoutPanel tblSettings;
        private CheckBox checkBoxBlockInput;
        private CheckBox checkBoxLogLevel;
        private CheckBox checkBoxCertificate;
        private CheckBox checkBoxMeasure;
        private GrowLabel labelBlockInput;
        private GrowLabel labelLogLevel;
        private GrowLabel labelCertificate;

        #endregion

        #region Constructor

        /// <summary>
        /// Parameterless constructor builds the controls but registers no tasks.
        /// </summary>
        public Wizard() : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Passes a null Defaults, so OnTaskSelected returns false for every task and the settings
        /// page cannot be filled.
        /// </summary>
        public Wizard(
            Flags flags, string? recordingTarget = null, CultureInfo? culture = null) :
            this(defaults: null, flags: flags, recordingTarget: recordingTarget, culture: culture)
        { }

        public Wizard(
            Settings? defaults, Flags flags = default, string? recordingTarget = null,
            CultureInfo? culture = null) :
            base(
                defaults: defaults, flags: flags, recordingTarget: recordingTarget, culture: culture)
        {
            this.InitializeComponent();

            // Export starts on the settings page, and import starts on the load page. Only these
            // two settings tasks are registered here.
            this.DefineTask(SettingsTask.ExportSettings,
                _(@"&Export SECURE BOARD settings"), wizpgSettings,
                ProgressStyle.Snake,
                _(@"Export SECURE BOARD settings to a registry file."));
            this.DefineTask(SettingsTask.ImportSettings,
                _(@"&Import SECURE BOARD settings"), wizpgLoad,
                ProgressStyle.Snake,
                _(@"Import SECURE BOARD settings from a registry file."));

            // Runs after InitializeComponent and DefineTask, so the controls and task labels it
            // acts on already exist.
            TranslateForm(this);

            // Display program product version in dialog title area.
            this.Text = $"{this.Text} v{Application.ProductVersion}";
        }

        #endregion

        #region Methods

        #region Common

        /// <summary>
        /// Builds the result from the current mode, the file paths and the checkbox selections. If
        /// Mode is not a SettingsTask, TaskAction becomes None, and AllowSelect is true when there
        /// are no Defaults. Any exception during construction is swallowed, and the method then
        /// returns null.
        /// </summary>
        protected override WizardSettings? GetSettings()
        {
            try
            {
                return new Settings()
                {
                    TaskAction = (this.Mode as SettingsTask) ?? SettingsTask.None,
                    AllowSelect = this.Defaults?.AllowSelect ?? true,

                    InputPath = this.InputFilePath, OutputPath = this.OutputFilePath,

                    BlockInput = this.BlockInputSelection,
                    LogLevel = this.LogLevelSelection,
                    CertificateAuthority = this.CertificateAuthoritySelection
                };
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// The using declaration disposes the About box once the modal dialog closes.
        /// </summary>
        protected override void OnAppAbout()
        {
            using AboutBox aboutBox = new AboutBox(
                copyright: Program.Copyright, culture: this.Culture);

            aboutBox.ShowDialog();
        }

        /// <summary>
        /// The base pages are reset first, and then the settings page is refilled from Defaults.
        /// </summary>
        protected override void ResetWizardPages()
        {
            base.ResetWizardPages();

            this.ResetSettingsPage();
        }

        /// <summary>
        /// The filter uses description|pattern pairs, and the default extension is given without a
        /// leading dot.
        /// </summary>
        protected string GetRegFileFilter(out string defaultExt)
        {
            defaultExt = "reg";
            return _(@"Registry files (*.reg)|*.reg|All files (*.*)|*.*");
        }

        protected string GetCertFileFilter(out string defaultExt)
        {
            defaultExt = "crt";
            return _(@"Certificate files (*.crt;*.cer;*.pem;*.der)|*.crt;*.cer;*.pem;*.der|All files (*.*)|*.*");
        }

        /// <summary>
        /// Export calls ReadSbSettings on Defaults, while import clears Defaults so that the load
        /// page can fill it. The method returns false when Defaults is not a Settings instance.
        /// </summary>
        protected override bool OnTaskSelected(WizardTask task)
        {
            if (this.Defaults is not Settings defaults)
                return false;

            if ((task as SettingsTask)!.Export)
                defaults.ReadSbSettings();
            else
                defaults.ResetSbSettings();

            return true;
        }
        /// <summary>
        /// The title is left unchanged for any mode other than the two import modes. Tasks whose
        /// Registry flag is set go to the settings page next, and all others go straight to
        /// execution.
        /// </summary>
        protected override void InitLoadPathPage()
        {
            SettingsTask mode = (this.Mode as SettingsTask)!;
            if (this.Mode == SettingsTask.ImportSettings)
                this.LoadPathTitle = _(@"Select Registry File");
            else if (this.Mode == SettingsTask.ImportCertificates)
                this.LoadPathTitle = _(@"Select Certificate File");

            this.wizpgLoad.NextPage = mode.Registry ? this.wizpgSettings : wizpgExecute;
        }

        /// <summary>
        /// Going back from the load page discards the settings taken from the file.
        /// </summary>
        protected override void wizpgLoad_Rollback(
           object sender, WizardPageConfirmEventArgs e)
        {
            base.wizpgLoad_Rollback(sender, e);
            (this.Defaults as Settings)?.ResetSbSettings();
        }

        /// <summary>
        /// Clears Defaults before copying the file's three values into it. If InputFile is not a
        /// SecureBoardRegFile, all three values become null. Refreshing the page afterwards makes
        /// the checkboxes reflect the new values.
        /// </summary>
        protected override void wizpgLoad_Commit(
            object sender, WizardPageConfirmEventArgs e)
        {
            base.wizpgLoad_Commit(sender, e);

            Settings? settings = this.Defaults as Settings;
            SecureBoardRegFile? regFile = this.InputFile as SecureBoardRegFile;

            settings!.ResetSbSettings();

            settings.BlockInput = regFile?.BlockInput;
            settings.LogLevel = regFile?.LogLevel;
            settings.CertificateAuthority = regFile?.CertificateAuthority;

            this.ResetSettingsPage();
        }

        /// <summary>
        /// A mode with the Certificates flag gets the certificate filter, and every other mode gets
        /// the registry filter.
        /// </summary>
        protected override string GetInputFileFilter(out string defaultExt)
        {
            return (this.Mode as SettingsTask)!.Certificates
                ? this.GetCertFileFilter(out defaultExt)
                : this.GetRegFileFilter(out defaultExt);
        }

        /// <summary>
        /// Returns true only when the file loads and HasData is true. If the file loads but has no
        /// data, file still holds the loaded object while the method returns false with an error
        /// status. A missing file clears the status silently, and any other exception shows an
        /// error.
        /// </summary>
        protected override bool ValidateInputFile(string path, out IFile? file)
        {
            try
            {
                SecureBoardRegFile? regFile = SecureBoardRegFile.Load(path);
                file = regFile;

                if (regFile?.HasData != true)
                {
                    this.SetInputFileStatus(
                        _(@"The selected registry file does not contain supported SECURE BOARD settings."),
                        MessageBoxIcon.Error, StateImage.Size.Large);
                    return false;
                }

                this.SetInputFileStatus(null, null);
                return true;
            }
            catch (FileNotFoundException)
            {
                this.SetInputFileStatus(null, null);
            }
            catch (Exception)
            {
                this.SetInputFileStatus(
                    _(@"The selected file is not a valid registry file containing SECURE BOARD settings."),
                    MessageBoxIcon.Error, StateImage.Size.Large);
            }

            // Reached only from the catch blocks.
            file = null;
            return false;
        }

        protected override void InitSavePathPage()
        {
            bool export = (this.Mode as SettingsTask)!.Export;
            base.InitSavePathPage();
        }

        protected override string GetOutputFileFilter(out string defaultExt)
        {
            return (this.Mode as SettingsTask)!.Certificates
                ? this.GetCertFileFilter(out defaultExt)
                : this.GetRegFileFilter(out defaultExt);
        }

        /// <summary>
        /// The title is chosen from the four modes and is null for any other mode. The message and
        /// icon are cleared for a fresh run.
        /// </summary>
        protected override void InitRunTaskPage()
        {
            this.RunTaskTitle =
                    this.Mode == SettingsTask.ExportSettings ?
                    _(@"Exporting SECURE BOARD Settings...") :
                this.Mode == SettingsTask.ImportSettings ?
                    _(@"Importing SECURE BOARD Settings...") :
                this.Mode == SettingsTask.ExportCertificates ?
                    _(@"Exporting SECURE BOARD Certificates...") :
                this.Mode == SettingsTask.ImportCertificates ? _(@"Importing SECURE BOARD Certificates...")
                : null;
            this.RunTaskMessage = null;
            this.RunTaskIcon = MessageBoxIcon.None;
        }

        #endregion

        #region Windows

        /// <summary>
        /// Disposes the designer container, then lets the base class release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Adds the settings page and an empty page to the inherited wizard control. Checkboxes sit
        /// in column 0 on rows 0, 2, 4 and 6, and their labels sit in column 1 on rows 1, 3 and 5.
        /// The three setting checkboxes share one CheckedChanged handler, while checkBoxMeasure has
        /// none.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Wizard));
            this.wizpgSettings = new global::AeroWizard.WizardPage();
            this.tblSettings = new global::System.Windows.Forms.TableLayoutPanel();
            this.checkBoxBlockInput = new global::System.Windows.Forms.CheckBox();
            this.checkBoxLogLevel = new global::System.Windows.Forms.CheckBox();
            this.checkBoxCertificate = new global::System.Windows.Forms.CheckBox();
            this.checkBoxMeasure = new global::System.Windows.Forms.CheckBox();
            this.labelBlockInput = new global::CommonLib.GrowLabel();
            this.labelLogLevel = new global::CommonLib.GrowLabel();
            this.labelCertificate = new global::CommonLib.GrowLabel();
            this.wizpgDummy = new global::AeroWizard.WizardPage();
            ((System.ComponentModel.ISupportInitialize)(this.wizardCtrl)).BeginInit();
            this.wizpgTask.SuspendLayout();
            this.wizpgExecute.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTaskResult)).BeginInit();
            this.wizpgBatch.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBatchResult)).BeginInit();
            this.wizpgLoad.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxInputFileStatus)).BeginInit();
            this.wizpgSave.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSaveResult)).BeginInit();
            this.wizpgSettings.SuspendLayout();
            this.tblSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizardCtrl
            // 
            resources.ApplyResources(this.wizardCtrl, "wizardCtrl");
            this.wizardCtrl.Pages.Add(this.wizpgSettings);
            this.wizardCtrl.Pages.Add(this.wizpgDummy);
            // 
            // wizpgExecute
            // 
            resources.ApplyResources(this.wizpgExecute, "wizpgExecute");
            // 
            // labelTaskStatus
            // 
            resources.ApplyResources(this.labelTaskStatus, "labelTaskStatus");
            // 
            // labelTaskResult
            // 
            resources.ApplyResources(this.labelTaskResult, "labelTaskResult");
            // 
            // wizpgBatch
            // 
            resources.ApplyResources(this.wizpgBatch, "wizpgBatch");
            // 
            // labelBatchResult
            // 
            resources.ApplyResources(this.labelBatchResult, "labelBatchResult");
            // 
            // labelBatchStatus
            // 
            resources.ApplyResources(this.labelBatchStatus, "labelBatchStatus");
            // 
            // wizpgSave
            // 
            resources.ApplyResources(this.wizpgSave, "wizpgSave");
            // 
            // labelSaveResult
            // 
            resources.ApplyResources(this.labelSaveResult, "labelSaveResult");
            // 
            // labelSaveStatus
            // 
            resources.ApplyResources(this.labelSaveStatus, "labelSaveStatus");
            // 
            // wizpgSettings
            // 
            this.wizpgSettings.Controls.Add(this.tblSettings);
            this.wizpgSettings.Name = "wizpgSettings";
            resources.ApplyResources(this.wizpgSettings, "wizpgSettings");
            this.wizpgSettings.Initialize += new System.EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizpgSettings_Initialize);
            // 
            // tblSettings
            // 
            resources.ApplyResources(this.tblSettings, "tblSettings");
            this.tblSettings.Controls.Add(this.checkBoxBlockInput, 0, 0);
            this.tblSettings.Controls.Add(this.checkBoxLogLevel, 0, 2);
            this.tblSettings.Controls.Add(this.checkBoxCertificate, 0, 4);
            this.tblSettings.Controls.Add(this.checkBoxMeasure, 0, 6);
            this.tblSettings.Controls.Add(this.labelBlockInput, 1, 1);
            this.tblSettings.Controls.Add(this.labelLogLevel, 1, 3);
            this.tblSettings.Controls.Add(this.labelCertificate, 1, 5);
            this.tblSettings.Name = "tblSettings";
            // 
            // checkBoxBlockInput
            // 
            resources.ApplyResources(this.checkBoxBlockInput, "checkBoxBlockInput");
            this.tblSettings.SetColumnSpan(this.checkBoxBlockInput, 2);
            this.checkBoxBlockInput.Name = "checkBoxBlockInput";
            this.checkBoxBlockInput.UseVisualStyleBackColor = true;
            this.checkBoxBlockInput.CheckedChanged += new System.EventHandler(this.checkBoxSettings_CheckedChanged);
            // 
            // checkBoxLogLevel
            // 
            resources.ApplyResources(this.checkBoxLogLevel, "checkBoxLogLevel");
            this.tblSettings.SetColumnSpan(this.checkBoxLogLevel, 2);
            this.checkBoxLogLevel.Name = "checkBoxLogLevel";
            this.checkBoxLogLevel.UseVisualStyleBackColor = true;
            this.checkBoxLogLevel.CheckedChanged += new System.EventHandler(this.checkBoxSettings_CheckedChanged);
            // 
            // checkBoxCertificate
            // 
            resources.ApplyResources(this.checkBoxCertificate, "checkBoxCertificate");
            this.tblSettings.SetColumnSpan(this.checkBoxCertificate, 2);
            this.checkBoxCertificate.Name = "checkBoxCertificate";
            this.checkBoxCertificate.UseVisualStyleBackColor = true;
            this.checkBoxCertificate.CheckedChanged += new System.EventHandler(this.checkBoxSettings_CheckedChanged);
            // 
            // checkBoxMeasure
            // 
            resources.ApplyResources(this.checkBoxMeasure, "checkBoxMeasure");
            this.checkBoxMeasure.Name = "checkBoxMeasure";
            this.checkBoxMeasure.UseVisualStyleBackColor = true;
            // 
            // labelBlockInput
            // 
            resources.ApplyResources(this.labelBlockInput, "labelBlockInput");
            this.labelBlockInput.Name = "labelBlockInput";
            // 
            // labelLogLevel
            // 
            resources.ApplyResources(this.labelLogLevel, "labelLogLevel");
            this.labelLogLevel.Name = "labelLogLevel";
            // 
            // labelCertificate
            // 
            resources.ApplyResources(this.labelCertificate, "labelCertificate");
            this.labelCertificate.Name = "labelCertificate";
            // 
            // wizpgDummy
            // 
            this.wizpgDummy.Name = "wizpgDummy";
            resources.ApplyResources(this.wizpgDummy, "wizpgDummy");
            // 
            // Wizard
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "Wizard";
            ((System.ComponentModel.ISupportInitialize)(this.wizardCtrl)).EndInit();
            this.wizpgTask.ResumeLayout(false);
            this.wizpgExecute.ResumeLayout(false);
            this.wizpgExecute.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTaskResult)).EndInit();
            this.wizpgBatch.ResumeLayout(false);
            this.wizpgBatch.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBatchResult)).EndInit();
            this.wizpgLoad.ResumeLayout(false);
            this.wizpgLoad.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxInputFileStatus)).EndInit();
            this.wizpgSave.ResumeLayout(false);
            this.wizpgSave.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSaveResult)).EndInit();
            this.wizpgSettings.ResumeLayout(false);
            this.tblSettings.ResumeLayout(false);
            this.tblSettings.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        #region Settings

        /// <summary>
        /// A checked box yields its label text, or an empty string if the text is null. An
        /// unchecked box yields null; for example, leaving block input unchecked sets BlockInput to
        /// null in GetSettings.
        /// </summary>
        private string? BlockInputSelection =>
            this.checkBoxBlockInput.Checked ?
                this.labelBlockInput.Text ?? string.Empty :
                null;
        private string? LogLevelSelection =>
            this.checkBoxLogLevel.Checked ?
                this.labelLogLevel.Text ?? string.Empty :
                null;
        private string? CertificateAuthoritySelection =>
            this.checkBoxCertificate.Checked ?
                this.labelCertificate.Text ?? string.Empty :
                null;

        /// <summary>
        /// Export continues to the save page. Import goes to the batch page in recording mode and
        /// to the execute page otherwise. Example: an import with RecordingMode true goes next to
        /// wizpgBatch.
        /// </summary>
        private void wizpgSettings_Initialize(object sender, WizardPageInitEventArgs e)
        {
            SettingsTask mode = (this.Mode as SettingsTask)!;

            // Next page depends on task (a recorded import goes on to the batch page); otherwise,
            // default next page is used.
            this.wizpgSettings.NextPage = mode.Export ? this.wizpgSave : mode.Import ? (this.RecordingMode ? this.wizpgBatch : wizpgExecute) : null;

            this.wizpgSettings.Text =
                mode.Export ?
                    _(@"Select Settings to Export") :
                mode.Import ? _(@"Select Settings to Import") : null;

            // Column 0 is fixed to the width of the hidden measuring checkbox. Because the real
            // checkboxes span both columns, each value label in column 1 starts where the checkbox
            // text begins.
            ColumnStyle colStyle = this.tblSettings.ColumnStyles[0];
            colStyle.Width = this.checkBoxMeasure.Width;
            colStyle.SizeType = SizeType.Absolute;
            this.checkBoxMeasure.Visible = false;

            // Finish initialization

            this.ValidateSettingsPage();

            // On restart, the wizard moves past this page automatically.
            if (this.IsRestarting)
            {
                // Direct access to task settings page.
                this.AutoForwardPage(this.wizpgSettings);
            }
        }

        private void checkBoxSettings_CheckedChanged(object sender, EventArgs e)
        {
            this.ValidateSettingsPage();
        }

        /// <summary>
        /// In recording mode, every label is empty and every box is enabled but unchecked.
        /// Otherwise each label shows the default value, each box is enabled when the matching Has
        /// flag is set, and it is checked when the value is non-empty.
        /// </summary>
        private void ResetSettingsPage()
        {
            Settings defaults = (this.Defaults as Settings)!;

            this.labelBlockInput.Text =
                this.RecordingMode ? string.Empty : defaults.BlockInput;
            this.checkBoxBlockInput.Enabled =
                this.RecordingMode || defaults.HasBlockInput;
            this.checkBoxBlockInput.Checked = (false == this.RecordingMode &&
                false == string.IsNullOrEmpty(defaults.BlockInput));

            this.labelLogLevel.Text =
                this.RecordingMode ? string.Empty : defaults.LogLevel;
            this.checkBoxLogLevel.Enabled =
                this.RecordingMode || defaults.HasLogLevel;
            this.checkBoxLogLevel.Checked = (false == this.RecordingMode &&
                false == string.IsNullOrEmpty(defaults.LogLevel));

            this.labelCertificate.Text =
                this.RecordingMode ? string.Empty : defaults.CertificateAuthority;
            this.checkBoxCertificate.Enabled =
                this.RecordingMode || defaults.HasCertificateAuthority;
            this.checkBoxCertificate.Checked = (false == this.RecordingMode &&
                false == string.IsNullOrEmpty(defaults.CertificateAuthority));
        }

        /// <summary>
        /// Counts every CheckBox in the table, including the hidden measuring one. Next is allowed
        /// only when at least one box is checked, so with nothing checked the page cannot advance.
        /// </summary>
        private void ValidateSettingsPage()
        {
            bool anySet = this.tblSettings.Controls.OfType<CheckBox>().
                Any(c => c.Checked);

            this.wizpgSettings.AllowNext = anySet;
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Holds no state, and its constructor does nothing.
    /// </summary>
    [DesignerCategory("")]
    internal class BlockWizardDevice
    {
        public BlockWizardDevice()
        { }
    }
}
