using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using OpenSsl;

namespace SecureBoardLib
{
	/// <summary>
	///   Web Demo client interface.
	/// </summary>
	public class SecureBoard : IDisposable
	{
		/// <summary>
		///   Message queue for responses to control transfers.
		/// </summary>
		private readonly CommonLib.AsyncConcurrentQueue<Packet> controlRxPackets = new CommonLib.AsyncConcurrentQueue<Packet>();

		private CommonLib.ConnectionState connectionState;

		private SemaphoreSlim controlXferSemaphore;

		private bool disposed;

		private Task readTask;

		private CancellationTokenSource readTaskCancellationToken;

		private Exception readTaskException;

		private TcpClient tcp;

		private TlsStream tls;

		private UsbHid.SecureBoardHidDevice usb;

		public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChangedEvent;

		public event EventHandler<HidReportReceivedEventArgs> HidReportReceivedEvent;

		public X509 Certificate => tls?.PeerCertificate;

		public CommonLib.ConnectionState ConnectionState
		{
			get { return connectionState; }
			private set
			{
				// Raises the event only on real transitions, so repeated assignments do not notify
				// twice.
				if (connectionState != value)
				{
					connectionState = value;
					ConnectionStateChangedEvent?.Invoke(this, new ConnectionStateChangedEventArgs { ConnectionState = value });
				}
			}
		}

		public bool IsRunning { get; private set; }

		public string SerialNumber { get; private set; }

		/// <summary>
		///   True if USB HID report is pending and waiting to be handled by application.
		/// </summary>
		public bool HidReportPending => usb?.PendingApplicationData ?? false;

		/// <summary>
		///   Mark any pending HID report as being handled. Allows next HID report to be received
		///   without adding it to retransmit queue.
		/// </summary>
		public void HidReportHandled()
		{
			usb?.ApplicationDataHandled();
		}

		/// <summary>
		///   Establish a TLS connection to node server.
		/// </summary>
		/// <param name="host">Name or IP address of host computer.</param>
		/// <param name="port">Port for TLS connection on host.</param>
		/// <param name="ca">N-PKI certificates (first certificate used for server leaf authentication).</param>
		/// <param name="sslkeylog">File path for logging SSL session keys in format suitable for TShark.</param>
		public async Task ConnectTcpAsync(string host, int port, System.Collections.Generic.List<X509> ca,
			string sslkeylog)
		{
			if (disposed)
				throw new ObjectDisposedException(GetType().FullName);

			if (ConnectionState != CommonLib.ConnectionState.Disconnected)
				throw new InvalidOperationException();

			// Set before any await so that a second concurrent connect fails the Disconnected
			// check.
			ConnectionState = CommonLib.ConnectionState.Connecting;
			try
			{
				tcp = new TcpClient();
				await tcp.ConnectAsync(host, port);
				await ConnectStreamAsync(tcp.GetStream(), ca, sslkeylog);
			}
			catch (Exception)
			{
				// Releases any partially opened socket, TLS stream or read task before the state
				// returns to Disconnected.
				DisposeConnection();
				ConnectionState = CommonLib.ConnectionState.Disconnected;
				throw;
			}

			ConnectionState = CommonLib.ConnectionState.Connected;
		}

		public async Task ConnectUsbAsync(System.Collections.Generic.List<X509> ca, string sslkeylog)
		{
			if (disposed)
				throw new ObjectDisposedException(GetType().FullName);

			if (ConnectionState != CommonLib.ConnectionState.Disconnected)
				throw new InvalidOperationException();

			try
			{
				var devices = UsbHid.UsbHidDeviceInfo.Enumerate(0x46a, 0x1a2, "SKM");
				if (devices.Count == 0)
					throw new IOException("Secure Keyboard not found!");

				// Set only after a device is found, so "not found" never raises a Connecting
				// event.
				ConnectionState = CommonLib.ConnectionState.Connecting;
				usb = new UsbHid.SecureBoardHidDevice(devices[0].Path);
				await usb.ResetAsync();
				await ConnectStreamAsync(usb, ca, sslkeylog);
				SerialNumber = devices[0].SerialNumber;
			}
			catch (Exception)
			{
				DisposeConnection();
				ConnectionState = CommonLib.ConnectionState.Disconnected;
				throw;
			}
		}

