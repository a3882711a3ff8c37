/*
 * Binds the grid's viewport override columns to matching properties on AbstractRecord. Each
 * descriptor passes its column name to the base class, casts the component to AbstractRecord and
 * reads or writes the like-named Viewport property as a plain object, with no conversion or
 * checking. The plot-style descriptor also decides once, at construction, whether its column is
 * read-only.
 */
using System;

namespace Autodesk.AutoCAD.LayerManager
{
	class ViewportVisibilityDefaultPropertyDescriptor : LayerPropertyDescriptor
	{
		public ViewportVisibilityDefaultPropertyDescriptor()
			: base("ViewportVisibilityDefault")
		{
		}

		public override object GetValue(Object component)
		{
			// The component must be an AbstractRecord, otherwise the cast throws. The same holds
			// for every getter and setter in this file.
			return ((AbstractRecord)component).ViewportVisibilityDefault;
		}

		public override void SetValue(Object component, Object value)
		{
			((AbstractRecord)component).ViewportVisibilityDefault = value;
		}
	}

	class ViewportColorPropertyDescriptor : LayerPropertyDescriptor
	{
		public ViewportColorPropertyDescriptor()
			: base("ViewportColor")
		{
		}

		public override object GetValue(Object component)
		{
			return ((AbstractRecord)component).ViewportColor;
		}

		public override void SetValue(Object component, Object value)
		{
			((AbstractRecord)component).ViewportColor = value;
		}
	}

	class ViewportLinetypeNamePropertyDescriptor : LayerPropertyDescriptor
	{
		public ViewportLinetypeNamePropertyDescriptor()
			: base("ViewportLinetypeName")
		{
		}

		public override object GetValue(Object component)
		{
			return ((AbstractRecord)component).ViewportLinetypeName;
		}

		public override void SetValue(Object component, Object value)
		{
			((AbstractRecord)component).ViewportLinetypeName = value;
		}
	}

	class ViewportLineWeightPropertyDescriptor : LayerPropertyDescriptor
	{
		public ViewportLineWeightPropertyDescriptor()
			: base("ViewportLineWeight")
		{
		}

		public override object GetValue(Object component)
		{
			return ((AbstractRecord)component).ViewportLineWeight;
		}

		public override void SetValue(Object component, Object value)
		{
			((AbstractRecord)component).ViewportLineWeight = value;
		}
	}

	class ViewportTransparencyPropertyDescriptor : LayerPropertyDescriptor
	{
		public ViewportTransparencyPropertyDescriptor()
			: base("ViewportTransparency")
		{
		}

		public override object GetValue(Object component)
		{
			return ((AbstractRecord)component).ViewportTransparency;
		}

		public override void SetValue(Object component, Object value)
		{
			((AbstractRecord)component).ViewportTransparency = value;
		}
	}

	class ViewportPlotStyleNamePropertyDescriptor : LayerPropertyDescriptor
	{
		/// <summary>
		/// The database's PlotStyleMode is captured once at construction. A later change to it does
		/// not reach an existing descriptor.
		/// </summary>
		private bool m_readOnly;

		public ViewportPlotStyleNamePropertyDescriptor(LayerViewManager mgr)
			: base("ViewportPlotStyleName")
		{
			m_readOnly = mgr.CurrentDatabase.PlotStyleMode;
		}

		public override object GetValue(Object component)
		{
			return ((AbstractRecord)component).ViewportPlotStyleName;
		}

		public override void SetValue(Object component, Object value)
		{
			// While the column is read-only, writes are dropped silently instead of raising an
			// error, so a caller cannot tell from SetValue whether it took effect.
			if (!m_readOnly)
				((AbstractRecord)component).ViewportPlotStyleName = value;
		}

		public override bool IsReadOnly { get { return m_readOnly; } }
	}
}
