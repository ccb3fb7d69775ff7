using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using AeroWizard;
using DevicePersonalization;
using OpenSsl;
using SecureBoardLib;
using UsbHid;
using Xunit;

namespace Tests.DevicePersonalization
{
    /// <summary>Installing certificates on the keyboard stand-in, and the HID/TLS/control layers below it.</summary>
    public class InstallTests : IClassFixture<CaFixture>
    {
        private readonly CaFixture _ca;

        public InstallTests(CaFixture ca) => _ca = ca;

        /// <summary>
        /// Base arguments for a silent install that signs with the shared CA; more supplies the
        /// common name and other options.
        /// </summary>
        private string[] InstallNew(params string[] more) => new[] { "/Task", "InstallNewCertificate", "/silent", "/LoadCertificate", _ca.Cert,
            "/LoadPrivateKey", _ca.Key, "/LoadPassword", CaFixture.Password, "/Country", "DE", "/Organization", "Org" }.Concat(more).ToArray();

        /// <summary>
        /// openssl prints "sha256 Fingerprint=AB:CD:..."; the part after '=' is the colon-separated
        /// hash.
        /// </summary>
        private static string Fingerprint(string cert) => Dp.OpenSsl($"x509 -noout -fingerprint -sha256 -in {cert}").Out.Split('=')[1].Trim();

        /// <summary>
        /// A certificate signed by the shared CA whose key is stored under the password "up".
        /// </summary>
        private (string Cert, string Key) UserCertificate()
        {
            string cert = Forms.Temp(".crt"), key = Forms.Temp(".key");
            Assert.Equal(0, Dp.Run("/Task", "CreateCertificate", "/silent", "/LoadCertificate", _ca.Cert, "/LoadPrivateKey", _ca.Key, "/LoadPassword", CaFixture.Password,
                "/CommonName", "Existing", "/Organization", "Org", "/SaveCertificate", cert, "/SavePrivateKey", key, "/SavePassword", "up").Code);
            return (cert, key);
        }

        [Fact]
        public void SilentInstallNewFillsTheCommonNameFromTheDeviceAndUploadsTheCAFingerprint()
        {
            using (var device = new DeviceStandIn("SN41", "4.3.2.1"))
            {
                // /ClientRootCA comes last with no value; the device still ends up with the loaded
                // CA's fingerprint.
                var r = Dp.Run(InstallNew("/CommonName", "Board {SerialNumber} {FirmwareVersion}", "/ClientRootCA"));
                Assert.Equal(0, r.Code);
                Assert.Contains("is now personalized with a user certificate", r.Out);
                var stored = Path.Combine(device.State, "user.pem");
                Assert.Contains(": OK", Dp.OpenSsl($"verify -CAfile {_ca.Cert} {stored}").Out);
                Assert.Contains("CN = Board SN41 4.3.2.1", Dp.OpenSsl($"x509 -noout -subject -in {stored}").Out);
                Assert.Equal(Fingerprint(_ca.Cert), device.Read("rootca.sha256").Trim());
            }
        }

        [Fact]
        public void SilentInstallExistingUploadsTheCertificateAndAGivenClientCA()
        {
            var (cert, key) = UserCertificate();
            using (var device = new DeviceStandIn("SN42"))
            {
                Assert.Equal(0, Dp.Run("/Task", "InstallCertificate", "/silent", "/LoadCertificate", cert, "/LoadPrivateKey", key, "/LoadPassword", "up",
                    "/ClientRootCA", cert).Code);
                Assert.Equal(File.ReadAllText(cert).Trim(), device.Read("user.pem").Trim());
                Assert.Equal(Fingerprint(cert), device.Read("rootca.sha256").Trim());
            }
        }

