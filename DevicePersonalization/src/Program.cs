using System;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Threading.Tasks;

using CommonLib;
using LocalizationLib;
using static LocalizationLib.Localization;
using SettingsLib;
using OpenSsl;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace DevicePersonalization
{
	using static CommonLib.ConsoleIO;

	internal static class Program
	{
		public static string Copyright => "Uses AeroWizard 2.2.7 © 2020 by Jane Doe (https://code.example/AeroWizard), distributed under the MIT license\r\n\r\n"
			+ Localization.Copyright + "\r\n\r\n" + OpenSsl.OpenSsl.Copyright;

		public static string License => Localization.License + "\r\n\r\n" + OpenSsl.OpenSsl.License;

		/// <summary>
		///		true if extended task operations shall be available even in normal execution mode.
		/// </summary>
		public static bool ExtendedWizardMode { get; private set; } = false;

		/// <summary>
		///		Indicates whether to write a task batch file instead of running the personalization task, off if a null value.
		/// </summary>
		public static string RecordingTarget { get; private set; } = null;

		/// <summary>
		///		Indicates whether to write a task batch file instead of running the personalization task.
		/// </summary>
		public static bool RecordingMode => RecordingTarget != null;

		/// <summary>
		///		Gets the settings provider for the <see cref="Settings"/> object.
		/// </summary>
		public static Settings SystemSettings
		{
			get
			{
				// The registry-backed settings object is created lazily on first access and reused
				// afterwards. This is not thread-safe.
				if (_settings == null)
				{
					_settings = new Settings(Microsoft.Win32.Registry.CurrentUser);
				}

				return _settings;
			}
		}
		private static Settings _settings = null;

		/// <summary>
		///		Serves as a container for the default settings when launching the wizard.
		/// </summary>
		public static Personalization Defaults { get; private set; } = new Personalization();

		private static string AssemblyTitle
		{
			get
			{
				if (_assemblyTitle == null)
				{
					_assemblyTitle = AboutBox.AssemblyTitle;
				}

				return _assemblyTitle;
			}
		}
		private static string _assemblyTitle = null;

		/// <summary>
		///		Outputs a formatted message of the given event log category to the appropriate console stream.
		/// </summary>
		/// <param name="message">Message text to display.</param>
		/// <param name="level">Category/severity of the message.</param>
		public static void OutputMessage(string message, EventLogEntryType level)
		{
			if (level == EventLogEntryType.Information)
			{
				Console.WriteOutput(message);
			}
			else
			{
				Console.WriteError(message);
			}
		}

		/// <summary>
		///		Program entry points.
		///		The wizard interface is opened by default, options can be used to set values and execute directly to allow running the program with a script.
		///		Use /h or /help to get help.
		/// </summary>
		/// <returns>0 on success, 1 when the wizard was closed by the user, otherwise 2.</returns>
		[STAThread]
		public static int Main(string[] args)
		{
			bool runSilent = false;

			var commandLine = new CmdLine(args);

			// options as described in the help message
			for (int i = 0; i < commandLine.Arguments; ++i)
			{
				string currentOption = string.Empty;
				try
				{
					currentOption = commandLine.GetOption(i);

					// Option names are matched case-insensitively. Options are applied in order,
					// so if an option repeats, the last value wins.
					switch (currentOption.ToLower())
					{
						case "extendedmode":
							ExtendedWizardMode = true;
							break;

						case "silent":
							runSilent = true;
							break;

						// generate a task batch file (optional path) :
						case "recordtask":
							// The value is optional (true), so /RecordTask with no path yields a
							// non-null value. That turns recording on, and the target is picked
							// later.
							RecordingTarget = commandLine.GetNextValue(ref i, true);
							break;

						// set wizard fields on start :
						case "task":
							// The value is required (false). An unknown task name raises
							// NoTaskException, and the previous task is kept.
							Defaults.PersonalizationTask = commandLine.GetNextTask(ref i, false);
							break;

						// certificate file options :
						case "loadcertificate":
							Defaults.LoadCertFile = commandLine.GetNextValue(ref i, false);
							break;

						case "loadprivatekey":
							Defaults.LoadKeyFile = commandLine.GetNextValue(ref i, false);
							break;

						case "loadpassword":
							Defaults.LoadPassword = commandLine.GetNextValue(ref i, false);
							break;

						// new certificate fields :
						case "savecertificate":
							Defaults.SaveCertFile = commandLine.GetNextValue(ref i, false);
							break;

						case "saveprivatekey":
							Defaults.SaveKeyFile = commandLine.GetNextValue(ref i, false);
							break;

						case "savepassword":
							Defaults.SavePassword = commandLine.GetNextValue(ref i, false);
							break;

						// new certificate properties :
						case "country":
							Defaults.Country = commandLine.GetNextValue(ref i, false);
							break;

						case "commonname":
							Defaults.CommonName = commandLine.GetNextValue(ref i, false);
							break;

						case "organization":
							Defaults.Organization = commandLine.GetNextValue(ref i, false);
							break;

						case "organizationunit":
							Defaults.OrganizationUnit = commandLine.GetNextValue(ref i, false);
							break;

						case "validdays":
							// A value that is not numeric raises NoNumberException, and the
							// default of 3650 days is kept.
							Defaults.ValidDays = commandLine.GetNextNumber<int>(ref i, false);
							break;

						// deployment :
						case "clientrootca":
							// The path is optional. With no path, the result must be an empty
							// string, not null, so the personalization reuses the loaded CA. See
							// Personalization.ClientRootCA.
							Defaults.ClientRootCA = commandLine.GetNextValue(ref i, true);
							break;


						case "?":
						case "h":
						case "help":
							Console.WriteOutput(CmdLineDescription);
							// Help output ends the program immediately with exit code 0. Options
							// that were already parsed have no effect.
							return 0;

						default:
							OutputMessage(string.Format("Ignored invalid command line option: {0}", currentOption), EventLogEntryType.Warning);
							break;
					}
				}
				catch (CmdLine.NoOptionException ex)
				{
					// A single bad argument is reported and skipped, and parsing goes on with the
					// next index. An invalid command line therefore never aborts the run.
					OutputMessage(string.Format("Ignored invalid command line argument: {0}", ex.Argument), EventLogEntryType.Warning);
				}
				catch (CmdLine.MissingArgumentException)
				{
					OutputMessage(string.Format("Missing argument - Ignored command line option: {0}", currentOption), EventLogEntryType.Warning);
				}
				catch (CmdLine.NoTaskException ex)
				{
					OutputMessage(string.Format("Invalid task '{1}' - Ignored command line option: {0}", currentOption, ex.Argument), EventLogEntryType.Warning);
				}
				catch (CmdLine.NoNumberException ex)
				{
					OutputMessage(string.Format("Argument '{1}' is not a number - Ignored command line option: {0}", currentOption, ex.Argument), EventLogEntryType.Warning);
				}
			}

			// Recording takes precedence over /silent. The wizard opens with no task selected, so
			// the user chooses the settings to be written.
			if (RecordingMode)
			{
				runSilent = false;
				Defaults.PersonalizationTask = Personalization.Task.None;
			}

			// An exit code of 1 is only kept when a silent task fails. A completed wizard run
			// always sets 0.
			int exitCode = 1;

			if (runSilent)
			{
				// In silent mode, state changes are routed to the console, where information goes
				// to stdout and everything else to stderr.
				Defaults.LogEvent = OutputMessage;
				Defaults.StateChanged += Defaults.LogStateChanged;

				switch(Defaults.PersonalizationTask)
				{
					case Personalization.Task.CreateCertificateAuthority:
					case Personalization.Task.InstallNew:
					case Personalization.Task.CreateUserCertificate:
					case Personalization.Task.InstallExisting:
						// Runs the task on a thread pool thread and blocks until it has finished.
						if (Task.Run(() => Defaults.RunTaskAsync()).Result) exitCode = 0;
						break;

					default:
						// This covers Task.None, including the case where /Task was missing or had
						// an invalid value.
						OutputMessage("No valid task operation specified on command line for silent mode", EventLogEntryType.Error);
						exitCode = 2;
						break;
				}

				Defaults.StateChanged -= Defaults.LogStateChanged;
			}
			else
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);

				using (var wizard = new Wizard())
				{
					Application.Run(wizard);
				}

				// The wizard reports success whether or not a task ran. This differs from the
				// documented code 1 for a closed wizard.
				exitCode = 0;
			}

			return exitCode;
		}

		private static string CmdLineDescription => _("Runs CONTOSO SECURE BOARD device personalization.\n\n")

			// setting options
			+ _("Setting options:\nSet defaults for configuration values in the UI or when running a personalization task.\n\n")

			// certificate fields
			+ _("[/Country <country ID>]\nSets the 2-letter country ID attribute (C) for a certificate to be generated.\n")
			+ _("[/CommonName <common name>]\nSets the CommonName attribute (CN) for a certificate to be generated. The \"Install New User Certificate\" task can replace placeholders within the CommonName string with device properties.\n")
			+ _("\tValid placeholders:\n")
			+ _("\t{SerialNumber}\t\tThe personalized device's serial number\n")
			+ _("\t{FirmwareVersion}\tThe personalized device's firmware version\n")
			+ _("[/Organization <organization>]\nSets the Organization attribute (O) for a certificate to be generated.\n")
			+ _("[/OrganizationUnit <organization unit>]\nSets the OrganizationUnit (OU) attribute for a certificate to be generated.\n")
			+ _("[/ValidDays <validity period>]\nSets the number of days for which a certificate to be generated will be valid.\n")

			+ _("\n[/LoadCertificate <path to certificate file>]\nSets the path to the certificate file to be loaded (DER or PEM format).\n")
			+ _("[/LoadPrivateKey <path to key file>]\nSets the path to the private key file to be loaded.\n")
			+ _("[/LoadPassword <key file password>]\nSets the password for the private key file to be loaded.\n")

			+ _("\n[/SaveCertificate <path to certificate file>]\nSets the path to the certificate file to be saved (DER or PEM format).\n")
			+ _("[/SavePrivateKey <path to key file>]\nSets the path to the private key file to be saved.\n")
			+ _("[/SavePassword <key file password>]\nSets the password for the private key file to be saved.\n")
			+ _("\n[/ClientRootCA [<path to CA file>]]\nSets the path to the client root CA file to be installed. Uses the same CA as the user certificate when no file is specified (\"Install New User Certificate\" task only).\n")

			// mode options
			+ _("\nMode options:\n\n")

			// normal mode
			+ _("[/ExtendedMode]\nAllows to run extended personalization tasks in the UI, e.g. install existing user certificates or client root CAs.\n")

			// silent mode
			+ _("\n[/Task <personalization task> [/silent]]\nPreselects a personalization task. Runs the task without displaying a UI when /silent option is selected.\n")
			+ _("\t<personalization task>:\n")
			+ _("\tCreateCA\t\tCreate Certificate Authority\n")
			+ _("\tInstallNewCertificate\tInstall New User Certificate\n")
			+ _("\tCreateCertificate\tCreate User Certificate\n")
			+ _("\tInstallCertificate\tInstall Existing User Certificate\n")

			+ _("\n[/RecordTask [<path to batch file>]]\nWrites the settings to a batch file in order to run the task automatically. Does not execute the task selected in the UI.\n")
			// last line shows in printed help, empty line for UI rich text box
			+ _("\n");
	}

	/// <summary>
	///		CmdLine implementation for Device Personalization.
	/// </summary>
	internal class CmdLine : CommonLib.CmdLine<Personalization.Task>
	{
		public CmdLine(string[] cmdLineArgs) : base(cmdLineArgs) { }

		/// <summary>
		///		Creates an option/value pair as part of a command line encoding the given <see cref="Task"/> task.
		/// </summary>
		/// <param name="name">Name/type of arguments, e.g. Task.</param>
		/// <param name="value">Task which shall be encoded.</param>
		/// <param name="runSilent">Adds a /silent parameter.</param>
		/// <returns>A valid parameter string, empty on invalid name.</returns>
		public static string CreateArgument(string name, Personalization.Task value, bool runSilent)
		{
			// An invalid option name yields an empty string, so the option simply disappears from
			// a composed command line.
			if (!CommonLib.CmdLine<Personalization.Task>.IsValidOptionName(name)) return string.Empty;

			switch (value)
			{
				case Personalization.Task.CreateCertificateAuthority:
					// The task words written here must match the strings GetTask parses below, or
					// recorded batch files will not run back.
					return string.Format(" /{0} CreateCA{1}", name, CommonLib.CmdLine<Personalization.Task>.CreateArgument("silent", runSilent));
				case Personalization.Task.InstallNew:
					return string.Format(" /{0} InstallNewCertificate{1}", name, CommonLib.CmdLine<Personalization.Task>.CreateArgument("silent", runSilent));
				case Personalization.Task.CreateUserCertificate:
					return string.Format(" /{0} CreateCertificate{1}", name, CommonLib.CmdLine<Personalization.Task>.CreateArgument("silent", runSilent));
				case Personalization.Task.InstallExisting:
					return string.Format(" /{0} InstallCertificate{1}", name, CommonLib.CmdLine<Personalization.Task>.CreateArgument("silent", runSilent));

				// Task.None produces no /Task option, so a batch recorded without a task opens the
				// wizard with nothing preselected.
				default:
					return string.Empty;
			}
		}

		/// <summary>
		///		Encodes <see cref="Task"/> commands from strings.
		/// </summary>
		/// <param name="arg">Command string.</param>
		/// <returns>Task</returns>
		protected override Personalization.Task GetTask(string arg)
		{
			// The comparison is case-insensitive and tolerates null. Unknown names are passed to
			// the base implementation, which decides whether to throw.
			switch (arg?.ToLower())
			{
				case "createca":
					return Personalization.Task.CreateCertificateAuthority;

				case "installnewcertificate":
					return Personalization.Task.InstallNew;

				case "createcertificate":
					return Personalization.Task.CreateUserCertificate;

				case "installcertificate":
					return Personalization.Task.InstallExisting;

				default:
					return base.GetTask(arg);
			}
		}
	}
}
