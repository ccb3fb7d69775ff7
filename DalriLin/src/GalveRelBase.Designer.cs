namespace DalriLin
{
    partial class GalveRelBase
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GalveRelBase));
            this.wizardCtrl = new AeroWizard.WizardControl();
            this.wizpgTask = new AeroWizard.WizardPage();
            this.clTask = new CommonLib.CommandLink();
            this.wizpgLoad = new AeroWizard.WizardPage();
            this.labelInputFileStatus = new System.Windows.Forms.Label();
            this.pictureBoxInputFileStatus = new System.Windows.Forms.PictureBox();
            this.tblInputFileInformation = new System.Windows.Forms.TableLayoutPanel();
            this.labelInputFilePropValue6 = new CommonLib.GrowLabel();
            this.labelInputFilePropName6 = new System.Windows.Forms.Label();
            this.labelInputFilePropValue5 = new CommonLib.GrowLabel();
            this.labelInputFilePropName5 = new System.Windows.Forms.Label();
            this.labelInputFilePropValue4 = new CommonLib.GrowLabel();
            this.labelInputFilePropName4 = new System.Windows.Forms.Label();
            this.labelInputFilePropValue3 = new CommonLib.GrowLabel();
            this.labelInputFilePropName3 = new System.Windows.Forms.Label();
            this.labelInputFilePropValue2 = new CommonLib.GrowLabel();
            this.labelInputFilePropName2 = new System.Windows.Forms.Label();
            this.labelInputFileDesc = new CommonLib.GrowLabel();
            this.labelInputFilePropName1 = new System.Windows.Forms.Label();
            this.labelInputFilePropValue1 = new CommonLib.GrowLabel();
            this.labelLoadPathStatus = new System.Windows.Forms.Label();
            this.buttonLoadPath = new System.Windows.Forms.Button();
            this.textBoxLoadPath = new System.Windows.Forms.TextBox();
            this.labelLoadPath = new System.Windows.Forms.Label();
            this.wizpgSave = new AeroWizard.WizardPage();
            this.labelSaveResult = new System.Windows.Forms.Label();
            this.pictureBoxSaveResult = new System.Windows.Forms.PictureBox();
            this.labelSaveStatus = new System.Windows.Forms.Label();
            this.labelSavePathStatus = new System.Windows.Forms.Label();
            this.buttonSavePath = new System.Windows.Forms.Button();
            this.textBoxSavePath = new System.Windows.Forms.TextBox();
            this.labelSavePath = new System.Windows.Forms.Label();
            this.wizpgExecute = new AeroWizard.WizardPage();
            this.checkBoxRepeat = new System.Windows.Forms.CheckBox();
            this.labelTaskResult = new System.Windows.Forms.Label();
            this.pictureBoxTaskResult = new System.Windows.Forms.PictureBox();
            this.labelTaskStatus = new System.Windows.Forms.Label();
            this.progressTask = new System.Windows.Forms.ProgressBar();
            this.wizpgBatch = new AeroWizard.WizardPage();
            this.labelBatchResult = new System.Windows.Forms.Label();
            this.pictureBoxBatchResult = new System.Windows.Forms.PictureBox();
            this.labelBatchStatus = new System.Windows.Forms.Label();
            this.checkBoxSilent = new System.Windows.Forms.CheckBox();
            this.labelBatchFileStatus = new System.Windows.Forms.Label();
            this.buttonBatchFile = new System.Windows.Forms.Button();
            this.textBoxBatchFile = new System.Windows.Forms.TextBox();
            this.labelBatchFile = new System.Windows.Forms.Label();
            this.labelCreateBatch = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.wizardCtrl)).BeginInit();
            this.wizpgTask.SuspendLayout();
            this.wizpgLoad.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxInputFileStatus)).BeginInit();
            this.tblInputFileInformation.SuspendLayout();
            this.wizpgSave.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSaveResult)).BeginInit();
            this.wizpgExecute.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTaskResult)).BeginInit();
            this.wizpgBatch.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBatchResult)).BeginInit();
            this.SuspendLayout();
            // 
            // wizardCtrl
            // 
            this.wizardCtrl.BackColor = System.Drawing.Color.White;
            this.wizardCtrl.ClassicStyle = AeroWizard.WizardClassicStyle.Automatic;
            this.wizardCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardCtrl.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.wizardCtrl.Location = new System.Drawing.Point(0, 0);
            this.wizardCtrl.Name = "wizardCtrl";
            this.wizardCtrl.Pages.Add(this.wizpgTask);
            this.wizardCtrl.Pages.Add(this.wizpgLoad);
            this.wizardCtrl.Pages.Add(this.wizpgSave);
            this.wizardCtrl.Pages.Add(this.wizpgExecute);
            this.wizardCtrl.Pages.Add(this.wizpgBatch);
            this.wizardCtrl.Size = new System.Drawing.Size(559, 473);
            this.wizardCtrl.SuppressParentFormCaptionSync = true;
            this.wizardCtrl.SuppressParentFormIconSync = true;
            this.wizardCtrl.TabIndex = 0;
            this.wizardCtrl.TitleIcon = ((System.Drawing.Icon)(resources.GetObject("wizardCtrl.TitleIcon")));
            // 
            // wizpgTask
            // 
            this.wizpgTask.AllowBack = false;
            this.wizpgTask.AllowNext = false;
            this.wizpgTask.Controls.Add(this.clTask);
            this.wizpgTask.Name = "wizpgTask";
            this.wizpgTask.ShowNext = false;
            this.wizpgTask.Size = new System.Drawing.Size(512, 319);
            this.wizpgTask.TabIndex = 0;
            this.wizpgTask.Text = "Select Task";
            this.wizpgTask.Initialize += new System.EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizpgTask_Initialize);
            // 
            // clTask
            // 
            this.clTask.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.clTask.Location = new System.Drawing.Point(3, 3);
            this.clTask.Name = "clTask";
            this.clTask.NoteText = "";
            this.clTask.Size = new System.Drawing.Size(489, 75);
            this.clTask.TabIndex = 0;
            this.clTask.Text = "Task #1";
            this.clTask.UseVisualStyleBackColor = true;
            this.clTask.Click += new System.EventHandler(this.clTask_Click);
            // 
            // wizpgLoad
            // 
            this.wizpgLoad.Controls.Add(this.labelInputFileStatus);
            this.wizpgLoad.Controls.Add(this.pictureBoxInputFileStatus);
            this.wizpgLoad.Controls.Add(this.tblInputFileInformation);
            this.wizpgLoad.Controls.Add(this.labelLoadPathStatus);
            this.wizpgLoad.Controls.Add(this.buttonLoadPath);
            this.wizpgLoad.Controls.Add(this.textBoxLoadPath);
            this.wizpgLoad.Controls.Add(this.labelLoadPath);
            this.wizpgLoad.Name = "wizpgLoad";
            this.wizpgLoad.Size = new System.Drawing.Size(512, 319);
            this.wizpgLoad.TabIndex = 1;
            this.wizpgLoad.Text = "Select File";
            this.wizpgLoad.Commit += new System.EventHandler<AeroWizard.WizardPageConfirmEventArgs>(this.wizpgLoad_Commit);
            this.wizpgLoad.Initialize += new System.EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizpgLoad_Initialize);
            this.wizpgLoad.Rollback += new System.EventHandler<AeroWizard.WizardPageConfirmEventArgs>(this.wizpgLoad_Rollback);
            // 
            // labelInputFileStatus
            // 
            this.labelInputFileStatus.Location = new System.Drawing.Point(41, 245);
            this.labelInputFileStatus.Name = "labelInputFileStatus";
            this.labelInputFileStatus.Size = new System.Drawing.Size(451, 68);
            this.labelInputFileStatus.TabIndex = 6;
            this.labelInputFileStatus.Text = "*InputFileStatus*";
            // 
            // pictureBoxInputFileStatus
            // 
            this.pictureBoxInputFileStatus.Location = new System.Drawing.Point(3, 245);
            this.pictureBoxInputFileStatus.Name = "pictureBoxInputFileStatus";
            this.pictureBoxInputFileStatus.Size = new System.Drawing.Size(32, 32);
            this.pictureBoxInputFileStatus.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxInputFileStatus.TabIndex = 5;
            this.pictureBoxInputFileStatus.TabStop = false;
            // 
            // tblInputFileInformation
            // 
            this.tblInputFileInformation.ColumnCount = 2;
            this.tblInputFileInformation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblInputFileInformation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblInputFileInformation.Controls.Add(this.labelInputFilePropValue6, 1, 6);
            this.tblInputFileInformation.Controls.Add(this.labelInputFilePropName6, 0, 6);
            this.tblInputFileInformation.Controls.Add(this.labelInputFilePropValue5, 1, 5);
            this.tblInputFileInformation.Controls.Add(this.labelInputFilePropName5, 0, 5);
            this.tblInputFileInformation.Controls.Add(this.labelInputFilePropValue4, 1, 4);
            this.tblInputFileInformation.Controls.Add(this.labelInputFilePropName4, 0, 4);
            this.tblInputFileInformation.Controls.Add(this.labelInputFilePropValue3, 1, 3);
            this.tblInputFileInformation.Controls.Add(this.labelInputFilePropName3, 0, 3);
            this.tblInputFileInformation.Controls.Add(this.labelInputFilePropValue2, 1, 2);
            this.tblInputFileInformation.Controls.Add(this.labelInputFilePropName2, 0, 2);
            this.tblInputFileInformation.Controls.Add(this.labelInputFileDesc, 0, 0);
            this.tblInputFileInformation.Controls.Add(this.labelInputFilePropName1, 0, 1);
            this.tblInputFileInformation.Controls.Add(this.labelInputFilePropValue1, 1, 1);
            this.tblInputFileInformation.Location = new System.Drawing.Point(3, 84);
            this.tblInputFileInformation.Name = "tblInputFileInformation";
            this.tblInputFileInformation.RowCount = 7;
            this.tblInputFileInformation.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblInputFileInformation.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblInputFileInformation.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblInputFileInformation.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblInputFileInformation.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblInputFileInformation.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblInputFileInformation.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblInputFileInformation.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tblInputFileInformation.Size = new System.Drawing.Size(489, 155);
            this.tblInputFileInformation.TabIndex = 4;
            // 
            // labelInputFilePropValue6
            // 
            this.labelInputFilePropValue6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInputFilePropValue6.Location = new System.Drawing.Point(113, 107);
            this.labelInputFilePropValue6.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.labelInputFilePropValue6.Name = "labelInputFilePropValue6";
            this.labelInputFilePropValue6.Size = new System.Drawing.Size(377, 15);
            this.labelInputFilePropValue6.TabIndex = 12;
            this.labelInputFilePropValue6.Text = "*InputFilePropValue #6*";
            // 
            // labelInputFilePropName6
            // 
            this.labelInputFilePropName6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInputFilePropName6.AutoSize = true;
            this.labelInputFilePropName6.Location = new System.Drawing.Point(3, 107);
            this.labelInputFilePropName6.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.labelInputFilePropName6.Name = "labelInputFilePropName6";
            this.labelInputFilePropName6.Size = new System.Drawing.Size(104, 15);
            this.labelInputFilePropName6.TabIndex = 11;
            this.labelInputFilePropName6.Text = "*InputFileProp #6*";
            // 
            // labelInputFilePropValue5
            // 
            this.labelInputFilePropValue5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInputFilePropValue5.Location = new System.Drawing.Point(113, 90);
            this.labelInputFilePropValue5.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.labelInputFilePropValue5.Name = "labelInputFilePropValue5";
            this.labelInputFilePropValue5.Size = new System.Drawing.Size(377, 15);
            this.labelInputFilePropValue5.TabIndex = 10;
            this.labelInputFilePropValue5.Text = "*InputFilePropValue #5*";
            // 
            // labelInputFilePropName5
            // 
            this.labelInputFilePropName5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInputFilePropName5.AutoSize = true;
            this.labelInputFilePropName5.Location = new System.Drawing.Point(3, 90);
            this.labelInputFilePropName5.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.labelInputFilePropName5.Name = "labelInputFilePropName5";
            this.labelInputFilePropName5.Size = new System.Drawing.Size(104, 15);
            this.labelInputFilePropName5.TabIndex = 9;
            this.labelInputFilePropName5.Text = "*InputFileProp #5*";
            // 
            // labelInputFilePropValue4
            // 
            this.labelInputFilePropValue4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInputFilePropValue4.Location = new System.Drawing.Point(113, 73);
            this.labelInputFilePropValue4.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.labelInputFilePropValue4.Name = "labelInputFilePropValue4";
            this.labelInputFilePropValue4.Size = new System.Drawing.Size(377, 15);
            this.labelInputFilePropValue4.TabIndex = 8;
            this.labelInputFilePropValue4.Text = "*InputFilePropValue #4*";
            // 
            // labelInputFilePropName4
            // 
            this.labelInputFilePropName4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInputFilePropName4.AutoSize = true;
            this.labelInputFilePropName4.Location = new System.Drawing.Point(3, 73);
            this.labelInputFilePropName4.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.labelInputFilePropName4.Name = "labelInputFilePropName4";
            this.labelInputFilePropName4.Size = new System.Drawing.Size(104, 15);
            this.labelInputFilePropName4.TabIndex = 7;
            this.labelInputFilePropName4.Text = "*InputFileProp #4*";
            // 
            // labelInputFilePropValue3
            // 
            this.labelInputFilePropValue3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInputFilePropValue3.Location = new System.Drawing.Point(113, 56);
            this.labelInputFilePropValue3.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.labelInputFilePropValue3.Name = "labelInputFilePropValue3";
            this.labelInputFilePropValue3.Size = new System.Drawing.Size(377, 15);
            this.labelInputFilePropValue3.TabIndex = 6;
            this.labelInputFilePropValue3.Text = "*InputFilePropValue #3*";
            // 
            // labelInputFilePropName3
            // 
            this.labelInputFilePropName3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInputFilePropName3.AutoSize = true;
            this.labelInputFilePropName3.Location = new System.Drawing.Point(3, 56);
            this.labelInputFilePropName3.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.labelInputFilePropName3.Name = "labelInputFilePropName3";
            this.labelInputFilePropName3.Size = new System.Drawing.Size(104, 15);
            this.labelInputFilePropName3.TabIndex = 5;
            this.labelInputFilePropName3.Text = "*InputFileProp #3*";
            // 
            // labelInputFilePropValue2
            // 
            this.labelInputFilePropValue2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInputFilePropValue2.Location = new System.Drawing.Point(113, 39);
            this.labelInputFilePropValue2.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.labelInputFilePropValue2.Name = "labelInputFilePropValue2";
            this.labelInputFilePropValue2.Size = new System.Drawing.Size(377, 15);
            this.labelInputFilePropValue2.TabIndex = 4;
            this.labelInputFilePropValue2.Text = "*InputFilePropValue #2*";
            // 
            // labelInputFilePropName2
            // 
            this.labelInputFilePropName2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInputFilePropName2.AutoSize = true;
            this.labelInputFilePropName2.Location = new System.Drawing.Point(3, 39);
            this.labelInputFilePropName2.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.labelInputFilePropName2.Name = "labelInputFilePropName2";
            this.labelInputFilePropName2.Size = new System.Drawing.Size(104, 15);
            this.labelInputFilePropName2.TabIndex = 3;
            this.labelInputFilePropName2.Text = "*InputFileProp #2*";
            // 
            // labelInputFileDesc
            // 
            this.labelInputFileDesc.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tblInputFileInformation.SetColumnSpan(this.labelInputFileDesc, 2);
            this.labelInputFileDesc.Location = new System.Drawing.Point(3, 3);
            this.labelInputFileDesc.Margin = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.labelInputFileDesc.Name = "labelInputFileDesc";
            this.labelInputFileDesc.Size = new System.Drawing.Size(487, 15);
            this.labelInputFileDesc.TabIndex = 0;
            this.labelInputFileDesc.Text = "*InputFileDesc*";
            // 
            // labelInputFilePropName1
            // 
            this.labelInputFilePropName1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInputFilePropName1.AutoSize = true;
            this.labelInputFilePropName1.Location = new System.Drawing.Point(3, 22);
            this.labelInputFilePropName1.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.labelInputFilePropName1.Name = "labelInputFilePropName1";
            this.labelInputFilePropName1.Size = new System.Drawing.Size(104, 15);
            this.labelInputFilePropName1.TabIndex = 1;
            this.labelInputFilePropName1.Text = "*InputFileProp #1*";
            // 
            // labelInputFilePropValue1
            // 
            this.labelInputFilePropValue1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInputFilePropValue1.Location = new System.Drawing.Point(113, 22);
            this.labelInputFilePropValue1.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.labelInputFilePropValue1.Name = "labelInputFilePropValue1";
            this.labelInputFilePropValue1.Size = new System.Drawing.Size(377, 15);
            this.labelInputFilePropValue1.TabIndex = 2;
            this.labelInputFilePropValue1.Text = "*InputFilePropValue #1*";
            // 
            // labelLoadPathStatus
            // 
            this.labelLoadPathStatus.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.World);
            this.labelLoadPathStatus.Location = new System.Drawing.Point(481, 26);
            this.labelLoadPathStatus.Name = "labelLoadPathStatus";
            this.labelLoadPathStatus.Size = new System.Drawing.Size(11, 19);
            this.labelLoadPathStatus.TabIndex = 3;
            this.labelLoadPathStatus.Text = "!";
            // 
            // buttonLoadPath
            // 
            this.buttonLoadPath.Location = new System.Drawing.Point(450, 23);
            this.buttonLoadPath.Name = "buttonLoadPath";
            this.buttonLoadPath.Size = new System.Drawing.Size(25, 23);
            this.buttonLoadPath.TabIndex = 2;
            this.buttonLoadPath.Text = "...";
            this.buttonLoadPath.UseVisualStyleBackColor = true;
            this.buttonLoadPath.Click += new System.EventHandler(this.buttonLoadPath_Click);
            // 
            // textBoxLoadPath
            // 
            this.textBoxLoadPath.Location = new System.Drawing.Point(3, 23);
            this.textBoxLoadPath.Name = "textBoxLoadPath";
            this.textBoxLoadPath.Size = new System.Drawing.Size(447, 23);
            this.textBoxLoadPath.TabIndex = 1;
            this.textBoxLoadPath.TextChanged += new System.EventHandler(this.textBoxLoadPath_TextChanged);
            // 
            // labelLoadPath
            // 
            this.labelLoadPath.Location = new System.Drawing.Point(3, 4);
            this.labelLoadPath.Name = "labelLoadPath";
            this.labelLoadPath.Size = new System.Drawing.Size(489, 16);
            this.labelLoadPath.TabIndex = 0;
            this.labelLoadPath.Text = "&Path to file:";
            // 
            // wizpgSave
            // 
            this.wizpgSave.Controls.Add(this.labelSaveResult);
            this.wizpgSave.Controls.Add(this.pictureBoxSaveResult);
            this.wizpgSave.Controls.Add(this.labelSaveStatus);
            this.wizpgSave.Controls.Add(this.labelSavePathStatus);
            this.wizpgSave.Controls.Add(this.buttonSavePath);
            this.wizpgSave.Controls.Add(this.textBoxSavePath);
            this.wizpgSave.Controls.Add(this.labelSavePath);
            this.wizpgSave.IsFinishPage = true;
            this.wizpgSave.Name = "wizpgSave";
            this.wizpgSave.Size = new System.Drawing.Size(512, 319);
            this.wizpgSave.TabIndex = 2;
            this.wizpgSave.Text = "Select Save Location";
            this.wizpgSave.Commit += new System.EventHandler<AeroWizard.WizardPageConfirmEventArgs>(this.wizpgSave_Commit);
            this.wizpgSave.Initialize += new System.EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizpgSave_Initialize);
            this.wizpgSave.Rollback += new System.EventHandler<AeroWizard.WizardPageConfirmEventArgs>(this.wizpgSave_Rollback);
            // 
            // labelSaveResult
            // 
            this.labelSaveResult.Location = new System.Drawing.Point(41, 95);
            this.labelSaveResult.Name = "labelSaveResult";
            this.labelSaveResult.Size = new System.Drawing.Size(451, 195);
            this.labelSaveResult.TabIndex = 6;
            this.labelSaveResult.Text = "*SaveResult*";
            // 
            // pictureBoxSaveResult
            // 
            this.pictureBoxSaveResult.Location = new System.Drawing.Point(3, 95);
            this.pictureBoxSaveResult.Name = "pictureBoxSaveResult";
            this.pictureBoxSaveResult.Size = new System.Drawing.Size(32, 32);
            this.pictureBoxSaveResult.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxSaveResult.TabIndex = 5;
            this.pictureBoxSaveResult.TabStop = false;
            // 
            // labelSaveStatus
            // 
            this.labelSaveStatus.Location = new System.Drawing.Point(37, 57);
            this.labelSaveStatus.Name = "labelSaveStatus";
            this.labelSaveStatus.Size = new System.Drawing.Size(438, 19);
            this.labelSaveStatus.TabIndex = 4;
            this.labelSaveStatus.Text = "*SaveStatus*";
            this.labelSaveStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labelSavePathStatus
            // 
            this.labelSavePathStatus.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.World);
            this.labelSavePathStatus.Location = new System.Drawing.Point(481, 26);
            this.labelSavePathStatus.Name = "labelSavePathStatus";
            this.labelSavePathStatus.Size = new System.Drawing.Size(11, 19);
            this.labelSavePathStatus.TabIndex = 3;
            this.labelSavePathStatus.Text = "!";
            // 
            // buttonSavePath
            // 
            this.buttonSavePath.Location = new System.Drawing.Point(450, 23);
            this.buttonSavePath.Name = "buttonSavePath";
            this.buttonSavePath.Size = new System.Drawing.Size(25, 23);
            this.buttonSavePath.TabIndex = 2;
            this.buttonSavePath.Text = "...";
            this.buttonSavePath.UseVisualStyleBackColor = true;
            this.buttonSavePath.Click += new System.EventHandler(this.buttonSavePath_Click);
            // 
            // textBoxSavePath
            // 
            this.textBoxSavePath.Location = new System.Drawing.Point(3, 23);
            this.textBoxSavePath.Name = "textBoxSavePath";
            this.textBoxSavePath.Size = new System.Drawing.Size(447, 23);
            this.textBoxSavePath.TabIndex = 1;
            this.textBoxSavePath.TextChanged += new System.EventHandler(this.textBoxSavePath_TextChanged);
            // 
            // labelSavePath
            // 
            this.labelSavePath.Location = new System.Drawing.Point(3, 4);
            this.labelSavePath.Name = "labelSavePath";
            this.labelSavePath.Size = new System.Drawing.Size(489, 16);
            this.labelSavePath.TabIndex = 0;
            this.labelSavePath.Text = "&Path to file:";
            // 
            // wizpgExecute
            // 
            this.wizpgExecute.AllowBack = false;
            this.wizpgExecute.AllowCancel = false;
            this.wizpgExecute.AllowNext = false;
            this.wizpgExecute.Controls.Add(this.checkBoxRepeat);
            this.wizpgExecute.Controls.Add(this.labelTaskResult);
            this.wizpgExecute.Controls.Add(this.pictureBoxTaskResult);
            this.wizpgExecute.Controls.Add(this.labelTaskStatus);
            this.wizpgExecute.Controls.Add(this.progressTask);
            this.wizpgExecute.IsFinishPage = true;
            this.wizpgExecute.Name = "wizpgExecute";
            this.wizpgExecute.ShowCancel = false;
            this.wizpgExecute.Size = new System.Drawing.Size(512, 319);
            this.wizpgExecute.TabIndex = 3;
            this.wizpgExecute.Text = "Running Task...";
            this.wizpgExecute.Commit += new System.EventHandler<AeroWizard.WizardPageConfirmEventArgs>(this.wizpgExecute_Commit);
            this.wizpgExecute.Initialize += new System.EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizpgExecute_Initialize);
            // 
            // checkBoxRepeat
            // 
            this.checkBoxRepeat.Location = new System.Drawing.Point(3, 293);
            this.checkBoxRepeat.Name = "checkBoxRepeat";
            this.checkBoxRepeat.Size = new System.Drawing.Size(489, 19);
            this.checkBoxRepeat.TabIndex = 4;
            this.checkBoxRepeat.Text = "&Repeat task with the same settings";
            this.checkBoxRepeat.UseVisualStyleBackColor = true;
            // 
            // labelTaskResult
            // 
            this.labelTaskResult.Location = new System.Drawing.Point(41, 95);
            this.labelTaskResult.Name = "labelTaskResult";
            this.labelTaskResult.Size = new System.Drawing.Size(451, 195);
            this.labelTaskResult.TabIndex = 3;
            this.labelTaskResult.Text = "*TaskResult*";
            // 
            // pictureBoxTaskResult
            // 
            this.pictureBoxTaskResult.Location = new System.Drawing.Point(3, 95);
            this.pictureBoxTaskResult.Name = "pictureBoxTaskResult";
            this.pictureBoxTaskResult.Size = new System.Drawing.Size(32, 32);
            this.pictureBoxTaskResult.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxTaskResult.TabIndex = 2;
            this.pictureBoxTaskResult.TabStop = false;
            // 
            // labelTaskStatus
            // 
            this.labelTaskStatus.Location = new System.Drawing.Point(37, 57);
            this.labelTaskStatus.Name = "labelTaskStatus";
            this.labelTaskStatus.Size = new System.Drawing.Size(438, 19);
            this.labelTaskStatus.TabIndex = 1;
            this.labelTaskStatus.Text = "*TaskStatus*";
            this.labelTaskStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // progressTask
            // 
            this.progressTask.Location = new System.Drawing.Point(131, 31);
            this.progressTask.MarqueeAnimationSpeed = 20;
            this.progressTask.Name = "progressTask";
            this.progressTask.Size = new System.Drawing.Size(250, 20);
            this.progressTask.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressTask.TabIndex = 0;
            // 
            // wizpgBatch
            // 
            this.wizpgBatch.Controls.Add(this.labelBatchResult);
            this.wizpgBatch.Controls.Add(this.pictureBoxBatchResult);
            this.wizpgBatch.Controls.Add(this.labelBatchStatus);
            this.wizpgBatch.Controls.Add(this.checkBoxSilent);
            this.wizpgBatch.Controls.Add(this.labelBatchFileStatus);
            this.wizpgBatch.Controls.Add(this.buttonBatchFile);
            this.wizpgBatch.Controls.Add(this.textBoxBatchFile);
            this.wizpgBatch.Controls.Add(this.labelBatchFile);
            this.wizpgBatch.Controls.Add(this.labelCreateBatch);
            this.wizpgBatch.IsFinishPage = true;
            this.wizpgBatch.Name = "wizpgBatch";
            this.wizpgBatch.Size = new System.Drawing.Size(512, 319);
            this.wizpgBatch.TabIndex = 4;
            this.wizpgBatch.Text = "Create Task Batch File";
            this.wizpgBatch.Commit += new System.EventHandler<AeroWizard.WizardPageConfirmEventArgs>(this.wizpgBatch_Commit);
            this.wizpgBatch.Initialize += new System.EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizpgBatch_Initialize);
            this.wizpgBatch.Rollback += new System.EventHandler<AeroWizard.WizardPageConfirmEventArgs>(this.wizpgBatch_Rollback);
            // 
            // labelBatchResult
            // 
            this.labelBatchResult.Location = new System.Drawing.Point(41, 163);
            this.labelBatchResult.Name = "labelBatchResult";
            this.labelBatchResult.Size = new System.Drawing.Size(451, 150);
            this.labelBatchResult.TabIndex = 8;
            this.labelBatchResult.Text = "*BatchResult*";
            // 
            // pictureBoxBatchResult
            // 
            this.pictureBoxBatchResult.Location = new System.Drawing.Point(3, 163);
            this.pictureBoxBatchResult.Name = "pictureBoxBatchResult";
            this.pictureBoxBatchResult.Size = new System.Drawing.Size(32, 32);
            this.pictureBoxBatchResult.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxBatchResult.TabIndex = 7;
            this.pictureBoxBatchResult.TabStop = false;
            // 
            // labelBatchStatus
            // 
            this.labelBatchStatus.Location = new System.Drawing.Point(37, 135);
            this.labelBatchStatus.Name = "labelBatchStatus";
            this.labelBatchStatus.Size = new System.Drawing.Size(438, 19);
            this.labelBatchStatus.TabIndex = 6;
            this.labelBatchStatus.Text = "*BatchStatus*";
            this.labelBatchStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // checkBoxSilent
            // 
            this.checkBoxSilent.Location = new System.Drawing.Point(3, 102);
            this.checkBoxSilent.Name = "checkBoxSilent";
            this.checkBoxSilent.Size = new System.Drawing.Size(489, 19);
            this.checkBoxSilent.TabIndex = 5;
            this.checkBoxSilent.Text = "&Run batch command silently";
            this.checkBoxSilent.UseVisualStyleBackColor = true;
            // 
            // labelBatchFileStatus
            // 
            this.labelBatchFileStatus.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.World);
            this.labelBatchFileStatus.Location = new System.Drawing.Point(481, 75);
            this.labelBatchFileStatus.Name = "labelBatchFileStatus";
            this.labelBatchFileStatus.Size = new System.Drawing.Size(11, 19);
            this.labelBatchFileStatus.TabIndex = 4;
            this.labelBatchFileStatus.Text = "!";
            // 
            // buttonBatchFile
            // 
            this.buttonBatchFile.Location = new System.Drawing.Point(450, 72);
            this.buttonBatchFile.Name = "buttonBatchFile";
            this.buttonBatchFile.Size = new System.Drawing.Size(25, 23);
            this.buttonBatchFile.TabIndex = 3;
            this.buttonBatchFile.Text = "...";
            this.buttonBatchFile.UseVisualStyleBackColor = true;
            this.buttonBatchFile.Click += new System.EventHandler(this.buttonBatchFile_Click);
            // 
            // textBoxBatchFile
            // 
            this.textBoxBatchFile.Location = new System.Drawing.Point(3, 72);
            this.textBoxBatchFile.Name = "textBoxBatchFile";
            this.textBoxBatchFile.Size = new System.Drawing.Size(447, 23);
            this.textBoxBatchFile.TabIndex = 2;
            this.textBoxBatchFile.TextChanged += new System.EventHandler(this.textBoxBatchFile_TextChanged);
            // 
            // labelBatchFile
            // 
            this.labelBatchFile.Location = new System.Drawing.Point(3, 53);
            this.labelBatchFile.Name = "labelBatchFile";
            this.labelBatchFile.Size = new System.Drawing.Size(489, 16);
            this.labelBatchFile.TabIndex = 1;
            this.labelBatchFile.Text = "Path to &batch file:";
            // 
            // labelCreateBatch
            // 
            this.labelCreateBatch.Location = new System.Drawing.Point(3, 4);
            this.labelCreateBatch.Name = "labelCreateBatch";
            this.labelCreateBatch.Size = new System.Drawing.Size(489, 45);
            this.labelCreateBatch.TabIndex = 0;
            this.labelCreateBatch.Text = "The wizard will create a batch file which will run the {0} with your currently se" +
    "lected settings.";
            // 
            // GalveRelBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(559, 473);
            this.Controls.Add(this.wizardCtrl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "GalveRelBase";
            ((System.ComponentModel.ISupportInitialize)(this.wizardCtrl)).EndInit();
            this.wizpgTask.ResumeLayout(false);
            this.wizpgLoad.ResumeLayout(false);
            this.wizpgLoad.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxInputFileStatus)).EndInit();
            this.tblInputFileInformation.ResumeLayout(false);
            this.tblInputFileInformation.PerformLayout();
            this.wizpgSave.ResumeLayout(false);
            this.wizpgSave.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSaveResult)).EndInit();
            this.wizpgExecute.ResumeLayout(false);
            this.wizpgExecute.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTaskResult)).EndInit();
            this.wizpgBatch.ResumeLayout(false);
            this.wizpgBatch.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBatchResult)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        protected AeroWizard.WizardControl wizardCtrl;
        protected AeroWizard.WizardPage wizpgTask;
        protected CommonLib.CommandLink clTask;
        protected AeroWizard.WizardPage wizpgExecute;
        protected System.Windows.Forms.ProgressBar progressTask;
        protected System.Windows.Forms.Label labelTaskStatus;
        protected System.Windows.Forms.PictureBox pictureBoxTaskResult;
        protected System.Windows.Forms.Label labelTaskResult;
        protected System.Windows.Forms.Label labelBatchFileStatus;
        protected System.Windows.Forms.Button buttonBatchFile;
        protected System.Windows.Forms.TextBox textBoxBatchFile;
        protected AeroWizard.WizardPage wizpgBatch;
        protected System.Windows.Forms.Label labelBatchResult;
        protected System.Windows.Forms.PictureBox pictureBoxBatchResult;
        protected System.Windows.Forms.Label labelBatchStatus;
        protected System.Windows.Forms.Label labelCreateBatch;
        protected System.Windows.Forms.Label labelBatchFile;
        protected System.Windows.Forms.CheckBox checkBoxRepeat;
        protected System.Windows.Forms.CheckBox checkBoxSilent;
        protected AeroWizard.WizardPage wizpgLoad;
        protected System.Windows.Forms.Label labelLoadPathStatus;
        protected System.Windows.Forms.Button buttonLoadPath;
        protected System.Windows.Forms.TextBox textBoxLoadPath;
        protected System.Windows.Forms.Label labelLoadPath;
        protected System.Windows.Forms.TableLayoutPanel tblInputFileInformation;
        protected CommonLib.GrowLabel labelInputFileDesc;
        protected System.Windows.Forms.Label labelInputFilePropName1;
        protected CommonLib.GrowLabel labelInputFilePropValue1;
        protected System.Windows.Forms.Label labelInputFilePropName2;
        protected CommonLib.GrowLabel labelInputFilePropValue2;
        protected System.Windows.Forms.PictureBox pictureBoxInputFileStatus;
        protected System.Windows.Forms.Label labelInputFileStatus;
        protected CommonLib.GrowLabel labelInputFilePropValue6;
        protected System.Windows.Forms.Label labelInputFilePropName6;
        protected CommonLib.GrowLabel labelInputFilePropValue5;
        protected System.Windows.Forms.Label labelInputFilePropName5;
        protected CommonLib.GrowLabel labelInputFilePropValue4;
        protected System.Windows.Forms.Label labelInputFilePropName4;
        protected CommonLib.GrowLabel labelInputFilePropValue3;
        protected System.Windows.Forms.Label labelInputFilePropName3;
        protected AeroWizard.WizardPage wizpgSave;
        protected System.Windows.Forms.Label labelSavePathStatus;
        protected System.Windows.Forms.Button buttonSavePath;
        protected System.Windows.Forms.TextBox textBoxSavePath;
        protected System.Windows.Forms.Label labelSavePath;
        protected System.Windows.Forms.Label labelSaveResult;
        protected System.Windows.Forms.PictureBox pictureBoxSaveResult;
        protected System.Windows.Forms.Label labelSaveStatus;
    }
}