        [Fact]
        public void WithoutADeviceTheTaskAndTheUploadPageReportItNotFound()
        {
            Environment.SetEnvironmentVariable("SECUREBOARD_HID_DIR", DeviceStandIn.HidDir);
            var r = Dp.Run(InstallNew("/CommonName", "Board"));
            Assert.NotEqual(0, r.Code);
            Assert.Contains("Secure Keyboard not found!", r.Err);

            using (var w = Dp.Open())
            {
                GoToUpload(w, "Install New User Certificate", "wizpgLoad", "wizpgCert");
                var page = Forms.Find<WizardPage>(w, "wizpgUpload");
                Assert.Equal("Secure Keyboard not found!", Forms.Find<Label>(w, "labelUploadResult").Text);
                // After a failed upload the user can go back or cancel but not go on.
                Assert.True(page.AllowBack && page.AllowCancel && !page.AllowNext);
            }
        }

        [Fact]
        public void WizardInstallsANewCertificateAndRepeatsWithTheValuesKept()
        {
            using (var device = new DeviceStandIn("SN43"))
            using (var w = Dp.Open())
            {
                GoToUpload(w, "Install New User Certificate", "wizpgLoad", "wizpgCert");
                Assert.Contains("is now personalized", Forms.Find<Label>(w, "labelUploadResult").Text);
                Assert.NotNull(Forms.Find<PictureBox>(w, "pictureBoxUploadResult").Image);
                Assert.Contains(": OK", Dp.OpenSsl($"verify -CAfile {_ca.Cert} {Path.Combine(device.State, "user.pem")}").Out);

                // With Repeat checked, Next returns to the install page with the values kept, and
                // the wizard stays open.
                Forms.Find<CheckBox>(w, "checkBoxRepeat").Checked = true;
                Forms.Next(w, "wizpgUpload");
                Assert.True(w.Visible);
                Assert.True(Forms.Find<WizardPage>(w, "wizpgInstall").Visible);
                // The common name keeps what was typed; it is not replaced by the device's serial
                // number.
                Assert.Equal("Board SN", Forms.Find<TextBox>(w, "textBoxCommonName").Text);
            }
        }

        [Fact]
        public void ExtendedWizardInstallsAnExistingCertificateWithItsClientCA()
        {
            var (cert, key) = UserCertificate();
            using (var device = new DeviceStandIn("SN44"))
            using (var w = Dp.Open(extended: true))
            {
                GoToUpload(w, "Install Existing User Certificate", "wizpgLoad", "wizpgClientCA", () =>
                {
                    Dp.Set(w, "textBoxLoadCertFile", cert);
                    Dp.Set(w, "textBoxLoadKeyFile", key);
                    Dp.Set(w, "textBoxLoadPassword", "up");
                }, () =>
                {
                    Forms.Find<RadioButton>(w, "radioButtonOtherClientCA").Checked = true;
                    Dp.Set(w, "textBoxClientCertFile", _ca.Cert);
                });
                Assert.Contains("is now personalized", Forms.Find<Label>(w, "labelUploadResult").Text);
                Assert.Equal(File.ReadAllText(cert).Trim(), device.Read("user.pem").Trim());
                Assert.Equal(Fingerprint(_ca.Cert), device.Read("rootca.sha256").Trim());
            }
        }

        /// <summary>Picks the task, fills the first page with the CA (or runs fill), passes the pages to the install page and uploads.</summary>
        private void GoToUpload(Form w, string task, string first, string second, Action fill = null, Action fillSecond = null)
        {
            Forms.Task(w, task);
            if (fill == null)
            {
                Dp.Set(w, "textBoxLoadCertFile", _ca.Cert);
                Dp.Set(w, "textBoxLoadKeyFile", _ca.Key);
                Dp.Set(w, "textBoxLoadPassword", CaFixture.Password);
                // Reassigned so that the fill() call on the certificate page enters the common
                // name.
                fill = () => Dp.Set(w, "textBoxCommonName", "Board SN");
            }
            else fill();
            Forms.Next(w, first);
            // Only the certificate page takes a common name and organization; other second pages
            // are filled by fillSecond.
            if (second == "wizpgCert") { fill(); Dp.Set(w, "textBoxOrganization", "Org"); }
            fillSecond?.Invoke();
            Forms.Next(w, second);
            // The install page holds Next until the reset box is checked.
            Assert.False(Forms.Find<WizardPage>(w, "wizpgInstall").AllowNext);
            Forms.Find<CheckBox>(w, "checkBoxReset").Checked = true;
            Forms.Next(w, "wizpgInstall");
            // The upload runs asynchronously, so messages are pumped until the result label shows
            // text.
            Forms.Pump(() => Forms.Find<Label>(w, "labelUploadResult").Text.Length > 0);
        }

