/*
 * Parses the command line into one Settings object, then either runs the chosen task with no UI or
 * opens the wizard with that object as its starting state. Main walks the arguments by index, and
 * the CmdLine value readers take that index by ref so they can step past the value they consume. A
 * bad option is reported as a warning and skipped, so one mistake never stops parsing. With
 * /silent and no /RecordTask, the values are filled the way the wizard would fill them, and the
 * task's result becomes the exit code.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using CommonLib;
using DalriLin;
using LocalizationLib;
using static LocalizationLib.Localization;

namespace SecureBoardSettings
{
    internal static class Program
    {
        public static string Copyright => "Uses AeroWizard 2.2.7 © 2020 by Jane Doe (https://code.example/AeroWizard), distributed under the MIT license\r\n\r\n"
            + Localization.Copyright;

        /// <summary>
        /// Information goes to stdout, warnings and errors to stderr.
        /// </summary>
        public static void OutputMessage(string message, EventLogEntryType level)
        {
            // Only Information goes to stdout; Warning, Error and every other level go to stderr.
            if (level == EventLogEntryType.Information)
                ConsoleIO.Console.WriteOutput(message);
            else
                ConsoleIO.Console.WriteError(message);
        }

        /// <summary>
        /// Opens the wizard, or with /Task and /silent runs the task without it (/help lists the
        /// options).
        /// </summary>
        /// <returns>0 on success, 2 when a silent task fails.</returns>
        [STAThread]
        public static int Main(string[] args)
        {
            // Starts with empty input and output paths and collects every option; in silent mode
            // it runs the task itself.
            var defaults = new Settings();
            // The About entry in the system menu is always on; /ExtendedMode ORs Extended into it.
            var flags = GalveRelBase.Flags.SysMenuAbout;
            // Stays null unless /RecordTask supplies a value; any non-null value turns off silent
            // mode below.
            string recordingTarget = null;
            bool runSilent = false;
            var commandLine = new CmdLine(args);

            for (int i = 0; i < commandLine.Arguments; ++i)
            {
                // Declared outside the try so the general handler can name the failing option; it
                // stays empty if GetOption itself throws.
                string option = string.Empty;
                try
                {
                    option = commandLine.GetOption(i);
                    // Lower-casing makes matching case-insensitive, so /Task and /task are the
                    // same option.
                    switch (option.ToLower())
                    {
                        case "extendedmode": flags |= GalveRelBase.Flags.Extended; break;
                        case "silent": runSilent = true; break;
                        case "recordtask": recordingTarget = commandLine.GetNextValue(ref i, true); break;
                        // SettingsTask.GetTask recognizes only Export and Import.
                        case "task": defaults.TaskAction = commandLine.GetNextTask(ref i); break;
                        case "load": defaults.InputPath = commandLine.GetNextValue(ref i); break;
                        case "save": defaults.OutputPath = commandLine.GetNextValue(ref i); break;
                        case "?":
                        case "h":
                        case "help":
                            // Help prints the usage text and exits with 0 at once, ignoring later
                            // options and never opening the wizard.
                            OutputMessage(CmdLineDescription, EventLogEntryType.Information);
                            return 0;
                        default:
                            OutputMessage($"Ignored invalid command line option: {option}", EventLogEntryType.Warning);
                            break;
                    }
                }
                catch (CmdLine.NoOptionException ex)
                {
                    // An argument that is not an option is skipped, and parsing goes on with the
                    // next index.
                    OutputMessage($"Ignored invalid command line argument: {ex.Argument}", EventLogEntryType.Warning);
                }
                catch (Exception ex)
                {
                    OutputMessage($"{ex.Message} - Ignored command line option: {option}", EventLogEntryType.Warning);
                }
            }

            // Recording takes precedence over /silent.
            if (runSilent && recordingTarget == null)
            {
                // With no UI, task events and state changes are sent to the console.
                defaults.LogEvent = OutputMessage;
                defaults.StateChanged += defaults.LogStateChanged;
                try
                {
                    // The values are filled as the wizard fills them: from the registry for export,
                    // from the file for import.
                    if (defaults.TaskAction == SettingsTask.ExportSettings)
                    {
                        defaults.ReadSbSettings();
                        // Through the setter, as from the settings page, so the CA is exported as binary.
                        defaults.CertificateAuthority = defaults.CertificateAuthority;
                    }
                    else if (defaults.TaskAction == SettingsTask.ImportSettings)
                    {
                        // Load may throw for an unreadable file; the catch below turns that into
                        // exit code 2.
                        var file = SecureBoardRegFile.Load(defaults.InputPath);
                        defaults.BlockInput = file.BlockInput;
                        defaults.LogLevel = file.LogLevel;
                        defaults.CertificateAuthority = file.CertificateAuthority;
                    }
                    else
                    {
                        // Reached when /Task was absent or named neither Export nor Import.
                        OutputMessage("No valid task operation specified on command line for silent mode", EventLogEntryType.Error);
                        return 2;
                    }
                    // RunTask reports its own messages through LogEvent; its bool only chooses
                    // exit code 0 or 2.
                    return defaults.RunTask() ? 0 : 2;
                }
                catch (Exception ex)
                {
                    OutputMessage(ex.Message, EventLogEntryType.Error);
                    return 2;
                }
            }

            // Both calls must come before any window is created, so they run ahead of the Wizard
            // constructor.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Main returns 0 once the form closes, whatever the outcome of the task run in the UI.
            using (var wizard = new Wizard(defaults, flags, recordingTarget))
                Application.Run(wizard);
            return 0;
        }

        /// <summary>
        /// Printed for /?, /h and /help; option names are shown in mixed case, but Main matches
        /// them case-insensitively.
        /// </summary>
        private static string CmdLineDescription => _("Exports or imports the SECURE BOARD settings as a registry file.\n\n")
            + _("[/Task Export|Import [/silent]]\nPreselects a task. Runs it without displaying a UI when /silent is given.\n")
            + _("[/Load <path to registry file>]\nSets the registry file to import.\n")
            + _("[/Save <path to registry file>]\nSets the registry file to export to.\n")
            + _("[/ExtendedMode]\nAllows to run extended tasks in the UI.\n")
            + _("\n[/RecordTask [<path to batch file>]]\nWrites the settings to a batch file in order to run the task automatically. Does not execute the task selected in the UI.\n");
    }

    /// <summary>
    /// Reads /Task Export|Import.
    /// </summary>
    internal class CmdLine : TaskCmdLine<SettingsTask>
    {
        public CmdLine(string[] cmdLineArgs) : base(cmdLineArgs) { }

        /// <summary>
        /// None has ID 0, which SettingsTask.IsValid rejects.
        /// </summary>
        protected override SettingsTask GetInvalidTask() => SettingsTask.None;

        /// <summary>
        /// Only Export and Import resolve to a task; any other name gives null.
        /// </summary>
        protected override SettingsTask GetTaskArgument(string arg) => SettingsTask.GetTask(arg);
    }
}
