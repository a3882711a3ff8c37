/*
 * A layer grid in which the mouse, not the grid's edit mode, drives editing. A left click on a
 * cell goes first to its LayerGridBaseColumn, whose editor changes the value and writes it through
 * the bound list's property descriptor. The grid's own handling runs only when the column
 * declines. Right clicks are kept from the base grid, so the selection the context menus act on
 * survives. In-place text editing starts only from code or F2 and is refused outside the text
 * columns; each cell paints background and border and leaves the content to its column's painter.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.LayerManager
{
	/// <summary>
	/// The layer grid: each cell is painted by its column's painter; a click in an editable cell runs
	/// the column's editor and writes the result through the property descriptor.
	/// </summary>
	internal class LayerGrid : DataGridView
	{
		private ThemedDataGridViewCellStyle themedCellStyle_;
		private Control editingControl_;

		public LayerGrid()
		{
			AutoGenerateColumns = false;
			AllowUserToAddRows = false;
			AllowUserToDeleteRows = false;
			AllowUserToOrderColumns = true;
			AllowUserToResizeRows = false;
			RowHeadersVisible = false;
			SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			// Edits start only through BeginEdit, as F2 and the naming of a new layer do.
			EditMode = DataGridViewEditMode.EditProgrammatically;
			BackgroundColor = SystemColors.Window;
			BorderStyle = BorderStyle.None;
		}

		public ThemedDataGridViewCellStyle ThemedCellStyle
		{
			get { return themedCellStyle_; }
			set { themedCellStyle_ = value; Invalidate(); }
		}

		public ContextMenuStrip HeaderMenu { get; set; }

		public int CurrentRowIndex { get { return null == CurrentCell ? -1 : CurrentCell.RowIndex; } }
		public int CurrentColumnIndex { get { return null == CurrentCell ? -1 : CurrentCell.ColumnIndex; } }

		internal CurrencyManager CurrencyManager
		{
			// The currency manager of the bound list, the source of rows and property descriptors;
			// null until a data source is set.
			get { return null == DataSource ? null : (CurrencyManager)BindingContext[DataSource]; }
		}

		private LayerGridBaseColumn HitColumn(MouseEventArgs e, out int row)
		{
			HitTestInfo hit = HitTest(e.X, e.Y);
			row = hit.RowIndex;
			// Only a left click on a cell yields a column; row is set for any hit.
			bool bEdit = hit.Type == DataGridViewHitTestType.Cell && e.Button == MouseButtons.Left;
			return bEdit ? Columns[hit.ColumnIndex] as LayerGridBaseColumn : null;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			HitTestInfo hit = HitTest(e.X, e.Y);
			// Right presses never reach the base grid. One on a cell raises CellMouseClick
			// directly, which the owner uses for the row menu, and one on a header opens
			// HeaderMenu.
			if (e.Button == MouseButtons.Right)
			{
				// The menus act on the selection: keep it (Mono's grid would select one row, or sort)
				if (hit.Type == DataGridViewHitTestType.Cell)
					OnCellMouseClick(new DataGridViewCellMouseEventArgs(hit.ColumnIndex, hit.RowIndex, e.X, e.Y, e));
				else if (hit.Type == DataGridViewHitTestType.ColumnHeader && null != HeaderMenu)
					HeaderMenu.Show(this, e.Location);
				return;
			}
			int row;
			LayerGridBaseColumn column = HitColumn(e, out row);
			// A column that handled the press returns true, and the base grid, with its selection
			// change, is skipped.
			if (null == column || !column.OnMouseDown(e, CurrencyManager, row))
				base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			int row;
			LayerGridBaseColumn column = HitColumn(e, out row);
			// Right-button releases are always dropped, matching the press handling.
			if (e.Button != MouseButtons.Right && (null == column || !column.OnMouseUp(e, CurrencyManager, row)))
				base.OnMouseUp(e);
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
				base.OnMouseClick(e);
		}

		// F2 renames the current row
		protected override bool ProcessDataGridViewKey(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F2 && null != CurrentCell && null != Columns["Name"])
			{
				// Moves to the Name cell of the same row and starts the edit with its text
				// selected. BeginEdit's result says whether the key was handled.
				CurrentCell = this["Name", CurrentCell.RowIndex];
				return BeginEdit(true);
			}
			return base.ProcessDataGridViewKey(e);
		}

		// Only the text columns edit in place (Mono's grid begins an edit on a click on the current cell)
		protected override void OnCellBeginEdit(DataGridViewCellCancelEventArgs e)
		{
			// Cancelled for every non-text column, whatever started the edit.
			e.Cancel = !(Columns[e.ColumnIndex] is LayerGridTextColumn);
			base.OnCellBeginEdit(e);
		}

		// The control of the edit being shown (Mono sets the base property only after the event)
		public new Control EditingControl { get { return editingControl_ ?? base.EditingControl; } }

		protected override void OnEditingControlShowing(DataGridViewEditingControlShowingEventArgs e)
		{
			// Stored before the base call so a column's hook can read EditingControl during it.
			editingControl_ = e.Control;
			base.OnEditingControlShowing(e);
			// Only LayerGridBaseColumn columns get the hooks; others are passed over.
			LayerGridBaseColumn column = Columns[CurrentColumnIndex] as LayerGridBaseColumn;
			if (null != column)
				column.EditingControlShowing();
		}

		protected override void OnCellEndEdit(DataGridViewCellEventArgs e)
		{
			LayerGridBaseColumn column = Columns[e.ColumnIndex] as LayerGridBaseColumn;
			if (null != column)
				column.EditingControlHiding();
			// Cleared after the column's hook has run.
			editingControl_ = null;
			base.OnCellEndEdit(e);
		}
	}

	internal class LayerGridBaseColumn : DataGridViewColumn
	{
		protected LayerViewManager mgr_;
		private LayerPropertyPainter painter_;
		private LayerPropertyEditor editor_;

		public LayerGridBaseColumn(LayerViewManager mgr, string dataPropertyName, string headerText, LayerPropertyPainter painter, LayerPropertyEditor editor)
			: base(new LayerGridTextCell(mgr))
		{
			mgr_ = mgr;
			painter_ = painter;
			editor_ = editor;
			Name = dataPropertyName;
			DataPropertyName = dataPropertyName;
			HeaderCell = new LayerGridColumnHeaderCell();
			HeaderText = headerText;
			SortMode = DataGridViewColumnSortMode.Automatic;
			// Object lets each row hold any value type, including DBNull for properties that do
			// not apply.
			ValueType = typeof(object);
		}

		public LayerPropertyPainter Painter { get { return painter_; } set { painter_ = value; } }
		public LayerPropertyEditor Editor { set { editor_ = value; } }

		public new LayerGrid DataGridView { get { return (LayerGrid)base.DataGridView; } }

		/// <summary>
		/// Looked up by the column's data property name among the bound list's item properties, so
		/// the grid needs a data source.
		/// </summary>
		private PropertyDescriptor Descriptor { get { return DataGridView.CurrencyManager.GetItemProperties()[DataPropertyName]; } }

		/// <summary>
		/// Needs a current row; OnMouseDown sets the current cell before writing through
		/// ProposedValue.
		/// </summary>
		private AbstractRecord CurrentRecord { get { return (AbstractRecord)DataGridView.CurrencyManager.List[DataGridView.CurrentRowIndex]; } }

		public object CurrentValue { get { return Descriptor.GetValue(CurrentRecord); } }

		// Writes the value to the current row
		public object ProposedValue
		{
			set
			{
				// The whole row is repainted, not only this cell.
				Descriptor.SetValue(CurrentRecord, value);
				DataGridView.InvalidateRow(DataGridView.CurrentRowIndex);
			}
		}

		public virtual bool OnMouseDown(MouseEventArgs e, CurrencyManager source, int rowNum)
		{
			// False lets the grid handle the press, as for a column without an editor such as
			// FillColumn.
			if (null == editor_ || e.Button != MouseButtons.Left)
				return false;
			object value = Descriptor.GetValue(source.List[rowNum]);
			if (DBNull.Value == value)
				return false;		// does not apply to this row
			// Made current first, so CurrentRecord, and with it ProposedValue, refer to the
			// clicked row.
			DataGridView.CurrentCell = DataGridView[Index, rowNum];
			if (editor_.Edit(DataGridView, ref value))
				ProposedValue = value;
			// True even when the editor declines, so the grid never handles a left press on an
			// applicable value of an editable column.
			return true;
		}

		public virtual bool OnMouseUp(MouseEventArgs e, CurrencyManager source, int rowNum)
		{
			return false;
		}

		public virtual void PaintForeground(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush foreBrush)
		{
			AbstractRecord ar = (AbstractRecord)source.List[rowNum];
			// The gray text brush goes as a second brush for the painter's use.
			painter_.Paint(ar, source.GetItemProperties()[DataPropertyName].GetValue(ar), g, bounds, DataGridView.Font, foreBrush, SystemBrushes.GrayText);
		}

		public virtual void EditingControlShowing()
		{
		}

		public virtual void EditingControlHiding()
		{
		}
	}

	// The cell of every layer grid column; its column's painter draws the content
	internal class LayerGridTextCell : DataGridViewCell
	{
		public LayerGridTextCell()
		{
		}

		public LayerGridTextCell(LayerViewManager mgr)
		{
		}

		public override Type EditType { get { return typeof(LayerGridTextBox); } }
		public override Type ValueType { get { return typeof(object); } }
		public override Type FormattedValueType { get { return typeof(string); } }

		protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
		{
			bool bSelected = (cellState & DataGridViewElementStates.Selected) != 0;
			if ((paintParts & DataGridViewPaintParts.Background) != 0)
			{
				using (Brush back = new SolidBrush(bSelected ? cellStyle.SelectionBackColor : cellStyle.BackColor))
					graphics.FillRectangle(back, cellBounds);
			}
			if ((paintParts & DataGridViewPaintParts.Border) != 0)
				PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
			LayerGridBaseColumn column = OwningColumn as LayerGridBaseColumn;
			LayerGrid grid = DataGridView as LayerGrid;
			// Stops after background and border when content is not asked for, the column is not a
			// LayerGridBaseColumn, the grid has no list, or the row has no item in the list.
			if ((paintParts & DataGridViewPaintParts.ContentForeground) == 0 || null == column || null == grid || null == grid.CurrencyManager || rowIndex >= grid.CurrencyManager.Count)
				return;
			using (Brush brush = new SolidBrush(bSelected ? cellStyle.SelectionForeColor : cellStyle.ForeColor))
				column.PaintForeground(graphics, new Rectangle(cellBounds.X + 1, cellBounds.Y, cellBounds.Width - 2, cellBounds.Height - 1), grid.CurrencyManager, rowIndex, brush);
		}
	}

	// The editing control of the text columns (rename, description)
	internal class LayerGridTextBox : DataGridViewTextBoxEditingControl
	{
	}
}
