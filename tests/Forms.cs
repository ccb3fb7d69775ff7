using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AeroWizard;
using CommonLib;
using Xunit;

namespace Tests
{
    /// <summary>Drives the wizards through their controls, as a user does.</summary>
    internal static class Forms
    {
        /// <summary>A scratch file named relative to the working folder: the command lines take a leading '/' for an option.</summary>
        public static string Temp(string ext) => Uri.UnescapeDataString(new Uri(Environment.CurrentDirectory + "/").MakeRelativeUri(new Uri(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ext))).ToString());

        /// <summary>The notices of the About box that system menu command 1 opens (the window gets WM_SYSCOMMAND 1: Mono windows have no system menu).</summary>
        public static string AboutNotices(Form form)
        {
            string notices = null;
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                var about = Application.OpenForms.OfType<AboutBox>().FirstOrDefault();
                notices = about?.Controls.OfType<TextBox>().Single().Text;
                about?.Close();
            };
            timer.Start();
            var message = Message.Create(form.Handle, 0x0112 /* WM_SYSCOMMAND */, (IntPtr)1, IntPtr.Zero);
            typeof(Form).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { message });
            timer.Dispose();
            return notices;
        }

        public static void Pump(Func<bool> until = null)
        {
            for (int i = 0; i < 1000 && !(until?.Invoke() ?? i >= 5); i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        /// <summary>Clicks the task button whose text holds the caption.</summary>
        public static void Task(Control form, string caption)
        {
            Find<WizardPage>(form, "wizpgTask").Controls.OfType<CommandLink>().Single(c => c.Text.Contains(caption)).PerformClick();
            Pump();
        }

        /// <summary>Next (or Finish), as the button does it: only when the page allows it.</summary>
        public static void Next(Control form, string page)
        {
            Assert.True(Find<WizardPage>(form, page).AllowNext, page);
            Find<WizardControl>(form, "wizardCtrl").NextPage();
            Pump();
        }
    }
}
