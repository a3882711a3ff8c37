namespace Autodesk.AutoCAD.LayerManager
{
	using System;
	using System.Windows.Forms;

	// A ribbon tool bar button doing what the control's tool strip item does
	internal class RibbonToolBarButton : WPFItem
	{
		private ToolStripItem item_;

		internal RibbonToolBarButton(ToolStripItem item)
		{
			item_ = item;
		}

		public void PerformClick()
		{
			item_.PerformClick();
		}
	}

	// The control's search box hosted in the ribbon
	internal class RibbonForm : WPFHwndItem
	{
		internal RibbonForm(IntPtr handle)
			: base(handle)
		{
		}
	}
}
