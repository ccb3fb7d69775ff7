using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using CommonLib;
using LocalizationLib;
using static LocalizationLib.Localization;
using OpenSsl;

namespace DevicePersonalization
{
	/// <summary>
	/// Peformns task actions for device personalization.
	/// </summary>
	internal class Personalization : TaskAction
	{
		/// <summary>
		///		Possible Device Personalization actions.
		/// </summary>
		public enum Task
		{
			None = 0,

			/// <summary>
			///		Create a certificate authority certificate and key.
			/// </summary>
			CreateCertificateAuthority,

			/// <summary>
			///		Create a user certificate and write it and its key to a file.
			/// </summary>
			CreateUserCertificate,

			/// <summary>
			///		Create a user certificate and install it to a device.
			/// </summary>
			InstallNew,

			/// <summary>
			///		Load a user certificate from files and install it to a device.
			/// </summary>
			InstallExisting
		}

		private string _clientRootCA = null;
		private string _loadCertFile = string.Empty;
		private string _loadKeyFile = string.Empty;
		private string _saveCertFile = string.Empty;
		private string _saveKeyFile = string.Empty;
		private string _country =_("US");
		private string _commonName = string.Empty;
		private string _organization = string.Empty;
		private string _organizationUnit = string.Empty;

		/// <summary>
		///		Loads a certificate file in DER or PEM format containing a trusted authority. Required for the tasks
		///		<see cref="Task.InstallNew"/>, <see cref="Task.CreateUserCertificate"/> and <see cref="Task.InstallExisting"/>.
		///		The certificate can be accompanied by a key file (see <see cref="LoadKeyFile"/>).
		/// </summary>
		public string LoadCertFile
		{
			get => _loadCertFile;
			set => _loadCertFile = value?.Trim() ?? string.Empty;
		}

		/// <summary>
		///		Loads a private key file which corresponds to the certificate file loaded by <see cref="LoadCertFile"/>
		///		using the given password. Required for the tasks
		///		<see cref="Task.InstallNew"/> and <see cref="Task.CreateUserCertificate"/> as well as
		///		for <see cref="Task.InstallExisting"/> when using an existing	user certificate.
		/// </summary>
		public string LoadKeyFile
		{
			get => _loadKeyFile;
			set => _loadKeyFile = value?.Trim() ?? string.Empty;
		}

		/// <summary>
		///		Gets or sets the password for the private key file. Used only if a <see cref="LoadKeyFile"/> was specified.
		/// </summary>
		public string LoadPassword
		{
			get;
			set;
		} = string.Empty;

		/// <summary>
		///		Saves a certificate in DER or PEM format. Used by the task <see cref="Task.CreateCertificateAuthority"/>
		///		to save the certificate authority and by the task the task <see cref="Task.CreateUserCertificate"/> to save
		///		a newly created user certificate.
		///		Can be accompanied by a private key file (see <see cref="SaveKeyFile"/>).
		/// </summary>
		public string SaveCertFile
		{
			get => _saveCertFile;
			set => _saveCertFile = value?.Trim() ?? string.Empty;
		}

		/// <summary>
		///		Saves the private key which corresponds to the certificate file saved by
		///		<see cref="SaveCertFile"/> using the given password. Used by the task
		///		<see cref="Task.CreateCertificateAuthority"/> to save the private key of the certificate authority and by
		///		the task <see cref="Task.CreateUserCertificate"/> to save the private key of a newly created user
		///		certificate.
		/// </summary>
		public string SaveKeyFile
		{
			get => _saveKeyFile;
			set => _saveKeyFile = value?.Trim() ?? string.Empty;
		}

		/// <summary>
		///		Gets or sets the password for the private key file. Used only if a <see cref="SaveKeyFile"/> was specified.
		/// </summary>
		public string SavePassword
		{
			get;
			set;
		} = string.Empty;

		/// <summary>
		///		2-character country code, required for the tasks <see cref="Task.CreateCertificateAuthority"/>,
		///		<see cref="Task.InstallNew"/> and <see cref="Task.CreateUserCertificate"/>.
		/// </summary>
		public string Country
		{
			get => _country;
			set => _country = value?.Trim() ?? string.Empty;
		}

