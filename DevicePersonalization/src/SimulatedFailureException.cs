/*
 * Exception raised when a user marks a simulated action as failed; the parameterless constructor
 * supplies a default message.
 */
using System;

namespace DevicePersonalization
{
	class SimulatedFailureException : Exception
	{
		public SimulatedFailureException()
			: base("The simulated action ended with failure.")
		{
		}

		public SimulatedFailureException(string message)
			: base(message)
		{
		}

		public SimulatedFailureException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}
