/*
 * Holds the rows a grid binds to: the given filter rows, then the layers, in one BindingList whose
 * columns come from a fixed set of property descriptors exposed through ITypedList. Sorting
 * reorders only the layer part and keeps the filter rows in front. It also writes the chosen
 * column and direction back to the LayerViewManager, so a view built later for the same manager
 * starts in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Autodesk.AutoCAD.LayerManager
{
	/// <summary>
	/// The rows a grid binds to: the filter rows first, then the layers; sortable by any column.
	/// </summary>
	internal class LayerView : BindingList<AbstractRecord>, ITypedList
	{
		public const string TableName = "LayerView";

		private LayerViewManager mgr_;
		/// <summary>
		/// Count of filter rows; with 3 filter rows and 10 layers it is 3, and a sort reorders
		/// positions 3 to 12 only.
		/// </summary>
		private int indexOfFirstLayer_;
		private PropertyDescriptorCollection properties_;
		private PropertyDescriptor sortProperty_;
		private ListSortDirection sortDirection_;

		public LayerView(LayerViewManager mgr, IList<AbstractRecord> filterRows, IEnumerable<AbstractRecord> layers)
			: base(filterRows.Concat(layers).ToList())
		{
			mgr_ = mgr;
			indexOfFirstLayer_ = filterRows.Count;
			AllowNew = false;
			AllowRemove = false;
			properties_ = new PropertyDescriptorCollection(new PropertyDescriptor[] {
				new LayerPropertyDescriptor("IsUsed"), new LayerPropertyDescriptor("Name"),
				new LayerPropertyDescriptor("IsOn"), new LayerPropertyDescriptor("IsFrozen"),
				new LayerPropertyDescriptor("IsLocked"), new LayerPropertyDescriptor("Color"),
				new LayerPropertyDescriptor("LinetypeName"), new LayerPropertyDescriptor("LineWeight"),
				new LayerPropertyDescriptor("Transparency"), new LayerPropertyDescriptor("PlotStyleName"),
				new LayerPropertyDescriptor("IsPlottable"), new ViewportVisibilityDefaultPropertyDescriptor(),
				new LayerPropertyDescriptor("ViewportVisibilityCurrent"), new ViewportColorPropertyDescriptor(),
				new ViewportLinetypeNamePropertyDescriptor(), new ViewportLineWeightPropertyDescriptor(),
				new ViewportTransparencyPropertyDescriptor(), new ViewportPlotStyleNamePropertyDescriptor(mgr),
				new LayerPropertyDescriptor("Description"), new FillColumnPropertyDescriptor() });
			// Restores the sort last chosen on the manager, looked up by column name in this
			// view's own descriptors.
			if (null != mgr.SortProperty)
				ApplySortCore(properties_[mgr.SortProperty.Name], mgr.SortDirection);
		}

		public int IndexOfFirstLayer { get { return indexOfFirstLayer_; } }

		#region ITypedList
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			return properties_;
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return TableName;
		}
		#endregion

		#region Sorting: the filter rows stay first
		protected override bool SupportsSortingCore { get { return true; } }
		protected override bool IsSortedCore { get { return null != sortProperty_; } }
		protected override PropertyDescriptor SortPropertyCore { get { return sortProperty_; } }
		protected override ListSortDirection SortDirectionCore { get { return sortDirection_; } }

		protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
		{
			sortProperty_ = prop;
			sortDirection_ = direction;
			mgr_.SortProperty = prop;
			mgr_.SortDirection = direction;

			int sign = direction == ListSortDirection.Descending ? -1 : 1;
			// A stable OrderBy over the layers only; the sign flips every comparison for a
			// descending sort, so rows with null values, which come first when ascending, come
			// last when descending.
			List<AbstractRecord> layers = this.Skip(indexOfFirstLayer_)
				.OrderBy(r => prop.GetValue(r), Comparer<object>.Create((a, b) => sign * Compare(a, b))).ToList();
			// Writing through Items changes the wrapped list without raising a ListChanged event
			// per row; the single Reset afterwards tells the grid to reload everything.
			for (int i = 0; i < layers.Count; i++)
				Items[indexOfFirstLayer_ + i] = layers[i];
			OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
		}

		protected override void RemoveSortCore()
		{
			sortProperty_ = null;
			mgr_.SortProperty = null;
		}

		internal static int Compare(object a, object b)
		{
			bool bNullA = null == a || DBNull.Value == a;
			bool bNullB = null == b || DBNull.Value == b;
			if (bNullA || bNullB)
				return bNullA == bNullB ? 0 : (bNullA ? -1 : 1);
			// Strings skip this branch so that numeric text such as "10" and "9" is compared as 10
			// against 9, giving 1, where an ordinal text comparison would put "10" first.
			if (a.GetType() == b.GetType() && a is IComparable && !(a is string))
				return ((IComparable)a).CompareTo(b);
			long nA, nB;		// numbers given as text, such as transparencies
			if (long.TryParse(a.ToString(), out nA) && long.TryParse(b.ToString(), out nB))
				return nA.CompareTo(nB);
			return string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
		}
		#endregion
	}
}
