/*
 * Gathers the layers picked for a merge and hands them to the merge dialog, and defines the event
 * data used to update a command's UI state. Collect is fed one layer record at a time and keeps
 * the ObjectIds of the selected ones. Send then opens the dialog with all of them at once.
 */
using System;
using System.Windows.Forms;


using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.LayerManager
{
    internal class MergeLayer
    {
        private int layerMgrCtrlId_;
        private bool bInRibbon_, bTilemode_;
        /// <summary>
        /// Collect fills both lists in parallel, one entry per selected layer, in call order.
        /// </summary>
        System.Collections.ArrayList layerNames_, layerObjectIds_;

        public MergeLayer(int layerMgrCtrlId, bool bInRibbon, bool bTilemode)
        {
            this.layerMgrCtrlId_ = layerMgrCtrlId;
            this.bInRibbon_ = bInRibbon;
            this.bTilemode_ = bTilemode;
            layerNames_ = new System.Collections.ArrayList();
            layerObjectIds_ = new System.Collections.ArrayList();
        }

        public void Collect(LayerRecordImmediate lr, bool bSelected)
        {
            if (bSelected)
            {
                // System.Collections.ArrayList doesn't help translation difference between 'object' and 'ObjectId'/'string'. Must be explicit casting
                layerNames_.Add((string)lr.Name);
                layerObjectIds_.Add(lr.ObjectId);
            }
            // Reset on every record passed in, whether it is selected or not.
            lr.SkipSend = false;
        }

        public void Send()
        {
            // ToArray with the ObjectId type builds a typed array, so the cast to ObjectId[]
            // holds; with no selected layers the dialog gets an empty array.
            LayerUtilities.ShowLayerMergeDialog((ObjectId[])(layerObjectIds_.ToArray(typeof(ObjectId))));
        }

    }

    /// <summary>
    /// Starts enabled, visible and unchecked, and handlers change those values, while ToolbarUpdate
    /// is fixed by the internal constructor.
    /// </summary>
    public sealed class UpdateUIEventArgs : EventArgs
    {
        private bool checked_, toolbarUpdate_;
        private bool enabled_ = true;
        private bool visible_ = true;

        internal UpdateUIEventArgs(bool toolbarUpdate)
        {
            toolbarUpdate_ = toolbarUpdate;
        }

        public bool Enabled
        {
            get
            {
                return enabled_;
            }
            set
            {
                enabled_ = value;
            }
        }

        public bool Visible
        {
            get
            {
                return visible_;
            }
            set
            {
                visible_ = value;
            }
        }

        public bool Checked
        {
            get
            {
                return checked_;
            }
            set
            {
                checked_ = value;
            }
        }

        public bool ToolbarUpdate
        {
            get
            {
                return toolbarUpdate_;
            }
        }
    }
}
