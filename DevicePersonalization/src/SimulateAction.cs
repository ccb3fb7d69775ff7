/*
 * Shows a Yes/No dialog asking whether a simulated step succeeded and throws
 * SimulatedFailureException on any answer but Yes.
 */
using System.Windows.Forms;

namespace DevicePersonalization
{
	static class SimulateAction
	{
		public static void Run(string message, string title)
		{
			DialogResult r = MessageBox.Show(message + "\n\nErfolgreich abgeschlossen?", "Simulation: " + title, MessageBoxButtons.YesNo);
			if (r != DialogResult.Yes)
				throw new SimulatedFailureException();
		}
	}
}
