using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AeroWizard;
using CommonLib;

namespace DalriLin
{
    // The wizard's SelectTask page.
    partial class GalveRelBase
    {
        /// <summary>The header displayed over the SelectTask page.</summary>
        [Category("Wizard Pages")]
        public string SelectTaskTitle
        {
            get => _selectTaskTitle;
            // Assigning null restores the localized default title.
            set { _selectTaskTitle = value; wizpgTask.Text = GetSelectTaskTitle(); }
        }
        private string _selectTaskTitle;
        /// <summary>Gets select task page title.</summary>
        /// <returns>The value of <see cref="SelectTaskTitle"/> if not null; otherwise, it returns the default value.</returns>
        public string GetSelectTaskTitle()
            => SelectTaskTitle ?? Localization.GetTaskPageTitle(Culture);

        /// <summary>Initialises specific behaviours for the wizard's SelectTask page.</summary>
        protected virtual void InitSelectTaskPage()
        {
        }

        /// <summary>Called when passing a task to the wizard.</summary>
        /// <param name="task">The selected task.</param>
        protected virtual bool OnTaskSelected(WizardTask task)
            => true;

        //
        // Events.
        //

        /// <summary>Initialises the wizard's SelectTask page.</summary>
        /// <param name="sender">The wizard page.</param>
        /// <param name="e">Event details.</param>
        protected virtual void wizpgTask_Initialize(object sender, WizardPageInitEventArgs e)
        {
            // If in Designer mode, stop processing the event.
            if (DesignerMode) return;

            // Set up specific page behaviours.
            InitSelectTaskPage();

            // Set the default title.
            wizardCtrl.Title = Text;
            // Set the page title.
            wizpgTask.Text = GetSelectTaskTitle();

            // Restarting.
            if (IsRestarting) SelectWizardTask(Mode, false);
            // Selection is disabled, so a task must be specified.
            else if (Defaults?.AllowSelect == false)
            {
                // With selection disabled, the task list is of no use. If the default task has no
                // button, or PrepareSelection refuses it (including after handing off to an
                // elevated copy), the application exits.
                if (!SelectWizardTask(DefaultTask, false)) Application.Exit();
            }
            // Selection is enabled, but a task has been specified in initialisation.
            else if (Defaults?.WizardTask != null)
            {
                // Passing true keeps Back available, so the user can still return to the task
                // list.
                SelectWizardTask(DefaultTask, true);
                // Cleared so that the default is applied only once; later visits to this page show
                // the list.
                Defaults.WizardTask = null;
            }
        }

        /// <summary>Starts the task of the clicked task button.</summary>
        /// <param name="sender">The Task button.</param>
        /// <param name="e">Event details.</param>
        private void clTask_Click(object sender, EventArgs e)
        {
            // Every task button uses this handler and carries its TaskSettings in Tag.
            var _button = sender as CommandLink;
            // PrepareSelection may hand off to an elevated copy and exit. The task starts here
            // only when it may run in this process.
            if (PrepareSelection(_button)) StartWizardTask(_button);
        }

        /// <summary>Creates a task selection button.</summary>
        /// <param name="previous">The previous button.</param>
        /// <returns>The task selection button.</returns>
        private CommandLink CreateTaskButton(CommandLink previous)
        {
            // Clone the style of an existing button.
            var _button = new CommandLink
            {
                FlatStyle = previous.FlatStyle,
                UseVisualStyleBackColor = true,
                TabIndex = previous.TabIndex + 1,
                Size = new Size(previous.Width, previous.Height),
                Location = new Point(previous.Left, previous.Bottom + 1)
            };

            // Hook up the event for the new button.
            _button.Click += clTask_Click;

            // Add the new button to the SelectTask page.
            wizpgTask.Controls.Add(_button);
            // Each clone sits 1 pixel below the previous button and takes the next tab index. With
            // clTask at y=3 and a height of 75, the second button lands at y=79.
            return _button;
        }

        /// <summary>Initialises a task selection button.</summary>
        /// <param name="button">The task button to set up.</param>
        /// <param name="task">The task to be associated with this button.</param>
        private void InitWizardTask(CommandLink button, TaskSettings task)
        {
            // A null task leaves the button without a Tag, so GetTask reports WizardTask.Undefined
            // for it.
            if (task == null) return;

            // Set up the control.
            button.Tag = task;
            button.Text = task.Caption;
            button.NoteText = task.Note;
            // The shield shows only when the task needs rights this process lacks; recording never
            // shows it.
            button.UseElevationIcon = NeedsElevation(task.Task);

            // Hide Extended tasks unless in Extended mode.
            if (task.Task.IsExtended && !ExtendedMode) button.Visible = false;
        }

