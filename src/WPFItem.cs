/*
 * Lightweight WPF-side containers: a row owns an observable collection of items. WPFHwndItem wraps
 * an existing native window handle and, on request, reparents that window under a given parent
 * through the user32 SetParent call.
 */
namespace Autodesk.AutoCAD.LayerManager
{
    using Autodesk.Windows;
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;

    internal class WPFItem : DependencyObject
    {
    }

    internal class WPFHwndItem : WPFItem
    {
        private IntPtr mItemHwnd;

        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "SetParent")]
        protected static extern IntPtr SetParent(IntPtr hwnd, IntPtr hwndNew);
        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "DestroyWindow")]
        protected static extern bool DestroyWindow(IntPtr hwnd);

        internal WPFHwndItem(IntPtr handle)
        {
            // The handle is stored as given and is not changed afterwards.
            mItemHwnd = handle;
        }

        protected internal virtual HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            // The return value of SetParent is not checked. The HandleRef pairs this wrapper with
            // the same handle it was created with.
            SetParent(mItemHwnd, hwndParent.Handle);
            return new HandleRef(this, mItemHwnd);
        }
    }

    internal class WPFItemCollection : ObservableCollection<WPFItem>
    {
    }

    internal class WPFRowCollection : ObservableCollection<WPFRow>
    {
    }

    internal class WPFRow : DependencyObject
    {
        private WPFItemCollection mRowItems;

        internal WPFRow()
        {
            // Created once here and exposed only through a getter, so callers can add or remove
            // items but cannot replace the collection.
            this.mRowItems = new WPFItemCollection();
        }

        public WPFItemCollection RowItems
        {
            get { return mRowItems; }
        }

    }
}