        [Fact]
        public void DevicePropertiesReplaceTheirPlaceholders()
        {
            Assert.True(SecureBoardDevice.HasProperties("CN {FirmwareVersion}"));
            // Placeholder names are case-sensitive; {serialnumber} is no property.
            Assert.False(SecureBoardDevice.HasProperties("CN {serialnumber}"));
            using (var device = new DeviceStandIn("SN45", "9.8.7.6"))
            using (var dev = new SecureBoardDevice())
            {
                // Replacing before ConnectAsync throws, since no device values are known yet.
                Assert.Throws<InvalidOperationException>(() => dev.ReplaceProperties("{SerialNumber}"));
                Assert.True(dev.ConnectAsync().Result);
                // Every occurrence is replaced, and the lowercase name is left as it is.
                Assert.Equal("B SN45 9.8.7.6 SN45 {serialnumber}", dev.ReplaceProperties("B {SerialNumber} {FirmwareVersion} {SerialNumber} {serialnumber}"));
            }
        }

        [Fact]
        public void ControlRequestsGetRepliesOrStallsOverTcp()
        {
            int port = new Random().Next(20000, 40000);
            using (var device = new DeviceStandIn("SN46", "1.0.2.3", port))
            using (var board = new SecureBoard())
            {
                // The connection is checked against the factory CA shipped in the resources.
                var factory = X509.FromPEMString(global::DevicePersonalization.Properties.Resources.FactoryCA);
                board.ConnectTcpAsync("127.0.0.1", port, factory, null).Wait();
                Assert.Equal("1.0.2.3", board.GetFirmwareVersion().Result);
                Assert.False(board.SetRunning(true).Result); // stalled: no user certificate yet
                Assert.False(board.IsRunning);
                Assert.True(board.SetLeds(false, true).Result);
                Assert.Equal("2", device.Read("leds").Trim());
            }
        }

