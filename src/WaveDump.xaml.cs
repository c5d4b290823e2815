/*
 * Shows the samples of one ADC channel as a scrollable table and copies a selected range to the
 * clipboard as comma-separated text. The list view never holds the whole channel: a separate
 * scrollbar's value is the data index of the first row, and UpdateData rebuilds at most 100 rows
 * starting there. Selection is kept as an inclusive range of data indices
 * (DataIndexStart..DataIndexEnd, anchored at DataIndexFirst), and SetSelectedItems maps that range
 * onto whichever rows are loaded. Keyboard, mouse-wheel and click handlers only move the scrollbar
 * or change that range, and the scrollbar's ValueChanged handler reloads and reselects.
 */
namespace BELNONIA {
    using System;
    using System.Collections.ObjectModel;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class WaveDump : Window {
        /// <summary>
        /// Wave control and sample store are shared objects from the App instance, so this window
        /// reads the same channel selection (adcno, ch) and data as the rest of the program.
        /// </summary>
        WaveCtrl waveCtrl;
        SampleData sampleData;
        WaveDumpListData g_ListData;
        MainWindow g_MainWindow;
        /// <summary>
        /// Anchor data index for Shift-extended selection; reset by every plain (non-Shift)
        /// selection.
        /// </summary>
        int DataIndexFirst;
        /// <summary>
        /// Inclusive data-index bounds of the selection, independent of which rows are currently
        /// loaded.
        /// </summary>
        int DataIndexStart;
        int DataIndexEnd;
        /// <summary>
        /// Data index last chosen by click or arrow key; Up/Down step from here.
        /// </summary>
        int LastSelIndex;

        public WaveDump() {
            InitializeComponent();
            waveCtrl = ((App)Application.Current).waveCtrl;
            sampleData = ((App)Application.Current).sampleData;
            g_MainWindow = (MainWindow)Application.Current.MainWindow;
            g_ListData = new WaveDumpListData();

            scrollWaveDump.SizeChanged += new SizeChangedEventHandler(ScrollWaveDump_SizeChanged);
            scrollWaveDump.ValueChanged += new RoutedPropertyChangedEventHandler<double>(ScrollWaveDump_ValueChanged);
            scrollWaveDump.Minimum = 0;
            scrollWaveDump.SmallChange = 1;

            WaveDump_Init();
        }

        /// <summary>
        /// Closing is cancelled and the window is only hidden, so the same instance is reused; the
        /// owner's dump toggle and tab control are restored, and the selection state is reset for
        /// the next showing.
        /// </summary>
        private void WaveDump_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            ((MainWindow)Owner).waveFormTab.btnDump.IsChecked = false;
            ((MainWindow)Owner).TabControlChgEnable(true);
            WaveDump_Init();
            Hide();
            e.Cancel = true;
        }
        private void WaveDump_PreviewKeyDown(object sender, KeyEventArgs e) {
            int idx, lastidx;
            // Number of whole rows that fit; lastidx is the offset of the last visible row from
            // the scrollbar value.
            int dispCnt = GetDispCnt();
            
            lastidx = dispCnt - 1;

            if (e.Key == Key.Down) {
                idx = LastSelIndex + 1;
                if (idx > waveCtrl.DataCnt - 1) {
                    idx = LastSelIndex;
                }
                
                // Example: Value 100 and dispCnt 20 give a visible window of 100..119. Moving down
                // from 119 gives idx 120, which fails this test but passes the next, so the view
                // scrolls one row. An index far outside the window instead jumps the scrollbar to
                // idx.
                if ((int)scrollWaveDump.Value <= idx && idx <= (int)scrollWaveDump.Value + lastidx) {
                    SelectItem(idx);
                }
                else if ((int)scrollWaveDump.Value + 1 <= idx && idx <= (int)scrollWaveDump.Value + 1 + lastidx)
                {
                    // Changing Value raises ValueChanged, which reloads the rows before SelectItem
                    // recomputes the selection.
                    scrollWaveDump.Value++;
                    SelectItem(idx);
                }
                else
                {
                    scrollWaveDump.Value = idx;
                    SelectItem(idx);
                }

            } else if (e.Key == Key.Up) {
                idx = LastSelIndex - 1;
                if (idx < 0) {
                    idx = 0;
                }

                if ((int)scrollWaveDump.Value <= idx && idx <= (int)scrollWaveDump.Value + lastidx)
                {
                    SelectItem(idx);
                }
                else if ((int)scrollWaveDump.Value - 1 <= idx && idx <= (int)scrollWaveDump.Value - 1 + lastidx)
                {
                    scrollWaveDump.Value--;
                    SelectItem(idx);
                }
                else
                {
                    scrollWaveDump.Value = idx;
                    SelectItem(idx);
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.A)
            {
                DataIndexStart = 0;
                // Maximum is DataCnt - dispCnt, so Maximum + lastidx is DataCnt - 1; the cap below
                // keeps the end inside the channel's sample count.
                DataIndexEnd = (int)scrollWaveDump.Maximum + lastidx;
                if (DataIndexEnd > sampleData.Channel[waveCtrl.adcno].sampleCount[waveCtrl.ch] - 1)
                {
                    DataIndexEnd = sampleData.Channel[waveCtrl.adcno].sampleCount[waveCtrl.ch] - 1;
                }
                SetSelectedItems();
            } else if (e.Key == Key.Home) {
                scrollWaveDump.Value = 0;
                idx = 0;
                SelectItem(idx);
            } else if (e.Key == Key.End) {
                scrollWaveDump.Value = scrollWaveDump.Maximum;
                idx = waveCtrl.DataCnt - 1;
                SelectItem(idx);
            } else if (e.Key == Key.Next) {
                // The scrollbar coerces Value into Minimum..Maximum, so paging past either end
                // stops there.
                scrollWaveDump.Value = scrollWaveDump.Value + dispCnt;
            }
            else if (e.Key == Key.Prior)
            {
                scrollWaveDump.Value = scrollWaveDump.Value - dispCnt;
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.C) {
                Copy2Clipboard();
            }
            
            // Every key is marked handled, so the list view's own keyboard navigation and
            // selection never run.
            e.Handled = true;
        }
        public void WaveDump_Init() {
            listView.SelectedItems.Clear();
            DataIndexFirst = 0;
            DataIndexStart = 0;
            DataIndexEnd = 0;
            LastSelIndex = 0;
        }
        private void ListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            // One wheel notch of 120 moves one row; the sign is reversed so rolling down scrolls
            // forward, and integer division drops deltas smaller than 120.
            scrollWaveDump.Value = scrollWaveDump.Value - e.Delta / 120;
            e.Handled = true;
        }
        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            int idx;
            int DataIdx;

