/*
 * Translates user-interface text through a gettext catalog loaded from an embedded .mo resource
 * chosen by the current thread culture. The catalog loads once when the class initializes, and `_`
 * looks strings up in it. TranslateForm walks a form's control tree and an optional tray icon,
 * passing each visible string through `_`.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using NGettext;

namespace LocalizationLib
{
    public static class Localization
    {
        public static string Copyright => Properties.Resources.COPYRIGHT.Replace("\n", "\r\n");
        public static string License => Properties.Resources.LICENSE.Replace("\n", "\r\n");

        /// <summary>
        /// Stays null when no resource matches the culture, so every lookup then returns its input
        /// unchanged.
        /// </summary>
        private static readonly ICatalog catalog = LoadCatalog();

        public static string _(string text) => catalog?.GetString(text) ?? text;

        private static Catalog LoadCatalog()
        {
            var lang = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            // A culture name such as "en-US" becomes the resource name
            // "LocalizationLib.po.en_US.mo".
            var resourcePath = $"LocalizationLib.po.{lang.Replace("-", "_")}.mo";
            using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath))
            {
                if (resourceStream == null)
                {
                    return null;
                }
                else
                {
                    return new Catalog(resourceStream);
                }
            }
        }

        /// <summary>
        /// The tray icon's text and context-menu items are not part of the form's control tree, so
        /// they are translated separately after the form.
        /// </summary>
        public static void TranslateForm(Form form, NotifyIcon icon = null)
        {
            TranslateControl(form);
            if (icon == null)
            {
                return;
            }

            icon.Text = _(icon.Text);
            if (icon.ContextMenuStrip == null)
            {
                return;
            }

            foreach (ToolStripItem item in icon.ContextMenuStrip?.Items)
            {
                item.Text = _(item.Text);
            }
        }

        private static void TranslateControl(Control control)
        {
            // A control one of these helpers handles is not recursed into, so its children keep
            // their text.
            if (TranslateCombobox(control as ComboBox) || TranslateCommandlink(control as CommonLib.CommandLink)
                || TranslateWatermarktextbox(control as CommonLib.WatermarkTextBox))
            {
                return;
            }

            // Line breaks become "\n" so they match the catalog keys, and are turned back into
            // "\r\n" for the Windows control.
            var text = control.Text.Replace("\r\n", "\n");
            control.Text = _(text).Replace("\n", "\r\n");
            foreach (Control item in control.Controls)
            {
                TranslateControl(item);
            }
        }

        private static bool TranslateCombobox(ComboBox comboBox)
        {
            if (comboBox == null)
            {
                return false;
            }

            var items = new List<string>();
            // Every item must be a string, or the cast in this loop throws.
            foreach (string item in comboBox.Items)
            {
                items.Add(_(item));
            }

            // The items are replaced rather than edited in place, because the collection cannot
            // change while it is being enumerated.
            comboBox.Items.Clear();
            comboBox.Items.AddRange(items.ToArray());
            return true;
        }

        private static bool TranslateCommandlink(CommonLib.CommandLink commandLink)
        {
            if (commandLink == null)
            {
                return false;
            }

            // Both the main caption and the note line are translated.
            var text = commandLink.Text.Replace("\r\n", "\n");
            commandLink.Text = _(text).Replace("\n", "\r\n");
            text = commandLink.NoteText.Replace("\r\n", "\n");
            commandLink.NoteText = _(text).Replace("\n", "\r\n");
            return true;
        }

        private static bool TranslateWatermarktextbox(CommonLib.WatermarkTextBox watermarkTextBox)
        {
            if (watermarkTextBox == null)
            {
                return false;
            }

            var text = watermarkTextBox.Text.Replace("\r\n", "\n");
            watermarkTextBox.Text = _(text).Replace("\n", "\r\n");
            text = watermarkTextBox.WatermarkText.Replace("\r\n", "\n");
            watermarkTextBox.WatermarkText = _(text).Replace("\n", "\r\n");
            return true;
        }
    }
}
