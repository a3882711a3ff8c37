using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using DialogResult = System.Windows.Forms.DialogResult;
using Exception = System.Exception;

namespace Autodesk.AutoCAD.LayerManager
{
	/************************************************************ 
	//PaletteHost class - responsible for containing the control and
	//passing requests from the layer manager control back to the 
	//application
	*************************************************************/

	public class PaletteHost : PaletteSet, Autodesk.AutoCAD.LayerManager.ILayerManagerControlHost
	{
		public static event EventHandler FirstRunESW;
		public static event EventHandler ThemeModifiedESW;

		private Internal.Forms.HelpProvider helpProvider_;

		private static LayerManagerControl layerManager_;	// The layer manager account page.
		private static PaletteHost host_ = null;
		private static bool bVisibleBeforeCleanScreenOn = false;

		/// <summary>
		/// Sizes are device-independent; the 650x350 default stays above the 325x300 minimum.
		/// </summary>
		private const int setMinWidth = 325;
		private const int setMinHeight = 300;
		private const int DefaultWidth = 650;
		private const int DefaultHeight = 350;
		private const int DefaultLocXOffset = 17;
		private const int DefaultLocYOffset = 50;
		private const string MODELESS_PREFS = "ModelessPrefs";

		public LayerManagerControl LayerManagerControl { get { return layerManager_; } }

		// Manipulate hosting palette visibility
		//
		internal static void RunESW(LayerFilter filter)
		{
			// May construct the palette, so layerManager_ is assigned before the filter below is
			// applied.
			PaletteHost.ShowModeless(true);
			// Apply specified filter
			if (null != filter)
				layerManager_.LayerViewManager.CurrentFilterProxy = layerManager_.LayerViewManager.FindFilter(filter.Name);
		}

		internal static void LayerClose()
		{
			PaletteHost.ShowModeless(false);
			// Set directly as well, so the state is reset even when ShowModeless returns early
			// because no palette exists.
			Internal.SetReadOnlySysvar.SetLayerManagerState(0);
		}

		// Repost the modeless dialog's LayerManagerControl to get updated layers and filters.
		//
		internal static void UpdateModelessDlg(bool bSelectCurrent)
		{
			if (null != host_)
			{
				// A hidden palette is not refreshed here; ShowModeless re-checks filters and
				// reloads layers when it is shown again.
				if (host_.Visible)
					layerManager_.UpdateLayerManagerRequest(LayerManagerControl.RestoreType.kTransient, bSelectCurrent);
			}
		}

		internal static void SendCleanScreen()
		{
			if (null != host_)
			{
				// Clean screen on - hide the Layer palette
				Object state = Application.GetSystemVariable("CLEANSCREENSTATE");
				if (int.Parse(state.ToString()) == 1)
				{
					// Clean screen hides the palette through LayerClose, and the Hide event resets
					// LAYERMANAGERSTATE, so this flag is the only record used to bring it back.
					PaletteHost.bVisibleBeforeCleanScreenOn = host_.Visible;
					if (host_.Visible)
					{
						PaletteHost.LayerClose();
						PaletteHost.bVisibleBeforeCleanScreenOn = true;
					}
				}
				// Clean screen off - show the Layer palette if it was showing before
				else
				{
					if (PaletteHost.bVisibleBeforeCleanScreenOn)
					{
						// Cleared before showing, so one clean-screen on/off cycle restores the
						// palette at most once.
						PaletteHost.bVisibleBeforeCleanScreenOn = false;
						if (!host_.Visible)
							PaletteHost.ShowModeless(true);
					}
				}
			}
		}

		private static void UpdateLayerManager()
		{
			layerManager_.UpdateLayerManager(LayerManagerControl.RestoreType.kNone, true);
			layerManager_.SelectDefaultLayer();
			layerManager_.GenerateLayerUsageData();
		}

		public static void QuitWillStart(bool bModelSpace)
		{
			if (null != host_)
			{
				// Saves layout and control state only if the palette was ever created.
				host_.Persistence(true);
				layerManager_.QuitWillStart();
			}
		}

		// CONSTRUCTORS
		public PaletteHost()
			: base(
			"Layer",
			new Guid("F1517EC6-62B7-4600-A00C-127FA2170291")
			)
		{
			Name = LocalResources.GetString("PaletteTitle");
			Style = PaletteSetStyles.ShowAutoHideButton |
				PaletteSetStyles.ShowCloseButton |
				PaletteSetStyles.ShowPropertiesMenu |
				PaletteSetStyles.PauseAutoRollupForChildModalDialog;
			DeviceIndependentMinimumSize = new System.Drawing.Size(setMinWidth, setMinHeight);

			// layerManager_ is static and replaced by each construction; ShowModeless creates only
			// one PaletteHost, kept in host_.
			layerManager_ = new LayerManagerControl(this);		//this palette host contains the layer manager
			layerManager_.Initialize(true);
			this.StateChanged += OnStateChange;
			Add("Layer Palette", layerManager_);
			// Must follow the assignment above; InitHelpProvider does nothing while layerManager_
			// is null.
			InitHelpProvider();
			layerManager_.SyncTheme();
		}

