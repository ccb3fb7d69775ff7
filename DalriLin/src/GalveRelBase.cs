using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using AeroWizard;
using CommonLib;

namespace DalriLin
{
    /// <summary>The generic wizard control.</summary>
    public partial class GalveRelBase : Form
    {
        /// <summary>Constructs an instance of the <see cref="GalveRelBase"/> class.</summary>
        /// <remarks>
        /// <para>This overload is for the wizard's Designer class.</para>
        /// </remarks>
        public GalveRelBase()
        {
            InitializeComponent();
            // The designer constructor keeps only the Designer flag, so every page Initialize
            // handler returns early and Defaults stays null.
            _flags = Flags.Designer;
            Culture = Thread.CurrentThread.CurrentCulture;
        }

        /// <summary>Constructs an instance of the <see cref="GalveRelBase"/> class.</summary>
        /// <remarks>
        /// <para>This overload is for recording wizards.</para>
        /// </remarks>
        public GalveRelBase(Flags flags, string recordingTarget = null, CultureInfo culture = null)
            : this(null, flags, recordingTarget, culture)
        {
        }
        /// <summary>Constructs an instance of the <see cref="GalveRelBase"/> class.</summary>
        /// <param name="defaults">The default settings.</param>
        /// <param name="flags">Extended task option.</param>
        /// <param name="recordingTarget">When recording, the Create Batch page title.</param>
        /// <param name="culture">The language/locale information to use.</param>
        /// <remarks>
        /// <para>This overload specifies the <see cref="WizardSettings"/>.</para>
        /// </remarks>
        public GalveRelBase(WizardSettings defaults, Flags flags = Flags.None, string recordingTarget = null, CultureInfo culture = null)
        {
            InitializeComponent();
            Defaults = defaults;
            // Runtime wizards drop the Designer flag, so page setup always runs.
            _flags = flags & ~Flags.Designer;
            RecordingTarget = recordingTarget;
            Culture = culture ?? Thread.CurrentThread.CurrentCulture;
            // Culture must be set before this call, because the button texts it applies are
            // localized.
            ResetWizardSheet();

            IsRestarting = false;
            // A new wizard starts with no repeat pending.
            checkBoxRepeat.Checked = false;
        }

        /// <summary>Indicates a task is to be performed in Extended mode.</summary>
        [Browsable(false)]
        public bool ExtendedMode => _flags.HasFlag(Flags.Extended);
        /// <summary>Indicates a task is being displayed by the designer.</summary>
        [Browsable(false)]
        public bool DesignerMode => _flags.HasFlag(Flags.Designer);
        /// <summary>Indicates a task is being recorded.</summary>
        [Browsable(false)]
        public bool RecordingMode => RecordingTarget != null;

        /// <summary>When recording, the Create Batch page title.</summary>
        [Browsable(false)]
        public string RecordingTarget { get; }

        /// <summary>The language/locale information to use.</summary>
        [Browsable(false)]
        public CultureInfo Culture { get; }

        /// <summary>Text to display on the CANCEL button.</summary>
        [Category("Wizard")]
        public string CancelButtonText
        {
            get => _cancelButtonText;
            set { _cancelButtonText = value; wizardCtrl.CancelButtonText = GetCancelButtonText(); }
        }
        /// <summary>Text to display on the NEXT button.</summary>
        [Category("Wizard")]
        public string NextButtonText
        {
            get => _nextButtonText;
            // Pushed to the control at once; assigning null restores the localized text.
            set { _nextButtonText = value; wizardCtrl.NextButtonText = GetNextButtonText(); }
        }
        /// <summary>Text to display on the BACK button.</summary>
        [Category("Wizard")]
        public string BackButtonText
        {
            get => _backButtonText;
            set { _backButtonText = value; }
        }
        /// <summary>Text to display on the FINISH button.</summary>
        [Category("Wizard")]
        public string FinishButtonText
        {
            get => _finishButtonText;
            set { _finishButtonText = value; SetFinishButtonText(); }
        }
        /// <summary>Text to display on the GENERATE button.</summary>
        [Category("Wizard")]
        public string GenerateButtonText
        {
            get => _generateButtonText;
            set { _generateButtonText = value; SetFinishButtonText(); }
        }
        /// <summary>Text to display on the FINISHED button.</summary>
        [Category("Wizard")]
        public string FinishedButtonText
        {
            get => _finishedButtonText;
            set { _finishedButtonText = value; SetFinishButtonText(); }
        }

