using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using CommonLib;
using Xunit;

namespace Tests.Common
{
    /// <summary>
    /// These tests type through the xdotool program, so they need it on the path and a display for
    /// the form.
    /// </summary>
    public class ByteEditorTests
    {
        // Shows the editor in a form at the screen's top left and runs the script inside the form's
        // own message loop, so typed keys pass through the key preprocessing a program gets.
        private static void Run(Func<ByteEditor, DataGridView, DataGridView, Task> script)
        {
            // Manual placement at 0,0 makes xdotool's screen coordinates, such as mousemove 20 20,
            // land inside the editor.
            var form = new Form { StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(0, 0), ClientSize = new System.Drawing.Size(400, 200) };
            var editor = new ByteEditor { Dock = DockStyle.Fill };
            form.Controls.Add(editor);
            Exception error = null;
            // The async handler resumes on the UI thread, so each await in the script lets the
            // message loop process the typed keys.
            form.Shown += async (s, e) =>
            {
                try { await script(editor, (DataGridView)editor.Controls["dataGridHex"], (DataGridView)editor.Controls["dataGridChar"]); }
                catch (Exception ex) { error = ex; }
                // Closing ends Application.Run whether the script passed or threw.
                form.Close();
            };
            Application.Run(form);
            // Rethrowing on the test thread keeps the script's original stack trace.
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        private static async Task XDoTool(string args)
        {
            // Task.Run keeps the wait for xdotool off the UI thread, which must keep pumping to
            // receive the keys.
            await Task.Run(() => Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }).WaitForExit());
            // The pause gives the loop time to handle the queued input before the next assertion.
            await Task.Delay(300);
        }

        /// <summary>
        /// Cells that format to an empty string, such as unused cells in the last row, are left
        /// out.
        /// </summary>
        private static string Shown(DataGridView grid) => string.Join(" ", grid.Rows.Cast<DataGridViewRow>()
            .SelectMany(r => r.Cells.Cast<DataGridViewCell>()).Select(c => c.FormattedValue as string).Where(v => v != ""));

        [Fact]
        public void TypedHexDigitChangesDataAndOtherKeysAreRefused() => Run(async (editor, hex, chr) =>
        {
            editor.SetData(new byte[] { 0x41, 0x0a, 0xff, 0x30 });
            Assert.Equal("41 0a ff 30", Shown(hex));
            // Control byte 0x0a shows as '.', while 0xff shows as its Latin-1 character.
            Assert.Equal("A . ÿ 0", Shown(chr));
            var changed = new List<int>();
            editor.ValueChanged += (s, e) => changed.Add(e.Index);
            editor.SelectValue(1);
            hex.Focus();
            // 'g' is no hex digit: the grid drops it, so "4" alone is committed by Enter.
            await XDoTool("mousemove 20 20 type 4g");
            await XDoTool("key Return");
            Assert.Equal(new byte[] { 0x41, 0x04, 0xff, 0x30 }, editor.GetData());
            // Only index 1 changed, so ValueChanged fires exactly once.
            Assert.Equal(new[] { 1 }, changed);
            Assert.Equal("41 04 ff 30", Shown(hex));
        });

        [Fact]
        public void InsertAndRemoveMoveDataAndSelectionTogether() => Run(async (editor, hex, chr) =>
        {
            editor.SetData(new byte[] { 10, 11, 12, 13, 14 });
            editor.SelectRange(new ByteEditor.Selection(1, 2));
            Assert.Equal("[1 - 2]", editor.SelectedRange.ToString());
            Assert.Equal(new[] { 2, 2 }, new[] { hex.SelectedCells.Count, chr.SelectedCells.Count });
            // With [1 - 2] selected, Insert adds two zero bytes at index 1, one per selected byte.
            editor.Insert();
            Assert.Equal(new byte[] { 10, 0, 0, 11, 12, 13, 14 }, editor.GetData());
            // One byte at 0 pushes the selection from [1 - 2] to [2 - 3].
            editor.Insert(0, 1);
            Assert.Equal("[2 - 3]", editor.SelectedRange.ToString());
            // Bytes 1-2 go; of the selection [2 - 3], byte 3 survives and moves to index 1.
            editor.Remove(1, 2);
            Assert.Equal(new byte[] { 0, 0, 11, 12, 13, 14 }, editor.GetData());
            Assert.Equal("[1]", editor.SelectedRange.ToString());
            editor.Remove();
            Assert.Equal(new byte[] { 0, 11, 12, 13, 14 }, editor.GetData());
            Assert.Equal(new[] { 1, 1 }, new[] { hex.SelectedCells.Count, chr.SelectedCells.Count });
            // Five bytes remain, so index 5 lies past the end.
            Assert.Throws<ArgumentException>(() => editor.Remove(5));
        });

        [Fact]
        public void ColumnsUppercaseAndPanelSpacingChangeTheLayout() => Run(async (editor, hex, chr) =>
        {
            editor.SetData(new byte[] { 0xab, 1, 2, 3, 4, 5 });
            editor.SelectValue(5);
            // fit is the column count chosen from the width while Columns is unset.
            int fit = editor.ActualColumns, columnsChanged = 0, spacingChanged = 0;
            editor.ColumnsChanged += (s, e) => columnsChanged++;
            editor.PanelSpacingChanged += (s, e) => spacingChanged++;
            // Six bytes over 4 columns need 2 rows.
            editor.Columns = 4;
            Assert.Equal(new[] { 4, 2, 1 }, new[] { editor.ActualColumns, hex.RowCount, columnsChanged });
            // The caret keeps its byte, now at column 1 of row 1.
            Assert.Equal(new System.Drawing.Point(1, 1), hex.CurrentCellAddress);
            editor.Uppercase = true;
            Assert.Equal("AB 01 02 03 04 05", Shown(hex));
            // -1 goes back to fitting the columns to the width.
            editor.Columns = -1;
            Assert.Equal(fit, editor.ActualColumns);
            // A wider gap narrows the ASCII grid, so fewer columns fit.
            editor.PanelSpacing = 30;
            Assert.Equal(new[] { 30, 1, fit - 1 }, new[] { chr.Left - hex.Right, spacingChanged, editor.ActualColumns });
        });
    }
}
