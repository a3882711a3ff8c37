/*
 * Tests the layer commands through the host: LAYER opening the modal dialog over the main window,
 * +LAYER prompting for a filter, the palette reopening at start, CLEANSCREENSTATE hiding and
 * restoring it, registry-listed extensions loaded once, and help topics reaching the output. The
 * assembly attribute names Extension as this assembly's extension application. Its static counter
 * lets a test see how often Initialize ran.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.LayerManager;
using Autodesk.AutoCAD.Runtime;
using Xunit;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

[assembly: ExtensionApplication(typeof(CommandTests.Extension))]

public class CommandTests
{
	public class Extension : IExtensionApplication
	{
		/// <summary>
		/// Counts across all tests in the process, so a test compares against the value read before
		/// its command, never against zero.
		/// </summary>
		public static int Initialized;
		public void Initialize() { Initialized++; }
		public void Terminate() { }
	}

	[Fact]
	public void LayerWithLayerDlgMode0OpensTheModalDialogOverTheMainWindow()
	{
		Host.Start();
		string[] names = null;
		Host.Answer(form =>
		{
			// The dialog's owner must be the form behind the main window's handle.
			Assert.Same(Control.FromHandle(AcadApp.MainWindow.Handle), form.Owner);
			names = Host.Names(((MainForm)form).LayerManagerControl);
			return DialogResult.Cancel;
		});
		Host.Run("LAYERDLGMODE 0", "LAYER");
		Assert.Contains("Walls", names);
		Assert.Contains("Hatch", names);
	}

	[Fact]
	public void PlusLayerOpensThePaletteOnTheFilterNamedAndRefusesAnUnknownOne()
	{
		Host.Start();
		// Host.Type supplies the answer the next +LAYER prompt reads. Lower-case unused still
		// selects the Unused filter, an empty answer takes the default All, and an unknown name
		// leaves the palette closed after LAYERCLOSE.
		Host.Type("unused");
		string output = Host.Run("LAYERCLOSE", "+LAYER");
		Assert.Contains("Enter a layer filter name [All/Walls and doors/Unused] <All>: ", output);
		Assert.True(Host.PaletteSet.Visible);
		Assert.Equal("Unused", Host.Palette.LayerViewManager.CurrentFilterProxy.Name);
		Assert.DoesNotContain("Walls", Host.Names(Host.Palette));

		Host.Type("");
		Host.Run("+LAYER");
		Assert.Equal("All", Host.Palette.LayerViewManager.CurrentFilterProxy.Name);

		Host.Type("Roofs");
		output = Host.Run("LAYERCLOSE", "+LAYER");
		Assert.Contains("Invalid filter name.", output);
		Assert.False(Host.PaletteSet.Visible);
	}

	static string RunHost(string profile, string input)
	{
		// Runs the host as its own process on the sample drawing, with the profile file passed in
		// ACAD_PROFILE.
		var start = new System.Diagnostics.ProcessStartInfo("mono", "AcadHost.exe sample.dwg.txt")
		{
			WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false,
			RedirectStandardInput = true, RedirectStandardOutput = true
		};
		start.EnvironmentVariables["ACAD_PROFILE"] = profile;
		using (var host = System.Diagnostics.Process.Start(start))
		{
			host.StandardInput.Write(input);
			// Closing standard input ends the host's input, and its timer then runs QUIT. This is
			// why the expected output ends with QUIT even when none was written.
			host.StandardInput.Close();
			string output = host.StandardOutput.ReadToEnd();
			host.WaitForExit();
			return output;
		}
	}

	[Fact]
	public void ThePaletteReopensAtStartWhenItWasOpenAtQuit()
	{
		string profile = System.IO.Path.GetTempFileName();
		// The first run quits with the palette open, so the second starts by running a layer line
		// and reads LAYERMANAGERSTATE as 1. That run closed the palette, so the third runs no
		// layer line.
		RunHost(profile, "LAYERPALETTE\nQUIT\n");
		Assert.Equal("Command: layer\nCommand: LAYERMANAGERSTATE\nLAYERMANAGERSTATE = 1\nCommand: LAYERCLOSE\nCommand: QUIT\n",
			RunHost(profile, "LAYERMANAGERSTATE\nLAYERCLOSE\n").Replace("\r", ""));
		Assert.DoesNotContain("Command: layer", RunHost(profile, "QUIT\n"));
	}

	[Fact]
	public void CleanScreenHidesThePaletteAndBringsItBack()
	{
		Host.Start();
		Host.Run("LAYERPALETTE", "CLEANSCREENSTATE 1");
		Assert.False(Host.PaletteSet.Visible);
		Host.Run("CLEANSCREENSTATE 0");
		Assert.True(Host.PaletteSet.Visible);
	}

	[Fact]
	public void TheFirstLayerCommandLoadsTheExtensionsNamedInTheRegistry()
	{
		Host.Start();
		// Adds a test entry to the extension list the plug-in reads. The first-invoke flag is
		// reset by reflection, so the next layer command counts as the first. Two palette commands
		// must initialize the extension exactly once. The key is deleted before the assert, so a
		// failure leaves no entry behind.
		string key = @"Software\Autodesk\AutoCAD\R25.0\ACAD-8101:409\Applications\AcLayer\Extensions";
		using (var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key))
			k.SetValue("Test", typeof(Extension).Assembly.Location);
		typeof(Commands).GetField("firstInvoke_", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
		int before = Extension.Initialized;
		Host.Run("LAYERPALETTE", "LAYERPALETTE");
		Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(key);
		Assert.Equal(before + 1, Extension.Initialized);
	}

	[Fact]
	public void HelpReachesTheHelpProviderWithItsTopic()
	{
		Host.Start();
		Host.Run("LAYERPALETTE");
		// Console output is captured during both help requests and restored before the assert. The
		// grid asks for LayerList in acad.chm, and the dialog's Help button asks for its topic
		// with an empty file part.
		var console = Console.Out;
		var output = new System.IO.StringWriter();
		Console.SetOut(output);
		typeof(Control).GetMethod("OnHelpRequested", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(Host.Palette.Grid, new object[] { new HelpEventArgs(Point.Empty) });
		Host.Answer(dialog => { ((Button)dialog.Controls["Button_Help"]).PerformClick(); return DialogResult.Cancel; });
		Host.Palette.CustomizeColumns();
		Console.SetOut(console);
		Assert.Equal("Help: acad.chm LayerList\nHelp:  CustomizeLayerColumnsDialog\n", output.ToString().Replace("\r", ""));
	}
}
