/*
 * Shows each byte as two hex digits through the default cell format, "x2" or "X2" as Uppercase
 * chooses, and parses edits back from hex. The format is reapplied on handle creation and whenever
 * the default cell style changes, so a replaced style still shows hex. Edits allow at most two
 * characters, only hex digits plus Backspace, Enter and Escape, and the TextBox case follows
 * Uppercase.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

namespace CommonLib
{
	internal class HexDataGridView : BinaryDataGridView
	{
	    #region Properties

		private Boolean _uppercase;

		[Category("Appearance")]
		[Description("Indicates whether hexadecimal characters are displayed as uppercase letters.")]
		[Browsable(true)]
		[DefaultValue(false)]
		public Boolean Uppercase
		{
			get { return _uppercase; }
			set
			{
				_uppercase = value;
				SetFormat();
			}
		}

		public override Int32 MaxValueLength
		{
			get { return 2; }
		}

	    #endregion
	    #region General methods

		protected override Boolean IsInputKeyValid(Char key)
		{
			if (key == (Char)Keys.Back || key == (Char)Keys.Enter || key == (Char)Keys.Escape)
				return true;
			// Char.IsDigit also accepts digits from other scripts, and this bound leaves only
			// ASCII 0 to 9 among them.
			if (key >= 0xFF)
				return false;
			if (Char.IsDigit(key) || key >= 'a' && key <= 'f' || key >= 'A' && key <= 'F')
				return true;
			return false;
		}

		private void SetFormat()
		{
			DefaultCellStyle.Format = Uppercase ? "X2" : "x2";
		}

		#endregion
		#region Event handlers overrides

		protected override void OnHandleCreated(EventArgs e)
		{
			SetFormat();
			base.OnHandleCreated(e);
		}

		protected override void OnDefaultCellStyleChanged(EventArgs e)
		{
			SetFormat();
			base.OnDefaultCellStyleChanged(e);
		}

		protected override void OnCellParsing(DataGridViewCellParsingEventArgs e)
		{
			if (!e.ParsingApplied)
			{
				var str = e.Value?.ToString();
				// For example, "7f" gives 127; two hex digits always fit in a byte, and empty text
				// stores 0.
				e.Value = String.IsNullOrEmpty(str) ? (Byte)0 : Byte.Parse(str, NumberStyles.HexNumber);
				e.ParsingApplied = true;
			}
			base.OnCellParsing(e);
		}

		protected override void OnEditingControlShowing(DataGridViewEditingControlShowingEventArgs e)
		{
			base.OnEditingControlShowing(e);
			if (e.Control is TextBox tb)
				tb.CharacterCasing = Uppercase ? CharacterCasing.Upper : CharacterCasing.Lower;
		}

		#endregion
	}
}
