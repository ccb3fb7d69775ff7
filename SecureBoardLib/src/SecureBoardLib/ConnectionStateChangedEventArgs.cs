/*
 * Carries the new connection state to ConnectionStateChangedEvent subscribers when it changes.
 */
using System;
using CommonLib;

namespace SecureBoardLib
{
	public class ConnectionStateChangedEventArgs : EventArgs
	{
		public ConnectionState ConnectionState;
	}
}
