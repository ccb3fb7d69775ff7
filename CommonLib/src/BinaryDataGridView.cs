/*
 * Lays a flat byte array out row by row over a set number of columns, and keeps a linear,
 * text-like selection that runs from a selection mark to the current cell rather than a rectangle.
 * Indices map to cells as row * ColumnCount + column. The flags _selecting, _resizing,
 * _settingRange and _leaving make the cell-leave, current-cell and selection-change handlers stand
 * aside while the class moves cells itself, so those handlers react only to the user.
 * SaveSelection and RestoreSelection bracket every reshaping of the grid, here and in the column
 * collection. Edits go through a TextBox whose keys and length each subclass limits.
 */
using System;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using System.ComponentModel;
using Keys = System.Windows.Forms.Keys;

namespace CommonLib
{
	internal class BinaryDataGridView : DataGridView
	{
		#region Properties

		/// <summary>
		/// Becomes the MaxLength of the TextBox editor in OnEditingControlShowing, and subclasses
		/// narrow it.
		/// </summary>
		[Browsable(false)]
		public virtual Int32 MaxValueLength { get; } = 32767;

		#endregion
		#region Initialization

		/// <summary>
		/// Gives a fixed layout: no rows added or deleted by the user, no resizing, columns sharing
		/// the width and no headers. Tab moves focus out of the grid instead of between cells.
		/// </summary>
		public BinaryDataGridView()
		{
			AllowUserToAddRows    = false;
			AllowUserToDeleteRows = false;
			AllowUserToResizeRows = false;
			AllowUserToResizeColumns = false;
			AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			RowHeadersVisible = false;
			ColumnHeadersVisible = false;
			SelectionMode = DataGridViewSelectionMode.CellSelect;
			StandardTab = true;
		}

		#endregion
		#region Selection

		/// <summary>
		/// Set by SaveSelection and cleared by RestoreSelection. While it is set, the overridden
		/// handlers return early and a change to SelectionMark raises no event.
		/// </summary>
		private Boolean _resizing;
		/// <summary>
		/// Raised while SelectCells marks cells one by one, so each per-cell selection change is
		/// ignored and a single SelectionChanged is raised at the end.
		/// </summary>
		private Boolean _selecting;
		/// <summary>
		/// Raised while the code sets the mark and the current cell itself, so OnCellLeave and
		/// OnCurrentCellChanged neither reset the mark nor reselect halfway.
		/// </summary>
		private Boolean _settingRange;
		/// <summary>
		/// Raised during OnLeave, so the cell-leave that follows the focus leaving the grid keeps
		/// the mark.
		/// </summary>
		private Boolean _leaving;
		/// <summary>
		/// Anchor end of the range; null means that only the current cell is selected.
		/// </summary>
		private DataGridViewCell _selectionMark;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DataGridViewCell SelectionMark
		{
			get { return _selectionMark; }

			protected set
			{
				// Ignored when MultiSelect is off, so a single-select grid never holds a mark;
				// assigning the same cell raises no event.
				if (!MultiSelect || SelectionMark == value) return;
				_selectionMark = value;
				if (!_resizing) OnSelectionMarkChanged();
			}
		}

		[Browsable(false)]
		public Point SelectionMarkAddress
		{
			// Returns (-1, -1) when there is no mark.
			get { return new Point(SelectionMark?.ColumnIndex ?? -1, SelectionMark?.RowIndex ?? -1); }
		}

		/// <summary>
		/// Null while no button is down, false after a press outside edit mode, and true once the
		/// mouse moves with the button still held.
		/// </summary>
		private Boolean? MouseDragging { get; set; } = null;

		/// <summary>
		/// True when a move should extend a range from the mark: while the code sets a range,
		/// during a mouse drag, or while Shift is held.
		/// </summary>
		private Boolean IsSelectingRange
		{
			get { return _settingRange || MouseDragging == true || (ModifierKeys & Keys.Shift) == Keys.Shift; }
		}

		protected override Boolean ShowFocusCues
		{
			get { return false; }
		}

		#endregion
		#region Type specific methods

		/// <summary>
		/// Supplies a column collection that saves and restores the selection around column
		/// changes.
		/// </summary>
		protected override DataGridViewColumnCollection CreateColumnsInstance()
		{
			return new BinaryDataGridViewColumnCollection(this);
		}

