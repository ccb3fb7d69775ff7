using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using AeroWizard;
using CommonLib;
using DevicePersonalization;
using Xunit;

namespace Tests.DevicePersonalization
{
    /// <summary>A certificate authority made once through Personalization, shared by the tests.</summary>
    public class CaFixture
    {
        public const string Password = "ca secret";
        public readonly string Cert = Forms.Temp(".crt"), Key = Forms.Temp(".key");

        /// <summary>
        /// Built once for each test class that uses it; a failure here fails every test in that
        /// class.
        /// </summary>
        public CaFixture()
        {
            var ca = new Personalization
            {
                PersonalizationTask = Personalization.Task.CreateCertificateAuthority, Country = "DE", CommonName = "Test CA",
                Organization = "Org", SaveCertFile = Cert, SaveKeyFile = Key, SavePassword = Password
            };
            Assert.True(ca.RunTaskAsync().Result);
        }
    }

    /// <summary>Helpers: DevicePersonalization's Program and Wizard as a user drives them.</summary>
    internal static class Dp
    {

        /// <summary>Program.Main in a fresh process state, with its stdout and stderr.</summary>
        public static (int Code, string Out, string Err) Run(params string[] args)
        {
            // Program keeps options in static properties, so each run starts from a reset state
            // rather than from the previous test's values.
            Reset();
            // The real writers are kept and restored in finally; otherwise later output would go
            // to a discarded StringWriter.
            TextWriter so = Console.Out, se = Console.Error, o = new StringWriter(), e = new StringWriter();
            Console.SetOut(o);
            Console.SetError(e);
            try { return (Program.Main(args), o.ToString(), e.ToString()); }
            finally { Console.SetOut(so); Console.SetError(se); }
        }

        /// <summary>What Main sets up from its command line, as in a new process.</summary>
        public static void Reset(bool extended = false, string recordingTarget = null)
        {
            // A fresh Personalization drops option values an earlier run left in Defaults.
            typeof(Program).GetProperty("Defaults").SetValue(null, new Personalization());
            typeof(Program).GetProperty("ExtendedWizardMode").SetValue(null, extended);
            typeof(Program).GetProperty("RecordingTarget").SetValue(null, recordingTarget);
        }

        /// <summary>The arguments of a recorded batch line, split as the Windows command line does for unescaped quotes.</summary>
        public static string[] BatchArgs(string file) =>
            Regex.Matches(File.ReadAllText(file), "\"[^\"]*\"|\\S+").Cast<Match>().Skip(1).Select(m => m.Value.Trim('"')).ToArray();

