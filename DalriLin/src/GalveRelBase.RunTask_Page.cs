using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using AeroWizard;
using CommonLib;

namespace DalriLin
{
    // The wizard's RunTask page.
    partial class GalveRelBase
    {
        /// <summary>The header displayed over the RunTask page.</summary>
        [Category("Wizard Pages")]
        public string RunTaskTitle
        {
            get => _runTaskTitle;
            // Pushes the resolved title to the page at once, so assigning null restores the
            // localized default instead of blanking the header.
            set { _runTaskTitle = value; wizpgExecute.Text = GetRunTaskTitle(); }
        }
        private string _runTaskTitle;
        /// <summary>Gets run task page title.</summary>
        /// <returns>The value of <see cref="RunTaskTitle"/> if not null; otherwise, it returns the default value.</returns>
        public string GetRunTaskTitle()
            => RunTaskTitle ?? Localization.GetExecutionPageTitle(Culture);

        /// <summary>The message to show when the task has completed.</summary>
        public string RunTaskMessage { get; set; } = null;

        /// <summary>The icon to show when the task has completed.</summary>
        public MessageBoxIcon RunTaskIcon { get; set; } = MessageBoxIcon.None;

        /// <summary>The label to give to the Repeat checkbox.</summary>
        public string RepeatTaskCaption { get; set; } = null;
        /// <summary>Gets repeat task caption.</summary>
        /// <returns>The value of <see cref="RepeatTaskCaption"/> if not null; otherwise, it returns the default value.</returns>
        public string GetRepeatTaskCaption()
            => RepeatTaskCaption ?? Localization.GetExecutionPageRepeat(Culture);

        /// <summary>How task progress is displayed.</summary>
        private ProgressStyle Progress { get; set; }

        //
        // Events.
        //

        /// <summary>Initialises the wizard's RunTask page.</summary>
        /// <param name="sender">The wizard page.</param>
        /// <param name="e">Event details.</param>
        protected virtual async void wizpgExecute_Initialize(object sender, WizardPageInitEventArgs e)
        {
            // If in Designer mode, stop processing the event.
            if (DesignerMode) return;

            // Set the page state to Running.
            InitRunTaskPage();
            // The title and the Repeat caption are read again on every entry, so changes made
            // between runs show up.
            wizpgExecute.Text = GetRunTaskTitle();
            // The Repeat box is shown only for repeatable tasks. wizpgExecute_Commit checks
            // IsRepeatable again, so a box left checked by another task cannot restart this one.
            checkBoxRepeat.Visible = Mode.IsRepeatable;
            checkBoxRepeat.Text = GetRepeatTaskCaption();

            // InitFinishPage clears IsRestarting, which ends the auto-forward chain here. It also
            // removes NextPage and labels the button Finished.
            InitFinishPage(wizpgExecute, FinishButtonType.Finished);
            // Start disables Back, Next and Cancel before the task begins, so the page cannot be
            // left until a final state arrives.
            SetExecutionPageState(TaskAction.ActionState.Run);

            // The handler returns to the wizard at the first await; later page updates arrive
            // through StateChanged.
            await RunTaskAsync();
        }
        /// <summary>Initialises specific behaviours for the wizard's RunTask page.</summary>
        protected virtual void InitRunTaskPage()
        {
        }

        /// <summary>Sets up a repeat of the task when the page is committed.</summary>
        /// <param name="sender">The wizard page.</param>
        /// <param name="e">Event details.</param>
        protected virtual void wizpgExecute_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            // Set up other pages for restart.
            IsRestarting = Mode.IsRepeatable && checkBoxRepeat.Checked;
        }

        /// <summary>Resets the RunTask page to its default state.</summary>
        private void ResetExecutionPage()
        {
            // Set the page to its initial state.
            SetExecutionPageState(TaskAction.ActionState.Reset);
        }

        /// <summary>Run the task.</summary>
        private async Task RunTaskAsync()
        {
            // Get the wizard settings.
            WizardSettings _settings;
            // When GetSettings returns null, nothing runs and the page keeps its Start state with
            // its buttons disabled.
            if ((_settings = GetSettings()) == null) return;

            // Disable form closing until the task is completed.
            NoClose = true;
            // Attached before the task starts so no reported state is missed. Every later change
            // to this page comes through here.
            _settings.StateChanged += (sender, e) => SetExecutionPageState(e.State, e.Message, e.Progress);

            // Run the task asynchronously.
            await _settings.RunTaskAsync();

            // Enable form closing.
            NoClose = false;
        }

