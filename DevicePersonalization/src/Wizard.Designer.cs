namespace DevicePersonalization
{
    partial class Wizard
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Wizard));
            this.wizardCtrl = new AeroWizard.WizardControl();
            this.wizpgTask = new AeroWizard.WizardPage();
            this.clCreateCA = new CommonLib.CommandLink();
            this.clInstallExistingCert = new CommonLib.CommandLink();
            this.clInstallNewCert = new CommonLib.CommandLink();
            this.clCreateCert = new CommonLib.CommandLink();
            this.wizpgCert = new AeroWizard.WizardPage();
            this.textBoxOrganizationUnit = new CommonLib.WatermarkTextBox();
            this.textBoxOrganization = new CommonLib.WatermarkTextBox();
            this.textBoxCommonName = new CommonLib.WatermarkTextBox();
            this.textBoxCountry = new CommonLib.WatermarkTextBox();
            this.numericUpDownValidDays = new System.Windows.Forms.NumericUpDown();
            this.labelValidDays = new System.Windows.Forms.Label();
            this.labelOrganizationUnit = new System.Windows.Forms.Label();
            this.labelOrganizationStatus = new System.Windows.Forms.Label();
            this.labelOrganization = new System.Windows.Forms.Label();
            this.labelCommonNameStatus = new System.Windows.Forms.Label();
            this.labelCommonName = new System.Windows.Forms.Label();
            this.labelCountryStatus = new System.Windows.Forms.Label();
            this.labelCountry = new System.Windows.Forms.Label();
            this.wizpgSave = new AeroWizard.WizardPage();
            this.pictureBoxSaveResult = new System.Windows.Forms.PictureBox();
            this.labelSaveStatus = new System.Windows.Forms.Label();
            this.labelSaveResult = new System.Windows.Forms.Label();
            this.labelSaveKeyFileStatus = new System.Windows.Forms.Label();
            this.labelSaveCertFileStatus = new System.Windows.Forms.Label();
            this.buttonSaveKeyFile = new System.Windows.Forms.Button();
            this.textBoxSaveKeyFile = new System.Windows.Forms.TextBox();
            this.labelSaveKeyFile = new System.Windows.Forms.Label();
            this.textBoxConfirmPassword = new System.Windows.Forms.TextBox();
            this.labelConfirmPasswordStatus = new System.Windows.Forms.Label();
            this.labelConfirmPassword = new System.Windows.Forms.Label();
            this.textBoxSavePassword = new System.Windows.Forms.TextBox();
            this.labelSavePasswordStatus = new System.Windows.Forms.Label();
            this.labelSavePassword = new System.Windows.Forms.Label();
            this.buttonSaveCertFile = new System.Windows.Forms.Button();
            this.textBoxSaveCertFile = new System.Windows.Forms.TextBox();
            this.labelSaveCertFile = new System.Windows.Forms.Label();
            this.wizpgClientCA = new AeroWizard.WizardPage();
            this.labelDummy = new System.Windows.Forms.Label();
            this.labelClientCertFileStatus = new System.Windows.Forms.Label();
            this.buttonClientCertFile = new System.Windows.Forms.Button();
            this.textBoxClientCertFile = new System.Windows.Forms.TextBox();
            this.labelClientCertFile = new System.Windows.Forms.Label();
            this.radioButtonOtherClientCA = new System.Windows.Forms.RadioButton();
            this.radioButtonSelectedClientCA = new System.Windows.Forms.RadioButton();
            this.radioButtonNoClientCA = new System.Windows.Forms.RadioButton();
            this.wizpgInstall = new AeroWizard.WizardPage();
            this.checkBoxReset = new System.Windows.Forms.CheckBox();
            this.labelReset = new System.Windows.Forms.Label();
            this.wizpgUpload = new AeroWizard.WizardPage();
            this.checkBoxRepeat = new System.Windows.Forms.CheckBox();
            this.pictureBoxUploadResult = new System.Windows.Forms.PictureBox();
            this.labelUploadStatus = new System.Windows.Forms.Label();
            this.labelUploadResult = new System.Windows.Forms.Label();
            this.progressBarInstall = new System.Windows.Forms.ProgressBar();
            this.wizpgLoad = new AeroWizard.WizardPage();
            this.labelLoadKeyFileStatus = new System.Windows.Forms.Label();
            this.labelLoadCertFileStatus = new System.Windows.Forms.Label();
            this.buttonLoadKeyFile = new System.Windows.Forms.Button();
            this.textBoxLoadKeyFile = new System.Windows.Forms.TextBox();
            this.labelLoadKeyFile = new System.Windows.Forms.Label();
            this.textBoxLoadPassword = new System.Windows.Forms.TextBox();
            this.labelLoadPasswordStatus = new System.Windows.Forms.Label();
            this.labelLoadPassword = new System.Windows.Forms.Label();
            this.buttonLoadCertFile = new System.Windows.Forms.Button();
            this.textBoxLoadCertFile = new System.Windows.Forms.TextBox();
            this.labelLoadCertFile = new System.Windows.Forms.Label();
            this.wizpgBatch = new AeroWizard.WizardPage();
            this.labelBatchResult = new System.Windows.Forms.Label();
            this.pictureBoxBatchResult = new System.Windows.Forms.PictureBox();
            this.labelBatchStatus = new System.Windows.Forms.Label();
            this.checkBoxSilent = new System.Windows.Forms.CheckBox();
            this.labelSaveBatchFileStatus = new System.Windows.Forms.Label();
            this.buttonSaveBatchFile = new System.Windows.Forms.Button();
            this.textBoxSaveBatchFile = new System.Windows.Forms.TextBox();
            this.labelSaveBatchFile = new System.Windows.Forms.Label();
            this.labelCreateBatch = new System.Windows.Forms.Label();
            this.toolTipInfo = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.wizardCtrl)).BeginInit();
            this.wizpgTask.SuspendLayout();
            this.wizpgCert.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownValidDays)).BeginInit();
            this.wizpgSave.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSaveResult)).BeginInit();
            this.wizpgClientCA.SuspendLayout();
            this.wizpgInstall.SuspendLayout();
            this.wizpgUpload.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxUploadResult)).BeginInit();
            this.wizpgLoad.SuspendLayout();
            this.wizpgBatch.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBatchResult)).BeginInit();
            this.SuspendLayout();
            // 
            // wizardCtrl
            // 
            this.wizardCtrl.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.wizardCtrl, "wizardCtrl");
            this.wizardCtrl.ClassicStyle = AeroWizard.WizardClassicStyle.Automatic;
            this.wizardCtrl.Name = "wizardCtrl";
            this.wizardCtrl.Pages.Add(this.wizpgTask);
            this.wizardCtrl.Pages.Add(this.wizpgCert);
            this.wizardCtrl.Pages.Add(this.wizpgSave);
            this.wizardCtrl.Pages.Add(this.wizpgClientCA);
            this.wizardCtrl.Pages.Add(this.wizpgLoad);
            this.wizardCtrl.Pages.Add(this.wizpgInstall);
            this.wizardCtrl.Pages.Add(this.wizpgUpload);
            this.wizardCtrl.Pages.Add(this.wizpgBatch);
            this.wizardCtrl.SuppressParentFormCaptionSync = true;
            this.wizardCtrl.SuppressParentFormIconSync = true;
            // 
            // wizpgTask
            // 
            this.wizpgTask.AllowBack = false;
            this.wizpgTask.AllowNext = false;
            this.wizpgTask.Controls.Add(this.clCreateCA);
            this.wizpgTask.Controls.Add(this.clInstallExistingCert);
            this.wizpgTask.Controls.Add(this.clInstallNewCert);
            this.wizpgTask.Controls.Add(this.clCreateCert);
            this.wizpgTask.Name = "wizpgTask";
            this.wizpgTask.ShowNext = false;
            resources.ApplyResources(this.wizpgTask, "wizpgTask");
            this.wizpgTask.Initialize += new System.EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizpgTask_Initialize);
            // 
            // clCreateCA
            // 
            resources.ApplyResources(this.clCreateCA, "clCreateCA");
            this.clCreateCA.Name = "clCreateCA";
            this.clCreateCA.UseVisualStyleBackColor = true;
            this.clCreateCA.Click += new System.EventHandler(this.clCreateCA_Click);
            // 
            // clInstallExistingCert
            // 
            resources.ApplyResources(this.clInstallExistingCert, "clInstallExistingCert");
            this.clInstallExistingCert.Name = "clInstallExistingCert";
            this.clInstallExistingCert.UseCompatibleTextRendering = true;
            this.clInstallExistingCert.UseVisualStyleBackColor = true;
            this.clInstallExistingCert.Click += new System.EventHandler(this.clInstallExistingCert_Click);
            // 
            // clInstallNewCert
            // 
            resources.ApplyResources(this.clInstallNewCert, "clInstallNewCert");
            this.clInstallNewCert.Name = "clInstallNewCert";
            this.clInstallNewCert.UseVisualStyleBackColor = true;
            this.clInstallNewCert.Click += new System.EventHandler(this.clInstallNewCert_Click);
            // 
            // clCreateCert
            // 
            resources.ApplyResources(this.clCreateCert, "clCreateCert");
            this.clCreateCert.Name = "clCreateCert";
            this.clCreateCert.UseVisualStyleBackColor = true;
            this.clCreateCert.Click += new System.EventHandler(this.clCreateCert_Click);
            // 
            // wizpgCert
            // 
            this.wizpgCert.Controls.Add(this.textBoxOrganizationUnit);
            this.wizpgCert.Controls.Add(this.textBoxOrganization);
            this.wizpgCert.Controls.Add(this.textBoxCommonName);
            this.wizpgCert.Controls.Add(this.textBoxCountry);
            this.wizpgCert.Controls.Add(this.numericUpDownValidDays);
            this.wizpgCert.Controls.Add(this.labelValidDays);
            this.wizpgCert.Controls.Add(this.labelOrganizationUnit);
            this.wizpgCert.Controls.Add(this.labelOrganizationStatus);
            this.wizpgCert.Controls.Add(this.labelOrganization);
            this.wizpgCert.Controls.Add(this.labelCommonNameStatus);
            this.wizpgCert.Controls.Add(this.labelCommonName);
            this.wizpgCert.Controls.Add(this.labelCountryStatus);
            this.wizpgCert.Controls.Add(this.labelCountry);
            this.wizpgCert.Name = "wizpgCert";
            resources.ApplyResources(this.wizpgCert, "wizpgCert");
            this.wizpgCert.Initialize += new System.EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizpgCert_Initialize);
            // 
            // textBoxOrganizationUnit
            // 
            resources.ApplyResources(this.textBoxOrganizationUnit, "textBoxOrganizationUnit");
            this.textBoxOrganizationUnit.Name = "textBoxOrganizationUnit";
            this.textBoxOrganizationUnit.TextChanged += new System.EventHandler(this.textBoxCert_TextChanged);
            this.textBoxOrganizationUnit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxCert_KeyPress);
            // 
            // textBoxOrganization
            // 
            resources.ApplyResources(this.textBoxOrganization, "textBoxOrganization");
            this.textBoxOrganization.Name = "textBoxOrganization";
            this.textBoxOrganization.TextChanged += new System.EventHandler(this.textBoxCert_TextChanged);
            this.textBoxOrganization.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxCert_KeyPress);
            // 
            // textBoxCommonName
            // 
            resources.ApplyResources(this.textBoxCommonName, "textBoxCommonName");
            this.textBoxCommonName.Name = "textBoxCommonName";
            this.textBoxCommonName.TextChanged += new System.EventHandler(this.textBoxCommonName_TextChanged);
            this.textBoxCommonName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxCommonName_KeyPress);
            // 
            // textBoxCountry
            // 
            this.textBoxCountry.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            resources.ApplyResources(this.textBoxCountry, "textBoxCountry");
            this.textBoxCountry.Name = "textBoxCountry";
            this.textBoxCountry.TextChanged += new System.EventHandler(this.textBoxCountry_TextChanged);
            this.textBoxCountry.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxCountry_KeyPress);
            // 
            // numericUpDownValidDays
            // 
            resources.ApplyResources(this.numericUpDownValidDays, "numericUpDownValidDays");
            this.numericUpDownValidDays.Maximum = new decimal(new int[] {
            36500,
            0,
            0,
            0});
            this.numericUpDownValidDays.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownValidDays.Name = "numericUpDownValidDays";
            this.numericUpDownValidDays.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelValidDays
            // 
            resources.ApplyResources(this.labelValidDays, "labelValidDays");
            this.labelValidDays.Name = "labelValidDays";
            // 
            // labelOrganizationUnit
            // 
            resources.ApplyResources(this.labelOrganizationUnit, "labelOrganizationUnit");
            this.labelOrganizationUnit.Name = "labelOrganizationUnit";
            // 
            // labelOrganizationStatus
            // 
            resources.ApplyResources(this.labelOrganizationStatus, "labelOrganizationStatus");
            this.labelOrganizationStatus.Name = "labelOrganizationStatus";
            // 
            // labelOrganization
            // 
            resources.ApplyResources(this.labelOrganization, "labelOrganization");
            this.labelOrganization.Name = "labelOrganization";
            // 
            // labelCommonNameStatus
            // 
            resources.ApplyResources(this.labelCommonNameStatus, "labelCommonNameStatus");
            this.labelCommonNameStatus.Name = "labelCommonNameStatus";
            // 
            // labelCommonName
            // 
            resources.ApplyResources(this.labelCommonName, "labelCommonName");
            this.labelCommonName.Name = "labelCommonName";
            // 
            // labelCountryStatus
            // 
            resources.ApplyResources(this.labelCountryStatus, "labelCountryStatus");
            this.labelCountryStatus.Name = "labelCountryStatus";
            // 
            // labelCountry
            // 
            resources.ApplyResources(this.labelCountry, "labelCountry");
            this.labelCountry.Name = "labelCountry";
            // 
            // wizpgSave
            // 
            this.wizpgSave.Controls.Add(this.pictureBoxSaveResult);
            this.wizpgSave.Controls.Add(this.labelSaveStatus);
            this.wizpgSave.Controls.Add(this.labelSaveResult);
            this.wizpgSave.Controls.Add(this.labelSaveKeyFileStatus);
            this.wizpgSave.Controls.Add(this.labelSaveCertFileStatus);
            this.wizpgSave.Controls.Add(this.buttonSaveKeyFile);
            this.wizpgSave.Controls.Add(this.textBoxSaveKeyFile);
            this.wizpgSave.Controls.Add(this.labelSaveKeyFile);
            this.wizpgSave.Controls.Add(this.textBoxConfirmPassword);
            this.wizpgSave.Controls.Add(this.labelConfirmPasswordStatus);
            this.wizpgSave.Controls.Add(this.labelConfirmPassword);
            this.wizpgSave.Controls.Add(this.textBoxSavePassword);
            this.wizpgSave.Controls.Add(this.labelSavePasswordStatus);
            this.wizpgSave.Controls.Add(this.labelSavePassword);
            this.wizpgSave.Controls.Add(this.buttonSaveCertFile);
            this.wizpgSave.Controls.Add(this.textBoxSaveCertFile);
            this.wizpgSave.Controls.Add(this.labelSaveCertFile);
            this.wizpgSave.IsFinishPage = true;
            this.wizpgSave.Name = "wizpgSave";
            resources.ApplyResources(this.wizpgSave, "wizpgSave");
            this.wizpgSave.Commit += new System.EventHandler<AeroWizard.WizardPageConfirmEventArgs>(this.wizpgSave_Commit);
            this.wizpgSave.Initialize += new System.EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizpgSave_Initialize);
            this.wizpgSave.Rollback += new System.EventHandler<AeroWizard.WizardPageConfirmEventArgs>(this.wizpgSave_Rollback);
            // 
            // pictureBoxSaveResult
            // 
            resources.ApplyResources(this.pictureBoxSaveResult, "pictureBoxSaveResult");
            this.pictureBoxSaveResult.Name = "pictureBoxSaveResult";
            this.pictureBoxSaveResult.TabStop = false;
            // 
            // labelSaveStatus
            // 
            resources.ApplyResources(this.labelSaveStatus, "labelSaveStatus");
            this.labelSaveStatus.Name = "labelSaveStatus";
            // 
            // labelSaveResult
            // 
            resources.ApplyResources(this.labelSaveResult, "labelSaveResult");
            this.labelSaveResult.Name = "labelSaveResult";
            // 
            // labelSaveKeyFileStatus
            // 
            resources.ApplyResources(this.labelSaveKeyFileStatus, "labelSaveKeyFileStatus");
            this.labelSaveKeyFileStatus.Name = "labelSaveKeyFileStatus";
            // 
            // labelSaveCertFileStatus
            // 
            resources.ApplyResources(this.labelSaveCertFileStatus, "labelSaveCertFileStatus");
            this.labelSaveCertFileStatus.Name = "labelSaveCertFileStatus";
            // 
            // buttonSaveKeyFile
            // 
            resources.ApplyResources(this.buttonSaveKeyFile, "buttonSaveKeyFile");
            this.buttonSaveKeyFile.Name = "buttonSaveKeyFile";
            this.buttonSaveKeyFile.UseVisualStyleBackColor = true;
            this.buttonSaveKeyFile.Click += new System.EventHandler(this.buttonSaveKeyFile_Click);
            // 
            // textBoxSaveKeyFile
            // 
            resources.ApplyResources(this.textBoxSaveKeyFile, "textBoxSaveKeyFile");
            this.textBoxSaveKeyFile.Name = "textBoxSaveKeyFile";
            this.textBoxSaveKeyFile.TextChanged += new System.EventHandler(this.textBoxSave_TextChanged);
            // 
            // labelSaveKeyFile
            // 
            resources.ApplyResources(this.labelSaveKeyFile, "labelSaveKeyFile");
            this.labelSaveKeyFile.Name = "labelSaveKeyFile";
            // 
            // textBoxConfirmPassword
            // 
            resources.ApplyResources(this.textBoxConfirmPassword, "textBoxConfirmPassword");
            this.textBoxConfirmPassword.Name = "textBoxConfirmPassword";
            this.textBoxConfirmPassword.UseSystemPasswordChar = true;
            this.textBoxConfirmPassword.TextChanged += new System.EventHandler(this.textBoxSave_TextChanged);
            // 
            // labelConfirmPasswordStatus
            // 
            resources.ApplyResources(this.labelConfirmPasswordStatus, "labelConfirmPasswordStatus");
            this.labelConfirmPasswordStatus.Name = "labelConfirmPasswordStatus";
            // 
            // labelConfirmPassword
            // 
            resources.ApplyResources(this.labelConfirmPassword, "labelConfirmPassword");
            this.labelConfirmPassword.Name = "labelConfirmPassword";
            // 
            // textBoxSavePassword
            // 
            resources.ApplyResources(this.textBoxSavePassword, "textBoxSavePassword");
            this.textBoxSavePassword.Name = "textBoxSavePassword";
            this.textBoxSavePassword.UseSystemPasswordChar = true;
            this.textBoxSavePassword.TextChanged += new System.EventHandler(this.textBoxSave_TextChanged);
            // 
            // labelSavePasswordStatus
            // 
            resources.ApplyResources(this.labelSavePasswordStatus, "labelSavePasswordStatus");
            this.labelSavePasswordStatus.Name = "labelSavePasswordStatus";
            // 
            // labelSavePassword
            // 
            resources.ApplyResources(this.labelSavePassword, "labelSavePassword");
            this.labelSavePassword.Name = "labelSavePassword";
            // 
            // buttonSaveCertFile
            // 
            resources.ApplyResources(this.buttonSaveCertFile, "buttonSaveCertFile");
            this.buttonSaveCertFile.Name = "buttonSaveCertFile";
            this.buttonSaveCertFile.UseVisualStyleBackColor = true;
            this.buttonSaveCertFile.Click += new System.EventHandler(this.buttonSaveCertFile_Click);
            // 
            // textBoxSaveCertFile
            // 
            resources.ApplyResources(this.textBoxSaveCertFile, "textBoxSaveCertFile");
            this.textBoxSaveCertFile.Name = "textBoxSaveCertFile";
            this.textBoxSaveCertFile.TextChanged += new System.EventHandler(this.textBoxSave_TextChanged);
            this.textBoxSaveCertFile.Leave += new System.EventHandler(this.textBoxSaveCertFile_Leave);
            // 
            // labelSaveCertFile
            // 
            resources.ApplyResources(this.labelSaveCertFile, "labelSaveCertFile");
            this.labelSaveCertFile.Name = "labelSaveCertFile";
            // 
            // wizpgClientCA
            // 
            this.wizpgClientCA.Controls.Add(this.labelDummy);
            this.wizpgClientCA.Controls.Add(this.labelClientCertFileStatus);
            this.wizpgClientCA.Controls.Add(this.buttonClientCertFile);
            this.wizpgClientCA.Controls.Add(this.textBoxClientCertFile);
            this.wizpgClientCA.Controls.Add(this.labelClientCertFile);
            this.wizpgClientCA.Controls.Add(this.radioButtonOtherClientCA);
            this.wizpgClientCA.Controls.Add(this.radioButtonSelectedClientCA);
            this.wizpgClientCA.Controls.Add(this.radioButtonNoClientCA);
            this.wizpgClientCA.Name = "wizpgClientCA";
            this.wizpgClientCA.NextPage = this.wizpgInstall;
            resources.ApplyResources(this.wizpgClientCA, "wizpgClientCA");
            this.wizpgClientCA.Initialize += new System.EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizpgClientCA_Initialize);
            // 
            // labelDummy
            // 
            resources.ApplyResources(this.labelDummy, "labelDummy");
            this.labelDummy.Name = "labelDummy";
            // 
            // labelClientCertFileStatus
            // 
            resources.ApplyResources(this.labelClientCertFileStatus, "labelClientCertFileStatus");
            this.labelClientCertFileStatus.Name = "labelClientCertFileStatus";
            // 
            // buttonClientCertFile
            // 
            resources.ApplyResources(this.buttonClientCertFile, "buttonClientCertFile");
            this.buttonClientCertFile.Name = "buttonClientCertFile";
            this.buttonClientCertFile.UseVisualStyleBackColor = true;
            this.buttonClientCertFile.Click += new System.EventHandler(this.buttonClientCertFile_Click);
            // 
            // textBoxClientCertFile
            // 
            resources.ApplyResources(this.textBoxClientCertFile, "textBoxClientCertFile");
            this.textBoxClientCertFile.Name = "textBoxClientCertFile";
            this.textBoxClientCertFile.TextChanged += new System.EventHandler(this.textBoxClient_TextChanged);
            // 
            // labelClientCertFile
            // 
            resources.ApplyResources(this.labelClientCertFile, "labelClientCertFile");
            this.labelClientCertFile.Name = "labelClientCertFile";
            // 
            // radioButtonOtherClientCA
            // 
            resources.ApplyResources(this.radioButtonOtherClientCA, "radioButtonOtherClientCA");
            this.radioButtonOtherClientCA.Name = "radioButtonOtherClientCA";
            this.radioButtonOtherClientCA.UseVisualStyleBackColor = true;
            this.radioButtonOtherClientCA.CheckedChanged += new System.EventHandler(this.radioButtonClient_CheckedChanged);
            // 
            // radioButtonSelectedClientCA
            // 
            resources.ApplyResources(this.radioButtonSelectedClientCA, "radioButtonSelectedClientCA");
            this.radioButtonSelectedClientCA.Name = "radioButtonSelectedClientCA";
            this.radioButtonSelectedClientCA.UseVisualStyleBackColor = true;
            this.radioButtonSelectedClientCA.CheckedChanged += new System.EventHandler(this.radioButtonClient_CheckedChanged);
            // 
            // radioButtonNoClientCA
            // 
            resources.ApplyResources(this.radioButtonNoClientCA, "radioButtonNoClientCA");
            this.radioButtonNoClientCA.Name = "radioButtonNoClientCA";
            this.radioButtonNoClientCA.UseVisualStyleBackColor = true;
            this.radioButtonNoClientCA.CheckedChanged += new System.EventHandler(this.radioButtonClient_CheckedChanged);
            // 
            // wizpgInstall
            // 
            this.wizpgInstall.AllowNext = false;
            this.wizpgInstall.Controls.Add(this.checkBoxReset);
            this.wizpgInstall.Controls.Add(this.labelReset);
            this.wizpgInstall.Name = "wizpgInstall";
            this.wizpgInstall.NextPage = this.wizpgUpload;
            resources.ApplyResources(this.wizpgInstall, "wizpgInstall");
            this.wizpgInstall.Commit += new System.EventHandler<AeroWizard.WizardPageConfirmEventArgs>(this.wizpgInstall_Commit);
            this.wizpgInstall.Initialize += new System.EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizpgInstall_Initialize);
            this.wizpgInstall.Rollback += new System.EventHandler<AeroWizard.WizardPageConfirmEventArgs>(this.wizpgInstall_Rollback);
            // 
            // checkBoxReset
            // 
            resources.ApplyResources(this.checkBoxReset, "checkBoxReset");
            this.checkBoxReset.Name = "checkBoxReset";
            this.checkBoxReset.UseVisualStyleBackColor = true;
            this.checkBoxReset.CheckedChanged += new System.EventHandler(this.checkBoxReset_CheckedChanged);
            // 
            // labelReset
            // 
            resources.ApplyResources(this.labelReset, "labelReset");
            this.labelReset.Name = "labelReset";
            // 
            // wizpgUpload
            // 
            this.wizpgUpload.AllowBack = false;
            this.wizpgUpload.AllowCancel = false;
            this.wizpgUpload.AllowNext = false;
            this.wizpgUpload.Controls.Add(this.checkBoxRepeat);
            this.wizpgUpload.Controls.Add(this.pictureBoxUploadResult);
            this.wizpgUpload.Controls.Add(this.labelUploadStatus);
            this.wizpgUpload.Controls.Add(this.labelUploadResult);
            this.wizpgUpload.Controls.Add(this.progressBarInstall);
            this.wizpgUpload.IsFinishPage = true;
            this.wizpgUpload.Name = "wizpgUpload";
            this.wizpgUpload.ShowCancel = false;
            resources.ApplyResources(this.wizpgUpload, "wizpgUpload");
            this.wizpgUpload.Commit += new System.EventHandler<AeroWizard.WizardPageConfirmEventArgs>(this.wizpgUpload_Commit);
            this.wizpgUpload.Initialize += new System.EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizpgUpload_Initialize);
            // 
            // checkBoxRepeat
            // 
            resources.ApplyResources(this.checkBoxRepeat, "checkBoxRepeat");
            this.checkBoxRepeat.Name = "checkBoxRepeat";
            this.checkBoxRepeat.UseVisualStyleBackColor = true;
            // 
            // pictureBoxUploadResult
            // 
            resources.ApplyResources(this.pictureBoxUploadResult, "pictureBoxUploadResult");
            this.pictureBoxUploadResult.Name = "pictureBoxUploadResult";
            this.pictureBoxUploadResult.TabStop = false;
            // 
            // labelUploadStatus
            // 
            resources.ApplyResources(this.labelUploadStatus, "labelUploadStatus");
            this.labelUploadStatus.Name = "labelUploadStatus";
            // 
            // labelUploadResult
            // 
            resources.ApplyResources(this.labelUploadResult, "labelUploadResult");
            this.labelUploadResult.Name = "labelUploadResult";
            // 
            // progressBarInstall
            // 
            resources.ApplyResources(this.progressBarInstall, "progressBarInstall");
            this.progressBarInstall.MarqueeAnimationSpeed = 20;
            this.progressBarInstall.Name = "progressBarInstall";
            // 
            // wizpgLoad
            // 
            this.wizpgLoad.Controls.Add(this.labelLoadKeyFileStatus);
            this.wizpgLoad.Controls.Add(this.labelLoadCertFileStatus);
            this.wizpgLoad.Controls.Add(this.buttonLoadKeyFile);
            this.wizpgLoad.Controls.Add(this.textBoxLoadKeyFile);
            this.wizpgLoad.Controls.Add(this.labelLoadKeyFile);
            this.wizpgLoad.Controls.Add(this.textBoxLoadPassword);
            this.wizpgLoad.Controls.Add(this.labelLoadPasswordStatus);
            this.wizpgLoad.Controls.Add(this.labelLoadPassword);
            this.wizpgLoad.Controls.Add(this.buttonLoadCertFile);
            this.wizpgLoad.Controls.Add(this.textBoxLoadCertFile);
            this.wizpgLoad.Controls.Add(this.labelLoadCertFile);
            this.wizpgLoad.Name = "wizpgLoad";
            resources.ApplyResources(this.wizpgLoad, "wizpgLoad");
            this.wizpgLoad.Initialize += new System.EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizpgLoad_Initialize);
            // 
            // labelLoadKeyFileStatus
            // 
            resources.ApplyResources(this.labelLoadKeyFileStatus, "labelLoadKeyFileStatus");
            this.labelLoadKeyFileStatus.Name = "labelLoadKeyFileStatus";
            // 
            // labelLoadCertFileStatus
            // 
            resources.ApplyResources(this.labelLoadCertFileStatus, "labelLoadCertFileStatus");
            this.labelLoadCertFileStatus.Name = "labelLoadCertFileStatus";
            // 
            // buttonLoadKeyFile
            // 
            resources.ApplyResources(this.buttonLoadKeyFile, "buttonLoadKeyFile");
            this.buttonLoadKeyFile.Name = "buttonLoadKeyFile";
            this.buttonLoadKeyFile.UseVisualStyleBackColor = true;
            this.buttonLoadKeyFile.Click += new System.EventHandler(this.buttonLoadKeyFile_Click);
            // 
            // textBoxLoadKeyFile
            // 
            resources.ApplyResources(this.textBoxLoadKeyFile, "textBoxLoadKeyFile");
            this.textBoxLoadKeyFile.Name = "textBoxLoadKeyFile";
            this.textBoxLoadKeyFile.TextChanged += new System.EventHandler(this.textBoxLoad_TextChanged);
            // 
            // labelLoadKeyFile
            // 
            resources.ApplyResources(this.labelLoadKeyFile, "labelLoadKeyFile");
            this.labelLoadKeyFile.Name = "labelLoadKeyFile";
            // 
            // textBoxLoadPassword
            // 
            resources.ApplyResources(this.textBoxLoadPassword, "textBoxLoadPassword");
            this.textBoxLoadPassword.Name = "textBoxLoadPassword";
            this.textBoxLoadPassword.UseSystemPasswordChar = true;
            this.textBoxLoadPassword.TextChanged += new System.EventHandler(this.textBoxLoad_TextChanged);
            // 
            // labelLoadPasswordStatus
            // 
            resources.ApplyResources(this.labelLoadPasswordStatus, "labelLoadPasswordStatus");
            this.labelLoadPasswordStatus.Name = "labelLoadPasswordStatus";
            // 
            // labelLoadPassword
            // 
            resources.ApplyResources(this.labelLoadPassword, "labelLoadPassword");
            this.labelLoadPassword.Name = "labelLoadPassword";
            // 
            // buttonLoadCertFile
            // 
            resources.ApplyResources(this.buttonLoadCertFile, "buttonLoadCertFile");
            this.buttonLoadCertFile.Name = "buttonLoadCertFile";
            this.buttonLoadCertFile.UseVisualStyleBackColor = true;
            this.buttonLoadCertFile.Click += new System.EventHandler(this.buttonLoadCertFile_Click);
            // 
            // textBoxLoadCertFile
            // 
            resources.ApplyResources(this.textBoxLoadCertFile, "textBoxLoadCertFile");
            this.textBoxLoadCertFile.Name = "textBoxLoadCertFile";
            this.textBoxLoadCertFile.TextChanged += new System.EventHandler(this.textBoxLoad_TextChanged);
            this.textBoxLoadCertFile.Leave += new System.EventHandler(this.textBoxLoadCertFile_Leave);
            // 
            // labelLoadCertFile
            // 
            resources.ApplyResources(this.labelLoadCertFile, "labelLoadCertFile");
            this.labelLoadCertFile.Name = "labelLoadCertFile";
            // 
            // wizpgBatch
            // 
            this.wizpgBatch.Controls.Add(this.labelBatchResult);
            this.wizpgBatch.Controls.Add(this.pictureBoxBatchResult);
            this.wizpgBatch.Controls.Add(this.labelBatchStatus);
            this.wizpgBatch.Controls.Add(this.checkBoxSilent);
            this.wizpgBatch.Controls.Add(this.labelSaveBatchFileStatus);
            this.wizpgBatch.Controls.Add(this.buttonSaveBatchFile);
            this.wizpgBatch.Controls.Add(this.textBoxSaveBatchFile);
            this.wizpgBatch.Controls.Add(this.labelSaveBatchFile);
            this.wizpgBatch.Controls.Add(this.labelCreateBatch);
            this.wizpgBatch.IsFinishPage = true;
            this.wizpgBatch.Name = "wizpgBatch";
            resources.ApplyResources(this.wizpgBatch, "wizpgBatch");
            this.wizpgBatch.Commit += new System.EventHandler<AeroWizard.WizardPageConfirmEventArgs>(this.wizpgBatch_Commit);
            this.wizpgBatch.Initialize += new System.EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizpgBatch_Initialize);
            this.wizpgBatch.Rollback += new System.EventHandler<AeroWizard.WizardPageConfirmEventArgs>(this.wizpgBatch_Rollback);
            // 
            // labelBatchResult
            // 
            resources.ApplyResources(this.labelBatchResult, "labelBatchResult");
            this.labelBatchResult.Name = "labelBatchResult";
            // 
            // pictureBoxBatchResult
            // 
            resources.ApplyResources(this.pictureBoxBatchResult, "pictureBoxBatchResult");
            this.pictureBoxBatchResult.Name = "pictureBoxBatchResult";
            this.pictureBoxBatchResult.TabStop = false;
            // 
            // labelBatchStatus
            // 
            resources.ApplyResources(this.labelBatchStatus, "labelBatchStatus");
            this.labelBatchStatus.Name = "labelBatchStatus";
            // 
            // checkBoxSilent
            // 
            resources.ApplyResources(this.checkBoxSilent, "checkBoxSilent");
            this.checkBoxSilent.Name = "checkBoxSilent";
            this.checkBoxSilent.UseVisualStyleBackColor = true;
            // 
            // labelSaveBatchFileStatus
            // 
            resources.ApplyResources(this.labelSaveBatchFileStatus, "labelSaveBatchFileStatus");
            this.labelSaveBatchFileStatus.Name = "labelSaveBatchFileStatus";
            // 
            // buttonSaveBatchFile
            // 
            resources.ApplyResources(this.buttonSaveBatchFile, "buttonSaveBatchFile");
            this.buttonSaveBatchFile.Name = "buttonSaveBatchFile";
            this.buttonSaveBatchFile.UseVisualStyleBackColor = true;
            this.buttonSaveBatchFile.Click += new System.EventHandler(this.buttonSaveBatchFile_Click);
            // 
            // textBoxSaveBatchFile
            // 
            resources.ApplyResources(this.textBoxSaveBatchFile, "textBoxSaveBatchFile");
            this.textBoxSaveBatchFile.Name = "textBoxSaveBatchFile";
            this.textBoxSaveBatchFile.TextChanged += new System.EventHandler(this.textBoxSaveBatchFile_TextChanged);
            // 
            // labelSaveBatchFile
            // 
            resources.ApplyResources(this.labelSaveBatchFile, "labelSaveBatchFile");
            this.labelSaveBatchFile.Name = "labelSaveBatchFile";
            // 
            // labelCreateBatch
            // 
            resources.ApplyResources(this.labelCreateBatch, "labelCreateBatch");
            this.labelCreateBatch.Name = "labelCreateBatch";
            // 
            // Wizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wizardCtrl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "Wizard";
            ((System.ComponentModel.ISupportInitialize)(this.wizardCtrl)).EndInit();
            this.wizpgTask.ResumeLayout(false);
            this.wizpgCert.ResumeLayout(false);
            this.wizpgCert.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownValidDays)).EndInit();
            this.wizpgSave.ResumeLayout(false);
            this.wizpgSave.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSaveResult)).EndInit();
            this.wizpgClientCA.ResumeLayout(false);
            this.wizpgClientCA.PerformLayout();
            this.wizpgInstall.ResumeLayout(false);
            this.wizpgUpload.ResumeLayout(false);
            this.wizpgUpload.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxUploadResult)).EndInit();
            this.wizpgLoad.ResumeLayout(false);
            this.wizpgLoad.PerformLayout();
            this.wizpgBatch.ResumeLayout(false);
            this.wizpgBatch.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBatchResult)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private AeroWizard.WizardControl wizardCtrl;
        private AeroWizard.WizardPage wizpgTask;
        private AeroWizard.WizardPage wizpgCert;
        private CommonLib.CommandLink clCreateCA;
        private CommonLib.CommandLink clInstallNewCert;
        private CommonLib.CommandLink clCreateCert;
        private CommonLib.CommandLink clInstallExistingCert;
        private System.Windows.Forms.Label labelCountry;
        private System.Windows.Forms.Label labelCountryStatus;
        private System.Windows.Forms.Label labelValidDays;
        private System.Windows.Forms.Label labelOrganizationUnit;
        private System.Windows.Forms.Label labelOrganizationStatus;
        private System.Windows.Forms.Label labelOrganization;
        private System.Windows.Forms.Label labelCommonNameStatus;
        private System.Windows.Forms.Label labelCommonName;
        private System.Windows.Forms.NumericUpDown numericUpDownValidDays;
        private AeroWizard.WizardPage wizpgSave;
        private System.Windows.Forms.Label labelSaveCertFile;
        private System.Windows.Forms.Button buttonSaveCertFile;
        private System.Windows.Forms.TextBox textBoxSaveCertFile;
        private System.Windows.Forms.Button buttonSaveKeyFile;
        private System.Windows.Forms.TextBox textBoxSaveKeyFile;
        private System.Windows.Forms.Label labelSaveKeyFile;
        private System.Windows.Forms.TextBox textBoxConfirmPassword;
        private System.Windows.Forms.Label labelConfirmPasswordStatus;
        private System.Windows.Forms.Label labelConfirmPassword;
        private System.Windows.Forms.TextBox textBoxSavePassword;
        private System.Windows.Forms.Label labelSavePasswordStatus;
        private System.Windows.Forms.Label labelSavePassword;
        private AeroWizard.WizardPage wizpgLoad;
        private System.Windows.Forms.Button buttonLoadKeyFile;
        private System.Windows.Forms.TextBox textBoxLoadKeyFile;
        private System.Windows.Forms.Label labelLoadKeyFile;
        private System.Windows.Forms.TextBox textBoxLoadPassword;
        private System.Windows.Forms.Label labelLoadPasswordStatus;
        private System.Windows.Forms.Label labelLoadPassword;
        private System.Windows.Forms.Button buttonLoadCertFile;
        private System.Windows.Forms.TextBox textBoxLoadCertFile;
        private System.Windows.Forms.Label labelLoadCertFile;
        private AeroWizard.WizardPage wizpgInstall;
        private AeroWizard.WizardPage wizpgUpload;
        private CommonLib.WatermarkTextBox textBoxCountry;
        private CommonLib.WatermarkTextBox textBoxOrganizationUnit;
        private CommonLib.WatermarkTextBox textBoxOrganization;
        private CommonLib.WatermarkTextBox textBoxCommonName;
        private System.Windows.Forms.Label labelSaveKeyFileStatus;
        private System.Windows.Forms.Label labelSaveCertFileStatus;
        private System.Windows.Forms.Label labelLoadKeyFileStatus;
        private System.Windows.Forms.Label labelLoadCertFileStatus;
        private System.Windows.Forms.Label labelReset;
        private System.Windows.Forms.CheckBox checkBoxReset;
        private System.Windows.Forms.ProgressBar progressBarInstall;
        private System.Windows.Forms.Label labelUploadResult;
        private System.Windows.Forms.Label labelUploadStatus;
        private System.Windows.Forms.Label labelSaveResult;
        private System.Windows.Forms.Label labelSaveStatus;
        private System.Windows.Forms.PictureBox pictureBoxUploadResult;
        private System.Windows.Forms.PictureBox pictureBoxSaveResult;
        private AeroWizard.WizardPage wizpgClientCA;
        private System.Windows.Forms.Label labelClientCertFileStatus;
        private System.Windows.Forms.Button buttonClientCertFile;
        private System.Windows.Forms.TextBox textBoxClientCertFile;
        private System.Windows.Forms.Label labelClientCertFile;
        private System.Windows.Forms.RadioButton radioButtonOtherClientCA;
        private System.Windows.Forms.RadioButton radioButtonSelectedClientCA;
        private System.Windows.Forms.RadioButton radioButtonNoClientCA;
        private System.Windows.Forms.Label labelDummy;
        private AeroWizard.WizardPage wizpgBatch;
        private System.Windows.Forms.Label labelSaveBatchFileStatus;
        private System.Windows.Forms.Button buttonSaveBatchFile;
        private System.Windows.Forms.TextBox textBoxSaveBatchFile;
        private System.Windows.Forms.Label labelSaveBatchFile;
        private System.Windows.Forms.Label labelCreateBatch;
        private System.Windows.Forms.CheckBox checkBoxSilent;
        private System.Windows.Forms.Label labelBatchResult;
        private System.Windows.Forms.PictureBox pictureBoxBatchResult;
        private System.Windows.Forms.Label labelBatchStatus;
        private System.Windows.Forms.CheckBox checkBoxRepeat;
        private System.Windows.Forms.ToolTip toolTipInfo;
    }
}
