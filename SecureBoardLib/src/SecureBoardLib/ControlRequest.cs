using System;

namespace SecureBoardLib
{
	/// <summary>
	/// Setup-stage packet for a control transfer: an 8-byte payload on endpoint 127, laid out like
	/// a USB setup packet.
	/// </summary>
	internal class ControlRequest : Packet
	{
		public enum Command : int
		{
			/// <summary>
			///   Request firmware version (Read-Only Attribute).
			/// </summary>
			GetFirmwareVersion = 0xc000, // 49152

			/// <summary>
			///  Application running; pass-through of the keyboard. (Value-Transient, Data Volatile)
			///  Value=0x00 Client not running; middleware sends its own HID commands to keyboard.
			///  Value=0x01 Client running; true pass-through.
			/// </summary>
			SetRunning = 0x4100, // 16640

			/// <summary>
			///   The certificate should be the PEM (text) or DER (binary) encoded as described in RFC5280 (although protected by an outer TLS layer).
			///   The maximum size for for certificate is 572 bytes.
			/// </summary>
			SetUserCertificate = 0x4101, //16641

			/// <summary>
			///   The maximum size for for private key is 32 bytes. The key has to be encoded in an octet string of fixed length (left padded with "0x00").
			/// </summary>
			SetUserPrivateKey = 0x4102, // 16642

			/// <summary>
			///   The fingerprint needs to be exactly 32 bytes.
			/// </summary>
			SetUserRootCA = 0x4103, // 16643

			SetReport = 0x2101, // 8457
		}

		/// <summary>
		/// The base constructor sizes Data from the header's length bytes (8), so all eight slots
		/// below exist before they are filled.
		/// </summary>
		public ControlRequest(Command command, ushort value, ushort index, ushort dataLength)
			: base(new byte[] { 8, 0, 127 })
		{
			// The command code is written high byte first, while value, index and length follow
			// low byte first; the device expects this mixed order.
			ushort comm = (ushort)command;
			Data[0] = (byte)(comm >> 8);
			Data[1] = (byte)(comm & 0xff);
			Data[2] = (byte)(value & 0xff);
			Data[3] = (byte)(value >> 8);
			Data[4] = (byte)(index & 0xff);
			Data[5] = (byte)(index >> 8);
			// dataLength must equal the length of the data-stage packet sent next, or zero when no
			// data stage follows.
			Data[6] = (byte)(dataLength & 0xff);
			Data[7] = (byte)(dataLength >> 8);
		}
	}
}
