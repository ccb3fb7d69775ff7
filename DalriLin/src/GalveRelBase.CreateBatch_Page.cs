using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AeroWizard;
using CommonLib;

namespace DalriLin
{
    // The wizard's CreateBatch page.
    partial class GalveRelBase
    {
        /// <summary>The overriden header displayed over the BatchCreate page.</summary>
        [Category("Wizard Pages")]
        public string CreateBatchTitle
        {
            get => _createBatchTitle;
            // Assigning null restores the localized default title.
            set { _createBatchTitle = value; wizpgBatch.Text = GetCreateBatchTitle(); }
        }
        private string _createBatchTitle;
        /// <summary>Gets save batch page title.</summary>
        /// <returns>The value of <see cref="CreateBatchTitle"/> if not null; otherwise, it returns the default value.</returns>
        public string GetCreateBatchTitle()
            => CreateBatchTitle ?? Localization.GetBatchPageTitle(Culture);

        /// <summary>Initialises specific behaviours for the wizard's CreateBatch page.</summary>
        protected virtual void InitCreateBatchPage()
        {
            // The batch page is always a finish page with the Generate label, in recording and
            // normal runs alike.
            InitFinishPage(wizpgBatch, FinishButtonType.Generate);
        }

        //
        // Events.
        //

        /// <summary>Initialises the wizard's CreateBatch page.</summary>
        /// <param name="sender">The wizard page.</param>
        /// <param name="e">Event details.</param>
        protected virtual void wizpgBatch_Initialize(object sender, WizardPageInitEventArgs e)
        {
            // If in Designer mode, stop processing the event.
            if (DesignerMode) return;

            // Set up specific page behaviours.
            InitCreateBatchPage();

            // Set the page title.
            wizpgBatch.Text = GetCreateBatchTitle();
            // Set the message.
            var _msg = Localization.GetBatchPageMessage(Culture);
            // Formatted only when a {0} is present, with the form's caption filling it. Such a
            // message must be a valid format string, because stray braces make string.Format
            // throw.
            if (_msg.Contains("{0}")) _msg = string.Format(_msg, Text);
            labelCreateBatch.Text = _msg;
            labelBatchFile.Text = Localization.GetBatchPagePath(Culture);
            checkBoxSilent.Text = Localization.GetBatchPageSilent(Culture);

            // Set the page state.
            SetBatchPageState(TaskAction.ActionState.Run);

            // Validate the current selection.
            ValidateBatchPage();

            // Forward to the next page if restarting.
            if (IsRestarting) AutoForwardPage(wizpgBatch);
        }

        /// <summary>Selects the batch file path.</summary>
        /// <param name="sender">The browse button.</param>
        /// <param name="e">Event details.</param>
        private void buttonBatchFile_Click(object sender, System.EventArgs e)
        {
            // Open a browse dialog.
            BrowseFile(textBoxBatchFile, false, Localization.GetBatchFileFilter(Culture), "bat");
        }

        /// <summary>Validates the batch file.</summary>
        /// <param name="sender">The batch file path textbox.</param>
        /// <param name="e">Event details.</param>
        private void textBoxBatchFile_TextChanged(object sender, System.EventArgs e)
        {
            ValidateBatchPage();
        }

        /// <summary>Changes the FINISH button to NEXT when Back is clicked.</summary>
        /// <param name="sender">The wizard page.</param>
        /// <param name="e">Event details.</param>
        protected virtual void wizpgBatch_Rollback(object sender, WizardPageConfirmEventArgs e)
        {
            // Re-enable the NEXT button for next page.
            if (wizpgBatch.IsFinishPage) FinishButton = FinishButtonType.Finish;
        }

        /// <summary>Saves the CreateBatch page information when the Generate button is clicked.</summary>
        /// <param name="sender">The wizard page.</param>
        /// <param name="e">Event details.</param>
        protected virtual void wizpgBatch_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            // Ignore if not on the Generate button page.
            if (!wizpgBatch.IsFinishPage || !wizpgBatch.AllowBack) return;

            // Cancel the event.
            e.Cancel = true;

            // Perform local task instead (and finish the wizard if successful).
            RunCreateBatch();
        }

        /// <summary>Resets the CreateBatch page to its default state.</summary>
        private void ResetBatchPage()
        {
            // Reset task information.
            textBoxBatchFile.Text = RecordingTarget?.Trim();
            // RecordingTarget both switches recording on and pre-fills the batch path; null leaves
            // the box empty.
            checkBoxSilent.Checked = false;

            // Set the page state to Initial.
            SetBatchPageState(TaskAction.ActionState.Reset);
        }

