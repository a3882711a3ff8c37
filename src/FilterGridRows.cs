using System;
using System.Drawing;

using System.Windows.Forms;
using System.ComponentModel;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.LayerManager
{
    class FilterGridIconCell : FilterGridBaseCell
    {
        public override Type EditType
        {
            // EditingControlShowing casts DataGridView.EditingControl to GridComboBox, so the grid
            // must create this type of editor.
            get { return typeof(GridComboBox); }
        }
        public FilterGridIconCell () 
            : base () 
        {}
    }
    class FilterGridIconColumn : FilterGridBaseColumn
    {
        GridComboBox m_editor;
        protected GridComboBox Editor => m_editor;

        /// <summary>
        /// One-shot timer that opens the list shortly after editing starts; the first tick stops
        /// it.
        /// </summary>
        Timer droppedDownTimer = new Timer();

        public FilterGridIconColumn (ImageList icons, string dataPropertyName, string headerText, LayerPropertyPainter painter) 
            : base (headerText, dataPropertyName, painter) 
        {
            CellTemplate = new FilterGridIconCell();
            droppedDownTimer.Interval = 100;
            droppedDownTimer.Tick += new EventHandler(droppedDownTimer_Tick);
        }

        void droppedDownTimer_Tick (Object sender, EventArgs e)
        {
            // The editor may already have been hidden and set to null before the tick fires.
            if (m_editor != null)
            {
                m_editor.DroppedDown = true;
            }
            droppedDownTimer.Stop();
        }
        /// <summary>
        /// Item order must match the indexes handled in DrawItem: DBNull at 0 (no icon), true at 1,
        /// false at 2.
        /// </summary>
        protected virtual void AddEditorItems ()
        {
            m_editor.Items.Add(System.DBNull.Value);
            m_editor.Items.Add(true);
            m_editor.Items.Add(false);
        }

        /// <summary>
        /// Populates all editor rows
        /// </summary>
        override public
        void EditingControlShowing ()
        {
            base.EditingControlShowing();
            m_editor = DataGridView.EditingControl as GridComboBox;
            // Items go in before SelectedItem is set, because the current value can only be
            // selected once it is in the list.
            AddEditorItems();
            m_editor.SelectedItem = CurrentValue;
            m_editor.DrawItem += new DrawItemEventHandler(Editor_DrawItem);
            m_editor.SelectionChangeCommitted += new System.EventHandler(Editor_SelectionChangeCommitted);
            // The list is opened automatically only when LeftHitRegion is 0.
            if (DataGridView.LeftHitRegion == 0)
            {
              droppedDownTimer.Start();
            }
        }

        override public
        void EditingControlHiding()
        {
            // Read the selection before Items.Clear, which would drop it.
            ProposedValue = m_editor.SelectedItem;
            m_editor.Items.Clear();
            // Removing the handlers keeps them from stacking up if the same editing control is
            // shown again; a new delegate to the same method and target removes the earlier one.
            m_editor.DrawItem -= new DrawItemEventHandler(Editor_DrawItem);
            m_editor.SelectionChangeCommitted -= new EventHandler(Editor_SelectionChangeCommitted);
            m_editor.Visible = false;
            m_editor = null;
            base.EditingControlHiding();
        }
        protected virtual void DrawItem (Rectangle b, DrawItemEventArgs e)
        {
            switch (e.Index)
            {
                case 1:
                    Painter.Paint(null, true, e.Graphics, b, e.Font);
                    break;
                case 2:
                    Painter.Paint(null, false, e.Graphics, b, e.Font);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called when clicked in the combobox's list to draw the items that are
        /// contained within the combobox's items.
        /// </summary>
        void Editor_DrawItem (object sender, DrawItemEventArgs e)
        {
            Rectangle b = e.Bounds;

            // msdn: During painting operations, always check the state of the item being drawn. 
            // For example, if the item is selected, you should change the text color from black to white. 
            // Using only the ItemHeight property and DrawMode of the owner draw ComboBox or ListBox control, 
            // you need to retrieve, from the provided DrawItemEventArgs.State member, the state of the 
            // item being painted. In examining the state member, use the bitwise AND operator with the 
            // flag parameter being tested against the state value.

            if (!(m_editor.IsInEdit(e.State)
            && m_editor.VistaTheme))
            {
                // The background is skipped for an item in edit state under the Vista theme, and
                // for checked items.
                if ((e.State & DrawItemState.Checked) == 0)
                {
                    e.DrawBackground();
                }
            }
            DrawItem(b, e);
        }

        /// <summary>
        /// Called when an item in the combobox's list is selected - to commit
        /// the selected item's value.
        /// </summary>
        void Editor_SelectionChangeCommitted (object sender, EventArgs e)
        {
            // Commit the value first, then remove any empty row, then return to editing this
            // column's cell.
            CommitValue(m_editor.SelectedItem);
            DataGridView.DeleteEmptyRow();
            DataGridView.ReactivateCurrentCell(Index);
        }
    }
    class FilterGridStatusColumn : FilterGridIconColumn
    {
        public FilterGridStatusColumn (ImageList icons, string dataPropertyName, string headerText, LayerPropertyPainter painter) 
            : base (icons, dataPropertyName, headerText, painter) 
        {}
        /// <summary>
        /// Item order sets the index each status is drawn at in DrawItem: DBNull at 0, then kUsed
        /// at 1 through kGenericOvrUnused at 8.
        /// </summary>
        protected override void AddEditorItems ()
        {
            Editor.Items.Add(DBNull.Value);
            Editor.Items.Add(AbstractRecord.StatusType.kUsed);
            Editor.Items.Add(AbstractRecord.StatusType.kNull);
            Editor.Items.Add(AbstractRecord.StatusType.kVPUsed);
            Editor.Items.Add(AbstractRecord.StatusType.kVPUnused);
            Editor.Items.Add(AbstractRecord.StatusType.kXrefOvrUsed);
            Editor.Items.Add(AbstractRecord.StatusType.kXrefOvrUnused);
            Editor.Items.Add(AbstractRecord.StatusType.kGenericOvrUsed);
            Editor.Items.Add(AbstractRecord.StatusType.kGenericOvrUnused);
        }
        /// <summary>
        /// Cases 1 to 8 follow the order in AddEditorItems, so a change to one needs the same
        /// change in the other.
        /// </summary>
        protected override void DrawItem (Rectangle b, DrawItemEventArgs e)
        {
            switch (e.Index)
            {
                case 1:
                    Painter.Paint(null, AbstractRecord.StatusType.kUsed, e.Graphics, b, e.Font);
                    break;
                case 2:
                    Painter.Paint(null, AbstractRecord.StatusType.kNull, e.Graphics, b, e.Font);
                    break;
                case 3:
                    Painter.Paint(null, AbstractRecord.StatusType.kVPUsed, e.Graphics, b, e.Font);
                    break;
                case 4:
                    Painter.Paint(null, AbstractRecord.StatusType.kVPUnused, e.Graphics, b, e.Font);
                    break;
                case 5:
                    Painter.Paint(null, AbstractRecord.StatusType.kXrefOvrUsed, e.Graphics, b, e.Font);
                    break;
                case 6:
                    Painter.Paint(null, AbstractRecord.StatusType.kXrefOvrUnused, e.Graphics, b, e.Font);
                    break;
                case 7:
                    Painter.Paint(null, AbstractRecord.StatusType.kGenericOvrUsed, e.Graphics, b, e.Font);
                    break;
                case 8:
                    Painter.Paint(null, AbstractRecord.StatusType.kGenericOvrUnused, e.Graphics, b, e.Font);
                    break;
                default:
                    break;
            }
        }
    }
}
