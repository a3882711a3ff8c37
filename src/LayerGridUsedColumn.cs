/*
 * Draws one image per row from an image list, centered horizontally in the cell, and repaints the
 * whole column whenever the view manager raises its current-layer-changed event; the constructor
 * subscribes and Dispose unsubscribes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.LayerManager
{
    internal class LayerGridUsedColumn : LayerGridBaseColumn
    {
        public LayerGridUsedColumn(LayerViewManager mgr, string dataPropertyName, string headerText, LayerPropertyPainter painter, ImageList icons)
            : base(mgr, dataPropertyName, headerText, painter, null)
        {
            icons_ = icons;
            mgr_.CurrentLayerChanged += new LayerViewManager.CurrentItemChangedHandler(mgr_CurrentLayerChanged);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                mgr_.CurrentLayerChanged -= new LayerViewManager.CurrentItemChangedHandler(mgr_CurrentLayerChanged);
            base.Dispose(disposing);
        }

        private void mgr_CurrentLayerChanged(object sender, LayerViewManager.CurrentItemChangedEventArgs e)
        {
            // Invalidates the entire column, not single cells, so every row repaints.
            DataGridView.InvalidateColumn(this.Index);
        }

        public override void PaintForeground(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush foreBrush)
        {
            // Left offset that centers the icon, e.g. cell 40 wide, icon 16 gives (40-16)/2 = 12;
            // cells narrower than the icon draw nothing.
            int w = bounds.Width - icons_.ImageSize.Width;
            w /= 2;

            if (w < 0)
                return;

            FilterRecord rec = source.List[rowNum] as FilterRecord;
            // Rows that are not FilterRecord fall back to base painting.
            if (rec != null)
                icons_.Draw(g, bounds.X + w, bounds.Y, rec.LayerFilterProxy.TreeNode.ImageIndex);
            else
                base.PaintForeground(g, bounds, source, rowNum, foreBrush);
        }

        private ImageList icons_;
    }
}
