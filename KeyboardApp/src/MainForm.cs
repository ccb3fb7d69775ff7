/*
 * Runs a small always-on-top status window that connects a SecureBoard device over USB, feeds its
 * HID reports into a virtual keyboard and mirrors that keyboard's lock state onto the device LEDs.
 * A connect timer attempts the connection and retries on failure, and a ping timer then keeps the
 * link checked by resending the LEDs. Connection changes, errors and warnings all flow into
 * UpdateStatus, which runs on the UI thread. It updates the icon and tooltip, applies input
 * blocking and sends a status message over a pipe server. Closing the form stops the timers and
 * disposes the device, keyboard, pipe, certificates, icons and log in a fixed order.
 */
using CommonLib;
using LocalizationLib;
using SecureBoardLib;
using SettingsLib;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;
using VirtualKeyboardLib;
using WinApi;

namespace KeyboardApp
{
    /// <summary>
    /// Central main window.
    /// </summary>
    public partial class MainForm : Form
    {
        private readonly SecureBoard secureboard = new SecureBoard();

        private readonly VirtualKeyboard keyboard;

        private readonly Log log;

        private readonly Settings settings;

        private readonly StatusPipeServer statusPipeServer = new StatusPipeServer();

        /// <summary>
        /// Parsed from the PEM text in the settings, and stays null when none is configured. Both
        /// null and empty count as unauthenticated in TimerConnect_Tick.
        /// </summary>
        private readonly List<OpenSsl.X509> certificateAuthority;

        private readonly Bitmap iconConnected;

        private readonly Bitmap iconConnecting;

        private readonly Bitmap iconError;

        private readonly Bitmap iconWarning;

        /// <summary>
        /// Message of the last connect failure, cleared after a successful connect. UpdateStatus
        /// appends it to the tooltip and sends it in the status message.
        /// </summary>
        private string error;

        /// <summary>
        /// Cleared at the start of each connect attempt and refilled only after a successful
        /// connect, so warnings describe the current session.
        /// </summary>
        private readonly List<string> warnings = new List<string>();

        public MainForm(Settings settings, bool debug = false)
        {
            InitializeComponent();
            Localization.TranslateForm(this, null);
            MinimumSize = pictureBox.Size;
            Size = pictureBox.Size;
            keyboard = new VirtualKeyboard(secureboard);
            this.settings = settings;
            log = new Log("SecureBoardKeyboardApp", settings.LogLevel);
            log.Information($"Version: {Application.ProductVersion}");
            GotFocus += MainForm_GotFocus;
            secureboard.ConnectionStateChangedEvent += Secureboard_ConnectionStateChangedEvent;
            secureboard.HidReportReceivedEvent += Secureboard_HidReportReceivedEvent;
            keyboard.SASEvent += Keyboard_SASEvent;
            keyboard.LockChangedEvent += Keyboard_LockChangedEvent;
            if (debug)
            {
                ShowInTaskbar = true;
            }
            // Pixels painted in this colour render see-through, so giving the picture box the same
            // background leaves only the icon visible.
            TransparencyKey = Color.FromArgb(0, 0, 1);
            pictureBox.BackColor = TransparencyKey;
            var bounds = Screen.PrimaryScreen.Bounds;
            // Places the form near the top-right corner. For a 1920x1080 screen and a 100x100
            // form: x = 7*1820/8 = 1592 and y = 980/8 = 122.
            Location = new Point(7 * (bounds.Width - Width) / 8, (bounds.Height - Height) / 8);
            iconError = CreateCombinedBitmap(Properties.Resources.Icon, Properties.Resources.Error);
            iconWarning = CreateCombinedBitmap(Properties.Resources.Icon, Properties.Resources.Warning);
            iconConnected = CreateCombinedBitmap(Properties.Resources.Icon, Properties.Resources.Connected);
            iconConnecting = CreateCombinedBitmap(Properties.Resources.Icon, Properties.Resources.Connecting);
            if (settings.BlockInputCondition == BlockInputCondition.Always)
            {
                keyboard.BlockInput(true);
            }
            // A PEM that fails to parse skips starting the connect timer and becomes the error
            // shown by UpdateStatus in the finally block.
            try
            {
                var caPem = settings.CertificateAuthority;
                if (caPem != null)
                {
                    certificateAuthority = OpenSsl.X509.FromPEMString(caPem);
                }
                timerConnect.Start();
            }
            catch (Exception ex)
            {
                log.Error(ex);
                error = ex.Message;
            }
            finally
            {
                UpdateStatus();
            }
        }

