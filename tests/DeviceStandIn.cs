using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Runs the keyboard stand-in (stubs/device) for a test, registered in a scratch HID folder that
    /// the native stand-in reads from SECUREBOARD_HID_DIR; Dispose stops it and removes its files.
    /// </summary>
    public sealed class DeviceStandIn : IDisposable
    {
        public static readonly string HidDir = Path.Combine(Path.GetTempPath(), "hid-" + Guid.NewGuid().ToString("N"));

        private readonly Process _process;

        public DeviceStandIn(string serial, string firmware = "1.2.3.4", int tcpPort = 0)
        {
            Serial = serial;
            Environment.SetEnvironmentVariable("SECUREBOARD_HID_DIR", HidDir);
            State = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "device", "secureboard_device.py");
            var info = new ProcessStartInfo("python3", $"\"{script}\" --serial {serial} --firmware {firmware} --state \"{State}\""
                + (tcpPort > 0 ? " --tcp " + tcpPort : ""))
            { UseShellExecute = false, RedirectStandardError = true };
            _process = Process.Start(info);
            var ready = new ManualResetEventSlim();
            _process.ErrorDataReceived += (s, e) => { if (e.Data?.Contains("ready:") == true) ready.Set(); };
            _process.BeginErrorReadLine();
            if (!ready.Wait(30000)) throw new TimeoutException("device stand-in did not start");
        }

        public string Serial { get; }

        /// <summary>The stand-in's state folder: user.pem, user.key, rootca.sha256 once installed.</summary>
        public string State { get; }

        public string Read(string file) => File.ReadAllText(Path.Combine(State, file));

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            foreach (var ext in new[] { ".info", ".sock" }) File.Delete(Path.Combine(HidDir, Serial + ext));
            Directory.Delete(State, true);
        }
    }
}
