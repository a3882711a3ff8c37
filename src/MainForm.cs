/*
 * Shows the layer manager control in a modal dialog with Help and Close buttons. The constructor
 * lays out the form, initializes the control, optionally selects a given filter, and hooks up
 * help. Settings are read from the dialog's configuration section on Load and saved on FormClosing
 * before the control is told to quit. RunForm creates, shows and disposes one form per call.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using HelpProvider = Autodesk.AutoCAD.Internal.Forms.HelpProvider;

namespace Autodesk.AutoCAD.LayerManager
{
	/// <summary>
	/// The modal Layer Properties Manager (LAYERDLGMODE 0, CLASSICLAYER).
	/// </summary>
	public class MainForm : Form, ILayerManagerControlHost
	{
		public const string HelpFile = "acad.chm";
		private const string MODAL_PREFS = "ModalPrefs";

		private Panel panSplitArea_ = new Panel();
		private LayerManagerControl layerManager_;
		private HelpProvider helpProvider_ = new HelpProvider();

		private MainForm(LayerFilter filter)
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
			resources.ApplyResources(panSplitArea_, "panSplitArea_");
			resources.ApplyResources(this, "$this");
			panSplitArea_.Dock = DockStyle.Fill;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;

			layerManager_ = new LayerManagerControl(this);
			layerManager_.Dock = DockStyle.Fill;
			panSplitArea_.Controls.Add(layerManager_);
			// Close returns Cancel and is also the CancelButton, so Esc closes the dialog the same
			// way.
			Button close = new Button { Text = LocalResources.GetString("Close"), DialogResult = DialogResult.Cancel };
			Button help = new Button { Text = LocalResources.GetString("Help") };
			help.Click += (s, e) => helpProvider_.InvokeHelp();
			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			// Right-to-left flow puts Help, added first, at the far right with Close to its left.
			buttons.Controls.AddRange(new Control[] { help, close });
			// The filling panel is added before the docked button strip so that docking gives the
			// strip its height at the bottom first.
			Controls.Add(panSplitArea_);
			Controls.Add(buttons);
			CancelButton = close;

			layerManager_.CheckExcessiveFilters(false, Application.DocumentManager.MdiActiveDocument);
			layerManager_.Initialize(true);
			// Runs after Initialize; if the name is not in the proxy table, FindFilter gives null
			// and the setter leaves the current filter unchanged.
			if (null != filter)
				layerManager_.LayerViewManager.CurrentFilterProxy = layerManager_.LayerViewManager.FindFilter(filter.Name);
			helpProvider_.HelpFileName = HelpFile;
			helpProvider_.HelpTopic = "LayerPropertiesManager";
			layerManager_.AddHelpsToProvider(helpProvider_);
			layerManager_.SyncTheme();

			Load += (s, e) => Persistence(false);
			FormClosing += (s, e) => { Persistence(true); layerManager_.QuitWillStart(); };
		}

		internal LayerManagerControl LayerManagerControl { get { return layerManager_; } }

		public static void RunForm(IntPtr owner, LayerFilter filter)
		{
			using (MainForm form = new MainForm(filter))
				form.ShowDialog(Control.FromHandle(owner));
		}

		public LayerManagerControl.Flavor Flavor { get { return LayerManagerControl.Flavor.Modal; } }
		public string ConfigSectionName { get { return MODAL_PREFS; } }

		public void Persistence(bool bSave)
		{
			// Both sections are disposed when the call returns, for loading and saving alike.
			using (IConfigurationSection config = Application.UserConfigurationManager.OpenDialogSection(this))
			using (IConfigurationSection section = layerManager_.GetConfigSection(config))
				layerManager_.Persistence(bSave, section);
		}

		// A modal dialog keeps the focus anyway
		bool ILayerManagerControlHost.KeepFocus { set { } }
	}
}