		/// <summary>
		///		Certificate name, required for the tasks <see cref="Task.CreateCertificateAuthority"/>,
		///		<see cref="Task.InstallNew"/> and <see cref="Task.CreateUserCertificate"/>.
		/// </summary>
		public string CommonName
		{
			get => _commonName;
			set => _commonName = value?.Trim() ?? string.Empty;
		}

		/// <summary>
		///		Organization name, required for the tasks <see cref="Task.CreateCertificateAuthority"/>,
		///		<see cref="Task.InstallNew"/> and <see cref="Task.CreateUserCertificate"/>.
		/// </summary>
		public string Organization
		{
			get => _organization;
			set => _organization = value?.Trim() ?? string.Empty;
		}

		/// <summary>
		///		Organization unit, required for the tasks <see cref="Task.CreateCertificateAuthority"/>,
		///		<see cref="Task.InstallNew"/> and <see cref="Task.CreateUserCertificate"/>.
		/// </summary>
		public string OrganizationUnit
		{
			get => _organizationUnit;
			set => _organizationUnit = value?.Trim() ?? string.Empty;
		}

		/// <summary>
		///		Certificate validity in days, required for the tasks <see cref="Task.CreateCertificateAuthority"/>,
		///		<see cref="Task.InstallNew"/> and <see cref="Task.CreateUserCertificate"/>.
		/// </summary>
		public int ValidDays
		{
			get;
			set;
		} = 3650;

		/// <summary>
		///		Sets the path to a PEM file containing the client side root certificate which the SECURE BOARD device
		///		should trust. Used by the tasks <see cref="Task.InstallNew"/>, <see cref="Task.CreateUserCertificate"/> and <see cref="Task.InstallExisting"/>
		///		to install a client root CA besides the user certificate.
		/// </summary>
		public string ClientRootCA
		{ 
			get => _clientRootCA;
			// Unlike the other path setters, null is kept here rather than mapped to an empty
			// string. Null means no client root CA, empty means reuse the loaded CA, and any other
			// text is a file path.
			set => _clientRootCA = value?.Trim();
		}

		/// <summary>
		///		Inidicates whether <see cref="ClientRootCA"/> has been set.
		/// </summary>
		public bool UseClientRootCA => _clientRootCA != null;

		/// <summary>
		///		Inidicates whether <see cref="ClientRootCA"/> has been set to use the certificate authority file loaded by
		///		<see cref="LoadCertFile"/>.
		/// </summary>
		public bool UseClientRootCAFromLoad => _clientRootCA == string.Empty;

		/// <summary>
		///		Inidicates whether <see cref="ClientRootCA"/> has been set	to a certificate authority file.
		/// </summary>
		public bool UseClientRootCAFromFile => !string.IsNullOrEmpty(_clientRootCA);

		/// <summary>
		///		Gets or sets the personalization task to be performed when calling <see cref="RunTaskAsync"/>.
		/// </summary>
		public Task PersonalizationTask { get; set; }

		/// <summary>
		///		Performs the personalization task set by <see cref="PersonalizationTask"/>.
		/// </summary>
		/// <returns>true on success.</returns>
		public async Task<bool> RunTaskAsync()
		{
			// GetCertificate returns null on errors and reports the failure itself.
			// SaveCertificate and UploadCertificateAsync both return false for a null certificate,
			// so every branch below handles that case.
			using (var cert = GetCertificate())
			{
				switch (PersonalizationTask)
				{
					case Task.CreateCertificateAuthority:
						if (!(SaveCertificate(cert, _("saving certificate authority to file...")))) return false;

						// Only a new certificate authority records its paths in the settings, and
						// only after the files were written. A failed save leaves the earlier
						// paths untouched.
						StoreCertPath();
						return true;

					case Task.CreateUserCertificate:
						return SaveCertificate(cert, _("saving user certificate to file..."));

					case Task.InstallNew:
					case Task.InstallExisting:
						return await UploadCertificateAsync(cert);

					// Task.None and undefined values end here. A failure state is raised without a
					// message.
					default:
						OnStateChanged(ActionState.Failed);
						return false;
				}
			}
		}

