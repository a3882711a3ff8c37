/*
 * A grid for editing filter rows. FilterGrid tracks whether an edit began with a click, hands each
 * editing control's show and hide to its column, and removes rows left empty. FilterGridBaseColumn
 * reads the bound FilterComponent property through a property descriptor when the editor shows and
 * keeps the editor's result as ProposedValue. It writes that value back when the editor hides, so
 * the cell's own parse step never changes data. The text column and its text-box editor load and
 * trim the name; GridComboBox is the owner-drawn list editor for the icon columns.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.LayerManager
{
	/// <summary>
	/// The filter dialog's grid, bound to a FilterView: one FilterComponent a row.
	/// </summary>
	internal class FilterGrid : DataGridView
	{
		/// <summary>
		/// Any key press and ReactivateCurrentCell reset this to -1, so only a click that starts
		/// the edit leaves 0.
		/// </summary>
		private int leftHitRegion_ = -1;
		private Control editingControl_;

		public FilterGrid()
		{
			AutoGenerateColumns = false;
			AllowUserToAddRows = false;		// the dialog keeps an empty row last
			RowHeadersVisible = false;
			EditMode = DataGridViewEditMode.EditOnEnter;
			SelectionMode = DataGridViewSelectionMode.CellSelect;
			BackgroundColor = SystemColors.Window;
		}

		// 0 when the edit was begun by a mouse click in the cell (a drop-down opens), else -1
		public int LeftHitRegion { get { return leftHitRegion_; } }

		private FilterView View { get { return (FilterView)DataSource; } }

		protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e)
		{
			// Clicks on headers or outside the cells have a negative row or column index and give
			// -1.
			leftHitRegion_ = e.RowIndex >= 0 && e.ColumnIndex >= 0 ? 0 : -1;
			base.OnCellMouseDown(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			leftHitRegion_ = -1;
			base.OnKeyDown(e);
		}

		// Marks an empty row (not the last one) and removes it once the edit is over
		public void DeleteEmptyRow()
		{
			FilterView view = View;
			// The last row is skipped, being the empty row the dialog keeps for input. When
			// several rows are empty, the highest index is the one marked.
			for (int i = 0; i < view.Count - 1; i++)
			{
				if (((FilterComponent)view[i]).IsEmpty)
					view.ItemToBeRemoved = i;
			}
			if (view.ItemToBeRemoved < 0)
				return;
			// Removal waits until the current event has finished, and the list may have changed by
			// then. So the index is checked again against the count and for an empty row, and the
			// mark is cleared in every case.
			MethodInvoker remove = delegate
			{
				if (view.ItemToBeRemoved >= 0 && view.ItemToBeRemoved < view.Count && ((FilterComponent)view[view.ItemToBeRemoved]).IsEmpty)
				{
					// The edit is ended before the row goes, so no editing control stays on a
					// removed row.
					EndEdit();
					view.RemoveAt(view.ItemToBeRemoved);
				}
				view.ItemToBeRemoved = -1;
			};
			// Without a window handle BeginInvoke cannot post, so the removal runs at once.
			if (IsHandleCreated)
				BeginInvoke(remove);
			else
				remove();
		}

		// Ends the edit of the column's current cell so that it shows the committed value
		public void ReactivateCurrentCell(int columnIndex)
		{
			leftHitRegion_ = -1;
			if (null != CurrentCell && CurrentCell.ColumnIndex == columnIndex)
			{
				EndEdit();
				InvalidateCell(CurrentCell);
			}
		}

		// The control of the edit being shown (Mono sets the base property only after the event)
		public new Control EditingControl { get { return editingControl_ ?? base.EditingControl; } }

		protected override void OnEditingControlShowing(DataGridViewEditingControlShowingEventArgs e)
		{
			// Stored before the base call and the column's hook, so EditingControl already returns
			// the new control when FilterGridTextColumn casts it.
			editingControl_ = e.Control;
			base.OnEditingControlShowing(e);
			((FilterGridBaseColumn)CurrentCell.OwningColumn).EditingControlShowing();
		}

		protected override void OnCellEndEdit(DataGridViewCellEventArgs e)
		{
			((FilterGridBaseColumn)Columns[e.ColumnIndex]).EditingControlHiding();
			// Cleared only after the column has read its editor and committed the value.
			editingControl_ = null;
			base.OnCellEndEdit(e);
		}
	}

	internal class FilterGridBaseColumn : DataGridViewColumn
	{
		private LayerPropertyPainter painter_;
		private object proposedValue_;

		/// <summary>
		/// Name and DataPropertyName are the same property name. It must name a FilterComponent
		/// property such as IsOn for Descriptor to find it.
		/// </summary>
		public FilterGridBaseColumn(string headerText, string dataPropertyName, LayerPropertyPainter painter)
			: base(new FilterGridBaseCell())
		{
			HeaderText = headerText;
			Name = dataPropertyName;
			DataPropertyName = dataPropertyName;
			SortMode = DataGridViewColumnSortMode.NotSortable;
			painter_ = painter;
		}

		public LayerPropertyPainter Painter { get { return painter_; } }

		public new FilterGrid DataGridView { get { return (FilterGrid)base.DataGridView; } }

		private FilterComponent CurrentComponent
		{
			// Indexes the bound FilterView by the current cell's row, so a current cell is
			// required.
			get { return (FilterComponent)((FilterView)DataGridView.DataSource)[DataGridView.CurrentCell.RowIndex]; }
		}

		/// <summary>
		/// Looked up by name on the FilterComponent type each time it is used.
		/// </summary>
		private PropertyDescriptor Descriptor { get { return TypeDescriptor.GetProperties(typeof(FilterComponent))[DataPropertyName]; } }

		public object CurrentValue { get { return Descriptor.GetValue(CurrentComponent); } }

		// The value the editor holds when it hides; committed then
		public object ProposedValue
		{
			get { return proposedValue_; }
			set { proposedValue_ = value; }
		}

		public void CommitValue(object value)
		{
			// Writing through the descriptor runs the property's setter, so Name turns "" into
			// DBNull and an unchanged value raises no event.
			Descriptor.SetValue(CurrentComponent, value);
			DataGridView.InvalidateCell(DataGridView.CurrentCell);
		}

		public virtual void EditingControlShowing()
		{
			// Starts from the stored value, so hiding an editor that never set ProposedValue
			// writes the same value back.
			proposedValue_ = CurrentValue;
		}

		public virtual void EditingControlHiding()
		{
			CommitValue(proposedValue_);
		}
	}

	// Paints its value through the column's painter; values are committed by the column only
	internal class FilterGridBaseCell : LayerGridTextCell
	{
		public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
		{
			// Returns the stored value unchanged, so the grid's own commit of the formatted text
			// leaves the data alone; only CommitValue writes.
			return GetValue(RowIndex);
		}

		protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
		{
			base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
			// The painter draws over what the base cell painted; a null value gets no content.
			if ((paintParts & DataGridViewPaintParts.ContentForeground) != 0 && null != value)
			{
				bool bSelected = (cellState & DataGridViewElementStates.Selected) != 0;
				using (Brush brush = new SolidBrush(bSelected ? cellStyle.SelectionForeColor : cellStyle.ForeColor))
					((FilterGridBaseColumn)OwningColumn).Painter.Paint(null, value, graphics, cellBounds, cellStyle.Font, brush);
			}
		}
	}

	// The owner-drawn drop-down of the icon columns
	internal class GridComboBox : DataGridViewComboBoxEditingControl
	{
		public GridComboBox()
		{
			DrawMode = DrawMode.OwnerDrawFixed;
			DropDownStyle = ComboBoxStyle.DropDownList;
		}

		// The item drawn is the one in the edit box, not one of the list
		public bool IsInEdit(DrawItemState state)
		{
			// True when drawing the item in the combo's edit box rather than an entry of the open
			// list.
			return (state & DrawItemState.ComboBoxEdit) != 0;
		}

		public bool VistaTheme { get { return Application.RenderWithVisualStyles; } }
	}

	internal class FilterGridTextColumn : FilterGridBaseColumn
	{
		private FilterGridTextBoxEditor editor_;

		public FilterGridTextColumn(string headerText, string dataPropertyName, LayerPropertyPainter painter)
			: base(headerText, dataPropertyName, painter)
		{
			CellTemplate = new FilterGridTextCell();
		}

		public override void EditingControlShowing()
		{
			base.EditingControlShowing();
			editor_ = (FilterGridTextBoxEditor)DataGridView.EditingControl;
			// DBNull is not a string, so an unset name opens as an empty box.
			editor_.Text = CurrentValue as string ?? "";
		}

		public override void EditingControlHiding()
		{
			// Trimmed before commit, so a name of only spaces becomes "" and, through the Name
			// setter, DBNull.
			ProposedValue = editor_.Text.Trim();
			editor_ = null;
			base.EditingControlHiding();
		}
	}

	internal class FilterGridTextCell : FilterGridBaseCell
	{
		public override Type EditType { get { return typeof(FilterGridTextBoxEditor); } }
	}

	// FilterGridTextBox as the grid's editing control
	internal class FilterGridTextBoxEditor : FilterGridTextBox, IDataGridViewEditingControl
	{
		public DataGridView EditingControlDataGridView { get; set; }
		public object EditingControlFormattedValue { get { return Text; } set { Text = value as string ?? ""; } }
		public int EditingControlRowIndex { get; set; }
		public bool EditingControlValueChanged { get; set; }
		public Cursor EditingPanelCursor { get { return Cursors.IBeam; } }
		public bool RepositionEditingControlOnValueChange { get { return false; } }
		public void ApplyCellStyleToEditingControl(DataGridViewCellStyle style) { Font = style.Font; }
		public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context) { return Text; }
		public void PrepareEditingControlForEdit(bool selectAll) { if (selectAll) SelectAll(); }

		public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
		{
			Keys key = keyData & Keys.KeyCode;
			// The four caret keys stay in the text box. Any other key goes to the box only when
			// the grid does not want it.
			return key == Keys.Left || key == Keys.Right || key == Keys.Home || key == Keys.End || !dataGridViewWantsInputKey;
		}
	}
}