        /// <summary>The state of the RunTask page.</summary>
        /// <param name="state">State of the task.</param>
        /// <param name="message">An optional message to show.</param>
        /// <param name="progress">Current progress.</param>
        private void SetExecutionPageState(TaskAction.ActionState state, string message = null, int progress = -1)
        {
            // Decide what kind of message to show.
            switch (state)
            {
                // Initial state.
                case TaskAction.ActionState.Reset:
                    // Disable wizard buttons.
                    wizpgExecute.AllowNext = false;
                    wizpgExecute.AllowBack = false;
                    wizpgExecute.AllowCancel = false;
                    wizpgExecute.ShowCancel = false;
                    // Clear the progress and result controls.
                    StartProgress();
                    SetExecutionResult((string)null);
                    break;

                // Starting a long-running task.
                case TaskAction.ActionState.Run:
                    // Disable wizard buttons.
                    wizpgExecute.AllowNext = false;
                    wizpgExecute.AllowBack = false;
                    wizpgExecute.AllowCancel = false;
                    wizpgExecute.ShowCancel = false;
                    // Make sure the progress bar is updating.
                    StartProgress(message);
                    // Clear the result.
                    SetExecutionResult((string)null);
                    break;

                // Updating progress.
                case TaskAction.ActionState.Working:
                    // Show current progress.
                    UpdateProgress(progress, message);
                    break;

                // Cancelled task.
                case TaskAction.ActionState.Canceled:
                    // Enable wizard buttons to allow return.
                    wizpgExecute.AllowNext = false;
                    // Cancelled brings back Back and Cancel so the user can change the settings
                    // and retry. Next stays off.
                    wizpgExecute.AllowBack = true;
                    wizpgExecute.AllowCancel = true;
                    wizpgExecute.ShowCancel = true;
                    // Stop the progress bar and clear its status.
                    CancelProgress();
                    // Show information about this.
                    SetExecutionResult(StateImage.GetImage(state, StateImage.Size.Medium), message);
                    break;

                // Successful task or run, empty wizard page.
                case TaskAction.ActionState.Finished:
                // Finished, Succeeded and Warning all count as success: only Next is enabled, and on this
                // finish page it ends the wizard.
                case TaskAction.ActionState.Succeeded:
                case TaskAction.ActionState.Warning:
                    // Enable wizard buttons to allow continue.
                    wizpgExecute.AllowNext = true;
                    wizpgExecute.AllowBack = false;
                    wizpgExecute.AllowCancel = false;
                    wizpgExecute.ShowCancel = false;
                    // Stop the progress bar and hide its status.
                    FinishProgress(true);
                    // Show information about this: RunTaskIcon and RunTaskMessage when the message
                    // is set, otherwise the state's icon and the task's message.
                    SetExecutionResult(RunTaskMessage == null ? StateImage.GetImage(state, StateImage.Size.Medium) : StateImage.GetImage(RunTaskIcon, StateImage.Size.Medium), RunTaskMessage ?? message);
                    break;

                // Unsuccessful task.
                case TaskAction.ActionState.Failed:
                    // Enable wizard buttons to allow return.
                    wizpgExecute.AllowNext = false;
                    // Failed uses the same buttons as Cancelled, but leaves the bar and the status
                    // text where they stopped.
                    wizpgExecute.AllowBack = true;
                    wizpgExecute.AllowCancel = true;
                    wizpgExecute.ShowCancel = true;
                    // Stop the progress bar and clear its status.
                    FinishProgress(false);
                    // Show information about this.
                    SetExecutionResult(StateImage.GetImage(state, StateImage.Size.Medium), message);
                    break;
            }
        }

        /// <summary>Sets up the RunTask page's progress control.</summary>
        /// <param name="message">An optional message to show.</param>
        private void StartProgress(string message = null)
        {
            // Show the progress bar, if needed.
            if (Progress == ProgressStyle.None) progressTask.Visible = false;
            else
            {
                // Set the animation style.
                progressTask.Visible = true;
                // Incrementing expects values in the bar's default range of 0 to 100. ProgressBar
                // throws for a value above Maximum, such as 101. Snake animates as a marquee.
                progressTask.Style = Progress == ProgressStyle.Incrementing ? ProgressBarStyle.Continuous : ProgressBarStyle.Marquee;
                // Clear current progress.
                progressTask.Value = 0;
            }

            // Show (or hide) the status message.
            labelTaskStatus.Text = message;
        }

        /// <summary>Updates the RunTask page's progress control.</summary>
        /// <param name="progress">Current progress.</param>
        /// <param name="message">An optional message to show.</param>
        private void UpdateProgress(int progress, string message = null)
        {
            // Update progress if needed.
            if (Progress == ProgressStyle.Incrementing && progress >= 0)
                progressTask.Value = progress;
            // Show the status message.
            if (message != null) labelTaskStatus.Text = message;
        }

        /// <summary>Stops the RunTask page's progress control.</summary>
        private void FinishProgress(bool succeeded)
        {
            // ProgressStyle.None needs nothing here, because StartProgress already hid the bar.
            switch (Progress)
            {
                // Stop the snake and blank the progress.
                case ProgressStyle.Snake:
                    // Return the bar to none-like state.
                    progressTask.Style = ProgressBarStyle.Blocks;
                    // Switching from Marquee to Blocks is what stops the animation, and a value of
                    // 0 leaves the bar empty.
                    progressTask.Value = 0;
                    break;

                // Fill the progress.
                case ProgressStyle.Incrementing:
                    // Complete the progress.
                    if (succeeded) progressTask.Value = 100;
                    // On failure an Incrementing bar keeps the last value it reached.
                    break;
            }

            // Clear the status message.
            if (succeeded) labelTaskStatus.Text = null;
        }

        /// <summary>Stops the RunTask page's progress control after cancel.</summary>
        private void CancelProgress()
        {
            // Hide the progress bar.
            progressTask.Visible = false;
            // Clear the status message.
            labelTaskStatus.Text = null;
        }

        /// <summary>Sets the RunTask page's result control.</summary>
        /// <param name="message">An optional message to show.</param>
        private void SetExecutionResult(string message = null) => SetExecutionResult(null, message);

        /// <summary>Sets the RunTask page's result control.</summary>
        /// <param name="image">The image to display.</param>
        /// <param name="message">An optional message to show.</param>
        private void SetExecutionResult(Image image, string message = null)
        {
            // Update the result icon.
            if (!ReferenceEquals(pictureBoxTaskResult.Image, image))
            {
                // The old image is disposed only when a different one replaces it; passing the
                // same instance again keeps it alive. Images handed in here become owned by the
                // picture box.
                pictureBoxTaskResult.Image?.Dispose();
                pictureBoxTaskResult.Image = image;
            }
            // Show (or hide) the result message.
            labelTaskResult.Text = message;
        }
    }
}