		/// <summary>
		///		Creates a device or certificate authority certificate with the parameters specified by the public
		///		properties and saves it to the given files using the <see cref="SaveCertFile"/> and <see cref="SaveKeyFile"/>
		///		properties.
		/// </summary>
		/// <remarks>
		///		Valid only for the tasks <see cref="Task.CreateCertificateAuthority"/>, <see cref="Task.InstallNew"/> 
		///		and <see cref="Task.CreateUserCertificate"/>.
		/// </remarks>
		/// <returns>true on success.</returns>
		public bool CreateCertificate()
		{
			// If GetCertificate fails, SaveCertificate gets null and returns false. The error has
			// already been reported by GetCertificate.
			using (var cert = GetCertificate())
			{
				if (!SaveCertificate(cert, _("saving certificate to file..."))) return false;
			}

			// The settings are updated only after a successful save, because the failure path
			// returns above.
			if (PersonalizationTask == Task.CreateCertificateAuthority) StoreCertPath();

			return true;
		}

		/// <summary>
		///		Connects to the first available SECURE BOARD device, creates a user certificate or loads an existing
		///		user certificate with the parameters specified by the public properties and installs it and optionally
		///		a client side root CA on the device.
		/// </summary>
		/// <remarks>
		///		Valid only for the tasks <see cref="Task.InstallNew"/> and <see cref="Task.InstallExisting"/>.
		/// </remarks>
		/// <returns>true on success.</returns>
		public async Task<bool> UploadCertificateAsync()
		{
			using (var cert = GetCertificate())
			{
				return await UploadCertificateAsync(cert);
			}
		}

		/// <summary>
		///		Creates a batch file which performs the personalization task with the given settings.
		/// </summary>
		/// <param name="targetFile">Path of the batch file, overwritten if it exists.</param>
		/// <param name="applicationPath">Path to the personalization application, e.g. from <see cref="Application.ExecutablePath"/>.</param>
		/// <param name="runSilent">true to run the task silently, otherwise task operations are interactive.</param>
		/// <param name="extendedMode">true if extended task operations shall be available when running the personalization application without /silent option.</param>
		/// <returns>false on I/O errors.</returns>
		public bool CreateTaskBatch(string targetFile, string applicationPath, bool runSilent, bool extendedMode)
		{
			OnStateChanged(ActionState.Working, _("generating batch file..."));

			try
			{
				using (var fs = new StreamWriter(targetFile))
				{
					// GetCommandLine returns trimmed text, so the ExtendedMode argument is
					// appended directly after it. This relies on CreateArgument supplying its own
					// leading separator.
					fs.Write(CmdLine.QuoteArgument(applicationPath) + " " + GetCommandLine(runSilent) + CmdLine.CreateArgument("ExtendedMode", extendedMode));
				}
			}
			catch (Exception)
			{
				OnStateChanged(ActionState.Failed, _("Error generating batch file"));
				return false;
			}

			OnStateChanged(ActionState.Succeeded, string.Format(_("The recorded settings were written to batch file\n{0}"), targetFile));
			return true;
		}

