/*
 * Holds a snapshot of a DataGridView's state so it can be put back after the grid is rebuilt.
 * SaveColumns records each column's name, visibility, width and frozen state by display position,
 * and RestoreColumns applies them again by column name. The public fields carry the selected rows,
 * the scroll position and the current item for the caller to restore.
 */
using System;
using System.Windows.Forms;
using System.Collections.Specialized;

namespace Autodesk.AutoCAD.LayerManager
{
    internal class Restoration
    {
        public StringCollection SelectedRows_ = new StringCollection();
        /// <summary>
        /// A value of -1 marks that no scroll position has been saved.
        /// </summary>
        public int FirstDisplayScrollingColumnIndex_ = -1;
        public int FirstDisplayScrollingRowIndex_ = -1;

        public class ColumnItem
        {
            public string Name_;
            public bool Visible_;
            public bool Frozen_;
            public int Width_ = -1;
            public int Index_ = -1;
        }

        /// <summary>
        /// Indexed by DisplayIndex and allocated once with MAX_COLUMN slots, then reused, so
        /// repeated saves overwrite the same items.
        /// </summary>
        ColumnItem[] columnItems_;
        int columnCount_;
        const int MAX_COLUMN = 32;
        public void SaveColumns(DataGridViewColumnCollection columns)
        {
            columnCount_ = columns.Count;
            if (null == columnItems_)
                columnItems_ = new ColumnItem[MAX_COLUMN];

            foreach (DataGridViewColumn dc in columns)
            {
                // Slots follow display order rather than column index, so RestoreColumns can
                // replay them from left to right.
                ColumnItem ci = columnItems_[dc.DisplayIndex];
                if (null == ci)
                {
                    ci = new ColumnItem();
                    columnItems_[dc.DisplayIndex] = ci;
                }
                ci.Name_ = dc.Name;
                ci.Visible_ = dc.Visible;
                ci.Width_ = dc.Width;
                ci.Index_ = dc.Index;
                ci.Frozen_ = dc.Frozen;
            }
        }

        public void RestoreColumns(DataGridViewColumnCollection columns)
        {
            DataGridViewColumn dcFrozen = null;
            int iFrozenDisplayIndex = -1;
            int currentDisplayIndex = 0;
            // If SaveColumns was never called, columnCount_ is 0 and nothing changes.
            for (int i = 0; i < columnCount_; i++)
            {
                ColumnItem ci = columnItems_[i];
                DataGridViewColumn dc = columns[ci.Name_];
                // Columns no longer present are passed over and the display indices stay
                // consecutive: with A, B, C saved and B gone, A gets 0 and C gets 1.
                if (null != dc)
                {
                    dc.DisplayIndex = currentDisplayIndex++;
                    dc.Visible = ci.Visible_;
                    dc.Width = ci.Width_;
                    if (ci.Frozen_ && ci.Visible_)
                    {
                        if (dc.DisplayIndex > iFrozenDisplayIndex)
                        {
                            dcFrozen = dc; iFrozenDisplayIndex = dc.DisplayIndex;
                        }
                    }
                }
            }
            // Only the rightmost visible frozen column is marked, because DataGridView freezes
            // every column to its left along with it.
            if (null != dcFrozen)
                dcFrozen.Frozen = true;
        }

        public string CurrentItem_;
        public int CurrentColX_;
    }
}
