/*
 * Holds three SECURE BOARD registry values for a wizard and either exports them to a registry file
 * or writes them into HKLM. ReadSbSettings fills them from the registry's 32-bit view, and RunTask
 * or RunTaskAsync dispatch on TaskAction and report through NotifySuccess and NotifyFailure.
 * Import writes the values held in memory, so they must be set before it runs; InputPath is only
 * checked for being non-empty. Registry writes go to the 32-bit view, which on 64-bit Windows
 * lands under WOW6432Node, the same path SystemKeyName names in exported files there. SettingsTask
 * lists the task kinds with their arguments and flags.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalriLin;
using CommonLib;
using Microsoft.Win32;
using static LocalizationLib.Localization;

namespace SecureBoardSettings
{
    internal class Settings : WizardSettings
    {
        #region Fields

        /// <summary>
        /// The path 32-bit registry access is redirected to on 64-bit Windows; used only to name
        /// the key in exported files.
        /// </summary>
        private const string regKey64 = @"SOFTWARE\WOW6432Node\Callarix\SecureBoard";
        private const string regKey32 = @"SOFTWARE\Callarix\SecureBoard";

        public const string BlockInputRegName = "BlockInputCondition";
        public const string LogLevelRegName = "LogLevel";
        public const string CertificateAuthorityRegName = "CertificateAuthority";

        /// <summary>
        /// The accessors below take these by index 0, 1 and 2, so this order must stay as it is.
        /// </summary>
        private readonly RegistrySetting[] _settings = new[]
        {
            new RegistrySetting(BlockInputRegName),
            new RegistrySetting(LogLevelRegName),
            new RegistrySetting(CertificateAuthorityRegName)
        };

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Both paths start empty, so export and import fail their path checks until a caller sets
        /// them.
        /// </summary>
        public Settings()
        {
            InputPath = string.Empty;
            OutputPath = string.Empty;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Chosen by the bitness of the operating system, not of the process.
        /// </summary>
        private static string SystemSubkeyName => Environment.Is64BitOperatingSystem ? regKey64 : regKey32;

        public SettingsTask TaskAction { get; set; }

        /// <summary>
        /// Assigning anything that is not a SettingsTask stores null.
        /// </summary>
        public override WizardTask WizardTask { get => TaskAction; set { TaskAction = value as SettingsTask; } }
        /// <summary>
        /// Path.Combine joins with a backslash, giving HKEY_LOCAL_MACHINE\ followed by the subkey.
        /// </summary>
        public static string SystemKeyName => Path.Combine(Registry.LocalMachine.Name, SystemSubkeyName);

        public static string KeyName32 => Path.Combine(Registry.LocalMachine.Name, regKey32);
        public static string KeyName64 => Path.Combine(Registry.LocalMachine.Name, regKey64);

        /// <summary>
        /// True when at least one of the three settings holds a value.
        /// </summary>
        public bool HasSettings => _settings.Any(s => s.HasValue);

        private RegistrySetting BlockInputSetting => _settings[0];

        public string BlockInput
        {
            // Null when the setting is missing or not of a string kind.
            get => BlockInputSetting.GetValue(out string value) ? value : null;
            set => BlockInputSetting.SetValue(value);
        }

        public bool HasBlockInput => BlockInputSetting.HasValue;

        private RegistrySetting LogLevelSetting => _settings[1];

        public string LogLevel
        {
            get => LogLevelSetting.GetValue(out string value) ? value : null;
            set => LogLevelSetting.SetValue(value);
        }

        public bool HasLogLevel => LogLevelSetting.HasValue;

        private RegistrySetting CertificateAuthoritySetting => _settings[2];

        public string CertificateAuthority
        {
            get => CertificateAuthoritySetting.GetValue(out string value) ? value : null;
            // The third argument turns byte export on, so this value goes to an exported file as
            // bytes rather than text.
            set => CertificateAuthoritySetting.SetValue(value, false, true);
        }

        public bool HasCertificateAuthority => CertificateAuthoritySetting.HasValue;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Only the two settings tasks are carried out here; the certificate tasks are valid but
        /// end in NotifyFailure(null). Exceptions become a failure carrying their message.
        /// </summary>
        public override bool RunTask()
        {
            if (!TaskAction.IsValid) return NotifyFailure(null);

            bool ret;
            if (TaskAction == SettingsTask.ExportSettings)
            {
                try
                {
                    ret = ExportSettings();
                }
                catch (Exception e)
                {
                    ret = NotifyFailure(e.Message);
                }
            }
            else if (TaskAction == SettingsTask.ImportSettings)
            {
                try
                {
                    ret = ImportSettings();
                }
                catch (Exception e)
                {
                    ret = NotifyFailure(e.Message);
                }
            }
            else return NotifyFailure(null);

            return ret;
        }

        /// <summary>
        /// Only import runs asynchronously; export and every other task report failure.
        /// </summary>
        public override async Task<bool> RunTaskAsync()
        {
            if (!TaskAction.IsValid) return NotifyFailure(null);

            if (TaskAction == SettingsTask.ImportSettings)
            {
                try
                {
                    return await ImportSettingsAsync();
                }
                catch (Exception e)
                {
                    return NotifyFailure(e.Message);
                }
            }
            else return NotifyFailure(null);
        }

        protected override string GetTaskArgument()
        {
            return TaskCmdLine<SettingsTask>.CreateArgument(nameof(Task), TaskAction);
        }

        public void ReadSbSettings()
        {
            // Opens the 32-bit view so the same data is reached on 32- and 64-bit Windows. If the
            // key is absent, OpenSubKey returns null and every setting reads as absent.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(regKey32))
            {
                foreach (var setting in _settings)
                {
                    setting.Read(key);
                }
            }
        }

        public void ResetSbSettings()
        {
            // Clears each value and kind, so HasSettings turns false and export and import then
            // fail.
            foreach (var setting in _settings)
            {
                setting.Reset();
            }
        }

        /// <summary>
        /// The file is initialised, given the system key and filled setting by setting, with
        /// settings that hold no value skipped. Any exception while writing gives the generic
        /// failure message, not the exception text.
        /// </summary>
        private bool ExportSettings()
        {
            if (TaskAction != SettingsTask.ExportSettings || string.IsNullOrEmpty(OutputPath))
                return NotifyInternalFailure(nameof(ExportSettings));

            if (!HasSettings)
                return NotifyFailure(MsgTaskFailed());

            try
            {
                using (var file = new RegistryExport(OutputPath, false))
                {
                    file.Init();
                    file.SetKey(SystemKeyName);

                    foreach (var setting in _settings)
                        setting.Write(file);

                    file.Close();
                }
                return NotifySuccess(MsgTaskSucceeded());
            }
            catch (Exception)
            {
                return NotifyFailure(MsgTaskFailed());
            }
        }

        private bool ImportSettings()
        {
            if (TaskAction != SettingsTask.ImportSettings || string.IsNullOrEmpty(InputPath))
                return NotifyInternalFailure(nameof(ImportSettings));

            if (!HasSettings)
                return NotifyFailure(MsgTaskFailed());

            // The -1 passed with the message is the progress value given for this step.
            NotifyAction(_("writing registry data..."), -1);

            WriteSettings();

            return NotifySuccess(MsgTaskSucceeded());
        }

        private async Task<bool> ImportSettingsAsync()
        {
            if (TaskAction != SettingsTask.ImportSettings || string.IsNullOrEmpty(InputPath))
                return NotifyInternalFailure(nameof(ImportSettingsAsync));

            if (!HasSettings)
                return NotifyFailure(MsgTaskFailed());

            NotifyAction(_("writing registry data..."), -1);
            // The registry writes run on a thread-pool thread so the caller is not blocked while
            // they run.
            await Task.Run(() => WriteSettings());
            return NotifySuccess(MsgTaskSucceeded());
        }

        private void WriteSettings()
        {
            // CreateSubKey opens the key or creates it when absent, and needs write access to
            // HKLM.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(regKey32))
            {
                foreach (var setting in _settings)
                    setting.Write(key);
            }
        }

        /// <summary>
        /// Maps a plain success flag onto the same task-specific messages the tasks use.
        /// </summary>
        protected bool NotifyResult(bool success)
        {
            if (!success) return NotifyFailure(MsgTaskFailed());

            return NotifySuccess(MsgTaskSucceeded());
        }

        /// <summary>
        /// Picks a message for the current task with its file path; an unknown task gives an empty
        /// string.
        /// </summary>
        private string MsgTaskSucceeded()
        {
            if (TaskAction == SettingsTask.ExportSettings)
                return string.Format(_("The SECURE BOARD settings were exported to the registry file\n{0}."), OutputPath);

            if (TaskAction == SettingsTask.ImportSettings)
                return string.Format(_("The SECURE BOARD settings were imported from the registry file\n{0}."), InputPath);

            if (TaskAction == SettingsTask.ExportCertificates)
                return string.Format(_("The SECURE BOARD CA certificates were exported to the certificate file\n{0}."), OutputPath);

            if (TaskAction == SettingsTask.ImportCertificates)
                return string.Format(_("The SECURE BOARD CA certificates were imported from the certificate file\n{0}."), InputPath);

            return string.Empty;
        }

        private string MsgTaskFailed()
        {
            if (TaskAction == SettingsTask.ExportSettings)
                return _("Could not export the SECURE BOARD settings.");

            if (TaskAction == SettingsTask.ImportSettings)
                return _("Failed to import the SECURE BOARD settings.");

            if (TaskAction == SettingsTask.ExportCertificates)
                return _("Could not export the SECURE BOARD CA certificates.");

            if (TaskAction == SettingsTask.ImportCertificates)
                return _("Failed to import the SECURE BOARD CA certificates.");

            return _("An unsupported task finished with failure.");
        }

        #endregion Methods
    }

    /// <summary>
    /// A fixed set of task instances compared by reference, each carrying an ID, a command-line
    /// name and flags.
    /// </summary>
    public sealed class SettingsTask : WizardTask
    {
        private enum Task
        {
            None = 0,
            ExportSettings = 1,
            ImportSettings = 2,
            ExportCertificates = 3,
            ImportCertificates = 4,
            /// <summary>
            /// Bound for IsValid; not a task itself.
            /// </summary>
            Max = 5
        }

        public static SettingsTask None = new SettingsTask();
        public static SettingsTask ExportSettings = new SettingsTask(Task.ExportSettings, "Export");
        /// <summary>
        /// Import carries the InputPath flag and export none; the certificate tasks carry
        /// OutputPath together with TaskIsEssential.
        /// </summary>
        public static SettingsTask ImportSettings = new SettingsTask(Task.ImportSettings, "Import", Flags.InputPath);
        public static SettingsTask ExportCertificates = new SettingsTask(Task.ExportCertificates, "ExportCerts", Flags.OutputPath | Flags.TaskIsEssential);
        public static SettingsTask ImportCertificates = new SettingsTask(Task.ImportCertificates, "ImportCerts", Flags.OutputPath | Flags.TaskIsEssential);

        private SettingsTask() { }

        private SettingsTask(Task id, string name, Flags flags = Flags.None) : base((int)id, name, flags) { }

        /// <summary>
        /// IDs 1 to 4 are valid, so the four real tasks pass and None does not.
        /// </summary>
        public override bool IsValid => ID > (int)Task.None && ID < (int)Task.Max;

        public bool Export => this == ExportSettings || this == ExportCertificates;
        public bool Import => this == ImportSettings || this == ImportCertificates;
        public bool Registry => this == ExportSettings || this == ImportSettings;
        public bool Certificates => this == ExportCertificates || this == ImportCertificates;

        /// <summary>
        /// Only the two settings tasks are matched by argument; any other text, certificate names
        /// included, gives null.
        /// </summary>
        public static SettingsTask GetTask(string arg)
        {
            if (ExportSettings.IsArgument(arg)) return ExportSettings;
            if (ImportSettings.IsArgument(arg)) return ImportSettings;
            return null;
        }
    }
}
