using System;
using System.Linq;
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
