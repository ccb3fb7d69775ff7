/*
 * Wraps the Windows common-controls task dialog. The static Show overloads make one blocking
 * TaskDialog call with a fixed set of options and map the returned button ID onto
 * TaskDialogResult. An instance is set up through its properties, and then its Show packs them
 * into a TASKDIALOGCONFIG and calls TaskDialogIndirect. That call blocks while DialogProc turns
 * native notifications into .NET events. The window handle is stored only between the constructed
 * and destroyed notifications, so Close, ClickButton and the other message methods act only while
 * the dialog exists; ShowState tracks that lifecycle.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WinApi;
using static WinApi.ComCtl32;

namespace CommonLib {
    public sealed class TaskDialogBox : IWin32Window, IDisposable {
        private bool _disposedValue;
        /// <summary>
        /// HRESULT values returned to the task dialog from the callback. For a button click, S_OK
        /// lets the dialog close and S_FALSE keeps it open; for a timer tick, S_FALSE resets the
        /// tick count.
        /// </summary>
        private const int	S_OK	= 0;
        private const int	S_FALSE	= 1;
        /// <summary>
        /// The finalizer takes the same path as Dispose, so a dialog window still open when the
        /// object is collected is closed or destroyed.
        /// </summary>
        ~TaskDialogBox() => Dispose(false);

        #region Assigned Values
        /// <summary>
        /// Defaults to the title AboutBox.GetAssemblyTitle reports for the calling assembly, and is
        /// passed as the window title.
        /// </summary>
        public string		Caption { get; set; }			= CommonLib.AboutBox.GetAssemblyTitle(System.Reflection.Assembly.GetCallingAssembly());
        public string		Heading { get; set; }			= String.Empty;
        public string		Text { get; set; }				= String.Empty;

        /// <summary>
        /// Both icons start as the standard information icon until SetMainIcon or SetFootnoteIcon
        /// replaces the IconUnion.
        /// </summary>
        private IconUnion	_mainIcon						= new IconUnion(TaskDialogIcon.TD_INFORMATION_ICON);
        public int MainIcon => _mainIcon.ID;
        /// <summary>
        /// Passed as nDefaultButton; zero, or an ID with no matching button, makes the task dialog
        /// use its first button as the default.
        /// </summary>
        public int DefaultButton { get; set; }				= 0;

        /// <summary>
        /// Bit flags; OR several TDCBF values together to show several common buttons, e.g. OK plus
        /// Cancel.
        /// </summary>
        public TASKDIALOG_COMMON_BUTTON_FLAGS CommonButtons { get; set; } = TASKDIALOG_COMMON_BUTTON_FLAGS.TDCBF_OK_BUTTON;
        public string		ExpandedButtonText  { get; set; }= String.Empty;
        public string		CollapsedButtonText { get; set; }= String.Empty;
        public string		ExpandedText { get; set; }		= String.Empty;
        public bool			ExpandToFootnote { get; set; }		= false;
        public bool			Expanded { get; set; }				= false;
        public string		VerificationText { get; set; }		= String.Empty;
        /// <summary>
        /// Read as the initial checkbox state when Show starts, then overwritten by the
        /// verification notifications and by the final state Show gets back.
        /// </summary>
        public bool			VerificationChecked { get; set; }	= false;
        public string		FootnoteText { get; set; }			= String.Empty;
        public int			FootnoteIcon => _footnoteIcon.ID;
        public bool			EnableHyperlinks { get; set; }		= true;
        public bool			AllowCancel { get; set; }			= false;
        public bool			AllowMinimize { get; set; }			= false;
        public bool			CenterOwner { get; set; }			= false;
        public bool			SizeToContent { get; set; }			= false;
        public bool			RightToLeftLayout { get; set; }		= false;
        private IconUnion	_footnoteIcon						= new IconUnion(TaskDialogIcon.TD_INFORMATION_ICON);

        /// <summary>
        /// Non-zero only from TDN_DIALOG_CONSTRUCTED until TDN_DESTROYED. It also satisfies
        /// IWin32Window, so a shown dialog can own other windows.
        /// </summary>
        public IntPtr		Handle { get; private set; }		= IntPtr.Zero;
        #endregion Assigned Values

        #region Show State / Completion
            /// <summary>
            /// Moves PreShow to Showing on TDN_CREATED, to Closing when Close runs, and to Closed
            /// on TDN_DESTROYED. Close only acts in Showing, and DialogProc checks for Closing.
            /// </summary>
            private enum DialogShowState { PreShow, Showing, Closing, Closed }
        private DialogShowState ShowState { get; set; } = DialogShowState.PreShow;
        #endregion

        #region Assigning Images
        // We need to be able to assign standard icons AND custom icons through
        // resources. So store them in a union structure that can hold both.
        public void SetMainIcon(TaskDialogIcon id)
            => _mainIcon = new IconUnion(id);
        /// <summary>
        /// The int overloads take a resource ID, which is looked up in the module Show passes as
        /// hInstance.
        /// </summary>
        public void SetMainIcon(int id)
            => _mainIcon = new IconUnion(id);

        public void SetFootnoteIcon(TaskDialogIcon id)
            => _footnoteIcon = new IconUnion(id);
        public void SetFootnoteIcon(int id)
            => _footnoteIcon = new IconUnion(id);
        #endregion Assigning Images

        #region Static Show Method Overloads

        /// <summary>
        /// The caption, buttons and icon default to the assembly title, an OK button and the
        /// information icon; every overload ends in the full overload with owner and caption.
        /// </summary>
        public static TaskDialogResult Show(string text, string? instructionText = null)
            => Show(null, text, instructionText, caption: AboutBox.GetAssemblyTitle(System.Reflection.Assembly.GetCallingAssembly()), TASKDIALOG_COMMON_BUTTON_FLAGS.TDCBF_OK_BUTTON, TaskDialogIcon.TD_INFORMATION_ICON);
        public static TaskDialogResult Show(IWin32Window? owner, string text, string? instructionText = null)
            => Show(owner, text, instructionText, caption: AboutBox.GetAssemblyTitle(System.Reflection.Assembly.GetCallingAssembly()), TASKDIALOG_COMMON_BUTTON_FLAGS.TDCBF_OK_BUTTON, TaskDialogIcon.TD_INFORMATION_ICON);

        public static TaskDialogResult Show(string text, string? instructionText, TASKDIALOG_COMMON_BUTTON_FLAGS buttons, TaskDialogIcon icon = TaskDialogIcon.TD_INFORMATION_ICON)
            => Show(null, text, instructionText, caption: AboutBox.GetAssemblyTitle(System.Reflection.Assembly.GetCallingAssembly()), buttons, icon);
        public static TaskDialogResult Show(IWin32Window? owner, string text, string? instructionText, TASKDIALOG_COMMON_BUTTON_FLAGS buttons, TaskDialogIcon icon = TaskDialogIcon.TD_INFORMATION_ICON)
            => Show(owner, text, instructionText, caption: AboutBox.GetAssemblyTitle(System.Reflection.Assembly.GetCallingAssembly()), buttons, icon);

        public static TaskDialogResult Show(string text, string? instructionText, string? caption, TASKDIALOG_COMMON_BUTTON_FLAGS buttons = TASKDIALOG_COMMON_BUTTON_FLAGS.TDCBF_OK_BUTTON, TaskDialogIcon icon = TaskDialogIcon.TD_INFORMATION_ICON)
            => Show(null, text, instructionText, caption, buttons, icon);
        /// <summary>
        /// The owner may be null, in which case the dialog has no parent window. A failed HRESULT
        /// is thrown as an exception; passing -1 as the error info makes the marshaller ignore any
        /// pending COM IErrorInfo.
        /// </summary>
        public static TaskDialogResult Show(IWin32Window? owner, string text, string? instructionText, string? caption, TASKDIALOG_COMMON_BUTTON_FLAGS buttons = TASKDIALOG_COMMON_BUTTON_FLAGS.TDCBF_OK_BUTTON, TaskDialogIcon icon = TaskDialogIcon.TD_INFORMATION_ICON) {

            Marshal.ThrowExceptionForHR(ComCtl32.TaskDialog(
                owner?.Handle ?? IntPtr.Zero,   // hwndParent
                IntPtr.Zero,                    // hInstance
                caption,                        // pszWindowTitle
                text,                           // pszContent
                instructionText,                // pszMainInstruction
                buttons,                        // dwCommonButtons
                icon,                           // pszIcon
                out int result
                ), new IntPtr(-1));

            // A button ID with no TaskDialogResult member, for example a custom ID, comes back as
            // None rather than an undefined enum value.
            if (Enum.IsDefined(typeof(TaskDialogResult), result)) {
                return (TaskDialogResult)result;
            } else {
                return TaskDialogResult.None;
            }
        }
        #endregion Static Show Methods

        #region Instance Show Method
        /// <summary>
        /// Blocks until the dialog closes and returns the ID of the button that closed it, as a
        /// plain int. Event handlers run on this thread during the TaskDialogIndirect call.
        /// </summary>
        public int Show(IWin32Window? owner = null) {
            TASKDIALOGCONFIG config = new TASKDIALOGCONFIG();
            int result;
            bool check;
            config.hwndParent			= owner?.Handle ?? IntPtr.Zero;
            // The module that holds the icons set by resource ID; the standard icons need none.
            config.hInstance			= Marshal.GetHINSTANCE(System.Reflection.Assembly.GetEntryAssembly().ManifestModule);
            // Cleared here; the option checks after the field assignments build the flag set.
            config.dwFlags				= 0;
            config.dwCommonButtons		= CommonButtons;
            config.pszWindowTitle		= Caption;
            config.MainIcon				= _mainIcon;
            config.pszMainInstruction	= Heading;
            config.pszContent			= Text;
            config.cButtons				= 0;		// pButtons is not used.
            config.pButtons				= IntPtr.Zero;
            // Must match one of the common button IDs shown (for example 1 for OK) to choose a
            // default other than the first button.
            config.nDefaultButton		= DefaultButton;
            config.cRadioButtons		= 0;
            config.pRadioButtons		= IntPtr.Zero;
            config.nDefaultRadioButton	= 0;
            config.pszVerificationText	= VerificationText;
            config.pszExpandedInformation = ExpandedText;
            config.pszExpandedControlText = ExpandedButtonText;
            config.pszCollapsedControlText = CollapsedButtonText;
            config.FooterIcon			= _footnoteIcon;
            config.pszFooter			= FootnoteText;
            // Routes every notification of this dialog to this instance; no per-call state goes
            // through lpCallbackData.
            config.pfCallback			= DialogProc;
            config.lpCallbackData		= IntPtr.Zero;
            // A width of zero lets the task dialog pick its own width.
            config.cxWidth				= 0;
            // The native side checks cbSize, so it holds the full marshalled size of
            // TASKDIALOGCONFIG.
            config.cbSize				= (uint)Marshal.SizeOf(config);

            // Each option property adds its TASKDIALOG_FLAGS bit, and options left false add
            // nothing to dwFlags. A TimerTick handler adds the timer callback flag.
            if (ExpandToFootnote)
                config.dwFlags |= TASKDIALOG_FLAGS.TDF_EXPAND_FOOTER_AREA;
            if (Expanded)
                config.dwFlags |= TASKDIALOG_FLAGS.TDF_EXPANDED_BY_DEFAULT;
            if (VerificationChecked)
                config.dwFlags |= TASKDIALOG_FLAGS.TDF_VERIFICATION_FLAG_CHECKED;
            if (EnableHyperlinks)
                config.dwFlags |= TASKDIALOG_FLAGS.TDF_ENABLE_HYPERLINKS;
            if (AllowCancel)
                config.dwFlags |= TASKDIALOG_FLAGS.TDF_ALLOW_DIALOG_CANCELLATION;
            if (AllowMinimize)
                config.dwFlags |= TASKDIALOG_FLAGS.TDF_CAN_BE_MINIMIZED;
            if (CenterOwner)
                config.dwFlags |= TASKDIALOG_FLAGS.TDF_POSITION_RELATIVE_TO_WINDOW;
            if (SizeToContent)
                config.dwFlags |= TASKDIALOG_FLAGS.TDF_SIZE_TO_CONTENT;
            if (RightToLeftLayout)
                config.dwFlags |= TASKDIALOG_FLAGS.TDF_RTL_LAYOUT;
            // The timer callback is requested only when at least one TimerTick handler is
            // attached, so TDN_TIMER never arrives otherwise.
            if (TimerTick != null)
                config.dwFlags |= TASKDIALOG_FLAGS.TDF_CALLBACK_TIMER;

            // The radio button result is discarded, because no radio buttons are configured.
            Marshal.ThrowExceptionForHR(ComCtl32.TaskDialogIndirect(ref config, out result, out int _, out check), new IntPtr(-1));

            // Copies the final checkbox state back, so callers read VerificationChecked after Show
            // returns.
            VerificationChecked = check;

            return result;
        }
        #endregion

        #region Public Interface Methods

        /// <summary>
        /// The default 8 is the IDCLOSE button ID, and Show returns it when the dialog is closed
        /// this way. Marking Closing before the simulated click makes DialogProc let the click
        /// through without raising ButtonClicked, so a handler cannot keep the dialog open.
        /// </summary>
        public void Close(int result = 8 /* IDCLOSE */) {
            // No-op for closed or closing dialogs.
            if (ShowState != DialogShowState.Showing)
                return;
            ShowState = DialogShowState.Closing;
            ClickButton(result);
        }

        /// <summary>
        /// Simulates a click on the button with this ID; it does nothing when there is no window
        /// handle.
        /// </summary>
        public void ClickButton(int id)
            => SendDialogMessage(TASKDIALOG_MESSAGES.TDM_CLICK_BUTTON, wParam: id, lParam: 0);

        public void EnableButton(int id, bool enable = true)
            => SendDialogMessage(TASKDIALOG_MESSAGES.TDM_ENABLE_BUTTON, wParam: id, lParam: enable);
        public void SetButtonElevationRequiredState(int id, bool requireElevation = true)
            => SendDialogMessage(TASKDIALOG_MESSAGES.TDM_SET_BUTTON_ELEVATION_REQUIRED_STATE, wParam: id, lParam: requireElevation);

        /// <summary>
        /// Sets the checkbox to check, and moves keyboard focus to it when setFocus is true.
        /// </summary>
        public void ClickVerification(bool check, bool setFocus)
            => SendDialogMessage(TASKDIALOG_MESSAGES.TDM_CLICK_VERIFICATION, wParam: check, lParam: setFocus);
        #endregion

        #region Window Callback

        /// <summary>
        /// Called by comctl32 on the dialog's thread for each notification. The return value is 0
        /// (S_OK) unless a handler below chooses otherwise.
        /// </summary>
        private int DialogProc(IntPtr hwnd, TASKDIALOG_NOTIFICATIONS msg, UIntPtr wParam, IntPtr lParam, IntPtr refData) {
            switch (msg) {
                // Sent before TDN_CREATED, so Handle is already valid when Created handlers run
                // and can send messages.
                case TASKDIALOG_NOTIFICATIONS.TDN_DIALOG_CONSTRUCTED:
                    Handle = hwnd;
                    break;
                case TASKDIALOG_NOTIFICATIONS.TDN_CREATED:
                    HandleCreated();
                    break;
                case TASKDIALOG_NOTIFICATIONS.TDN_BUTTON_CLICKED:
                    // A click started by Close returns S_OK at once, so the dialog closes with the
                    // button Close requested.
                    if (ShowState == DialogShowState.Closing) {
                        return 0;
                    }
                // wParam carries the clicked button's ID.
                return HandleButtonClicked((int)wParam);
                case TASKDIALOG_NOTIFICATIONS.TDN_RADIO_BUTTON_CLICKED:
                    HandleRadioButtonClicked((int)wParam);
                    break;
                case TASKDIALOG_NOTIFICATIONS.TDN_HYPERLINK_CLICKED:
                    // lParam points to the link's target string from the anchor.
                    HandleHyperlinkClicked(lParam);
                    break;
                case TASKDIALOG_NOTIFICATIONS.TDN_HELP:
                    OnHelpInvoked();
                    break;
                case TASKDIALOG_NOTIFICATIONS.TDN_VERIFICATION_CLICKED:
                    // wParam is non-zero when the checkbox is now checked, or when the expando
                    // area is now expanded.
                    HandleVerificationClicked(wParam != UIntPtr.Zero);
                    break;
                case TASKDIALOG_NOTIFICATIONS.TDN_EXPANDO_BUTTON_CLICKED:
                    HandleExpandClicked(wParam != UIntPtr.Zero);
                    break;
                case TASKDIALOG_NOTIFICATIONS.TDN_TIMER:
                    // wParam carries the milliseconds since the dialog was created or the tick
                    // count was last reset.
                    return HandleTimerTick((uint)wParam);
                case TASKDIALOG_NOTIFICATIONS.TDN_DESTROYED: // The dialog window was destroyed
                    HandleDestroyed();
                    // Cleared after the Destroyed event, so handlers of that event still see the
                    // old handle.
                    Handle = IntPtr.Zero;
                    break;
            }
            return 0;
        }
        /// <summary>
        /// Created handlers run before ShowState becomes Showing, so calling Close from inside them
        /// returns without effect.
        /// </summary>
        private void HandleCreated() {
            OnCreated();
            ShowState = DialogShowState.Showing;
        }
        /// <summary>
        /// State becomes Closed before Destroyed handlers run, so Close called from them does
        /// nothing.
        /// </summary>
        private void HandleDestroyed() {
            ShowState = DialogShowState.Closed;
            OnDestroyed();
        }
        /// <summary>
        /// A handler that sets CloseDialog to false makes this return S_FALSE, and the dialog stays
        /// open.
        /// </summary>
        private int HandleButtonClicked(int id) {
            return OnButtonClicked(id) ? S_OK : S_FALSE;
        }
        private void HandleRadioButtonClicked(int id) {
            OnRadioButtonClicked(id);
        }
        private void HandleHyperlinkClicked(IntPtr lpUrl) {
            // A null pointer becomes an empty string, so handlers always get a non-null URL.
            string url = Marshal.PtrToStringUni(lpUrl) ?? String.Empty;
            OnHyperlinkClicked(url);
        }
        private void HandleVerificationClicked(bool check) {
            // Keeps the property in step with the checkbox while the dialog is open, before
            // handlers read it.
            VerificationChecked = check;
            OnVerificationClicked(check);
        }
        private void HandleExpandClicked(bool expand) {
            OnExpandClicked(expand);
        }
        private int HandleTimerTick(uint ticks) {
            // Reset true returns S_FALSE, which makes the task dialog restart its tick count from
            // zero.
            return OnTimerTick(ticks) ? S_FALSE : S_OK;
        }
        #endregion

        #region Send Dialog Messages
        /// <summary>
        /// All three overloads return zero without sending when the dialog is not open; otherwise
        /// they return SendMessage's result.
        /// </summary>
        private IntPtr SendDialogMessage(TASKDIALOG_MESSAGES Msg, int wParam = 0, int lParam = 0) {
            if (Handle == IntPtr.Zero)
                return IntPtr.Zero;
            return User32.SendMessage(Handle, Msg, wParam, lParam);
        }
        private IntPtr   SendDialogMessage(TASKDIALOG_MESSAGES Msg, int wParam, bool lParam) {
            if (Handle == IntPtr.Zero)
                return IntPtr.Zero;
            // Booleans are sent as 1 or 0, which is how the task dialog messages read their true
            // and false parameters.
            return User32.SendMessage(Handle, Msg, wParam, lParam ? 1 : 0);
        }
        private IntPtr   SendDialogMessage(TASKDIALOG_MESSAGES Msg, bool wParam, bool lParam) {
            if (Handle == IntPtr.Zero)
                return IntPtr.Zero;
            return User32.SendMessage(Handle, Msg, wParam ? 1 : 0, lParam ? 1 : 0);
        }
        #endregion

        #region Define Dialog Events

        /// <summary>
        /// CloseDialog starts true; a handler sets it false to cancel the close. Handlers all see
        /// the same instance, so the last one to set it decides.
        /// </summary>
        public class ButtonClickedEventArgs : EventArgs {
            public ButtonClickedEventArgs(int id, bool closeDialog = true) {
                ID = id;
                CloseDialog = closeDialog;
            }
            public int	ID { get; }
            public bool CloseDialog { get; set; }
        }
        public class RadioButtonClickedEventArgs : EventArgs {
            public RadioButtonClickedEventArgs(int id) {
                ID = id;
            }
            public int	ID { get; }
        }
        public class HyperlinkClickedEventArgs : EventArgs {
            public HyperlinkClickedEventArgs(string url) {
                URL = url;
            }
            public string	URL { get; }
        }
        public class VerificationClickedEventArgs : EventArgs {
            public VerificationClickedEventArgs(bool check) {
                Check = check;
            }
            public bool Check { get; }
        }
        public class ExpandClickedEventArgs : EventArgs {
            public ExpandClickedEventArgs(bool expand) {
                Expand = expand;
            }
            public bool Expand { get; }
        }
        /// <summary>
        /// Reset starts false; setting it true asks for the tick count to restart, e.g. for a
        /// countdown that is measured from the last reset.
        /// </summary>
        public class TimerTickEventArgs : EventArgs {
            public TimerTickEventArgs(uint ticks, bool reset = false) {
                Ticks = ticks;
                Reset = reset;
            }
            public uint Ticks { get; }
            public bool Reset { get; set; }
        }
        #endregion

        #region Dialog Events
        public event EventHandler?		Created;
            private void OnCreated()
                => OnCreated(new EventArgs());
            private void OnCreated(EventArgs e)
                => Created?.Invoke(this, e);
        public event EventHandler?		Destroyed;
            private void OnDestroyed()
                => OnDestroyed(new EventArgs());
            private void OnDestroyed(EventArgs e)
                => Destroyed?.Invoke(this, e);
        public event EventHandler?		HelpInvoked;
            private void OnHelpInvoked()
                => OnHelpInvoked(new EventArgs());
            private void OnHelpInvoked(EventArgs e)
                => HelpInvoked?.Invoke(this, e);
        public event EventHandler<ButtonClickedEventArgs>?			ButtonClicked;
            /// <summary>
            /// Each click gets new args, so a CloseDialog value never carries over to the next
            /// click.
            /// </summary>
            private bool OnButtonClicked(int id) {
                var e = new ButtonClickedEventArgs(id, true);
                OnButtonClicked(e);
                return e.CloseDialog;
            }
            private void OnButtonClicked(ButtonClickedEventArgs e)
                => ButtonClicked?.Invoke(this, e);
        public event EventHandler<RadioButtonClickedEventArgs>?		RadioButtonClicked;
            private void OnRadioButtonClicked(int id)
                => OnRadioButtonClicked(new RadioButtonClickedEventArgs(id));
            private void OnRadioButtonClicked(RadioButtonClickedEventArgs e)
                => RadioButtonClicked?.Invoke(this, e);
        public event EventHandler<HyperlinkClickedEventArgs>?		HyperlinkClicked;
            private void OnHyperlinkClicked(string url)
                => OnHyperlinkClicked(new HyperlinkClickedEventArgs(url));
            private void OnHyperlinkClicked(HyperlinkClickedEventArgs e)
                => HyperlinkClicked?.Invoke(this, e);
        public event EventHandler<VerificationClickedEventArgs>?	VerificationClicked;
            private void OnVerificationClicked(bool check)
                => OnVerificationClicked(new VerificationClickedEventArgs(check));
            private void OnVerificationClicked(VerificationClickedEventArgs e)
                => VerificationClicked?.Invoke(this, e);
        public event EventHandler<ExpandClickedEventArgs>?			ExpandClicked;
            private void OnExpandClicked(bool expand)
                => OnExpandClicked(new ExpandClickedEventArgs(expand));
            private void OnExpandClicked(ExpandClickedEventArgs e) 
                => ExpandClicked?.Invoke(this, e);
        public event EventHandler<TimerTickEventArgs>?				TimerTick;
            /// <summary>
            /// The result is read after all handlers have run, so any handler setting Reset resets
            /// the count.
            /// </summary>
            private bool OnTimerTick(uint ticks) {
                var e = new TimerTickEventArgs(ticks, false);
                OnTimerTick(e);
                return e.Reset;
            }
            private void OnTimerTick(TimerTickEventArgs e) 
                => TimerTick?.Invoke(this, e);
        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The disposing flag is ignored; finalizer and Dispose close the window the same way.
        /// _disposedValue makes repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // Close sends a simulated click only while ShowState is Showing, so the window may
                // still exist afterwards.
                if (User32.IsWindow(Handle))
                {
                    // Close the dialog.
                    Close();
                }
                // Checked again: any window that Close did not remove is destroyed outright.
                if (User32.IsWindow(Handle))
                {
                    // If necessary force the close.
                    User32.DestroyWindow(Handle);
                }
                _disposedValue = true;
            }
        }

        #endregion

        /// <summary>
        /// Values match the standard Win32 dialog button IDs, IDOK (1) through IDCONTINUE (11), so
        /// a button ID can be cast directly; None stands for any other value.
        /// </summary>
        public enum TaskDialogResult {
            None = 0,
            OK = 1,
            Cancel = 2,
            Abort = 3,
            Retry = 4,
            Ignore = 5,
            Yes = 6,
            No = 7,
            Close = 8,
            Help = 9,
            TryAgain = 10,
            Continue = 11
        }
    }
}
