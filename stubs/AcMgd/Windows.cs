// Stand-in for AutoCAD's palette, window and property dialogs and for AdWindows' ribbon, DPI and theme
// types (AutoCAD cannot be had here). A PaletteSet wraps a plain Form; each property dialog is a plain
// Form with one input and OK/Cancel. Palettes are not themed here (the themed path is WPF).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Media = System.Windows.Media;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.Windows
{
	[Flags]
	public enum PaletteSetStyles { ShowPropertiesMenu = 2, ShowAutoHideButton = 4, ShowCloseButton = 8, PauseAutoRollupForChildModalDialog = 0x10000 }

	[Flags]
	public enum DockSides { None = 0, Left = 0x1000, Right = 0x2000, Top = 0x4000, Bottom = 0x8000 }

	public enum StateEventIndex { Hide = 0, Show = 1, ThemeChanged = 6 }

	public class PaletteSetStateEventArgs : EventArgs
	{
		public PaletteSetStateEventArgs(StateEventIndex state) { NewState = state; }
		public StateEventIndex NewState { get; }
	}

	public delegate void PaletteSetStateEventHandler(object sender, PaletteSetStateEventArgs e);

	/// <summary>A palette: a tool window owned by the main window; closing it hides it.</summary>
	public class PaletteSet
	{
		private readonly Form form_ = new Form { FormBorderStyle = FormBorderStyle.SizableToolWindow, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual };

		private static readonly RectangleConverter bounds_ = new RectangleConverter();

		/// <summary>Keeps its size and place in the profile under its Guid, as AutoCAD does.</summary>
		public PaletteSet(string name, Guid toolId)
		{
			form_.Text = name;
			string section = "PaletteSets/" + toolId.ToString("B");
			string bounds = (string)Application.UserConfigurationManager.OpenCurrentProfile().OpenSubsection(section).ReadProperty("Bounds", "");
			if (bounds.Length > 0)
				form_.Bounds = (Rectangle)bounds_.ConvertFromInvariantString(bounds);
			EventHandler save = (s, e) => Application.UserConfigurationManager.OpenCurrentProfile().OpenSubsection(section)
				.WriteProperty("Bounds", bounds_.ConvertToInvariantString(form_.Bounds));
			form_.LocationChanged += save;
			form_.SizeChanged += save;
			form_.FormClosing += (s, e) =>
			{
				if (e.CloseReason != CloseReason.UserClosing)
					return;
				e.Cancel = true;
				Visible = false;
			};
		}

		/// <summary>
		/// Here this is raised only from Visible, with Show or Hide. AutoCAD also raises it for
		/// other states such as ThemeChanged.
		/// </summary>
		public event PaletteSetStateEventHandler StateChanged;
		public string Name { get { return form_.Text; } set { form_.Text = value; } }
		/// <summary>
		/// Style, Dock, RolledUp and KeepFocus are only stored in this stub and change nothing on
		/// the form. In AutoCAD they set the palette's buttons, docking, rollup and focus handling.
		/// </summary>
		public PaletteSetStyles Style { get; set; }
		public DockSides Dock { get; set; }
		public bool RolledUp { get; set; }
		public bool KeepFocus { get; set; }
		public Size DeviceIndependentMinimumSize { get { return form_.MinimumSize; } set { form_.MinimumSize = value; } }
		/// <summary>
		/// The size is taken as pixels with no DPI scaling, unlike AutoCAD, which converts
		/// device-independent units to device pixels.
		/// </summary>
		public System.Windows.Size DeviceIndependentSize { set { form_.Size = new Size((int)value.Width, (int)value.Height); } }
		public Point Location { get { return form_.Location; } set { form_.Location = value; } }

		public bool Visible
		{
			get { return form_.Visible; }
			set
			{
				if (value == form_.Visible)
					return;
				if (value)
					form_.Show(Control.FromHandle(Application.MainWindow?.Handle ?? IntPtr.Zero));
				else
					form_.Hide();
				StateChanged?.Invoke(this, new PaletteSetStateEventArgs(value ? StateEventIndex.Show : StateEventIndex.Hide));
			}
		}

		/// <summary>
		/// The name is ignored and there are no tabs in this stub: each control fills the one form.
		/// AutoCAD adds a named palette tab for each control.
		/// </summary>
		public void Add(string name, Control control)
		{
			control.Dock = DockStyle.Fill;
			form_.Controls.Add(control);
		}
	}

	public class Window
	{
		public Window(IntPtr handle) { Handle = handle; }
		public IntPtr Handle { get; }
	}

	public static class WindowExtension
	{
		public static Point GetLocation(this Window window)
		{
			return Control.FromHandle(window.Handle)?.Location ?? Point.Empty;
		}
	}

	/// <summary>The plain dialog behind each stand-in property dialog: one input, OK and Cancel. As AutoCAD's
	/// dialogs return only a value they offer, OK keeps it open while the input is not one.</summary>
	public class StandInDialog : Form
	{
		protected readonly ComboBox input_ = new ComboBox { Dock = DockStyle.Top };

		public StandInDialog(string title)
		{
			Text = title;
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
			Controls.AddRange(new Control[] { input_, cancel, ok });
			AcceptButton = ok;
			CancelButton = cancel;
			ClientSize = new Size(260, 90);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			FormClosing += (s, e) => e.Cancel = DialogResult == DialogResult.OK && !IsValid;
		}

		protected virtual bool IsValid => true;

		/// <summary>
		/// In this stub only LineWeightDialog reads this; the colour dialog ignores it, unlike
		/// AutoCAD's, which then offers ByLayer and ByBlock.
		/// </summary>
		public bool IncludeByBlockByLayer { get; set; }
	}

	public class LineWeightDialog : StandInDialog
	{
		private static readonly LineWeightConverter converter_ = new LineWeightConverter();

		public LineWeightDialog() : base("Lineweight")
		{
			input_.DropDownStyle = ComboBoxStyle.DropDownList;
			Load += (s, e) => input_.Items.AddRange(Enum.GetValues(typeof(LineWeight)).Cast<LineWeight>()
				.Where(lw => IncludeByBlockByLayer || lw >= 0 || lw == LineWeight.ByLineWeightDefault)
				.Select(lw => converter_.ConvertToInvariantString(lw)).Distinct().ToArray());
		}

		protected override bool IsValid => input_.Items.Contains(input_.Text);

		public LineWeight LineWeight
		{
			get { return (LineWeight)converter_.ConvertFromInvariantString(input_.Text); }
			set { input_.Text = converter_.ConvertToInvariantString(value); input_.Items.Add(input_.Text); input_.SelectedItem = input_.Text; }
		}
	}

	public class PlotStyleDialog : StandInDialog
	{
		public PlotStyleDialog() : base("Select Plot Style") { }
		public string PlotStyle { get { return input_.Text; } set { input_.Text = value; } }
	}

	public class LinetypeDialog : StandInDialog
	{
		private Database Db => Application.DocumentManager.MdiActiveDocument.Database;

		public LinetypeDialog() : base("Select Linetype")
		{
			input_.Items.AddRange(Db.LinetypeTable.Select(id => (object)((SymbolTableRecord)id.Open(OpenMode.ForRead)).Name).ToArray());
		}

		protected override bool IsValid => Db.LinetypeTable.Has(input_.Text);

		public ObjectId Linetype
		{
			get { return Db.LinetypeTable[input_.Text]; }
			set { input_.Text = value.IsNull ? "" : ((SymbolTableRecord)value.Open(OpenMode.ForRead)).Name; }
		}
	}

	public class ColorDialog : StandInDialog
	{
		[Flags]
		public enum ColorTabs { ACITab = 1, TrueColorTab = 2, ColorBookTab = 4 }

		public ColorDialog() : base("Select Color (index 1-255, or red,green,blue)") { }
		/// <summary>
		/// The tabs argument is ignored in this stub, whereas AutoCAD's dialog shows only the tabs
		/// that are asked for.
		/// </summary>
		public void SetDialogTabs(ColorTabs tabs) { }
		private string[] Rgb => input_.Text.Split(',');
		protected override bool IsValid => short.TryParse(input_.Text, out short index) && index >= 1 && index <= 255
			|| 3 == Rgb.Length && Rgb.All(c => byte.TryParse(c, out byte b));

		public Colors.Color Color
		{
			get
			{
				return 3 == Rgb.Length ? Colors.Color.FromRgb(byte.Parse(Rgb[0]), byte.Parse(Rgb[1]), byte.Parse(Rgb[2]))
					: Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, short.Parse(input_.Text));
			}
			set { input_.Text = value.IsByColor ? value.ToString() : value.ColorIndex.ToString(); }
		}
	}

	public class LayerTransparencyDialog : StandInDialog
	{
		public LayerTransparencyDialog() : base("Layer Transparency (0-90)") { }
		protected override bool IsValid => uint.TryParse(input_.Text, out uint percent) && percent <= 90;
		public uint Percent { get { return uint.Parse(input_.Text); } set { input_.Text = value.ToString(); } }
	}
}

