/*
 * Holds the conditions of one filter row, each either DBNull for "any" or a value. It raises
 * PropertyChanged when a condition changes so the bound grid repaints. It turns the conditions
 * that are set into a filter expression string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Autodesk.AutoCAD.LayerManager
{
	/// <summary>
	/// One row of the filter dialog: the properties a layer must have; DBNull means "any".
	/// </summary>
	internal class FilterComponent : INotifyPropertyChanged
	{
		private LayerViewManager mgr_;
		/// <summary>
		/// DBNull rather than null marks an unset condition; IsEmpty and Expression both test
		/// against it.
		/// </summary>
		private object status_ = DBNull.Value, name_ = DBNull.Value, isOn_ = DBNull.Value;
		private object isFrozen_ = DBNull.Value, isLocked_ = DBNull.Value;

		public FilterComponent(LayerViewManager mgr)
		{
			mgr_ = mgr;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public object Status { get { return status_; } set { Set(ref status_, value, "Status"); } }
		/// <summary>
		/// An empty name counts as no condition, so clearing the name text drops the NAME term.
		/// </summary>
		public object Name { get { return name_; } set { Set(ref name_, value as string == "" ? DBNull.Value : value, "Name"); } }
		public object IsOn { get { return isOn_; } set { Set(ref isOn_, value, "IsOn"); } }
		public object IsFrozen { get { return isFrozen_; } set { Set(ref isFrozen_, value, "IsFrozen"); } }
		public object IsLocked { get { return isLocked_; } set { Set(ref isLocked_, value, "IsLocked"); } }

		public bool IsEmpty
		{
			get { return DBNull.Value == status_ && DBNull.Value == name_ && DBNull.Value == isOn_ && DBNull.Value == isFrozen_ && DBNull.Value == isLocked_; }
		}

		private void Set(ref object field, object value, string property)
		{
			// Null is folded into DBNull, and a value that TriState.Equals finds unchanged raises
			// no event.
			value = value ?? DBNull.Value;
			if (TriState.Equals(field, value))
				return;
			field = value;
			if (null != PropertyChanged)
				PropertyChanged(this, new PropertyChangedEventArgs(property));
		}

		// This row's terms joined with "and", as LayerFilter.FilterExpression takes them
		public string Expression
		{
			get
			{
				List<string> terms = new List<string>();
				if (DBNull.Value != name_)
					terms.Add("NAME==\"" + name_ + "\"");
				if (DBNull.Value != status_)
				{
					// The status is read by its enum member name. kVPCurrent, for example, starts
					// with kVP and does not end with Used, so it gives VPOVERRIDES=="True" and
					// USED=="False".
					AbstractRecord.StatusType status = (AbstractRecord.StatusType)status_;
					string name = status.ToString();
					if (name.StartsWith("kVP"))
						terms.Add("VPOVERRIDES==\"True\"");
					else if (name.StartsWith("kXrefOvr"))
						terms.Add("XREFOVERRIDES==\"True\"");
					else if (name.StartsWith("kGenericOvr"))
						terms.Add("OVERRIDES==\"True\"");
					terms.Add("USED==\"" + name.EndsWith("Used") + "\"");
				}
				if (DBNull.Value != isOn_)
					terms.Add("ON==\"" + isOn_ + "\"");
				if (DBNull.Value != isFrozen_)
					terms.Add("FROZEN==\"" + isFrozen_ + "\"");
				if (DBNull.Value != isLocked_)
					terms.Add("LOCKED==\"" + isLocked_ + "\"");
				// Booleans print as True or False, so a row with Name A* and IsOn true gives
				// NAME=="A*" and ON=="True". A row with nothing set gives an empty string.
				return string.Join(" and ", terms);
			}
		}
	}
}