		/// <summary>
		///		Creates or loads the certificate required by the task set in <see cref="PersonalizationTask"/>.
		/// </summary>
		/// <returns>The certificate, or null on errors.</returns>
		private SecureBoardCertificate GetCertificate()
		{
			SecureBoardCertificate cert = null;

			try
			{
				switch (PersonalizationTask)
				{
					case Task.CreateCertificateAuthority:
						OnStateChanged(ActionState.Working, _("generating certificate authority..."));
						return SecureBoardCertificate.CreateCertificateAuthority(Country, CommonName, Organization, OrganizationUnit, ValidDays);

					case Task.InstallNew:
						// This is an empty certificate. If the common name needs device
						// properties, generation is deferred to the upload, where the connected
						// device can fill in the placeholders. UploadCertificateAsync detects the
						// deferred case because Certificate is still null.
						cert = new SecureBoardCertificate();
						if (!SecureBoardDevice.HasProperties(CommonName))
						{
							OnStateChanged(ActionState.Working, _("loading certificate authority..."));

							// The loaded certificate authority is disposed right after signing.
							// The generated certificate must not depend on it afterwards.
							using (var certAuth = SecureBoardCertificate.LoadCertificate(LoadCertFile, LoadKeyFile, LoadPassword))
							{
								OnStateChanged(ActionState.Working, _("generating user certificate..."));
								cert.GenerateDeviceCertificate(Country, CommonName, Organization, OrganizationUnit, ValidDays, certAuth, UseClientRootCAFromLoad);
							}
						}
						break;

					case Task.CreateUserCertificate:
						OnStateChanged(ActionState.Working, _("loading certificate authority..."));

						using (var certAuth = SecureBoardCertificate.LoadCertificate(LoadCertFile, LoadKeyFile, LoadPassword))
						{
							OnStateChanged(ActionState.Working, _("generating user certificate..."));
							// This return leaves the method early, so a ClientRootCA file is never
							// loaded for this task. The final argument is false, so the loaded CA
							// is not attached as client root CA either.
							return SecureBoardCertificate.CreateDeviceCertificate(Country, CommonName, Organization, OrganizationUnit, ValidDays, certAuth, false);
						}

					case Task.InstallExisting:
						OnStateChanged(ActionState.Working, _("loading user certificate..."));
						// For an existing certificate, LoadCertFile and LoadKeyFile name the user
						// certificate itself, not a certificate authority.
						cert = SecureBoardCertificate.LoadCertificate(LoadCertFile, LoadKeyFile, LoadPassword);
						break;

					default:
						OnStateChanged(ActionState.Failed);
						return null;
				}

				// This runs for InstallNew and InstallExisting only, because the other tasks
				// return earlier. For a deferred InstallNew certificate, the file-based client
				// root CA is attached before the certificate itself is generated.
				if (UseClientRootCAFromFile)
				{
					OnStateChanged(ActionState.Working, _("loading client root certificate authority..."));
					cert.LoadClientRootCA(ClientRootCA);
				}
			}
			catch (Exception ex)
			{
				// Only the partially built certificate owned by this method is disposed. The
				// caller receives null and must treat it as an already reported failure.
				cert?.Dispose();

				OnStateChanged(ActionState.Failed, ex.Message);
				return null;
			}

			return cert;
		}

		/// <summary>
		///		Saves the given certificate and its key to the files given by the SaveCertFile and SaveKeyFile properties
		///		using the password given by the SavePassword property.
		/// </summary>
		/// <param name="cert">Certificate to be saved.</param>
		/// <param name="message">Status message to be shown on success.</param>
		/// <returns>true on success.</returns>
		private bool SaveCertificate(SecureBoardCertificate cert, string message)
		{
			if (cert == null) return false;

			OnStateChanged(ActionState.Working, message);

			try
			{
				cert.Save(SaveCertFile, SaveKeyFile, SavePassword);
			}
			catch (Exception ex)
			{
				OnStateChanged(ActionState.Failed, ex.Message);
				return false;
			}

			OnStateChanged(ActionState.Succeeded, string.Format(_("The certificate was written to file\n{0}\n")
				+ _("and the private key to\n{1}"), SaveCertFile, SaveKeyFile));
			return true;
		}

		/// <summary>
		///		Stores the paths of a newly generated certificate authority in program settings.
		/// </summary>
		private void StoreCertPath()
		{
			var settings = Program.SystemSettings;

			settings.CertificateAuthorityCertificateFile = SaveCertFile;
			settings.CertificateAuthorityPrivateKeyFile = SaveKeyFile;

			// An unusable path must not stop the settings from being saved. In that case the
			// previous save directory stays in place.
			try
			{
				settings.CertificateAuthoritySaveDirectory = Path.GetDirectoryName(SaveCertFile);
			}
			catch (Exception)
			{
			}

			settings.Save();
		}

