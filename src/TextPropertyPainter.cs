/*
 * Paints a property value as one unwrapped, vertically centred line of text set in a few pixels
 * from the cell's left edge, ending in an ellipsis when it does not fit, and measures the size
 * that text needs. The one-brush Paint overload turns the value into text through GetText. Both
 * other overloads end in it: one passes the window-text brush, and the other passes the read-only
 * brush when the painter was built read-only.
 */
using System;
using System.Drawing;

namespace Autodesk.AutoCAD.LayerManager
{
	/// <summary>
	/// Draws one property of a record in a cell (and in the filter dialog's drop-downs).
	/// </summary>
	internal abstract class LayerPropertyPainter
	{
		public virtual int PreferredCellHeight { get { return 16; } }

		public void Paint(AbstractRecord ar, object val, Graphics g, Rectangle bounds, Font font)
		{
			Paint(ar, val, g, bounds, font, SystemBrushes.WindowText);
		}

		public abstract void Paint(AbstractRecord ar, object val, Graphics g, Rectangle bounds, Font font, Brush foreBrush);

		public abstract void Paint(AbstractRecord ar, object val, Graphics g, Rectangle bounds, Font font,
			Brush foreBrush, Brush readOnlyForeBrush);

		public virtual string GetText(object val)
		{
			// Null and DBNull both show as an empty cell rather than as their own text.
			return (val == null || val == DBNull.Value) ? "" : val.ToString();
		}

		public abstract Size MeasureItem(object val, Graphics g, Rectangle bounds, Font font);
	}

	internal class TextPropertyPainter : LayerPropertyPainter
	{
		private bool bReadOnly_;

		// bReadOnly: the text is drawn with the read-only brush
		public TextPropertyPainter(bool bReadOnly)
		{
			bReadOnly_ = bReadOnly;
		}

		public override void Paint(AbstractRecord ar, object val, Graphics g, Rectangle bounds, Font font, Brush foreBrush)
		{
			int offset = GetTextOffset(bounds, font);
			// The offset is taken off the width as well as added to X, so the text stays inside
			// the cell: with offset 2, a cell at X=10 and 100 wide draws into X=12, 98 wide.
			DrawString(g, GetText(val), new Rectangle(bounds.X + offset, bounds.Y, bounds.Width - offset, bounds.Height), font, foreBrush);
		}

		public override void Paint(AbstractRecord ar, object val, Graphics g, Rectangle bounds, Font font,
			Brush foreBrush, Brush readOnlyForeBrush)
		{
			Paint(ar, val, g, bounds, font, bReadOnly_ ? readOnlyForeBrush : foreBrush);
		}

		public override Size MeasureItem(object val, Graphics g, Rectangle bounds, Font font)
		{
			Size sz = MeasureString(g, GetText(val), font);
			// The offset counts on both sides, so text measuring 40 pixels gives a width of 44
			// with the default offset of 2.
			sz.Width += 2 * GetTextOffset(bounds, font);
			return sz;
		}

		protected virtual int GetTextOffset(Rectangle bounds, Font font)
		{
			return 2;
		}

		protected void DrawString(Graphics g, string text, Rectangle bounds, Font font, Brush brush)
		{
			using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
			{
				sf.LineAlignment = StringAlignment.Center;
				sf.Trimming = StringTrimming.EllipsisCharacter;
				g.DrawString(text, font, brush, bounds, sf);
			}
		}

		protected Size MeasureString(Graphics g, string text, Font font)
		{
			// The float measurement is rounded up, so a width of 40.3 becomes 41 rather than 40.
			return Size.Ceiling(g.MeasureString(text, font));
		}
	}
}
