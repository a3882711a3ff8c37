/*
 * Paints a column header of the layer grid in the grid's theme, or uses the standard header
 * painting when the grid has no themed style. The themed path fills the background, draws a
 * divider on the right edge and then works inward. It shrinks the text area by the divider, a
 * border, and an optional sort arrow, then draws ellipsized single-line text in what is left. All
 * sizes are multiplied by the DPI scale of the graphics.
 */
using System.Windows.Forms;
using System.Drawing;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Windows;
using Autodesk.Windows.Forms;

namespace Autodesk.AutoCAD.LayerManager {
	internal class LayerGridColumnHeaderCell : DataGridViewColumnHeaderCell {
		public const int BorderThickness = 1;
		public const int DividerThickness = 2;
		public const int ArrowSize = 4;

		protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts) {
			ThemedDataGridViewCellStyle themedCellStyle = (DataGridView as LayerGrid)?.ThemedCellStyle;

			if (themedCellStyle == null) {
				base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
				return;
			}

			graphics.FillRectangle(themedCellStyle.HeaderBackgroundBrush, cellBounds);

			ScaleFactor2D scale = graphics.DpiValue2D().ToScaleFactor();

			// The divider is at least one scaled border width and never wider than the cell; at
			// scale 2 with a column DividerWidth of 0 it is 2 pixels.
			int dividerWidth = System.Math.Min(System.Math.Max(BorderThickness * scale.X, OwningColumn.DividerWidth), cellBounds.Width);
			graphics.FillRectangle(themedCellStyle.HeaderDividerBrush, cellBounds.Right - dividerWidth, cellBounds.Top, dividerWidth, cellBounds.Height);

			cellBounds.Width -= dividerWidth;
			// Trims a scaled border from every side so the arrow and text stay off the edges.
			cellBounds.Inflate(-BorderThickness * scale.X, -BorderThickness * scale.Y);

			int arrowSize = ArrowSize * scale.X;

			// The arrow is two arrow sizes wide, so it is drawn only when the content is wider
			// than that.
			if (SortGlyphDirection != SortOrder.None && cellBounds.Width > arrowSize * 2) {
				// Centres the arrow vertically: with height 20 and arrowSize 8, topArrow is Top+6
				// and bottomArrow is Bottom-6, an 8-pixel-tall triangle.
				int topArrow = cellBounds.Top + (cellBounds.Height - arrowSize) / 2;
				int bottomArrow = cellBounds.Bottom - (cellBounds.Height - arrowSize) / 2;

				// Ascending puts the apex at the top, so the triangle points up; descending points
				// it down.
				graphics.FillPolygon(themedCellStyle.HeaderArrowBrush, (SortGlyphDirection == SortOrder.Ascending) ?
					new Point[] {
						new Point(cellBounds.Right, bottomArrow),
						new Point(cellBounds.Right - arrowSize * 2, bottomArrow),
						new Point(cellBounds.Right - arrowSize, topArrow)
					} :
					new Point[] {
						new Point(cellBounds.Right, topArrow),
						new Point(cellBounds.Right - arrowSize * 2, topArrow),
						new Point(cellBounds.Right - arrowSize, bottomArrow)
					}
				);

				// Keeps the arrow's space so the text never overlaps it.
				cellBounds.Width -= arrowSize * 2;
			}

			// NoPrefix shows '&' literally rather than as a mnemonic underline.
			TextRenderer.DrawText(graphics, formattedValue as string, cellStyle.Font, cellBounds, themedCellStyle.HeaderTextColor, TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix | TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
		}
	}
}
