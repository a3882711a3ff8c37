/*
 * Draws the contents of layer grid cells and reports their size. IconPropertyPainter draws one
 * image from an ImageList per cell, picking the index through the virtual GetIcon.
 * StatusIconPropertyPainter and PlottablePropertyPainter override GetIcon only, to map status
 * values or the defpoints layer to extra icons. LineWeightPropertyPainter draws a bar as thick as
 * the lineweight and puts the converter's text to its right. FillColumnPropertyPainter draws
 * nothing and measures as zero.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Windows.Forms;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Colors;

namespace Autodesk.AutoCAD.LayerManager
{
	class IconPropertyPainter : LayerPropertyPainter
	{
		protected ImageList icons_;
		/// <summary>
		/// These are indexes into icons_: used for true, unused for false, and null for
		/// DBNull.Value.
		/// </summary>
		protected int usedIcon_, unusedIcon_, nullIcon_;
		protected bool alignLeft_;

		public IconPropertyPainter(ImageList icons, int usedIcon, int unusedIcon, int nullIcon)
		{
			icons_ = icons;
			usedIcon_ = usedIcon;
			unusedIcon_ = unusedIcon;
			nullIcon_ = nullIcon;
			alignLeft_ = false;
		}

		public IconPropertyPainter(ImageList icons, int usedIcon, int unusedIcon, int nullIcon, bool alignLeft)
		{
			icons_ = icons;
			usedIcon_ = usedIcon;
			unusedIcon_ = unusedIcon;
			nullIcon_ = nullIcon;
			alignLeft_ = alignLeft;
		}

		public override int PreferredCellHeight { get { return icons_ == null ? base.PreferredCellHeight : icons_.ImageSize.Height; } }

		public override void Paint(AbstractRecord ar, object val, Graphics g,
								Rectangle bounds, Font font, Brush foreBrush)
		{
			// Horizontal alignment...
			int xOffset = 0;

			// Integer centring: a 40-pixel cell with a 16-pixel icon gives an xOffset of 12. With
			// left alignment the icon sits flush at bounds.X.
			if (!alignLeft_)
				xOffset = (bounds.Width - icons_.ImageSize.Width) / 2;
			// Vertical alignment is always middle...
			int yOffset = (bounds.Height - icons_.ImageSize.Height) / 2;

			int icon = GetIcon(ar, val);
			if (icon >= 0)
			{
				// The clip is narrowed to the cell so an icon taller or wider than the cell cannot
				// spill into its neighbours. Clip and interpolation are restored afterwards
				// because the same Graphics goes on to paint other cells.
				System.Drawing.Region oldClip = g.Clip;
				g.Clip = new System.Drawing.Region(bounds);
                InterpolationMode oldInterpolationMode = g.InterpolationMode;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				icons_.Draw(g,
							   bounds.X + xOffset, bounds.Y + yOffset,
							   icons_.ImageSize.Width, icons_.ImageSize.Height,
							   icon);
				g.Clip = oldClip;
                g.InterpolationMode = oldInterpolationMode;
            }
		}

		public override void Paint(AbstractRecord ar, object val, Graphics g,
								Rectangle bounds, Font font, 
								Brush foreBrush, Brush readOnlyForeBrush)
		{
			// Ignore the readOnlyForeBrush...

			Paint(ar, val, g, bounds, font, foreBrush);
		}

		/// <summary>
		/// A return of -1 makes Paint draw nothing, which happens only for a null value. Any value
		/// other than null or DBNull.Value must be a boxed bool.
		/// </summary>
		protected virtual int GetIcon(AbstractRecord ar, object val)
		{
			if (val == null)
				return -1;
			else if (val == DBNull.Value)
				return nullIcon_;
			if (!(bool)val)
				return unusedIcon_;
			return usedIcon_;
		}

		public override Size MeasureItem(object val, Graphics g, Rectangle bounds, Font font)
		{
            // The width is the icon width plus 4 units of padding on each side, multiplied by a
            // scale factor taken from the Graphics DPI. The height is the icon height alone.
            return new Size(icons_.ImageSize.Width + (4 + 4) * g.DpiValue2D().X.ToScaleFactor(), icons_.ImageSize.Height);
        }
	}

	class StatusIconPropertyPainter : IconPropertyPainter
	{
		int erasedIcon_, currentIcon_;
		int vp_usedIcon_, vp_unusedIcon_;
		int currentVPOverrideIcon_;
		int xrefOvr_usedIcon_, xrefOvr_unusedIcon_;
		int genericOvr_usedIcon_, genericOvr_unusedIcon_;

		public StatusIconPropertyPainter(
				ImageList icons,
				int usedIcon, int unusedIcon, int nullIcon, int erasedIcon,
				int currentIcon,
				int vp_usedIcon, int vp_unusedIcon, int currentVPOverrideIcon,
				int xrefOvr_usedIcon, int xrefOvr_unusedIcon, int genericOvr_usedIcon, int genericOvr_unusedIcon)
			: base(icons, usedIcon, unusedIcon, nullIcon, true)
		{
			erasedIcon_ = erasedIcon;
			currentIcon_ = currentIcon;
			vp_usedIcon_ = vp_usedIcon;
			vp_unusedIcon_ = vp_unusedIcon;
			currentVPOverrideIcon_ = currentVPOverrideIcon;
			xrefOvr_usedIcon_ = xrefOvr_usedIcon;
			xrefOvr_unusedIcon_ = xrefOvr_unusedIcon;
			genericOvr_usedIcon_ = genericOvr_usedIcon;
			genericOvr_unusedIcon_ = genericOvr_unusedIcon;
		}

		protected override int GetIcon(AbstractRecord ar, object val)
		{
			if (val == null)
				return -1;
			else if (val == DBNull.Value)
				return nullIcon_;

			// In most cases the val will be the same as the StatusType enum return,
			// but lock is a bool and requires more attention.
			if (val is bool)
			{
				bool lock_status = (bool)val;
				if (lock_status)
					return usedIcon_;
				else
					return unusedIcon_;
			}

			switch ((AbstractRecord.StatusType)val)
			{
			// kNull shows the unused icon and not nullIcon_. nullIcon_ is used only for
			// DBNull.Value and for any StatusType value this switch does not list.
			case AbstractRecord.StatusType.kNull: return unusedIcon_;
			case AbstractRecord.StatusType.kUsed: return usedIcon_;
			case AbstractRecord.StatusType.kCurrent: return currentIcon_;
			case AbstractRecord.StatusType.kVPUsed: return vp_usedIcon_;
			case AbstractRecord.StatusType.kVPUnused: return vp_unusedIcon_;
			case AbstractRecord.StatusType.kVPCurrent: return currentVPOverrideIcon_;
			case AbstractRecord.StatusType.kErased: return erasedIcon_;
			case AbstractRecord.StatusType.kXrefOvrUsed: return xrefOvr_usedIcon_;
			case AbstractRecord.StatusType.kXrefOvrUnused: return xrefOvr_unusedIcon_;
			case AbstractRecord.StatusType.kGenericOvrUsed: return genericOvr_usedIcon_;
			case AbstractRecord.StatusType.kGenericOvrUnused: return genericOvr_unusedIcon_;
			}
			return nullIcon_;
		}
	}

	class PlottablePropertyPainter : IconPropertyPainter
	{
		int defLayerIcon_;

		public PlottablePropertyPainter(ImageList icons, int usedIcon, int unusedIcon, int nullIcon, int defLayerIcon)
			: base(icons, usedIcon, unusedIcon, nullIcon)
		{
			defLayerIcon_ = defLayerIcon;
		}

		protected override int GetIcon(AbstractRecord ar, object val)
		{
			// Only a LayerRecord can be the defpoints layer. It gets defLayerIcon_ whatever its
			// plottable value, and every other record falls through to the base bool mapping.
			if (ar is LayerRecord)
			{
				Database db = ((LayerRecord)ar).Database;
				ObjectId defpointId = SymbolUtilityServices.GetLayerDefpointsId(db);
				if (defpointId == ((LayerRecord)ar).ObjectId)
					return defLayerIcon_;
			}
			return base.GetIcon(ar, val);
		}
	}

	class LineWeightPropertyPainter : TextPropertyPainter
	{
		System.ComponentModel.TypeConverter converter_;

		public LineWeightPropertyPainter()
			: base(false)
		{
			converter_ = System.ComponentModel.TypeDescriptor.GetConverter(typeof(LineWeight));
		}

		public override string GetText(object val)
		{
			// Null, DBNull.Value and strings are left to the base painter's text, so only real
			// LineWeight values pass through the type converter.
			if (val == null || val == DBNull.Value || val is string)
				return base.GetText(val);
			return converter_.ConvertToString(val);
		}

		public override void Paint(AbstractRecord ar, object val, Graphics g,
								Rectangle bounds, Font font, Brush foreBrush)
		{
			// Get the text...
			string text = GetText(val);

			if (val != null && val != DBNull.Value && !(val is string))
			{
				// Draw a rectangle approximately the thickness of the lineweight
				// to the left of the text...
				int div = bounds.Width / 3;
				int width = LayerUtilities.LineWeightToPixel((LineWeight)val);
				if (width > bounds.Height)
					width = bounds.Height;
				// The bar is centred vertically: with bounds.Y 0, height 20 and thickness 4, it
				// starts at y 8.
				Rectangle thickRect = new Rectangle(bounds.X,
												    bounds.Y + bounds.Height / 2 - width / 2,
													div,
													width);
				g.FillRectangle(foreBrush, thickRect);

				// The text moves past the bar and a 4-pixel gap: a 90-pixel cell gives a 30-pixel
				// bar and text starting 34 pixels in, 56 pixels wide.
				bounds.X += div + 4;
				bounds.Width -= (div + 4);
			}

			DrawString(g, text, bounds, font, foreBrush);
		}

		public override void Paint(AbstractRecord ar, object val, Graphics g,
								Rectangle bounds, Font font, 
								Brush foreBrush, Brush readOnlyForeBrush)
		{
			Paint(ar, val, g, bounds, font, foreBrush);
		}

		public override Size MeasureItem(object val, Graphics g, Rectangle bounds, Font font)
		{
			string text = GetText(val);
			Size sz = MeasureString(g, text, font);
			if (val != null && val != DBNull.Value && !(val is string))
				// Add a bit for the lineweight rectangle...
				sz.Width = ((sz.Width + 4) * 3) / 2 + 1;
			return sz;
		}

		protected override int GetTextOffset(Rectangle bounds, Font font)
		{
			// This matches the one-third width that Paint gives the bar.
			return bounds.Width / 3;
		}
	}

	/// <summary>
	/// Paints an empty, zero-sized cell for the fill column, matching a descriptor that always
	/// reads as an empty string.
	/// </summary>
	class FillColumnPropertyPainter : LayerPropertyPainter
	{
		public FillColumnPropertyPainter()
		{
		}

		public override string GetText(object val)
		{
			return "";
		}

		public override void Paint(AbstractRecord ar, object val, Graphics g, Rectangle bounds, Font font, Brush foreBrush)
		{
		}

		public override void Paint(AbstractRecord ar, object val, Graphics g,
								Rectangle bounds, Font font, 
								Brush foreBrush, Brush readOnlyForeBrush)
		{
		}

		public override Size MeasureItem(object val, Graphics g, Rectangle bounds, Font font)
		{
			return new Size(0, 0);
		}
	}
}