namespace Autodesk.Windows
{
	public class RibbonItem
	{
		public bool IsVisible { get; set; }
	}

	public struct ScaleFactor2D
	{
		public ScaleFactor2D(int x, int y) { X = x; Y = y; }
		public int X { get; }
		public int Y { get; }
	}
}

namespace Autodesk.Windows.Forms
{
	public struct DpiValue2D
	{
		public DpiValue2D(float x, float y) { X = x; Y = y; }
		public float X { get; }
		public float Y { get; }
		public Autodesk.Windows.ScaleFactor2D ToScaleFactor() { return new Autodesk.Windows.ScaleFactor2D(X.ToScaleFactor(), Y.ToScaleFactor()); }
	}

	public static class DpiExtensions
	{
		public static DpiValue2D DpiValue2D(this Graphics g) { return new DpiValue2D(g.DpiX, g.DpiY); }
		/// <summary>Whole multiples of 96 dpi, at least 1.</summary>
		public static int ToScaleFactor(this float dpi) { return Math.Max(1, (int)Math.Round(dpi / 96f)); }
	}

	public static class AdaptiveImage
	{
		/// <summary>The plug-in's art is not shipped: every image is a blank bitmap.</summary>
		public static Bitmap Bitmap(Uri uri) { return new Bitmap(16, 16); }
	}
}

