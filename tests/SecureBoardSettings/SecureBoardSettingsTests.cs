using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AeroWizard;
using CommonLib;
using DalriLin;
using Microsoft.Win32;
using SecureBoardSettings;
using Xunit;
using static Tests.Forms;

namespace Tests.SecureBoardSettings
{
    /// <summary>
    /// The jobs of SecureBoardSettings through its Program and Wizard, on the HKLM key SettingsLib reads (run with
    /// MONO_REGISTRY_PATH pointing at a scratch folder, as test.sh does).
    /// </summary>
    public class SecureBoardSettingsTests
    {
        /// <summary>
        /// SettingsLib reads this HKLM key and the import test's file names it, so all three must
        /// stay the same.
        /// </summary>
        private const string Key = @"SOFTWARE\Callarix\SecureBoard";
        private const string Pem = "-----BEGIN CERTIFICATE-----\nMIIB\n-----END CERTIFICATE-----\n";

        /// <summary>
        /// Deletes the whole tree without throwing if it is missing, so each test starts from an
        /// empty key. The values are stored as strings that SettingsLib parses back into its types.
        /// </summary>
        private static void SetRegistry(bool values)
        {
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            if (!values) return;
            using (var key = Registry.LocalMachine.CreateSubKey(Key))
            {
                key.SetValue(Settings.BlockInputRegName, "Always");
                key.SetValue(Settings.LogLevelRegName, "Warning");
                key.SetValue(Settings.CertificateAuthorityRegName, Pem + Pem);
            }
        }

        private static void AssertRegistryHasValues()
        {
            using (var settings = new SettingsLib.Settings(Registry.LocalMachine))
            {
                Assert.Equal(SettingsLib.BlockInputCondition.Always, settings.BlockInputCondition);
                Assert.Equal(System.Diagnostics.EventLogEntryType.Warning, settings.LogLevel);
                Assert.Equal(Pem + Pem, settings.CertificateAuthority);
            }
        }

        /// <summary>
        /// Show and then Pump so the first page exists before controls are looked up. With a
        /// recordingTarget, finishing writes a command line to that file instead of running the
        /// task.
        /// </summary>
        private static Wizard Open(string recordingTarget = null)
        {
            var wizard = new Wizard(new Settings(), GalveRelBase.Flags.SysMenuAbout, recordingTarget);
            wizard.Show();
            Pump();
            return wizard;
        }


        [Fact]
        public void WizardOpensOnItsTasksAndShowsAbout()
        {
            using (var wizard = Open())
            {
                var links = Find<WizardPage>(wizard, "wizpgTask").Controls.OfType<CommandLink>().Select(c => c.Text);
                Assert.Equal(new[] { "&Export SECURE BOARD settings", "&Import SECURE BOARD settings" }, links);

                var notices = AboutNotices(wizard);
                Assert.Contains("AeroWizard", notices);
                Assert.Contains(LocalizationLib.Localization.Copyright.Trim(), notices);
            }
        }

        [Fact]
        public void WizardExportsTheRegistryValues()
        {
            SetRegistry(true);
            string path = Temp(".reg");
            using (var wizard = Open())
            {
                Task(wizard, "Export");
                Assert.True(Find<CheckBox>(wizard, "checkBoxBlockInput").Checked);
                // The label shows the registry string as stored.
                Assert.Equal("Warning", Find<Control>(wizard, "labelLogLevel").Text);
                Next(wizard, "wizpgSettings");
                Find<TextBox>(wizard, "textBoxSavePath").Text = path;
                Next(wizard, "wizpgSave");
                Assert.Contains("were exported", Find<Label>(wizard, "labelSaveResult").Text);
            }
            var file = SecureBoardRegFile.Load(path);
            Assert.Equal(new[] { "Always", "Warning", Pem + Pem }, new[] { file.BlockInput, file.LogLevel, file.CertificateAuthority });
        }

