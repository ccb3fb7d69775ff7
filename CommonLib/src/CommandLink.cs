using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CommonLib
{
    /// <summary>
    /// Command link button: its text in a larger font with a note under it, both drawn here so
    /// that it looks the same on every platform.
    /// </summary>
    public class CommandLink : Button
    {
        private string _noteText = string.Empty;
        private bool _useElevationIcon;

        [Category("Appearance")]
        [Description("Specifies the note text shown under the button text.")]
        [Localizable(true)]
        public string NoteText
        {
            get { return _noteText; }
            set
            {
                _noteText = value ?? string.Empty;
                Invalidate();
            }
        }

        [Category("Appearance")]
        [Description("Indicates whether the button shows the elevation (shield) mark.")]
        [DefaultValue(false)]
        public bool UseElevationIcon
        {
            set
            {
                _useElevationIcon = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The accessible name is the button's text without its mnemonic mark, as callers read it for the task's title.
        /// </summary>
        protected override AccessibleObject CreateAccessibilityInstance() => new CommandLinkAccessibleObject(this);

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            var g = e.Graphics;
            g.Clear(Focused || ClientRectangle.Contains(PointToClient(MousePosition)) ? SystemColors.ControlLight : BackColor);

            var left = 10;
            if (_useElevationIcon)
            {
                g.DrawIcon(SystemIcons.Shield, new Rectangle(left, 10, 16, 16));
                left += 22;
            }

            var textColor = Enabled ? SystemColors.HotTrack : SystemColors.GrayText;
            using (var titleFont = new Font(Font.FontFamily, Font.Size * 1.25f, FontStyle.Regular))
            {
                var titleSize = TextRenderer.MeasureText(g, Text, titleFont, new Size(Width - left - 10, 0), TextFormatFlags.WordBreak | TextFormatFlags.HidePrefix);
                TextRenderer.DrawText(g, Text, titleFont, new Rectangle(left, 8, Width - left - 10, titleSize.Height), textColor, TextFormatFlags.WordBreak | TextFormatFlags.HidePrefix);
                TextRenderer.DrawText(g, _noteText, Font, new Rectangle(left, 10 + titleSize.Height, Width - left - 10, Height - 12 - titleSize.Height),
                    Enabled ? ForeColor : SystemColors.GrayText, TextFormatFlags.WordBreak);
            }

            if (Focused)
                ControlPaint.DrawFocusRectangle(g, new Rectangle(3, 3, Width - 6, Height - 6));
        }

        private class CommandLinkAccessibleObject : ControlAccessibleObject
        {
            public CommandLinkAccessibleObject(CommandLink owner) : base(owner) { }

            public override string Name
            {
                get => Owner.AccessibleName ?? Owner.Text.Replace("&&", "\0").Replace("&", "").Replace("\0", "&");
                set => Owner.AccessibleName = value;
            }
        }
    }
}
