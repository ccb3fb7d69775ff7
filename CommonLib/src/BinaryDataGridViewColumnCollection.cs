/*
 * Wraps column adds, inserts, removals by index and clearing in the grid's SaveSelection and
 * RestoreSelection, so the grid's handlers stay quiet while columns change and the range is
 * reapplied once afterwards by flat index. Clear and RemoveAt can shrink the grid, so they first
 * clamp the saved indices to the new last index.
 */
using System;
using System.Windows.Forms;

namespace CommonLib
{
	internal class BinaryDataGridViewColumnCollection : DataGridViewColumnCollection
	{
		protected BinaryDataGridView BinaryDataGridView => DataGridView as BinaryDataGridView;

		public BinaryDataGridViewColumnCollection(BinaryDataGridView dataGridView) : base(dataGridView)
		{
		}

		public override Int32 Add(DataGridViewColumn dataGridViewColumn)
		{
			var selection = BinaryDataGridView.SaveSelection();
			var index = base.Add(dataGridViewColumn);
			BinaryDataGridView.RestoreSelection(selection);
			return index;
		}

		public override void AddRange(params DataGridViewColumn[] dataGridViewColumns)
		{
			var selection = BinaryDataGridView.SaveSelection();
			base.AddRange(dataGridViewColumns);
			BinaryDataGridView.RestoreSelection(selection);
		}

		public override void Insert(Int32 columnIndex, DataGridViewColumn dataGridViewColumn)
		{
			var selection = BinaryDataGridView.SaveSelection();
			base.Insert(columnIndex, dataGridViewColumn);
			BinaryDataGridView.RestoreSelection(selection);
		}

		public override void Clear()
		{
			var selection = BinaryDataGridView.SaveSelection();
			base.Clear();
			// With no columns left, GetMaxIndex is -1 and the saved selection becomes empty.
			selection?.Adjust(BinaryDataGridView.GetMaxIndex());
			BinaryDataGridView.RestoreSelection(selection);
		}

		public override void RemoveAt(Int32 index)
		{
			var selection = BinaryDataGridView.SaveSelection();
			base.RemoveAt(index);
			selection?.Adjust(BinaryDataGridView.GetMaxIndex());
			BinaryDataGridView.RestoreSelection(selection);
		}
	}
}