		#endregion
		#region General methods

		public Byte GetValue(Int32 index)
		{
			return GetValue(GetColumn(index), GetRow(index));
		}

		public Byte GetValue(Int32 column, Int32 row)
		{
			// The cell must hold a boxed Byte; cells after the data in the last row stay empty,
			// and the unboxing cast fails on them.
			return (Byte)this[column, row].Value;
		}

		public void SetValue(Int32 index, Byte value)
		{
			SetValue(GetColumn(index), GetRow(index), value);
		}

		public void SetValue(Int32 column, Int32 row, Byte value)
		{
			this[column, row].Value = value;
		}

		/// <summary>
		/// Rebuilds the rows from data, left to right. A negative columns keeps the current
		/// columns; otherwise the column count is reset and every column is typed as Byte. With 10
		/// bytes and 4 columns the rows hold 4, 4 and 2 values, and the last two cells stay empty.
		/// </summary>
		public void SetValues(Byte[] data, Int32 columns = -1)
		{
			var selection = SaveSelection();
			Rows.Clear();
			if (columns >= 0)
			{
				ColumnCount = columns < 0 ? 0 : columns;
				foreach (DataGridViewColumn col in Columns)
					col.ValueType = typeof(Byte);
			}
			if (ColumnCount > 0)
			{
				// The inner loop advances i, so each outer pass adds one row until the data runs
				// out; null data adds no rows.
				for (Int32 i = 0; i < (data?.Length ?? 0); )
				{
					var row = Rows[Rows.Add()];
					for (Int32 j = 0; j < ColumnCount && i < data.Length; )
						row.Cells[j++].Value = data[i++];
				}
			}
			// Clamps saved indices that fall past the new last cell. With 4 columns and 3 rows the
			// last index is 11, so a saved 12 becomes 11.
			selection?.Adjust(GetMaxIndex());
			RestoreSelection(selection);
		}

		public Boolean GetCurrentPosition(out Int32 column, out Int32 row)
		{
			var pos = CurrentCellAddress;
			column = pos.X;
			row = pos.Y;
			// Returns false, with -1 outputs, when there is no current cell.
			return column >= 0 && row >= 0;
		}

		public void SetCurrentPosition(Int32 column, Int32 row)
		{
			// A negative coordinate clears the current cell.
			CurrentCell = column >= 0 && row >= 0 ? this[column, row] : null;
		}

		public Int32 GetCurrentIndex()
		{
			var pos = CurrentCellAddress;
			return GetIndex(pos.X, pos.Y);
		}

		public void SetCurrentIndex(Int32 index)
		{
			CurrentCell = index >= 0 ? this[GetColumn(index), GetRow(index)] : null;
		}

		public Boolean GetSelectionMarkPosition(out Int32 column, out Int32 row)
		{
			var pos = SelectionMarkAddress;
			column = pos.X;
			row = pos.Y;
			return column >= 0 && row >= 0;
		}

		public void SetSelectionMarkPosition(Int32 column, Int32 row)
		{
			SelectionMark = column >= 0 && row >= 0 ? this[column, row] : null;
		}

		public Int32 GetSelectionMarkIndex()
		{
			var pos = SelectionMarkAddress;
			return GetIndex(pos.X, pos.Y);
		}

		public void SetSelectionMarkIndex(Int32 index)
		{
			SelectionMark = index >= 0 ? this[GetColumn(index), GetRow(index)] : null;
		}

		/// <summary>
		/// Sets the mark before the current cell while _settingRange is raised, so the handlers
		/// fired by the move don't replace the mark, then selects the range once. A mark of -1
		/// drops the mark and selects a single cell.
		/// </summary>
		private void SelectCellRange(Int32 current, Int32 mark = -1)
		{
			_settingRange = true;
			SetSelectionMarkIndex(mark);
			SetCurrentIndex(current);
			SelectCells();
			_settingRange = false;
		}

		public void SelectCell(Int32 index = -1)
		{
			// An index of -1 passes validation and clears the current cell and the selection.
			ValidateIndexArgument(index, "index");
			SelectCellRange(index);
		}

