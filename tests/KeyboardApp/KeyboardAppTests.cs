using CommonLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using KeyboardApp;
using Microsoft.Win32;
using SecureBoardLib;
using SettingsLib;
using VirtualKeyboardLib;
using Xunit;

namespace Tests.KeyboardApp
{
    /// <summary>
    /// MainForm and VirtualKeyboard against the device stand-in (stubs/device) over the native HID
    /// stand-in; keystrokes arrive through SendInput (XTest) in a text box on the test's X display.
    /// </summary>
    public class KeyboardAppTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, so event logs and certificates from one test never
        /// reach another.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "kbdtest-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept so Dispose can put the variable back for the tests that follow.
        /// </summary>
        private readonly string eventLogType = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
        private readonly List<Form> forms = new List<Form>();
        private DeviceStandIn device;
        private MainForm form;

        public KeyboardAppTests()
        {
            Directory.CreateDirectory(dir);
            // Mono's EventLog, given "local:" and a folder, writes its entries as files there, and
            // Log reads them back.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(dir, "log"));
        }

        /// <summary>
        /// Gives an empty string while nothing has been logged yet, so the Contains checks inside
        /// Until keep waiting instead of throwing.
        /// </summary>
        private string Log => string.Join("\n", Directory.Exists(Path.Combine(dir, "log"))
            ? Directory.GetFiles(Path.Combine(dir, "log"), "*.log", SearchOption.AllDirectories).Select(File.ReadAllText) : new string[0]);

        /// <summary>
        /// Null until the device has written its first LED state, which makes it a sign that the
        /// connection is up.
        /// </summary>
        private string Leds => File.Exists(Path.Combine(device.State, "leds")) ? File.ReadAllText(Path.Combine(device.State, "leds")).Trim() : null;

        /// <summary>The overlay colour of the icon: red error, yellow warning, lime connected, blue connecting.</summary>
        private Color Overlay => ((Bitmap)((PictureBox)form.Controls[0]).Image).GetPixel(48, 50);

