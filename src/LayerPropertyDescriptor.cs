/*
 * Lets a data-bound grid read and write a named property of an AbstractRecord through the standard
 * PropertyDescriptor interface, handing each call to the record's Get and Set under the
 * descriptor's name.
 */
using System;
using System.ComponentModel;

namespace Autodesk.AutoCAD.LayerManager
{
	/// <summary>
	/// Reads and writes the AbstractRecord property of its name.
	/// </summary>
	internal class LayerPropertyDescriptor : PropertyDescriptor
	{
		public LayerPropertyDescriptor(string name)
			: base(name, null)
		{
		}

		public override object GetValue(Object component)
		{
			return ((AbstractRecord)component).Get(Name);
		}

		public override void SetValue(Object component, Object value)
		{
			((AbstractRecord)component).Set(Name, value);
		}

		public override bool IsReadOnly { get { return false; } }
		public override Type ComponentType { get { return typeof(AbstractRecord); } }
		/// <summary>
		/// Typed as object, so each value keeps whatever runtime type Get returns.
		/// </summary>
		public override Type PropertyType { get { return typeof(object); } }
		public override bool CanResetValue(Object component) { return false; }
		public override void ResetValue(Object component) { }
		public override bool ShouldSerializeValue(Object component) { return false; }
	}
}
