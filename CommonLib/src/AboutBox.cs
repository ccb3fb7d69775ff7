using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace CommonLib
{
    /// <summary>
    /// About box: the title, version, company and copyright of an assembly (the entry assembly by
    /// default), and a further copyright text, e.g. the notices of the libraries used.
    /// </summary>
    public class AboutBox : Form
    {
        public AboutBox(string copyright)
            : this(null, copyright)
        {
        }

        public AboutBox(Assembly assembly = null, string copyright = null, CultureInfo culture = null)
        {
            assembly = assembly ?? Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            var title = GetAssemblyTitle(assembly);

            Text = string.Format(culture, "About {0}", title);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 320);

            var info = new Label
            {
                Location = new Point(12, 12),
                Size = new Size(436, 72),
                Text = string.Join("\n",
                    title,
                    string.Format(culture, "Version {0}", assembly.GetName().Version),
                    assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company,
                    assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright),
            };

            var notices = new TextBox
            {
                Location = new Point(12, 90),
                Size = new Size(436, 186),
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Text = (copyright ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "\r\n"),
            };

            var ok = new Button
            {
                Location = new Point(373, 285),
                Size = new Size(75, 25),
                Text = "OK",
                DialogResult = DialogResult.OK,
            };

            Controls.AddRange(new Control[] { info, notices, ok });
            AcceptButton = ok;
            CancelButton = ok;
        }

        /// <summary>
        /// Title of the entry assembly.
        /// </summary>
        public static string AssemblyTitle => GetAssemblyTitle(Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly());

        /// <summary>
        /// The assembly's title attribute, or its file name when it has none.
        /// </summary>
        public static string GetAssemblyTitle(Assembly assembly)
        {
            var title = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
            return string.IsNullOrEmpty(title) ? Path.GetFileNameWithoutExtension(assembly.Location) : title;
        }
    }
}
