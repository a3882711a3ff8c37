/*
 * Tests the layer palette's columns: which are shown and in what order after the Customize Columns
 * dialog, how its Move Up and Move Down buttons shift selected items, when the plot style items
 * are locked, how header sorts keep filter rows first, and how column layout and row selection
 * come back after a viewport change and a close and reopen. Each test that opens a dialog first
 * registers its handler with Host.Answer, then makes the call that shows the dialog. The handler
 * works the dialog's controls and returns the button result.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.LayerManager;
using Xunit;

public class ColumnTests
{
	/// <summary>
	/// Setup lines run before LAYERPALETTE, so variables such as TILEMODE or PSTYLEMODE are already
	/// set when the palette command runs.
	/// </summary>
	static LayerManagerControl Palette(params string[] setup)
	{
		Host.Start();
		Host.Run(setup.Concat(new[] { "LAYERPALETTE" }).ToArray());
		return Host.Palette;
	}

	/// <summary>
	/// Hidden columns are dropped and the rest are sorted by DisplayIndex, so the result is the
	/// order seen on screen, not the collection order.
	/// </summary>
	static string[] Shown(LayerManagerControl palette) => palette.Grid.Columns.Cast<DataGridViewColumn>()
		.Where(c => c.Visible).OrderBy(c => c.DisplayIndex).Select(c => c.Name).ToArray();

	/// <summary>
	/// The order is built without the named column, and the column is then inserted at index;
	/// hidden columns count too, since the list is not filtered by Visible. For example, Name,
	/// IsOn, IsFrozen, Color moved with index 1 gives Name, Color, IsOn, IsFrozen.
	/// </summary>
	static void Move(LayerManagerControl palette, string name, int index)
	{
		var order = palette.Grid.Columns.Cast<DataGridViewColumn>().OrderBy(c => c.DisplayIndex).Where(c => c.Name != name).ToList();
		order.Insert(index, palette.Grid.Columns[name]);
		palette.SetDisplayOrder(order);
	}

	/// <summary>
	/// Finds the button by its control name, so a renamed button makes the cast fail.
	/// </summary>
	static void Click(Form dialog, string button) => ((Button)dialog.Controls[button]).PerformClick();

	[Fact]
	public void CustomizeAppliesOrderAndVisibility()
	{
		// Transparency is hidden before the dialog opens, so its item must start unchecked.
		LayerManagerControl palette = Palette("TILEMODE 1", "PSTYLEMODE 0");
		palette.Grid.Columns["Transparency"].Visible = false;
		Host.Answer(dialog =>
		{
			ListView list = ((CustomizeColumnsDialog)dialog).LayerColumnListView;
			// The list must hold every grid column except FillColumn, in collection order and by
			// header text; the item positions used below depend on this order.
			Assert.Equal(palette.Grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Name != "FillColumn").Select(c => c.HeaderText),
				list.Items.Cast<ListViewItem>().Select(i => i.Text));
			Assert.False(list.Items[8].Checked);		// Transparency
			list.Items[1].Checked = false;			// Name: always shown
			list.Items[9].Checked = false;			// Plot Style
			list.Items[4].Selected = true;			// Lock up above Freeze and On
			Click(dialog, "Button_MoveUp");
			Click(dialog, "Button_MoveUp");
			return DialogResult.OK;
		});
		// After OK, Name stays shown although unchecked, Transparency and PlotStyleName are gone,
		// Lock sits two places higher, ahead of On and Freeze, and FillColumn stays last.
		palette.CustomizeColumns();
		Assert.Equal(new[] { "IsUsed", "Name", "IsLocked", "IsOn", "IsFrozen", "Color", "LinetypeName", "LineWeight", "IsPlottable", "Description", "FillColumn" },
			Shown(palette));
	}

	[Fact]
	public void MoveUpAndDownKeepSelectedBlocksAtTheEnds()
	{
		// The dialog is shown empty here, so four plain items are added. With A and C selected,
		// Move Up leaves A at the top and lifts C over B. Then B and D are selected: they form a
		// block at the bottom, so Move Down changes nothing.
		Host.Answer(dialog =>
		{
			ListView list = ((CustomizeColumnsDialog)dialog).LayerColumnListView;
			string[] names = { "A", "B", "C", "D" };
			list.Items.AddRange(names.Select(n => new CustomizeColumnsItem(n, n, true)).ToArray());
			list.Items[0].Selected = list.Items[2].Selected = true;
			Click(dialog, "Button_MoveUp");
			Assert.Equal("A C B D", string.Join(" ", list.Items.Cast<ListViewItem>().Select(i => i.Text)));
			list.Items[0].Selected = list.Items[1].Selected = false;
			list.Items[3].Selected = list.Items[2].Selected = true;
			Click(dialog, "Button_MoveDown");
			Assert.Equal("A C B D", string.Join(" ", list.Items.Cast<ListViewItem>().Select(i => i.Text)));
			return DialogResult.Cancel;
		});
		new CustomizeColumnsDialog().ShowDialog();
	}

	[Fact]
	public void PlotStyleColumnsAreFixedWithColorDependentPlotStyles()
	{
		// With PSTYLEMODE 1, both plot-style items report Disable as true, checked or not. Items
		// built after PSTYLEMODE 0 no longer do.
		Palette("PSTYLEMODE 1");
		Assert.True(new CustomizeColumnsItem("PlotStyleName", "", true).Disable());
		Assert.True(new CustomizeColumnsItem("ViewportPlotStyleName", "", false).Disable());
		Host.Run("PSTYLEMODE 0");
		Assert.False(new CustomizeColumnsItem("PlotStyleName", "", true).Disable());
	}

	[Fact]
	public void AHeaderSortsTheLayersAfterTheFilterRows()
	{
		// The filter rows Walls and doors and Unused stay first whatever the sort, and only the
		// layers after them follow the header. Rerunning LAYERPALETTE keeps the descending Name
		// sort, with Windows still third.
		LayerManagerControl palette = Palette();
		palette.Grid.Sort(palette.Grid.Columns["Name"], ListSortDirection.Descending);
		Assert.Equal(new[] { "Walls and doors", "Unused", "Windows", "Walls", "Viewports" }, Host.Names(palette).Take(5));
		Assert.Equal(SortOrder.Descending, palette.Grid.Columns["Name"].HeaderCell.SortGlyphDirection);
		Host.Run("LAYERPALETTE");
		Assert.Equal("Windows", Host.Names(palette)[2]);
		palette.Grid.Sort(palette.Grid.Columns["Color"], ListSortDirection.Ascending);
		Assert.Equal("Walls", Host.Names(palette)[2]);		// red: 1
		palette.Grid.Sort(palette.Grid.Columns["Transparency"], ListSortDirection.Descending);
		Assert.Equal(new[] { "Walls and doors", "Unused", "Hatch", "Centerlines", "Text" }, Host.Names(palette).Take(5));
	}

	[Fact]
	public void LayoutAndSelectionSurviveARefreshAndARestart()
	{
		// Columns are moved, hidden and widened and two rows are selected in viewport 2. Switching
		// to viewport 3 must keep both the layout and the selection. Viewport columns other than
		// the Default ones are left out of the comparison.
		LayerManagerControl palette = Palette("TILEMODE 0", "CVPORT 2");
		Move(palette, "Color", 2);
		palette.Grid.Columns["IsLocked"].Visible = false;
		palette.Grid.Columns["Description"].Width = 150;
		foreach (DataGridViewRow row in palette.Grid.Rows)
			row.Selected = new[] { "Doors", "Hatch" }.Contains(Host.Names(palette)[row.Index]);
		string[] shown = Shown(palette);
		Host.Run("CVPORT 3");
		Application.DoEvents();
		Assert.Equal(shown.Where(n => !n.StartsWith("ViewportV") || n.EndsWith("Default")), Shown(palette).Where(n => !n.StartsWith("ViewportV") || n.EndsWith("Default")));
		Assert.Equal(new[] { "Doors", "Hatch" }, palette.SelectedLayers.Select(l => (string)l.Name));

		// Changes made after LAYERCLOSE do not survive reopening: LAYERPALETTE brings back the
		// layout held at close.
		Host.Run("CVPORT 2", "LAYERCLOSE");
		palette.Grid.Columns["IsLocked"].Visible = true;
		Move(palette, "Color", 5);
		Host.Run("LAYERPALETTE");
		Assert.Equal(shown, Shown(palette));

		Host.Answer(dialog =>		// hide VP Freeze: it stays hidden through model space and the profile
		{
			((CustomizeColumnsDialog)dialog).LayerColumnListView.Items.Cast<CustomizeColumnsItem>().Single(i => i.columnName == "ViewportVisibilityCurrent").Checked = false;
			return DialogResult.OK;
		});
		palette.CustomizeColumns();
		shown = Shown(palette);
		// Model space drops the viewport columns. Back in a layout, the customized set returns
		// without VP Freeze, and Description keeps its 150 width.
		Host.Run("TILEMODE 1", "LAYERCLOSE", "LAYERPALETTE");
		Assert.DoesNotContain("ViewportColor", Shown(palette));
		Host.Run("TILEMODE 0", "LAYERCLOSE", "LAYERPALETTE");
		Assert.Equal(shown, Shown(palette));
		Assert.DoesNotContain("ViewportVisibilityCurrent", shown);
		Assert.Equal(150, palette.Grid.Columns["Description"].Width);
	}

	[Fact]
	public void RestoringColumnsDoesNotFreezeAHiddenColumn()
	{
		// A bare grid checks the Restoration rule directly. A column saved while frozen but hidden
		// is not frozen again on restore, while a visible frozen column is.
		var grid = new DataGridView();
		foreach (string name in new[] { "A", "B", "C" })
			grid.Columns.Add(name, name);
		grid.Columns["A"].Frozen = true;
		grid.Columns["A"].Visible = false;
		var r = new Restoration();
		r.SaveColumns(grid.Columns);
		grid.Columns["A"].Frozen = false;
		r.RestoreColumns(grid.Columns);
		Assert.False(grid.Columns["A"].Frozen);
		grid.Columns["A"].Visible = true;
		grid.Columns["A"].Frozen = true;
		r = new Restoration();
		r.SaveColumns(grid.Columns);
		grid.Columns["A"].Frozen = false;
		r.RestoreColumns(grid.Columns);
		Assert.True(grid.Columns["A"].Frozen);
	}
}