        /// <summary>The options to display on the FINISH button.</summary>
        private FinishButtonType FinishButton
        {
            get => _finishButton;
            // Every change refreshes the single wizard Finish button, which shows one of three
            // labels.
            set { _finishButton = value; SetFinishButtonText(); }
        }

        /// <summary>The default task settings for this wizard.</summary>
        protected WizardSettings Defaults { get; }

        /// <summary>The preferred task.</summary>
        protected WizardTask DefaultTask => Defaults?.WizardTask ?? WizardTask.Undefined;

        /// <summary>The selected task.</summary>
        protected WizardTask Mode { get; set; }

        /// <summary>Indicates that Back has been selected from a wizard Finish page.</summary>
        protected bool IsRestarting { get; set; }

        /// <summary>Indicates that the form cannot close.</summary>
        protected bool NoClose { get; set; }

        /// <summary>Gets Cancel button title.</summary>
        /// <returns>The value of <see cref="CancelButtonText"/> if not null; otherwise, it returns the default value.</returns>
        public string GetCancelButtonText() => CancelButtonText ?? Localization.GetButtonCancel(Culture);
        /// <summary>Gets Next button title.</summary>
        /// <returns>The value of <see cref="NextButtonText"/> if not null; otherwise, it returns the default value.</returns>
        public string GetNextButtonText() => NextButtonText ?? Localization.GetButtonNext(Culture);
        /// <summary>Gets Back button title.</summary>
        /// <returns>The value of <see cref="BackButtonText"/> if not null; otherwise, it returns the default value.</returns>
        public string GetBackButtonText() => BackButtonText ?? Localization.GetButtonBack(Culture);
        /// <summary>Gets Finish button title.</summary>
        /// <returns>The value of <see cref="FinishButtonText"/> if not null; otherwise, it returns the default value.</returns>
        public string GetFinishButtonText() => FinishButtonText ?? Localization.GetButtonFinish(Culture);
        /// <summary>Gets Generate batch button title.</summary>
        /// <returns>The value of <see cref="GenerateButtonText"/> if not null; otherwise, it returns the default value.</returns>
        public string GetGenerateButtonText() => GenerateButtonText ?? Localization.GetButtonGenerate(Culture);
        /// <summary>Gets Finished button title.</summary>
        /// <returns>The value of <see cref="FinishedButtonText"/> if not null; otherwise, it returns the default value.</returns>
        public string GetFinishedButtonText() => FinishedButtonText ?? Localization.GetButtonFinished(Culture);

        /// <summary>Updates wizard FINISH button.</summary>
        private void SetFinishButtonText()
        {
            // Update the FINISH button text.
            switch (FinishButton)
            {
                // Generate is used on pages that act when clicked. Finished is used once the work
                // is done and a click only exits.
                case FinishButtonType.Generate: wizardCtrl.FinishButtonText = GetGenerateButtonText(); break;
                case FinishButtonType.Finished: wizardCtrl.FinishButtonText = GetFinishedButtonText(); break;
                default: wizardCtrl.FinishButtonText = GetFinishButtonText(); break;
            }
        }

        //
        // Wizard tasks.
        //

