/*
 * Window listing the active channel's histogram as rows of bin centre and count. Ctrl+C copies the
 * selected rows to the clipboard as comma-separated text.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BELNONIA
{
    /// <summary>
    /// HistoDump.xaml の相互作用ロジック
    /// </summary>
    public partial class HistoDump : Window
    {
        public HistoDump(Histograms histograms)
        {
            InitializeComponent();
            listView.DataContext = new HistoDumpList(histograms).List;
        }

        private void HistoDump_KeyDown(object sender, KeyEventArgs e)
        {
            // The equality test means only Control alone counts, so Ctrl+Shift+C and similar
            // combinations do nothing.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.C)
                Copy2Clipboard();
        }

        /// <summary>
        /// Writes the first two column headers, then the Bin and Count of each selected row. Rows
        /// come out in list order because it walks Items and checks each one against SelectedItems.
        /// The wait cursor is shown while it runs.
        /// </summary>
        void Copy2Clipboard()
        {
            Cursor currentCursor = this.Cursor;
            this.Cursor = Cursors.Wait;

            GridView gridView = (GridView)listView.View;
            StringBuilder sb = new StringBuilder();
            string dataRow = gridView.Columns[0].Header + "," + gridView.Columns[1].Header + "\r\n";
            sb.Append(dataRow);

            foreach (HistoDumpData ig in listView.Items)
            {
                if (listView.SelectedItems.Contains(ig))
                {
                    dataRow = ig.Bin + "," +
                        ig.Count + "\r\n";
                    sb.Append(dataRow);
                }
            }
            dataRow = sb.ToString();

            Clipboard.SetText(dataRow);

            this.Cursor = currentCursor;
        }
    }
}
