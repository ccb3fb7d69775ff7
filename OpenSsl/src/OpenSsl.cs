using OpenSsl.Properties;

namespace OpenSsl
{
	public static class OpenSsl
	{
		/// <summary>
		/// Expects LF-only text; existing CRLF pairs would become CR CR LF.
		/// </summary>
		public static string Copyright => Resources.COPYRIGHT.Replace("\n", "\r\n");

		public static string License => Resources.LICENSE.Replace("\n", "\r\n");
	}
}
