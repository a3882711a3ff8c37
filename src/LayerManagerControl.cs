/*
 * Shows the layers and filters of the current drawing. Selecting a node in the tree of the
 * database's layer filters picks a LayerViewManager filter proxy, whose rows the LayerGrid then
 * shows. Tool strip and menu items turn actions into command lines through CommandPiper or into
 * changes through the manager. UpdateLayerManager rebuilds everything from the drawing and can
 * keep column layout, selection and scrolling across it; UpdateLayerManagerRequest folds several
 * requests into one deferred run. UpdateUI sets item states from per-item callbacks on selection
 * changes and menu openings, and Initialize creates the columns that later steps look up by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.Windows.Palettes;
using Autodesk.Windows.Themes;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using HelpProvider = Autodesk.AutoCAD.Internal.Forms.HelpProvider;

namespace Autodesk.AutoCAD.LayerManager
{
	/// <summary>
	/// The layer manager: a filter tree beside the layer grid, a tool strip and context menus.
	/// Hosted by the palette, the modal dialog and the ribbon.
	/// </summary>
	public class LayerManagerControl : UserControl
	{
		/// <summary>
		/// Modal is zero, so only bit tests on Modeless and Ribbon mean anything; InRibbon tests
		/// the Ribbon bit.
		/// </summary>
		[Flags]
		public enum Flavor { Modal = 0, Modeless = 1, Ribbon = 2 }

		public enum RestoreType { kNone, kTransient }

		#region Icons: indices into icons_
		/// <summary>
		/// Indices into icons_, which the constructor fills in order from 0 to kIconCount - 1 from
		/// the themed image list.
		/// </summary>
		internal const int kIconAll = 0, kIconFilter = 1, kIconOn = 2, kIconOff = 3, kIconFrozen = 4, kIconThawed = 5,
			kIconLocked = 6, kIconUnlocked = 7, kIconUsed = 8, kIconUnused = 9, kIconCurrent = 10, kIconErased = 11,
			kIconVpUsed = 12, kIconVpUnused = 13, kIconVpCurrent = 14, kIconXrefUsed = 15, kIconXrefUnused = 16,
			kIconOvrUsed = 17, kIconOvrUnused = 18, kIconPlot = 19, kIconNoPlot = 20, kIconDefpoints = 21,
			kIconNull = 22, kIconCount = 23;
		#endregion

		#region Members
		private static int nextId_;
		/// <summary>
		/// Each control takes the next number, starting at 1, and passes it to IsolateLayer and
		/// MergeLayer.
		/// </summary>
		private int id_ = ++nextId_;
		private ILayerManagerControlHost host_;
		private LayerViewManager mgr_;
		private ImageList icons_ = new ImageList();
		private ToolStrip toolStrip_ = new ToolStrip();
		private TextBox searchBox_ = new TextBox();
		private SplitContainer split_ = new SplitContainer();
		private TreeView tree_ = new TreeView();
		private LayerGrid grid_ = new LayerGrid();
		private ContextMenuStrip rowMenu_ = new ContextMenuStrip();
		private ContextMenuStrip headerMenu_ = new ContextMenuStrip();
		private ContextMenuStrip treeMenu_ = new ContextMenuStrip();
		/// <summary>
		/// The update callback of each tool strip or menu item that has one; UpdateUI runs them
		/// all.
		/// </summary>
		private Dictionary<ToolStripItem, Action<UpdateUIEventArgs>> updaters_ = new Dictionary<ToolStripItem, Action<UpdateUIEventArgs>>();
		/// <summary>
		/// Viewport columns that were visible when the drawing left the place they apply to, so
		/// ApplyViewportColumns can show them again on return.
		/// </summary>
		private HashSet<DataGridViewColumn> hiddenOutsideLayout_ = new HashSet<DataGridViewColumn>();
		private ToolStripItem newLayer_, newLayerVpFrozen_, deleteLayer_, setCurrent_;
		/// <summary>
		/// bShowingFilter_ is set while the code itself changes the tree selection, so AfterSelect
		/// does not set the current filter back. bUpdatePending_ and bPendingSelectCurrent_ merge
		/// update requests.
		/// </summary>
		private bool bFullyVisible_, bUpdatePending_, bPendingSelectCurrent_, bShowingFilter_;
		#endregion

		public LayerManagerControl(ILayerManagerControlHost host)
		{
			host_ = host;
			mgr_ = new LayerViewManager(this);
			for (int i = 0; i < kIconCount; i++)
				icons_.Images.Add((Image)GlobalResources.GetThemedObject("LayerIcons", false, i));

			// The tool strip items are kept so CreateRibbonToolBar can wrap them.
			newLayer_ = AddItem(toolStrip_.Items, "NewLayer", () => NewLayer(false), null);
			newLayerVpFrozen_ = AddItem(toolStrip_.Items, "NewLayerVpFrozen", () => NewLayer(true), OnUpdateInLayout);
			deleteLayer_ = AddItem(toolStrip_.Items, "DeleteLayer", DeleteLayers, OnUpdateLayersSelected);
			setCurrent_ = AddItem(toolStrip_.Items, "SetCurrent", SetCurrent, OnUpdateOneLayerSelected);
			toolStrip_.Items.Add(new ToolStripSeparator());
			AddItem(toolStrip_.Items, "NewPropertyFilter", NewPropertyFilter, null);
			// Each keystroke in the search box sets the quick filter.
			searchBox_.TextChanged += (s, e) => mgr_.QuickFilter = searchBox_.Text;

			AddItem(rowMenu_.Items, "SetCurrent", SetCurrent, OnUpdateOneLayerSelected);
			AddItem(rowMenu_.Items, "NewLayer", () => NewLayer(false), null);
			AddItem(rowMenu_.Items, "NewLayerVpFrozen", () => NewLayer(true), OnUpdateInLayout);
			AddItem(rowMenu_.Items, "DeleteLayer", DeleteLayers, OnUpdateLayersSelected);
			rowMenu_.Items.Add(new ToolStripSeparator());
			AddItem(rowMenu_.Items, "IsolateLayers", IsolateLayers, OnUpdateLayersSelected);
			AddItem(rowMenu_.Items, "MergeLayers", MergeLayers, OnUpdateLayersSelected);
			AddItem(headerMenu_.Items, "CustomizeColumns", CustomizeColumns, null);
			AddItem(treeMenu_.Items, "NewPropertyFilter", NewPropertyFilter, null);
			// Renaming is offered only for a node with a parent; BeforeLabelEdit refuses the root
			// too.
			AddItem(treeMenu_.Items, "RenameFilter", () => tree_.SelectedNode.BeginEdit(),
				e => e.Enabled = null != tree_.SelectedNode && null != tree_.SelectedNode.Parent);
			// Item states are refreshed each time a menu opens, not only on selection changes.
			foreach (ContextMenuStrip menu in new[] { rowMenu_, headerMenu_, treeMenu_ })
				menu.Opening += (s, e) => UpdateUI();

			tree_.Dock = DockStyle.Fill;
			tree_.ImageList = icons_;
			tree_.HideSelection = false;
			tree_.LabelEdit = true;
			tree_.ContextMenuStrip = treeMenu_;
			// Tag holds the node's LayerFilterProxy, set in CreateNode.
			tree_.AfterSelect += (s, e) => { if (!bShowingFilter_) mgr_.CurrentFilterProxy = (LayerFilterProxy)e.Node.Tag; };
			tree_.BeforeLabelEdit += (s, e) => e.CancelEdit = null == e.Node.Parent;
			tree_.AfterLabelEdit += Tree_AfterLabelEdit;

			grid_.Dock = DockStyle.Fill;
			grid_.SelectionChanged += (s, e) => UpdateUI();
			grid_.CellDoubleClick += Grid_CellDoubleClick;
			grid_.CellMouseClick += Grid_CellMouseClick;
			grid_.HeaderMenu = headerMenu_;

			split_.Dock = DockStyle.Fill;
			// The tree keeps its width when the control is resized; the grid takes the change.
			split_.FixedPanel = FixedPanel.Panel1;
			split_.Panel1.Controls.Add(tree_);
			searchBox_.Dock = DockStyle.Top;		// the quick filter, above the tree (Mono lays a tool strip text box out at no width)
			split_.Panel1.Controls.Add(searchBox_);
			split_.Panel2.Controls.Add(grid_);
			toolStrip_.Dock = DockStyle.Top;
			Controls.Add(split_);
			Controls.Add(toolStrip_);
			Size = new Size(650, 320);
			split_.SplitterDistance = 150;
		}

		internal int Id { get { return id_; } }
		internal bool InRibbon { get { return (host_.Flavor & Flavor.Ribbon) != 0; } }
		internal LayerViewManager LayerViewManager { get { return mgr_; } }
		internal LayerGrid Grid { get { return grid_; } }
		internal TreeView Tree { get { return tree_; } }
		internal ToolStrip ToolStrip { get { return toolStrip_; } }
		internal TextBox SearchBox { get { return searchBox_; } }

		public bool IsFullyVisible
		{
			get { return bFullyVisible_; }
			set { bFullyVisible_ = value; }
		}

		private static string S(string name)
		{
			return LocalResources.GetString(name);
		}

		private static bool Tilemode
		{
			// True when TILEMODE is 1, the model tab; OnUpdateInLayout and ApplyViewportColumns
			// read it as "not in a layout".
			get { return Convert.ToInt16(Application.GetSystemVariable("TILEMODE")) == 1; }
		}

		#region Initialization
		public void Initialize(bool bShowToolStrip)
		{
			toolStrip_.Visible = bShowToolStrip;
			// Columns come before the first update, which looks them up by name.
			CreateColumns();
			UpdateLayerManager(RestoreType.kNone, true);
		}

		private ToolStripItem AddItem(ToolStripItemCollection items, string name, Action action, Action<UpdateUIEventArgs> update)
		{
			// The same action gets a button on the tool strip and a menu item in a context menu.
			// UpdateUI never changes items without an update callback.
			ToolStripItem item = items == toolStrip_.Items ? (ToolStripItem)new ToolStripButton() : new ToolStripMenuItem();
			item.Name = name;
			item.Text = S(name);
			item.Click += (s, e) => action();
			items.Add(item);
			if (null != update)
				updaters_[item] = update;
			return item;
		}

		private void CreateColumns()
		{
			LayerViewManager m = mgr_;
			IconPropertyPainter on = new IconPropertyPainter(icons_, kIconOn, kIconOff, kIconNull);
			IconPropertyPainter frozen = new IconPropertyPainter(icons_, kIconFrozen, kIconThawed, kIconNull);
			IconPropertyPainter locked = new IconPropertyPainter(icons_, kIconLocked, kIconUnlocked, kIconNull);
			TextPropertyPainter text = new TextPropertyPainter(false);
			LineWeightPropertyPainter lineWeight = new LineWeightPropertyPainter();
			// One toggle editor serves every on/off column.
			TriStatePropertyEditor toggle = new TriStatePropertyEditor();

			grid_.Columns.AddRange(new DataGridViewColumn[] {
				new LayerGridUsedColumn(m, "IsUsed", S("ColStatus"), new StatusIconPropertyPainter(icons_,
					kIconUsed, kIconUnused, kIconNull, kIconErased, kIconCurrent, kIconVpUsed, kIconVpUnused,
					kIconVpCurrent, kIconXrefUsed, kIconXrefUnused, kIconOvrUsed, kIconOvrUnused), icons_),
				new LayerGridTextColumn(m, "Name", S("ColName"), text),
				new LayerGridBaseColumn(m, "IsOn", S("ColOn"), on, toggle),
				new LayerGridBaseColumn(m, "IsFrozen", S("ColFreeze"), frozen, toggle),
				new LayerGridBaseColumn(m, "IsLocked", S("ColLock"), locked, toggle),
				new LayerGridBaseColumn(m, "Color", S("ColColor"), text, new ColorPropertyEditor()),
				new LayerGridBaseColumn(m, "LinetypeName", S("ColLinetype"), text, new LinetypePropertyEditor(m.LinetypeCache)),
				new LayerGridBaseColumn(m, "LineWeight", S("ColLineweight"), lineWeight, new LineWeightPropertyEditor()),
				new LayerGridBaseColumn(m, "Transparency", S("ColTransparency"), text, new TransparencyPropertyEditor()),
				new LayerGridBaseColumn(m, "PlotStyleName", S("ColPlotStyle"), text, null),
				new LayerGridBaseColumn(m, "IsPlottable", S("ColPlot"), new PlottablePropertyPainter(icons_, kIconPlot, kIconNoPlot, kIconNull, kIconDefpoints), toggle),
				new LayerGridBaseColumn(m, "ViewportVisibilityDefault", S("ColNewVpFreeze"), frozen, toggle),
				new LayerGridBaseColumn(m, "ViewportVisibilityCurrent", S("ColVpFreeze"), frozen, toggle),
				new LayerGridBaseColumn(m, "ViewportColor", S("ColVpColor"), text, new ColorPropertyEditor()),
				new LayerGridBaseColumn(m, "ViewportLinetypeName", S("ColVpLinetype"), text, new LinetypePropertyEditor(m.LinetypeCache)),
				new LayerGridBaseColumn(m, "ViewportLineWeight", S("ColVpLineweight"), lineWeight, new LineWeightPropertyEditor()),
				new LayerGridBaseColumn(m, "ViewportTransparency", S("ColVpTransparency"), text, new TransparencyPropertyEditor()),
				new LayerGridBaseColumn(m, "ViewportPlotStyleName", S("ColVpPlotStyle"), text, null),
				new LayerGridTextColumn(m, "Description", S("ColDescription"), text),
				new LayerGridBaseColumn(m, "FillColumn", "", new FillColumnPropertyPainter(), null) });

			foreach (LayerGridBaseColumn column in grid_.Columns)
			{
				// Icon columns get 48 pixels and the others 90. The row height grows to the
				// tallest painter plus 4, so a preferred height of 18 gives rows of at least 22.
				column.Width = column.Painter is IconPropertyPainter ? 48 : 90;
				grid_.RowTemplate.Height = Math.Max(grid_.RowTemplate.Height, column.Painter.PreferredCellHeight + 4);
			}
			// The unnamed last column takes the spare width and does not sort.
			grid_.Columns["FillColumn"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			grid_.Columns["FillColumn"].SortMode = DataGridViewColumnSortMode.NotSortable;
		}

		// Plot styles are fixed with colour-dependent plot styles (PSTYLEMODE 1)
		private void ApplyPlotStyleMode()
		{
			bool bPlotStyleFixed = mgr_.CurrentDatabase.PlotStyleMode;
			foreach (string name in new[] { "PlotStyleName", "ViewportPlotStyleName" })
			{
				LayerGridBaseColumn column = (LayerGridBaseColumn)grid_.Columns[name];
				column.Painter = new TextPropertyPainter(bPlotStyleFixed);
				column.Editor = bPlotStyleFixed ? (LayerPropertyEditor)new ReadOnlyPropertyEditor() : new PlotStylePropertyEditor();
			}
		}

		// Viewport columns show in a layout (New VP Freeze) or a layout viewport (the others), as the
		// user left them; those hidden outside one show again there
		private void ApplyViewportColumns()
		{
			foreach (DataGridViewColumn column in grid_.Columns)
			{
				if (!column.Name.StartsWith("Viewport"))
					continue;
				// New VP Freeze applies outside the model tab; the other viewport columns need a
				// nonzero mgr_.Viewport.
				bool bApplies = column.Name == "ViewportVisibilityDefault" ? !Tilemode : 0 != mgr_.Viewport;
				if (!bApplies && column.Visible)
					hiddenOutsideLayout_.Add(column);
				// A shown column is remembered and hidden when the drawing leaves a layout, and on
				// return Remove finds it and shows it again. A column the user had hidden is not
				// remembered and stays hidden.
				column.Visible = bApplies && (hiddenOutsideLayout_.Remove(column) || column.Visible);
			}
		}

		// The user's choice: shown, or hidden only for want of a layout
		private bool IsChosen(DataGridViewColumn column)
		{
			return column.Visible || hiddenOutsideLayout_.Contains(column);
		}

		public void SyncTheme()
		{
			PaletteSettings settings = ThemeManager.PaletteSettings;
			// Without a theme the style is null and the grid and tree keep their colours.
			ThemedDataGridViewCellStyle style = settings.IsThemed
				? new ThemedDataGridViewCellStyle(new OverridePaletteTheme(settings.CurrentTheme)) : null;
			grid_.ThemedCellStyle = style;
			if (null != style)
			{
				grid_.DefaultCellStyle = style;
				tree_.BackColor = style.BackColor;
				tree_.ForeColor = style.ForeColor;
			}
		}

		public void AddHelpsToProvider(HelpProvider helpProvider)
		{
			helpProvider.Add(tree_, "LayerFilterTree");
			helpProvider.Add(grid_, "LayerList");
			helpProvider.Add(this, helpProvider.HelpTopic);
		}
		#endregion

		#region Updating from the drawing
		public void UpdateLayerManager(RestoreType type, bool bSelectCurrent)
		{
			// The restoration and the filter name are taken before Reset, which replaces the rows
			// they refer to.
			Restoration r = type == RestoreType.kTransient ? SaveRestoration() : null;
			string filterName = null == mgr_.CurrentFilterProxy ? null : mgr_.CurrentFilterProxy.Name;
			LayerFilterTree tree = mgr_.CurrentDatabase.LayerFilters;

			mgr_.Reset();
			BuildTree();
			LayerFilterProxy proxy = null;
			// The filter shown is the drawing's current filter when that setting is on, else the
			// one shown before (by name), else the root.
			if (LayerUtilities.UseCurrentLayerFilter && null != tree.Current)
				proxy = mgr_.FindFilter(tree.Current.Name);
			if (null == proxy && null != filterName)
				proxy = mgr_.FindFilter(filterName);
			mgr_.CurrentFilterProxy = proxy ?? mgr_.RootProxy;

			// Runs after the filter is set, so the rows to restore exist.
			if (null != r)
				Restore(r);
			ApplyViewportColumns();
			ApplyPlotStyleMode();
			// Selecting the current layer replaces any restored selection.
			if (bSelectCurrent)
				SelectDefaultLayer();
		}

		// The same, once for all requests made before it runs, while the host shows
		public void UpdateLayerManagerRequest(RestoreType type, bool bSelectCurrent)
		{
			if (!host_.Visible)
				return;
			// Flags accumulate across requests, but only the first pending request's type is used.
			// kTransient without selection followed by kNone with selection give one kTransient
			// update that selects the current layer.
			bPendingSelectCurrent_ |= bSelectCurrent;
			if (bUpdatePending_)
				return;
			bUpdatePending_ = true;
			MethodInvoker update = delegate
			{
				bUpdatePending_ = false;
				UpdateLayerManager(type, bPendingSelectCurrent_);
				bPendingSelectCurrent_ = false;
			};
			// Deferred to the message loop when there is a window; otherwise it runs at once.
			if (IsHandleCreated)
				BeginInvoke(update);
			else
				update();
		}

		private Restoration SaveRestoration()
		{
			Restoration r = new Restoration();
			r.SaveColumns(grid_.Columns);
			// Rows are kept by layer name, because indices do not survive the rebuild.
			foreach (DataGridViewRow row in grid_.SelectedRows)
				r.SelectedRows_.Add((string)((AbstractRecord)row.DataBoundItem).Name);
			r.FirstDisplayScrollingRowIndex_ = grid_.FirstDisplayedScrollingRowIndex;
			r.FirstDisplayScrollingColumnIndex_ = grid_.FirstDisplayedScrollingColumnIndex;
			r.CurrentItem_ = grid_.CurrentRowIndex < 0 ? null : (string)((AbstractRecord)grid_.CurrentRow.DataBoundItem).Name;
			r.CurrentColX_ = grid_.CurrentColumnIndex;
			return r;
		}

		private void Restore(Restoration r)
		{
			r.RestoreColumns(grid_.Columns);
			grid_.ClearSelection();
			foreach (DataGridViewRow row in grid_.Rows)
			{
				string name = (string)((AbstractRecord)row.DataBoundItem).Name;
				// The current cell returns only if its column is still visible.
				if (name == r.CurrentItem_ && r.CurrentColX_ >= 0 && grid_.Columns[r.CurrentColX_].Visible)
					grid_.CurrentCell = row.Cells[r.CurrentColX_];
				row.Selected = r.SelectedRows_.Contains(name);
			}
			// Scroll positions are range-checked against the rebuilt grid.
			if (r.FirstDisplayScrollingRowIndex_ >= 0 && r.FirstDisplayScrollingRowIndex_ < grid_.RowCount)
				grid_.FirstDisplayedScrollingRowIndex = r.FirstDisplayScrollingRowIndex_;
			if (r.FirstDisplayScrollingColumnIndex_ >= 0 && grid_.Columns[r.FirstDisplayScrollingColumnIndex_].Visible)
				grid_.FirstDisplayedScrollingColumnIndex = r.FirstDisplayScrollingColumnIndex_;
		}

		internal void BuildTree()
		{
			// Guard set while nodes are replaced, so AfterSelect does not change the filter.
			bShowingFilter_ = true;
			tree_.BeginUpdate();
			tree_.Nodes.Clear();
			tree_.Nodes.Add(CreateNode(mgr_.CurrentDatabase.LayerFilters.Root));
			tree_.ExpandAll();
			tree_.EndUpdate();
			bShowingFilter_ = false;
		}

		private TreeNode CreateNode(LayerFilter filter)
		{
			// The manager needs a proxy for every filter in the tree, because node and proxy are
			// linked both ways here.
			LayerFilterProxy proxy = mgr_.FindFilter(filter.Name);
			// Only the root has no parent and gets the all-layers icon.
			int image = null == filter.Parent ? kIconAll : kIconFilter;
			TreeNode node = new TreeNode(filter.Name, image, image);
			node.Tag = proxy;
			proxy.TreeNode = node;
			foreach (LayerFilter nested in filter.NestedFilters)
				node.Nodes.Add(CreateNode(nested));
			return node;
		}

		// Shows the filter's rows and selects its node (LayerViewManager.CurrentFilterProxy)
		internal void ShowFilter(LayerFilterProxy proxy, LayerView rows)
		{
			bShowingFilter_ = true;
			// The node is selected only while it is still in a tree; a node from an earlier
			// BuildTree is skipped.
			if (null != proxy.TreeNode && null != proxy.TreeNode.TreeView)
				tree_.SelectedNode = proxy.TreeNode;
			bShowingFilter_ = false;
			// Rebinding follows the selection, so the grid shows the rows of the filter whose node
			// is selected.
			grid_.DataSource = rows;
			UpdateUI();
		}

		// The grid selects its first row when it first shows: select the current layer again
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (Visible && null != grid_.DataSource)
				SelectDefaultLayer();
		}

		public void SelectDefaultLayer()
		{
			foreach (DataGridViewRow row in grid_.Rows)
			{
				LayerRecord lr = row.DataBoundItem as LayerRecord;
				// The match ignores case and filter rows are skipped; with no match the selection
				// stays as it is.
				if (null != lr && string.Equals((string)lr.Name, mgr_.CurrentLayerName, StringComparison.OrdinalIgnoreCase))
				{
					grid_.ClearSelection();
					grid_.CurrentCell = row.Cells["Name"];
					row.Selected = true;
					return;
				}
			}
		}

		// The used / unused status is read from the drawing on each paint
		public void GenerateLayerUsageData()
		{
			// Invalidating the status column makes every row repaint, and so re-read, its status.
			grid_.InvalidateColumn(grid_.Columns["IsUsed"].Index);
		}

		public void QuitWillStart()
		{
			// The shown filter becomes the drawing's current filter before the filters are stored.
			if (null != mgr_.CurrentFilterProxy)
				mgr_.CurrentDatabase.LayerFilters.Current = mgr_.CurrentFilterProxy.RealFilter;
			mgr_.StoreFilters();
		}

		private static int CountFilters(LayerFilter filter)
		{
			// Counts the filter and all nested ones, so a root with three children, one of which
			// has two, gives 6.
			return 1 + filter.NestedFilters.Sum(f => CountFilters(f));
		}

		// More filters than layers: ask (unless bNoPrompt), then delete them all
		public void CheckExcessiveFilters(bool bNoPrompt, Document doc)
		{
			LayerFilterTree tree = doc.Database.LayerFilters;
			// The root is not counted: with that tree, 5 filters against 4 layers would prompt.
			int nFilters = CountFilters(tree.Root) - 1;
			int nLayers = doc.Database.LayerTable.Count();
			if (nFilters <= nLayers)
				return;
			if (!bNoPrompt && MessageBox.Show(this, string.Format(S("ExcessiveFilters"), nFilters, nLayers), S("PaletteTitle"),
					MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			tree.Root.NestedFilters.Clear();
			tree.Current = tree.Root;
			// The changed tree is assigned back to the database.
			doc.Database.LayerFilters = tree;
		}

		public void ClearQuickFilter()
		{
			searchBox_.Text = "";
		}

		public static void CollectNames(LayerFilter filter, StringCollection collection)
		{
			// Depth-first, each filter before its nested ones, starting with the one passed.
			collection.Add(filter.Name);
			foreach (LayerFilter nested in filter.NestedFilters)
				CollectNames(nested, collection);
		}
		#endregion

		#region Persistence
		public IConfigurationSection GetConfigSection(IConfigurationSection parent)
		{
			string name = host_.ConfigSectionName;
			// The host chooses the section name, so each host keeps its own layout.
			return parent.ContainsSubsection(name) ? parent.OpenSubsection(name) : parent.CreateSubsection(name);
		}

		// Column order, visibility and widths; the splitter
		public void Persistence(bool bSave, IConfigurationSection section)
		{
			if (null == section)
				return;
			if (bSave)
			{
				// Stored per column as name, display index, chosen and width, separated by
				// semicolons, for example Name,1,True,90. Chosen includes viewport columns hidden
				// only outside a layout.
				section.WriteProperty("Columns", string.Join(";", grid_.Columns.Cast<DataGridViewColumn>()
					.Select(c => c.Name + "," + c.DisplayIndex + "," + IsChosen(c) + "," + c.Width)));
				section.WriteProperty("Splitter", split_.SplitterDistance);
				return;
			}
			List<DataGridViewColumn> order = new List<DataGridViewColumn>();
			// Read back sorted by display index. Names with no matching column are skipped, and an
			// empty property gives no items.
			foreach (string[] item in ((string)section.ReadProperty("Columns", "")).Split(';')
				.Where(s => s.Length > 0).Select(s => s.Split(',')).OrderBy(item => int.Parse(item[1])))
			{
				DataGridViewColumn column = grid_.Columns[item[0]];
				if (null == column)
					continue;
				order.Add(column);
				// The stored choice replaces any remembered hiding. ApplyViewportColumns below
				// hides again what does not apply here and remembers it.
				hiddenOutsideLayout_.Remove(column);
				column.Visible = bool.Parse(item[2]);
				column.Width = int.Parse(item[3]);
			}
			SetDisplayOrder(order);
			int distance = (int)section.ReadProperty("Splitter", split_.SplitterDistance);
			// Clamped so both panels keep their minimum sizes. At a width of 650, a Panel2MinSize
			// of 25 and a SplitterWidth of 4, a stored 700 becomes 621.
			split_.SplitterDistance = Math.Max(split_.Panel1MinSize, Math.Min(distance, split_.Width - split_.Panel2MinSize - split_.SplitterWidth));
			ApplyViewportColumns();
		}
		#endregion

		#region Ribbon
		internal void CreateRibbonToolBar(out RibbonForm searchBox, out RibbonToolBarButton newLayer,
			out RibbonToolBarButton newLayerVpFrozen, out RibbonToolBarButton deleteLayer, out RibbonToolBarButton setCurrent)
		{
			// Reading the search box's Handle creates the window handle if it does not exist yet.
			searchBox = new RibbonForm(searchBox_.Handle);
			newLayer = new RibbonToolBarButton(newLayer_);
			newLayerVpFrozen = new RibbonToolBarButton(newLayerVpFrozen_);
			deleteLayer = new RibbonToolBarButton(deleteLayer_);
			setCurrent = new RibbonToolBarButton(setCurrent_);
		}
		#endregion

		#region UI state
		internal IEnumerable<LayerRecordImmediate> SelectedLayers
		{
			get
			{
				// Ordered by grid row, not by click order; rows that are not LayerRecordImmediate,
				// such as filter rows, are left out.
				return grid_.SelectedRows.Cast<DataGridViewRow>().OrderBy(row => row.Index)
					.Select(row => row.DataBoundItem as LayerRecordImmediate).Where(lr => null != lr);
			}
		}

		internal void UpdateUI()
		{
			foreach (KeyValuePair<ToolStripItem, Action<UpdateUIEventArgs>> updater in updaters_)
			{
				// ToolbarUpdate tells the callback whether the item is on the tool strip.
				UpdateUIEventArgs e = new UpdateUIEventArgs(updater.Key.Owner == toolStrip_);
				updater.Value(e);
				updater.Key.Enabled = e.Enabled;
				// Available false removes the item from its strip, unlike Enabled.
				updater.Key.Available = e.Visible;
				if (updater.Key is ToolStripMenuItem)
					((ToolStripMenuItem)updater.Key).Checked = e.Checked;
			}
		}

		private void OnUpdateLayersSelected(UpdateUIEventArgs e)
		{
			e.Enabled = SelectedLayers.Any();
		}

		private void OnUpdateOneLayerSelected(UpdateUIEventArgs e)
		{
			e.Enabled = SelectedLayers.Count() == 1;
		}

		// Viewports are in layouts: the menu hides the item in the model tab, the tool strip disables it
		private void OnUpdateInLayout(UpdateUIEventArgs e)
		{
			e.Enabled = !Tilemode;
			// In the model tab Enabled is false: the menu item is hidden, and the tool strip
			// button is only disabled.
			e.Visible = e.Enabled || e.ToolbarUpdate;
		}
		#endregion

		#region Events
		private void Tree_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// Label is null when the edit ends without a change.
			string name = null == e.Label ? null : e.Label.Trim();
			// A name that is empty, or one any filter already has (this one included), cancels the
			// edit and the old label stays.
			if (string.IsNullOrEmpty(name) || null != mgr_.FindFilter(name))
			{
				e.CancelEdit = true;
				return;
			}
			((LayerFilterProxy)e.Node.Tag).Name = name;
			grid_.Invalidate();
		}

		private void Grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			FilterRecord fr = e.RowIndex < 0 ? null : grid_.Rows[e.RowIndex].DataBoundItem as FilterRecord;
			// A double click on a filter row opens that filter.
			if (null != fr)
				mgr_.CurrentFilterProxy = fr.LayerFilterProxy;
		}

		private void Grid_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right || e.RowIndex < 0)
				return;
			// A right click on a row outside the selection selects only that row. On a selected
			// row the whole selection stays for the menu.
			if (!grid_.Rows[e.RowIndex].Selected)
			{
				grid_.ClearSelection();
				grid_.Rows[e.RowIndex].Selected = true;
			}
			rowMenu_.Show(Cursor.Position);
		}
		#endregion

		#region Actions
		internal void NewLayer(bool bFrozenInAllViewports)
		{
			string name;
			int i = 1;
			do
				name = S("NewLayerName") + i++;
			while (mgr_.CurrentView.Any(r => string.Equals(r.Name as string, name, StringComparison.OrdinalIgnoreCase)));

			LayerRecordImmediate lr = new LayerRecordImmediate(mgr_, name, bFrozenInAllViewports);
			CommandPiper cp = mgr_.CreateCommandPiper();
			// Each Pipe replaces the pending line, so each is sent before the next. With the
			// option set, the lines are -LAYER NEW "name" and then -VPLAYER FREEZE "name" ALL.
			cp.Pipe("-LAYER", "NEW", new[] { name }, "");
			cp.Send();
			if (bFrozenInAllViewports)
			{
				cp.VplayerFrozen(true, CommandPiper.VPType.kAll, new ArrayList { name }, new ObjectIdCollection());
				cp.Send();
			}
			// The record goes into the manager so that its row can be found and edited below.
			mgr_.AddLayer(lr);

			// Select it, ready to rename
			foreach (DataGridViewRow row in grid_.Rows)
			{
				if (row.DataBoundItem == lr)
				{
					grid_.ClearSelection();
					grid_.CurrentCell = row.Cells["Name"];
					row.Selected = true;
					// The Name column is a LayerGridTextColumn, so OnCellBeginEdit lets this edit
					// start.
					grid_.BeginEdit(true);
				}
			}
		}

		// Layer 0, Defpoints, the current layer and used layers stay
		internal void DeleteLayers()
		{
			Database db = mgr_.CurrentDatabase;
			ObjectId defpointsId = SymbolUtilityServices.GetLayerDefpointsId(db);
			// A list copy, because RemoveLayer changes the grid rows that SelectedLayers reads
			// lazily.
			foreach (LayerRecordImmediate lr in SelectedLayers.ToList())
			{
				AbstractRecord.StatusType status = (AbstractRecord.StatusType)lr.IsUsed;
				// When IsFuture is true, only the name and status tests apply; the Defpoints and
				// usage tests are for layers already in the drawing.
				if ((string)lr.Name == "0" || (!lr.IsFuture && (lr.ObjectId == defpointsId || lr.RealLayer.IsUsed))
					|| status == AbstractRecord.StatusType.kCurrent || status == AbstractRecord.StatusType.kVPCurrent)
				{
					Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(string.Format(S("LayerNotDeleted"), lr.Name));
					continue;
				}
				CommandPiper cp = mgr_.CreateCommandPiper();
				// Gives -PURGE LAYERS "name" NO, one command per layer.
				cp.Pipe("-PURGE", "LAYERS", new[] { lr.Name }, " NO");
				cp.Send();
				mgr_.RemoveLayer(lr);
			}
		}

		internal void SetCurrent()
		{
			// Single throws unless exactly one layer is selected; the update callbacks enable the
			// item only then.
			mgr_.SetCurrentLayer(SelectedLayers.Single());
		}

		internal void IsolateLayers()
		{
			IsolateLayer isolate = new IsolateLayer(id_, InRibbon, Tilemode);
			HashSet<LayerRecordImmediate> selected = new HashSet<LayerRecordImmediate>(SelectedLayers);
			// Every immediate layer of the current view is passed, flagged as selected or not.
			foreach (LayerRecordImmediate lr in mgr_.CurrentView.OfType<LayerRecordImmediate>())
				isolate.Collect(lr, selected.Contains(lr));
			isolate.Send();
			grid_.Invalidate();
		}

		internal void MergeLayers()
		{
			MergeLayer merge = new MergeLayer(id_, InRibbon, Tilemode);
			HashSet<LayerRecordImmediate> selected = new HashSet<LayerRecordImmediate>(SelectedLayers);
			foreach (LayerRecordImmediate lr in mgr_.CurrentView.OfType<LayerRecordImmediate>())
				merge.Collect(lr, selected.Contains(lr));
			merge.Send();
		}

		private LayerPropertyPainter Painter(string column)
		{
			return ((LayerGridBaseColumn)grid_.Columns[column]).Painter;
		}

		internal void NewPropertyFilter()
		{
			// The grid's own painters are passed so the dialog draws the same icons.
			using (LayerFilterDialog dlg = new LayerFilterDialog(mgr_, icons_, Painter("IsUsed"), Painter("IsOn"), Painter("IsFrozen"), Painter("IsLocked")))
			{
				// Set while the dialog is open and cleared in finally, even if the dialog throws.
				host_.KeepFocus = true;
				try
				{
					if (dlg.ShowDialog(this) == DialogResult.OK)
						mgr_.AddFilter(dlg.CreateFilter());
				}
				finally
				{
					host_.KeepFocus = false;
				}
			}
		}

		internal void CustomizeColumns()
		{
			using (CustomizeColumnsDialog dlg = new CustomizeColumnsDialog())
			{
				// FillColumn is left out; items appear in display order, checked when chosen.
				foreach (DataGridViewColumn column in grid_.Columns.Cast<DataGridViewColumn>()
					.Where(c => c.Name != "FillColumn").OrderBy(c => c.DisplayIndex))
				{
					CustomizeColumnsItem item = new CustomizeColumnsItem(column.Name, column.HeaderText, IsChosen(column));
					dlg.LayerColumnListView.Items.Add(item);
					item.Checked = item.initVisible;
				}
				host_.KeepFocus = true;
				try
				{
					if (dlg.ShowDialog(this) == DialogResult.OK)
						ApplyColumns(dlg.LayerColumnListView);
				}
				finally
				{
					host_.KeepFocus = false;
				}
			}
		}

		// Order and visibility as the Customize dialog lists them; the items it disables keep theirs
		internal void ApplyColumns(ListView list)
		{
			foreach (CustomizeColumnsItem item in list.Items)
			{
				hiddenOutsideLayout_.Remove(grid_.Columns[item.columnName]);
				// Disabled items keep the visibility they had when listed. Remembered hiding is
				// dropped first, and ApplyViewportColumns then applies it again.
				grid_.Columns[item.columnName].Visible = item.Disable() ? item.initVisible : item.Checked;
			}
			SetDisplayOrder(list.Items.Cast<CustomizeColumnsItem>().Select(item => grid_.Columns[item.columnName]).ToList());
			ApplyViewportColumns();
		}

		// Puts these columns first, in this order. Mono's grid puts a column moved onto the index of
		// one with a lower column index after it: that one then goes to the end, freeing the place.
		internal void SetDisplayOrder(IList<DataGridViewColumn> order)
		{
			for (int i = 0; i < order.Count; i++)
			{
				order[i].DisplayIndex = i;
				// Positions below i are already final, and moving a column at i to the end leaves
				// them alone.
				if (order[i].DisplayIndex != i)
					grid_.Columns.Cast<DataGridViewColumn>().First(c => c.DisplayIndex == i).DisplayIndex = grid_.Columns.Count - 1;
			}
		}
		#endregion
	}
}
