/*
 * Turns OpenSSL's pending error queue into an exception. The public constructor drains every
 * queued code into Errors, and the message joins each code's text with newline characters.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace OpenSsl
{
	public class OpenSslException : Exception
	{
		public OpenSslException() : this(GetCurrentContext())
		{
		}

		private readonly List<OpenSslError> errors = new List<OpenSslError>();

		private OpenSslException(List<OpenSslError> context) : base(GetErrorMessage(context))
		{
			errors = context;
		}

		public List<OpenSslError> Errors => errors;

		/// <summary>
		/// Pops codes with ERR_get_error until it returns 0, so the queue is empty afterwards; with
		/// nothing queued the list and the message are both empty.
		/// </summary>
		private static List<OpenSslError> GetCurrentContext()
		{
			List<OpenSslError> context = new List<OpenSslError>();
			while (true)
			{
				uint err = Native.ERR_get_error();
				if (err == 0)
				{
					break;
				}
				context.Add(new OpenSslError(err));
			}
			return context;
		}

		private static string GetErrorMessage(List<OpenSslError> context)
		{
			StringBuilder builder = new StringBuilder();
			foreach (OpenSslError err in context)
			{
				if (builder.Length > 0)
				{
					builder.Append("\n");
				}
				builder.Append(err.Message);
			}
			return builder.ToString();
		}
	}
}
