/*
 * Carries one received HID report payload to subscribers; only library code can set Report.
 */
using System;

namespace SecureBoardLib
{
	public class HidReportReceivedEventArgs : EventArgs
	{
		public byte[] Report { get; internal set; }
	}
}