		/// <summary>
		/// Handles the request to save or restore the dialog box configuration
		/// as specified by the configuration object.
		/// </summary>
		/// <param name="prefs">The configuration object.</param>
		/// <param name="bSave">True to save the active dialog box configuration.</param>
		/// <returns>True if the configuration object was available.</returns>
		private bool ProcessConfiguration(IConfigurationSection prefs, bool bSave)
		{
			if (null == prefs)
				return false;

			//Restore the state
			if (!bSave)
			{
				// Reset to defaults
				if ((bool)prefs.ReadProperty("ResetDefaults", true))
				{
					this.Dock = DockSides.None;
					this.DeviceIndependentSize = new System.Windows.Size(DefaultWidth, DefaultHeight);
					// Position the layer manager relative to the main window
					Point pt = Autodesk.AutoCAD.Windows.WindowExtension.GetLocation(Application.MainWindow);
					this.Location = new System.Drawing.Point(pt.X + DefaultLocXOffset, pt.Y + DefaultLocYOffset);
					prefs.WriteProperty("ResetDefaults", false);
				}
			}

			return true;
		}

		// PALETTE events

		private void OnStateChange(object sender, PaletteSetStateEventArgs e)
		{
			if (e.NewState == StateEventIndex.Show)
			{
						// LAYERMANAGERSTATE mirrors visibility; MyApplication writes it to the
						// profile at quit to decide whether to reopen the palette.
						Internal.SetReadOnlySysvar.SetLayerManagerState(1);
					if (layerManager_ != null)
					{
					layerManager_.Visible = true;
					// Bol events stay wired only while the palette is shown and are unwired on
					// Hide.
					layerManager_.LayerViewManager.WireBolEvents();
				}
			}
			else if (e.NewState == StateEventIndex.Hide)
			{
						Internal.SetReadOnlySysvar.SetLayerManagerState(0);
					if (layerManager_ != null)
					{
					 layerManager_.Visible = false;
					 layerManager_.LayerViewManager.UnwireBolEvents();
				}
			}
			else if (e.NewState == StateEventIndex.ThemeChanged)
			{
				layerManager_.SyncTheme();
				if (null != ThemeModifiedESW) ThemeModifiedESW(this, e);
			}
		}

		// HELPERS
		private static void ShowModeless(bool bShow)
		{
			if (bShow)
			{
				// The palette has never been shown before - no saved state
				// Create the modeless palette one time
				if (null == host_)
				{
					host_ = new PaletteHost();
					if (null != FirstRunESW) FirstRunESW(host_, new EventArgs());
				}
				else
				{
					// Not the first time showing the palette - check for excessive filters
					// and then update the modeless dialog's LayerManagerControl.
					layerManager_.CheckExcessiveFilters(false, Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument);
					PaletteHost.UpdateLayerManager();
				}
			}
			else if (null == host_)
				return;

			// We've either toggled the visibility or we've got a saved state
			host_.Visible = bShow;
			// Saves the layout when hiding and restores it when showing.
			host_.Persistence(!bShow);
			// Clear any quick filter text left in the dialog
			if (!bShow)
				layerManager_.ClearQuickFilter();
			else
			{
				// Unroll the palette if it was rolled up
				if (layerManager_.IsFullyVisible && host_.RolledUp)
					host_.RolledUp = false;
			}
			layerManager_.IsFullyVisible = bShow;
		}

		public LayerManagerControl.Flavor Flavor { get { return LayerManagerControl.Flavor.Modeless; } }
		public string ConfigSectionName { get { return MODELESS_PREFS; } }

		/// <summary>
		/// Saves and restores dialog configuration.
		/// Modified to separate host specific settings. 
		/// 
		/// If control has its own section it will handle its own settings. 
		/// </summary>
		/// <param name="bSave">is save request</param>
		public void Persistence(bool bSave)
		{
			try
			{
				// Only AutoCAD runtime exceptions are swallowed; other exception types still
				// propagate to the caller.
				using (var config = Application.UserConfigurationManager.OpenDialogSection(this))
				{
					ProcessConfiguration(config, bSave);
					using (var section = layerManager_.GetConfigSection(config))
						layerManager_.Persistence(bSave, section);
				}
			}
			catch (Runtime.Exception /* e */ )
			{
				// Ignore, i.e. intentionally ignore errors it is not critical if the 
				// dialog is not stored properly.
			}
		}

		// Create help information for the help provider
		private void InitHelpProvider()
		{
			// Don't setup help if the control isn't there
			if (null == layerManager_)
				return;

			this.helpProvider_ = new Autodesk.AutoCAD.Internal.Forms.HelpProvider();
			this.helpProvider_.HelpFileName = MainForm.HelpFile;
			this.helpProvider_.HelpTopic = "LayerPropertiesManager";

			layerManager_.AddHelpsToProvider(this.helpProvider_);
		}

		bool ILayerManagerControlHost.KeepFocus { set { base.KeepFocus = value; } }
	}
}
