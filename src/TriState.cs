/*
 * Tests two cell values for equality: null and DBNull each equal only themselves, and two strings
 * compare ordinally. A string never equals a non-string, while two non-strings compare through
 * IComparable.
 */
using System;

namespace Autodesk.AutoCAD.LayerManager
{
	internal sealed class TriState
	{
		public static bool Equals(object a, object b) {
			if (a == null && b == null)
				return true;
			if (a == null || b == null)
				return false;

			if (a == DBNull.Value && b == DBNull.Value)
				return true;
			if (a == DBNull.Value || b == DBNull.Value)
				return false;

			string sa = a as string;
			string sb = b as string;

			if (sa == null && sb == null)
				return ((IComparable)a).CompareTo(b) == 0;
			return (sa != null && sb != null && String.Compare(sa, sb, StringComparison.Ordinal) == 0);
		}
	}
}
