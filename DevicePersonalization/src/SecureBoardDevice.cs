/*
 * Wraps a SecureBoard device: it connects over USB using factory CA certificates parsed from
 * resources, caches the firmware version, fills serial and firmware placeholders in text, and
 * uploads a certificate, private key and optional client root CA. ReplaceProperties throws without
 * a connected device and UploadAsync returns false; Disconnect clears the cached version.
 */
using OpenSsl;
using SecureBoardLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static LocalizationLib.Localization;

namespace DevicePersonalization
{
	class SecureBoardDevice : IDisposable
	{
		public enum DeviceProperty
		{
			SerialNumber,
			FirmwareVersion
		}

		public string SerialNumber
		{
			get
			{
				if (!IsConnected)
					return null;
				return _device.SerialNumber;
			}
		}

		public string FirmwareVersion { get; private set; } = null;

		public bool IsConnected => _device.ConnectionState == CommonLib.ConnectionState.Connected;
		public bool IsConnecting => _device.ConnectionState == CommonLib.ConnectionState.Connecting;
		public bool IsDisconnected => _device.ConnectionState == CommonLib.ConnectionState.Disconnected;

		/// <summary>
		/// Static so placeholders can be detected before any device connects; names come from
		/// DeviceProperty, but ReplaceProperties substitutes only its two hard-coded names.
		/// </summary>
		public static bool HasProperties(string text)
		{
			if (!string.IsNullOrWhiteSpace(text))
			{
				var propertyNames = Enum.GetNames(typeof(DeviceProperty));
				foreach (var name in propertyNames)
				{
					if (text.Contains("{" + name + "}"))
						return true;
				}
			}

			return false;
		}

		public string ReplaceProperties(string text)
		{
			if (!IsConnected)
				throw new InvalidOperationException();

			if (string.IsNullOrWhiteSpace(text))
				return text;

			// Example: with serial 123, "SN-{SerialNumber}" becomes "SN-123".
			return text
				.Replace("{SerialNumber}", SerialNumber)
				.Replace("{FirmwareVersion}", FirmwareVersion);
		}

		readonly SecureBoard _device = new SecureBoard();

		public async Task<bool> ConnectAsync()
		{
			// Returns false while connecting as well as when connected, so overlapping calls don't
			// start a second connection.
			if (!IsDisconnected)
				return false;

			List<X509> certs = null;

			try
			{
				certs = X509.FromPEMString(Properties.Resources.FactoryCA);
				await _device.ConnectUsbAsync(certs, Program.SystemSettings.SslKeyLog).ConfigureAwait(false);
				FirmwareVersion = await _device.GetFirmwareVersion();
			}
			finally
			{
				if (certs != null)
				{
					foreach(X509 cert in certs)
						cert.Dispose();
				}
			}

			return true;
		}

		public bool Disconnect()
		{
			if (IsDisconnected)
				return false;

			_device.Disconnect();
			// Cleared so FirmwareVersion reads null while disconnected, matching SerialNumber.
			FirmwareVersion = null;
			return true;
		}

		/// <summary>
		/// Each failed step throws without undoing earlier ones, so a failure on the key leaves the
		/// certificate step already done.
		/// </summary>
		public async Task<bool> UploadAsync(SecureBoardCertificate cert)
		{
			if (!IsConnected)
				return false;

			if (!await _device.SetUserCertificate(cert.Certificate).ConfigureAwait(false))
				throw new Exception(_("Could not set SECURE BOARD certificate!"));

			// The key is converted through PEM with an empty passphrase into an EcKey that is
			// disposed right after the upload.
			string pemPrivKey = cert.PrivateKey.PrivateKeyToPEMString(string.Empty);
			using (EcKey key = EcKey.FromPEMString(pemPrivKey, string.Empty))
			{
				if (!await _device.SetUserPrivateKey(key).ConfigureAwait(false))
					throw new Exception(_("Could not set SECURE BOARD private key!"));
			}

			if (cert.ClientRootCA != null)
			{
				if (!await _device.SetClientRootCA(cert.ClientRootCA).ConfigureAwait(false))
					throw new Exception(_("Could not set client certificate authority!"));
			}

			return true;
		}

		bool disposedValue;

		protected virtual void Dispose(bool disposing)
		{
			// The disposedValue flag makes repeated Dispose calls do nothing.
			if (!disposedValue)
			{
				if (disposing)
				{
					_device?.Dispose();
				}

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
