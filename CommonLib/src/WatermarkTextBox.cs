/*
 * Adds a native cue banner to a Windows Forms text box: setting either designer property stores
 * the value and sends EM_SETCUEBANNER, and OnHandleCreated sends it again so values set before the
 * handle existed still take effect.
 */
using WinApi;
using System;
using static WinApi.User32;
 using System.ComponentModel;
using System.Windows.Forms;

namespace CommonLib
{
    public class WatermarkTextBox : TextBox
    {
        private string _watermarkText = string.Empty;
        private bool _showFocused;

        [Category("Appearance")]
        [Description("Specifies the watermark text.")]
        [Browsable(true)]
        [DefaultValue("(Watermark Text)")]
        [Localizable(true)]
        public string WatermarkText
        {
            get { return _watermarkText; }
            set
            {
                _watermarkText = value;
                UpdateWatermark();
            }
        }

        [Category("Appearance")]
        [Description("Indicates whether the text box should display the watermark text even when it is focused.")]
        [Browsable(true)]
        [DefaultValue(false)]
        public bool ShowFocused
        {
            get { return _showFocused; }
            set
            {
                _showFocused = value;
                UpdateWatermark();
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            UpdateWatermark();
        }

        private void UpdateWatermark()
        {
            // Reading Handle here would force early handle creation, so values wait for
            // OnHandleCreated.
            if (IsHandleCreated)
            {
                // wParam 1 keeps the banner shown while the box has focus; 0 hides it on focus.
                SendMessage(Handle, WindowMessage.EM_SETCUEBANNER, _showFocused ? 1 : 0, _watermarkText);
            }
        }
    }
}
