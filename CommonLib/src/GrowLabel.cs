using System;
using System.Drawing;
using System.Windows.Forms;

namespace CommonLib
{
    /// <summary>
    /// Label of fixed width whose height grows to fit its word-wrapped text.
    /// </summary>
    public class GrowLabel : Label
    {
        private bool _growing;

        public GrowLabel()
        {
            AutoSize = false;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            ResizeLabel();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            ResizeLabel();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ResizeLabel();
        }

        private void ResizeLabel()
        {
            if (_growing || Width <= 0)
                return;

            try
            {
                _growing = true;
                var size = TextRenderer.MeasureText(Text, Font, new Size(Width - Padding.Horizontal, int.MaxValue), TextFormatFlags.WordBreak);
                Height = Math.Max(size.Height, Font.Height) + Padding.Vertical;
            }
            finally
            {
                _growing = false;
            }
        }
    }
}