        /// <summary>Sets up a task to display on the SelectTask page of the wizard.</summary>
        /// <param name="task">The task type.</param>
        /// <param name="caption">The task message.</param>
        /// <param name="startPage">The Wizard page to start at when the task fires.</param>
        /// <param name="progress">Progress bar behaviour setting.</param>
        /// <param name="note">The task note.</param>
        protected void DefineTask(WizardTask task, string caption, WizardPage startPage, ProgressStyle progress = ProgressStyle.None, string note = null)
            => _tasks.Add(new TaskSettings(task, caption, startPage, progress, note));
        /// <summary>
        /// Tasks must be defined before the handle is created, because OnHandleCreated builds the
        /// buttons once from this list.
        /// </summary>
        private readonly List<TaskSettings> _tasks = new List<TaskSettings>();

        /// <summary>Updates task settings from the wizard.</summary>
        /// <param name="settings">The task settings to update.</param>
        protected virtual void AddSettings(WizardSettings settings)
        {
            // Load path.
            if (settings?.InputPath != null) settings.InputPath = textBoxLoadPath.Text;
            // Save path.
            if (settings?.OutputPath != null) settings.OutputPath = textBoxSavePath.Text;
        }

        /// <summary>Gets the task settings: the <see cref="Defaults"/> with the page values applied.</summary>
        /// <returns>The task settings, or null without <see cref="Defaults"/>.</returns>
        protected virtual WizardSettings GetSettings()
        {
            AddSettings(Defaults);
            return Defaults;
        }

        /// <summary>Resets the wizard (when it has been advanced past its Start page).</summary>
        /// <param name="mode">The selected wizard task.</param>
        protected virtual void ResetWizardSettings(WizardTask mode)
        {
            // Reset the task to be performed.
            Mode = mode;
            // Clear any page specific values.
            ResetWizardPages();
            // Clear the task specific values.
            ResetWizardSheet();
        }

        /// <summary>Resets the wizard actions (but preserves the page values).</summary>
        protected virtual void ResetWizardActions()
        {
            // Erase results from the run, but keep the new parameters.
            SetSavePageState(TaskAction.ActionState.Reset);
            // Results are cleared but the entered paths stay, so a repeat reuses them.
            SetExecutionPageState(TaskAction.ActionState.Reset);
            SetBatchPageState(TaskAction.ActionState.Reset);
            // Clear the task specific values.
            ResetWizardSheet();
        }

        /// <summary>Resets the wizard pages.</summary>
        protected virtual void ResetWizardPages()
        {
            // Each reset refills its page from Defaults or RecordingTarget, discarding any entered
            // values.
            ResetLoadPage();
            ResetSavePage();
            ResetExecutionPage();
            ResetBatchPage();
        }

        /// <summary>Resets the wizard sheet.</summary>
        protected virtual void ResetWizardSheet()
        {
            // Clear text modifications.
            wizardCtrl.CancelButtonText = GetCancelButtonText();
            wizardCtrl.NextButtonText = GetNextButtonText();
            // Restores the plain Finish label after Generate or Finished.
            FinishButton = FinishButtonType.Finish;
        }

        /// <summary>Cancels background monitoring.</summary>
        /// <remarks>
        /// <para>This will be called when the wizard form is to be closed.</para>
        /// </remarks>
        protected virtual void CancelMonitoring()
        {
        }

        //
        // Pages.
        //

        /// <summary>Updates a wizard page status control.</summary>
        protected static bool UpdateStatusLabel(Label label, bool valid)
        {
            // A "!" beside a box marks invalid input; empty text hides the mark.
            label.Text = valid ? string.Empty : "!";
            return valid;
        }

        /// <summary>Forwards wizard to the next page.</summary>
        protected void AutoForwardPage(WizardPage page)
        {
            // Proceed to the next page if any.
            if (page?.NextPage == null || page.IsFinishPage || !page.AllowNext)
            {
                // The restart chain stops at the first page that cannot advance by itself: one
                // with no next page, a finish page, or invalid input. The user continues from
                // there.
                IsRestarting = false;
                return;
            }

            // Prevent Back, as we're restarting.
            page.NextPage.AllowBack = false;
            // Back is disabled on the page reached, so a repeat cannot step back into skipped
            // pages. Passing false lets that page's Commit handler run, so wizpgLoad_Commit still
            // stores the file information.
            wizardCtrl.NextPage(page.NextPage, false);
        }

