/*
 * Caches symbol table record names by ObjectId, opening each record for read only on its first
 * lookup. The reverse lookup searches only ids already cached, so it finds a name only after the
 * forward mapping has seen that id.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Autodesk.AutoCAD.LayerManager
{
	internal class LinetypeCache
	{
		public object MapObjectIdToName(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
		{
			if (cache_.Contains(id))
				return cache_[id];

			string name = null;

			using (Autodesk.AutoCAD.DatabaseServices.SymbolTableRecord rec =
				(Autodesk.AutoCAD.DatabaseServices.SymbolTableRecord)
				id.Open(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead))
			{
				if (rec != null)
				{
					name = rec.Name;
					rec.Close();
				}
			}

			cache_.Add(id, name);
			return name;
		}

		public object MapNameToObjectId(string name)
		{
			// Linear scan with a case-sensitive ordinal match.
			foreach (DictionaryEntry de in this.cache_)
				if (string.Compare((string)de.Value, name, StringComparison.Ordinal) == 0)
					return de.Key;
			return null;
		}

		private HybridDictionary cache_ = new HybridDictionary();
	}
}
