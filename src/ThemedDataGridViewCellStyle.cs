/*
 * Adapts the palette theme to the WinForms controls used by the layer grid.
 * ThemedDataGridViewCellStyle copies the theme's WPF colors into System.Drawing colors and brushes
 * once, when it is constructed, so a new instance is needed to pick up a different theme.
 * FilterGridTextBox changes how the text box handles key messages.
 */
using System.Windows.Forms;
using Autodesk.Windows.Themes;
using Autodesk.Windows.Palettes;

using Drawing = System.Drawing;
using Media = System.Windows.Media;
using System.Drawing;
using Autodesk.Windows.Forms;

namespace Autodesk.AutoCAD.LayerManager
{
    internal class FilterGridTextBox : System.Windows.Forms.TextBox
    {
        /// <summary>
        /// Goes around the base route, which first offers the key message to the parent's
        /// ProcessKeyPreview, so the parent control can't intercept keys typed here.
        /// </summary>
        protected override bool ProcessKeyMessage(ref System.Windows.Forms.Message m)
        {
            return ProcessKeyEventArgs(ref m);
        }
    }

    internal class ThemedDataGridViewCellStyle :
            System.Windows.Forms.DataGridViewCellStyle
    {
        internal ThemedDataGridViewCellStyle(OverridePaletteTheme theme)
        {
            // Everything below is read once from this theme, and later theme changes don't reach
            // this instance.
            PaletteTheme pt = theme.Theme;

            BackColor = FromMediaColor(pt.PaletteTreeOrListBackgroundColor);

            SelectionBackgroundTopColor = FromMediaColor(pt.ListBoxSelectBackgroundTopColor);
            SelectionBackgroundBottomColor = FromMediaColor(pt.ListBoxSelectBackgroundBottomColor);
            // The plain selection color takes the gradient's top color, for drawing code that
            // paints a single color.
            SelectionBackColor = SelectionBackgroundTopColor;

            // Hover uses the theme's inactive-selection colors, so hover and unfocused selection
            // look the same.
            HoverBackgroundTopColor = FromMediaColor(pt.ListBoxSelectInactiveBackgroundTopColor);
            HoverBackgroundBottomColor = FromMediaColor(pt.ListBoxSelectInactiveBackgroundBottomColor);

            ForeColor = FromMediaColor(pt.ListBoxTextColor);
            SelectionForeColor = FromMediaColor(pt.ListBoxSelectTextColor);
            SelectionDisabledForeColor = FromMediaColor(pt.ListBoxSelectDisabledTextColor);
            DisabledTextColor = FromMediaColor(pt.ListBoxDisabledTextColor);
            UnfocusSelectionTextColor = FromMediaColor(pt.ListBoxSelectInactiveTextColor);
            // Takes the same theme color as SelectionForeColor.
            HoverTextColor = FromMediaColor(pt.ListBoxSelectTextColor);
            FocusColor = FromMediaColor(pt.TextInputActiveBackgroundTopColor);

            HeaderBackgroundBrush = new SolidBrush(FromMediaColor(pt.ListBoxColumnHeaderBackgroundTopColor));
            HeaderTextColor = FromMediaColor(pt.ListBoxColumnHeaderTextColor);
            HeaderArrowBrush = new SolidBrush(FromMediaColor(pt.ListBoxColumnHeaderArrowColor));
            HeaderDividerBrush = new SolidBrush(FromMediaColor(pt.ListBoxColumnHeaderBorderColor));
            ColumnDividerBrush = new SolidBrush(FromMediaColor(pt.ListBoxGridColor));
            // Built from DisabledTextColor, so it must come after that color is set.
            DisabledTextBrush = new SolidBrush(DisabledTextColor);
        }

        internal Color SelectionDisabledForeColor { get; private set; }
        internal Color DisabledTextColor { get; set; }
        internal Color UnfocusSelectionTextColor { get; set; }
        internal Color HoverTextColor { get; set; }
        internal Color FocusColor { get; private set; }

        internal Color SelectionBackgroundTopColor { get; set; }
        internal Color SelectionBackgroundBottomColor { get; set; }
        /// <summary>
        /// Reads the hover bottom color, which comes from the theme's inactive-selection bottom
        /// color.
        /// </summary>
        internal Color UnfocusSelectBackgroundColor { get { return HoverBackgroundBottomColor; } }

        internal Color HoverBackgroundTopColor { get; set; }
        internal Color HoverBackgroundBottomColor { get; private set; }

        internal Brush HeaderBackgroundBrush { get; private set; }
        internal Color HeaderTextColor { get; private set; }
        internal Brush HeaderArrowBrush { get; private set; }
        internal Brush HeaderDividerBrush { get; private set; }
        internal Brush ColumnDividerBrush { get; set; }
        internal Brush DisabledTextBrush { get; set; }

        /// <summary>
        /// Copies all four channels, alpha included, so a translucent theme color stays
        /// translucent.
        /// </summary>
        internal static Color FromMediaColor(Media.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }

}
