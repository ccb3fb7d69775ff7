/*
 * Frames a 64-byte-report HID stream as TLS records. Writes are buffered until a whole record (a
 * 5-byte header plus the big-endian body length in bytes 3-4) is available, and only then passed
 * to the base writer. Reads pass on at most one record's bytes per report and keep any surplus in
 * a memory stream for later calls. Incoming records whose type byte is 0x17 (TLS application data)
 * are counted, and callers lower that count via ApplicationDataHandled. ResetAsync and Dispose
 * both send a fixed cancel record, and ResetAsync also discards buffered state and drains one
 * report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace UsbHid
{
    public class SecureBoardHidDevice : UsbHidDevice
    {
        #region Fields

        /// <summary>
        /// Fixed 7-byte record: its header declares a 2-byte body, so 5 + 2 matches the array
        /// length.
        /// </summary>
        readonly byte[] cancelRecord = { 0xfe, 3, 3, 0, 2, 0, 0 };
        const int tlsHeaderLength = 5;
        bool disposed;
        /// <summary>
        /// Touched only through Interlocked, so ReadAsync can increment while callers decrement or
        /// reset from other threads.
        /// </summary>
        long pendingApplicationDataPackets;
        /// <summary>
        /// Holds report bytes beyond the caller's count; they are served before the device is read
        /// again.
        /// </summary>
        readonly MemoryStream rxStream = new MemoryStream();
        /// <summary>
        /// Bytes of the current incoming record not yet received; zero means the next report begins
        /// with a record header.
        /// </summary>
        int rxPacketRemaining;
        /// <summary>
        /// Partial outgoing record kept across Write calls until its header and its declared body
        /// are complete.
        /// </summary>
        readonly List<byte> txPacket = new List<byte>();

        #endregion

        public SecureBoardHidDevice(string path) : base(path, 64)
        {
        }

        #region Properties

        /// <summary>
        /// True while more application-data records were counted than acknowledged or reset.
        /// </summary>
        public bool PendingApplicationData { get => Interlocked.Read(ref pendingApplicationDataPackets) > 0; }

        #endregion

        #region Methods 

        /// <summary>
        /// Called once per consumed application-data record to lower the count read by
        /// PendingApplicationData.
        /// </summary>
        public void ApplicationDataHandled()
        {
            Interlocked.Decrement(ref pendingApplicationDataPackets);
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token)
        {
            // Leftover bytes are returned first without touching the device, so one report can be
            // delivered over several calls.
            if (rxStream.Length > 0)
            {
                var r = rxStream.Read(buffer, offset, count);
                // Truncating once drained makes Length 0 again, which routes the next call to a
                // fresh report.
                if (rxStream.Position == rxStream.Length)
                {
                    rxStream.SetLength(0);
                }
                return r;
            }

            var tmp = new byte[ReportLength];

            // The base read returns at most ReportLength payload bytes, skipping the leading
            // report ID byte.
            var l = await base.ReadAsync(tmp, 0, ReportLength, token);

            if (l == 0)
            {
                return 0;
            }

            // A report shorter than a header cannot be parsed, so reading stops with a generic
            // exception.
            if (l < tlsHeaderLength)
            {
                throw new Exception();
            }

            // Only at a record boundary is the report's start a header. For example, 17 03 03 00
            // 3B is counted and gives 5 + 59 = 64 remaining.
            if (rxPacketRemaining == 0)
            {
                if (tmp[0] == /*application data*/ 0x17)
                {
                    Interlocked.Increment(ref pendingApplicationDataPackets);
                }
                rxPacketRemaining = GetTlsPacketLength(tmp, 0, l);
            }

            // Report bytes past the record's end are dropped. For example, with 10 bytes remaining
            // and a 64-byte report, only 10 bytes are kept.
            if (l > rxPacketRemaining)
            {
                l = rxPacketRemaining;
            }

            rxPacketRemaining -= l;

            // With l = 64 and count = 16, 16 bytes are returned now and 48 go into rxStream.
            var lr = l < count ? l : count;

            Array.Copy(tmp, 0, buffer, offset, lr);

            // store the remainder in fifo
            l -= lr;

            // Rewinding after the write lets the next call read the stored surplus from its start.
            rxStream.Write(tmp, lr, l); 
            rxStream.Position = 0;

            return lr;
        }

        /// <summary>
        /// The cancel record goes through base.Write directly, bypassing txPacket, and then all
        /// receive, transmit and counter state is discarded.
        /// </summary>
        public async Task ResetAsync()
        {
            // No matter in which state we are (unknwon packet length, known packet length of fragmented packets) -> Send a cancel message
            base.Write(cancelRecord, 0, cancelRecord.Length);
            txPacket.Clear();
            rxPacketRemaining = 0;
            rxStream.SetLength(0);
            ResetPendingApplicationData();

            // read a possible answer from the server to "clear" the buffers
            try
            {
                // Waits up to 50 ms for one reply, and a cancellation is ignored, so getting no
                // answer is not an error.
                using (var timeoutToken = new CancellationTokenSource(50))
                {
                    var tmp = new byte[ReportLength];
                    // The drained report is discarded without passing through this class's record
                    // parsing.
                    await base.ReadAsync(tmp, 0, ReportLength, timeoutToken.Token);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void ResetPendingApplicationData()
        {
            Interlocked.Exchange(ref pendingApplicationDataPackets, 0);
        }

        /// <summary>
        /// The smartcard interface knows when a full TLS packet is written, but the card expects for paket sizes smaller than 65 bytes;
        /// split up the packets accordingly using a fifo
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Completes a record left over from earlier calls before the new data is scanned for
            // whole records.
            if (txPacket.Count > 0)
            {
                // sort out some corner cases: first, add to fifo to have at least a header
                var tl = txPacket.Count < tlsHeaderLength ? tlsHeaderLength - txPacket.Count : 0;

                if (tl > 0)
                {
                    // tl is the number of bytes still missing from the 5-byte header, capped at
                    // what this call supplies.
                    if (tl > count)
                    {
                        tl = count;
                    }

                    txPacket.AddRange(new ArraySegment<byte>(buffer, offset, tl));
                    offset += tl;
                    count -= tl;

                    // Still no full header, so the length is unknown; wait for more data.
                    if (txPacket.Count < tlsHeaderLength)
                    {
                        return;
                    }
                }


                // complete the packet
                var l = GetTlsPacketLength(txPacket) - txPacket.Count;
                if (l > count)
                {
                    l = count;
                }

                txPacket.AddRange(new ArraySegment<byte>(buffer, offset, l));
                offset += l;
                count -= l;

                // The body is still incomplete, so keep buffering until a later call fills it.
                if (txPacket.Count < GetTlsPacketLength(txPacket))
                {
                    return;
                }

                base.Write(txPacket.ToArray(), 0, txPacket.Count);
                txPacket.Clear();
            }

            // Each complete record in the remaining data goes straight to base.Write, which splits
            // it into 64-byte reports.
            while (count > 0)
            {
                int tlsPacketLength = GetTlsPacketLength(buffer, offset, count);

                // Fewer than 5 bytes (-1) or a record longer than the data left is stashed in
                // txPacket for the next Write.
                if (tlsPacketLength < 0 || tlsPacketLength > count)
                {
                    txPacket.AddRange(new ArraySegment<byte>(buffer, offset, count));
                    break;
                }

                base.Write(buffer, offset, tlsPacketLength);
                offset += tlsPacketLength;
                count -= tlsPacketLength;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                try
                {
                    // Write failures are swallowed so the base disposal still runs.
                    base.Write(cancelRecord, 0, cancelRecord.Length);
                }
                catch (Exception)
                {
                }

                disposed = true;
            }

            base.Dispose(disposing);
          }

        /// <summary>
        /// Returns 5 plus the big-endian length in header bytes 3-4, or -1 for fewer than 5 bytes.
        /// For example, bytes 0x01,0x00 give 256 + 5 = 261.
        /// </summary>
        int GetTlsPacketLength(byte[] buffer, int offset, int count)
        {
            if (count < tlsHeaderLength)
            {
                return -1;
            }

            var l = (buffer[offset + 3] << 8) | buffer[offset + 4];
            return tlsHeaderLength + l;
        }

         /// <summary>
         /// Same computation as the array overload, applied to the buffered txPacket list.
         /// </summary>
         int GetTlsPacketLength(List<byte> buffer)
        {
            if (buffer.Count < tlsHeaderLength)
            {
                return -1;
            }

            var l = (buffer[3] << 8) | buffer[4];
            return tlsHeaderLength + l;
        }

        #endregion
    }
}
