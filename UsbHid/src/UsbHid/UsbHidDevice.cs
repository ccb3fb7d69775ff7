using CommonLib;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WinApi;

namespace UsbHid
{
    /// <summary>
    /// Turns a HID device path into a stream. A background task queues each incoming report, and
    /// each write is sent as padded reports.
    /// </summary>
    public class UsbHidDevice : Stream
    {
        #region Fields

        readonly IntPtr handle;
        readonly Task readTask;
        readonly CancellationTokenSource readTaskCancellationToken;
        readonly FileStream stream;
        bool disposed;
        readonly AsyncConcurrentQueue<byte[]> readQueue = new AsyncConcurrentQueue<byte[]>();
        #endregion

        public UsbHidDevice(string path, int reportLen)
        {
            ReportLength = reportLen;

            // The share mode is None, so no other handle may have the device open at the same
            // time.
            handle = Kernel32.CreateFile(path, Kernel32.DesiredAccess.GenericRead | Kernel32.DesiredAccess.GenericWrite, Kernel32.ShareMode.None, IntPtr.Zero, Kernel32.CreationDisposition.OpenExisting, Kernel32.FlagsAndAttributes.Overlapped, IntPtr.Zero);

            if (handle == Kernel32.INVALID_HANDLE_VALUE)
            {
                throw new Win32Exception();
            }

            // The SafeFileHandle is told it does not own the handle. Dispose closes the handle
            // itself after closing the stream.
            stream = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.ReadWrite, reportLen, true);

            // start a read thread
            readTaskCancellationToken = new CancellationTokenSource();
            // Reads run for the object's whole lifetime. They stop when the token is cancelled in
            // Dispose.
            readTask = new Task(() => { ReadTaskFunc(readTaskCancellationToken.Token); }, readTaskCancellationToken.Token);
            readTask.Start();
        }

        #region Properties

        public override bool CanRead { get => true; }
        public override bool CanSeek { get => false; }
        public override bool CanWrite { get => true; }
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public int ReportLength { get; private set; }

        #endregion

        #region Methods 

        public override void Flush()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // Throws away reports that have been received but not yet read.
            readQueue.Clear();
            stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Blocks on the async path. Errors arrive wrapped in an AggregateException.
            using (var task = ReadAsync(buffer, offset, count))
            {
                task.Wait();
                return task.Result;
            }
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token = default)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (offset + count > buffer.Length)
            {
                throw new InvalidDataException("offset + count exceeds buffer length");
            }

            // Waits for the next queued report and returns at most one report per call. Any part
            // that doesn't fit in count is dropped, not kept for later.
            var data = await readQueue.DequeueAsync(token);
            // we need to avoid "toleration"
			//records of the Microsoft USB HID driver. Therefore, we only ever read
			//max. 'ReportLength' bytes from the HIS device and copy
			//the content into the buffer supplied to this function.
            var l = count > data.Length - 1 ? data.Length - 1 : count;
            // Skips byte 0, which holds the report ID.
            Array.Copy(data, 1, buffer, offset, l);

            return l;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // One byte longer than ReportLength so there is room for the leading report ID byte.
            var report = new byte[ReportLength + 1];
            while (count > 0)
            {
                // we need to avoid "toleration"
                //records of the Microsoft USB HID driver. Therefore, we only ever send
                //max. 'ReportLength' bytes to the HIS device and pad the Report
                //with 0xFF to ensure the last byte is never 0x00
                int l = count > ReportLength ? ReportLength : count;
                // first byte is always 0x00
                report[0] = 0;
                Array.Copy(buffer, offset, report, 1, l);

                // pad with 0xFF to ensure the last byte ist never 0,
                // record length is taken from the lenght of the supplied array
                for (int c = l + 1; c < ReportLength + 1; c++)
                {
                    // The padding is left in the report. Whoever reads it has to work out the real
                    // length from the data itself.
                    report[c] = 0xFF;
                }

                // Windows sends more data, if the write operation spans more than one physical USB packet.
                // This records are tolerated and ignored by smartcard terminals. However the HID device seems 
                // not to like this.
                stream.Write(report, 0, ReportLength + 1);
                // Example: 100 bytes with ReportLength 64 go out as two 65-byte reports, the
                // second carrying 36 data bytes and 28 bytes of 0xFF.
                count -= l;
                offset += l;
            }

            stream.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The lambda only starts the async method, so the read task has usually finished
                // already. Cancelling the token is still what ends the read loop.
                readTaskCancellationToken.Cancel();

                readTask.Wait();

                stream.Close();
                Kernel32.CloseHandle(handle);
                disposed = true;
            }
          
            base.Dispose(disposing);
        }

        /// <summary>
        /// This is async void, so the catch below is the only place its exceptions are seen. They
        /// are stored on the queue for readers.
        /// </summary>
        private async void ReadTaskFunc(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    var report = new byte[ReportLength + 1];
                    var l = await stream.ReadAsync(report, 0, ReportLength + 1, token);

                    // Zero-length reads are skipped, so they never reach readers as empty reports.
                    if (l != 0)
                    {
                        readQueue.Enqueue(report);
                    }
                }
            }
            catch(Exception e)
            {
                readQueue.Exception = e;
            }
        }
        #endregion
    }
}
