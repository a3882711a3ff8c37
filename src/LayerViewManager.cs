/*
 * Keeps the active drawing's layer filters and layers in memory for the layer manager control and
 * turns them into LayerView rows. Reset rebuilds a case-insensitive name-to-proxy table from the
 * filter tree and wraps every layer table record. Setting CurrentFilterProxy or the quick filter
 * then rebuilds the rows and passes them to the control. Filter edits are written back to the
 * database, layer additions and removals refresh the rows, and an optional system variable handler
 * asks the palette host to update when the current layer or viewport changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.LayerManager
{
	/// <summary>
	/// The layers and filters of the active drawing as the control shows them.
	/// </summary>
	internal class LayerViewManager
	{
		public delegate void CurrentItemChangedHandler(object sender, CurrentItemChangedEventArgs e);

		public class CurrentItemChangedEventArgs : EventArgs
		{
			public CurrentItemChangedEventArgs(AbstractRecord item) { Item = item; }
			public AbstractRecord Item { get; private set; }
		}

		public event CurrentItemChangedHandler CurrentLayerChanged;

		private LayerManagerControl control_;
		/// <summary>
		/// Filter proxies keyed by filter name without regard to case; FindFilter returns null for
		/// a name with no entry.
		/// </summary>
		private Hashtable proxies_ = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private List<AbstractRecord> layers_ = new List<AbstractRecord>();
		private LayerFilterProxy currentFilterProxy_;
		private LayerView currentView_;
		private LinetypeCache linetypeCache_ = new LinetypeCache();
		private string currentLayerName_;
		private short viewport_;
		private string quickFilter_ = "";
		private bool bWired_;

		public LayerViewManager(LayerManagerControl control)
		{
			control_ = control;
		}

		public Database CurrentDatabase { get { return Application.DocumentManager.MdiActiveDocument.Database; } }
		public LinetypeCache LinetypeCache { get { return linetypeCache_; } }
		public LayerView CurrentView { get { return currentView_; } }
		public string CurrentLayerName { get { return currentLayerName_; } }
		// The layout viewport shown (TILEMODE 0 and CVPORT above 1), else 0
		public short Viewport { get { return viewport_; } }
		public LayerFilterProxy RootProxy { get { return FindFilter(CurrentDatabase.LayerFilters.Root.Name); } }
		public PropertyDescriptor SortProperty { get; set; }
		public ListSortDirection SortDirection { get; set; }

		public CommandPiper CreateCommandPiper()
		{
			return new CommandPiper(control_.Id, control_.InRibbon);
		}

		// Re-read the layers and filters of the drawing
		public void Reset()
		{
			Database db = CurrentDatabase;
			proxies_.Clear();
			AddProxies(db.LayerFilters.Root);
			// Every layer table record is opened for read and wrapped, so this list covers all
			// layers whatever filter is current.
			layers_ = db.LayerTable.Select(id => (AbstractRecord)new LayerRecordImmediate(this, (LayerTableRecord)id.Open(OpenMode.ForRead))).ToList();
			currentLayerName_ = (string)Application.GetSystemVariable("CLAYER");
			short cvport = Convert.ToInt16(Application.GetSystemVariable("CVPORT"));
			viewport_ = (Convert.ToInt16(Application.GetSystemVariable("TILEMODE")) == 0 && cvport > 1) ? cvport : (short)0;
		}

		private void AddProxies(LayerFilter filter)
		{
			proxies_[filter.Name] = new LayerFilterProxy(filter, this);
			foreach (LayerFilter nested in filter.NestedFilters)
				AddProxies(nested);
		}

		public LayerFilterProxy CurrentFilterProxy
		{
			get { return currentFilterProxy_; }
			set
			{
				if (null == value)
					return;
				// The field is set before RefreshRows, which reads it; a null value is ignored and
				// keeps the current filter.
				currentFilterProxy_ = value;
				CurrentDatabase.LayerFilters.Current = value.RealFilter;
				RefreshRows();
			}
		}

		// The layers of the current filter again, after the layer list changed
		public void RefreshRows()
		{
			// Each nested filter becomes a row through its proxy, so the proxy table must already
			// hold those names.
			List<AbstractRecord> filterRows = currentFilterProxy_.RealFilter.NestedFilters
				.Select(f => (AbstractRecord)FindFilter(f.Name).FilterRecord).ToList();
			currentView_ = new LayerView(this, filterRows, layers_);
			currentFilterProxy_.ResetLayers();
			IEnumerable<AbstractRecord> layers = currentFilterProxy_.Layers.Cast<AbstractRecord>();
			if (quickFilter_.Length > 0)
				layers = layers.Where(r => Utils.WcMatchEx((string)r.Name, "*" + quickFilter_ + "*", true));
			control_.ShowFilter(currentFilterProxy_, new LayerView(this, filterRows, layers));
		}

		// Layers whose name matches "*text*" (wildcards * and ?)
		public string QuickFilter
		{
			get { return quickFilter_; }
			set
			{
				quickFilter_ = value ?? "";
				if (null != currentFilterProxy_)
					RefreshRows();
			}
		}

		public LayerFilterProxy FindFilter(string name)
		{
			return proxies_[name] as LayerFilterProxy;
		}

		public static LayerFilter FindFilterWorker(string name, LayerFilter root)
		{
			// Depth-first over the real filter tree, a parent before its children, matching names
			// without case; null when nothing matches.
			if (string.Equals(root.Name, name, StringComparison.OrdinalIgnoreCase))
				return root;
			foreach (LayerFilter nested in root.NestedFilters)
			{
				LayerFilter found = FindFilterWorker(name, nested);
				if (null != found)
					return found;
			}
			return null;
		}

		public void MapFilterNameUpdate(string oldName, LayerFilter filter)
		{
			object proxy = proxies_[oldName];
			proxies_.Remove(oldName);
			// The proxy moves to the new name key so that later lookups by the renamed filter
			// still find it.
			proxies_[filter.Name] = proxy;
			StoreFilters();
		}

		public void StoreFilters()
		{
			Database db = CurrentDatabase;
			LayerFilterTree tree = db.LayerFilters;
			// The tree is assigned back to the database so that its changes are stored in the
			// drawing.
			db.LayerFilters = tree;
		}

		public void AddFilter(LayerFilter filter)
		{
			LayerFilter root = CurrentDatabase.LayerFilters.Root;
			filter.Parent = root;
			root.NestedFilters.Add(filter);
			StoreFilters();
			// The order matters: the filter is stored and its proxies are added before the tree is
			// rebuilt and the filter selected, since FindFilter only finds names already in the
			// proxy table.
			AddProxies(filter);
			control_.BuildTree();
			CurrentFilterProxy = FindFilter(filter.Name);
		}

		public void AddLayer(LayerRecordImmediate lr)
		{
			layers_.Add(lr);
			RefreshRows();
		}

		public void RemoveLayer(LayerRecordImmediate lr)
		{
			layers_.Remove(lr);
			RefreshRows();
		}

		public void SetCurrentLayer(LayerRecordImmediate lr)
		{
			CommandPiper cp = CreateCommandPiper();
			cp.LayerCurrent((string)lr.Name);
			cp.Send();
			// The cached name is updated right after the command is sent, without reading CLAYER
			// back.
			currentLayerName_ = (string)lr.Name;
			if (null != CurrentLayerChanged)
				CurrentLayerChanged(this, new CurrentItemChangedEventArgs(lr));
		}

		#region Following the host while shown
		public void WireBolEvents()
		{
			// The flag keeps the handler from being added twice, which would run it twice per
			// change.
			if (bWired_)
				return;
			Application.SystemVariableChanged += new SystemVariableChangedEventHandler(SystemVariableChanged);
			bWired_ = true;
		}

		public void UnwireBolEvents()
		{
			Application.SystemVariableChanged -= new SystemVariableChangedEventHandler(SystemVariableChanged);
			bWired_ = false;
		}

		private void SystemVariableChanged(object sender, SystemVariableChangedEventArgs e)
		{
			// Only changes that took effect are handled; CLAYER asks for an update with true, the
			// viewport variables with false.
			if (!e.Changed)
				return;
			switch (e.Name)
			{
				case "CLAYER":
					PaletteHost.UpdateModelessDlg(true);
					break;
				case "CVPORT":
				case "TILEMODE":
					PaletteHost.UpdateModelessDlg(false);
					break;
			}
		}
		#endregion
	}
}