        [Fact]
        public void WizardImportsAFileAndRefusesOthers()
        {
            SetRegistry(true);
            // The path is filled by a silent export before the registry is cleared, so the import
            // must restore every value.
            string path = Temp(".reg"), bad = Temp(".reg"), empty = Temp(".reg");
            Assert.Equal(0, Program.Main(new[] { "/Task", "Export", "/Save", path, "/silent" }));
            // Plain PEM has no header, so it is not a registry file. The empty file has the key
            // but no values. Next must stay disabled for both.
            File.WriteAllText(bad, Pem);
            File.WriteAllText(empty, "REGEDIT4\r\n[HKEY_LOCAL_MACHINE\\SOFTWARE\\Callarix\\SecureBoard]\r\n");
            SetRegistry(false);
            using (var wizard = Open())
            {
                Task(wizard, "Import");
                var load = Find<WizardPage>(wizard, "wizpgLoad");
                var status = Find<Label>(wizard, "labelInputFileStatus");
                Find<TextBox>(wizard, "textBoxLoadPath").Text = bad;
                Assert.False(load.AllowNext);
                Assert.Contains("not a valid registry file", status.Text);
                Find<TextBox>(wizard, "textBoxLoadPath").Text = empty;
                Assert.False(load.AllowNext);
                Assert.Contains("does not contain supported", status.Text);
                Find<TextBox>(wizard, "textBoxLoadPath").Text = path;
                // Pem + Pem in the registry gives two certificates.
                Assert.Equal("2 Certificate Authorities", Find<Control>(wizard, "labelInputFilePropValue3").Text);
                Next(wizard, "wizpgLoad");
                Next(wizard, "wizpgSettings");
                var result = Find<Label>(wizard, "labelTaskResult");
                // The import result is set later, so pump until the label has text.
                Pump(() => !string.IsNullOrEmpty(result.Text));
                Assert.Contains("were imported", result.Text);
            }
            AssertRegistryHasValues();
        }

        [Fact]
        public void SilentExportAndImportCarryTheValuesToAnEmptyRegistry()
        {
            SetRegistry(true);
            string path = Temp(".reg");
            Assert.Equal(0, Program.Main(new[] { "/Task", "Export", "/Save", path, "/silent" }));
            SetRegistry(false);
            Assert.Equal(0, Program.Main(new[] { "/Task", "Import", "/Load", path, "/silent" }));
            AssertRegistryHasValues();
        }

        [Fact]
        public void SilentFailuresGiveNonZeroCodes()
        {
            SetRegistry(false);
            string path = Temp(".reg");
            // With the registry empty, export fails with 2 and leaves no file. Importing that
            // missing file and running /silent without a task also return 2.
            Assert.Equal(2, Program.Main(new[] { "/Task", "Export", "/Save", path, "/silent" }));
            Assert.False(File.Exists(path));
            Assert.Equal(2, Program.Main(new[] { "/Task", "Import", "/Load", path, "/silent" }));
            Assert.Equal(2, Program.Main(new[] { "/silent" }));
        }

        [Fact]
        public void RecordedTaskRunsAgain()
        {
            SetRegistry(true);
            string batch = Temp(".bat"), path = Temp(".reg");
            using (var wizard = Open(batch))
            {
                Task(wizard, "Export");
                Find<CheckBox>(wizard, "checkBoxLogLevel").Checked = true;
                Next(wizard, "wizpgSettings");
                Find<TextBox>(wizard, "textBoxSavePath").Text = path;
                Next(wizard, "wizpgSave");
                Find<CheckBox>(wizard, "checkBoxSilent").Checked = true;
                Next(wizard, "wizpgBatch");
            }
            // Recording only writes the batch file, so nothing is exported yet.
            Assert.False(File.Exists(path));
            // The line is split on spaces and its first token skipped, so the temp path must hold
            // no spaces. /silent comes before /Save in the recorded order.
            string[] line = File.ReadAllText(batch).Split(' ');
            Assert.Equal(new[] { "/Task", "Export", "/silent", "/Save", path }, line.Skip(1));
            Assert.Equal(0, Program.Main(line.Skip(1).ToArray()));
            Assert.Equal("Warning", SecureBoardRegFile.Load(path).LogLevel);
        }

        /// <summary>A wizard that sets a completion message for its run, as a derived wizard may.</summary>
        private class CompletionWizard : Wizard
        {
            public CompletionWizard() : base(new Settings()) { }

            protected override void InitRunTaskPage()
            {
                base.InitRunTaskPage();
                RunTaskMessage = "Done";
            }
        }

        [Fact]
        public void WizardShowsTheCompletionMessageAtTheEnd()
        {
            SetRegistry(true);
            string path = Temp(".reg");
            Assert.Equal(0, Program.Main(new[] { "/Task", "Export", "/Save", path, "/silent" }));
            using (var wizard = new CompletionWizard())
            {
                wizard.Show();
                Pump();
                Task(wizard, "Import");
                Find<TextBox>(wizard, "textBoxLoadPath").Text = path;
                Next(wizard, "wizpgLoad");
                Next(wizard, "wizpgSettings");
                // The execute page allows Next only once the task has ended, so the label is read
                // after that.
                Pump(() => Find<WizardPage>(wizard, "wizpgExecute").AllowNext);
                Assert.Equal("Done", Find<Label>(wizard, "labelTaskResult").Text);
            }
        }
    }
}