		/// <summary>
		///		Connects to the first available SECURE BOARD device and installs the given certificate and private key
		///		and optionally a client root CA. If a user certificate should be generated, missing values are taken from
		///		the public properties to create the certificate.
		/// </summary>
		/// <param name="cert">Certificate to be uploaded to the device.</param>
		/// <returns>true on success.</returns>
		private async Task<bool> UploadCertificateAsync(SecureBoardCertificate cert)
		{
			if (cert == null) return false;

			var bResult = false;
			using (var dev = new SecureBoardDevice())
			{
				try
				{
					OnStateChanged(ActionState.Working, _("connecting to device..."));
					await dev.ConnectAsync();

					// A null certificate marks the deferred InstallNew case. The device is now
					// connected, so ReplaceProperties can substitute its values into the common
					// name before signing.
					if (cert.Certificate == null)
					{
						OnStateChanged(ActionState.Working, _("loading certificate authority..."));

						using (var certAuth = SecureBoardCertificate.LoadCertificate(LoadCertFile, LoadKeyFile, LoadPassword))
						{
							OnStateChanged(ActionState.Working, _("generating user certificate..."));
							cert.GenerateDeviceCertificate(Country, dev.ReplaceProperties(CommonName), Organization, OrganizationUnit, ValidDays, certAuth, UseClientRootCAFromLoad);
						}
					}

					OnStateChanged(ActionState.Working, cert.ClientRootCA == null ? _("uploading certificate...") : _("uploading certificates..."));
					await dev.UploadAsync(cert);

					OnStateChanged(ActionState.Succeeded, _("The connected SECURE BOARD device is now personalized with a user certificate.\n\n")
						+ _("To use the device in the Secure Mode, please open the Desktop Client application.\n")
						+ _("• In the Settings tab add the certificate authority from which the user certificate is derived to the certificate authority list.\n")
						+ _("• In the Service tab start the SecureBoard service."));

					bResult = true;
				}
				catch (OpenSslException ex)
				{
					var errors = new System.Text.StringBuilder();

					foreach (var err in ex.Errors)
					{
						errors.AppendFormat("\n{0} ({1})", err.Reason, err.Error);
					}
					// If OpenSSL supplied detail lines, a heading goes in front of them. If not,
					// the exception message takes their place, so the text is never empty.
					errors.Insert(0, (errors.Length > 0) ? _("OpenSSL error:") : ex.Message);

					OnStateChanged(ActionState.Failed, errors.ToString());
				}
				catch (Exception ex)
				{
					OnStateChanged(ActionState.Failed, ex.Message);
				}

				// This runs after both success and handled failure, so the device is disconnected
				// before it is disposed. An exception raised here would still escape.
				dev.Disconnect();
			}

			return bResult;
		}

		/// <summary>
		///		Compiles a command line string with the settings used by this instance using the <see cref="CmdLine"/> class.
		/// </summary>
		/// <param name="runSilent">true to add the /silent parameter.</param>
		private string GetCommandLine(bool runSilent)
		{
			// The task argument comes first and carries /silent. An empty string is produced for
			// Task.None.
			var str = new System.Text.StringBuilder(CmdLine.CreateArgument("Task", PersonalizationTask, runSilent));

			str.Append(CmdLine.CreateArgument("Country", Country));
			str.Append(CmdLine.CreateArgument("CommonName", CommonName));
			str.Append(CmdLine.CreateArgument("Organization", Organization));
			str.Append(CmdLine.CreateArgument("OrganizationUnit", OrganizationUnit));
			str.Append(CmdLine.CreateArgument("ValidDays", ValidDays));

			str.Append(CmdLine.CreateArgument("LoadCertificate", LoadCertFile));
			str.Append(CmdLine.CreateArgument("LoadPrivateKey", LoadKeyFile));
			// Passwords are written to the batch file in plain text, exactly as entered.
			str.Append(CmdLine.CreateArgument("LoadPassword", LoadPassword));

			str.Append(CmdLine.CreateArgument("SaveCertificate", SaveCertFile));
			str.Append(CmdLine.CreateArgument("SavePrivateKey", SaveKeyFile));
			str.Append(CmdLine.CreateArgument("SavePassword", SavePassword));

			// The order matters. An empty value has to be tested before the non-empty check, and a
			// null value writes no option at all.
			if (UseClientRootCAFromLoad)
			{
				// /ClientRootCA without path
				str.Append(" /ClientRootCA");
			}
			else if (UseClientRootCAFromFile)
			{
				// /ClientRootCA with path
				str.Append(CmdLine.CreateArgument("ClientRootCA", ClientRootCA));
			}

			// Each argument starts with a space, so trimming removes the leading separator of the
			// first one.
			return str.ToString().Trim();
		}
	}
}