		public void Disconnect()
		{
			if (disposed)
				throw new ObjectDisposedException(GetType().FullName);

			if (ConnectionState == CommonLib.ConnectionState.Disconnected)
				throw new InvalidOperationException();

			DisposeConnection();
			ConnectionState = CommonLib.ConnectionState.Disconnected;
		}

		public void Dispose()
		{
			DisposeConnection();
			disposed = true;
		}

		public async Task<string> GetFirmwareVersion()
		{
			var request = new ControlRequest(ControlRequest.Command.GetFirmwareVersion, 0, 0, 4);
			var response = await DoControlXfer(request);
			if (response.IsStalled)
				throw new IOException("Firmware version request stalled!");
			return $"{response.Data[0]}.{response.Data[1]}.{response.Data[2]}.{response.Data[3]}";
		}

		public async Task<bool> SetClientRootCA(X509 cert)
		{
			// DER certificates larger than 475 bytes are rejected before hashing, even though only
			// the 32-byte SHA-256 fingerprint is sent.
			if (cert.ToDERBytes().Length > 475)
				throw new OutOfMemoryException();

			var data = new Packet { Data = cert.FingerprintSha256 };
			// The device requires exactly 32 bytes.
			if (data.DataLength != 32)
				throw new ArithmeticException();

			var request =
				new ControlRequest(ControlRequest.Command.SetUserRootCA, 0, 0, data.DataLength);
			var response = await DoControlXfer(request, data);

			return !response.IsStalled;
		}

		public async Task<bool> SetLeds(bool numLock, bool capsLock)
		{
			var data = new Packet { Data = new byte[1] };
			if (numLock)
				data.Data[0] |= 0x01;
			if (capsLock)
				data.Data[0] |= 0x02;

			var request =
				new ControlRequest(ControlRequest.Command.SetReport, 0, 0, data.DataLength);
			var response = await DoControlXfer(request, data);

			return !response.IsStalled;
		}

		public async Task<bool> SetRunning(bool running)
		{
			var request = new ControlRequest(ControlRequest.Command.SetRunning, (ushort)(running ? 1 : 0), 0, 0);
			var response = await DoControlXfer(request);
			// IsRunning changes only when the device accepts the command.
			if (!response.IsStalled)
				IsRunning = running;

			return !response.IsStalled;
		}

		public async Task<bool> SetUserCertificate(X509 cert)
		{
			var data = new Packet { Data = cert.ToDERBytes() };
			// A device limit of 572 bytes; the Data setter has already refused anything of 32768
			// bytes or more.
			if (data.DataLength > 572)
				throw new OutOfMemoryException();

			var request =
				new ControlRequest(ControlRequest.Command.SetUserCertificate, 0, 0, data.DataLength);
			var response = await DoControlXfer(request, data);

			return !response.IsStalled;
		}

		public async Task<bool> SetUserPrivateKey(EcKey key)
		{
			var data = new Packet { Data = key.ToBytes() };
			// The key must already be exactly 32 bytes; it is not padded here.
			if (data.DataLength != 32)
				throw new ArgumentException();

			var request =
				new ControlRequest(ControlRequest.Command.SetUserPrivateKey, 0, 0, data.DataLength);
			var response = await DoControlXfer(request, data);

			return !response.IsStalled;
		}

		private async Task ConnectStreamAsync(Stream stream, System.Collections.Generic.List<X509> ca,
			string sslkeylog)
		{
			tls = new TlsStream(stream, ca, sslkeylog);

			// TLS handshake
			await tls.HandshakeAsync();
			// Starts from an empty pending-report state once the session is up, so any earlier
			// report is not treated as pending.
			usb?.ResetPendingApplicationData();

			controlXferSemaphore = new SemaphoreSlim(1, 1);

			readTaskCancellationToken = new CancellationTokenSource();
			// The lambda reads the field, so the field must be assigned before Start; it runs on a
			// pool thread.
			readTask = new Task(() => { ReadTaskFunc(readTaskCancellationToken.Token); }, readTaskCancellationToken.Token);
			readTask.Start();

			// Also set by ConnectTcpAsync afterwards; the setter ignores the repeated value.
			ConnectionState = CommonLib.ConnectionState.Connected;
		}

