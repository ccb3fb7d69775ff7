/*
 * Frames a packet as a three-byte header followed by a payload. Header bytes 0 and 1 hold a 15-bit
 * payload length, bit 7 of byte 1 marks a stall, and the low seven bits of byte 2 give the
 * endpoint, where endpoint 1 means a HID report.
 */
using System;

namespace SecureBoardLib
{
	internal class Packet
	{
		private byte[] data;

		public Packet(byte[] header)
		{
			if (header.Length != 3)
				throw new ArgumentException();

			Header = header;
			data = new byte[DataLength];
		}

		public Packet()
		{
			Header = new byte[3];
			data = new byte[0];
		}

		public byte[] Data
		{
			get { return data; }
			set
			{
				// Lengths of 32768 or more would not fit in the 15 length bits.
				if (value.Length >= 32768)
					throw new ArgumentException();

				data = value;
				Header[0] = (byte)(value.Length & 0xff);
				// The stall bit is kept; for example, a 300-byte payload gives Header[0] = 44 and
				// Header[1] = 1.
				Header[1] = (byte)(Header[1] & 0x80 | (data.Length >> 8));
			}
		}

		public int Endpoint
		{
			get { return Header[2] & 0x7f; }
		}

		/// <summary>
		///   Packet header.
		/// </summary>
		public byte[] Header { get; private set; }

		/// <summary>
		///   Length of data payload.
		/// </summary>
		public ushort DataLength
		{
			get { return (ushort)(((Header[1] & 0x7f) << 8) | Header[0]); }
		}

		public bool IsHidReport
		{
			get { return Endpoint == 1; }
		}

		/// <summary>
		///   True if a USB STALL condition has been signaled.
		/// </summary>
		public bool IsStalled
		{
			get { return (Header[1] & 0x80) != 0; }
		}

		public byte[] ToBytes()
		{
			var data = new byte[Header.Length + Data.Length];
			Header.CopyTo(data, 0);
			Data.CopyTo(data, Header.Length);
			return data;
		}
	}
}