        private IntPtr Hook
        {
            get
            {
                // Reads private fields by name, so renaming "keyboard" or "hook" fails only when
                // the test runs. The hook stays zero while input is not blocked.
                var keyboard = typeof(MainForm).GetField("keyboard", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                return (IntPtr)typeof(VirtualKeyboard).GetField("hook", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(keyboard);
            }
        }

        /// <summary>
        /// Pumps the message loop while it waits, so continuations posted to the UI thread still
        /// run. Until(() =&gt; false, s) is used as a pumping sleep of s seconds.
        /// </summary>
        private static bool Until(Func<bool> condition, double seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Checked once more after the deadline, so a condition that became true during the
            // last sleep still counts.
            return condition();
        }

        private static void Run(string file, string arguments)
        {
            // Waits through Until so the UI keeps being pumped while the tool runs. Only exit code
            // 0 passes.
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
                Assert.True(Until(() => process.HasExited) && process.ExitCode == 0, file + " " + arguments);
        }

        /// <summary>A CA named name, or a user certificate in the device's state folder signed by that CA.</summary>
        private void Certificate(string name, string key, string ca = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(key));
            // With ca given, the key and certificate must already exist as dir/ca.key and
            // dir/ca.pem. For example, Certificate("CA", dir + "/ca") writes ca.key and ca.pem.
            Run("openssl", $"req -x509 -new -newkey ec -pkeyopt ec_paramgen_curve:prime256v1 -nodes -days 1 -subj /CN={name} " +
                $"-keyout {key}.key -out {key}.pem" + (ca == null ? "" : $" -CA {dir}/{ca}.pem -CAkey {dir}/{ca}.key"));
        }

        /// <summary>Starts the device stand-in, personalized with a certificate signed by ca ("": self-signed) unless ca is null.</summary>
        private void StartDevice(string ca = "")
        {
            device = new DeviceStandIn("KBD1");
            // A null ca leaves the device without a certificate, while "" makes it self-signed.
            if (ca != null)
                Certificate("User", Path.Combine(device.State, "user"), ca == "" ? null : ca);
        }

        private void StopDevice()
        {
            device.Dispose();
            device = null;
        }

        private string DeviceCommand(string arguments) =>
            $"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "device", "secureboard_device.py")} --state {device.State} {arguments}";

        private void Press(params string[] arguments) => Run("python3", DeviceCommand(string.Join(" ", arguments)));

        /// <summary>Presses on the device while the UI thread handles nothing.</summary>
        private void PressUnpumped(string arguments)
        {
            // WaitForExit blocks the UI thread, unlike Run, so no report from the press is handled
            // until the process ends.
            using (var press = Process.Start(new ProcessStartInfo("python3", DeviceCommand(arguments)) { UseShellExecute = false, RedirectStandardOutput = true }))
                press.WaitForExit();
        }

        private void StartForm(BlockInputCondition block = BlockInputCondition.Never, string ca = null)
        {
            // Continuations in MainForm then post to this thread, where Until pumps them.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            forms.Add(form = new MainForm(new Settings(Registry.CurrentUser)
                { LogLevel = EventLogEntryType.Information, BlockInputCondition = block, CertificateAuthority = ca }));
            form.Show();
        }

        private void CloseForm()
        {
            // MainForm_FormClosing is async: the rest after its await is posted to the context it starts on.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            forms.Remove(form);
            form.Close();
            // Pumps for 0.3 s so the posted rest of FormClosing runs before the test goes on.
            Until(() => false, 0.3);
        }

        private TextBox FocusedTextBox()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var box = new TextBox { Dock = DockStyle.Fill };
            var window = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(100, 100) };
            forms.Add(window);
            window.Controls.Add(box);
            window.Show();
            box.Focus();
            // Without a window manager the X keyboard focus follows the pointer.
            Cursor.Position = box.PointToScreen(new Point(5, 5));
            Assert.True(Until(() => box.Focused, 5));
            return box;
        }

        public void Dispose()
        {
            // CloseForm removes the form from forms, so a form that is already closed is not
            // closed twice.
            if (form != null && forms.Contains(form))
                CloseForm();
            forms.ForEach(f => f.Dispose());
            device?.Dispose();
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", eventLogType);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ConnectsAndLogsTheDevice()
        {
            StartDevice();
            StartForm();
            // A self-signed certificate with no CA set connects but stays unauthenticated, which
            // shows as the yellow overlay.
            Assert.True(Until(() => Log.Contains("Keyboard is not authenticated!")));
            Assert.Equal(Color.Yellow.ToArgb(), Overlay.ToArgb());
            foreach (var text in new[] { "Version: ", "Connection State: Connecting", "Connection State: Connected",
                "Firmware Version: 1.2.3.4", "Certificate Subject Name: /CN=User" })
                Assert.Contains(text, Log);
            // 32 colon-separated hex pairs, the length of a SHA-256 digest.
            Assert.Matches("Certificate SHA256 Fingerprint: ([0-9A-F]{2}:){31}[0-9A-F]{2}", Log);
        }

        [Fact]
        public void TypesWhatTheDeviceSends()
        {
            StartDevice();
            StartForm();
            var box = FocusedTextBox();
            Assert.True(Until(() => Leds != null));
            Press("--type", "\"Hello, World!\"");
            Assert.True(Until(() => box.Text == "Hello, World!", 5), box.Text);
        }

        [Fact]
        public void AKeyWaitingForTheUiThreadDoesNotHoldTheReadTask()
        {
            StartDevice();
            StartForm();
            Assert.True(Until(() => Leds == "0"));
            Until(() => false, 0.5);
            var board = (SecureBoard)typeof(MainForm).GetField("secureboard", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            // Nothing is pumped while the key's report arrives and the firmware version is asked
            // for: the read task that closing waits for must still take the reply.
            PressUnpumped("--type a");
            // Wait blocks the UI thread for up to 5 s, so the queued key cannot be handed to the
            // UI meanwhile. The reply must still get through.
            bool answered = System.Threading.Tasks.Task.Run(board.GetFirmwareVersion).Wait(5000);
            // Lets the held-back key reach the UI before the form closes.
            Until(() => false, 0.5);
            Assert.True(answered);
        }

        [Fact]
        public void CapsLockTogglesTheLedAndTheKeepAliveResendsIt()
        {
            StartDevice();
            StartForm();
            Assert.True(Until(() => Leds == "0"));
            Press("--caps");
            Assert.True(Until(() => Leds == "2", 5));
            // The file comes back as "2" within 3 s without any new key, which can only come from
            // the keep-alive resending the LED state.
            File.Delete(Path.Combine(device.State, "leds"));
            Assert.True(Until(() => Leds == "2", 3));
            Press("--caps");
            Assert.True(Until(() => Leds == "0", 5));
        }

        /// <summary>Runs what is posted to it through the UI thread and keeps what that throws (Mono's Invoke would drop it).</summary>
        private class ThrowRecorder : SynchronizationContext
        {
            public readonly List<Exception> Errors = new List<Exception>();
            private readonly SynchronizationContext ui = new WindowsFormsSynchronizationContext();

            /// <summary>
            /// Only Post is overridden. Exceptions from work sent through Send are not recorded.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) =>
                ui.Post(s => { try { d(s); } catch (Exception e) { Errors.Add(e); } }, state);
        }

        [Fact]
        public void CapsLockWhileTheDeviceGoesAwayThrowsNothing()
        {
            StartDevice();
            StartForm();
            Assert.True(Until(() => Leds == "0"));
            var recorder = new ThrowRecorder();
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(recorder);
            // Nothing is pumped until the device is gone, so the LED update for Caps Lock finds no link.
            PressUnpumped("--caps");
            StopDevice();
            Assert.True(Until(() => Overlay.ToArgb() == Color.Red.ToArgb()));
            Until(() => false, 1);
            // Caps Lock of the X display back off for the other tests.
            Run("xdotool", "key Caps_Lock");
            // Restored before the assertion, so a failing assertion does not leave the recorder
            // current.
            SynchronizationContext.SetSynchronizationContext(context);
            Assert.Empty(recorder.Errors);
        }

        [Fact]
        public void NotPersonalizedRetriesAndReconnectsAfterTheDeviceWasAway()
        {
            StartDevice(null);
            StartForm();
            // Three attempts show it keeps retrying. The single "not personalized" entry shows a
            // repeated failure is logged once.
            Assert.True(Until(() => Regex.Matches(Log, "Connection State: Connecting").Count >= 3));
            Assert.Single(Regex.Matches(Log, "SecureBoard not personalized!"));
            Assert.True(Until(() => Overlay.ToArgb() == Color.Red.ToArgb()));

            // The certificate is added while the device runs, and the LEDs appearing show a retry
            // picked it up.
            Certificate("User", Path.Combine(device.State, "user"));
            Assert.True(Until(() => Leds != null));
            StopDevice();
            Assert.True(Until(() => Overlay.ToArgb() == Color.Red.ToArgb()));
            StartDevice();
            // After the reconnect the self-signed certificate with no CA set is yellow again, not
            // red.
            Assert.True(Until(() => Leds != null && Overlay.ToArgb() == Color.Yellow.ToArgb()));
        }

        [Fact]
        public void CertificateAuthorityAcceptsItsOwnAndRefusesOthers()
        {
            Certificate("CA", Path.Combine(dir, "ca"));
            // "Other" is self-signed, so a certificate signed by it does not chain to "CA".
            Certificate("Other", Path.Combine(dir, "other"));
            StartDevice("ca");
            StartForm(ca: File.ReadAllText(Path.Combine(dir, "ca.pem")));
            Assert.True(Until(() => Leds != null));
            // Lime only when the certificate verifies against the configured CA.
            Assert.Equal(Color.Lime.ToArgb(), Overlay.ToArgb());
            CloseForm();
            StopDevice();

            StartDevice("other");
            StartForm(ca: File.ReadAllText(Path.Combine(dir, "ca.pem")));
            Assert.True(Until(() => Log.Contains("certificate verify failed")), Log);
            Assert.Equal(Color.Red.ToArgb(), Overlay.ToArgb());
        }

        [Fact]
        public void BlockInputAlwaysOrWhileConnected()
        {
            StartForm(BlockInputCondition.Always);
            Assert.NotEqual(IntPtr.Zero, Hook);
            CloseForm();

            StartDevice();
            StartForm(BlockInputCondition.WhenConnected);
            // Right after Show nothing is connected yet, so WhenConnected has not installed the
            // hook.
            Assert.Equal(IntPtr.Zero, Hook);
            Assert.True(Until(() => Hook != IntPtr.Zero));
            StopDevice();
            Assert.True(Until(() => Hook == IntPtr.Zero));
        }

        [Fact]
        public void CtrlAltDelGoesToTheServiceCall()
        {
            StartDevice();
            StartForm();
            Assert.True(Until(() => Leds != null));
            Press("--cad");
            // Under Mono the service call throws NotImplementedException, and it ends up in the
            // log rather than ending the app.
            Assert.True(Until(() => Log.Contains("System.NotImplementedException") && Log.Contains("ServiceController")));
        }

        [Fact]
        public void StatusPipeDoesNotOpenUnderMonoAndClosingStillReleasesTheKeyboard()
        {
            StartForm(BlockInputCondition.Always);
            using (var client = new NamedPipeClientStream(".", StatusPipeServer.Name, PipeDirection.In))
                Assert.Throws<TimeoutException>(() => client.Connect(1000));
            // Under Mono the exception its Dispose throws on closing reaches no handler (README).
            CloseForm();
            Assert.True(form.IsDisposed);
            Assert.True(Until(() => Hook == IntPtr.Zero, 5));
        }

        [Fact]
        public void TrayMenuWithASeparatorTranslates()
        {
            using (var window = new Form())
            using (var icon = new NotifyIcon { Text = "SecureBoard", ContextMenuStrip = new ContextMenuStrip() })
            {
                icon.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Exit"));
                // The separator has no text of its own, and translating the menu must get past it.
                icon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
                LocalizationLib.Localization.TranslateForm(window, icon);
                Assert.Equal("Exit", icon.ContextMenuStrip.Items[0].Text);
            }
        }

        [Fact]
        public void VirtualKeyboardInjectsOnlyWhatChanged()
        {
            var box = FocusedTextBox();
            using (var keyboard = new VirtualKeyboard(new SecureBoard()))
            {
                void Report(byte modifiers, params byte[] keys)
                {
                    // 8-byte HID boot report: modifiers, a reserved byte, then up to six key
                    // usages. 0x04 to 0x08 are a to e, and 0x02 and 0x20 are left and right Shift.
                    var report = new byte[8];
                    report[0] = modifiers;
                    keys.CopyTo(report, 2);
                    keyboard.UpdateHidReport(report);
                }
                // a, the same report again, release, a and b.
                Report(0, 0x04); Report(0, 0x04); Report(0); Report(0, 0x04, 0x05); Report(0);
                // Left Shift and C, then right Shift replaces left while C is held; right Shift and D.
                Report(0x02); Report(0x02, 0x06); Report(0x20, 0x06); Report(0x20); Report(0x20, 0x07);
                // ReleaseKeys lets go of Shift and D: e comes out small.
                keyboard.ReleaseKeys(); Report(0, 0x08); Report(0);
                // Only key downs new to a report type: the repeated a and the held C give nothing,
                // giving "aab", "CD" and "e".
                Assert.True(Until(() => box.Text == "aabCDe", 5), box.Text);
            }
        }
    }
}
