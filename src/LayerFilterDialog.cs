/*
 * Collects a new property filter: a name not yet used and rows of FilterComponent conditions in a
 * FilterGrid. One empty row is kept at the end of the FilterView for new input. On an OK close the
 * name is checked, and CreateFilter builds a LayerFilter from the trimmed name and the expression
 * joined from the non-empty rows.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.LayerManager
{
	/// <summary>
	/// The property filter dialog: a name and a grid of FilterComponents. A row's terms join with
	/// "and", the rows with "or"; empty rows are dropped.
	/// </summary>
	internal class LayerFilterDialog : Form
	{
		private LayerViewManager mgr_;
		private TextBox name_ = new TextBox();
		private FilterGrid grid_ = new FilterGrid();
		private FilterView view_;

		public LayerFilterDialog(LayerViewManager mgr, ImageList icons, LayerPropertyPainter status,
			LayerPropertyPainter on, LayerPropertyPainter frozen, LayerPropertyPainter locked)
		{
			mgr_ = mgr;
			view_ = new FilterView(mgr);
			Text = LocalResources.GetString("FilterDialogTitle");

			string name;
			int i = 1;
			// Tries suffix 1, 2, 3 and so on until no filter has the name; if the first two are
			// taken, the third is proposed.
			do
				name = LocalResources.GetString("NewFilterName") + i++;
			while (null != mgr.FindFilter(name));
			name_.Text = name;

			grid_.Columns.AddRange(new DataGridViewColumn[] {
				new FilterGridStatusColumn(icons, "Status", LocalResources.GetString("ColStatus"), status),
				new FilterGridTextColumn(LocalResources.GetString("ColName"), "Name", new TextPropertyPainter(false)),
				new FilterGridIconColumn(icons, "IsOn", LocalResources.GetString("ColOn"), on),
				new FilterGridIconColumn(icons, "IsFrozen", LocalResources.GetString("ColFreeze"), frozen),
				new FilterGridIconColumn(icons, "IsLocked", LocalResources.GetString("ColLock"), locked) });
			grid_.Columns["Name"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			view_.Add(new FilterComponent(mgr));
			grid_.DataSource = view_;
			// Any change to the rows, including the Add below, runs this check again; it stops
			// once an empty row exists.
			view_.ListChanged += (s, e) =>
			{
				if (!view_.HasEmptyRow)
					view_.Add(new FilterComponent(mgr_));
			};

			Label label = new Label { Text = LocalResources.GetString("FilterName"), AutoSize = true, Dock = DockStyle.Top };
			name_.Dock = DockStyle.Top;
			grid_.Dock = DockStyle.Fill;
			Button ok = new Button { Text = LocalResources.GetString("OK"), DialogResult = DialogResult.OK };
			Button cancel = new Button { Text = LocalResources.GetString("Cancel"), DialogResult = DialogResult.Cancel };
			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			buttons.Controls.AddRange(new Control[] { cancel, ok });
			// The Fill grid is added first, so it is docked last and takes the space left. The
			// buttons dock at the bottom and the label above the name box.
			Controls.AddRange(new Control[] { grid_, name_, label, buttons });
			AcceptButton = ok;
			CancelButton = cancel;
			ClientSize = new Size(460, 260);
			StartPosition = FormStartPosition.CenterParent;
			// Only an OK close is checked; an invalid name shows the message and keeps the dialog
			// open.
			FormClosing += (s, e) => e.Cancel = DialogResult == DialogResult.OK && !IsNameValid();
		}

		internal FilterView View { get { return view_; } }
		internal TextBox FilterName { get { return name_; } }

		private bool IsNameValid()
		{
			string name = name_.Text.Trim();
			// A name that is empty after trimming or already used by a filter fails.
			if (name.Length > 0 && null == mgr_.FindFilter(name))
				return true;
			MessageBox.Show(this, LocalResources.GetString("Invalid_FilterName").Trim(), Text);
			return false;
		}

		public string Expression
		{
			get
			{
				// For example, rows giving ON=="True" and NAME=="A*" become ON=="True" or
				// NAME=="A*". With only empty rows the expression is empty.
				return string.Join(" or ", view_.Cast<FilterComponent>().Where(fc => !fc.IsEmpty).Select(fc => fc.Expression));
			}
		}

		public LayerFilter CreateFilter()
		{
			return new LayerFilter { Name = name_.Text.Trim(), FilterExpression = Expression };
		}
	}
}