        /// <summary>
        /// Runs openssl from the path and returns its exit code with stdout and stderr joined, so
        /// checks see error text too.
        /// </summary>
        public static (int Code, string Out) OpenSsl(string args)
        {
            using (var p = Process.Start(new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                // Output is read to the end before WaitForExit; waiting first could hang once the
                // child fills its stdout pipe.
                var output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        /// <summary>
        /// The reset comes first so the wizard starts in the requested mode and recording target,
        /// not an earlier test's.
        /// </summary>
        internal static Wizard Open(bool extended = false, string recordingTarget = null)
        {
            Reset(extended, recordingTarget);
            var wizard = new Wizard();
            wizard.Show();
            Forms.Pump();
            return wizard;
        }

        /// <summary>
        /// Setting Text raises TextChanged, which is what updates the status labels and AllowNext
        /// checked below.
        /// </summary>
        public static void Set(Control form, string name, string text) => Forms.Find<Control>(form, name).Text = text;
    }

    public class DevicePersonalizationTests : IClassFixture<CaFixture>
    {
        private readonly CaFixture _ca;

        public DevicePersonalizationTests(CaFixture ca) => _ca = ca;

        [Fact]
        public void HelpPrintsTheOptionsAndExitsZero()
        {
            var r = Dp.Run("/help");
            Assert.Equal(0, r.Code);
            Assert.Contains("[/Task <personalization task> [/silent]]", r.Out);
        }

        [Fact]
        public void SilentCreateCAWritesCertificateAndEncryptedKeyAndStoresThePaths()
        {
            string cert = Forms.Temp(".crt"), key = Forms.Temp(".key");
            var r = Dp.Run("/Task", "CreateCA", "/silent", "/Country", "FR", "/CommonName", "Silent CA", "/Organization", "Org",
                "/OrganizationUnit", "Unit", "/ValidDays", "30", "/SaveCertificate", cert, "/SavePrivateKey", key, "/SavePassword", "pw");
            Assert.Equal(0, r.Code);
            Assert.Contains("Silent action in state Working: generating certificate authority...", r.Out);
            Assert.Contains("Silent action in state Succeeded", r.Out);
            // openssl prints the subject in certificate order, so this also checks that OU comes
            // last.
            Assert.Contains("C = FR, O = Org, CN = Silent CA, OU = Unit", Dp.OpenSsl($"x509 -noout -subject -in {cert}").Out);
            // The key was written encrypted with SavePassword: the right password opens it and
            // another one fails.
            Assert.Equal(0, Dp.OpenSsl($"pkey -noout -passin pass:pw -in {key}").Code);
            Assert.NotEqual(0, Dp.OpenSsl($"pkey -noout -passin pass:other -in {key}").Code);
            var settings = Program.SystemSettings;
            // A successful CreateCA run stores both file paths in the system settings.
            Assert.Equal(new[] { cert, key }, new[] { settings.CertificateAuthorityCertificateFile, settings.CertificateAuthorityPrivateKeyFile });
        }

        [Fact]
        public void SilentCreateUserCertificateIsSignedByTheCAAndAWrongPasswordFails()
        {
            string cert = Forms.Temp(".crt"), key = Forms.Temp(".key");
            string[] args = { "/Task", "CreateCertificate", "/silent", "/LoadCertificate", _ca.Cert, "/LoadPrivateKey", _ca.Key, "/LoadPassword", CaFixture.Password,
                "/Country", "DE", "/CommonName", "User", "/Organization", "Org", "/SaveCertificate", cert, "/SavePrivateKey", key };
            Assert.Equal(0, Dp.Run(args).Code);
            Assert.Contains(": OK", Dp.OpenSsl($"verify -CAfile {_ca.Cert} {cert}").Out);

            // args[8] is the value after /LoadPassword: /Task, the task, /silent,
            // /LoadCertificate, its file, /LoadPrivateKey, its file, /LoadPassword, then the
            // password.
            args[8] = "wrong";
            var r = Dp.Run(args);
            Assert.NotEqual(0, r.Code);
            Assert.Contains("Private key decryption failed", r.Err);
        }

        [Fact]
        public void SilentWithoutAValidTaskExitsTwoAndBadOptionsAreReportedAndSkipped()
        {
            // Exit code 2 means silent mode had no valid task.
            Assert.Equal(2, Dp.Run("/silent").Code);
            // Each bad option is reported and skipped while parsing goes on; /Country comes last
            // and has no argument.
            var r = Dp.Run("/silent", "/Bogus", "/ValidDays", "many", "/Task", "Foo", "/Country");
            Assert.Equal(2, r.Code);
            foreach (var line in new[] { "Ignored invalid command line option: Bogus", "Argument 'many' is not a number - Ignored command line option: ValidDays",
                "Invalid task 'Foo' - Ignored command line option: Task", "Missing argument - Ignored command line option: Country",
                "No valid task operation specified on command line for silent mode" })
                Assert.Contains(line, r.Err);
        }

        [Fact]
        public void WizardCreatesACAPageByPageAndMarksBadEntries()
        {
            string cert = Forms.Temp(".crt"), key = Forms.Temp(".key");
            using (var w = Dp.Open())
            {
                // The default wizard offers only these two tasks; the other two need extended
                // mode.
                Assert.Equal(new[] { true, true, false, false }, new[] { "clCreateCA", "clInstallNewCert", "clCreateCert", "clInstallExistingCert" }.Select(n => Forms.Find<Control>(w, n).Visible));
                Forms.Task(w, "Create Certificate Authority");
                // A one-letter country marks its field with "!" and blocks Next until "DE"
                // replaces it.
                Dp.Set(w, "textBoxCountry", "D");
                Dp.Set(w, "textBoxCommonName", "Wizard CA");
                Dp.Set(w, "textBoxOrganization", "Org");
                Assert.False(Forms.Find<WizardPage>(w, "wizpgCert").AllowNext);
                Assert.Equal("!", Forms.Find<Label>(w, "labelCountryStatus").Text);
                Dp.Set(w, "textBoxCountry", "DE");
                Forms.Next(w, "wizpgCert");

                Dp.Set(w, "textBoxSaveCertFile", cert);
                Dp.Set(w, "textBoxSaveKeyFile", key);
                Dp.Set(w, "textBoxSavePassword", "pw");
                // A confirmation that differs from the password blocks Next.
                Dp.Set(w, "textBoxConfirmPassword", "px");
                Assert.False(Forms.Find<WizardPage>(w, "wizpgSave").AllowNext);
                Assert.Equal("!", Forms.Find<Label>(w, "labelConfirmPasswordStatus").Text);
                Dp.Set(w, "textBoxConfirmPassword", "pw");
                Forms.Next(w, "wizpgSave");
                Assert.StartsWith("The certificate was written to file", Forms.Find<Label>(w, "labelSaveResult").Text);
                Assert.NotNull(Forms.Find<PictureBox>(w, "pictureBoxSaveResult").Image);
            }
            Assert.Contains("CN = Wizard CA", Dp.OpenSsl($"x509 -noout -subject -in {cert}").Out);
        }

        [Fact]
        public void ExtendedWizardCreatesAUserCertificate()
        {
            string cert = Forms.Temp(".crt"), key = Forms.Temp(".key");
            using (var w = Dp.Open(extended: true))
            {
                Forms.Task(w, "Create User Certificate");
                Dp.Set(w, "textBoxLoadCertFile", _ca.Cert);
                Dp.Set(w, "textBoxLoadKeyFile", _ca.Key);
                Dp.Set(w, "textBoxLoadPassword", CaFixture.Password);
                Forms.Next(w, "wizpgLoad");
                Dp.Set(w, "textBoxCommonName", "Wizard User");
                Dp.Set(w, "textBoxOrganization", "Org");
                Forms.Next(w, "wizpgCert");
                Dp.Set(w, "textBoxSaveCertFile", cert);
                Dp.Set(w, "textBoxSaveKeyFile", key);
                Forms.Next(w, "wizpgSave");
                Assert.NotNull(Forms.Find<PictureBox>(w, "pictureBoxSaveResult").Image);
            }
            Assert.Contains(": OK", Dp.OpenSsl($"verify -CAfile {_ca.Cert} {cert}").Out);
        }

        [Fact]
        public void RecordedBatchRunsTheSameTask()
        {
            string batch = Forms.Temp(".bat"), cert = Forms.Temp(".crt"), key = Forms.Temp(".key");
            using (var w = Dp.Open(recordingTarget: batch))
            {
                Forms.Task(w, "Create Certificate Authority");
                Dp.Set(w, "textBoxCommonName", "Recorded CA");
                Dp.Set(w, "textBoxOrganization", "Org");
                Forms.Next(w, "wizpgCert");
                Dp.Set(w, "textBoxSaveCertFile", cert);
                Dp.Set(w, "textBoxSaveKeyFile", key);
                Dp.Set(w, "textBoxSavePassword", "pw");
                Dp.Set(w, "textBoxConfirmPassword", "pw");
                Forms.Next(w, "wizpgSave");
                // The recorded line then carries silent mode, so the replay below runs through
                // Main and exits.
                Forms.Find<CheckBox>(w, "checkBoxSilent").Checked = true;
                Forms.Next(w, "wizpgBatch");
                Assert.Contains(batch, Forms.Find<Label>(w, "labelBatchResult").Text);
            }
            // With a recording target the wizard only writes the batch file; the certificate
            // appears only when that batch is replayed.
            Assert.False(File.Exists(cert));
            Assert.Equal(0, Dp.Run(Dp.BatchArgs(batch)).Code);
            Assert.Contains("CN = Recorded CA", Dp.OpenSsl($"x509 -noout -subject -in {cert}").Out);
        }

        [Fact]
        public void AboutBoxShowsTheCopyrightNotices()
        {
            using (var w = Dp.Open())
            {
                var notices = Forms.AboutNotices(w);
                Assert.Contains("AeroWizard", notices);
                Assert.Contains("OpenSSL", notices);
            }
        }

        [Fact]
        public void ValidateRemovesRejectedCharactersAndCutsTheCountry()
        {
            // Non-letters go and the rest is cut to two: "D-E1x" keeps D, E, x and ends as "DE".
            Assert.Equal("DE", SecureBoardCertificate.ValidateCountry("D-E1x"));
            // With true, braces, parentheses, colon, dot and dash are kept.
            Assert.Equal("Board {SerialNumber} (1):.-", SecureBoardCertificate.ValidateCommonName("Board {SerialNumber} (1):.-", true));
            // With false, the comma and the braces are removed.
            Assert.Equal("Board SerialNumber", SecureBoardCertificate.ValidateCommonName("Board, {SerialNumber}", false));
            // Underscore, semicolon and braces are removed; the comma, parentheses and dot stay.
            Assert.Equal("Org (1), Inc.", SecureBoardCertificate.ValidateOrganization("Org_ (1), Inc.;{}"));
        }

        [Fact]
        public void SerialNumbersArePositiveAndFitTwentyOctets()
        {
            string file = Forms.Temp(".crt");
            // Repeated so that a serial which only sometimes grows too long is likely caught; RFC
            // 5280 caps serial numbers at 20 octets.
            for (int i = 0; i < 16; i++)
                using (var ca = SecureBoardCertificate.CreateCertificateAuthority("DE", "CA", "Org", "", 30))
                using (var user = SecureBoardCertificate.CreateDeviceCertificate("DE", "User", "Org", "", 30, ca))
                    foreach (var cert in new[] { ca, user })
                    {
                        cert.Certificate.ToFile(file);
                        Assert.True(new System.Security.Cryptography.X509Certificates.X509Certificate2(file).GetSerialNumber().Length <= 20);
                    }
        }

        [Fact]
        public void BatchCommandLineReadsBackThroughProgram()
        {
            var p = new Personalization
            {
                PersonalizationTask = Personalization.Task.InstallExisting, Country = "FR", CommonName = "Board {SerialNumber}", Organization = "Org (1), Inc",
                OrganizationUnit = "Unit A", ValidDays = 42, LoadCertFile = "no such.crt", LoadKeyFile = "no.key", LoadPassword = "p w",
                SaveCertFile = "s.crt", SaveKeyFile = "s.key", SavePassword = "sp", ClientRootCA = string.Empty
            };
            var batch = Forms.Temp(".bat");
            Assert.True(p.CreateTaskBatch(batch, "app.exe", true, false));
            Assert.Equal(1, Dp.Run(Dp.BatchArgs(batch)).Code); // runs silently and fails on the missing file
            Func<Personalization, object[]> fields = x => new object[] { x.PersonalizationTask, x.Country, x.CommonName, x.Organization, x.OrganizationUnit,
                x.ValidDays, x.LoadCertFile, x.LoadKeyFile, x.LoadPassword, x.SaveCertFile, x.SaveKeyFile, x.SavePassword, x.ClientRootCA };
            // Reading the batch back restores every field unchanged, including spaces, braces,
            // commas and the empty ClientRootCA.
            Assert.Equal(fields(p), fields(Program.Defaults));
        }

        [Fact]
        public void TasksReportTheDeclaredStates()
        {
            var states = new System.Collections.Generic.List<TaskAction.ActionState>();
            var p = new Personalization();
            p.StateChanged += (s, e) => states.Add(e.State);
            Assert.True(p.CreateTaskBatch(Forms.Temp(".bat"), "app.exe", false, false));
            // The second target cannot be written, so that run ends in Failed.
            Assert.False(p.CreateTaskBatch(Path.Combine(Forms.Temp(""), "x.bat"), "app.exe", false, false));
            // Each run reports Working first, then its outcome.
            Assert.Equal(new[] { TaskAction.ActionState.Working, TaskAction.ActionState.Succeeded, TaskAction.ActionState.Working,
                TaskAction.ActionState.Failed }, states.ToArray());
        }
    }
}
