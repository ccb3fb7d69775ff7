using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AeroWizard;
using CommonLib;

namespace DalriLin
{
    // The wizard's LoadPath page.
    partial class GalveRelBase
    {
        /// <summary>The header displayed over the LoadPath page.</summary>
        [Category("Wizard Pages")]
        public string LoadPathTitle
        {
            get => _loadPathTitle;
            // As with the other titles, assigning null restores the localized default.
            set { _loadPathTitle = value; wizpgLoad.Text = GetLoadPathTitle(); }
        }
        private string _loadPathTitle;
        /// <summary>Gets load file page title.</summary>
        /// <returns>The value of <see cref="LoadPathTitle"/> if not null; otherwise, it returns the default value.</returns>
        public string GetLoadPathTitle()
            => LoadPathTitle ?? Localization.GetLoadFilePageTitle(Culture);

        /// <summary>True to load from a folder; otherwise, false to load a single file.</summary>
        [Category("Wizard Pages")]
        public bool LoadFromFolder
        {
            get => _loadFromFolder;
            // The path label follows the mode at once; wizpgLoad_Initialize sets it again on each
            // entry.
            set { _loadFromFolder = value; labelLoadPath.Text = LoadFromFolder ? Localization.GetFolderPagePath(Culture) : Localization.GetFilePagePath(Culture); }
        }
        private bool _loadFromFolder;

        /// <summary>Gets input file to load.</summary>
        /// <returns>The value of <see cref="textBoxLoadPath"/> Tag if it's a valid file, null if it's not.</returns>
        public IFile InputFile => textBoxLoadPath.Tag as IFile;
        /// <summary>Gets path to input file.</summary>
        /// <returns>The value of <see cref="textBoxLoadPath"/> Tag's path, if not null or empty; otherwise, <see cref="WizardSettings.InputPath"/>.</returns>
        public string InputFilePath
        {
            get
            {
                // InputFile is set only by wizpgLoad_Commit and cleared on Back. Before the page
                // is committed, this falls through to the default path.
                if (!string.IsNullOrEmpty(InputFile?.Path)) return InputFile.Path;
                // Requires Defaults to be non-null whenever no file has been committed.
                return Defaults.InputPath;
            }
        }

        /// <summary>Gets the load file filter.</summary>
        /// <param name="defaultExt">The extension to be used by the dialog if no extension is specified.</param>
        protected virtual string GetInputFileFilter(out string defaultExt)
        {
            // Base behaviour is the shared localized filter with no default extension. Subclasses
            // override both together.
            defaultExt = null;
            return Localization.GetFileFilter(Culture);
        }

        /// <summary>Initialises specific behaviours for the wizard's LoadPath page.</summary>
        protected virtual void InitLoadPathPage()
        {
            // Set the next page.
            wizpgLoad.NextPage = RecordingMode ? wizpgBatch : wizpgExecute;
        }

        //
        // Events.
        //

        /// <summary>Initialises the wizard's LoadPath page.</summary>
        /// <param name="sender">The wizard page.</param>
        /// <param name="e">Event details.</param>
        protected virtual void wizpgLoad_Initialize(object sender, WizardPageInitEventArgs e)
        {
            // If in Designer mode, stop processing the event.
            if (DesignerMode) return;

            // Set the page title, and setup specific page behaviours.
            InitLoadPathPage();
            // InitLoadPathPage runs first, so NextPage is already set when AutoForwardPage reads
            // it below.
            wizpgLoad.Text = GetLoadPathTitle();
            labelLoadPath.Text = LoadFromFolder ? Localization.GetFolderPagePath(Culture) : Localization.GetFilePagePath(Culture);

            // Validate the current selection.
            ValidateLoadPage();

            // Forward to the next page if restarting.
            if (IsRestarting) AutoForwardPage(wizpgLoad);
        }

        /// <summary>Loads input from file.</summary>
        /// <param name="sender">The Load button.</param>
        /// <param name="e">Event details.</param>
        private void buttonLoadPath_Click(object sender, EventArgs e)
        {
            // Open a browse dialog.
            if (LoadFromFolder) BrowseFolder(textBoxLoadPath, Localization.GetLoadFilePageTitle(Culture));
            else BrowseFile(textBoxLoadPath, true, GetInputFileFilter(out string defaultExt), defaultExt);
        }

        /// <summary>Validates the input file.</summary>
        /// <param name="sender">The input file path textbox.</param>
        /// <param name="e">Event details.</param>
        private void textBoxLoadPath_TextChanged(object sender, EventArgs e)
        {
            // Validate the file.
            ValidateLoadPage();
        }

        /// <summary>Resets the file when Back is clicked</summary>
        /// <param name="sender">The wizard page.</param>
        /// <param name="e">Event details.</param>
        protected virtual void wizpgLoad_Rollback(object sender, WizardPageConfirmEventArgs e)
        {
            // Erase the existing file.
            textBoxLoadPath.Tag = null;
        }

        /// <summary>Stores useful information when Next is clicked.</summary>
        /// <param name="sender">The wizard page.</param>
        /// <param name="e">Event details.</param>
        protected virtual void wizpgLoad_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            // Store the file information.
            textBoxLoadPath.Tag = tblInputFileInformation.Tag;
        }