        /// <summary>Selects a task to be actioned.</summary>
        /// <param name="task">The task to be actioned.</param>
        /// <param name="allowTaskPage"><see langword="true"/> to restart Task selection wizard page, <see langword="false"/> to start the selected task.</param>
        /// <returns><see langword="true"/> when the task selection wizard or task was started successfully, otherwise <see langword="false"/>.</returns>
        private bool SelectWizardTask(WizardTask task, bool allowTaskPage)
        {
            // Choose the requested task:
            if (task.IsValid)
                foreach (var _control in wizpgTask.Controls)
                    if (_control is CommandLink _button && GetTask(_button) == task)
                    {
                        // Allow the action to be aborted.
                        if (!PrepareSelection(_button)) break;

                        // Select the task.
                        Progress = GetTaskProgress(_button);
                        // Start the task.
                        SetWizardStartPage(GetTaskTitle(_button), GetStartPage(_button), allowTaskPage);

                        // Mode is not changed here. On restart it already holds this task, and for
                        // the default task OnHandleCreated has already reset to it, so page values
                        // are kept.
                        return true;
                    }

            // Invalid tasks and tasks with no matching button end here.
            return false;
        }

        /// <summary>Checks whether a task may be selected, restarting with elevated privileges when needed.</summary>
        /// <returns>True if the operation is allowed; otherwise, false.</returns>
        private bool PrepareSelection(CommandLink command)
        {
            var _task = GetTask(command);
            // Check that the task is available.
            if (!OnTaskSelected(_task)) return false;

            // Check whether elevation is needed.
            if (!NeedsElevation(_task)) return true;

            // Get the settings.
            var _settings = GetSettings();
            if (_settings != null)
            {
                // Pass the task.
                _settings.WizardTask = _task;
                // This instance exits only once the elevated copy is up. If that fails or the
                // prompt is refused, the selection is refused and the wizard stays open.
                if (Elevate(_settings, ExtendedMode)) Application.Exit();
            }
            // Whenever elevation is needed, the answer is false: the task never runs in the
            // unelevated process.
            return false;
        }

        /// <summary>Starts the wizard for a task.</summary>
        /// <param name="starter">The task button that was selected.</param>
        private void StartWizardTask(CommandLink starter)
        {
            var _task = GetTask(starter);
            // Check that the task is available.
            if (!_task.IsValid) return;

            // Select the task.
            if (Mode != _task) ResetWizardSettings(_task);
            // Pages were reset above only when the task differs from Mode, so picking the same
            // task again keeps the values already entered.
            Progress = GetTaskProgress(starter);
            // Start the task.
            SetWizardStartPage(GetTaskTitle(starter), GetStartPage(starter), true);
        }

        /// <summary>Starts the wizard on the selected page.</summary>
        /// <param name="title">Title of the page.</param>
        /// <param name="page">The wizard page to start on.</param>
        /// <param name="allowTaskPage"><see langword="true"/> to allow Task Selection wizard page, <see langword="false"/> to start the selected Wizard page.</param>
        private void SetWizardStartPage(string title, WizardPage page, bool allowTaskPage)
        {
            // Set the top label to the task's caption.
            wizardCtrl.Title = title;
            // Type of start page
            page.AllowBack = allowTaskPage;
            // Forward to the task's start page.
            wizardCtrl.NextPage(page, false);
        }

        /// <summary>Gets task settings.</summary>
        /// <remarks>
        /// <para>This will return <see langword="null"/> on failure.</para>
        /// </remarks>
        private static TaskSettings GetTaskSettings(CommandLink task) => task?.Tag as TaskSettings;

        /// <summary>Gets start page.</summary>
        /// <remarks>
        /// <para>This will return <see langword="null"/> on failure.</para>
        /// </remarks>
        private static WizardPage GetStartPage(CommandLink task) => GetTaskSettings(task)?.StartPage;

        /// <summary>Gets task progress.</summary>
        private static ProgressStyle GetTaskProgress(CommandLink task) => GetTaskSettings(task)?.Progress ?? ProgressStyle.None;

        /// <summary>Gets task description.</summary>
        private static WizardTask GetTask(CommandLink task) => GetTaskSettings(task)?.Task ?? WizardTask.Undefined;

        /// <summary>Gets task title.</summary>
        private static string GetTaskTitle(CommandLink task) => task.AccessibilityObject.Name;

        /// <summary>Stores settings for a task.</summary>
        protected class TaskSettings
        {
            /// <summary>Gets the task.</summary>
            public WizardTask Task { get; } = WizardTask.Undefined;
            /// <summary>Gets the caption.</summary>
            public string Caption { get; } = string.Empty;
            /// <summary>Gets the note.</summary>
            public string Note { get; } = string.Empty;
            /// <summary>Gets the start page.</summary>
            public WizardPage StartPage { get; }
            /// <summary>Gets the progress bar style.</summary>
            public ProgressStyle Progress { get; }
            /// <summary>Creates a new instance of the <see cref="TaskSettings"/> class.</summary>
            /// <param name="task">The associated task.</param>
            /// <param name="caption">The main label.</param>
            /// <param name="startPage">The Wizard page to start at.</param>
            /// <param name="progress">The progress bar style.</param>
            /// <param name="note">The note label.</param>
            public TaskSettings(WizardTask task, string caption, WizardPage startPage, ProgressStyle progress, string note)
            {
                Task = task;
                // A null caption or note becomes an empty string, so button text is never null.
                Caption = caption ?? string.Empty;
                Note = note ?? string.Empty;
                StartPage = startPage;
                Progress = progress;
            }
        }
    }
}
