// Stand-in for the layer filter classes of AutoCAD's API (AutoCAD cannot be had here; they live in the
// plug-in's namespace there too). Filter() evaluates the expressions the plug-in's filter dialog writes:
// KEY=="value" terms (NAME with * and ? wildcards, ON, FROZEN, LOCKED, USED, VPOVERRIDES,
// XREFOVERRIDES, OVERRIDES) joined with "and" inside a group and "or" between groups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.LayerManager
{
	public class LayerFilter : IDisposable
	{
		private static readonly Regex term_ = new Regex("^\\s*(\\w+)\\s*==\\s*\"(.*)\"\\s*$");

		public string Name { get; set; }
		public string FilterExpression { get; set; } = "";
		public LayerFilter Parent { get; set; }
		public List<LayerFilter> NestedFilters { get; } = new List<LayerFilter>();
		public bool IsDisposed { get; private set; }

		public void Dispose() { IsDisposed = true; }

		/// <summary>True when the layer passes this filter and the filters it is nested in.</summary>
		public bool Filter(LayerTableRecord layer)
		{
			if (Parent != null && !Parent.Filter(layer))
				return false;
			if (string.IsNullOrWhiteSpace(FilterExpression))
				return true;
			return Split(FilterExpression, "or").Any(group => Split(group, "and").All(term => Matches(layer, term)));
		}

		private static IEnumerable<string> Split(string text, string word)
		{
			return Regex.Split(text, "\\s+" + word + "\\s+(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)", RegexOptions.IgnoreCase);
		}

		private static bool Matches(LayerTableRecord layer, string term)
		{
			Match m = term_.Match(term);
			if (!m.Success)
				throw new ArgumentException("Bad filter term: " + term);
			string value = m.Groups[2].Value;
			bool bVpOverrides = layer.ViewportOverrides.Count > 0;
			bool bXrefOverrides = layer.IsDependent && layer.HasOverrides;
			switch (m.Groups[1].Value.ToUpperInvariant())
			{
				case "NAME": return Utils.WcMatchEx(layer.Name, value, true);
				case "ON": return Is(!layer.IsOff, value);
				case "FROZEN": return Is(layer.IsFrozen, value);
				case "LOCKED": return Is(layer.IsLocked, value);
				case "USED": return Is(layer.IsUsed, value);
				case "VPOVERRIDES": return Is(bVpOverrides, value);
				case "XREFOVERRIDES": return Is(bXrefOverrides, value);
				case "OVERRIDES": return Is(bVpOverrides || bXrefOverrides, value);
			}
			throw new ArgumentException("Bad filter term: " + term);
		}

		private static bool Is(bool b, string value) { return string.Equals(b.ToString(), value, StringComparison.OrdinalIgnoreCase); }
	}

	public class LayerFilterTree
	{
		public LayerFilterTree(LayerFilter root, LayerFilter current) { Root = root; Current = current; }

		public LayerFilter Root { get; }
		public LayerFilter Current { get; set; }
	}
}
