/*
 * Registers the layer commands and routes each one to the layer palette, the classic layer dialog
 * or a command-line filter prompt. LAYER reads LAYERDLGMODE to choose between the palette and the
 * classic dialog, and +LAYER asks for a filter name, then opens the palette on that filter.
 * LayerESW, Layer and LayerPlus set the static Current to the running instance and clear it in a
 * finally block, so other code can reach the instance only while one of them runs. Whichever of
 * those three runs first loads extension assemblies listed in the registry, guarded by one static
 * flag they share.
 */
using System;
using System.Reflection;
using System.Collections.Specialized;


using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using ComponentModel = System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Autodesk.AutoCAD.LayerManager
{
    public class Commands
    {
        /// <summary>
        /// Sort column and direction are kept on the command instance, and other code can reach
        /// them through Current while a command runs.
        /// </summary>
        private ComponentModel.PropertyDescriptor sortProperty_;
        public ComponentModel.PropertyDescriptor SortProperty
        {
            get { return sortProperty_; }
            set { sortProperty_ = value; }
        }
        ComponentModel.ListSortDirection direction_;
        public ComponentModel.ListSortDirection SortDirection
        {
            get { return direction_; }
            set { direction_ = value; }
        }

        /// <summary>
        /// Set at the start of LayerESW, Layer and LayerPlus and reset to null in their finally
        /// blocks, so it is null between commands.
        /// </summary>
        private static Commands current_;
        public static Commands Current
        {
            get {return current_;}
        }

        /// <summary>
        /// Static, so extensions load once per session no matter which of LayerESW, Layer or
        /// LayerPlus runs first; it is cleared only after LoadExtensions returns.
        /// </summary>
        private static bool firstInvoke_ = true;

        private void LoadExtensions()
        {
            // Two passes: pass 0 reads the extensions key under the product root key as it is, and
            // pass 1 reads it under that key cut at its last ':', so Root:Suffix becomes Root and
            // entries under the shorter root are found too.
            for (int nCommonOrLocal=0; nCommonOrLocal<2; nCommonOrLocal++)
            {
                string subkey = HostApplicationServices.Current.MachineRegistryProductRootKey;

                if (1 == nCommonOrLocal)
                {
                    int index = subkey.LastIndexOf(':');
                    // A key with no ':', or with ':' only at index 0, is left unchanged.
                    if (index > 0)
                        subkey = subkey.Substring(0, index);
                }

                subkey += "\\Applications\\AcLayer\\Extensions";
                

                // Opened read-only; a missing key gives null and that pass loads nothing.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subkey, false))
                {
                    if (null != key)
                    {
                        // The data of each value, not its name, is the path handed to
                        // ExtensionLoader.Load.
                        string[] names = key.GetValueNames();
                        for (int i = 0; i < names.Length; i++)
                        {
                            // A failing entry, including a value whose data is not a string, is
                            // passed over so the remaining entries still load.
                            try
                            {
                                ExtensionLoader.Load((string)key.GetValue(names[i]));
                            }
                            catch (System.Exception)
                            {
           
                            }
                        }
                    }
                }
            }
        }
         /// <summary>
         /// CommandFlags.Session runs the command in the application context rather than in a
         /// single document's context.
         /// </summary>
         [CommandMethod("AcLayerCommands", "layerclose", "layerclose", CommandFlags.Session)]
        public void LayerClose()
        {
            PaletteHost.LayerClose();
        }

        [CommandMethod("AcLayerCommands", "layer", "layer", CommandFlags.Session)]
         public void RunLayer()
         {
             // Check if LAYERDLGMODE = 1;
             short layerDlgMode = 1;
             // If the system variable can't be read, the default of 1 stands and the palette
             // opens.
             try
             {
                 layerDlgMode = (short)Application.GetSystemVariable("LAYERDLGMODE");
             }
             catch (Autodesk.AutoCAD.Runtime.Exception ex)
             {
                 ex.ErrorStatus.ToString();
             }

             // A value of 1 opens the palette; any other value, such as 0, opens the classic
             // dialog.
             if (1 == layerDlgMode)
             {
                 LayerESW();
             }
             else
             {
                 Layer();
             }
         }

        [CommandMethod("AcLayerCommands", "layerpalette", "layerpalette", CommandFlags.Session)]
        public void LayerESW()
        {
            // Runs before Current is set, so a failed check returns with no state changed and no
            // palette shown.
            if (!WarnDesktopAssemblyCanBeLoaded())
                return;

            current_ = this;

            try
            {
                // Set before the palette opens; Layer and LayerPlus set it only after their UI has
                // been shown.
                LayerUtilities.UseCurrentLayerFilter = true;

                if (firstInvoke_)
                {
                    LoadExtensions();
                    firstInvoke_ = false;
                }
                // null opens the palette with no filter preselected, while LayerPlus passes the
                // filter it found.
                PaletteHost.RunESW(null);
            }
            finally
            {
                current_ = null;
            }

        }

        [CommandMethod("AcLayerCommands", "classiclayer", "classiclayer", CommandFlags.Session)]
        public void Layer()
        {
            current_ = this;

            try
            {
                if (firstInvoke_)
                {
                    LoadExtensions();
                    firstInvoke_ = false;
                }
                Application.DocumentManager.MdiActiveDocument.TransactionManager.EnableGraphicsFlush(
                    true);

                // The dialog is owned by the main window, and the flag below is set only after
                // RunForm returns.
                MainForm.RunForm(Application.MainWindow.Handle, null);

                LayerUtilities.UseCurrentLayerFilter = true;
            }
            finally
            {
                current_ = null;
            }
            // Runs after current_ is cleared: the first collection frees objects the dialog
            // dropped, waiting lets their finalizers run, and the second collection frees what
            // those finalizers released.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        [CommandMethod("AcLayerCommands", "+layer", "+layer", CommandFlags.Session)]
        public void LayerPlus()
        {
            current_ = this;

            try
            {
                if (firstInvoke_)
                {
                    LoadExtensions();
                    firstInvoke_ = false;
                }

                // The filters come from the active document's database, so the prompt lists that
                // drawing's filters.
                LayerFilterTree tree = Application.DocumentManager.MdiActiveDocument.Database.LayerFilters;

                StringCollection collection = new StringCollection();
                // Names are collected by walking from the root, and collection[0] becomes the
                // default answer in the prompt.
                LayerManagerControl.CollectNames(tree.Root, collection);

                System.Text.StringBuilder filterNameExample = new System.Text.StringBuilder();
                foreach (string name in collection)
                {
                    // Keeps the example short: a name is added only if the current length plus the
                    // name's length is under 200, so a long name is left out while later short
                    // ones may still fit; at 195 characters a 3-character name passes (198), and
                    // with its '/' the text grows to 199.
                    if (filterNameExample.Length + name.Length < 200)
                        filterNameExample.Append(0 == filterNameExample.Length ? name : "/" + name);
                }

                PromptStringOptions pso = new PromptStringOptions(
                    string.Format(LocalResources.GetString("LayerEx_CLI_Prompt"), filterNameExample, collection[0]));
                // Filter names may contain spaces, so a space must not end the input.
                pso.AllowSpaces = true;
                PromptResult pr = Application.DocumentManager.MdiActiveDocument.Editor.GetString(pso);

                if (PromptStatus.OK == pr.Status)
                {
                    string newName;
                    // Pressing Enter on an empty prompt takes the default, collection[0].
                    if (pr.StringResult == "")
                    {
                        newName = collection[0];
                    }
                    else
                    {
                        newName = pr.StringResult.Trim();
                    }
                    // Searches the whole filter tree, from the root down, for the entered name.
                    LayerFilter nf = LayerViewManager.FindFilterWorker(newName, tree.Root);
                    if (null != nf)
                    {
                        Application.DocumentManager.MdiActiveDocument.TransactionManager.EnableGraphicsFlush(
                            true);

                        // Opens the palette with the found filter preselected and returns, so only
                        // a failed lookup reaches the message below.
                        PaletteHost.RunESW(nf);

                        LayerUtilities.UseCurrentLayerFilter = true;
                        return;
                    }
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        LocalResources.GetString("Invalid_FilterName"));
                }
            }
            finally
            {
                current_ = null;
            }
        }

        /// <summary>
        /// Probes two assemblies the palette needs by loading them by name. If either load throws,
        /// it shows a warning titled with the product name and returns false, so the palette
        /// doesn't open.
        /// </summary>
        static private bool WarnDesktopAssemblyCanBeLoaded()
        {
            try
            {
                Assembly.Load("Microsoft.Win32.SystemEvents");
                Assembly.Load("System.Numerics.Vectors");
                return true;
            }
            catch (System.Exception)
            {
                string message = string.Format(LocalResources.GetString("IDS_RESTART_NEEDED_DUE_TO_WIN_UPDATE"),
                            HostApplicationServices.Current.Product);

                MessageBox.Show(message, HostApplicationServices.Current.Product,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }
    }
}
