/*
 * Tests the palette's row context menu. Palette starts a fresh sample drawing and may first write
 * an ISO_Vpfreeze value into the profile's Dialogs/LayerTools subsection. It then runs any setup
 * lines, opens the palette and clears the selection. Select then clicks a menu item inside
 * Host.Do, so each assertion compares the command lines that the click piped. The expected strings
 * show the setting at work: unset gives LAYER OFF, 1 gives VPLAYER FREEZE in paper space but LAYER
 * OFF with TILEMODE 1, and 2 gives LAYER LOCK.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.LayerManager;
using Xunit;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

public class IsolateTests
{
	/// <summary>
	/// Reads the private rowMenu_ field of the live Host.Palette by reflection and looks up the
	/// item by its Name key.
	/// </summary>
	static ToolStripItem MenuItem(string name) =>
		((ContextMenuStrip)typeof(LayerManagerControl).GetField("rowMenu_", BindingFlags.NonPublic | BindingFlags.Instance)
			.GetValue(Host.Palette)).Items[name];

	// Selects the layers with the row menu's own state update, then clicks the item
	static string Select(string item, params string[] names)
	{
		foreach (DataGridViewRow row in Host.Palette.Grid.Rows)
			row.Selected = names.Contains((string)((AbstractRecord)row.DataBoundItem).Name);
		// Recomputes the items' Enabled flags from the selection just set, which the following
		// assertion checks before clicking.
		Host.Palette.UpdateUI();
		Assert.True(MenuItem(item).Enabled);
		return Host.Do(() => MenuItem(item).PerformClick());
	}

	static void Palette(int? isoVpFreeze, params string[] setup)
	{
		Host.Start();
		// Host.Start has just pointed ACAD_PROFILE at a new temp file, so this write lands in that
		// run's profile only.
		if (null != isoVpFreeze)
			AcadApp.UserConfigurationManager.OpenCurrentProfile().OpenSubsection("Dialogs")
				.CreateSubsection("LayerTools").WriteProperty("ISO_Vpfreeze", isoVpFreeze);
		// Setup lines such as "TILEMODE 0" or "CLAYER Doors" run before LAYERPALETTE, so the
		// palette opens on that state.
		Host.Run(setup.Concat(new[] { "LAYERPALETTE" }).ToArray());
		Host.Palette.Grid.ClearSelection();
		Host.Palette.UpdateUI();
		Assert.False(MenuItem("IsolateLayers").Enabled);
	}

	/// <summary>
	/// The other 11 of the sample's 13 layers, quoted and comma-joined as the command line expects.
	/// </summary>
	const string Others = "\"0,Defpoints,Windows,Furniture,Dimensions,Text,Hidden,Centerlines,Hatch,Site|Trees,Viewports\"";

	[Fact]
	public void IsolateTurnsTheOtherLayersOff()
	{
		Palette(null);
		Assert.Equal("-LAYER THAW \"Walls,Doors\"\n-LAYER ON \"Walls,Doors\"\n-LAYER OFF " + Others + "\n",
			Select("IsolateLayers", "Walls", "Doors"));
		Assert.Equal(false, Host.Row(Host.Palette, "Windows").IsOn);
		Assert.Equal(true, Host.Row(Host.Palette, "Walls").IsOn);
	}

	[Fact]
	public void IsolateFreezesTheOthersInTheViewportAndSwitchesTheCurrentLayer()
	{
		Palette(1, "TILEMODE 0", "CVPORT 2", "CLAYER Doors");
		// The current layer Doors is not selected, so the expected output moves CLAYER to Windows
		// with LAYER SET before Doors is frozen with the rest.
		Assert.Equal("-LAYER THAW \"Windows\"\n-LAYER ON \"Windows\"\n-LAYER SET \"Windows\"\n-VPLAYER THAW \"Windows\" ALL\n-VPLAYER FREEZE "
			+ "\"0,Defpoints,Walls,Doors,Furniture,Dimensions,Text,Hidden,Centerlines,Hatch,Site|Trees,Viewports\" ALL\n", Select("IsolateLayers", "Windows"));
		Assert.Equal(true, Host.Row(Host.Palette, "Walls").ViewportVisibilityCurrent);
	}

	[Fact]
	public void IsolateInModelSpaceTurnsLayersOffInsteadOfFreezingThem()
	{
		Palette(1, "TILEMODE 1");
		// Only the tail is checked: with TILEMODE 1 a setting of 1 still ends in LAYER OFF.
		Assert.EndsWith("-LAYER OFF " + Others + "\n", Select("IsolateLayers", "Walls", "Doors"));
	}

	[Fact]
	public void IsolateLocksTheOtherLayers()
	{
		Palette(2);
		Assert.Equal("-LAYER THAW \"Walls,Doors\"\n-LAYER ON \"Walls,Doors\"\n-LAYER UNLOCK \"Walls,Doors\"\n-LAYER LOCK " + Others + "\n",
			Select("IsolateLayers", "Walls", "Doors"));
		Assert.Equal(true, Host.Row(Host.Palette, "Text").IsLocked);
	}

	[Fact]
	public void MergeSendsTheSelectedLayers()
	{
		Palette(null);
		// Select ignores argument order, so Windows coming before Doors reflects the plug-in's own
		// handling of the selection.
		Assert.Equal("-LAYMRG N \"Windows\" N \"Doors\" Y\n", Select("MergeLayers", "Doors", "Windows"));
	}
}
