using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CommonLib;
using Xunit;

namespace Tests.Common
{
    public class ExceptionMessageBoxTests
    {
        private static void XDoTool(string args) =>
            Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();

        // Waits for the box titled by the exception type, reads its caption and message (Mono's
        // message box keeps the text in msgbox_text), then presses Enter on it, focused.
        private static Task<string> AnswerBox(string caption) => Task.Run(() =>
        {
            try
            {
                Form box = null;
                SpinWait.SpinUntil(() => Application.OpenForms.Count > 0 && (box = Application.OpenForms[Application.OpenForms.Count - 1]).Text == caption, 5000);
                XDoTool($"search --sync --onlyvisible --name ^{caption}$ windowfocus");
                return box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
            }
            finally
            {
                XDoTool("key Return");
            }
        });

        [Fact]
        public void ShowsMessageTitledByExceptionTypeAndReturnsButtonPressed()
        {
            var ex = new IOException("Disk removed");
            var shown = AnswerBox("IOException");
            Assert.Equal(DialogResult.OK, ExceptionMessageBox.Show(ex, "Saving failed"));
            Assert.Equal("IOException: Saving failed", shown.Result);
            // Without a message of its own the box shows the exception's.
            shown = AnswerBox("IOException");
            Assert.Equal(DialogResult.OK, ExceptionMessageBox.Show(ex));
            Assert.Equal("IOException: Disk removed", shown.Result);
        }
    }
}
