using System.ComponentModel;
using System.Windows.Forms;
using AeroWizard;
using CommonLib;

namespace DalriLin
{
    // The wizard's SavePath page.
    partial class GalveRelBase
    {
        /// <summary>The header displayed over the SavePath page.</summary>
        [Category("Wizard Pages")]
        public string SavePathTitle
        {
            get => _savePathTitle;
            set { _savePathTitle = value; wizpgSave.Text = GetSavePathTitle(); }
        }
        private string _savePathTitle;
        /// <summary>Gets save file page title.</summary>
        /// <returns>The value of <see cref="SavePathTitle"/> if not null; otherwise, it returns the default value.</returns>
        public string GetSavePathTitle()
            => SavePathTitle ?? Localization.GetSavePageTitle(Culture);

        /// <summary>True to save to a folder; otherwise, false to save a single file.</summary>
        [Category("Wizard Pages")]
        public bool SaveToFolder
        {
            get => _saveToFolder;
            // As on the LoadPath page, the path label follows the mode at once.
            set { _saveToFolder = value; labelSavePath.Text = SaveToFolder ? Localization.GetFolderPagePath(Culture) : Localization.GetFilePagePath(Culture); }
        }
        private bool _saveToFolder;

        /// <summary>Gets path to output file.</summary>
        /// <returns>The value of <see cref="textBoxSavePath"/> text, if not null or empty; otherwise, <see cref="WizardSettings.OutputPath"/>.</returns>
        public string OutputFilePath
        {
            get
            {
                // Typed text wins even when it is invalid; only an empty box falls back to the
                // default.
                if (!string.IsNullOrEmpty(textBoxSavePath.Text)) return textBoxSavePath.Text;
                // Requires Defaults to be non-null whenever the box is empty.
                return Defaults.OutputPath;
            }
        }

        /// <summary>Gets the save file filter.</summary>
        /// <param name="defaultExt">The extension to be used by the dialog if no extension is specified.</param>
        protected virtual string GetOutputFileFilter(out string defaultExt)
        {
            defaultExt = null;
            // Base behaviour is the shared localized filter with no default extension.
            return Localization.GetFileFilter(Culture);
        }

        /// <summary>Initialises specific behaviours for the wizard's SavePath page.</summary>
        protected virtual void InitSavePathPage()
        {
            // In recording mode this becomes an ordinary page leading to the batch page. With
            // IsFinishPage false, wizpgSave_Commit lets Next through and nothing is saved.
            if (RecordingMode)
            {
                // Not used in recording mode.
                wizpgSave.IsFinishPage = false;
                wizpgSave.NextPage = wizpgBatch;
            }
            else InitFinishPage(wizpgSave, FinishButtonType.Generate);
        }

        //
        // Events.
        //

        /// <summary>Initialises the wizard's SavePath page.</summary>
        /// <param name="sender">The wizard page.</param>
        /// <param name="e">Event details.</param>
        protected virtual void wizpgSave_Initialize(object sender, WizardPageInitEventArgs e)
        {
            // If in Designer mode, stop processing the event.
            if (DesignerMode) return;

            // Set the page title, and set up specific page behaviours.
            InitSavePathPage();
            // InitSavePathPage must run before AutoForwardPage, which reads IsFinishPage and
            // NextPage. As a finish page, it has already cleared IsRestarting, so only recording
            // forwards onward from here.
            wizpgSave.Text = GetSavePathTitle();
            labelSavePath.Text = SaveToFolder ? Localization.GetFolderPagePath(Culture) : Localization.GetFilePagePath(Culture);

            // Set the page state to Start.
            SetSavePageState(TaskAction.ActionState.Run);

            // Validate the current selection.
            ValidateSavePage();

            // Forward to the next page if restarting.
            if (IsRestarting) AutoForwardPage(wizpgSave);
        }

        /// <summary>Selects the output path.</summary>
        /// <param name="sender">The Save button.</param>
        /// <param name="e">Event details.</param>
        private void buttonSavePath_Click(object sender, System.EventArgs e)
        {
            // Open a browse dialog.
            if (SaveToFolder) BrowseFolder(textBoxSavePath, Localization.GetSavePageTitle(Culture));
            else BrowseFile(textBoxSavePath, false, GetOutputFileFilter(out string defaultExt), defaultExt);
        }

        /// <summary>Validates the output file.</summary>
        /// <param name="sender">The output file path textbox.</param>
        /// <param name="e">Event details.</param>
        private void textBoxSavePath_TextChanged(object sender, System.EventArgs e)
        {
            // Validate the file.
            ValidateSavePage();
        }

        /// <summary>Changes the FINISH button to NEXT when Back is clicked.</summary>
        /// <param name="sender">The wizard page.</param>
        /// <param name="e">Event details.</param>
        protected virtual void wizpgSave_Rollback(object sender, WizardPageConfirmEventArgs e)
        {
            // Re-enable the NEXT button for next page.
            if (wizpgSave.IsFinishPage) FinishButton = FinishButtonType.Finish;
        }

        /// <summary>Saves the output when the FINISH button is clicked.</summary>
        /// <param name="sender">The wizard page.</param>
        /// <param name="e">Event details.</param>
        protected virtual void wizpgSave_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            // Ignore if not on the FINISH button page.
            if (!wizpgSave.IsFinishPage || !wizpgSave.AllowBack) return;

