/*
 * Starts the keyboard app: calls the logging setup, then runs the main form with settings on the
 * local-machine registry hive until the form closes.
 */
using CommonLib;
using Microsoft.Win32;
using SettingsLib;
using System;
using System.Windows.Forms;

namespace KeyboardApp
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Log.InitUnhandledExceptionLogging("SecureBoardKeyboardApp");
            Application.Run(new MainForm(new Settings(Registry.LocalMachine)));
        }
    }
}
