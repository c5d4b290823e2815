/*
 * Shows one channel's samples as rows of index, optional time and value, where a separate
 * scrollbar's Value is the data index of the top row. Every scroll reloads up to 100 rows from
 * that index into an observable list and then reapplies the selection. The selection is kept as an
 * inclusive data-index range rather than as ListView items, so it survives rows being replaced.
 * Clicks and navigation keys go through SelectItem, and Ctrl+C writes the range to the clipboard
 * as comma-separated text. Choosing a channel in cmbADCNo resizes the scrollbar and reloads from
 * that channel's DispMinIdx.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BELNONIA
{
    /// <summary>
    /// ApplicationDump.xaml の相互作用ロジック
    /// </summary>
    public partial class ApplicationDump : Window
    {
        private ApplicationCtrl applicationCtrl;
        private AppData appData;
        private ApplicationDumpListData g_ListData;
        /// <summary>
        /// Anchor that Shift-selection extends from; a selection made without Shift moves it.
        /// </summary>
        private int DataIndexFirst;
        private int DataIndexStart;
        private int DataIndexEnd;
        /// <summary>
        /// Last data index passed to SelectItem; the arrow keys step from it.
        /// </summary>
        private int LastSelIndex;
        /// <summary>
        /// Adcno and Ch split the combined channel Ch_12chs (0-11) into a Channel group (/ 6) and
        /// an index within it (% 6), as parsed in UpdateData.
        /// </summary>
        private uint Adcno;
        private uint Ch;
        private uint Ch_12chs;
        
        public ApplicationDump()
        {
            InitializeComponent();

            // The shared ApplicationCtrl and AppData come from the App instance, so changes made
            // through them elsewhere are seen here.
            applicationCtrl = ((App)App.Current).applicationCtrl;
            appData = ((App)App.Current).appData;
            g_ListData = new ApplicationDumpListData();
            
			// スクロールバー設定
            scrollApplicationDump.SizeChanged += ScrollApplicationDump_SizeChanged;
            scrollApplicationDump.ValueChanged += ScrollApplicationDump_ValueChanged;
            scrollApplicationDump.Minimum = 0;
            scrollApplicationDump.SmallChange = 1;
            
            ApplicationDump_Init();
        }

        /// <summary>
        /// Closing is cancelled and the window is hidden instead, so the same instance can be shown
        /// again. First the owner's dump toggle is unchecked, tab switching is re-enabled and the
        /// selection state is reset.
        /// </summary>
        private void ApplicationDump_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MainWindow owner = (MainWindow)Owner;
            owner.applicationTab.btnDump.IsChecked = false;
            owner.TabControlChgEnable(true);

            ApplicationDump_Init();

            Hide();
            e.Cancel = true;
        }
        private void ApplicationDump_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int currIndex;
            // viewCount is the number of fully visible rows; the visible data indexes run from the
            // scrollbar Value to Value + viewCount - 1.
            int viewCount = GetDispCnt();
            int scrollMaxInDispCnt = viewCount - 1;

            if (e.Key == Key.Down)          // ↓ Keyの場合
            {
                currIndex = LastSelIndex + 1;
                // At the last sample (DataCnt - 1) the index stays where it is.
                if (currIndex > applicationCtrl.DataCnt - 1)
                    currIndex = LastSelIndex;

                // Three cases: the new index is already visible; it is one row below the view, so
                // a one-row scroll is enough; or it is further away, and the view jumps to put it
                // at the top. For example, Value 10 with 20 rows shows 10..29, and moving from 29
                // to 30 scrolls to 11.
                if ((int)scrollApplicationDump.Value <= currIndex && currIndex <= (int)scrollApplicationDump.Value + scrollMaxInDispCnt)
                {
                    SelectItem(currIndex);
                }
                else if ((int)scrollApplicationDump.Value + 1 <= currIndex && currIndex <= (int)scrollApplicationDump.Value + 1 + scrollMaxInDispCnt)
                {
                    scrollApplicationDump.Value++;
                    SelectItem(currIndex);
                }
                else
                {
                    scrollApplicationDump.Value = currIndex;
                    SelectItem(currIndex);
                }
            }
            else if (e.Key == Key.Up)    // ↑ Keyの場合
            {
                currIndex = LastSelIndex - 1;
                if (currIndex < 0)
                    currIndex = 0;

                // Mirror of the Down case: an index one row above the view scrolls up by one.
                if ((int)scrollApplicationDump.Value <= currIndex && currIndex <= (int)scrollApplicationDump.Value + scrollMaxInDispCnt)
                {
                    SelectItem(currIndex);
                }
                else if ((int)scrollApplicationDump.Value - 1 <= currIndex && currIndex <= (int)scrollApplicationDump.Value - 1 + scrollMaxInDispCnt)
                {
                    scrollApplicationDump.Value--;
                    SelectItem(currIndex);
                }
                else
                {
                    scrollApplicationDump.Value = currIndex;
                    SelectItem(currIndex);
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.A)  // Ctrl + A （全選択）の場合
            {
                DataIndexStart = 0;
                // Maximum is DataCnt minus the visible rows, so adding viewCount - 1 reaches the
                // last data index; the cap keeps the end within the channel's sample count.
                DataIndexEnd = (int)scrollApplicationDump.Maximum + scrollMaxInDispCnt;
                if (DataIndexEnd > appData.Channel[(int)Adcno].sampleCount[(int)Ch] - 1)
                    DataIndexEnd = appData.Channel[(int)Adcno].sampleCount[(int)Ch] - 1;

                SetSelectedItems();
            }
            else if (e.Key == Key.Home)  // Home Keyの場合
            {
                scrollApplicationDump.Value = 0;
                
                currIndex = 0;
                SelectItem(currIndex);
            }
            else if (e.Key == Key.End)   // End Keyの場合
            {
                scrollApplicationDump.Value = scrollApplicationDump.Maximum;
                
                currIndex = applicationCtrl.DataCnt - 1;
                SelectItem(currIndex);
            }
            else if (e.Key == Key.Next)  // Page Down Keyの場合
            {
                // The page keys only move the scrollbar; ScrollApplicationDump_ValueChanged
                // reloads the rows and reapplies the selection.
                scrollApplicationDump.Value += viewCount;
            }
            else if (e.Key == Key.Prior) // Page Up Keyの場合
            {
                scrollApplicationDump.Value -= viewCount;
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.C)    // Ctrl + C （コピー）の場合
            {
                Copy2Clipboard();
            }
            // Every key is marked handled, including keys not matched above, so the ListView's own
            // keyboard handling never runs.
            e.Handled = true;
        }
        public void ApplicationDump_Init()
        {
            listView.SelectedItems.Clear();
            
            DataIndexFirst = 0;
            DataIndexStart = 0;
            DataIndexEnd = 0;
            LastSelIndex = 0;
            Adcno = 0;
            Ch = 0;
            Ch_12chs = 0;
        }
        private void ListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // One standard wheel notch (Delta 120) moves one row, and a positive delta scrolls
            // toward index 0. Integer division drops deltas below 120, and marking the event
            // handled keeps the ListView from scrolling on its own.
            scrollApplicationDump.Value -= (e.Delta / 120);
            e.Handled = true;
        }
        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int idx;
            
            Point clickPoint;
            clickPoint = e.GetPosition(listView);
            idx = GetIdx(clickPoint.Y);
            // GetIdx returns -1 for a click on the header; it is left to the header and selects
            // nothing.
            if (idx < 0) return;
            // The row under the pointer plus the top data index gives the data index. Handling the
            // event keeps the ListView from changing its selection itself.
            int data_index = (int)scrollApplicationDump.Value + idx;
            SelectItem(data_index);
            e.Handled = true;
        }
        private void ScrollApplicationDump_ValueChanged(object sender, RoutedEventArgs e)
        {
            ScrollBar scrollbar = (ScrollBar)sender;
            // The value is rounded because dragging the thumb gives fractional positions. The
            // selection is reapplied because UpdateData replaces all rows.
            UpdateData((uint)Math.Round(scrollbar.Value));
            SetSelectedItems();
        }
        private void ScrollApplicationDump_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateScroll();
        }
        private void ScrollApplicationDump_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            scrollApplicationDump.Value -= (e.Delta / 120);
        }
        private void Copy2Clipboard()
        {
            bool isSuccess = true;

            // The text starts with a ch line naming the combined channel, then a header line built
            // from the grid's column headers, then one line per index in the selection range.
            UnionUintFloat DumpData = new UnionUintFloat();
            Cursor backup_cursor = this.Cursor;
            this.Cursor = Cursors.Wait;
            GridView DumpDataGrid = (GridView)listView.View;
            var sb = new System.Text.StringBuilder();
            string outText = "ch" + Ch_12chs + "\r\n";
            sb.Append(outText);
            try
            {
                // If the range does not fit within the channel, only the ch line is copied.
                if ((0 <= DataIndexStart)
                    && (DataIndexEnd < appData.Channel[(int)Adcno].sampleCount[(int)Ch])
                    )
                {
                    if (State.AppSpsFlag)
                    {
                        outText = DumpDataGrid.Columns[0].Header + "," + DumpDataGrid.Columns[1].Header + "," + DumpDataGrid.Columns[2].Header + "\r\n";
                        sb.Append(outText);

                        for (int i = DataIndexStart; i <= DataIndexEnd; i++)
                        {
                            // The samples of all sub-channels share one array per group, each
                            // sub-channel starting at its ch_offset. The raw word is written into
                            // _uint and read back through _float. The time column is i * 1000 /
                            // rate, so index 500 at 2000 samples/s gives 250.
                            DumpData._uint = appData.Channel[(int)Adcno].sample[appData.Channel[(int)Adcno].ch_offset[(int)Ch] + i];
                            outText = i + "," + i * 1000 / appData.floatSps[(int)Ch_12chs] + "," + DumpData._float + "\r\n";
                            sb.Append(outText);

                            // Building stops once the text passes this length and the error
                            // message is shown; the text built so far is still put on the
                            // clipboard.
                            if (sb.Length > 64000000)
                            {
                                isSuccess = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        outText = DumpDataGrid.Columns[0].Header + "," + DumpDataGrid.Columns[2].Header + "\r\n";
                        sb.Append(outText);
                        for (int i = DataIndexStart; i <= DataIndexEnd; i++)
                        {
                            DumpData._uint = appData.Channel[(int)Adcno].sample[appData.Channel[(int)Adcno].ch_offset[(int)Ch] + i];
                            outText = i + "," + DumpData._float + "\r\n";
                            sb.Append(outText);

                            // Same length guard for the two-column form used when the rate flag is
                            // off.
                            if (sb.Length > 67108864)
                            {
                                isSuccess = false;
                                break;
                            }
                        }
                    }
                }

                outText = sb.ToString();
                Clipboard.SetText(outText);
            }
            catch
            {
                // Any exception, including one from Clipboard.SetText, leads to the same message.
                isSuccess = false;
            }

            if (isSuccess == false)
            {
                MessageBox.Show("Not enough clipboard size", "Error", MessageBoxButton.OK);
            }
            // The wait cursor set at the start is restored after both success and failure.
            this.Cursor = backup_cursor;
        }
        public void UpdateData(uint value)
        {
            int maxcount;
            UnionUintFloat DumpData;
            DumpData = new UnionUintFloat();

            // Rows are rebuilt from scratch and the list is rebound on every call.
            g_ListData.Data.Clear();    // 初期化
            listView.DataContext = g_ListData.Data;

            // With no channel selected, the list stays empty.
            int selIndex = cmbADCNo.SelectedIndex;
            if(selIndex < 0)
            {
                return;
            }
            Ch_12chs = uint.Parse(((ComboBoxItem)cmbADCNo.Items[selIndex]).DataContext.ToString());
            Adcno = Ch_12chs / 6;       // 各ADCNOにおけるchに変換
            Ch = Ch_12chs % 6;          // CHは、ch0-5範囲の値が前提
            
            // The top index is capped so that a full page of LargeChange rows fits: with 1000
            // samples and 20 rows per page it is at most 980, and fewer samples than a page clamp
            // it to 0. Writing the clamped value back to the scrollbar below raises ValueChanged
            // again when it differs.
            maxcount = appData.Channel[(int)Adcno].sampleCount[(int)Ch] - (int)scrollApplicationDump.LargeChange;
            if (maxcount < 0)
                maxcount = 0;
            if (value > maxcount)
                value = (uint)maxcount;
            
            ApplicationDumpList list;
            // Up to 100 rows are loaded from the top index; indexes past the channel's sample
            // count are skipped.
            for (long i = value; i < value + 100; i++)
            {
                if (i < appData.Channel[(int)Adcno].sampleCount[(int)Ch])
                {
                    // サンプリング値を取得
                    DumpData._uint = appData.Channel[(int)Adcno].sample[appData.Channel[(int)Adcno].ch_offset[(int)Ch] + i];

                    //正しいデータ位置
                    list = new ApplicationDumpList()
                    {
                        No = i,
                        Data = DumpData._float,
                        Time = i * 1000 / appData.floatSps[(int)Ch_12chs],

                    };
                    g_ListData.Data.Add(list);
                }
            }

            // スクロール位置を変更
            scrollApplicationDump.Value = value;

            // グリッド設定（時間）
            if (State.AppSpsFlag)
            {
                // A width of 0 hides the time column when the rate flag is off.
                List_time.Width = 140;
            }
            else
            {
                List_time.Width = 0;
            }
        }
        public void UpdateScroll()
        {
            // スクロールバー設定

            int DispCount = GetDispCnt();

            // Maximum is the top index that shows the last rows. LargeChange and ViewportSize
            // equal the visible row count, so a page step is one screen and the thumb is sized to
            // match.
            scrollApplicationDump.Maximum = (uint)applicationCtrl.DataCnt - DispCount;
            scrollApplicationDump.LargeChange = DispCount;
            scrollApplicationDump.ViewportSize = DispCount;
        }
        int GetDispCnt()
        {
            double HeaderHeight = 21;
            double listHeight = 21;
            double viewHeight;

            // The header and each row are taken as 21 pixels: a 441-pixel list gives floor(420 /
            // 21) = 20 rows, and a list shorter than the header gives 0.
            viewHeight = listView.ActualHeight - HeaderHeight;
            viewHeight = System.Math.Floor(viewHeight / listHeight);
            if (viewHeight < 0)
            {
                viewHeight = 0;
            }

            return (int)viewHeight;
        }
        int GetIdx(double y)
        {
            double HeaderHeight = 21;
            double listHeight = 21;
            double dispidx;

            // Same 21-pixel layout: y 50 gives floor(29 / 21) = 1, the second visible row, and y
            // below 21 falls in the header and gives -1.
            dispidx = y - HeaderHeight;
            dispidx = System.Math.Floor(dispidx / listHeight);
            if ((int)dispidx < 0)
            {
                return -1;
            }

            return (int)dispidx;
        }
        private void SelectItem(int DataIdx)
        {
            LastSelIndex = DataIdx;

            // Shift extends from the anchor, ordering the ends so that Start <= End: anchor 5 and
            // index 2 select 2..5. Without Shift, the anchor moves and a single index is selected.
            if (IsShiftKeyPressed() == true) // Shiftが押し下げられているか判定
            {
                if (DataIndexFirst > DataIdx)
                {
                    DataIndexStart = DataIdx;
                    DataIndexEnd = DataIndexFirst;
                }
                else
                {
                    DataIndexStart = DataIndexFirst;
                    DataIndexEnd = DataIdx;
                }
            }
            else
            {
                DataIndexFirst = DataIdx;
                DataIndexStart = DataIdx;
                DataIndexEnd = DataIdx;
            }
            SetSelectedItems();
        }
        private Boolean IsShiftKeyPressed()
        {
            if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down ||
                (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down)
            {
                return true;
            }

            return false;
        }
        private void SetSelectedItems()
        {
            int i = 0;
            int row_idx;
            listView.SelectedItems.Clear();
            foreach (object item in listView.Items)
            {
                // Loaded item i is data index Value + i, so items are selected by comparing that
                // index against the stored range.
                row_idx = (int)scrollApplicationDump.Value + i;
                if ((DataIndexStart <= row_idx)
                    && (row_idx <= DataIndexEnd)
                    )
                {
                    listView.SelectedItems.Add(item);
                }
                i++;
            }
            listView.Focus();
        }

        private void CmbADCNo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // g_ListData is assigned only after InitializeComponent, so a selection change raised
            // before then is ignored.
            if (g_ListData != null)
            {
                ComboBox combobox = (ComboBox)sender;
                int selIndex = combobox.SelectedIndex;
                if (selIndex < 0)
                {
                    return;
                }

                int Ch_12chs = int.Parse(((ComboBoxItem)combobox.Items[selIndex]).DataContext.ToString());
                // DataCnt becomes this channel's sample count before UpdateScroll sizes the
                // scrollbar from it. The list then opens at the channel's first displayed index
                // from ApplicationCtrl.DispMinIdx.
                applicationCtrl.DataCnt = appData.Channel[Ch_12chs / 6].sampleCount[Ch_12chs % 6];

                UpdateScroll();
                UpdateData((uint)applicationCtrl.DispMinIdx[Ch_12chs]);
                listView.SelectedItems.Clear();
            }
        }
    }

    /// <summary>
    /// One list row: the sample index, its time derived from the rate, and the sample read as a
    /// float.
    /// </summary>
    class ApplicationDumpList
    {
        public double No { get; set; }
        public double Time { get; set; }
        public float Data { get; set; }
    }
    class ApplicationDumpListData
    {
        public ObservableCollection<ApplicationDumpList> Data { get; set; }

        /// <summary>
        /// Holds a single zero row until UpdateData clears and refills the collection.
        /// </summary>
        public ApplicationDumpListData()
        {
            // ObservableCollection型
            Data = new ObservableCollection<ApplicationDumpList>()
            {
                new ApplicationDumpList(){ No = 0, Data = 0, Time = 0},
            };
        }
    }
}
