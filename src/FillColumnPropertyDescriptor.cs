/*
 * Describes a placeholder "FillColumn" layer property: reading it yields an empty string, writes
 * are ignored, it reports read-only and it offers no editor.
 */
using System;

namespace Autodesk.AutoCAD.LayerManager
{
	class FillColumnPropertyDescriptor : LayerPropertyDescriptor
	{
		public FillColumnPropertyDescriptor() 
			: base("FillColumn")
		{
		}

		public override object GetValue(Object component)
		{
			return "";
		}

		public override void SetValue(Object component, Object value)
		{
		}

		public override bool IsReadOnly { get { return true; } }

		public override object GetEditor(Type editorBaseType)
		{
			return null;
		}
	}
}
