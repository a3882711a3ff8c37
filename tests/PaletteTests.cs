/*
 * Tests the palette commands end to end: each test starts a fresh sample drawing and types
 * commands through Host.Run. It then checks the palette's visibility, LAYERMANAGERSTATE (1 while
 * shown, 0 after LAYERCLOSE), the filter tree and the grid rows bound to AbstractRecord. Together
 * the tests show the grid filled from the layer table, refilled by a repeated LAYERPALETTE,
 * cleared of its quick filter on close, and opened by LAYER when LAYERDLGMODE is 1.
 */
using System.Linq;
using Autodesk.AutoCAD.LayerManager;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

public class PaletteTests
{
	[Fact]
	public void LayerPaletteListsTheDrawingsLayersAndFilters()
	{
		Host.Start();
		Host.Run("LAYERPALETTE");
		LayerManagerControl palette = Host.Palette;
		Assert.True(Host.PaletteSet.Visible);
		Assert.Equal(1, (short)AcadApp.GetSystemVariable("LAYERMANAGERSTATE"));
		// The root node is All, and its children are the drawing's two filters in order.
		Assert.Equal(new[] { "All", "Walls and doors", "Unused" }, new[] { palette.Tree.Nodes[0].Text }
			.Concat(palette.Tree.Nodes[0].Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text)));
		Assert.Equal(13 + 2, palette.Grid.RowCount);		// two filter rows, then every layer
		AbstractRecord walls = Host.Row(palette, "Walls");
		// Walls is the sample's current layer, so its status reads kCurrent rather than a plain
		// used state.
		Assert.Equal(AbstractRecord.StatusType.kCurrent, walls.IsUsed);
		Assert.Equal("red", walls.Color.ToString());
		Assert.Equal(LineWeight.LineWeight050, walls.LineWeight);
		Assert.Equal("Outer and inner walls", walls.Description);
		AbstractRecord furniture = Host.Row(palette, "Furniture");
		Assert.Equal(false, furniture.IsOn);
		Assert.Equal(true, Host.Row(palette, "Hidden").IsFrozen);
		Assert.Equal(true, Host.Row(palette, "Dimensions").IsLocked);
		Assert.Equal("DASHED", Host.Row(palette, "Doors").LinetypeName);
		// Transparency is compared as the string "60", not as a number.
		Assert.Equal("60", Host.Row(palette, "Hatch").Transparency);
		Assert.Equal("Screening 50%", Host.Row(palette, "Hatch").PlotStyleName);
		Assert.Equal(false, Host.Row(palette, "Centerlines").IsPlottable);
	}

	[Fact]
	public void LayerPaletteAgainRefreshesFromTheDrawing()
	{
		Host.Start();
		Host.Run("LAYERPALETTE");
		var db = AcadApp.DocumentManager.MdiActiveDocument.Database;
		// The layer goes straight into the database with no command, so seeing it in the grid
		// shows the second LAYERPALETTE reread the layer table.
		db.LayerTable.Add(new LayerTableRecord { Name = "Roof" });
		Host.Run("LAYERPALETTE");
		Assert.True(Host.PaletteSet.Visible);
		Assert.Contains("Roof", Host.Names(Host.Palette));
	}

	[Fact]
	public void LayerCloseHidesThePaletteAndClearsTheQuickFilter()
	{
		Host.Start();
		Host.Run("LAYERPALETTE");
		// Typing "W" sets a quick filter; the last assertion shows LAYERCLOSE emptied it.
		Host.Palette.SearchBox.Text = "W";
		Host.Run("LAYERCLOSE");
		Assert.False(Host.PaletteSet.Visible);
		Assert.Equal(0, (short)AcadApp.GetSystemVariable("LAYERMANAGERSTATE"));
		Assert.Equal("", Host.Palette.SearchBox.Text);
	}

	[Fact]
	public void LayerOpensThePaletteWithLayerDlgMode1()
	{
		Host.Start();
		// LAYERCLOSE hides the palette first, so the visibility assertion shows LAYER reopened it.
		Host.Run("LAYERCLOSE", "LAYERDLGMODE 1", "LAYER");
		Assert.True(Host.PaletteSet.Visible);
		Assert.Equal(1, (short)AcadApp.GetSystemVariable("LAYERMANAGERSTATE"));
	}
}