		/// <summary>
		/// With one negative argument, the other is selected as a single cell. Otherwise indexFrom
		/// becomes the mark and indexTo the current cell. Only the larger index is checked against
		/// RowCount, because the smaller one lies in the same or an earlier row.
		/// </summary>
		public void SelectCells(Int32 indexTo, Int32 indexFrom = -1)
		{
			if (indexFrom < 0)
			{
				ValidateIndexArgument(indexTo, "indexTo");
				SelectCellRange(indexTo);
				return;
			}
			else if (indexTo < 0)
			{
				ValidateIndexArgument(indexFrom, "indexFrom");
				SelectCellRange(indexFrom);
				return;
			}
			else
			{
				if (indexFrom <= indexTo)
					ValidateIndexArgument(indexTo, "indexTo");
				else
					ValidateIndexArgument(indexFrom, "indexFrom");
			}
			SelectCellRange(indexTo, indexFrom);
		}

		/// <summary>
		/// Derives the selection from the mark and the current cell: nothing without a current
		/// cell, only the current cell without a mark, and otherwise every cell between the two in
		/// index order.
		/// </summary>
		public void SelectCells()
		{
			var mark = GetSelectionMarkIndex();
			var curr = GetCurrentIndex();
			if (curr < 0)
			{
				ClearSelection();
				return;
			}
			if (mark < 0)
			{
				ClearSelection(GetColumn(curr), GetRow(curr), true);
				return;
			}
			// first is the lower and last the higher index, whichever end the user started from.
			var first = mark > curr ? curr : mark;
			var last = mark > curr ? mark : curr;
			SelectCells(GetColumn(first), GetRow(first), GetColumn(last), GetRow(last));
		}

		/// <summary>
		/// Selects the rest of the first row from firstColumn, then every whole row in between,
		/// then the last row up to lastColumn. With 4 columns, indices 2 to 9 give (2,0) to (3,0),
		/// all of row 1, and (0,2) to (1,2), which is 8 cells.
		/// </summary>
		private void SelectCells(Int32 firstColumn, Int32 firstRow, Int32 lastColumn, Int32 lastRow)
		{
			_selecting = true;
			ClearSelection();
			if (firstRow < lastRow)
			{
				while (firstColumn < ColumnCount)
					this[firstColumn++, firstRow].Selected = true;
				while (++firstRow < lastRow)
				{
					firstColumn = 0;
					while (firstColumn < ColumnCount)
						this[firstColumn++, firstRow].Selected = true;
				}
				// The last row is selected from its first column.
				firstColumn = 0;
			}
			if (firstRow == lastRow)
			{
				while (firstColumn <= lastColumn)
					this[firstColumn++, firstRow].Selected = true;
			}
			_selecting = false;
			OnSelectionChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Returns null while a save is already open. A nested caller then gets null, its
		/// RestoreSelection does nothing, and only the outermost caller restores and clears
		/// _resizing.
		/// </summary>
		internal GridSelection SaveSelection()
		{
			if (_resizing) return null;
			_resizing = true;
			return new GridSelection(this);
		}

		/// <summary>
		/// Reapplies the saved range while _resizing still silences the handlers, then clears the
		/// flag. It raises the mark and current-cell events only for the addresses that differ from
		/// the saved ones, and SelectionChanged only if Adjust clamped something. _settingRange
		/// keeps OnCurrentCellChanged from reselecting.
		/// </summary>
		internal void RestoreSelection(GridSelection selection)
		{
			if (selection == null) return;
			SelectCellRange(selection.Current, selection.SelectionMark);
			_resizing = false;
			_settingRange = true;
			if (SelectionMarkAddress != selection.SelectionMarkAddress)
				OnSelectionMarkChanged();
			if (CurrentCellAddress != selection.CurrentAddress)
				OnCurrentCellChanged(EventArgs.Empty);
			if (selection.Adjusted)
				OnSelectionChanged(EventArgs.Empty);
			_settingRange = false;
		}

		#endregion
		#region Indices arithmetic methods

		/// <summary>
		/// Accepts every character; subclasses narrow what edits may contain.
		/// </summary>
		protected virtual Boolean IsInputKeyValid(Char key)
		{
			return true;
		}

		/// <summary>
		/// Row-major, so with 4 columns, column 1 of row 2 gives 9. Returns -1 for a negative
		/// coordinate, a column past ColumnCount, or no columns; the row is not checked against
		/// RowCount.
		/// </summary>
		public Int32 GetIndex(Int32 column, Int32 row)
		{
			return row < 0 || column < 0 || ColumnCount == 0 || column >= ColumnCount ? -1 :
				row * ColumnCount + column;
		}

		/// <summary>
		/// The last cell of the last row, counting the empty cells after the data; -1 when there
		/// are no rows or no columns.
		/// </summary>
		public Int32 GetMaxIndex()
		{
			return GetIndex(ColumnCount - 1, RowCount - 1);
		}

		public Int32 GetRow(Int32 index)
		{
			if (index < 0) throw new ArgumentException("Invalid index", "index");
			// With 4 columns, index 9 lies in row 2.
			return ColumnCount == 0 ? -1 : index / ColumnCount;
		}

		public Int32 GetColumn(Int32 index)
		{
			if (index < 0) throw new ArgumentException("Invalid index", "index");
			// With 4 columns, index 9 lies in column 1.
			return ColumnCount == 0 ? -1 : index % ColumnCount;
		}

		/// <summary>
		/// A negative value passes as "none"; any other value must fall within an existing row. The
		/// column never needs a check, since GetColumn wraps it.
		/// </summary>
		public void ValidateIndexArgument(Int32 argument, String name)
		{
			if (argument < 0) return;
			var row = GetRow(argument);
			if (row >= RowCount)
				throw new ArgumentOutOfRangeException(name);
		}

		#endregion
		#region Event handlers overrides

		protected override void OnHandleCreated(EventArgs e)
		{
			DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			base.OnHandleCreated(e);
		}

		protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e)
		{
			// Outside edit mode a press may start a drag. In edit mode, pressing on another cell
			// cancels the edit instead of committing it.
			if (!IsCurrentCellInEditMode)
				MouseDragging = false;
			else if (CurrentCell?.RowIndex != e.RowIndex || CurrentCell?.ColumnIndex != e.ColumnIndex)
				CancelEdit();
			base.OnCellMouseDown(e);
		}

