/*
 * Wraps a LayerFilter for the layer manager, pairing it with a FilterRecord, an optional tree node
 * and a cached list of the layers that pass it. The proxy owns the wrapped filter and disposes it
 * along with itself. ResetLayers rebuilds the cache from the manager's current view, using Filter
 * to test each LayerRecord.
 */
using System;
using System.Collections;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
namespace Autodesk.AutoCAD.LayerManager
{
	internal class LayerFilterProxy: IDisposable
	{
		LayerViewManager mgr_;
		public LayerFilterProxy(LayerFilter realFilter, LayerViewManager mgr)
		{
			mgr_ = mgr;
			realFilter_ = realFilter;
			filterRecord_ = new FilterRecord(this, mgr);
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (realFilter_ != null)
				realFilter_.Dispose();
		}

		#endregion

		public ArrayList Layers
		{
			get
			{ return layers_; }

			set
			{ layers_ = value; }
		}

		public void ResetLayers()
		{
			LayerView view = mgr_.CurrentView;
			int firstIndex = view.IndexOfFirstLayer;
			// Without a first layer index, the cache is left untouched rather than cleared.
			if (firstIndex < 0)
			{ 
				return;
			}
			layers_.Clear();
			
			for (int i = firstIndex; i < view.Count; ++i)
			{
				LayerRecord lr = view[i] as LayerRecord;
				if (null == lr)
				{ continue; }

				if (this.Filter(lr))
					layers_.Add(lr);
			}
		}

		public LayerFilter RealFilter
		{
			get
			{ return realFilter_; }
		}
		public System.Windows.Forms.TreeNode TreeNode
		{
			get
			{ return treeNode_; }
			set
			{ treeNode_ = value; }
		}
		public FilterRecord FilterRecord
		{
			get
			{ return filterRecord_; }
		}
		public string Name
		{
			set
			{
				if (realFilter_.Name == value)
				{ return; }		// no change
				string oldName = realFilter_.Name;
				realFilter_.Name = value;
				if (treeNode_ != null)
				{
					treeNode_.Text = value;
					treeNode_.TreeView.Refresh();		// Avoid the ghost text.
				}
				// The manager is given the old name so it can update its name mapping after the
				// rename.
				mgr_.MapFilterNameUpdate(oldName, realFilter_);
			}

			get
			{
				// A missing or disposed filter reads as an empty name.
				if (null == realFilter_ || realFilter_.IsDisposed)
				{ return ""; }
				else
				{ return realFilter_.Name; }
			}
		}

		public bool Filter(LayerRecord lr)
		{
			bool bFilter = false;
			if (null == lr.RealLayer)		// not opened now
			{
				// Future layers pass without their record being opened.
				if (lr is LayerRecordImmediate && ((LayerRecordImmediate)lr).IsFuture)
				{
					return true;        // always add future layer
				}
				LayerTableRecord ltr = null;
				Transaction tr = lr.Database.TransactionManager.TopTransaction;
				// Outside a transaction, the record is opened directly and must be closed after
				// filtering. Inside one, the transaction holds it, and an object that is not a
				// layer yields false.
				if (null == tr)
				{
					ltr = (LayerTableRecord)lr.ObjectId.Open(OpenMode.ForRead);
				}
				else
				{
					ltr = tr.GetObject(lr.ObjectId, OpenMode.ForRead) as LayerTableRecord;
				}
			
				if (ltr != null)
				{
					bFilter = realFilter_.Filter(ltr);
					if (null == tr)
					{ ltr.Close(); }
				}
			}
			else
			{
				bFilter = realFilter_.Filter(lr.RealLayer);
			}

			return bFilter;
		}

		ArrayList layers_ = new ArrayList();   // The layers matched the filter
		LayerFilter realFilter_;
		System.Windows.Forms.TreeNode treeNode_;

		FilterRecord filterRecord_ = null;

	}
}
