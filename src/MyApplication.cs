using System;
using System.Windows.Forms;
using System.Resources;
using System.Globalization;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

[assembly: ExtensionApplication(typeof(Autodesk.AutoCAD.LayerManager.MyApplication))]
namespace Autodesk.AutoCAD.LayerManager
{
	public class MyApplication : IExtensionApplication
	{
		private bool bTilemode = true;
		const string sShowModeless_ = "ShowModeless";
		const string sDialogs_ = "Dialogs";
		const string sLayerManager_ = "LayerManager";

		public void Terminate()
		{
		}

		public void Initialize()
		{
			// Reference this class to enforce library load
			using (Form dummy = new Form())
			{ }

			// NOTE - Do NOT REMOVE - this call is required so the code dom tree
			//    can parse the full name space this forces the resource required
			//    to be loaded in the resulting executable.

			ResourceManager obj = new ResourceManager(
				typeof(MainForm));
			String s = obj.GetString(
				"panSplitArea_.AccessibleDescription",
				new CultureInfo(SystemObjects.DynamicLinker.ProductLcid, true)
				);

			new Internal.Utils();	// forces AutoCAD Utils dll to load.

			Autodesk.AutoCAD.ApplicationServices.Core.Application.SystemVariableChanged +=
				new SystemVariableChangedEventHandler(sysvarChanged);
			Autodesk.AutoCAD.ApplicationServices.Core.Application.QuitWillStart +=
				new EventHandler(quitWillStart);

			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			// Reopens the palette at startup only when the profile recorded it as shown at the
			// last quit; PersistenceStart(false) only reads.
			if (null != doc && PersistenceStart(false))
				doc.SendStringToExecute("layer\n", true, false, true);

			try
			{
				// TILEMODE 1 is model space; sysvarChanged keeps this flag current so
				// quitWillStart can pass it to PaletteHost.QuitWillStart.
				this.bTilemode =
					int.Parse(Application.GetSystemVariable("TILEMODE").ToString()) == 1;
			}
			catch (Runtime.Exception ex)
			{
				// Ignore - not an ACAD document
				ex.ErrorStatus.ToString();
			}
		}

		/// <summary>
		/// The flag is read from LAYERMANAGERSTATE here; PersistenceStart swallows every exception,
		/// so the palette layout below is still saved if it fails.
		/// </summary>
		private void quitWillStart(object sender, EventArgs e)
		{
			// Store persistence state for modeless palette state in the registry 
			PersistenceStart(true);
			// Store persistence for layout and view state in the database
			PaletteHost.QuitWillStart(bTilemode);
		}

		//bWrite Store or Update state
		//  GET  - return a bool true to make Modeless on startup
		private bool PersistenceStart(bool bWrite)
		{
			// Stays false on write and on any failure, so an unreadable profile never opens the
			// palette at startup.
			bool bShowModelessOnStart = false;

			try
			{
				// Section for this app
				using (IConfigurationSection s = Application.UserConfigurationManager.OpenCurrentProfile())
				{
					// Subsection for dialogs
					using (IConfigurationSection subDialogs = s.OpenSubsection(sDialogs_))
					{
						IConfigurationSection sub;
						// Subsection for layer manager
						if (subDialogs.ContainsSubsection(sLayerManager_))
							sub = subDialogs.OpenSubsection(sLayerManager_);
						else
							sub = subDialogs.CreateSubsection(sLayerManager_);

						// Store state
						if (bWrite)
						{
							bool b = false;
							{//scoped
								// LAYERMANAGERSTATE is 1 while the palette is shown (set in
								// PaletteHost.OnStateChange), so this records whether to reopen it
								// next session.
								if (int.Parse(Application.GetSystemVariable("LAYERMANAGERSTATE").ToString()) == 1)
									b = true;
							}

							sub.WriteProperty(sShowModeless_, b);
						}
						// Start modeless if necessary
						else
						{
							bShowModelessOnStart =
								(bool)sub.ReadProperty(sShowModeless_, false);
						}
					}
				}
			}
			catch (System.Exception)
			{
				// ignore
			}

			return bShowModelessOnStart;
		}

		private void sysvarChanged(
			object sender,
			SystemVariableChangedEventArgs e)
		{
			if (!e.Changed)
				return;

			switch (e.Name)
			{
				case "CLEANSCREENSTATE":
					PaletteHost.SendCleanScreen();
					break;

				case "TILEMODE":
					this.bTilemode = int.Parse(Application.GetSystemVariable("TILEMODE").ToString()) == 1;
					break;
			}
		}
	}
}
