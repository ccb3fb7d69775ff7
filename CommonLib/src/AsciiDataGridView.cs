/*
 * Shows each byte of a BinaryDataGridView as one character and parses edits back into bytes.
 * Formatting turns the stored byte into its character, or "." for control codes. Parsing takes the
 * code of the first typed character. Key filtering and a one-character edit limit keep each edit
 * to a single byte.
 */
using System;
using System.Windows.Forms;
using System.Linq;

namespace CommonLib
{
	internal class AsciiDataGridView : BinaryDataGridView
	{
	    #region Properties

		public override Int32 MaxValueLength
		{
			get { return 1; }
		}

	    #endregion
	    #region General methods

		protected override Boolean IsInputKeyValid(Char key)
		{
			if (key == (Char)Keys.Back || key == (Char)Keys.Enter || key == (Char)Keys.Escape)
				return true;
			// Limits input to chars up to 0xFF so the (Byte) cast in parsing keeps the char code.
			return key <= 0xFF && !Char.IsControl(key);
		}

		#endregion
		#region Event handlers overrides

		protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
		{
			if (e.Value != null)
			{
				var ch = Convert.ToChar(e.Value);
				e.Value = Char.IsControl(ch) ? "." : ch.ToString();
				e.FormattingApplied = true;
			}
			base.OnCellFormatting(e);
		}

		protected override void OnCellParsing(DataGridViewCellParsingEventArgs e)
		{
			if (!e.ParsingApplied)
			{
				var str = e.Value?.ToString();
				// Empty text stores 0, and typing "A" stores 65.
				e.Value = String.IsNullOrEmpty(str) ? (Byte)0 : (Byte)str.First();
				e.ParsingApplied = true;
			}
			base.OnCellParsing(e);
		}

		#endregion
	}
}