        /// <summary>
        /// WS_EX_TOPMOST keeps the window above others, and WS_EX_NOACTIVATE stops clicks from
        /// taking focus away from the active window.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.ExStyle |= (int)User32.ExtendedWindowStyles.WS_EX_TOPMOST;
                cp.ExStyle |= (int)User32.ExtendedWindowStyles.WS_EX_NOACTIVATE;
                return cp;
            }
        }

        /// <summary>
        /// Showing the form also does not activate it, which matches the no-activate style.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Copies the base image and draws the overlay at its bottom-right, inset 8 px from the
        /// right and 6 px from the bottom. For a 64x64 icon and a 16x16 overlay, the overlay lands
        /// at (40, 42). The caller owns the returned bitmap.
        /// </summary>
        private Bitmap CreateCombinedBitmap(Bitmap img, Bitmap overlay)
        {
            var combined = new Bitmap(img);
            using (var graphics = Graphics.FromImage(combined))
            {
                graphics.DrawImage(
                    overlay,
                    new Rectangle
                    {
                        X = img.Width - overlay.Width - 8,
                        Y = img.Height - overlay.Height - 6,
                        Height = overlay.Height,
                        Width = overlay.Width,
                    });
            }
            return combined;
        }

        /// <summary>
        /// Pushes Num Lock and Caps Lock to the device LEDs only while it is running. Failures are
        /// only logged because this is an async void handler.
        /// </summary>
        private async void Keyboard_LockChangedEvent(object sender, EventArgs e)
        {
            if (secureboard.IsRunning)
            {
                try
                {
                    await secureboard.SetLeds(keyboard.NumLockState, keyboard.CapsLockState);
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Sends custom command 128 to the Windows service named SecureBoard. Any failure, such as
        /// a missing service, is logged and ignored.
        /// </summary>
        private void Keyboard_SASEvent(object sender, EventArgs e)
        {
            try
            {
                using (var sc = new ServiceController("SecureBoard"))
                {
                    sc.ExecuteCommand(128);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        private async void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unsubscribes first so that a second close request cannot run this async void cleanup
            // twice.
            FormClosing -= MainForm_FormClosing;
            timerConnect.Stop();
            secureboard.Dispose();
            // Returns to the message loop once before disposing the keyboard, so that HID reports
            // already posted with BeginInvoke can run while the keyboard is still alive.
            await Task.Yield();
            keyboard.Dispose();
            statusPipeServer.Dispose();
            // must dispose after socket connection!
            if (certificateAuthority != null)
            {
                foreach (var cert in certificateAuthority)
                {
                    cert.Dispose();
                }
            }
            iconError.Dispose();
            iconWarning.Dispose();
            iconConnected.Dispose();
            iconConnecting.Dispose();
            log.Dispose();
        }

        private void MainForm_GotFocus(object sender, EventArgs e)
        {
            // If LogonUI is running, focus is handed to its first process's main window instead of
            // staying on this form. Every returned Process object is disposed.
            var processes = Process.GetProcessesByName("LogonUI");
            if (processes.Length > 0)
            {
                User32.SetForegroundWindow(processes[0].MainWindowHandle);
            }
            foreach (var process in processes)
            {
                process.Dispose();
            }
        }

        private void Secureboard_ConnectionStateChangedEvent(object sender, ConnectionStateChangedEventArgs e)
        {
            log.Information("Connection State: " + e.ConnectionState);
            UpdateStatus();
        }

        private void Secureboard_HidReportReceivedEvent(object sender, HidReportReceivedEventArgs e)
        {
            // Reports may arrive off the UI thread. BeginInvoke posts them in order without
            // holding the read task, which the UI thread may be waiting for in Dispose.
            if (InvokeRequired)
            {
                // Re-enters this handler on the UI thread, where InvokeRequired is false and the
                // report reaches the keyboard.
                BeginInvoke(new MethodInvoker(() =>
                {
                    Secureboard_HidReportReceivedEvent(sender, e);
                }));
                return;
            }
            keyboard.UpdateHidReport(e.Report);
        }

        private async void TimerConnect_Tick(object sender, EventArgs e)
        {
            // Stops the timer so ticks cannot overlap while the async connect is awaited. Each
            // exit path either starts the ping timer or restarts this one.
            timerConnect.Stop();
            warnings.Clear();
            try
            {
                await secureboard.ConnectUsbAsync(
                   certificateAuthority,
                   settings.SslKeyLog);
                log.Information("Firmware Version: " + (await secureboard.GetFirmwareVersion()));
                // Formats the SHA-256 bytes as colon-separated hex. For example, "AB-CD-EF"
                // becomes "AB:CD:EF".
                var fingerprint = BitConverter.ToString(secureboard.Certificate.FingerprintSha256).Replace("-", ":");
                log.Information($"Certificate SHA256 Fingerprint: {fingerprint}");
                log.Information($"Certificate Subject Name: {secureboard.Certificate.SubjectName}");
                // A false result from SetRunning is turned into an IOException so that it follows
                // the same retry path as other connect failures.
                if (!await secureboard.SetRunning(true))
                {
                    throw new IOException("SecureBoard not personalized!");
                }
                await secureboard.SetLeds(keyboard.NumLockState, keyboard.CapsLockState);
                error = null;
                if (settings.SslKeyLog != null)
                {
                    log.Warning($"Sessions keys are logged to '{settings.SslKeyLog}'!");
                    warnings.Add(Localization._("Session keys are logged!"));
                }
                if (certificateAuthority == null || certificateAuthority.Count == 0)
                {
                    log.Warning($"No Certificate Authority configured. Keyboard is not authenticated!");
                    warnings.Add(Localization._("Keyboard is not authenticated!"));
                }
                // A successful connect hands monitoring over to the ping timer, which resends the
                // LEDs every 2 seconds.
                timerPing.Interval = 2 * 1000;
                timerPing.Start();
            }
            catch (Exception ex)
            {
                if (secureboard.ConnectionState == ConnectionState.Connected)
                {
                    secureboard.Disconnect();
                }
                // Cancellations are never logged. An IOException whose message equals the current
                // error is also not logged again, so repeated retries with the same failure log it
                // only once.
                if (!(ex is OperationCanceledException) &&
                    (!(ex is IOException) || !ex.Message.Equals(error)))
                {
                    error = ex.Message;
                    log.Error(error);
                }
                // Retries every 3 seconds, except after a cancellation, which leaves the timer
                // stopped.
                if (!(ex is OperationCanceledException))
                {
                    timerConnect.Interval = 3 * 1000;
                    timerConnect.Start();
                }
            }
            UpdateStatus();
        }

        private async void TimerPing_Tick(object sender, EventArgs e)
        {
            if (secureboard.ConnectionState == ConnectionState.Connected)
            {
                try
                {
                    // The timer is stopped around the await so that ticks cannot stack. After a
                    // failure it stays stopped and control passes to TimerConnect_Tick to
                    // reconnect.
                    timerPing.Stop();
                    await secureboard.SetLeds(keyboard.NumLockState, keyboard.CapsLockState);
                    timerPing.Start();
                }
                catch (Exception)
                {
                    TimerConnect_Tick(null, null);
                }
            }
        }

        private void UpdateStatus()
        {
            // Called from device events that may be off the UI thread, so the call is posted to
            // the form's thread before any control is touched.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() =>
                {
                    UpdateStatus();
                }));
                return;
            }
            var errorMessage = "";
            var connectionState = secureboard.ConnectionState;
            var statusMessage = new StatusMessage(connectionState);
            // In WhenConnected mode, input blocking follows the connection. With Always, it was
            // switched on once in the constructor and is not changed here.
            if (settings.BlockInputCondition == BlockInputCondition.WhenConnected)
            {
                keyboard.BlockInput(connectionState == ConnectionState.Connected);
            }
            if (connectionState != ConnectionState.Connected)
            {
                // Releases held keys whenever the link is not up, so no key stays pressed after a
                // disconnect.
                keyboard.ReleaseKeys();
            }
            switch (connectionState)
            {
                case ConnectionState.Disconnected:
                    pictureBox.Image = iconError;
                    errorMessage = Localization._("SecureBoard: Not connected");
                    // A disconnect also restarts the connect timer, which starts reconnect
                    // attempts even when the disconnect came from the device side.
                    timerConnect.Start();
                    break;
                case ConnectionState.Connecting:
                    pictureBox.Image = iconConnecting;
                    errorMessage = Localization._("SecureBoard: Connecting...");
                    break;
                case ConnectionState.Connected:
                    // A live connection with any warnings, such as session-key logging or no CA,
                    // shows the warning icon instead of the connected one.
                    pictureBox.Image = (warnings.Count == 0) ? iconConnected : iconWarning;
                    errorMessage = Localization._("SecureBoard: Connected");
                    statusMessage.Certificate = secureboard.Certificate.ToPEMString();
                    break;
                default:
                    pictureBox.Image = iconError;
                    errorMessage = Localization._("SecureBoard: Unknown state");
                    break;
            }
            if (error != null)
            {
                errorMessage += $"\n{Localization._("ERROR: ")}{error}";
            }
            foreach (var warning in warnings)
            {
                errorMessage += $"\n{Localization._("WARNING: ")}{warning}";
            }
            toolTip.SetToolTip(pictureBox, errorMessage);
            statusMessage.Error = error;
            statusMessage.Warnings.AddRange(warnings);
            // Sends the same state, error and warnings shown in the tooltip to pipe clients, plus
            // the device certificate when connected.
            statusPipeServer.SendStatusMessage(statusMessage);
        }
    }
}