		protected override void OnCellMouseMove(DataGridViewCellMouseEventArgs e)
		{
			// Any move after a press counts as a drag, which makes IsSelectingRange true while the
			// current cell follows the mouse.
			if (MouseDragging == false)
				MouseDragging = true;
			base.OnCellMouseMove(e);
		}

		protected override void OnCellMouseUp(DataGridViewCellMouseEventArgs e)
		{
			MouseDragging = null;
			base.OnCellMouseUp(e);
		}

		/// <summary>
		/// Runs before the current cell moves. Without Shift or a drag the mark is dropped; when a
		/// range begins, the cell being left becomes the mark, so the range grows from where the
		/// user was.
		/// </summary>
		protected override void OnCellLeave(DataGridViewCellEventArgs e)
		{
			if (_selecting || _resizing) return;
			if (!_leaving && !_settingRange)
				if (!IsSelectingRange)
					SelectionMark = null;
				else if (SelectionMark == null)
					SelectionMark = CurrentCell;
			base.OnCellLeave(e);
		}

		protected override void OnCurrentCellChanged(EventArgs e)
		{
			if (_selecting || _resizing) return;
			// A move made by the user reselects from the mark to the new cell; internal moves
			// select for themselves.
			if (!_settingRange)
				SelectCells();
			base.OnCurrentCellChanged(e);
		}

		protected override void OnSelectionChanged(EventArgs e)
		{
			if (_selecting || _resizing) return;
			// A selection change outside a range gesture, such as a plain click, drops the mark.
			if (!IsSelectingRange)
				SelectionMark = null;
			base.OnSelectionChanged(e);
		}

		protected override void OnLeave(EventArgs e)
		{
			// Cancels an open edit when focus leaves. _leaving stops OnCellLeave from changing the
			// mark while base.OnLeave runs.
			if (IsCurrentCellInEditMode) CancelEdit();
			_leaving = true;
			base.OnLeave(e);
			_leaving = false;
		}

		protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
		{
			// Shades the empty cells after the data.
			if (e.Value == null)
				e.CellStyle.BackColor = SystemColors.GradientInactiveCaption;
			base.OnCellFormatting(e);
		}