        /// <summary>When the wizard nears its summary page, stop it accidentally exiting with the Finish option.</summary>
        protected void InitFinishPage(WizardPage page, FinishButtonType type = FinishButtonType.Finish)
        {
            // Enable exit on finish page.
            page.IsFinishPage = true;
            // Besides setting the label, this ends any restart chain and removes NextPage, so Next
            // on this page acts as Finish.
            FinishButton = type;
            IsRestarting = false;
            page.NextPage = null;
        }

        /// <summary>When the wizard is done, disable back and page commands to allow it to exit with the Finish option.</summary>
        protected void FinishPage(WizardPage page)
        {
            // No page is finishable.
            if (page == null || !page.IsFinishPage) return;
            // Swap to Finished, to allow exit.
            FinishButton = FinishButtonType.Finished;
            // Disable page controls on finish page.
            DisablePage(page);
        }

        /// <summary>Disables visible controls on a finishable page, so that the wizard can exit from it.</summary>
        protected void DisablePage(WizardPage page)
        {
            // Only selectable controls are disabled, so labels and images stay visible with their
            // results. Only direct children of the page are visited.
            foreach (Control _control in page.Controls)
                if (_control.CanSelect) _control.Enabled = false;
        }

        //
        // Elevation.
        //

        /// <summary>Whether the user is running the wizard as Administrator.</summary>
        public static bool IsElevated()
        {
            // This checks the current process token: under UAC, an administrator running
            // unelevated gets false.
            using (var _identity = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(_identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>Restarts the wizard with elevated priviledges.</summary>
        public static bool Elevate(WizardSettings settings, bool extendedMode)
        {
            if (settings == null) return false;

            // Restart the program.
            var _process = new ProcessStartInfo(Application.ExecutablePath, settings.CreateRestartArguments(extendedMode))
            { Verb = "runas" };
            // The runas verb raises the UAC prompt. Refusing the prompt makes Process.Start throw,
            // which ends in false.
            try
            {
                // Launch elevated process.
                using (var _child = Process.Start(_process))
                {
                    // Wait until ready.
                    while (_child.MainWindowHandle == IntPtr.Zero && !_child.HasExited) Thread.Sleep(100);
                    // Polls every 100 ms until the new process shows its main window, so the caller
                    // closes this instance only after the new one is visible. A process that ends
                    // first gives false.
                    return !_child.HasExited;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>Checks elevation of a wizard task.</summary>
        protected bool NeedsElevation(WizardTask task) => task?.IsElevated == true && !IsElevated() && !RecordingMode;

        //
        // Other messages.
        //

        /// <summary>Shows the About box.</summary>
        protected virtual void OnAppAbout()
        {
            using (var _about = new AboutBox(Assembly.GetEntryAssembly(), string.Empty, Culture))
                _about.ShowDialog();
        }

        /// <summary>Called when the wizard is restarting after clicking Back from the Finish page.</summary>
        protected virtual void OnWizardRestarting()
        {
            // Clear the run state.
            ResetWizardActions();
        }

        /// <summary>Gets a value indicating whether the system menu should be updated with an additional About menu item.</summary>
        protected bool SysMenuAddAbout => _flags.HasFlag(Flags.SysMenuAbout);

        /// <summary>Gets the system menu of the form.</summary>
        protected SystemMenu SysMenu
        {
            get
            {
                // Created on first use, normally from WndProc.
                if (_sysMenu == null) _sysMenu = new SystemMenu(this, OnSysCommand);
                return _sysMenu;
            }
        }
        /// <summary>The wizard's system menu.</summary>
        private SystemMenu _sysMenu;

        /// <summary>The Identifier of the system menu command.</summary>
        protected const int SYSMENU_ABOUT_ID = 1;

        /// <summary>Responds to system menu messages.</summary>
        /// <param name="id">The received command message ID.</param>
        protected virtual void OnSysCommand(int id)
        {
            // Respond to the About menu.
            if (SysMenuAddAbout && id == SYSMENU_ABOUT_ID) OnAppAbout();
        }

        /// <summary>Processes window messages.</summary>
        /// <param name="m">The message details.</param>
        protected override void WndProc(ref Message m)
        {
            // Process System menu.
            SysMenu?.HandleMsg(ref m);
            // Every message is offered to the system menu before normal handling.
            base.WndProc(ref m);
        }

        //
        // Events.
        //

        /// <summary>Initialises the wizard's task options.</summary>
        /// <param name="e">Event details.</param>
        protected override void OnHandleCreated(EventArgs e)
        {
            // Buttons are built here rather than in the constructor, so subclass constructors have
            // already called DefineTask.
            base.OnHandleCreated(e);

            // Initialise the task buttons.
            if (_tasks.Count > 0) InitWizardTask(clTask, _tasks[0]);
            // The designer's clTask becomes the first button; each later button is cloned below
            // the one before it.
            var _previous = clTask;
            for (int i = 1; i < _tasks.Count; i++)
            {
                _previous = CreateTaskButton(_previous);
                InitWizardTask(_previous, _tasks[i]);
            }

            // Set up the default pages, to be able to revert to them.
            ResetWizardSettings(DefaultTask);
        }

        /// <summary>Adds the About box to the window's system menu.</summary>
        /// <param name="e">Event details.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The separator and About item are added once per load, and only when the SysMenuAbout
            // flag is set.
            if (SysMenuAddAbout)
            {
                // Add an about box to the system menu.
                SysMenu.AddSeparator();
                SysMenu.AddCommand(Localization.GetMenuAbout(Culture), SYSMENU_ABOUT_ID);
            }
        }

        /// <summary>Watches for restarting task events, to be able to repeat the wizard.</summary>
        /// <param name="e">Event details.</param>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            // Stop the form being closed during a task.
            if (NoClose)
            {
                // Any close is refused while a task runs, whatever the close reason.
                e.Cancel = true;
                return;
            }

            // Detect user close.
            if (e.CloseReason == CloseReason.UserClosing && IsRestarting)
            {
                // Catch the form closing when done.
                e.Cancel = true;
                // With Repeat checked, the close from the final Finish becomes a restart. Results
                // are cleared and the wizard returns to its first page, and its pages then forward
                // through the kept settings.
                OnWizardRestarting();
                wizardCtrl.RestartPages();
                return;
            }

            // Stop background processes.
            CancelMonitoring();
        }

        //
        // Private fields, enums, and properties.
        //
        #region Private

        private readonly Flags _flags;

        private string _cancelButtonText, _nextButtonText, _backButtonText;
        private string _finishButtonText, _generateButtonText, _finishedButtonText;
        private FinishButtonType _finishButton;

        /// <summary>The type of Finish button to display.</summary>
        protected enum FinishButtonType
        {
            /// <summary>
            /// Finish is the default label; Generate and Finished are set by InitFinishPage and
            /// FinishPage.
            /// </summary>
            Finish, Generate, Finished
        }

        /// <summary>Defines the wizard options for the window.</summary>
        [Flags]
        public enum Flags
        {
            /// <summary>
            /// Bit values that combine; for example, Extended | SysMenuAbout is 0x11. The runtime
            /// constructor removes Designer.
            /// </summary>
            None = 0x00,
            Extended = 0x01,
            Designer = 0x02,
            SysMenuAbout = 0x10
        }

        /// <summary>How task progress is displayed.</summary>
        protected enum ProgressStyle
        {
            /// <summary>
            /// None hides the bar, Snake runs a marquee, and Incrementing fills from 0 to 100.
            /// </summary>
            None, Snake, Incrementing
        }
        #endregion
    }
}