            Point p = e.GetPosition(listView);
            // A click on the header gives -1; it is left to the header and selects nothing.
            idx = GetIdx(p.Y);
            if (idx < 0) return;

            // Row position under the cursor plus the first visible data index gives the data index
            // that was clicked.
            DataIdx = (int)scrollWaveDump.Value + idx;
            SelectItem(DataIdx);
            e.Handled = true;
        }
        private void ScrollWaveDump_ValueChanged(object sender, RoutedEventArgs e) {
            var sb = (System.Windows.Controls.Primitives.ScrollBar)sender;
            // Rounding turns the scrollbar's double value into the first data index to load.
            UpdateData((uint)Math.Round(sb.Value));
            SetSelectedItems();
        }
        private void ScrollWaveDump_SizeChanged(object sender, SizeChangedEventArgs e) {
            UpdateScroll();
        }
        private void ScrollWaveDump_MouseWheel(object sender, MouseWheelEventArgs e) {
            scrollWaveDump.Value = scrollWaveDump.Value - e.Delta / 120;
        }
        private void Copy2Clipboard() {
            double time;
            int Data;
            string OVF;
            string ERR;
            bool flag = true;

            System.Windows.Input.Cursor _Cursor = this.Cursor;
            this.Cursor = System.Windows.Input.Cursors.Wait;

            var view = (System.Windows.Controls.GridView)listView.View;

            StringBuilder clipstring = new StringBuilder();

            // First line names the ADC and channel, second line repeats the five grid column
            // headers as the CSV header.
            string strHeader = "DSAD" + waveCtrl.adcno + ".ch" + waveCtrl.ch + "\r\n"
                + view.Columns[0].Header + "," + view.Columns[1].Header + "," + view.Columns[2].Header + "," + view.Columns[3].Header + "," + view.Columns[4].Header + "\r\n";
            clipstring.Append(strHeader);

            try {
                // Only copies when the selected range lies inside the channel; otherwise the
                // clipboard gets just the header lines.
                if (DataIndexStart >= 0 && DataIndexEnd < sampleData.Channel[waveCtrl.adcno].sampleCount[waveCtrl.ch]) {
                    for (int i = DataIndexStart; i <= DataIndexEnd; i++) {
                        OVF = "";
                        ERR = "";
                        
                        // All channels of an ADC share one sample array, and ch_offset gives where
                        // this channel's samples begin; bits 24 and 25 of the raw word are shown
                        // as the OVF and ERR columns.
                        uint w = sampleData.Channel[waveCtrl.adcno].sample[i + sampleData.Channel[waveCtrl.adcno].ch_offset[waveCtrl.ch]];
                        time = sampleData.Channel[waveCtrl.adcno].Index2msec(i, waveCtrl.ch);
                        Data = sampleData.Channel[waveCtrl.adcno].GetSample(i, waveCtrl.ch);
                        if ((((w >> 24) & 1) == 1)) {
                            OVF = "1";
                        }
                        if ((((w >> 25) & 1) == 1)) {
                            ERR = "1";
                        }

                        strHeader = i + "," + time + "," + Data + "," + OVF + "," + ERR + "\r\n";

                        clipstring.Append(strHeader);

                        // Stops building once the text exceeds 67108864 characters and reports the
                        // same error as a failed clipboard write.
                        if (67108864 < clipstring.Length) {
                            flag = false;
                            break;
                        }
                    }
                }
                strHeader = clipstring.ToString();
                Clipboard.SetText(strHeader);

            } catch {
                flag = false;
                strHeader = null;
            };

            if (!flag) {
                MessageBox.Show("Not enough clipboard size", "Error", MessageBoxButton.OK);
            }

            // The wait cursor is restored on every path, because the catch swallows the exception.
            this.Cursor = _Cursor;
        }

        public void UpdateData(uint value) {
            g_ListData.Data.Clear();
            listView.DataContext = g_ListData.Data;

            // Clamps the start so a full page stays in view. Example: DataCnt 1000 and LargeChange
            // 20 turn a requested 995 into 980, and rows 980..999 load (the i < DataCnt test skips
            // the rest).
            int max = waveCtrl.DataCnt - (int)scrollWaveDump.LargeChange;
            if (max < 0) {
                max = 0;
            }

            if (value > max) {
                value = (uint)max;
            }

            for (uint i = value; i < value + 100; i++) {
                char OVF = ' ';
                char ERR = ' ';
                
                if (i < waveCtrl.DataCnt) {
                    uint w = sampleData.Channel[waveCtrl.adcno].sample[i + sampleData.Channel[waveCtrl.adcno].ch_offset[waveCtrl.ch]];
                    double time = sampleData.Channel[waveCtrl.adcno].Index2msec((int)i, waveCtrl.ch);
                    int data = sampleData.Channel[waveCtrl.adcno].GetSample((int)i, waveCtrl.ch);
                    
                    if ((((w >> 24) & 1) == 1)) {
                        OVF = '1';
                    }

                    if ((((w >> 25) & 1) == 1)) {
                        ERR = '1';
                    }

                    var item = new WaveDumpList() {
                        No = (int)i,
                        Time = time,
                        Data = data,
                        OVF = OVF,
                        ERR = ERR
                    };
                    g_ListData.Data.Add(item);
                }
            }

            // If the start was clamped, this raises ValueChanged once more with the clamped value;
            // that second call leaves Value unchanged, so it does not recurse further.
            scrollWaveDump.Value = value;
        }
        /// <summary>
        /// Keeps the scrollbar consistent with the visible row count; Maximum goes negative when
        /// the channel has fewer samples than rows fit.
        /// </summary>
        public void UpdateScroll() {
            int dispCnt = GetDispCnt();

            scrollWaveDump.Maximum = waveCtrl.DataCnt - dispCnt;
            scrollWaveDump.LargeChange = dispCnt;
            scrollWaveDump.ViewportSize = dispCnt;
        }
        /// <summary>
        /// Header and each row are taken as 21 units high. Example: ActualHeight 441 gives (441 -
        /// 21) / 21 = 20 rows.
        /// </summary>
        private int GetDispCnt() {
            double lvheight;
            double headerh = 21;

            lvheight = listView.ActualHeight - headerh;

            double lineh = 21;

            lvheight = lvheight / lineh;
            if (lvheight < 0) {
                lvheight = 0;
            }

            return (int)Math.Floor(lvheight);

        }
        /// <summary>
        /// Maps a y position in the list view to a row offset. Example: y 50 gives floor(29 / 21) =
        /// 1, and any y above 21 gives -1.
        /// </summary>
        private int GetIdx(double y) {
            double hY;
            double headerh = 21;

            hY = y - headerh;

            double lineh = 21;

            hY = hY / lineh;
            if (hY < 0) {
                return -1;
            }

            return (int)Math.Floor(hY);
        }
        /// <summary>
        /// With Shift held, the range spans from the anchor to DataIdx in either direction; without
        /// Shift, the anchor and both bounds collapse to DataIdx.
        /// </summary>
        private void SelectItem(int DataIdx) {
            LastSelIndex = DataIdx;

            if (IsShiftKeyPressed()) {
                if (DataIndexFirst > DataIdx) {
                    DataIndexStart = DataIdx;
                    DataIndexEnd = DataIndexFirst;
                } else {
                    DataIndexStart = DataIndexFirst;
                    DataIndexEnd = DataIdx;
                }
            } else {
                DataIndexFirst = DataIdx;
                DataIndexStart = DataIdx;
                DataIndexEnd = DataIdx;
            }

            SetSelectedItems();
        }
        private Boolean IsShiftKeyPressed() {
            return (Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down ||
                   (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down;
        }
        /// <summary>
        /// Each loaded row's data index is the scrollbar value plus its position, and it is
        /// selected when inside the inclusive range. Focus returns to the list so key events keep
        /// arriving.
        /// </summary>
        private void SetSelectedItems() {
            int DataIdx;
            listView.SelectedItems.Clear();

            int index = 0;
            foreach (var item in listView.Items) {
                DataIdx = (int)scrollWaveDump.Value + index;
                if (DataIndexStart <= DataIdx && DataIdx <= DataIndexEnd) {
                    listView.SelectedItems.Add(item);
                }
                index++;
            }

            listView.Focus();
        }

        private void CmbADCNo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Ignored until the main window has finished initializing; the choice is forwarded to
            // the main window's ADC combo box, and index -1 (no selection) is skipped.
            if (waveCtrl != null && g_MainWindow.InitializeComplete) {
                var idx = ((ComboBox)sender).SelectedIndex;
                if (idx < 0) {
                    return;
                }
                g_MainWindow.waveFormTab.WaveParamSet.cmbADCNo.SelectedIndex = idx;

            }
        }



    }

    /// <summary>
    /// One table row: data index, time from Index2msec, sample value, and '1' or space flags for
    /// OVF and ERR.
    /// </summary>
    class WaveDumpList {
        public int No { get; set; }
        public double Time { get; set; }
        public int Data { get; set; }
        public char OVF { get; set; }
        public char ERR { get; set; }
        public WaveDumpList() {
        }
    }
    class WaveDumpListData {
        public ObservableCollection<WaveDumpList> Data { get; set; }
        public WaveDumpListData() {
            // Starts with one all-zero placeholder row, which UpdateData clears on its first call.
            Data = new ObservableCollection<WaveDumpList>
            {
                new WaveDumpList(){ No=0,Time=0,Data=0,OVF=' ',ERR=' '}
            };
        }
    }
}