        [Fact]
        public void HidReportsCarryRecordsPaddedAndHandThemOutInPiecesUntilAReset()
        {
            // A unique path so parallel or repeated runs do not collide on the socket file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sock");
            using (var listener = new Socket(AddressFamily.Unix, SocketType.Seqpacket, ProtocolType.Unspecified))
            {
                listener.Bind(new UnixEndPoint(path));
                listener.Listen(1);
                using (var hid = new SecureBoardHidDevice(path))
                using (var peer = listener.Accept())
                {
                    // A TLS application-data record: type 0x17, version 3,3, length 0x0041 = 65,
                    // so 5 + 65 = 70 bytes in all.
                    var record = new byte[] { 0x17, 3, 3, 0, 65 }.Concat(Enumerable.Range(1, 65).Select(i => (byte)i)).ToArray();
                    hid.Write(record, 0, 3); // held until the header and payload are complete
                    // 3 + 67 completes the 70-byte record, which is then sent.
                    hid.Write(record, 3, 67);
                    var report = new byte[100];
                    // Each HID report is 65 bytes: report ID 0 and 64 data bytes. The first
                    // carries record bytes 0-63.
                    Assert.Equal(65, peer.Receive(report));
                    Assert.Equal(new byte[] { 0 }.Concat(record.Take(64)), report.Take(65));
                    Assert.Equal(65, peer.Receive(report));
                    // The second carries the last 6 record bytes and 58 bytes of 0xFF padding: 1 +
                    // 6 + 58 = 65.
                    Assert.Equal(new byte[] { 0 }.Concat(record.Skip(64)).Concat(Enumerable.Repeat((byte)0xFF, 58)), report.Take(65));

                    peer.Send(new byte[] { 0 }.Concat(record.Take(64)).ToArray());
                    peer.Send(new byte[] { 0 }.Concat(record.Skip(64)).Concat(Enumerable.Repeat((byte)0xFF, 58)).ToArray());
                    var read = new List<int>();
                    var received = new List<byte>();
                    while (received.Count < record.Length)
                    {
                        var n = hid.ReadAsync(report, 0, 50).Result;
                        read.Add(n);
                        received.AddRange(report.Take(n));
                    }
                    // A read never crosses a report: 50 from the first, its remaining 14, then the
                    // 6 of the second, 70 in all.
                    Assert.Equal(new[] { 50, 14, 6 }, read);
                    Assert.Equal(record, received);
                    Assert.True(hid.PendingApplicationData);

                    // A reset drops a partly written and a partly read record.
                    peer.ReceiveTimeout = 2000;
                    var first = new byte[] { 0 }.Concat(record.Take(64)).ToArray();
                    // Leaves 3 header bytes held, and the read below leaves 14 of the first report
                    // unread.
                    hid.Write(record, 0, 3);
                    peer.Send(first);
                    Assert.Equal(50, hid.ReadAsync(report, 0, 50).Result);
                    hid.ResetAsync().Wait();
                    Assert.Equal(65, peer.Receive(report)); // the cancel record
                    hid.Write(record, 0, record.Length);
                    Assert.Equal(65, peer.Receive(report));
                    // The first report after the reset starts the new record, so the 3 held bytes
                    // were dropped.
                    Assert.Equal(first, report.Take(65));
                    peer.Send(first);
                    // 64 bytes, not 14 + 64: the unread rest from before the reset was dropped.
                    Assert.Equal(64, hid.ReadAsync(report, 0, 100).Result);
                    Assert.Equal(record.Take(64), report.Take(64));
                }
            }
            File.Delete(path);
        }

        /// <summary>A unix socket address (sockaddr_un) for the test's own HID peer.</summary>
        private class UnixEndPoint : EndPoint
        {
            private readonly string _path;

            public UnixEndPoint(string path) => _path = path;

            public override AddressFamily AddressFamily => AddressFamily.Unix;

            public override SocketAddress Serialize()
            {
                var bytes = Encoding.UTF8.GetBytes(_path);
                // sockaddr_un: two bytes of family, then the path; the extra byte leaves a
                // terminating zero.
                var address = new SocketAddress(AddressFamily.Unix, bytes.Length + 3);
                for (int i = 0; i < bytes.Length; i++) address[2 + i] = bytes[i];
                return address;
            }

            /// <summary>
            /// Returns this rather than decoding the address.
            /// </summary>
            public override EndPoint Create(SocketAddress address) => this;
        }

        [Fact]
        public void ADroppedConnectionFailsAControlRequestWaitingForAnother()
        {
            int port = new Random().Next(20000, 40000);
            // Not in a using block: it is disposed in the middle of the test to drop the
            // connection.
            var device = new DeviceStandIn("SN47", "1.0.2.3", port);
            using (var board = new SecureBoard())
            {
                board.ConnectTcpAsync("127.0.0.1", port, X509.FromPEMString(global::DevicePersonalization.Properties.Resources.FactoryCA), null).Wait();
                board.GetFirmwareVersion(); // holds the control transfer until its reply
                var second = board.SetLeds(false, true);
                device.Dispose(); // the connection drops
                // The queued request fails once the connection drops instead of waiting for a
                // reply.
                Assert.Throws<AggregateException>(() => second.Wait(10000));
            }
        }
    }
}
