/*
 * Tests the palette's filters. Selecting a tree node lists that filter's layers, and
 * double-clicking a filter row selects its node. Nested filters narrow their parent, and renaming
 * a filter row renames the stored filter. Also covered: wildcards in the search box, the filter
 * dialog's expression, the current filter kept at quit, and deleting excess filters. Node searches
 * only the direct children of the root tree node.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.LayerManager;
using Xunit;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

public class FilterTests
{
	static LayerManagerControl Palette()
	{
		Host.Start();
		Host.Run("LAYERPALETTE");
		return Host.Palette;
	}

	static TreeNode Node(LayerManagerControl palette, string name) =>
		palette.Tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == name);

	[Fact]
	public void SelectingANodeShowsItsLayersAfterItsFilterRows()
	{
		LayerManagerControl palette = Palette();
		// A filter node shows only its layers, with no filter rows. The root node puts its two
		// filter rows first.
		palette.Tree.SelectedNode = Node(palette, "Walls and doors");
		Assert.Equal(new[] { "Walls", "Doors", "Windows" }, Host.Names(palette));
		palette.Tree.SelectedNode = palette.Tree.Nodes[0];
		Assert.Equal(new[] { "Walls and doors", "Unused" }, Host.Names(palette).Take(2));

		// Cell (1,1) lies in the second row, the Unused filter row, so the double-click must move
		// the tree to the Unused node.
		typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(palette.Grid, new object[] { new DataGridViewCellEventArgs(1, 1) });
		Assert.Same(Node(palette, "Unused"), palette.Tree.SelectedNode);
		Assert.Equal(new[] { "Defpoints", "Hidden", "Centerlines", "Viewports" }, Host.Names(palette));
	}

	[Fact]
	public void NestedFiltersNarrowTheirParent()
	{
		LayerManagerControl palette = Palette();
		var db = AcadApp.DocumentManager.MdiActiveDocument.Database;
		// The lookup finds UNUSED despite the case. The child filter is added to the database
		// tree, and LAYERPALETTE reloads it; only the unused layer Hidden is also frozen.
		LayerFilter unused = LayerViewManager.FindFilterWorker("UNUSED", db.LayerFilters.Root);
		unused.NestedFilters.Add(new LayerFilter { Name = "Unused frozen", FilterExpression = "FROZEN==\"True\"", Parent = unused });
		Host.Run("LAYERPALETTE");
		palette.Tree.SelectedNode = Node(palette, "Unused").Nodes[0];
		Assert.Equal(new[] { "Hidden" }, Host.Names(palette));
	}

	[Fact]
	public void RenamingAFilterRowStoresTheTree()
	{
		LayerManagerControl palette = Palette();
		// Renaming the row must change the tree node, the database filter and the view manager's
		// lookup, which here matches lower-case spare.
		Host.Row(palette, "Unused").Name = "Spare";
		Assert.Equal("Spare", Node(palette, "Spare").Text);
		Assert.NotNull(LayerViewManager.FindFilterWorker("Spare", AcadApp.DocumentManager.MdiActiveDocument.Database.LayerFilters.Root));
		Assert.NotNull(palette.LayerViewManager.FindFilter("spare"));
		Host.Row(palette, "Spare").Name = "Walls and doors";		// taken: refused
		Host.Row(palette, "Spare").Name = "Walls and doors ";		// also with a space to trim
		Assert.Equal("Spare", Host.Row(palette, "Spare").Name);
	}

	[Fact]
	public void QuickFilterKeepsTheMatchingNames()
	{
		LayerManagerControl palette = Palette();
		// A question mark stands for one character and an asterisk for any run. Filter rows stay
		// in the list, so Skip(2) drops them before the layer names are compared.
		palette.SearchBox.Text = "d?or";
		Assert.Equal(new[] { "Walls and doors", "Unused", "Doors" }, Host.Names(palette));
		palette.SearchBox.Text = "*ine*";
		Assert.Equal(new[] { "Centerlines" }, Host.Names(palette).Skip(2));
		palette.ClearQuickFilter();
		Assert.Equal(15, palette.Grid.RowCount);
	}

	[Fact]
	public void TheFilterDialogCreatesAPropertyFilter()
	{
		LayerManagerControl palette = Palette();
		// Fills row 0: the name W* and On from the combo. SelectionChangeCommitted is raised by
		// reflection, since WinForms raises it only for user changes, not for a SelectedIndex set
		// in code. After OK, the new filter is current.
		Host.Answer(form =>
		{
			FilterGrid grid = form.Controls.OfType<FilterGrid>().Single();
			((LayerFilterDialog)form).FilterName.Text = "Lit walls";
			grid.CurrentCell = grid["Name", 0];
			grid.BeginEdit(true);
			grid.EditingControl.Text = "W*";
			grid.EndEdit();
			grid.CurrentCell = grid["IsOn", 0];
			grid.BeginEdit(true);
			var combo = (GridComboBox)grid.EditingControl;
			combo.SelectedIndex = 1;
			typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(combo, new object[] { EventArgs.Empty });
			grid.EndEdit();
			Assert.Equal("NAME==\"W*\" and ON==\"True\"", ((LayerFilterDialog)form).Expression);
			return DialogResult.OK;
		});
		palette.NewPropertyFilter();
		Assert.Equal("Lit walls", palette.LayerViewManager.CurrentFilterProxy.Name);
		Assert.Equal(new[] { "Walls", "Windows" }, Host.Names(palette));
	}

	[Fact]
	public void AFilterViewJoinsTermsWithAndRowsWithOrAndDropsEmptyRows()
	{
		// The first row's VP-unused status gives two terms, VPOVERRIDES and USED, joined with its
		// Locked term by and. The empty second row is dropped, and the third row follows after or.
		var view = new FilterView(null);
		view.Add(new FilterComponent(null) { Status = AbstractRecord.StatusType.kVPUnused, IsLocked = false });
		view.Add(new FilterComponent(null));
		view.Add(new FilterComponent(null) { Name = "A*", IsFrozen = true });
		Assert.True(view.HasEmptyRow);
		var dialog = new LayerFilterDialog(Palette().LayerViewManager, null, null, null, null, null);
		foreach (FilterComponent fc in view)
			dialog.View.Add(fc);
		Assert.Equal("VPOVERRIDES==\"True\" and USED==\"False\" and LOCKED==\"False\" or NAME==\"A*\" and FROZEN==\"True\"", dialog.Expression);
	}

	[Fact]
	public void ThePaletteReopensOnTheFilterCurrentAtQuit()
	{
		// Quit stores the current filter in the database tree. Setting Current before reopening
		// makes the palette open on that filter instead.
		LayerManagerControl palette = Palette();
		palette.Tree.SelectedNode = Node(palette, "Unused");
		AcadApp.Quit();
		LayerFilterTree tree = AcadApp.DocumentManager.MdiActiveDocument.Database.LayerFilters;
		Assert.Equal("Unused", tree.Current.Name);
		tree.Current = tree.Root.NestedFilters[0];
		Host.Run("LAYERCLOSE", "LAYERPALETTE");
		Assert.Equal("Walls and doors", palette.LayerViewManager.CurrentFilterProxy.Name);
	}

	[Fact]
	public void ExcessiveFiltersAreDeletedOnRequest()
	{
		LayerManagerControl palette = Palette();
		var doc = AcadApp.DocumentManager.MdiActiveDocument;
		// After 14 added filters, the call with true empties the root's nested list, the original
		// filters included.
		for (int i = 0; i < 14; i++)
			doc.Database.LayerFilters.Root.NestedFilters.Add(new LayerFilter { Name = "F" + i });
		palette.CheckExcessiveFilters(true, doc);
		Assert.Empty(doc.Database.LayerFilters.Root.NestedFilters);
	}
}
