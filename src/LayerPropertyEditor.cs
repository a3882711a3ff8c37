/*
 * Provides the editors a layer grid can invoke on a cell value, passed by reference so the editor
 * can replace it. Edit returns true only when it has stored a new value in current, and false when
 * the value is left as it was, either because the editor refuses to edit or because a dialog was
 * cancelled. In-place editors change the value directly. Dialog editors go through
 * DialogPropertyEditor.Edit, which releases mouse capture and then calls the subclass's
 * ShowDialog. Each ShowDialog turns DBNull.Value into a starting value for its dialog and writes
 * the dialog's result back on OK.
 */
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Windows;

namespace Autodesk.AutoCAD.LayerManager
{
	abstract class LayerPropertyEditor
	{
		public abstract bool Edit(IWin32Window owner, ref object current);
	}

	// Simple in-place editor to toggle a bool I-state to a TriState.
	class TriStatePropertyEditor : LayerPropertyEditor
	{
		/// <summary>
		/// The value must be DBNull.Value or a boxed bool, because anything else fails the cast.
		/// The method always reports a change, so repeated clicks give DBNull, false, true, false,
		/// and so on.
		/// </summary>
		public override bool Edit(IWin32Window owner, ref object current)
		{
			// Cycle the current value, from DBNull to false to true

			if (current == DBNull.Value)
				current = false;
			else
				current = !(bool)current;

			return true;
		}
	}

	// Simple in-place editor that does nothing: it's useful to make properties read-only.
	class ReadOnlyPropertyEditor : LayerPropertyEditor
	{
		public override bool Edit(IWin32Window owner, ref object current)
		{
			return false;
		}
	}

	// Base class for dialog editors.  They release mouse capture before
	// showing the dialog.
	abstract class DialogPropertyEditor : LayerPropertyEditor
	{
		public abstract bool ShowDialog(IWin32Window owner, ref object current);

		/// <summary>
		/// The owner must be a WinForms Control, because the cast to Control throws for any other
		/// IWin32Window.
		/// </summary>
		public override bool Edit(IWin32Window owner, ref object current)
		{
			// Release the mouse capture from the target window.
			((Control)owner).Capture = false;

			return ShowDialog(owner, ref current);
		}
	}

	class LineWeightPropertyEditor : DialogPropertyEditor
	{
		public override bool ShowDialog(IWin32Window owner, ref object valueBeingEdited)
		{
			// DBNull.Value is the no-single-value case, and it opens the dialog on
			// ByLineWeightDefault. Any other value must be a boxed LineWeight.
			LineWeight cur = LineWeight.ByLineWeightDefault;
			if (valueBeingEdited != DBNull.Value)
				cur = (LineWeight)valueBeingEdited;

			LineWeightDialog lwd = new LineWeightDialog();
			lwd.LineWeight = cur;
			lwd.IncludeByBlockByLayer = false;
			if (lwd.ShowDialog() == DialogResult.OK)
			{
				valueBeingEdited = lwd.LineWeight;
				return true;
			}
			return false;
		}
	}

	class PlotStylePropertyEditor : DialogPropertyEditor
	{
		public override bool ShowDialog(IWin32Window owner, ref object valueBeingEdited)
		{
			// When the value is DBNull.Value, the dialog gets a null plot style to start from. Any
			// other value must be a string.
			string cur = null;
			if (valueBeingEdited != DBNull.Value)
				cur = (string)valueBeingEdited;

			PlotStyleDialog psd = new PlotStyleDialog();
			psd.IncludeByBlockByLayer = false;
			psd.PlotStyle = cur;
			if (psd.ShowDialog() == DialogResult.OK)
			{
				valueBeingEdited = psd.PlotStyle;
				return true;
			}
			return false;
		}
	}

	class LinetypePropertyEditor : DialogPropertyEditor
	{
        /// <summary>
        /// Translates between the linetype names stored in the cell and the ObjectIds the dialog
        /// works with.
        /// </summary>
        private Autodesk.AutoCAD.LayerManager.LinetypeCache cache_;

        public LinetypePropertyEditor(Autodesk.AutoCAD.LayerManager.LinetypeCache cache)
        {
            cache_ = cache;
        }

		public override bool ShowDialog(IWin32Window owner, ref object valueBeingEdited)
		{
			// If the name is unknown to the cache, cur stays the default ObjectId, so the dialog
			// opens with no linetype selected.
			ObjectId cur = new ObjectId();
			if (valueBeingEdited != DBNull.Value)
			{
                object obj = cache_.MapNameToObjectId((string)valueBeingEdited);
                if (obj != null)
                    cur = (ObjectId)obj;
			}
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

			DocumentLock docLock = null;
			
			// We try to lock the document. A NullReferenceException is caught
			// in case there is no active document.
			try
			{
				docLock = doc.LockDocument();
			}
			catch (System.NullReferenceException)
			{
			}
			// if we can't lock the document, then don't display the dialog
			if (docLock == null)
				return false;

			LinetypeDialog ltd = new LinetypeDialog();
			DialogResult result;
			// The document lock is held only while the dialog is shown. The using block disposes
			// it before the chosen id is turned back into a name.
			using (docLock)
			{
				ltd.Linetype = cur;
				ltd.IncludeByBlockByLayer = false;
				result = ltd.ShowDialog();
			}

			if (result == DialogResult.OK)
			{
                // The cell holds a name, so the ObjectId chosen in the dialog is mapped back
                // through the same cache that produced cur.
                valueBeingEdited = cache_.MapObjectIdToName(ltd.Linetype);
                return true;
			}
			return false;
		}
	}

	class ColorPropertyEditor : DialogPropertyEditor
	{
		public override bool ShowDialog(IWin32Window owner, ref object valueBeingEdited)
		{
			// Any value that is not a Color, DBNull.Value included, falls back to ByLayer with
			// index 0 as the starting colour.
			Color cur = valueBeingEdited as Color;
			if (cur == null)
				cur = Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByLayer, 0);

			Autodesk.AutoCAD.Windows.ColorDialog licd = new Autodesk.AutoCAD.Windows.ColorDialog();
			licd.IncludeByBlockByLayer = false;
			// The dialog offers the index, true-colour and colour-book tabs together.
			Autodesk.AutoCAD.Windows.ColorDialog.ColorTabs tabs = Autodesk.AutoCAD.Windows.ColorDialog.ColorTabs.ACITab |
										  Autodesk.AutoCAD.Windows.ColorDialog.ColorTabs.TrueColorTab |
										  Autodesk.AutoCAD.Windows.ColorDialog.ColorTabs.ColorBookTab;
			licd.SetDialogTabs(tabs);
			licd.Color = cur;
			if (licd.ShowDialog() == DialogResult.OK)
			{
				valueBeingEdited = licd.Color;
				return true;
			}
			return false;
		}
	}

	class TransparencyPropertyEditor : DialogPropertyEditor
	{
		public override bool ShowDialog(IWin32Window owner, ref object valueBeingEdited)
		{
			// Any value Convert.ToUInt32 cannot handle leaves cur at 0, because the catch swallows
			// every exception. A string such as "50" converts to 50.
			uint cur = 0;
			try { cur = System.Convert.ToUInt32(valueBeingEdited); }
			catch { }

			LayerTransparencyDialog td = new LayerTransparencyDialog();
			td.Percent = cur;
			if (td.ShowDialog() == DialogResult.OK)
			{
				// The percent is written back as a string, so choosing 30 stores "30" and not a
				// number.
				valueBeingEdited = System.Convert.ToString(td.Percent);
				return true;
			}
			return false;
		}
	}
}