        /// <summary>Resets the LoadPath page to its default state.</summary>
        private void ResetLoadPage()
        {
            // Clear information about the file.
            textBoxLoadPath.Tag = null;
            // Pre-fill the path to the file to load.
            textBoxLoadPath.Text = Defaults?.InputPath ?? string.Empty;
        }

        /// <summary>Validates the LoadPath page.</summary>
        private void ValidateLoadPage()
        {
            // Validate page information.
            bool _allow = true;

            // Check the path.
            _allow &= UpdateStatusLabel(labelLoadPathStatus, LoadFromFolder ? ValidateInputFolder(textBoxLoadPath.Text) : ValidateInputFile(textBoxLoadPath.Text));

            // Allow this page to move forward if valid, or if recording.
            wizpgLoad.AllowNext = _allow || RecordingMode;
        }

        /// <summary>Validates the input file path, and reads information about the input file.</summary>
        /// <param name="path">The path to validate.</param>
        /// <returns>True if the path is valid; otherwise, false.</returns>
        protected bool ValidateInputFile(string path)
        {
            // Check that the file exists.
            if (!IsValidFile(path))
            {
                // A missing file hides the information table and clears the status. The
                // overridable check is therefore never called with a path that does not exist.
                SetFileInformation();
                // Clear the status message.
                SetInputFileStatus(null);
                return false;
            }

            // Check the file as appropriate.
            var _valid = ValidateInputFile(path, out var file);
            // Show extra information about the file.
            SetFileInformation(file);
            // The information is shown even for an invalid file, so the table can show what is
            // wrong. The table's Tag is what wizpgLoad_Commit stores.
            return _valid;
        }

        /// <summary>Validates the input folder path, and reads information about it.</summary>
        /// <param name="path">The path to validate.</param>
        /// <returns>True if the path is valid; otherwise, false.</returns>
        protected bool ValidateInputFolder(string path)
        {
            // Show no information about the file.
            SetFileInformation();
            // Clear the status message.
            SetInputFileStatus(null);
            // Check that the folder exists.
            return IsValidFolder(path);
        }

        /// <summary>Validates the input file.</summary>
        /// <param name="path">Path to the input file.</param>
        /// <param name="file">Information about the input file.</param>
        /// <returns>True if the file is valid; otherwise, false.</returns>
        protected virtual bool ValidateInputFile(string path, out IFile file)
        {
            // The base rejects every file; wizards that load files override this to read and
            // accept them.
            file = null;
            SetInputFileStatus(null);
            return false;
        }

        /// <summary>Sets file information for the LoadPath page.</summary>
        /// <param name="file">Information about the file.</param>
        protected void SetFileInformation(IFile file = null)
        {
            // Update the property list.
            tblInputFileInformation.Tag = file;

            // Unset (or hide) the properties of the file.
            if (file == null) tblInputFileInformation.Visible = false;
            else
            {
                // Set the file's description.
                labelInputFileDesc.Text = file.Description;
                // Set each property of the file.
                int i;
                // Row 0 holds the description, so properties fill rows 1 to RowCount - 1. With 7
                // rows, at most 6 properties are shown and the rest are dropped.
                for (i=0; i<file.Properties.Count && i<tblInputFileInformation.RowCount - 1; i++)
                    SetFilePropertyInformation(i+1, file.Properties[i]);
                // Clear any extra property slots.
                for (; i<tblInputFileInformation.RowCount - 1; i++) SetFilePropertyInformation(i+1);
                // Show the properties of the file.
                tblInputFileInformation.Visible = true;
            }
        }

        /// <summary>Sets file property information for one row for the LoadPath page.</summary>
        /// <param name="row">The row to set.</param>
        /// <param name="info">The property to show.</param>
        protected void SetFilePropertyInformation(int row, FileProperty info = null)
        {
            // Update the labels.
            if (info?.Valid == true)
            {
                // Column 0 holds the property name and column 1 its value. Every row from 1 up
                // needs a control in both cells.
                tblInputFileInformation.GetControlFromPosition(0, row).Text = info.Title;
                tblInputFileInformation.GetControlFromPosition(1, row).Text = info.Value;
            }
            else
            {
                // Invalid or absent properties blank the row instead of hiding it, so the table
                // keeps its layout.
                tblInputFileInformation.GetControlFromPosition(0, row).Text = string.Empty;
                tblInputFileInformation.GetControlFromPosition(1, row).Text = string.Empty;
            }
        }

        /// <summary>Sets the LoadPath page's file status control.</summary>
        /// <param name="message">An optional message to show.</param>
        protected void SetInputFileStatus(string message, MessageBoxIcon icon, StateImage.Size size = StateImage.Size.Medium)
            => SetInputFileStatus(message, StateImage.GetImage(icon, size));

        /// <summary>Sets the LoadPath page's file status control.</summary>
        /// <param name="image">The image to display.</param>
        /// <param name="message">An optional message to show.</param>
        protected void SetInputFileStatus(string message = null, Image image = null)
        {
            // Update the status icon.
            if (!ReferenceEquals(pictureBoxInputFileStatus.Image, image))
            {
                // Same ownership rule as the result images: a replaced image is disposed, and the
                // same instance is kept.
                pictureBoxInputFileStatus.Image?.Dispose();
                pictureBoxInputFileStatus.Image = image;
            }
            // Show (or hide) the status message.
            labelInputFileStatus.Text = message;
        }
    }
}
