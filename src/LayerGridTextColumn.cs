/*
 * Text column that renames a layer on a slow second click instead of a double click. The first
 * step is a single mouse down on the cell that is already current. A mouse up on that same cell
 * then starts a timer set to the system double-click time. When the timer fires and that cell is
 * still current, editing begins. A double click's second press clears the flag, so its mouse up
 * only stops the timer. The editing hooks copy the value into the text box and return it only if
 * modified.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.LayerManager
{
	internal class LayerGridTextColumn : LayerGridBaseColumn
	{

		private LayerGridTextBox textEditor_;

		private CurrencyManager delayedSource_;
		private int delayedRowNum_;
		/// <summary>
		/// Set by OnMouseDown and read by the following OnMouseUp to decide whether to arm the
		/// rename timer.
		/// </summary>
		private bool bMouseDownHappenedOnHighlightedCell_;


		[System.Runtime.InteropServices.DllImport("User32.dll")]
		private static extern int GetDoubleClickTime();

		internal LayerGridTextBox TextEditor {
			get {
				return textEditor_;
			}
		}

		private Timer renameTimer_ = new Timer();
		internal LayerGridTextColumn(LayerViewManager mgr, string dataPropertyName, string headerText, LayerPropertyPainter painter) : base(mgr, dataPropertyName, headerText, painter, null)
		{
			CellTemplate = new LayerGridTextCell(mgr);
			renameTimer_.Tick += new EventHandler(renameTimer_Tick);
		}

		private void renameTimer_Tick(System.Object sender, EventArgs e)
		{
			renameTimer_.Stop();
			// Edits only if the user has not moved to another cell during the wait.
			if (DataGridView.CurrentRowIndex == delayedRowNum_ && DataGridView.CurrentColumnIndex == Index)
			{
				DataGridView.BeginEdit(false);
			}

			// Resets the pending state so a later mouse up cannot reuse this row.
			delayedSource_ = null;
			delayedRowNum_ = -1;
			bMouseDownHappenedOnHighlightedCell_ = false;
		}


		public override bool OnMouseDown(MouseEventArgs e, CurrencyManager source, int rowNum)
		{
			// e.Clicks below 2 excludes the second press of a double click.
			if (DataGridView.CurrentRowIndex == rowNum && DataGridView.CurrentColumnIndex == Index && e.Clicks < 2)
			{
				bMouseDownHappenedOnHighlightedCell_ = true;
				return true;
			}

			bMouseDownHappenedOnHighlightedCell_ = false;
			return false;

		}

		public override bool OnMouseUp(MouseEventArgs e, CurrencyManager source, int rowNum)
		{
			// This control implements rename a layer on
			// second mouse click.
			renameTimer_.Stop();
			// The timer is stopped first, so any mouse up that does not qualify cancels a pending
			// rename.
			if (DataGridView.CurrentRowIndex == rowNum && DataGridView.CurrentColumnIndex == Index && bMouseDownHappenedOnHighlightedCell_)
			{
				renameTimer_.Start();
				renameTimer_.Interval = GetDoubleClickTime();
				delayedSource_ = source;
				delayedRowNum_ = rowNum;

				return true;
			}

			return false;
		}

		public override void EditingControlShowing()
		{
			base.EditingControlShowing();

			textEditor_ = DataGridView.EditingControl as LayerGridTextBox;

			// Non-string values such as DBNull show as an empty box.
			if (CurrentValue is string)
			{
				textEditor_.Text = (string) CurrentValue;
			}
			else
			{
				textEditor_.Text = "";
			}
		}

		public override void EditingControlHiding()
		{
			// Unmodified text leaves ProposedValue untouched, so a no-change edit writes nothing
			// back.
			if (textEditor_.Modified)
			{
				ProposedValue = textEditor_.Text;
			}

			textEditor_.Visible = false;
			// Relies on EditingControlShowing having set the editor first.
			textEditor_ = null;

			base.EditingControlHiding();
		}
	}
}
