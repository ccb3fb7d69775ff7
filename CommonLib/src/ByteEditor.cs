/*
 * Shows a byte array as a user control with two grids side by side, hex on the left and characters
 * on the right, kept in step. _data holds the bytes; every change made through code writes _data
 * first and then pushes the values into both grids while _updatingValue or _updatingMark is set,
 * so the grids' own change events do not feed back in. Edits typed into either grid come back
 * through dataGrid_CellValueChanged, which stores the byte, grows _data if needed and mirrors it
 * into the other grid. The selection is read from the hex grid's current cell and selection mark.
 * Scrolling is mirrored between the grids, and ColumnsChanged, PanelSpacingChanged,
 * SelectionChanged and ValueChanged report changes to callers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace CommonLib
{
   public partial class ByteEditor : UserControl
   {
      /// <summary>
      /// Fraction of the client width at which the gap between the grids is centred, taken from the
      /// designer layout. Example: hex right edge 153, char left edge 161, width 265 gives 314 /
      /// 530, about 0.59.
      /// </summary>
      private readonly double _split;
      /// <summary>
      /// Set while this code writes cell values or the current cell, so the grid handlers ignore
      /// the events those writes raise.
      /// </summary>
      private bool _updatingValue = false;
      /// <summary>
      /// Same guard for selection mark writes, so SetMark does not re-enter through
      /// dataGrid_SelectionMarkChanged.
      /// </summary>
      private bool _updatingMark = false;

      [Browsable(false)]
      public int CharacterCellWidth { get; private set; } = 20;
      private int _panelSpacing = 8;

      public ByteEditor()
      {
         InitializeComponent();

         _split = (double)(dataGridHex.Right + dataGridChar.Left) / (2 * ClientSize.Width);
      }

      #region Public properties

      /// <summary>
      /// -1 means the column count follows the width of the character grid.
      /// </summary>
      private int _columns = -1;

      [Category("Appearance")]
      [Description("Specifies the desired number of values per line.")]
      [Browsable(true)]
      [DefaultValue(-1)]
      public int Columns
      {
         get => _columns;
         set
         {
            // Any negative value is stored as -1. The bytes are laid out again at once, using
            // either the fixed count or the calculated one.
            _columns = value < 0 ? -1 : value;
            SetColumns(Columns >= 0 ? Columns : CalculateColumns());
         }
      }

      [Browsable(false)]
      public int ActualColumns => dataGridHex?.ColumnCount ?? 0;

      [Category("Appearance")]
      [Description("Indicates whether hexadecimal characters are displayed as uppercase letters.")]
      [Browsable(true)]
      [DefaultValue(false)]
      public bool Uppercase
      {
         get => dataGridHex.Uppercase;
         set => dataGridHex.Uppercase = value;
      }

      [Category("Appearance")]
      [Description("Specifies space between the hexadecimal and character value panels.")]
      [Browsable(true)]
      [DefaultValue(8)]
      public int PanelSpacing
      {
         get => _panelSpacing;
         set
         {
            _panelSpacing = value;
            // PerformLayout runs OnLayout, which moves the grids apart by the new spacing.
            PerformLayout();
            OnPanelSpacingChanged();
         }
      }

      [Browsable(false)]
      public Selection SelectedRange
      {
         get
         {
            // An empty Selection when the current cell lies outside the data, and a single byte
            // when there is no valid mark.
            if (!GetCurrentIndex(out int from))
               return new Selection();

            if (!GetMarkedIndex(out int to))
               return new Selection(from);

            // Orders the two ends. Example: current 7 and mark 3 give Selection(3, 7), which is 5
            // bytes long.
            if (to >= 0 && to < from)
               return new Selection(to, from);

            return new Selection(from, to);
         }
      }

      private bool GetCurrentIndex(out int index)
      {
         index = dataGridHex.GetCurrentIndex();

         // Cells past the end of _data, such as the rest of the last row or rows added by AddRows,
         // count as no position.
         return index >= 0 && index < _data.Length;
      }

      private bool GetMarkedIndex(out int index)
      {
         index = dataGridHex.GetSelectionMarkIndex();

         return index >= 0 && index < _data.Length;
      }

      private byte[] _data = new byte[] { };

      /// <summary>
      /// Returns a copy, so changing the array does not change the control.
      /// </summary>
      public byte[] GetData() => _data.ToArray();
      public void SetData(byte[] data)
      {
         try
         {
            // The input is copied, and null becomes an empty array.
            _data = data?.ToArray() ?? new byte[] { };
            _updatingValue = true;
            dataGridHex.SetValues(_data);
            dataGridChar.SetValues(_data);
            _updatingValue = false;

            // Index -1 tells handlers that the whole array may have changed.
            OnValueChanged();
         }
         catch (Exception ex)
         {
            // Clearing the flag keeps a failed grid update from silencing the edit handlers for
            // good. ValueChanged is not raised in this case.
            _updatingValue = false;
         }
      }

      public void AddRows(int rows = 1)
      {
         try
         {
            // Adds empty rows to both grids without growing _data. Bytes appear only when a user
            // types into those cells, through ExtendData.
            bool isEmpty = dataGridHex.RowCount == 0;

            _updatingValue = true;
            dataGridHex.Rows.Add(rows);
            dataGridChar.Rows.Add(rows);
            _updatingValue = false;

            if (isEmpty)
            {
               // Selection is reported only when the grids go from no rows to some rows.
               OnSelectionChanged();
            }
         }
         catch (Exception ex)
         {
            _updatingValue = false;
         }
      }

      public void Remove()
      {
         Selection selection = SelectedRange;

         if (selection.IsEmpty)
            return;

         RemoveValues(selection.Start, selection.Length);
         // After the bytes are removed, the current cell moves to where the removed range began.
         SelectValue(selection.Start);
      }

      public void Remove(int index, int count = 1)
      {
         if (index < 0 || index >= _data.Length)
            throw new ArgumentException("Invalid index", nameof(index));
         if (count > _data.Length - index)
            throw new ArgumentException("Invalid count", nameof(count));
         if (count < 0)
            count = _data.Length - index;

         var selection = SelectedRange;

         RemoveValues(index, count);

         // The previous selection is shifted or trimmed to match the shorter data, and applied
         // again only if Selection.Remove changed it.
         if (selection.Remove(index, count))
         {
            SelectRange(selection);
         }
      }

      private void RemoveValues(int index, int count)
      {
         // Builds a shorter array from the bytes before and after the range. Example: 10 bytes,
         // index 3, count 2 copies bytes 0 to 2, then bytes 5 to 9 into positions 3 to 7.
         var values = new byte[_data.Length - count];

         Array.Copy(_data, values, index);
         Array.Copy(_data, index + count, values, index, _data.Length - index - count);

         SetData(values);
      }

      public void Insert()
      {
         Selection selection = SelectedRange;

         if (selection.IsEmpty)
            return;

         // Inserts as many zero bytes as are selected, at the start of the selection.
         InsertValues(selection.Start, selection.Length);
      }

      public void Insert(int index, int count = 1)
      {
         if (index > _data.Length)
            throw new ArgumentException("Invalid index", nameof(index));
         // The long cast keeps the length check from overflowing int. A negative index means
         // append at the end.
         if (count < 0 || count + (long)_data.Length > int.MaxValue)
            throw new ArgumentException("Invalid count", nameof(count));
         if (index < 0)
            index = _data.Length;

         var selection = SelectedRange;

         InsertValues(index, count);

         if (selection.Insert(index, count))
         {
            SelectRange(selection);
         }
      }

      private void InsertValues(int index, int count)
      {
         // The new bytes are zero. Example: [a,b,c,d] with index 1 and count 2 becomes
         // [a,0,0,b,c,d].
         var values = new byte[_data.Length + count];

         Array.Copy(_data, values, index);
         Array.Copy(_data, index, values, index + count, _data.Length - index);

         SetData(values);
      }

      private int CalculateColumns()
      {
         int columns = dataGridChar.ClientSize.Width / CharacterCellWidth;

         // Never less than one column. Example: a 104-pixel client area gives 5 columns, and a
         // width below 20 still gives 1.
         return columns <= 0 ? 1 : columns;
      }

      private void SetColumns(int columns)
      {
         try
         {
            int prevColumns = ActualColumns;

            _updatingValue = true;
            dataGridHex.SetValues(_data, columns);
            dataGridChar.SetValues(_data, columns);
            _updatingValue = false;

            // ColumnsChanged is raised only when the column count really changes.
            if (prevColumns != ActualColumns)
            {
               OnColumnsChanged();
            }
         }
         catch (Exception ex)
         {
            _updatingValue = false;
         }
      }

      /// <summary>
      /// Grows _data to index + 1 when a user edits a cell past its end. The zero bytes between the
      /// old end and index are shown in both grids here, and the caller stores the byte at index.
      /// Example: length 5 and index 8 grow the array to 9 and redraw bytes 5, 6 and 7.
      /// </summary>
      private bool ExtendData(int index)
      {
         if (index < _data.Length)
            return false;

         int length = _data.Length;
         Array.Resize(ref _data, index + 1);

         while (length < index)
            DisplayValue(length++);

         return true;
      }

      #endregion

      #region Public value methods

      public byte GetValue(int index)
      {
         // No bounds check of its own; an index outside the data makes the array access throw.
         return _data[index];
      }

      public void SetValue(int index, byte value)
      {
         // Writing the same value does nothing and raises no event.
         if (_data[index] == value)
            return;

         _data[index] = value;
         DisplayValue(index);
         OnValueChanged(index);
      }

      /// <summary>
      /// Handles a byte typed into a grid cell, which may lie past the end of _data.
      /// </summary>
      private void SetValue(int column, int row, byte value)
      {
         int index = dataGridHex.GetIndex(column, row);
         bool indexesChanged = ExtendData(index);

         if (_data[index] != value)
         {
            _data[index] = value;
            DisplayValue(column, row, value);
            // After growth several bytes changed, so the event reports index -1 rather than a
            // single index.
            OnValueChanged(indexesChanged ? -1 : index);
         }
         else if (indexesChanged)
            OnValueChanged();
      }

      private void DisplayValue(int index)
      {
         // The cell is found from the hex grid's layout and the same cell is used in the character
         // grid, since both are laid out with the same column count.
         DisplayValue(dataGridHex.GetColumn(index), dataGridHex.GetRow(index), _data[index]);
      }

      private void DisplayValue(int column, int row, byte value)
      {
         try
         {
            _updatingValue = true;
            dataGridHex.SetValue(column, row, value);
            // Writes into both grids, so the grid the user typed in is also set again to the
            // stored byte.
            dataGridChar.SetValue(column, row, value);
            _updatingValue = false;
         }
         catch (Exception ex)
         {
            _updatingValue = false;
         }
      }

      public void SelectValue(int index)
      {
         if (index >= 0)
         {
            SelectValue(dataGridHex.GetColumn(index), dataGridHex.GetRow(index));
         }
         else
         {
            // A negative index clears the current cell in both grids.
            SelectValue(-1, -1);
         }
      }

      private void SelectValue(int column, int row)
      {
         try
         {
            _updatingValue = true;
            dataGridHex.SetCurrentPosition(column, row);
            dataGridChar.SetCurrentPosition(column, row);
            _updatingValue = false;

            OnSelectionChanged();
         }
         catch (Exception ex)
         {
            _updatingValue = false;
         }
      }

      public void SelectRange(Selection range)
      {
         // A null range clears the selection.
         SelectRange(range?.Start ?? -1, range?.End ?? -1);
      }

      private void SelectRange(int indexFrom, int indexTo)
      {
         try
         {
            _updatingValue = true;
            // SelectCells gets the end index first and the start second. From
            // dataGrid_CurrentCellChanged these are the current cell and the mark.
            dataGridHex.SelectCells(indexTo, indexFrom);
            dataGridChar.SelectCells(indexTo, indexFrom);
            _updatingValue = false;

            OnSelectionChanged();
         }
         catch (Exception ex)
         {
            _updatingValue = false;
         }
      }

      private void SetMark(int index)
      {
         try
         {
            _updatingMark = true;
            dataGridHex.SetSelectionMarkIndex(index);
            dataGridChar.SetSelectionMarkIndex(index);
            _updatingMark = false;
         }
         catch (Exception ex)
         {
            _updatingMark = false;
         }
      }
      #endregion

      #region Protected methods

      protected override void OnLayout(LayoutEventArgs levent)
      {
         base.OnLayout(levent);

         if (PanelSpacing >= 0)
         {
            int hexLeft = dataGridHex.Left;
            // The hex grid ends half the spacing before the split point, and the character grid
            // starts the full spacing after it while keeping its right edge. With the designer
            // layout: 157 - 4 - 0 = 153 wide, character grid starting at 161.
            dataGridHex.Width = (int)(_split * ClientSize.Width) - PanelSpacing / 2 - hexLeft;

            int charRight = dataGridChar.Right;
            dataGridChar.Left = dataGridHex.Right + PanelSpacing;
            dataGridChar.Width = charRight - dataGridChar.Left;
         }

         // With automatic columns, a resize lays the bytes out again, but only when the column
         // count it gives is different.
         if (Columns < 0)
         {
            int columns = CalculateColumns();
            if (columns != ActualColumns)
            {
               SetColumns(columns);
            }
         }
      }

      /// <summary>
      /// When the user moves the current cell in either grid, that grid's mark and current cell are
      /// applied to both grids and SelectionChanged is raised.
      /// </summary>
      private void dataGrid_CurrentCellChanged(object sender, EventArgs e)
      {
         if (_updatingValue)
            return;

         var grid = sender as BinaryDataGridView;

         try
         {
            SelectRange(grid.GetSelectionMarkIndex(), grid.GetCurrentIndex());
         }
         catch (Exception ex)
         {
         }
      }

      /// <summary>
      /// Copies a mark set in one grid into both grids.
      /// </summary>
      private void dataGrid_SelectionMarkChanged(object sender, EventArgs e)
      {
         if (_updatingMark)
            return;

         var grid = sender as BinaryDataGridView;

         try
         {
            SetMark(grid.GetSelectionMarkIndex());
         }
         catch (Exception ex)
         {
         }
      }

      private void dataGrid_Scroll(object sender, ScrollEventArgs e)
      {
         var grid = sender as BinaryDataGridView;

         // Horizontal offsets come from the event. Vertical scrolling copies the first visible row
         // of the grid that scrolled into the other grid.
         if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
         {
            if (sender != dataGridHex)
            {
               dataGridHex.HorizontalScrollingOffset = e.NewValue;
            }

            if (sender != dataGridChar)
            {
               dataGridChar.HorizontalScrollingOffset = e.NewValue;
            }
         }
         else if (grid != null)
         {
            if (sender != dataGridHex)
            {
               dataGridHex.FirstDisplayedScrollingRowIndex = grid.FirstDisplayedScrollingRowIndex;
            }

            if (sender != dataGridChar)
            {
               dataGridChar.FirstDisplayedScrollingRowIndex = grid.FirstDisplayedScrollingRowIndex;
            }
         }
      }

      private void dataGrid_Enter(object sender, EventArgs e)
      {
         BinaryDataGridView grid = sender as BinaryDataGridView;

         // The focused grid uses the system highlight colours for its selection.
         grid.DefaultCellStyle.SelectionBackColor = SystemColors.Highlight;
         grid.DefaultCellStyle.SelectionForeColor = SystemColors.HighlightText;
      }

      private void dataGrid_Leave(object sender, EventArgs e)
      {
         BinaryDataGridView grid = sender as BinaryDataGridView;

         // On leaving, the grid goes back to the inactive colours set in the designer.
         grid.DefaultCellStyle.SelectionBackColor = SystemColors.InactiveCaption;
         grid.DefaultCellStyle.SelectionForeColor = SystemColors.InactiveCaptionText;
      }

      private void dataGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
      {

         if (_updatingValue)
            return;

         var grid = sender as BinaryDataGridView;

         try
         {
            // Reads the byte the grid parsed from the edited cell. If reading fails, the cell is
            // stored as 0.
            SetValue(e.ColumnIndex, e.RowIndex, grid.GetValue(e.ColumnIndex, e.RowIndex));
         }
         catch (Exception ex)
         {
            SetValue(e.ColumnIndex, e.RowIndex, 0);
         }
      }

      #endregion

      public event EventHandler ColumnsChanged;
      protected virtual void OnColumnsChanged() => OnColumnsChanged(new EventArgs());
      protected virtual void OnColumnsChanged(EventArgs e)
      {
         ColumnsChanged?.Invoke(this, e);
      }

      public event EventHandler PanelSpacingChanged;
      protected virtual void OnPanelSpacingChanged() => OnPanelSpacingChanged(new EventArgs());
      protected virtual void OnPanelSpacingChanged(EventArgs e)
      {
         PanelSpacingChanged?.Invoke(this, e);
      }

      public event EventHandler SelectionChanged;
      protected virtual void OnSelectionChanged() => OnSelectionChanged(new EventArgs());
      protected virtual void OnSelectionChanged(EventArgs e)
      {
         SelectionChanged?.Invoke(this, e);
      }

      public event EventHandler<ValueEventArgs> ValueChanged;
      /// <summary>
      /// Index -1 means the whole array, or several bytes, may have changed.
      /// </summary>
      protected virtual void OnValueChanged(int index = -1) => OnValueChanged(new ValueEventArgs(index));
      protected virtual void OnValueChanged(ValueEventArgs e)
      {
         ValueChanged?.Invoke(this, e);
      }

      public class ValueEventArgs : EventArgs
      {
         public ValueEventArgs(int index)
         {
            Index = index;
         }

         public int Index { get; }
      }

      /// <summary>
      /// An inclusive range of byte indexes. Start -1 marks an empty selection.
      /// </summary>
      public class Selection
      {
         public Selection(int start = -1, int end = -1)
         {
            // A negative start gives an empty selection, and an end before start gives just the
            // start byte.
            if (start < 0)
            {
               Reset();
            }
            else if (end < start)
            {
               Start = start;
               End = start;
            }
            else
            {
               Start = start;
               End = end;
            }
         }

         public int Start { get; private set; }
         public int End { get; private set; }

         public int Length => !IsEmpty ? End - Start + 1 : 0;
         public bool IsEmpty => Start < 0;

         public override string ToString()
         {
            return !IsEmpty ? (End > Start ? $"[{Start} - {End}]" : $"[{Start}]") : "[]";
         }

         private void Reset()
         {
            Start = -1;
            End = -1;
         }

         internal bool Remove(int index, int count)
         {
            // Adjusts the range for the removal of bytes index to index + count - 1. Returns false
            // when the selection is empty or lies entirely before the removed bytes.
            if (IsEmpty || End < index)
               return false;

            if (Start >= index + count)
            {
               Start -= count;
               End -= count;
               return true;
            }

            // In an overlap, Start moves to index and End shifts back, or is cut to index - 1 if
            // it was inside the removed bytes. Example: [2-9] with Remove(4, 3) becomes [2-6], and
            // [5-6] becomes empty but still returns true.
            if (Start > index)
            {
               Start = index;
            }

            if (End >= index + count)
            {
               End -= count;
            }
            else if (End >= index)
            {
               End = index - 1;
            }

            if (End < Start)
            {
               Reset();
            }

            return true;
         }

         internal bool Insert(int index, int count)
         {
            // Returns false when the selection is empty or ends before index.
            if (IsEmpty || End < index)
               return false;

            if (Start > index)
            {
               Start += count;
               End += count;
               return true;
            }

            // A selection that contains index, including one that starts exactly there, grows by
            // count. Example: [2-5] with Insert(3, 2) becomes [2-7].
            if (End >= index)
            {
               End += count;
            }

            return true;
         }
      }
   }
}