namespace Autodesk.Windows.Themes
{
	public static class ThemeManager
	{
		public static PaletteSettings PaletteSettings { get; } = new PaletteSettings();
	}

	public class PaletteSettings
	{
		public Autodesk.Windows.Palettes.PaletteTheme CurrentTheme { get; } = new Autodesk.Windows.Palettes.PaletteTheme();
		/// <summary>Palettes are not themed in the stand-in (themes are WPF).</summary>
		public bool IsThemed => false;
	}
}

namespace Autodesk.Windows.Palettes
{
	public class OverridePaletteTheme
	{
		public OverridePaletteTheme(PaletteTheme theme) { Theme = theme; }
		public PaletteTheme Theme { get; }
	}

	/// <summary>Light or dark greys, computed (WPF colours cannot be used under Mono).</summary>
	public class PaletteTheme
	{
		public bool IsDark { get; set; }
		private Media.Color Grey(byte light, byte dark) { byte v = IsDark ? dark : light; return Media.Color.FromRgb(v, v, v); }
		public Media.Color PaletteTreeOrListBackgroundColor => Grey(255, 59);
		public Media.Color ListBoxSelectBackgroundTopColor => Grey(204, 88);
		public Media.Color ListBoxSelectBackgroundBottomColor => Grey(196, 80);
		public Media.Color ListBoxSelectInactiveBackgroundTopColor => Grey(230, 70);
		public Media.Color ListBoxSelectInactiveBackgroundBottomColor => Grey(224, 66);
		public Media.Color ListBoxTextColor => Grey(0, 245);
		public Media.Color ListBoxSelectTextColor => Grey(0, 255);
		public Media.Color ListBoxSelectDisabledTextColor => Grey(110, 150);
		public Media.Color ListBoxDisabledTextColor => Grey(140, 120);
		public Media.Color ListBoxSelectInactiveTextColor => Grey(40, 220);
		public Media.Color TextInputActiveBackgroundTopColor => Grey(255, 40);
		public Media.Color ListBoxColumnHeaderBackgroundTopColor => Grey(240, 50);
		public Media.Color ListBoxColumnHeaderTextColor => Grey(0, 240);
		public Media.Color ListBoxColumnHeaderArrowColor => Grey(90, 180);
		public Media.Color ListBoxColumnHeaderBorderColor => Grey(200, 30);
		public Media.Color ListBoxGridColor => Grey(220, 45);
	}
}
