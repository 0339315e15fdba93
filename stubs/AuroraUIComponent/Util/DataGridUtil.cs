// Stand-in for the control library's DataGrid helper (AuroraUIComponent.Util.DataGridUtil): pastes the clipboard's
// tab-separated text into the grid from its current cell on, row by row, through each column's paste handling.
using System;
using System.Windows;
using System.Windows.Controls;

namespace AuroraUIComponent.Util
{
    public static class DataGridUtil
    {
        public static bool PasteFromClipboard(DataGrid grid)
        {
            string text = Clipboard.GetText();
            if (string.IsNullOrEmpty(text) || grid.CurrentItem == null || grid.CurrentColumn == null)
                return false;

            int firstRow = grid.Items.IndexOf(grid.CurrentItem);
            int firstColumn = grid.CurrentColumn.DisplayIndex;
            string[] lines = text.TrimEnd('\r', '\n').Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            bool pasted = false;
            for (int r = 0; r < lines.Length && firstRow + r < grid.Items.Count; r++)
            {
                object item = grid.Items[firstRow + r];
                string[] cells = lines[r].Split('\t');
                for (int c = 0; c < cells.Length && firstColumn + c < grid.Columns.Count; c++)
                {
                    DataGridColumn column = grid.ColumnFromDisplayIndex(firstColumn + c);
                    if (column.IsReadOnly)
                        continue;
                    column.OnPastingCellClipboardContent(item, cells[c]);
                    pasted = true;
                }
            }
            return pasted;
        }
    }
}
