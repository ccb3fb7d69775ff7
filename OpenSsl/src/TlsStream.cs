/*
 * Runs a TLS 1.3 client over a caller's duplex stream, using OpenSSL with memory BIOs and one
 * long-running background task. The constructor builds the SSL objects and two anonymous pipes;
 * Handshake starts the task and blocks until the status leaves Handshake. The task moves
 * ciphertext between the inner stream and the BIOs, writes decrypted bytes to one pipe for Read,
 * and encrypts what Write puts into the other. The status, guarded by statusLock and pulsed on
 * each change, is the state shared with callers; when the task stops it closes the output pipe and
 * inner stream and sets Finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace OpenSsl
{
	public class TlsStream : Stream, IDisposable
	{
		/// <summary>
		/// Lock for status; the setter pulses it so a thread waiting in Handshake wakes on every
		/// transition.
		/// </summary>
		private readonly object statusLock = new object();

		private TlsStreamStatus status = TlsStreamStatus.Created;

		public TlsStreamStatus Status
		{
			get
			{
				lock (statusLock)
				{
					return status;
				}
			}
			private set
			{
				lock (statusLock)
				{
					status = value;
					Monitor.PulseAll(statusLock);
				}
			}
		}

		public X509 PeerCertificate { get; private set; }

		private readonly Stream innerStream;

		/// <summary>
		/// Receive buffers for the pending reads of the inner stream and the plain input pipe; each
		/// belongs to its read task until HandleInput consumes the result.
		/// </summary>
		private readonly byte[] cipherInputBuffer = new byte[16 * 1024];
		private readonly byte[] plainInputBuffer = new byte[16 * 1024];

		/// <summary>
		/// Decrypted data path: the I/O task writes to the server end and Read pulls from the
		/// client end.
		/// </summary>
		private AnonymousPipeServerStream plainOutputPipeServerStream;
		private AnonymousPipeClientStream plainOutputPipeClientStream;

		/// <summary>
		/// Outgoing plaintext path: Write puts bytes into the server end and the I/O task reads the
		/// client end.
		/// </summary>
		private AnonymousPipeServerStream plainInputPipeServerStream;
		private AnonymousPipeClientStream plainInputPipeClientStream;

		private readonly CancellationTokenSource ioTaskToken = new CancellationTokenSource();
		private Task<int> cipherInputTask;
		private Task<int> plainInputTask;

		private IntPtr ctx = IntPtr.Zero;
		private IntPtr ssl = IntPtr.Zero;

		/// <summary>
		/// OpenSSL reads received ciphertext from cipherInputBio and writes outgoing ciphertext to
		/// cipherOutputBio; after SSL_set0_rbio and SSL_set0_wbio the SSL object owns both, so
		/// SSL_free in TeardownSsl releases them.
		/// </summary>
		private IntPtr cipherInputBio = IntPtr.Zero;
		private IntPtr cipherOutputBio = IntPtr.Zero;

		private Task ioTask;
		private Exception ioTaskException;

		/// <summary>
		/// Kept in a field so the delegate handed to native code is not garbage-collected while the
		/// context can still call it.
		/// </summary>
		private Native.SSL_CTX_keylog_cb_func keylogCbDelegate;
		private StreamWriter sslKeyLog;

		/// <summary>
		/// A non-empty ca list is added to the context's certificate store and turns on peer
		/// verification; when sslKeyLogFile is given, OpenSSL's key log lines are written to it.
		/// </summary>
		public TlsStream(Stream stream, List<X509> ca = null, string sslKeyLogFile = null)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}
			if (!stream.CanRead || !stream.CanWrite)
			{
				throw new ArgumentException("Stream must allow read and write capabilities", nameof(stream));
			}
			innerStream = stream;
			SetupSsl(ca, sslKeyLogFile);
			SetupIOTask();
			Status = TlsStreamStatus.Created;
		}

		/// <summary>
		/// Stops the task before freeing the SSL objects, because the task calls into ssl until it
		/// exits; a second call skips teardown since the status is already Disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (Status != TlsStreamStatus.Disposed)
			{
				lock (this)
				{
					TeardownIOTask();
					TeardownSsl();
					Status = TlsStreamStatus.Disposed;
				}
			}
			base.Dispose(disposing);
		}

		public enum TlsStreamStatus
		{
			Created,
			Handshake,
			Connected,
			Shutdown,
			Finished,
			Disposed,
		}

		/// <summary>
		/// Valid only once, from Created; taking the lock keeps two callers from both starting the
		/// task.
		/// </summary>
		public void Handshake()
		{
			lock (this)
			{
				if (Status != TlsStreamStatus.Created)
				{
					throw new InvalidOperationException();
				}
				if (ioTask.Status != TaskStatus.Created)
				{
					throw new InvalidOperationException();
				}
				Status = TlsStreamStatus.Handshake;
				ioTask.Start();
			}
			// The setter's PulseAll wakes this loop on each change. Any status other than
			// Connected means the task stopped or was cancelled, and the exception it stored is
			// thrown here.
			lock (statusLock)
			{
				while (Status == TlsStreamStatus.Handshake)
				{
					Monitor.Wait(statusLock);
				}
				if (Status != TlsStreamStatus.Connected)
				{
					throw ioTaskException;
				}
			}
		}

		/// <summary>
		/// Runs the blocking Handshake on a thread-pool thread.
		/// </summary>
		public async Task HandshakeAsync()
		{
			await Task.Run(Handshake);
		}

		private void SetupIOTask()
		{
			// Container to hold application's decrypted output.
			plainOutputPipeServerStream = new AnonymousPipeServerStream(PipeDirection.Out);
			plainOutputPipeClientStream = new AnonymousPipeClientStream(PipeDirection.In, plainOutputPipeServerStream.ClientSafePipeHandle);
			// Container to hold application's plain input to encrypt.
			plainInputPipeServerStream = new AnonymousPipeServerStream(PipeDirection.Out);
			plainInputPipeClientStream = new AnonymousPipeClientStream(PipeDirection.In, plainInputPipeServerStream.ClientSafePipeHandle);
			// Created unstarted so Handshake can start it; LongRunning asks for a dedicated thread
			// because the loop blocks on waits.
			ioTask = new Task(() => { IOTaskFunc(ioTaskToken.Token); }, ioTaskToken.Token, TaskCreationOptions.LongRunning);
		}

		/// <summary>
		/// Cancelling the token breaks the wait in HandleInput, which moves the loop to Shutdown;
		/// Wait then blocks until IOTaskFunc has finished. A task that was never started is not
		/// waited on.
		/// </summary>
		private void TeardownIOTask()
		{
			if (ioTask.Status == TaskStatus.Running)
			{
				ioTaskToken.Cancel();
			}
			if (ioTask.Status != TaskStatus.Created)
			{
				ioTask.Wait();
			}
			plainOutputPipeClientStream.Dispose();
			plainOutputPipeServerStream.Dispose();
			plainInputPipeClientStream.Dispose();
			plainInputPipeServerStream.Dispose();
		}

		/// <summary>
		/// An exception is kept for Handshake and Read to rethrow. The finally closes the writer of
		/// the decrypted pipe, so Read returns 0 once buffered data is drained, closes the inner
		/// stream, and sets Finished, which wakes a waiting Handshake.
		/// </summary>
		private void IOTaskFunc(CancellationToken token)
		{
			try
			{
				while (IOTaskLoop(token)) { }
			}
			catch (Exception e)
			{
				ioTaskException = e;
			}
			finally
			{
				plainOutputPipeServerStream.Close();
				innerStream.Close();
				Status = TlsStreamStatus.Finished;
			}
		}

		/// <summary>
		/// One step of the state machine; returning false ends the loop. Each pass does the work
		/// for the current status, flushes any ciphertext OpenSSL produced, and then blocks for
		/// more input. Created, Finished and Disposed end the loop at once.
		/// </summary>
		private bool IOTaskLoop(CancellationToken token)
		{
			switch (Status)
			{
				case TlsStreamStatus.Handshake:
					DoSslHandshake();
					break;
				case TlsStreamStatus.Shutdown:
					Native.ExpectIOSuccess(ssl, Native.SSL_shutdown(ssl));
					break;
				case TlsStreamStatus.Connected:
					TryWritePlainOutput();
					break;
				default:
					return false;
			}
			// TryWriteCipherOutput must be put outside of the previous switch,
			// because SSL_shutdown might have some data from BIO and needs
			// to write to the inner stream
			TryWriteCipherOutput();
			// The shutdown alert was just flushed above, so the loop ends without waiting for the
			// peer's reply.
			if (Status == TlsStreamStatus.Shutdown)
			{
				return false;
			}
			try
			{
				HandleInput(token);
			}
			catch (AggregateException e)
			{
				throw e.Flatten();
			}
			catch (OperationCanceledException e)
			{
				ioTaskException = e;
				Status = TlsStreamStatus.Shutdown;
			}
			return true;
		}

		private void DoSslHandshake()
		{
			// A return of 1 completes the handshake and 0 is a failure; any other value leaves the
			// status at Handshake, so the loop sends its output and waits for more ciphertext.
			int code = Native.ExpectIOSuccess(ssl, Native.SSL_do_handshake(ssl));
			if (code == 0)
			{
				throw new OpenSslException();
			}
			if (code == 1)
			{
				// The server certificate is captured once the handshake is done and disposed in
				// TeardownSsl.
				PeerCertificate = new X509(Native.SSL_get_peer_certificate(ssl));
				Status = TlsStreamStatus.Connected;
			}
		}

		private void TryWritePlainOutput()
		{
			// Reads decrypted data in 256-byte chunks until SSL_read returns nothing more, so
			// every byte OpenSSL has already buffered reaches the pipe before the loop blocks
			// again.
			byte[] buffer = new byte[256];
			int readLength;
			do
			{
				// The buffer is pinned so its address stays valid during the native call.
				unsafe
				{
					fixed (byte* p = buffer)
					{
						readLength = Native.ExpectIOSuccess(ssl, Native.SSL_read(ssl, (IntPtr)p, buffer.Length));
					}
				}
				if (readLength > 0)
				{
					plainOutputPipeServerStream.Write(buffer, 0, readLength);
				}
			}
			while (readLength > 0);
		}

		/// <summary>
		/// Sends all ciphertext queued in the output BIO to the inner stream in one write; a read
		/// result of 0 or less while data is pending is raised as an OpenSSL error.
		/// </summary>
		private void TryWriteCipherOutput()
		{
			int length = (int)Native.BIO_ctrl_pending(cipherOutputBio);
			if (length > 0)
			{
				byte[] cipher = new byte[length];
				if (Native.BIO_read(cipherOutputBio, cipher, length) <= 0)
				{
					throw new OpenSslException();
				}
				innerStream.Write(cipher, 0, length);
			}
		}

		/// <summary>
		/// Keeps at most one outstanding read per source across passes. Before Connected only
		/// ciphertext is awaited; once connected, it waits for either source and handles whichever
		/// completed, possibly both. The token lets Dispose break the wait with
		/// OperationCanceledException.
		/// </summary>
		private void HandleInput(CancellationToken token)
		{
			if (cipherInputTask == null)
			{
				cipherInputTask = innerStream.ReadAsync(cipherInputBuffer, 0, cipherInputBuffer.Length);
				cipherInputTask.ContinueWith(t => { }, TaskContinuationOptions.OnlyOnCanceled);
			}
			if (Status != TlsStreamStatus.Connected)
			{
				cipherInputTask.Wait(token);
			}
			else
			{
				if (plainInputTask == null)
				{
					plainInputTask = plainInputPipeClientStream.ReadAsync(plainInputBuffer, 0, plainInputBuffer.Length);
					plainInputTask.ContinueWith(t => { }, TaskContinuationOptions.OnlyOnCanceled);
				}
				Task.WaitAny(new Task[] { cipherInputTask, plainInputTask }, token);
				// Completed plaintext is encrypted with SSL_write; the resulting records land in
				// the output BIO and go out on the next pass.
				if (plainInputTask.IsCompleted)
				{
					CopyPlainInput(plainInputBuffer, plainInputTask.Result);
					plainInputTask.Dispose();
					plainInputTask = null;
				}
			}
			if (cipherInputTask.IsCompleted)
			{
				CopyCipherInput(cipherInputBuffer, cipherInputTask.Result);
				cipherInputTask.Dispose();
				cipherInputTask = null;
			}
		}

		private void CopyCipherInput(byte[] buffer, int size)
		{
			// A zero-byte read means the peer closed the inner stream, which ends the task with an
			// IOException.
			if (size == 0)
			{
				throw new IOException("SecureBoard disconnected!");
			}
			// The memory BIO is expected to take the whole chunk; a short write is raised as an
			// OpenSSL error.
			if (Native.BIO_write(cipherInputBio, buffer, size) < size)
			{
				throw new OpenSslException();
			}
		}

		private void CopyPlainInput(byte[] buffer, int size)
		{
			unsafe
			{
				fixed (byte* p = buffer)
				{
					// Anything less than the full chunk is raised as an OpenSSL error.
					if (Native.ExpectIOSuccess(ssl, Native.SSL_write(ssl, (IntPtr)p, size)) < size)
					{
						throw new OpenSslException();
					}
				}
			}
		}

		/// <summary>
		/// Builds the client context and connection. The configuration context is needed only while
		/// setting up ctx, so it is freed on both paths; on failure whatever was created is torn
		/// down before rethrowing.
		/// </summary>
		private void SetupSsl(List<X509> ca, string sslKeyLogFile)
		{
			IntPtr conf = IntPtr.Zero;
			try
			{
				ctx = Native.ExpectNonNull(Native.SSL_CTX_new(Native.TLS_client_method()));
				Native.SSL_CTX_set_options(ctx,
					Native.SslCtxOptions.SSL_OP_ALLOW_NO_DHE_KEX);
				// Without auto-retry, SSL_read returns to the loop after handling non-application
				// records instead of retrying internally.
				Native.SSL_CTX_clear_mode(ctx,
					Native.SslCtxMode.SSL_MODE_AUTO_RETRY);
				Native.SSL_CTX_set_read_ahead(ctx, true);
				conf = Native.ExpectNonNull(Native.SSL_CONF_CTX_new());
				Native.SSL_CONF_CTX_set_flags(conf,
					Native.SslConfCtxFlags.SSL_CONF_FLAG_CMDLINE | Native.SslConfCtxFlags.SSL_CONF_FLAG_CLIENT);
				Native.SSL_CONF_CTX_set_ssl_ctx(conf, ctx);
				// SSL_CONF_cmd returns 2 when the command used its value argument, so any other
				// result means the curve setting was not applied.
				if (Native.SSL_CONF_cmd(conf, "-curves", "prime256v1") != 2)
				{
					throw new OpenSslException();
				}
				Native.ExpectSuccess(Native.SSL_CTX_set_tlsext_micro_fragment(ctx,
					Native.SslCtxTlsExtMicroFragmentMode.TLSEXT_micro_fragment_enabled));
				// Minimum and maximum are both TLS 1.3, with one cipher suite and the P-256 curve
				// set above.
				Native.ExpectSuccess(Native.SSL_CTX_set_min_proto_version(ctx,
					Native.SslCtxProtoVersion.TLS1_3_VERSION));
				Native.ExpectSuccess(Native.SSL_CTX_set_max_proto_version(ctx,
					Native.SslCtxProtoVersion.TLS1_3_VERSION));
				Native.ExpectSuccess(Native.SSL_CTX_set_ciphersuites(ctx,
					"TLS_CHACHA20_POLY1305_SHA256"));
				// Client-side caching with internal lookup and store turned off, so OpenSSL's
				// built-in session cache holds no sessions.
				Native.SSL_CTX_set_session_cache_mode(ctx,
					Native.SslCtxSessionCacheMode.SSL_SESS_CACHE_CLIENT
					| Native.SslCtxSessionCacheMode.SSL_SESS_CACHE_NO_INTERNAL_LOOKUP
					| Native.SslCtxSessionCacheMode.SSL_SESS_CACHE_NO_INTERNAL_STORE);
				if (ca != null && ca.Count > 0)
				{
					IntPtr store = Native.ExpectNonNull(Native.SSL_CTX_get_cert_store(ctx));
					foreach (X509 cert in ca)
					{
						Native.X509_STORE_add_cert(store, cert.Native);
					}
				}

				if (sslKeyLogFile != null)
				{
					// An existing file is appended to, while a new one first gets a header comment
					// line. AutoFlush and LF endings put each line on disk as soon as OpenSSL
					// reports it.
					if (File.Exists(sslKeyLogFile))
					{
						sslKeyLog = File.AppendText(sslKeyLogFile);
						sslKeyLog.AutoFlush = true;
						sslKeyLog.NewLine = "\n";
					}
					else
					{
						sslKeyLog = File.CreateText(sslKeyLogFile);
						sslKeyLog.AutoFlush = true;
						sslKeyLog.NewLine = "\n";
						sslKeyLog.WriteLine("# SSL/TLS secrets log file, generated by OpenSSL");
					}

					keylogCbDelegate = (IntPtr ssl, IntPtr line) =>
					{
						// Locking the writer serializes writes to the file.
						lock (sslKeyLog)
						{
							sslKeyLog.WriteLine(Marshal.PtrToStringAnsi(line));
						}
					};

					Native.SSL_CTX_set_keylog_callback(ctx, keylogCbDelegate);
				}

				ssl = Native.ExpectNonNull(Native.SSL_new(ctx));
				// Peer verification is switched on only when trust anchors were supplied;
				// otherwise OpenSSL's default client mode lets the handshake finish regardless of
				// the verification result.
				if (ca != null && ca.Count > 0)
				{
					Native.SSL_set_verify(ssl, Native.SslVerifyMode.SSL_VERIFY_PEER, null);
				}

				cipherInputBio = Native.ExpectNonNull(Native.BIO_new(Native.BIO_s_mem()));
				// BIO_CLOSE together with set0 hands the BIO to ssl, so SSL_free releases it.
				Native.BIO_set_close(cipherInputBio, Native.BioCloseMode.BIO_CLOSE);
				Native.SSL_set0_rbio(ssl, cipherInputBio);

				cipherOutputBio = Native.ExpectNonNull(Native.BIO_new(Native.BIO_s_mem()));
				Native.BIO_set_close(cipherOutputBio, Native.BioCloseMode.BIO_CLOSE);
				Native.SSL_set0_wbio(ssl, cipherOutputBio);

				// Marks ssl as a client, so the first SSL_do_handshake produces a ClientHello.
				Native.SSL_set_connect_state(ssl);
			}
			catch
			{
				Native.SSL_CONF_CTX_free(conf);
				TeardownSsl();
				throw;
			}
			Native.SSL_CONF_CTX_free(conf);
		}

		/// <summary>
		/// The handles are zeroed after freeing, so a repeat call passes null, which OpenSSL's free
		/// functions ignore.
		/// </summary>
		private void TeardownSsl()
		{
			Native.SSL_free(ssl);
			ssl = IntPtr.Zero;
			Native.SSL_CTX_free(ctx);
			ctx = IntPtr.Zero;
			sslKeyLog?.Close();
			sslKeyLog = null;
			PeerCertificate?.Dispose();
			PeerCertificate = null;
		}

		public override bool CanRead => true;
		public override bool CanSeek => false;
		public override bool CanWrite => true;
		public override long Length => throw new NotImplementedException();
		public override long Position { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

		public override void Flush()
		{
			// Flush has no way to fail, so do nothing.
		}

		/// <summary>
		/// Returns decrypted bytes from the pipe, blocking until the task has written some.
		/// Finished is also allowed, so data received before the task stopped can still be drained.
		/// If the pipe read throws EndOfStreamException, the task's stored exception is thrown in
		/// its place when there is one.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (Status == TlsStreamStatus.Disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			if (Status != TlsStreamStatus.Connected && Status != TlsStreamStatus.Finished)
			{
				throw new InvalidOperationException();
			}
			try
			{
				return plainOutputPipeClientStream.Read(buffer, offset, count);
			}
			catch (EndOfStreamException e)
			{
				throw ioTaskException ?? e;
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotImplementedException();
		}

		public override void SetLength(long value)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Queues plaintext in the input pipe, which the I/O task encrypts in chunks of up to 16
		/// KiB; it returns once the pipe accepts the bytes, not when they reach the peer.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			if (Status == TlsStreamStatus.Disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			if (Status != TlsStreamStatus.Connected)
			{
				throw new InvalidOperationException();
			}
			plainInputPipeServerStream.Write(buffer, offset, count);
		}
	}
}
