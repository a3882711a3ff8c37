// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices namespace (AutoCAD cannot be had here):
// a drawing database held in memory, read from the plain text drawing format described in README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.LayerManager;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.DatabaseServices
{
	public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }

	public struct ObjectId : IEquatable<ObjectId>
	{
		private readonly DBObject obj_;

		internal ObjectId(DBObject obj) { obj_ = obj; }

		public static readonly ObjectId Null = new ObjectId();
		public bool IsNull => obj_ == null;
		/// <summary>
		/// The mode is ignored and the object itself comes back, with no open state to track;
		/// AutoCAD records how an object is open and refuses conflicting opens.
		/// </summary>
		public DBObject Open(OpenMode mode) { return obj_; }
		public bool Equals(ObjectId other) { return obj_ == other.obj_; }
		public override bool Equals(object obj) { return obj is ObjectId && Equals((ObjectId)obj); }
		public override int GetHashCode() { return obj_ == null ? 0 : obj_.GetHashCode(); }
		public static bool operator ==(ObjectId a, ObjectId b) { return a.Equals(b); }
		public static bool operator !=(ObjectId a, ObjectId b) { return !a.Equals(b); }
	}

	public class ObjectIdCollection : List<ObjectId> { }

	public class DBObject : IDisposable
	{
		public ObjectId ObjectId => new ObjectId(this);
		public bool IsErased { get; set; }
		/// <summary>
		/// Close and Dispose do nothing here, whereas AutoCAD's end the object's open state.
		/// </summary>
		public void Close() { }
		public void Dispose() { }
	}

	public class SymbolTableRecord : DBObject
	{
		public string Name { get; set; }
		public bool IsDependent { get; set; }
	}

	public class LinetypeTableRecord : SymbolTableRecord { }

	/// <summary>A layer's own values for one layout viewport (VP Freeze and the Viewport* columns).</summary>
	public class LayerViewportProperties
	{
		public bool IsFrozen { get; set; }
		public Color Color { get; set; }
		public ObjectId LinetypeObjectId { get; set; }
		public LineWeight? LineWeight { get; set; }
		public int? Transparency { get; set; }
		public string PlotStyleName { get; set; }
	}

	public class LayerTableRecord : SymbolTableRecord
	{
		public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
		public ObjectId LinetypeObjectId { get; set; }
		public LineWeight LineWeight { get; set; } = LineWeight.ByLineWeightDefault;
		public int Transparency { get; set; }
		public string PlotStyleName { get; set; } = "Normal";
		public bool IsOff { get; set; }
		public bool IsFrozen { get; set; }
		public bool IsLocked { get; set; }
		public bool IsPlottable { get; set; } = true;
		public bool IsUsed { get; set; }
		public bool HasOverrides { get; set; }
		public bool ViewportVisibilityDefault { get; set; }
		public string Description { get; set; } = "";
		public Dictionary<short, LayerViewportProperties> ViewportOverrides { get; } = new Dictionary<short, LayerViewportProperties>();

		public LayerViewportProperties GetViewportOverrides(short viewport)
		{
			LayerViewportProperties p;
			return ViewportOverrides.TryGetValue(viewport, out p) ? p : null;
		}
	}

	public class SymbolTable : IEnumerable<ObjectId>
	{
		private readonly List<ObjectId> ids_ = new List<ObjectId>();

		/// <summary>
		/// A missing name gives ObjectId.Null here, unlike AutoCAD's indexer, which throws.
		/// </summary>
		public ObjectId this[string name] =>
			ids_.FirstOrDefault(id => string.Equals(((SymbolTableRecord)id.Open(OpenMode.ForRead)).Name, name, StringComparison.OrdinalIgnoreCase));
		public bool Has(string name) { return !this[name].IsNull; }
		/// <summary>
		/// Duplicate names are added without complaint here; AutoCAD rejects a duplicate record
		/// name.
		/// </summary>
		public ObjectId Add(SymbolTableRecord rec) { ids_.Add(rec.ObjectId); return rec.ObjectId; }
		public IEnumerator<ObjectId> GetEnumerator() { return ids_.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return ids_.GetEnumerator(); }
	}

	public sealed class Transaction : IDisposable
	{
		private readonly TransactionManager manager_;
		internal Transaction(TransactionManager manager) { manager_ = manager; }
		public DBObject GetObject(ObjectId id, OpenMode mode) { return id.Open(mode); }
		/// <summary>
		/// Commit does nothing, and disposing an uncommitted transaction undoes nothing, so every
		/// change stays; in AutoCAD, disposing without Commit aborts the changes.
		/// </summary>
		public void Commit() { }
		/// <summary>
		/// Disposing clears TopTransaction even when another transaction was started earlier,
		/// whereas AutoCAD's manager goes back to the enclosing one.
		/// </summary>
		public void Dispose() { manager_.TopTransaction = null; }
	}

	public class TransactionManager
	{
		public Transaction TopTransaction { get; internal set; }
		public Transaction StartTransaction() { return TopTransaction = new Transaction(this); }
		public void EnableGraphicsFlush(bool bEnable) { }
	}

	public sealed class Database
	{
		public SymbolTable LayerTable { get; } = new SymbolTable();
		public SymbolTable LinetypeTable { get; } = new SymbolTable();
		public LayerFilterTree LayerFilters { get; set; } = new LayerFilterTree(new LayerFilter { Name = "All" }, null);
		public TransactionManager TransactionManager { get; } = new TransactionManager();
		/// <summary>True with colour-dependent plot styles (PSTYLEMODE 1).</summary>
		public bool PlotStyleMode => Convert.ToInt16(Application.GetSystemVariable("PSTYLEMODE")) == 1;
		public ObjectId Clayer => LayerTable[(string)Application.GetSystemVariable("CLAYER")];

		/// <summary>Reads the plain text drawing format (README.md): one "kind name; key=value; ..." line each.</summary>
		public static Database Read(string path)
		{
			Database db = new Database();
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line[0] == '#')
					continue;
				int space = line.IndexOf(' ');
				string kind = line.Substring(0, space);
				string[] parts = line.Substring(space + 1).Split(';');
				var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (string part in parts.Skip(1))
				{
					int eq = part.IndexOf('=');
					values[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
				}
				string name = parts[0].Trim();
				switch (kind)
				{
					case "linetype":
						db.LinetypeTable.Add(new LinetypeTableRecord { Name = name });
						break;
					case "layer":
						db.ReadLayer(name, values);
						break;
					case "viewport":
						db.ReadViewportOverrides(name, values);
						break;
					case "filter":
						LayerFilter parent = values.ContainsKey("parent") ? db.FindFilter(values["parent"]) : db.LayerFilters.Root;
						parent.NestedFilters.Add(new LayerFilter { Name = name, FilterExpression = values["expression"], Parent = parent });
						break;
					case "sysvar":
						Application.SetSystemVariable(name, values["value"]);
						break;
				}
			}
			return db;
		}

		private LayerFilter FindFilter(string name)
		{
			var pending = new Stack<LayerFilter>(new[] { LayerFilters.Root });
			while (pending.Count > 0)
			{
				LayerFilter f = pending.Pop();
				if (f.Name == name)
					return f;
				foreach (LayerFilter nested in f.NestedFilters)
					pending.Push(nested);
			}
			throw new InvalidDataException("No filter " + name);
		}

		private static bool Flag(Dictionary<string, string> values, string key, bool bDefault)
		{
			string v;
			return values.TryGetValue(key, out v) ? v == "1" : bDefault;
		}

		private static LineWeight ReadLineWeight(string text)
		{
			return (LineWeight)new LineWeightConverter().ConvertFromInvariantString(text);
		}

		private void ReadLayer(string name, Dictionary<string, string> values)
		{
			string v;
			var ltr = new LayerTableRecord { Name = name };
			if (values.TryGetValue("color", out v)) ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, short.Parse(v));
			ltr.LinetypeObjectId = LinetypeTable[values.TryGetValue("linetype", out v) ? v : "Continuous"];
			if (values.TryGetValue("lineweight", out v)) ltr.LineWeight = ReadLineWeight(v);
			if (values.TryGetValue("transparency", out v)) ltr.Transparency = int.Parse(v);
			if (values.TryGetValue("plotstyle", out v)) ltr.PlotStyleName = v;
			if (values.TryGetValue("description", out v)) ltr.Description = v;
			ltr.IsOff = !Flag(values, "on", true);
			ltr.IsFrozen = Flag(values, "frozen", false);
			ltr.IsLocked = Flag(values, "locked", false);
			ltr.IsPlottable = Flag(values, "plot", true);
			ltr.IsUsed = Flag(values, "used", false);
			ltr.IsDependent = Flag(values, "xref", false);
			ltr.HasOverrides = Flag(values, "overrides", false);
			ltr.ViewportVisibilityDefault = Flag(values, "newvpfrozen", false);
			ltr.IsErased = Flag(values, "erased", false);
			LayerTable.Add(ltr);
		}

		private void ReadViewportOverrides(string name, Dictionary<string, string> values)
		{
			string v;
			var ltr = (LayerTableRecord)LayerTable[name].Open(OpenMode.ForRead);
			var p = new LayerViewportProperties { IsFrozen = Flag(values, "frozen", false) };
			if (values.TryGetValue("color", out v)) p.Color = Color.FromColorIndex(ColorMethod.ByAci, short.Parse(v));
			if (values.TryGetValue("linetype", out v)) p.LinetypeObjectId = LinetypeTable[v];
			if (values.TryGetValue("lineweight", out v)) p.LineWeight = ReadLineWeight(v);
			if (values.TryGetValue("transparency", out v)) p.Transparency = int.Parse(v);
			if (values.TryGetValue("plotstyle", out v)) p.PlotStyleName = v;
			ltr.ViewportOverrides[short.Parse(values["vport"])] = p;
		}
	}

	[TypeConverter(typeof(LineWeightConverter))]
	public enum LineWeight
	{
		ByLineWeightDefault = -3, ByBlock = -2, ByLayer = -1,
		LineWeight000 = 0, LineWeight005 = 5, LineWeight009 = 9, LineWeight013 = 13, LineWeight015 = 15,
		LineWeight018 = 18, LineWeight020 = 20, LineWeight025 = 25, LineWeight030 = 30, LineWeight035 = 35,
		LineWeight040 = 40, LineWeight050 = 50, LineWeight053 = 53, LineWeight060 = 60, LineWeight070 = 70,
		LineWeight080 = 80, LineWeight090 = 90, LineWeight100 = 100, LineWeight106 = 106, LineWeight120 = 120,
		LineWeight140 = 140, LineWeight158 = 158, LineWeight200 = 200, LineWeight211 = 211
	}

	/// <summary>Shows a lineweight as AutoCAD does ("0.25 mm", "Default") and reads it back.</summary>
	public class LineWeightConverter : EnumConverter
	{
		public LineWeightConverter() : base(typeof(LineWeight)) { }

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is LineWeight lw)
				return lw < 0 ? (lw == LineWeight.ByLineWeightDefault ? "Default" : lw.ToString())
					: ((int)lw / 100.0).ToString("0.00", CultureInfo.InvariantCulture) + " mm";
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = ((string)value).Replace("mm", "").Trim();
			if (text.Equals("Default", StringComparison.OrdinalIgnoreCase))
				return LineWeight.ByLineWeightDefault;
			double mm;
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out mm))
				return (LineWeight)(int)Math.Round(mm * 100);
			return base.ConvertFrom(context, culture, value);
		}
	}

	public static class SymbolUtilityServices
	{
		public static ObjectId GetLayerDefpointsId(Database db) { return db.LayerTable["Defpoints"]; }
	}

	public class HostApplicationServices
	{
		public static HostApplicationServices Current { get; } = new HostApplicationServices();
		/// <summary>
		/// A fixed key here, where AutoCAD gives its own installation's key.
		/// </summary>
		public string MachineRegistryProductRootKey => @"Software\Autodesk\AutoCAD\R25.0\ACAD-8101:409";
		public string Product => "AutoCAD";
	}
}