		private void DisposeConnection()
		{
			// Cancel first, then close TLS so the blocking Read in the read task fails and the
			// task can finish.
			readTaskCancellationToken?.Cancel();
			tls?.Close();
			tls?.Dispose();
			tls = null;
			// When the read task itself calls Disconnect after an error, waiting on its own Task
			// would deadlock, so that case is skipped.
			if (readTask != null && Task.CurrentId != readTask.Id)
			{
				readTask.Wait();
				readTask.Dispose();
			}

			readTask = null;
			readTaskCancellationToken = null;
			controlXferSemaphore?.Dispose();
			controlXferSemaphore = null;
			tcp?.Dispose();
			tcp = null;
			usb?.Dispose();
			usb = null;
			SerialNumber = null;
		}

		/// <summary>
		///   Perform a control transfer to Web Demo client.
		///   <para>
		///     Any non-control endpoint data reports will be discarded.
		///   </para>
		/// </summary>
		/// <param name="request">Control transfer setup stage packet.</param>
		/// <param name="txData">Optional data to be sent as part of control transfer request.</param>
		/// <returns>Control transfer response.</returns>
		/// <exception cref="InvalidOperationException">Not connected to Web Demo client.</exception>
		/// <exception cref="ObjectDisposedException"></exception>
		private async Task<Packet> DoControlXfer(ControlRequest request, Packet txData = null)
		{
			if (disposed)
				throw new ObjectDisposedException(GetType().FullName);

			if (ConnectionState != CommonLib.ConnectionState.Connected)
				throw new InvalidOperationException();

			// Only one control transfer runs at a time; the read task uses the held semaphore
			// (count 0) to route replies to the queue. A waiting transfer is cancelled when the
			// connection is torn down.
			await controlXferSemaphore.WaitAsync(readTaskCancellationToken.Token);
			try
			{
				// Set-up Stage TX
				var buffer = request.ToBytes();
				await tls.WriteAsync(buffer, 0, buffer.Length);

				// Data Stage TX
				if (txData != null)
				{
					buffer = txData.ToBytes();
					await tls.WriteAsync(buffer, 0, buffer.Length);
				}

				// A null entry is the read task's error signal; its exception is rethrown here.
				var response = await controlRxPackets.DequeueAsync();
				if (response == null)
					throw readTaskException;
				return response;
			}
			finally
			{
				// The null check is there because the semaphore can be disposed and cleared while
				// this transfer is waiting.
				controlXferSemaphore?.Release();
			}
		}

		/// <summary>
		/// TLS may return fewer bytes than requested; this loops until the buffer is full, and a
		/// 0-byte read means the stream closed.
		/// </summary>
		private void ReadCompletely(byte[] buffer)
		{
			int offset = 0;
			while (offset < buffer.Length)
			{
				int read = tls.Read(buffer, offset, buffer.Length - offset);
				if (read == 0)
					throw new EndOfStreamException();
				offset += read;
			}
		}

		private void ReadTaskFunc(CancellationToken token)
		{
			try
			{
				while (!token.IsCancellationRequested)
				{
					var header = new byte[3];
					ReadCompletely(header);

					var packet = new Packet(header);
					ReadCompletely(packet.Data);

					// Packets that are neither HID reports nor expected control replies are
					// dropped.
					if (packet.IsHidReport)
					{
						HidReportReceivedEvent?.Invoke(this, new HidReportReceivedEventArgs { Report = packet.Data });
					}
					else if (controlXferSemaphore.CurrentCount == 0)
					{
						// This is response from a control transfer
						controlRxPackets.Enqueue(packet);
						// Marks the reply as handled so the next incoming report is not queued for
						// retransmit.
						usb?.ApplicationDataHandled();
					}
				}
			}
			catch (Exception e)
			{
				readTaskException = e;
				// Read before Disconnect, which disposes the semaphore.
				int count = controlXferSemaphore.CurrentCount;
				// Skipped on cancellation, which means the connection is already being torn down.
				if (!token.IsCancellationRequested)
					Disconnect();
				// Wakes a waiting DoControlXfer so it fails instead of hanging.
				if (count == 0)
					controlRxPackets.Enqueue(null);
			}
		}
	}
}
