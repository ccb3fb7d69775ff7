/*
 * Wraps one packed OpenSSL error code and turns it into text through the library's error-string
 * functions.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace OpenSsl
{
	public struct OpenSslError
	{
		public OpenSslError(uint err)
		{
			Error = err;
		}

		public uint Error { get; }

		public string Message
		{
			get
			{
				// ERR_error_string_n writes at most the buffer length, NUL-terminated; the text
				// stops at the first zero byte, or covers the whole buffer if there is none.
				byte[] buffer = new byte[1024];
				buffer.Initialize();
				Native.ERR_error_string_n(Error, buffer, buffer.Length);
				int nullIndex = Array.IndexOf(buffer, (byte)0);
				if (nullIndex < 0)
				{
					nullIndex = buffer.Length;
				}
				return Encoding.UTF8.GetString(buffer, 0, nullIndex);
			}
		}

		public string Reason => Marshal.PtrToStringAnsi(Native.ERR_reason_error_string(Error));
	}
}
