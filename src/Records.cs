/*
 * Rows of the layer grid expose every column as an object-typed property that funnels through the
 * virtual Get and Set, keyed by the column's name. The base class has no values, so each column
 * reads as DBNull and each write is dropped unless a subclass answers it. FilterRecord answers
 * only Name, from its filter proxy. LayerRecord reads live values from its LayerTableRecord and
 * resolves viewport columns against the manager's current viewport. LayerRecordImmediate keeps
 * edited values in a dictionary that shadows the layer and, unless SkipSend is set, pipes a -LAYER
 * or -VPLAYER command through the manager's CommandPiper for each real change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.LayerManager
{
	/// <summary>
	/// A row of the layer grid. Each property is named after its column; DBNull where it does not apply.
	/// </summary>
	internal abstract class AbstractRecord
	{
		/// <summary>
		/// The IsUsed column yields one of these rather than a bool; GetStatus decides which one.
		/// </summary>
		public enum StatusType
		{
			kNull, kUsed, kCurrent, kVPUsed, kVPUnused, kVPCurrent, kErased,
			kXrefOvrUsed, kXrefOvrUnused, kGenericOvrUsed, kGenericOvrUnused
		}

		#region Column properties
		public object Name { get { return Get("Name"); } set { Set("Name", value); } }
		public object IsUsed { get { return Get("IsUsed"); } set { Set("IsUsed", value); } }
		public object IsOn { get { return Get("IsOn"); } set { Set("IsOn", value); } }
		public object IsFrozen { get { return Get("IsFrozen"); } set { Set("IsFrozen", value); } }
		public object IsLocked { get { return Get("IsLocked"); } set { Set("IsLocked", value); } }
		public object Color { get { return Get("Color"); } set { Set("Color", value); } }
		public object LinetypeName { get { return Get("LinetypeName"); } set { Set("LinetypeName", value); } }
		public object LineWeight { get { return Get("LineWeight"); } set { Set("LineWeight", value); } }
		public object Transparency { get { return Get("Transparency"); } set { Set("Transparency", value); } }
		public object PlotStyleName { get { return Get("PlotStyleName"); } set { Set("PlotStyleName", value); } }
		public object IsPlottable { get { return Get("IsPlottable"); } set { Set("IsPlottable", value); } }
		public object ViewportVisibilityDefault { get { return Get("ViewportVisibilityDefault"); } set { Set("ViewportVisibilityDefault", value); } }
		public object ViewportVisibilityCurrent { get { return Get("ViewportVisibilityCurrent"); } set { Set("ViewportVisibilityCurrent", value); } }
		public object ViewportColor { get { return Get("ViewportColor"); } set { Set("ViewportColor", value); } }
		public object ViewportLinetypeName { get { return Get("ViewportLinetypeName"); } set { Set("ViewportLinetypeName", value); } }
		public object ViewportLineWeight { get { return Get("ViewportLineWeight"); } set { Set("ViewportLineWeight", value); } }
		public object ViewportTransparency { get { return Get("ViewportTransparency"); } set { Set("ViewportTransparency", value); } }
		public object ViewportPlotStyleName { get { return Get("ViewportPlotStyleName"); } set { Set("ViewportPlotStyleName", value); } }
		public object Description { get { return Get("Description"); } set { Set("Description", value); } }
		#endregion

		/// <summary>
		/// Subclasses override both methods and call back here for columns they do not handle, so
		/// an unknown column name reads as DBNull.
		/// </summary>
		internal virtual object Get(string property) { return DBNull.Value; }
		internal virtual void Set(string property, object value) { }
	}

	/// <summary>
	/// The row of a filter nested in the current one: only its name applies, and renames the filter.
	/// </summary>
	internal class FilterRecord : AbstractRecord
	{
		private LayerFilterProxy proxy_;
		private LayerViewManager mgr_;

		public FilterRecord(LayerFilterProxy proxy, LayerViewManager mgr)
		{
			proxy_ = proxy;
			mgr_ = mgr;
		}

		public LayerFilterProxy LayerFilterProxy { get { return proxy_; } }

		internal override object Get(string property)
		{
			return property == "Name" ? proxy_.Name : base.Get(property);
		}

		internal override void Set(string property, object value)
		{
			string name = value as string;
			// A rename is taken only from a string that is not blank, and it is trimmed for both
			// the lookup and the store. For example, "  Walls " becomes "Walls" when FindFilter
			// finds no filter by that name. If a filter by that name exists, or the property is
			// not Name, the call changes nothing.
			if (property == "Name" && !string.IsNullOrWhiteSpace(name) && null == mgr_.FindFilter(name.Trim()))
				proxy_.Name = name.Trim();
		}
	}

	/// <summary>
	/// A layer's row: reads its values from the LayerTableRecord.
	/// </summary>
	internal class LayerRecord : AbstractRecord
	{
		protected LayerViewManager mgr_;
		private LayerTableRecord realLayer_;
		private Database db_;

		public LayerRecord(LayerViewManager mgr, LayerTableRecord ltr)
		{
			mgr_ = mgr;
			realLayer_ = ltr;
			// The database is captured once, so later changes to the manager's CurrentDatabase do
			// not move this row.
			db_ = mgr.CurrentDatabase;
		}

		/// <summary>
		/// A row with no layer record (a future layer of LayerRecordImmediate) reports
		/// ObjectId.Null.
		/// </summary>
		public ObjectId ObjectId { get { return null == realLayer_ ? ObjectId.Null : realLayer_.ObjectId; } }
		public Database Database { get { return db_; } }
		public LayerTableRecord RealLayer { get { return realLayer_; } }

		internal override object Get(string property)
		{
			LayerTableRecord l = realLayer_;
			if (property == "IsUsed")
				return GetStatus();
			// ViewportVisibilityDefault is a layer-wide setting despite its prefix, so it skips
			// this block and is answered by the switch below.
			if (property.StartsWith("Viewport") && property != "ViewportVisibilityDefault")
			{
				// A viewport number of 0 means there is no viewport to read overrides for, so
				// every per-viewport column is blank.
				if (0 == mgr_.Viewport)
					return DBNull.Value;
				// An empty properties object stands in when the layer has no overrides here, so
				// each case below falls back to the layer's own value. For example, a null
				// vp.Color gives l.Color.
				LayerViewportProperties vp = l.GetViewportOverrides(mgr_.Viewport) ?? new LayerViewportProperties();
				switch (property)
				{
					case "ViewportVisibilityCurrent": return vp.IsFrozen;
					case "ViewportColor": return vp.Color ?? l.Color;
					case "ViewportLinetypeName": return mgr_.LinetypeCache.MapObjectIdToName(vp.LinetypeObjectId.IsNull ? l.LinetypeObjectId : vp.LinetypeObjectId);
					case "ViewportLineWeight": return vp.LineWeight ?? l.LineWeight;
					// Transparency is returned as text in both columns, matching the "0" strings
					// that new rows store.
					case "ViewportTransparency": return (vp.Transparency ?? l.Transparency).ToString();
					case "ViewportPlotStyleName": return vp.PlotStyleName ?? l.PlotStyleName;
				}
			}
			switch (property)
			{
				case "Name": return l.Name;
				case "IsOn": return !l.IsOff;
				case "IsFrozen": return l.IsFrozen;
				case "IsLocked": return l.IsLocked;
				case "Color": return l.Color;
				case "LinetypeName": return mgr_.LinetypeCache.MapObjectIdToName(l.LinetypeObjectId);
				case "LineWeight": return l.LineWeight;
				case "Transparency": return l.Transparency.ToString();
				case "PlotStyleName": return l.PlotStyleName;
				case "IsPlottable": return l.IsPlottable;
				case "ViewportVisibilityDefault": return l.ViewportVisibilityDefault;
				case "Description": return l.Description;
			}
			// A Viewport-prefixed name that the first switch does not list also falls through the
			// second switch and reaches this point.
			return base.Get(property);
		}

		// Current first, then overrides of the current viewport, xref overrides, overrides elsewhere
		private StatusType GetStatus()
		{
			LayerTableRecord l = realLayer_;
			// Name goes through the virtual Get, so an immediate row compares its stored (possibly
			// renamed) name. The comparison ignores case.
			bool bCurrent = string.Equals((string)Name, mgr_.CurrentLayerName, StringComparison.OrdinalIgnoreCase);
			// A future layer has no record; it can only be current or kNull. This case is reached
			// because the immediate row stores no IsUsed value.
			if (null == l)
				return bCurrent ? StatusType.kCurrent : StatusType.kNull;
			if (l.IsErased)
				return StatusType.kErased;
			// Overrides count here only for the manager's current viewport, and only when it is
			// not 0.
			bool bVpOverrides = 0 != mgr_.Viewport && null != l.GetViewportOverrides(mgr_.Viewport);
			if (bCurrent)
				return bVpOverrides ? StatusType.kVPCurrent : StatusType.kCurrent;
			if (bVpOverrides)
				return l.IsUsed ? StatusType.kVPUsed : StatusType.kVPUnused;
			// An xref-dependent layer with overrides is checked before overrides in other
			// viewports.
			if (l.IsDependent && l.HasOverrides)
				return l.IsUsed ? StatusType.kXrefOvrUsed : StatusType.kXrefOvrUnused;
			// The layer has overrides in some other viewport.
			if (l.ViewportOverrides.Count > 0)
				return l.IsUsed ? StatusType.kGenericOvrUsed : StatusType.kGenericOvrUnused;
			// An unused layer without overrides also gives kNull.
			return l.IsUsed ? StatusType.kUsed : StatusType.kNull;
		}
	}

	/// <summary>
	/// A layer row that applies each change at once: it keeps the new value and, unless SkipSend,
	/// pipes the matching -LAYER or -VPLAYER line for the layer.
	/// </summary>
	internal class LayerRecordImmediate : LayerRecord
	{
		/// <summary>
		/// Used by CommandText to print lineweights.
		/// </summary>
		private static readonly System.ComponentModel.TypeConverter lineWeightConverter_ =
			System.ComponentModel.TypeDescriptor.GetConverter(typeof(Autodesk.AutoCAD.DatabaseServices.LineWeight));
		/// <summary>
		/// This maps a column to its command option. A viewport column is looked up by the part
		/// after "Viewport", so ViewportColor uses COLOR. Send's default branch indexes this table
		/// directly, so a new column must be added here or get its own case in Send.
		/// </summary>
		private static readonly Dictionary<string, string> options_ = new Dictionary<string, string>
		{
			{ "Color", "COLOR" }, { "LinetypeName", "LTYPE" }, { "LineWeight", "LWEIGHT" },
			{ "Transparency", "TRANSPARENCY" }, { "PlotStyleName", "PSTYLE" }, { "Description", "DESCRIPTION" }
		};

		/// <summary>
		/// This holds the edits. For a future layer it also holds every column's value. An entry
		/// here always wins over the layer record.
		/// </summary>
		private Dictionary<string, object> values_ = new Dictionary<string, object>();
		private bool bSkipSend_;

		public LayerRecordImmediate(LayerViewManager mgr, LayerTableRecord ltr)
			: base(mgr, ltr)
		{
		}

		// A new layer, not yet in the drawing
		public LayerRecordImmediate(LayerViewManager mgr, string name, bool bFrozenInAllViewports)
			: base(mgr, null)
		{
			// With no viewport, vp is DBNull and every Viewport column below is blank. Otherwise
			// vp is null, and ?? picks the default, for example bFrozenInAllViewports for
			// ViewportVisibilityCurrent.
			object vp = 0 == mgr.Viewport ? (object)DBNull.Value : null;
			values_["Name"] = name;
			values_["IsOn"] = true;
			values_["IsFrozen"] = false;
			values_["IsLocked"] = false;
			// ACI colour index 7.
			values_["Color"] = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, 7);
			values_["LinetypeName"] = "Continuous";
			values_["LineWeight"] = Autodesk.AutoCAD.DatabaseServices.LineWeight.ByLineWeightDefault;
			values_["Transparency"] = "0";
			values_["PlotStyleName"] = "Normal";
			values_["IsPlottable"] = true;
			values_["ViewportVisibilityDefault"] = false;
			values_["ViewportVisibilityCurrent"] = vp ?? bFrozenInAllViewports;
			values_["ViewportColor"] = vp ?? values_["Color"];
			values_["ViewportLinetypeName"] = vp ?? "Continuous";
			values_["ViewportLineWeight"] = vp ?? values_["LineWeight"];
			values_["ViewportTransparency"] = vp ?? "0";
			values_["ViewportPlotStyleName"] = vp ?? "Normal";
			values_["Description"] = "";
		}

		/// <summary>
		/// The row has no record yet; the layer exists only in this row's values.
		/// </summary>
		public bool IsFuture { get { return null == RealLayer; } }
		/// <summary>
		/// While this is true, Set only records values and pipes nothing.
		/// </summary>
		public bool SkipSend { get { return bSkipSend_; } set { bSkipSend_ = value; } }

		internal override object Get(string property)
		{
			object value;
			return values_.TryGetValue(property, out value) ? value : base.Get(property);
		}

		internal override void Set(string property, object value)
		{
			// The old value is read through Get, so it is either the stored edit or the layer's
			// value. When TriState.Equals reports the two as equal, nothing is stored or sent.
			object old = Get(property);
			if (TriState.Equals(old, value))
				return;
			// The value is stored before Send, so Name already reads the new name there. This is
			// why a rename passes the old name separately.
			values_[property] = value;
			if (!bSkipSend_)
				Send(property, old, value);
		}

		private void Send(string property, object old, object value)
		{
			CommandPiper cp = mgr_.CreateCommandPiper();
			ArrayList names = new ArrayList { Name };
			// A future layer contributes ObjectId.Null here.
			ObjectIdCollection ids = new ObjectIdCollection { ObjectId };
			switch (property)
			{
				// The row's names list already holds the new name, while the option text quotes
				// the old one.
				case "Name": cp.Pipe("-LAYER", "RENAME \"" + old + "\"", names, ""); break;
				case "IsOn": cp.LayerOn((bool)value, names); break;
				case "IsFrozen": cp.LayerFrozen((bool)value, names, ids); break;
				case "IsLocked": cp.LayerLocked((bool)value, names); break;
				case "IsPlottable": cp.Pipe("-LAYER", (bool)value ? "PLOT PLOT" : "PLOT NO", names, ""); break;
				// The state is appended as a trailing FROZEN or THAWED argument.
				case "ViewportVisibilityDefault": cp.Pipe("-VPLAYER", "VPVISDFLT", names, (bool)value ? " FROZEN" : " THAWED"); break;
				case "ViewportVisibilityCurrent": cp.VplayerFrozen((bool)value, CommandPiper.VPType.kCurrent, names, ids); break;
				default:
					// For example, ViewportLineWeight pipes -VPLAYER with "LWEIGHT <value>" and a
					// trailing CURRENT, while Color pipes -LAYER with "COLOR <value>".
					bool bVp = property.StartsWith("Viewport");
					string option = options_[bVp ? property.Substring("Viewport".Length) : property];
					cp.Pipe(bVp ? "-VPLAYER" : "-LAYER", option + " " + CommandText(value), names, bVp ? " CURRENT" : "");
					break;
			}
			// Each Set sends its own command, so changing several columns pipes one command per
			// change.
			cp.Send();
		}

		private static string CommandText(object value)
		{
			// A true colour is written as TRUECOLOR r,g,b, for example "TRUECOLOR 255,0,0". Any
			// other colour is written as its index number, for example 7.
			Autodesk.AutoCAD.Colors.Color color = value as Autodesk.AutoCAD.Colors.Color;
			if (null != color)
				return color.IsByColor ? "TRUECOLOR " + color.Red + "," + color.Green + "," + color.Blue : color.ColorIndex.ToString();
			if (value is Autodesk.AutoCAD.DatabaseServices.LineWeight)
				return lineWeightConverter_.ConvertToInvariantString(value).Replace(" mm", "");
			string text = Convert.ToString(value);
			// A string made only of digits goes unquoted, for example a transparency of "50".
			// Anything else is wrapped in quotes, so "Walls x" becomes "\"Walls x\"" and an empty
			// description becomes "\"\"".
			return text.Length > 0 && text.All(char.IsDigit) ? text : "\"" + text + "\"";
		}
	}
}