        /// <summary>Validates the CreateBatch page.</summary>
        private void ValidateBatchPage()
        {
            // Validate page information.
            bool _allow = true;

            // Check the file and path.
            _allow &= UpdateStatusLabel(labelBatchFileStatus, IsValidPath(textBoxBatchFile.Text));

            // Allow this page to finish if valid.
            wizpgBatch.AllowNext = _allow;
        }

        /// <summary>Performs the batch file creation.</summary>
        private void RunCreateBatch()
        {
            // Get the wizard settings.
            WizardSettings _settings;
            // When GetSettings returns null, nothing is written and the page keeps its current
            // state.
            if ((_settings = GetSettings()) == null) return;

            // Disable form closing until the task is completed.
            NoClose = true;
            // The recorded settings disable task selection. A wizard started with them goes
            // through wizpgTask_Initialize straight to its task, or exits.
            _settings.AllowSelect = false;
            // Attached before the batch file is written, so every reported state reaches the page.
            _settings.StateChanged += (sender, e) => SetBatchPageState(e.State, e.Message);

            // Run the task.
            _settings.CreateTaskBatch(textBoxBatchFile.Text.Trim(), Application.ExecutablePath,
                checkBoxSilent.Checked, ExtendedMode, Culture);

            // Enable form closing.
            NoClose = false;
        }

        /// <summary>The state of the CreateBatch page.</summary>
        /// <param name="state">State of the task.</param>
        /// <param name="message">An optional message to show.</param>
        private void SetBatchPageState(TaskAction.ActionState state, string message = null)
        {
            // Decide what kind of message to show.
            switch (state)
            {
                // Initial state, after a bad selection, or after recall.
                case TaskAction.ActionState.Reset:
                    // Enable wizard buttons.
                    wizpgBatch.AllowBack = true;
                    wizpgBatch.AllowCancel = true;
                    wizpgBatch.ShowCancel = true;
                    // Clear the status and result controls.
                    SetBatchStatus();
                    SetBatchResult((string)null);
                    break;

                // Starting a long-running task.
                case TaskAction.ActionState.Run:
                    // Re-enable wizard buttons.
                    wizpgBatch.AllowCancel = true;
                    wizpgBatch.ShowCancel = true;
                    SetBatchStatus(message);
                    SetBatchResult((string)null);
                    break;

                // Updating incremental task.
                case TaskAction.ActionState.Working:
                    SetBatchStatus(message);
                    // Clear the result.
                    SetBatchResult((string)null);
                    break;

                // Cancelled task.
                case TaskAction.ActionState.Canceled:
                    // Cancelled and Failed leave the buttons alone, so the user can fix the path
                    // and generate again.
                    SetBatchResult(StateImage.GetImage(state, StateImage.Size.Medium), message);
                    break;

                // Successful task or run, empty wizard page.
                case TaskAction.ActionState.Finished:
                // Finished, Succeeded and Warning end the page. Clearing AllowBack makes wizpgBatch_Commit
                // stop intercepting, so the next click, now labelled Finished, closes the wizard
                // instead of writing again.
                case TaskAction.ActionState.Succeeded:
                case TaskAction.ActionState.Warning:
                    // Disable wizard buttons.
                    wizpgBatch.AllowBack = false;
                    wizpgBatch.AllowCancel = false;
                    wizpgBatch.ShowCancel = false;
                    // Mark this page if it's the FINISH page.
                    if (wizpgBatch.IsFinishPage) FinishPage(wizpgBatch);
                    // Clear the status message.
                    SetBatchStatus();
                    // Show information about this.
                    SetBatchResult(StateImage.GetImage(state, StateImage.Size.Medium), message);
                    break;

                // Unsuccessful task.
                case TaskAction.ActionState.Failed:
                    // Show information about this.
                    SetBatchResult(StateImage.GetImage(state, StateImage.Size.Medium), message);
                    break;
            }
        }

        /// <summary>Sets the CreateBatch page's status control.</summary>
        /// <param name="message">An optional message to show.</param>
        private void SetBatchStatus(string message = null) => labelBatchStatus.Text = message;

        /// <summary>Sets the CreateBatch page's result control.</summary>
        /// <param name="message">An optional message to show.</param>
        private void SetBatchResult(string message = null) => SetBatchResult(null, message);

        /// <summary>Sets the CreateBatch page's result control.</summary>
        /// <param name="image">The image to display.</param>
        /// <param name="message">An optional message to show.</param>
        private void SetBatchResult(Image image, string message = null)
        {
            // Update the result icon.
            if (!ReferenceEquals(pictureBoxBatchResult.Image, image))
            {
                // Same image ownership rule as the other result boxes.
                pictureBoxBatchResult.Image?.Dispose();
                pictureBoxBatchResult.Image = image;
            }
            // Show (or hide) the result message.
            labelBatchResult.Text = message;
        }
    }
}
