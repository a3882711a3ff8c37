using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.LayerManager;
using Xunit;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the plug-in as a user does: the host program, the sample drawing, typed commands.</summary>
static class Host
{
	static bool bLoaded_;

	// A fresh sample drawing and profile; the plug-in loads once (as AutoCAD loads it once)
	public static void Start(string drawing = "sample.dwg.txt")
	{
		// A new temporary profile per start keeps palette state saved by earlier tests out of this
		// one.
		Environment.SetEnvironmentVariable("ACAD_PROFILE", Path.GetTempFileName());
		// The palette object outlives each test, so its quick filter, sort, column visibility and
		// order, and tree selection are reset.
		if (null != PaletteSet)
		{
			Palette.ClearQuickFilter();
			Palette.LayerViewManager.SortProperty = null;
			foreach (DataGridViewColumn column in Palette.Grid.Columns)
				column.Visible = true;
			Palette.SetDisplayOrder(Palette.Grid.Columns.Cast<DataGridViewColumn>().ToList());
			Palette.Tree.SelectedNode = Palette.Tree.Nodes[0];
		}
		// Each start sets TILEMODE, LAYERDLGMODE and PSTYLEMODE to 1 and CVPORT to 2; tests change
		// them through setup lines.
		foreach (var v in new[] { "TILEMODE", "LAYERDLGMODE", "PSTYLEMODE" })
			AcadApp.SetSystemVariable(v, 1);
		AcadApp.SetSystemVariable("CVPORT", 2);
		AcadHost.Program.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, drawing));
		if (!bLoaded_)
			AcadHost.Program.LoadPlugIn();
		bLoaded_ = true;
		// Each test starts with CommandLine.Pending empty.
		CommandLine.Pending.Clear();
	}

	// Types the lines; returns what the command line printed
	public static string Run(params string[] lines)
	{
		TextWriter old = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try
		{
			foreach (string line in lines)
				AcadHost.Program.Execute(line);
			// Messages are pumped and an empty line is executed before Console.Out is restored, so
			// what they print is still captured.
			System.Windows.Forms.Application.DoEvents();
			AcadHost.Program.Execute("");
		}
		finally
		{
			Console.SetOut(old);
		}
		return output.ToString();
	}

	// A mouse click on the named layer's cell, as the grid receives it; returns what was piped
	public static string Click(string layer, string column, int clicks = 1)
	{
		LayerGrid grid = Palette.Grid;
		int row = Array.IndexOf(Names(Palette), layer);
		// The column is scrolled into view because GetCellDisplayRectangle returns an empty
		// rectangle for cells that are not displayed.
		grid.FirstDisplayedScrollingColumnIndex = grid.Columns[column].Index;
		System.Windows.Forms.Application.DoEvents();
		Rectangle cell = grid.GetCellDisplayRectangle(grid.Columns[column].Index, row, false);
		// Clicks at the cell's centre.
		var e = new MouseEventArgs(MouseButtons.Left, clicks, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0);
		return Do(() =>
		{
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { e });
			typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { e });
		});
	}

	// Runs the action as part of a command; returns what the command line printed
	public static string Do(Action action)
	{
		TextWriter old = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try
		{
			action();
			AcadHost.Program.Execute("");
		}
		finally
		{
			Console.SetOut(old);
		}
		// Strips prompts and carriage returns, so tests compare only the piped lines.
		return output.ToString().Replace("Command: \n", "").Replace("Command: ", "").Replace("\r", "");
	}

	// The answer to the next prompt
	public static void Type(string line) { CommandLine.Typed.Add(line); }

	static object Field(string name) =>
		typeof(PaletteHost).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

	public static LayerManagerControl Palette => (LayerManagerControl)Field("layerManager_");
	public static PaletteHost PaletteSet => (PaletteHost)Field("host_");

	public static string[] Names(LayerManagerControl control) =>
		control.Grid.Rows.Cast<DataGridViewRow>().Select(r => (string)((AbstractRecord)r.DataBoundItem).Name).ToArray();

	public static AbstractRecord Row(LayerManagerControl control, string name) =>
		control.Grid.Rows.Cast<DataGridViewRow>().Select(r => (AbstractRecord)r.DataBoundItem).First(r => (string)r.Name == name);

	// Acts on the next modal dialog once it shows, then closes it with its DialogResult
	public static void Answer(Func<Form, DialogResult> action)
	{
		// ShowDialog blocks the caller, so a timer polls every 50 ms; its ticks run inside the
		// modal message loop.
		var timer = new Timer { Interval = 50 };
		timer.Tick += (s, e) =>
		{
			// Takes the last open modal form, which is the most recently shown dialog.
			Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
			if (null == form)
				return;
			// Stopping first means one Answer handles only one dialog.
			timer.Stop();
			// Setting DialogResult on a modal form closes it.
			form.DialogResult = action(form);
		};
		timer.Start();
	}
}
