/*
 * Tests editing in the palette grid: toggles, dialog-backed columns, renaming, new, delete and
 * set-current layers, status values and viewport overrides. Host.Click and Host.Do return the
 * output an action printed, so each test checks the -LAYER, -VPLAYER or -PURGE line sent. An empty
 * string means the action sent nothing. Palette sets the given variables before opening the
 * palette.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.LayerManager;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;
using static Autodesk.AutoCAD.LayerManager.AbstractRecord.StatusType;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

public class GridTests
{
	static void Palette(params string[] setup)
	{
		Host.Start();
		Host.Run(setup.Concat(new[] { "LAYERPALETTE" }).ToArray());
	}

	[Fact]
	public void AClickTogglesOnFreezeLockPlotAndNewVpFreeze()
	{
		Palette("TILEMODE 0", "CVPORT 1");
		// Each click flips the current value: Walls turns off and freezes, Dimensions starts
		// locked and is unlocked, and Centerlines starts not plotting. The row then holds the new
		// values.
		Assert.Contains("-LAYER OFF \"Walls\"", Host.Click("Walls", "IsOn"));
		Assert.Contains("-LAYER FREEZE \"Walls\"", Host.Click("Walls", "IsFrozen"));
		Assert.Contains("-LAYER UNLOCK \"Dimensions\"", Host.Click("Dimensions", "IsLocked"));
		Assert.Contains("-LAYER PLOT PLOT \"Centerlines\"", Host.Click("Centerlines", "IsPlottable"));
		Assert.Contains("-VPLAYER VPVISDFLT \"Walls\" FROZEN", Host.Click("Walls", "ViewportVisibilityDefault"));
		AbstractRecord walls = Host.Row(Host.Palette, "Walls");
		Assert.Equal(new object[] { false, true, true }, new[] { walls.IsOn, walls.IsFrozen, walls.ViewportVisibilityDefault });
		Assert.Equal("", Host.Click("Walls", "IsUsed"));		// status is read-only
	}

	[Fact]
	public void ASecondClickOnAStatusCellBeginsNoEdit()
	{
		Palette();
		// Two quick clicks on the read-only status cell must not leave the cell in edit mode.
		Host.Click("Doors", "IsUsed");
		Host.Click("Doors", "IsUsed");
		Assert.False(Host.Palette.Grid.IsCurrentCellInEditMode);
	}

	[Fact]
	public void DialogColumnsTakeTheChosenValue()
	{
		// Each edit answers the next dialog through its single combo box. 0.35 mm is sent as 0.35,
		// and an R,G,B value adds TRUECOLOR. A cancelled dialog sends nothing.
		Palette("PSTYLEMODE 0");
		(string column, string input, string line)[] edits = {
			("Color", "5", "-LAYER COLOR 5 \"Walls\""), ("LinetypeName", "HIDDEN", "-LAYER LTYPE \"HIDDEN\" \"Walls\""),
			("LineWeight", "0.35 mm", "-LAYER LWEIGHT 0.35 \"Walls\""), ("Transparency", "30", "-LAYER TRANSPARENCY 30 \"Walls\""),
			("PlotStyleName", "Screening 50%", "-LAYER PSTYLE \"Screening 50%\" \"Walls\""),
			("Color", "255,128,0", "-LAYER COLOR TRUECOLOR 255,128,0 \"Walls\"") };
		foreach (var edit in edits)
		{
			Host.Answer(dialog => { dialog.Controls.OfType<ComboBox>().Single().Text = edit.input; return DialogResult.OK; });
			Assert.Contains(edit.line, Host.Click("Walls", edit.column));
		}
		Assert.Equal("HIDDEN", Host.Row(Host.Palette, "Walls").LinetypeName);
		Host.Answer(dialog => DialogResult.Cancel);
		Assert.DoesNotContain("-LAYER", Host.Click("Walls", "Color"));
	}

	[Fact]
	public void PlotStyleIsFixedWithColorDependentPlotStyles()
	{
		Palette("PSTYLEMODE 1");
		// With color-dependent plot styles, the plot style cell ignores the click.
		Assert.Equal("", Host.Click("Walls", "PlotStyleName"));
	}

	[Fact]
	public void ASlowSecondClickOrF2RenamesTheLayer()
	{
		Palette();
		// Two quick clicks don't edit; the slow-click rename starts only after a delay, so
		// messages are pumped for one second.
		Host.Click("Doors", "Name");
		Host.Click("Doors", "Name");
		Assert.False(Host.Palette.Grid.IsCurrentCellInEditMode);
		DateTime end = DateTime.Now.AddSeconds(1);
		while (DateTime.Now < end)
			Application.DoEvents();
		Assert.True(Host.Palette.Grid.IsCurrentCellInEditMode);
		Assert.Equal("-LAYER RENAME \"Doors\" \"Portals\"\n", Host.Do(() =>
		{
			Host.Palette.Grid.EditingControl.Text = "Portals";
			((TextBox)Host.Palette.Grid.EditingControl).Modified = true;
			Host.Palette.Grid.EndEdit();
		}));

		// F2 begins the edit again. CancelEdit then EndEdit leave the name unchanged.
		typeof(DataGridView).GetMethod("ProcessDataGridViewKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.Invoke(Host.Palette.Grid, new object[] { new KeyEventArgs(Keys.F2) });
		Assert.True(Host.Palette.Grid.IsCurrentCellInEditMode);
		Host.Palette.Grid.CancelEdit();
		Host.Palette.Grid.EndEdit();
	}

	[Fact]
	public void NewLayersAreNamedUniquelyAndReadyToRename()
	{
		Palette("TILEMODE 0", "CVPORT 2");
		// New names count up from Layer1. The true argument also freezes the layer in all
		// viewports, so in viewport 2 it shows as frozen.
		Assert.Equal("-LAYER NEW \"Layer1\"\n", Host.Do(() => Host.Palette.NewLayer(false)));
		Assert.True(Host.Palette.Grid.IsCurrentCellInEditMode);
		Host.Palette.Grid.EndEdit();
		Assert.Equal("-LAYER NEW \"Layer2\"\n-VPLAYER FREEZE \"Layer2\" ALL\n", Host.Do(() => Host.Palette.NewLayer(true)));
		Host.Palette.Grid.EndEdit();
		Assert.Equal(true, Host.Row(Host.Palette, "Layer2").ViewportVisibilityCurrent);
		Assert.Equal(kNull, Host.Row(Host.Palette, "Layer1").IsUsed);
	}

	static void Select(params string[] names)
	{
		Host.Palette.Grid.ClearSelection();
		foreach (DataGridViewRow row in Host.Palette.Grid.Rows)
			row.Selected = names.Contains((string)((AbstractRecord)row.DataBoundItem).Name);
	}

	[Fact]
	public void DeleteRefusesLayer0DefpointsTheCurrentAndUsedLayers()
	{
		Palette();
		// Layer 0, Defpoints, the current Walls and the used Doors each get a refusal. Only Hidden
		// is purged, and the four stay in the grid.
		Select("0", "Defpoints", "Walls", "Doors", "Hidden");
		string output = Host.Do(() => Host.Palette.DeleteLayers());
		foreach (string name in new[] { "0", "Defpoints", "Walls", "Doors" })
			Assert.Contains("Layer " + name + " was not deleted", output);
		Assert.Contains("-PURGE LAYERS \"Hidden\" NO", output);
		Assert.Equal(new[] { "0", "Defpoints", "Walls", "Doors" }, Host.Names(Host.Palette).Intersect(new[] { "0", "Defpoints", "Walls", "Doors", "Hidden" }));
	}

	[Fact]
	public void SetCurrentMovesTheCurrentStatus()
	{
		Palette();
		Select("Doors");
		// SetCurrent is enabled for one selected layer and disabled for two.
		Assert.Contains(Host.Palette.ToolStrip.Items["SetCurrent"], Host.Palette.ToolStrip.Items.Cast<ToolStripItem>().Where(i => i.Enabled));
		Assert.Equal("-LAYER SET \"Doors\"\n", Host.Do(() => Host.Palette.ToolStrip.Items["SetCurrent"].PerformClick()));
		Assert.Equal(kCurrent, Host.Row(Host.Palette, "Doors").IsUsed);
		Assert.Equal(kGenericOvrUsed, Host.Row(Host.Palette, "Walls").IsUsed);
		Select("Doors", "Walls");
		Assert.False(Host.Palette.ToolStrip.Items["SetCurrent"].Enabled);
	}

	[Fact]
	public void StatusFollowsTheStatusRules()
	{
		// The drawing is read directly so an erased layer can be added before it becomes the
		// active document. Model space shows current, used, unused, xref-override,
		// generic-override and erased statuses. Viewport 2 shows the VP statuses for Walls and
		// Furniture.
		var db = Database.Read(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.dwg.txt"));
		db.LayerTable.Add(new LayerTableRecord { Name = "Gone", IsErased = true });
		AcadApp.DocumentManager.MdiActiveDocument = new Autodesk.AutoCAD.ApplicationServices.Document(db);
		Host.Run("TILEMODE 1", "LAYERPALETTE");
		Assert.Equal(new object[] { kCurrent, kUsed, kNull, kXrefOvrUsed, kGenericOvrUsed, kErased },
			new[] { "Walls", "Doors", "Hidden", "Site|Trees", "Furniture", "Gone" }.Select(n => Host.Row(Host.Palette, n).IsUsed));
		Host.Run("TILEMODE 0", "CVPORT 2");
		Assert.Equal(new object[] { kVPCurrent, kVPUsed, kUsed }, new[] { "Walls", "Furniture", "Doors" }.Select(n => Host.Row(Host.Palette, n).IsUsed));
	}

	[Fact]
	public void ViewportColumnsShowAndEditTheOverridesInALayoutViewport()
	{
		Palette("TILEMODE 1");
		// In model space, ViewportColor is hidden and its value is DBNull. In viewport 2, the
		// column shows, and Walls reads blue, 0.35 mm, not frozen there, while Furniture is
		// frozen.
		Assert.False(Host.Palette.Grid.Columns["ViewportColor"].Visible);
		Assert.Equal(DBNull.Value, Host.Row(Host.Palette, "Walls").ViewportColor);
		Host.Run("TILEMODE 0", "CVPORT 2");
		Application.DoEvents();
		Assert.True(Host.Palette.Grid.Columns["ViewportColor"].Visible);
		AbstractRecord walls = Host.Row(Host.Palette, "Walls");
		Assert.Equal(new object[] { "blue", LineWeight.LineWeight035, false, true }, new object[] { walls.ViewportColor.ToString(),
			walls.ViewportLineWeight, walls.ViewportVisibilityCurrent, Host.Row(Host.Palette, "Furniture").ViewportVisibilityCurrent });
		Assert.Contains("-VPLAYER FREEZE \"Walls\" CURRENT", Host.Click("Walls", "ViewportVisibilityCurrent"));
		Host.Answer(dialog => { dialog.Controls.OfType<ComboBox>().Single().Text = "3"; return DialogResult.OK; });
		Assert.Contains("-VPLAYER COLOR 3 \"Walls\" CURRENT", Host.Click("Walls", "ViewportColor"));
	}

	[Fact]
	public void TriStateCyclesFromAnyToOffToOn()
	{
		// Starting from DBNull, each edit moves the value to the next state: first false, then
		// true.
		var editor = new TriStatePropertyEditor();
		object value = DBNull.Value;
		editor.Edit(null, ref value);
		Assert.Equal(false, value);
		editor.Edit(null, ref value);
		Assert.Equal(true, value);
	}
}