            // Cancel the event.
            e.Cancel = true;

            // Perform local task instead (and finish the wizard if successful).
            RunSaveTask();
        }

        /// <summary>Resets the SavePath page to its default state.</summary>
        private void ResetSavePage()
        {
            // Pre-fill the path to the file to save.
            textBoxSavePath.Text = Defaults?.OutputPath ?? string.Empty;

            // Set the page state to Initial.
            SetSavePageState(TaskAction.ActionState.Reset);
        }

        /// <summary>Validates the SavePath page.</summary>
        private void ValidateSavePage()
        {
            // Validate page information.
            bool _allow = true;

            // Check the path.
            _allow &= UpdateStatusLabel(labelSavePathStatus, IsValidPath(textBoxSavePath.Text));

            // Allow this page to finish if valid, or if recording.
            wizpgSave.AllowNext = _allow || RecordingMode;
        }

        /// <summary>Performs the output file operation.</summary>
        private void RunSaveTask()
        {
            // Get the wizard settings.
            WizardSettings _settings;
            // When GetSettings returns null, nothing is saved and the page keeps its current
            // state.
            if ((_settings = GetSettings()) == null) return;

            // Disable form closing until the task is completed.
            NoClose = true;
            // Attached before RunTask so that every state it reports, including Finished, reaches the
            // page.
            _settings.StateChanged += (sender, e) => SetSavePageState(e.State, e.Message);

            // Run the task.
            _settings.RunTask();

            // Enable form closing.
            NoClose = false;
        }

        /// <summary>The state of the SavePath page.</summary>
        /// <param name="state">State of the task.</param>
        /// <param name="message">An optional message to show.</param>
        private void SetSavePageState(TaskAction.ActionState state, string message = null)
        {
            // Decide what kind of message to show.
            switch (state)
            {
                // Initial state.
                case TaskAction.ActionState.Reset:
                    // Enable wizard buttons.
                    wizpgSave.AllowBack = true;
                    // Only the buttons are set here; AllowNext stays under the control of
                    // ValidateSavePage.
                    wizpgSave.AllowCancel = true;
                    wizpgSave.ShowCancel = true;
                    // Clear the status and result controls.
                    SetSaveStatus();
                    SetSaveResult((string)null);
                    break;

                // Starting a long-running task.
                case TaskAction.ActionState.Run:
                    // Re-enable wizard buttons.
                    wizpgSave.AllowCancel = true;
                    // Start leaves AllowBack as it was and clears any earlier result.
                    wizpgSave.ShowCancel = true;
                    SetSaveStatus(message);
                    SetSaveResult((string)null);
                    break;

                // Updating incremental task.
                case TaskAction.ActionState.Working:
                    // Continue replaces the status text and clears any earlier result.
                    SetSaveStatus(message);
                    // Clear the result.
                    SetSaveResult((string)null);
                    break;

                // Cancelled task.
                case TaskAction.ActionState.Canceled:
                    // Cancelled and Failed leave the buttons untouched, so the user can change the
                    // path and press Generate again.
                    SetSaveResult(StateImage.GetImage(state, StateImage.Size.Medium), message);
                    break;

                // Successful task or run, empty wizard page.
                case TaskAction.ActionState.Finished:
                // Finished, Succeeded and Warning end the save. Clearing AllowBack makes wizpgSave_Commit
                // stop intercepting, so the next click, now labelled Finished, closes the wizard
                // instead of saving again.
                case TaskAction.ActionState.Succeeded:
                case TaskAction.ActionState.Warning:
                    // Disable wizard buttons.
                    wizpgSave.AllowBack = false;
                    wizpgSave.AllowCancel = false;
                    wizpgSave.ShowCancel = false;
                    // Re-enable the FINISH button if this is the FINISH page.
                    if (wizpgSave.IsFinishPage) FinishPage(wizpgSave);
                    // Clear the status message.
                    SetSaveStatus();
                    // Show information about this.
                    SetSaveResult(StateImage.GetImage(state, StateImage.Size.Medium), message);
                    break;

                // Unsuccessful task.
                case TaskAction.ActionState.Failed:
                    // Show information about this.
                    SetSaveResult(StateImage.GetImage(state, StateImage.Size.Medium), message);
                    break;
            }
        }

        /// <summary>Sets the SavePath page's status control.</summary>
        /// <param name="message">An optional message to show.</param>
        private void SetSaveStatus(string message = null) => labelSaveStatus.Text = message;

        /// <summary>Sets the SavePath page's result control.</summary>
        /// <param name="message">An optional message to show.</param>
        private void SetSaveResult(string message = null) => SetSaveResult(null, message);

        /// <summary>Sets the SavePath page's result control.</summary>
        /// <param name="image">The image to display.</param>
        /// <param name="message">An optional message to show.</param>
        private void SetSaveResult(System.Drawing.Image image, string message = null)
        {
            // Update the result icon.
            if (!ReferenceEquals(pictureBoxSaveResult.Image, image))
            {
                // Same image ownership rule as the other result boxes.
                pictureBoxSaveResult.Image?.Dispose();
                pictureBoxSaveResult.Image = image;
            }
            // Show (or hide) the result message.
            labelSaveResult.Text = message;
        }
    }
}
