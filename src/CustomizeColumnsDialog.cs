/*
 * Shows a fixed-size dialog whose checkbox ListView lists columns that can be checked, selected
 * and reordered. Move Up and Move Down shift each selected item one place, except a selected run
 * already against the top or bottom. Select All and Clear All change the selection, not the
 * checks. The move buttons are enabled only while something is selected. Each row is a
 * CustomizeColumnsItem, and when its Disable reports a locked column, the ItemCheck handler puts
 * the check back to the row's starting value. LayerColumnListView is internal, so other code in
 * the assembly can fill and read it.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Windows.Forms;
using System;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.Internal.Forms;
using HelpProvider = Autodesk.AutoCAD.Internal.Forms.HelpProvider;

namespace Autodesk.AutoCAD.LayerManager
{
	public class CustomizeColumnsDialog : System.Windows.Forms.Form
	{
		#region Constructor, AdditionalInitialization and other initialization methods

		public CustomizeColumnsDialog()
		{
			helpProvider_ = new HelpProvider();
			helpProvider_.HelpTopic = "CustomizeLayerColumnsDialog";

			// Required for Windows Form Designer support.
			InitializeComponent();
			LayerColumnListView.EnableAutoScaleColumnHeader(this);

			AdditionalInitialization();

			// The controls are created in InitializeComponent, so they can be registered with the
			// help provider only after it has run.
			helpProvider_.Add(Button_MoveUp, HIDC_CUSTOMIZECOLUMNS_MOVEUP);
			helpProvider_.Add(Button_MoveDown, HIDC_CUSTOMIZECOLUMNS_MOVEDOWN);
			helpProvider_.Add(Button_SelectAll, HIDC_CUSTOMIZECOLUMNS_SELECTALL);
			helpProvider_.Add(Button_ClearAll, HIDC_CUSTOMIZECOLUMNS_CLEARALL);
			helpProvider_.Add(LayerColumnListView, HIDC_CUSTOMIZECOLUMNS_COLUMNLIST);
			helpProvider_.Add(label1, HIDC_CUSTOMIZECOLUMNS_LABEL);
			helpProvider_.Add(Button_Help, HelpProvider.HIDHELP);
			helpProvider_.Add(Button_OK, HelpProvider.HIDOK);
			helpProvider_.Add(Button_Cancel, HelpProvider.HIDCANCEL);
		}

		/// <summary>
		/// After the normal scaling, the same factor is also passed on to OnScaleControl.
		/// </summary>
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);
			this.OnScaleControl(factor);
		}

		/// <summary>
		/// Nothing is selected when the dialog opens, so both move buttons start disabled until
		/// ListBox_OnSelectionChanged turns them on.
		/// </summary>
		private void AdditionalInitialization()
		{
			Button_MoveUp.Enabled = false;
			Button_MoveDown.Enabled = false;
		}

		private void MoveUp_OnClick(object sender, EventArgs e)
		{
			if (LayerColumnListView.SelectedIndices.Count <= 0)
				return;

			// Stays true while the scan is inside a selected run that begins at index 0; that run
			// cannot move up, so it is skipped.
			bool first = false;
			int count = LayerColumnListView.Items.Count;
			for(int i = 0; i < count; i++)
			{
				bool curr = LayerColumnListView.Items[i].Selected;
				if(i == 0 && curr == true)
					first = true;
				else if(curr == false)
					first = false;
				
				if(i != 0 && curr == true && first == false)
				{
					ListViewItem move = LayerColumnListView.Items[i];
					// Removing item i and reinserting it at i-1 swaps it with the item above, and
					// later indices are unchanged, so the loop can continue. Example: A,B,C,D with
					// A,B,D selected; A and B are pinned, C clears the flag, D moves, giving
					// A,B,D,C.
					LayerColumnListView.Items.Remove(move);
					LayerColumnListView.Items.Insert(i-1, move);
				}
			}
		}

		/// <summary>
		/// Mirrors MoveUp_OnClick from the bottom. A selected run touching the last index stays
		/// put, and each other selected item swaps with the item below it. Example: A,B,C,D with
		/// A,C,D selected; C and D are pinned, B clears the flag, A moves, giving B,A,C,D.
		/// </summary>
		private void MoveDown_OnClick(object sender, EventArgs e)
		{
			if (LayerColumnListView.SelectedIndices.Count <= 0)
				return;

			bool last = false;
			int count = LayerColumnListView.Items.Count;
			
			for (int i = count - 1 ; i >= 0; i--)
			{
				bool curr = LayerColumnListView.Items[i].Selected;
				if (i == (count - 1) && curr == true)
					last = true;
				else if (curr == false)
					last = false;
				
				if (i != (count - 1) && curr == true && last == false)
				{
					ListViewItem move = LayerColumnListView.Items[i];
					LayerColumnListView.Items.Remove(move);
					LayerColumnListView.Items.Insert(i + 1, move);
				}
			}
		}

		/// <summary>
		/// Selects every row; check boxes are left as they are.
		/// </summary>
		private void SelectAll_OnClick(object sender, EventArgs e)
		{
			int count = LayerColumnListView.Items.Count;
			for(int i = 0; i < count; i++)
			{
				LayerColumnListView.Items[i].Selected = true;
			}
		}

		private void ClearAll_OnClick(object sender, EventArgs e)
		{
			int count = LayerColumnListView.Items.Count;
			for (int i = 0; i < count; i++)
			{
				LayerColumnListView.Items[i].Selected = false;
			}
		}

		private void Help_OnClick(object sender, EventArgs e)
		{
			this.helpProvider_.InvokeHelp();
		}

		private void ListBox_OnSelectionChanged(object sender, EventArgs e)
		{
			if (LayerColumnListView.SelectedIndices.Count <= 0)
			{
				Button_MoveUp.Enabled = false;
				Button_MoveDown.Enabled = false;
			}
			else
			{
				Button_MoveUp.Enabled = true;
				Button_MoveDown.Enabled = true;
			}
		}

		/// <summary>
		/// Runs before a check box changes, and ignores indices outside the list. For a row whose
		/// Disable returns true, NewValue is reset to the state matching initVisible, so clicking a
		/// locked column leaves it unchanged.
		/// </summary>
		private void ListBox_OnItemCheck(object sender, ItemCheckEventArgs e)
		{
			int i = e.Index;
			if(i < 0 || i >= LayerColumnListView.Items.Count)
				return;

			CustomizeColumnsItem item = LayerColumnListView.Items[i] as CustomizeColumnsItem;
			
			if(item.Disable())
				e.NewValue = item.initVisible == true ? CheckState.Checked : CheckState.Unchecked;

		}
		#endregion

		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomizeColumnsDialog));
			this.Button_Help = new System.Windows.Forms.Button();
			this.Button_MoveUp = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.Button_MoveDown = new System.Windows.Forms.Button();
			this.Button_SelectAll = new System.Windows.Forms.Button();
			this.Button_ClearAll = new System.Windows.Forms.Button();
			this.LayerColumnListView = new System.Windows.Forms.ListView();
			this.NameColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.Button_Cancel = new System.Windows.Forms.Button();
			this.Button_OK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// Button_Cancel
			// 
			resources.ApplyResources(this.Button_Cancel, "Button_Cancel");
			this.Button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Button_Cancel.Name = "Button_Cancel";
			this.Button_Cancel.UseVisualStyleBackColor = true;
			// 
			// Button_OK
			// 
			resources.ApplyResources(this.Button_OK, "Button_OK");
			this.Button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Button_OK.Name = "Button_OK";
			this.Button_OK.UseVisualStyleBackColor = true;
			// 
			// Button_Help
			// 
			resources.ApplyResources(this.Button_Help, "Button_Help");
			this.Button_Help.Name = "Button_Help";
			this.Button_Help.UseVisualStyleBackColor = true;
			this.Button_Help.Click += new System.EventHandler(this.Help_OnClick);
			// 
			// Button_MoveUp
			// 
			resources.ApplyResources(this.Button_MoveUp, "Button_MoveUp");
			this.Button_MoveUp.Name = "Button_MoveUp";
			this.Button_MoveUp.UseVisualStyleBackColor = true;
			this.Button_MoveUp.Click += new System.EventHandler(this.MoveUp_OnClick);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// Button_MoveDown
			// 
			resources.ApplyResources(this.Button_MoveDown, "Button_MoveDown");
			this.Button_MoveDown.Name = "Button_MoveDown";
			this.Button_MoveDown.UseVisualStyleBackColor = true;
			this.Button_MoveDown.Click += new System.EventHandler(this.MoveDown_OnClick);
			// 
			// Button_SelectAll
			// 
			resources.ApplyResources(this.Button_SelectAll, "Button_SelectAll");
			this.Button_SelectAll.Name = "Button_SelectAll";
			this.Button_SelectAll.UseVisualStyleBackColor = true;
			this.Button_SelectAll.Click += new System.EventHandler(this.SelectAll_OnClick);
			// 
			// Button_ClearAll
			// 
			resources.ApplyResources(this.Button_ClearAll, "Button_ClearAll");
			this.Button_ClearAll.Name = "Button_ClearAll";
			this.Button_ClearAll.UseVisualStyleBackColor = true;
			this.Button_ClearAll.Click += new System.EventHandler(this.ClearAll_OnClick);
			// 
			// LayerColumnListView
			// 
			resources.ApplyResources(this.LayerColumnListView, "LayerColumnListView");
			this.LayerColumnListView.CheckBoxes = true;
			this.LayerColumnListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.NameColumnHeader});
			this.LayerColumnListView.FullRowSelect = true;
			this.LayerColumnListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.LayerColumnListView.HideSelection = false;
			this.LayerColumnListView.Name = "LayerColumnListView";
			this.LayerColumnListView.ShowGroups = false;
			this.LayerColumnListView.UseCompatibleStateImageBehavior = false;
			this.LayerColumnListView.View = System.Windows.Forms.View.List;
			this.LayerColumnListView.SelectedIndexChanged += new System.EventHandler(this.ListBox_OnSelectionChanged);
			this.LayerColumnListView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.ListBox_OnItemCheck);
			// 
			// NameColumnHeader
			// 
			resources.ApplyResources(this.NameColumnHeader, "NameColumnHeader");
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.LayerColumnListView);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.Button_OK);
			this.Controls.Add(this.Button_Cancel);
			this.Controls.Add(this.Button_ClearAll);
			this.Controls.Add(this.Button_SelectAll);
			this.Controls.Add(this.Button_MoveDown);
			this.Controls.Add(this.Button_MoveUp);
			this.Controls.Add(this.Button_Help);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CustomizeColumnsDialog";
			this.ShowInTaskbar = false;
			this.EnableDefaultAutoScale(AutoScaleMode.Dpi, true);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.ComponentModel.IContainer components = null;
		#endregion
		
		#region Members
		
		private AutoCAD.Internal.Forms.HelpProvider helpProvider_;
		
		#region contextual help strings
		/// <summary>
		/// Context help string if the user clicks on the MoveUp button
		/// </summary>
		private const string HIDC_CUSTOMIZECOLUMNS_MOVEUP = "HIDC_CUSTOMIZECOLUMNS_MOVEUP";

		/// <summary>
		/// Context help string if the user clicks on the MoveDown button
		/// </summary>
		private const string HIDC_CUSTOMIZECOLUMNS_MOVEDOWN = "HIDC_CUSTOMIZECOLUMNS_MOVEDOWN";

		/// <summary>
		/// Context help string if the user clicks on the SelectAll button
		/// </summary>
		private const string HIDC_CUSTOMIZECOLUMNS_SELECTALL = "HIDC_CUSTOMIZECOLUMNS_SELECTALL";

		/// <summary>
		/// Context help string if the user clicks on the ClearAll button
		/// </summary>
		private const string HIDC_CUSTOMIZECOLUMNS_CLEARALL = "HIDC_CUSTOMIZECOLUMNS_CLEARALL";

		/// <summary>
		/// Context help string if the user clicks on the ColumnList
		/// </summary>
		private const string HIDC_CUSTOMIZECOLUMNS_COLUMNLIST = "HIDC_CUSTOMIZECOLUMNS_COLUMNLIST";

		/// <summary>
		/// Context help string if the user clicks on the Label
		/// </summary>
		private const string HIDC_CUSTOMIZECOLUMNS_LABEL = "HIDC_CUSTOMIZECOLUMNS_LABEL";

		#endregion

		#region controls in CustomizeColumnsDialog.cs.
		/// <summary>
		/// 'Cancel' button
		/// </summary>
		private System.Windows.Forms.Button Button_Cancel;

		/// <summary>
		/// 'OK' button
		/// </summary>
		private System.Windows.Forms.Button Button_OK;

		/// <summary>
		/// 'Help' button
		/// </summary>
		private System.Windows.Forms.Button Button_Help;


		/// <summary>
		/// 'Move Up' button
		/// </summary>
		private System.Windows.Forms.Button Button_MoveUp;

		private System.Windows.Forms.Label label1;

		/// <summary>
		/// 'Move Down' button
		/// </summary>
		private System.Windows.Forms.Button Button_MoveDown;

		/// <summary>
		/// 'Select All' button
		/// </summary>
		private System.Windows.Forms.Button Button_SelectAll;

		/// <summary>
		/// 'Clear All' button
		/// </summary>
		private System.Windows.Forms.Button Button_ClearAll;
		#endregion

		#region misc controls

		/// <summary>
		/// Listview which has the names of all the columns that can be shown in
		/// Layer Manager
		/// </summary>
		internal System.Windows.Forms.ListView LayerColumnListView;

		/// <summary>
		/// ListView Column which holds the Name of all the columns
		/// </summary>
		private System.Windows.Forms.ColumnHeader NameColumnHeader;
		#endregion
		#endregion
	}

	/// <summary>
	/// A list row that carries the column's internal name beside its displayed text, plus whether
	/// the column was visible when the row was made.
	/// </summary>
	internal class CustomizeColumnsItem : System.Windows.Forms.ListViewItem
	{
		/// <summary>
		/// Compared against fixed names in Disable; the displayed text is dispName, passed to the
		/// base constructor.
		/// </summary>
		public string	columnName;
		/// <summary>
		/// The check state a locked row falls back to when clicked.
		/// </summary>
		public bool		initVisible;

		public CustomizeColumnsItem(string colName, string dispName, bool visible)
			: base(dispName)
		{
			columnName = colName;
			initVisible = visible;
		}

		/// <summary>
		/// Returns true when the column's visibility may not change. This holds always for the Name
		/// column, and for the two plot style columns while the PSTYLEMODE system variable, read as
		/// a short, equals 1.
		/// </summary>
		public bool Disable()
		{
			if (columnName == "Name")
				return true;

			// When UI is in classic mode, Plot Style Name column
			// should not be shown
			if ((short)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("PSTYLEMODE") == 1)
			{
				if (columnName == "PlotStyleName" || columnName == "ViewportPlotStyleName")
					return true;
			}

			return false;
		}
	}
}
