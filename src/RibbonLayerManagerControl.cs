/*
 * Hosts a LayerManagerControl as a ribbon item and serves as that control's
 * ILayerManagerControlHost. The private constructor builds the control and has it create the
 * ribbon toolbar buttons and search box. It then runs the load handler at once, so the one-time
 * setup and the restore of preferences happen during construction. Later Load events only re-read
 * TILEMODE and restore preferences again. While loaded, changes to CLAYER and CVPORT queue
 * refreshes of the control. On application quit, preferences are saved, the handlers are removed
 * and the control is disposed.
 */
namespace Autodesk.AutoCAD.LayerManager
{
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Internal.Forms;
    using Autodesk.Windows;
    using System;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Interop;
    using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
    using HelpProvider = Autodesk.AutoCAD.Internal.Forms.HelpProvider;

    [ConfigurationSectionName("LayerManager")]
    public class RibbonLayerManagerControl : RibbonItem, ILayerManagerControlHost
    {
        private static RibbonLayerManagerControl mRibbonCtrl_;
        private const int RIBBON_LY_MGR_CTRL_WIDTH = 300;
        private const int RIBBON_LY_MGR_CTRL_HEIGHT = 300;
        private const string RIBBON_SECTION = "RibbonPrefs";
        /// <summary>
        /// True when the TILEMODE system variable is 1. It is re-read on every load and whenever
        /// TILEMODE changes.
        /// </summary>
        private bool mTilemode_;
        /// <summary>
        /// Guards FirstLoad so that it runs once. BeginQuit also checks this flag to decide whether
        /// there is a SystemVariableChanged subscription to remove and data to save.
        /// </summary>
        private bool bNeverLoaded = true;
        private LayerManagerControl layerManagerControl_;
        private RibbonToolBarButton rbNewLayer_;
        private RibbonToolBarButton rbDelLayer_;
        private RibbonToolBarButton rbNewLayerFrozenInAllVP_;
        private RibbonToolBarButton rbCurLayer_;
        private RibbonForm rbSearchBox_;
        private HelpProvider helpProvider_;

        private RibbonLayerManagerControl()
        {
            // Create LM control.
            layerManagerControl_ = new LayerManagerControl(this);
            // Create the Ribbon Tool bar.

            layerManagerControl_.CreateRibbonToolBar(
                out this.rbSearchBox_,
                out this.rbNewLayer_,
                out this.rbNewLayerFrozenInAllVP_,
                out this.rbDelLayer_,
                out this.rbCurLayer_);


            // Called directly because the Load subscription below is not yet in place. This first
            // call takes the bNeverLoaded branch and runs FirstLoad before the control is shown.
            LayerManagerControl_Load(null, null);

            // Add the handler to persist the data when the doc closes.
            Application.BeginQuit += new BeginQuitEventHandler(Application_BeginQuit);

            // Add close (and unload) & load handler
            layerManagerControl_.Load += new EventHandler(LayerManagerControl_Load);
        }

        /// <summary>
        /// First time we load here
        /// </summary>
        private void FirstLoad()
        {
            // Must run before InitHelpProvider, which hands the already built control to
            // AddHelpsToProvider.
            layerManagerControl_.Initialize(false);
            InitHelpProvider();

            // Wire up the event handler that will detect when this system variable changes
            Application.SystemVariableChanged += new SystemVariableChangedEventHandler(Application_SystemVariableChanged);
        }

        #region Event Handlers
        /// <summary>
        /// Host IsVisibleChanged
        /// </summary>
        void Host_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is boxed as a bool for a visibility change. Only the hidden-to-visible
            // transition triggers a refresh.
            if ((bool)e.NewValue)
            {
                // When visible refresh the layer manager
                UpdateLayerManager();
            }

        }

        /// <summary>
        /// Update the contents based on the current flavor
        /// </summary>
        private void UpdateLayerManager()
        {
            // Refreshes with RestoreType.kNone before selecting the default layer, so the
            // selection is made against the freshly built contents.
            layerManagerControl_.UpdateLayerManager(LayerManagerControl.RestoreType.kNone, true);
            layerManagerControl_.SelectDefaultLayer();
        }