		protected override void OnCellParsing(DataGridViewCellParsingEventArgs e)
		{
			// Subclasses parse first and then call here with ParsingApplied set. Only text that is
			// still unparsed and empty gets the value 0 here.
			if (!e.ParsingApplied)
				if (String.IsNullOrEmpty(e.Value?.ToString()))
				{
					e.Value = (Byte)0;
					e.ParsingApplied = true;
				}
			base.OnCellParsing(e);
		}

		protected override void OnEditingControlShowing(DataGridViewEditingControlShowingEventArgs e)
		{
			base.OnEditingControlShowing(e);
			// Removing each handler before adding it keeps one subscription even when the grid
			// reuses the same editing control.
			e.Control.KeyPress -= Edit_KeyPress;
			e.Control.KeyPress += Edit_KeyPress;
			e.Control.PreviewKeyDown -= Edit_PreviewKeyDown;
			e.Control.PreviewKeyDown += Edit_PreviewKeyDown;
			if (e.Control is TextBox textBox)
				textBox.MaxLength = MaxValueLength;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Enter on a cell opens the editor with its text selected instead of moving to the
			// next row, and the keypress is suppressed.
			if (e.KeyCode == Keys.Return && CurrentCell != null)
			{
				e.SuppressKeyPress = true;
				BeginEdit(true);
			}
			base.OnKeyDown(e);
		}

		private void Edit_KeyPress(Object sender, KeyPressEventArgs e)
		{
			// A rejected character beeps and is dropped by marking the keypress handled.
			if (!IsInputKeyValid(e.KeyChar))
			{
				SystemSounds.Exclamation.Play();
				e.Handled = true;
			}
		}

		private void Edit_PreviewKeyDown(Object sender, PreviewKeyDownEventArgs e)
		{
			switch (e.KeyCode)
			{// workaround to prevent tabulation or edit ending on some input symbols
				case Keys.Tab:    if (IsCurrentCellInEditMode) CancelEdit(); break;
				case Keys.Return: EndEdit(); break;
			}
		}

		#endregion
		#region Custom events

		public event EventHandler SelectionMarkChanged;

		/// <summary>
		/// Raised by the SelectionMark setter unless _resizing is set, and by RestoreSelection when
		/// the mark has moved.
		/// </summary>
		protected virtual void OnSelectionMarkChanged()
		{
			OnSelectionMarkChanged(EventArgs.Empty);
		}

		protected virtual void OnSelectionMarkChanged(EventArgs e)
		{
			SelectionMarkChanged?.Invoke(this, e);
		}

		#endregion
		#region Grid selection class

		/// <summary>
		/// Snapshot of the current cell and the mark, as indices and as addresses. Adjust may
		/// change the indices, but the addresses stay as saved, so RestoreSelection can tell what
		/// moved.
		/// </summary>
		internal class GridSelection
		{
			public GridSelection(BinaryDataGridView grid)
			{
				Current = grid.GetCurrentIndex();
				CurrentAddress = grid.CurrentCellAddress;
				SelectionMark = grid.GetSelectionMarkIndex();
				SelectionMarkAddress = grid.SelectionMarkAddress;
			}

			public Int32 Current { get; private set; }

			public Point CurrentAddress { get; }

			public Int32 SelectionMark { get; private set; }

			public Point SelectionMarkAddress { get; }

			public Boolean Adjusted { get; private set; } = false;

			public override String ToString()
			{
				// Gives "[]" with no current cell, "[5]" without a mark and "[5 - 2]" with one.
				return SelectionMark < 0 ? 
					Current < 0 ? "[]" : $"[{Current}]" : $"[{Current} - {SelectionMark}]";
			}

			/// <summary>
			/// Clamps both indices to maxIndex and records any change. After the grid is cleared,
			/// maxIndex is -1, so every saved index becomes -1.
			/// </summary>
			public void Adjust(Int32 maxIndex)
			{
				if (Current > maxIndex)
				{
					Current = maxIndex;
					Adjusted = true;
				}
				if (SelectionMark > maxIndex)
				{
					SelectionMark = maxIndex;
					Adjusted = true;
				}
			}
		}

		#endregion
	}
}
