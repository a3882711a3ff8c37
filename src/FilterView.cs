/*
 * Presents a list of FilterComponent rows to Windows Forms data binding. The rows are kept in an
 * ArrayList, and ListChanged is raised for every add, insert, removal and reset. Columns come from
 * FilterComponent's own properties. A new row starts as the pending item from AddNew: it is added
 * at once, and its first property change marks the edit row as finished, raising ItemAdded again
 * and clearing the pending state. Changes to other rows subscribed through Add become ItemChanged
 * notifications, unless SuppressItemChanged is set.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Autodesk.AutoCAD.Windows;

namespace Autodesk.AutoCAD.LayerManager
{

internal class FilterView : ITypedList, IBindingList
{
	public FilterView(LayerViewManager mgr) { mgr_ = mgr; }

	public bool IsReadOnly => impl_.IsReadOnly;

	[SuppressMessage("Microsoft.Usage", "CA2232:MarkWindowsFormsEntryPointsWithStaThread"
		, Justification="This method just implements an interface's setter with no meaning."
		)]
	public object this[int index] { get { return impl_[index]; }
									// Assignments through the indexer are ignored, so rows change
									// only through the list methods.
									set {} }

	public void RemoveAt(int index)
	{
		// Dropping the pending row here detaches its handler, so a later edit cannot report it as
		// added. An index outside the list, such as -1 from Remove of an unknown value, makes this
		// indexer lookup throw.
		if (PendingItem == impl_[index])
		{ PendingItem = null; }
		
		impl_.RemoveAt(index);
		FireListChanged(ListChangedType.ItemDeleted, index, - 1);
	}

	public bool HasEmptyRow
	{
		get
		{
			// Any row whose IsEmpty is true makes this true, and an empty list yields false.
			for (int i = 0; i < impl_.Count; i++)
			{
				if (((FilterComponent)(impl_[i])).IsEmpty) { return true; }
			}
			return false;
		}
	}

	public void Insert(int index, object value)
	{
		impl_.Insert(index, value);
		FireListChanged(ListChangedType.ItemAdded, index, -1);
	}

	public void Remove(object value)
	{
		int idx = IndexOf(value);
		RemoveAt(idx);
	}

	public bool Contains(object value)
	{
		return impl_.Contains(value);
	}

	public void Clear()
	{
		impl_.Clear();
		FireListChanged(ListChangedType.Reset, -1, -1);
	}

	public int IndexOf(object value)
	{
		return impl_.IndexOf(value);
	}

	public int Add(object value)
	{
		((FilterComponent)(value)).PropertyChanged += FilterView_PropertyChanged;
		int index = impl_.Add(value);
		FireListChanged(ListChangedType.ItemAdded, index, -1);
		return index;
	}

	public bool IsFixedSize => impl_.IsFixedSize;

	public bool IsSynchronized => impl_.IsSynchronized;

	public int Count => impl_.Count;

	public void CopyTo(Array array, int index)
	{
		impl_.CopyTo(array, index);
	}

	public object SyncRoot => impl_.SyncRoot;

	public IEnumerator GetEnumerator()
	{
		return impl_.GetEnumerator();
	}

	public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] props)
	{
		// The accessors are ignored, so every binding sees the same FilterComponent property set.
		return TypeDescriptor.GetProperties(typeof(FilterComponent));
	}

	public string GetListName(PropertyDescriptor[] listAccessors)
	{
		return FilterView.TableName;
	}

	public void AddIndex(PropertyDescriptor property) {}

	public void RemoveIndex(PropertyDescriptor property) {}

	public void ApplySort(PropertyDescriptor property, ListSortDirection direction) {}

	public PropertyDescriptor SortProperty => null; //Not Needed

	public int Find(PropertyDescriptor property, object key) { return 0; } //Not Needed
																			
	public bool SupportsSorting => false; //Not Needed

	public bool IsSorted => false; //Not Needed

	public event ListChangedEventHandler ListChanged;

	public bool AllowRemove => true; //Not Needed

	public bool SupportsSearching => false; //Not Needed

	public ListSortDirection SortDirection => ListSortDirection.Ascending; //Not Needed

	public bool SupportsChangeNotification => true; //Not Needed

	public void RemoveSort() { }

    public bool AllowNew => true;

    internal FilterComponent PendingItem
    {
	    get => pending_;
	    set
	    {
		    if (pending_ != null) {
			    pending_.PropertyChanged -= FilterView_PropertyChanged;
		    }
		    // The setter moves the property-changed subscription from the old pending item to the
		    // new one, so it watches at most one pending row.
		    pending_ = value;
		    if (pending_ != null) {
			    pending_.PropertyChanged += FilterView_PropertyChanged;
		    }
	    }
    }

    public object AddNew()
    {
	    // Repeated calls while a row is still pending return that same row instead of adding
	    // another.
	    if (PendingItem == null) {
		    PendingItem = new FilterComponent(mgr_);
		    Add(PendingItem);
	    }
	    return PendingItem;
    }

    public bool AllowEdit => true;

    private void FireListChanged(ListChangedType type, int newIndex, int oldIndex)
    {
	    if (ListChanged != null) {
		    ListChanged(this, new ListChangedEventArgs(type, newIndex, oldIndex));
	    }
    }

	void FilterView_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// While suppression is on, nothing is raised and a pending row stays pending.
		if (!this.suppressItemChanged_) {
			if (sender == PendingItem) {
				// when one of the pending properties changes, this means the edit row in listview is finished.
				this.FireListChanged(ListChangedType.ItemAdded, this.IndexOf(this.PendingItem), -1);
				// Clearing the pending item also unsubscribes its handler through the property
				// setter.
				PendingItem = null;
			} else {
				int idx = this.IndexOf(sender);
				FireListChanged(ListChangedType.ItemChanged, idx, idx);
			}
		}
	}

	public bool SuppressItemChanged
	{
		get => suppressItemChanged_;
		set => suppressItemChanged_ = value;
	}

	LayerViewManager mgr_;
	ArrayList impl_ = new ArrayList(); // collection of FilterComponent objects
	public int ItemToBeRemoved = -1;
	public const string TableName = "FilterView";
	FilterComponent pending_;
	bool suppressItemChanged_;
}

}