        /// <summary>
        /// A system variable has changed, act 
        /// </summary>
        /// <param name="sender">this system variable watcher</param>
        /// <param name="e">a system variable changed event</param>
        private void Application_SystemVariableChanged(object sender,
            SystemVariableChangedEventArgs e)
        {
            // Events whose Changed flag is false are ignored.
            if (e.Changed)
            {
                string svName = e.Name;
                switch (svName)
                {
                    case "TILEMODE":
                        // The variable's value is converted through its string form. For example,
                        // a value of 1 sets mTilemode_ to true, and 0 sets it to false.
                        mTilemode_ = int.Parse(Application.GetSystemVariable(svName).ToString()) == 1;
                        break;
                    case "CLAYER":
                        // CLAYER and CVPORT both queue a kTransient update request. They differ
                        // only in the boolean passed, which is true here and false for CVPORT.
                        layerManagerControl_.UpdateLayerManagerRequest(LayerManagerControl.RestoreType.kTransient, true);
                        break;
                    case "CVPORT":
                        layerManagerControl_.UpdateLayerManagerRequest(LayerManagerControl.RestoreType.kTransient, false);
                        break;
                }
            }
        }

        /// <summary>
        /// Handles the control load
        /// </summary>
        private void LayerManagerControl_Load(object sender, EventArgs e)
        {
            // Handle any first time item(s)

            if (bNeverLoaded)
            {
                FirstLoad();

                bNeverLoaded = false;
            }
            
            // TILEMODE is read on every load, not only the first, so the field matches the drawing
            // current at load time.
            mTilemode_ = int.Parse(Application.GetSystemVariable("TILEMODE").ToString()) == 1;

            // Restore any preferences
            Persistence(false);
        }

        /// <summary>
        /// Saving runs before disposal because Persistence reads its configuration section through
        /// layerManagerControl_.
        /// </summary>
        private void Application_BeginQuit(object sender, BeginQuitEventArgs e)
        {
            if (layerManagerControl_ != null && !layerManagerControl_.IsDisposed)
            {

                // The SystemVariableChanged handler is added only in FirstLoad, so removal and
                // saving happen only after a load has occurred.
                if (!bNeverLoaded)
                {
                    // Make sure and unregister for this service
                    Application.SystemVariableChanged -= new SystemVariableChangedEventHandler(Application_SystemVariableChanged);

                    // Save any persistent data.
                    Persistence(true);
                }

                // Clearing the field after Dispose makes the null check above skip the whole block
                // on any later call.
                layerManagerControl_.Dispose();
                layerManagerControl_ = null;
            }

            // Unsubscribes itself, so the handler does not keep this instance attached to the
            // application.
            Application.BeginQuit -= new BeginQuitEventHandler(Application_BeginQuit);
        }

        #endregion

        #region Helpers

        private void InitHelpProvider()
        {
            // Does nothing once the control has been released at quit.
            if (layerManagerControl_ == null)
                return;

            helpProvider_ = new HelpProvider();
            helpProvider_.HelpFileName = MainForm.HelpFile;
            helpProvider_.HelpTopic = "LayerPropertiesManager";
            layerManagerControl_.AddHelpsToProvider(helpProvider_);
        }
        #endregion


        #region ILayerManagerControlHost

        /// <summary>
        /// The setter discards its value. Visibility is always reported from the ribbon item's own
        /// IsVisible.
        /// </summary>
        bool ILayerManagerControlHost.Visible
        {
            get { return IsVisible; }
            set { }
        }

        public LayerManagerControl.Flavor Flavor
        {
            // Reports both the Modeless and Ribbon flags combined in one value.
            get { return LayerManagerControl.Flavor.Modeless | LayerManagerControl.Flavor.Ribbon; }
        }

        public void Persistence(bool bSave)
        {
            // The outer section is opened for this object, which carries the LayerManager section
            // attribute. The control then derives its own subsection from it. Both sections are
            // disposed after the call, and bSave selects between saving (true, at quit) and
            // restoring (false, at load).
            using (IConfigurationSection lmCfg = Application.UserConfigurationManager.OpenDialogSection(this))
            using (IConfigurationSection cfg = layerManagerControl_.GetConfigSection(lmCfg))
                layerManagerControl_.Persistence(bSave, cfg);
        }

        public string ConfigSectionName
        {
            get { return RIBBON_SECTION; }
        }

        public bool KeepFocus
        {
            // Always false. The setter ignores assignments.
            get { return false; }
            set { }
        }

        // Unused
        private static RibbonLayerManagerControl RibbonControl
        {
            get
            {
                if (mRibbonCtrl_ == null)
                {
                    // The constructor is private, so within the shown code this getter is where
                    // the single shared instance is created, on first access.
                    mRibbonCtrl_ = new RibbonLayerManagerControl();
                }
                return mRibbonCtrl_;
            }
        }



        #endregion ILayerManagerControlHost
    }
}
