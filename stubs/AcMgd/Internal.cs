// Stand-in for AutoCAD's internal helpers (AutoCAD cannot be had here): wildcard matching, the
// read-only LAYERMANAGERSTATE, layer utilities, the help provider (help is AutoCAD's: InvokeHelp only
// writes the file and topic to the command line) and the Form / ListView DPI helpers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.Internal
{
	public class Utils
	{
		/// <summary>Matches a string against a pattern with the * and ? wildcards.</summary>
		public static bool WcMatchEx(string text, string pattern, bool ignoreCase)
		{
			string regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
			return Regex.IsMatch(text, regex, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
		}
	}

	public static class SetReadOnlySysvar
	{
		public static void SetLayerManagerState(int state) { Application.SetSystemVariable("LAYERMANAGERSTATE", state); }
	}

	public static class LayerUtilities
	{
		public static bool UseCurrentLayerFilter { get; set; }

		/// <summary>Stands in for AutoCAD's merge dialog: merges the other layers into the first one.</summary>
		public static void ShowLayerMergeDialog(ObjectId[] layerIds)
		{
			string[] names = layerIds.Select(id => ((SymbolTableRecord)id.Open(OpenMode.ForRead)).Name).ToArray();
			if (names.Length > 1)
				Application.DocumentManager.MdiActiveDocument.SendStringToExecute(
					"-LAYMRG N \"" + string.Join(",", names.Skip(1)) + "\" N \"" + names[0] + "\" Y\n", true, false, true);
		}

		/// <summary>Screen pixels for a lineweight: one for thin and default ones, one more each quarter millimetre.</summary>
		public static int LineWeightToPixel(LineWeight lw) { return lw <= 0 ? 1 : 1 + (int)lw / 25; }
	}
}

namespace Autodesk.AutoCAD.Internal.Forms
{
	public class HelpProvider
	{
		public const string HIDHELP = "HIDHELP";
		public const string HIDOK = "HIDOK";
		public const string HIDCANCEL = "HIDCANCEL";

		public string HelpFileName { get; set; }
		public string HelpTopic { get; set; }

		/// <summary>F1 on the control asks help for its topic.</summary>
		public void Add(Control control, string topic)
		{
			control.HelpRequested += (s, e) => { InvokeHelp(topic); e.Handled = true; };
		}

		public void InvokeHelp() { InvokeHelp(HelpTopic); }

		private void InvokeHelp(string topic)
		{
			Console.WriteLine("Help: " + HelpFileName + " " + topic);
		}
	}

	public static class FormExtensions
	{
		private static readonly ConditionalWeakTable<Form, List<ListView>> lists_ = new ConditionalWeakTable<Form, List<ListView>>();

		public static void EnableDefaultAutoScale(this Form form, AutoScaleMode mode, bool bEnable)
		{
			form.AutoScaleDimensions = new SizeF(96F, 96F);
			form.AutoScaleMode = mode;
		}

		public static void EnableAutoScaleColumnHeader(this ListView list, Form form) { lists_.GetOrCreateValue(form).Add(list); }

		/// <summary>Scales the column widths of the form's registered list views.</summary>
		public static void OnScaleControl(this Form form, SizeF factor)
		{
			List<ListView> lists;
			if (lists_.TryGetValue(form, out lists))
				foreach (ColumnHeader column in lists.SelectMany(l => l.Columns.Cast<ColumnHeader>()))
					column.Width = (int)(column.Width * factor.Width);
		}
	}
}
