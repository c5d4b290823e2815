/*
 * Backs a WPF panel that configures and summarises a waveform view of twelve converter channels.
 * Each channel is addressed as one flat index, which MAX_CH_NO splits into a converter number and
 * a channel. The panel takes the shared AppParam, Rx23reg, WaveCtrl and SampleData from the App
 * object, writes the selected channel, time window and Y-axis limits into them, and then asks the
 * main window's waveform tab to redraw. Channel availability comes from State.CanDSADCh_Waveform
 * through UpdateCH_DropDownList, UpdateChkCHCtrl and UpdateCHCtrl, which rebuild the combo box and
 * enable the check boxes. UpdateVoltMinMax computes statistics over the visible samples, and
 * Update_VoltDiv turns the Y span per grid division into a voltage for each channel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BELNONIA
{
    /// <summary>
    /// WaveParamSet.xaml の相互作用ロジック
    /// </summary>
    public partial class WaveParamSet : UserControl
    {
        /// <summary>
        /// Upper limit for Y-axis AD values, 2^24 − 1; TxtYAxisSMaxCheck clamps Y_MAX to it.
        /// </summary>
        const double MAX_AD = 0xFFFFFF;
        /// <summary>
        /// 2^23 is the full-scale divisor in AD2Volt and Volt2AD, and its negative is the lower
        /// limit for Y-axis values, so the accepted Y range is −8388608 to 16777215.
        /// </summary>
        const double POW_2_23 = 0x800000;

        private AppParam appParam;
        private Rx23reg rx23Reg;
        private MainWindow g_MainWindow;
        /// <summary>
        /// Check boxes in flat channel order (converter × MAX_CH_NO + channel). InitCheckBox fills
        /// them, and they are indexed in parallel with State.CanDSADCh_Waveform and
        /// State.Wave_Ch_cheked.
        /// </summary>
        public CheckBox[] chkCh = new CheckBox[BELNONIA.Rx23reg.DSAD_MAX * Rx23reg.MAX_CH_NO];
        private WaveCtrl waveCtrl = null;
        private SampleData sampleData = null;

        public WaveParamSet()
        {
            InitializeComponent();
            // The parameter, register and sample objects are the App-wide instances, so values
            // written here are the ones the waveform tab and dump dialog read.
            appParam = ((App)Application.Current).appParam;
            rx23Reg = ((App)Application.Current).rx23Reg;
            g_MainWindow = (MainWindow)Application.Current.MainWindow;

            waveCtrl = ((App)Application.Current).waveCtrl;
            sampleData = ((App)Application.Current).sampleData;
            // Starts on converter 0, channel 0, with no counted data and zero display indices for
            // every flat channel; UpdateCH_DropDownList later picks the real channel.
            waveCtrl.DataCnt = 0;
            waveCtrl.adcno = 0;
            waveCtrl.ch = 0;
            for (uint i = 0; i < (Rx23reg.MAX_CH_NO * Rx23reg.DSAD_MAX); i++)
            {
                waveCtrl.DispMinIdx[i] = 0;
                waveCtrl.DispMaxIdx[i] = 0;
            }
            // Subscribed before any items exist; the handler ignores changes until
            // MainWindow.InitializeComplete is set.
            cmbADCNo.SelectionChanged += CmbADCNo_SelectionChanged;

            InitCheckBox();

            // Each NumberBox calls its CheckFunc to apply an entered value; every handler wired
            // here returns true after writing appParam and redrawing.
            txtTimeTop.CheckFunc = TxtTimeTopCheck;
            txtTimeWidth.CheckFunc = TxtTimeWidthCheck;
            txtYAxisSMax.CheckFunc = TxtYAxisSMaxCheck;
            txtYAxisSMin.CheckFunc = TxtYAxisSMinCheck;
        }
        /// <summary>
        /// チェックボックス イベント設定
        /// </summary>
        public void InitCheckBox()
        {
            int i = 0;
            // The order here fixes the flat index: slots 0–5 are DSAD0 ch0–5 and slots 6–11 are
            // DSAD1 ch0–5, matching the Click handlers below and the combo labels.
            chkCh[i++] = this.WaveParamSetDsad0ch0;
            chkCh[i++] = this.WaveParamSetDsad0ch1;
            chkCh[i++] = this.WaveParamSetDsad0ch2;
            chkCh[i++] = this.WaveParamSetDsad0ch3;
            chkCh[i++] = this.WaveParamSetDsad0ch4;
            chkCh[i++] = this.WaveParamSetDsad0ch5;
            chkCh[i++] = this.WaveParamSetDsad1ch0;
            chkCh[i++] = this.WaveParamSetDsad1ch1;
            chkCh[i++] = this.WaveParamSetDsad1ch2;
            chkCh[i++] = this.WaveParamSetDsad1ch3;
            chkCh[i++] = this.WaveParamSetDsad1ch4;
            chkCh[i++] = this.WaveParamSetDsad1ch5;

            // チェックボックスのイベントを設定
            for (i = 0; i < (Rx23reg.DSAD_MAX * Rx23reg.MAX_CH_NO); i++)
            {
                // Removing before adding keeps exactly one subscription if InitCheckBox runs
                // again. Checked and Unchecked also fire on programmatic IsChecked changes, so
                // UpdateChk causes redraws too.
                chkCh[i].Checked -= ChkCH_Changed;
                chkCh[i].Checked += ChkCH_Changed;
                chkCh[i].Unchecked -= ChkCH_Changed;
                chkCh[i].Unchecked += ChkCH_Changed;
                // Boxes stay disabled until UpdateChkCHCtrl or UpdateCHCtrl enables the available
                // channels.
                chkCh[i].IsEnabled = false;
            }
        }
        //====================================================
        //表示区間の最大最小値の表示
        //====================================================
        public void UpdateVoltMinMax()
        {
            //オーバーしてるかもしれないので表示範囲を調整する
            waveCtrl.UpdateDispIdx();

            //コンボボックス未選択
            if (waveCtrl.Ch < 0)
            {
                // Ch is the signed flat index, and a negative value means nothing is selected in
                // the combo box. The following checks use adcno and ch, which were set earlier by
                // UpdateCtrl, the selection handler or UpdateCH_DropDownList.
                txtMax.Clear();
                txtMin.Clear();
                txtMean.Clear();
                txtEnob.Clear();
                return;
            }
            else if (sampleData.Channel[waveCtrl.adcno].ch_size[waveCtrl.ch] == 0)
            {//プレビューデータがない
                // A zero ch_size for the current converter and channel means there are no buffered
                // samples to summarise.
                txtMax.Clear();
                txtMin.Clear();
                txtMean.Clear();
                txtEnob.Clear();
                return;
            }

            //最大、最小値更新
            double up, mean, enob;
            double low;
            double sigma;
            double diff;
            // DispNum is read after UpdateDispIdx has adjusted the display range, and it gives the
            // number of samples in the visible window.
            int xi, dispnum = waveCtrl.DispNum;


            // While capture runs, statistics are skipped when the estimated visible sample count
            // exceeds UpdateRestriction. The estimate is total SPS × X_TimeWidth / 1000; for
            // example, 4000 SPS with width 2000 gives 8000.
            if (State.Run == State.RunState.Run &&
                sampleData.TotalSps() * appParam.X_TimeWidth / 1000.0 > appParam.UpdateRestriction)
            {//波形取り込み動作中かつ、表示サンプル数が規定以上
                txtMax.Clear();
                txtMin.Clear();
                txtMean.Clear();
                txtEnob.Clear();
                return;
            }
            if (dispnum > 0)
            {
                uint MinIdx, loop;
                // Vi holds the visible window converted to AD codes; dispnum is at least 1 here,
                // so Max, Min and Average below never see an empty array.
                int[] Vi = new int[dispnum];

                //================================
                //最大、最小の取得
                //================================
                for (loop = 0; loop < dispnum; loop++)
                {
                    // Sample index = the channel's ch_offset + the window start DispMinIdx[Ch] +
                    // loop; for example, offset 1000, start 50 and loop 3 read sample 1053.
                    // Sample2AD turns the stored sample into an AD code for channel ch.
                    MinIdx = sampleData.Channel[waveCtrl.adcno].ch_offset[waveCtrl.ch];
                    Vi[loop] = sampleData.Channel[waveCtrl.adcno].Sample2AD(sampleData.Channel[waveCtrl.adcno].sample[MinIdx + (Int64)loop + waveCtrl.DispMinIdx[waveCtrl.Ch]], waveCtrl.ch);
                }

                //++++++++++++++++++++
                //最大値
                //----------------------
                up = Vi.Max();
                //++++++++++++++++++++
                //最小値
                //----------------------
                low = Vi.Min();

                //++++++++++++++++++++
                //平均値
                //----------------------
                mean = Vi.Average(x => x);

                //++++++++++++++++++++
                //標準偏差
                //----------------------
                diff = 0;
                // Population standard deviation: the squared deviations are summed and divided by
                // dispnum, not dispnum − 1. For example, codes 10, 12 and 14 give mean 12, diff 8
                // and sigma ≈ 1.63.
                for (xi = 0; xi < dispnum; xi++)
                {
                    diff += Math.Pow((Vi[xi] - mean), 2);
                }
                // The effective resolution that follows is 24 − log2(sigma): sigma 4 gives 22 and
                // sigma 1 gives 24. When all samples are equal, sigma is 0, Math.Log returns
                // negative infinity, and enob becomes positive infinity.
                sigma = Math.Sqrt(diff / dispnum);

                //++++++++++++++++++++
                //有効分解能
                //----------------------
                enob = 24 - Math.Log(sigma, 2);

                //---------------------
                //表示
                txtMax.Text = up.ToString();
                // Values are written with default ToString formatting; up and low are whole AD
                // codes, while mean and enob can be fractional.
                txtMin.Text = low.ToString();
                txtMean.Text = (mean).ToString();
                txtEnob.Text = enob.ToString();
            }//if(dispnum
            else
            {
                // An empty window clears the boxes, just as the early returns above do.
                txtMax.Clear();
                txtMin.Clear();
                txtMean.Clear();
                txtEnob.Clear();
            }
            return;
        }


        /// <summary>
        /// 各ボタンなどの現在値を更新
        /// </summary>
        public void UpdateCtrl()
        {
            // Derives the converter and channel from the flat index; with six channels per
            // converter, Ch 8 gives adcno 1, ch 2. It then rewrites every text box from appParam,
            // and the Y handlers rely on this to restore the stored limits when an entry is not
            // accepted.
            waveCtrl.adcno = (uint)waveCtrl.Ch / Rx23reg.MAX_CH_NO;
            waveCtrl.ch = (uint)waveCtrl.Ch % Rx23reg.MAX_CH_NO;

            // UpdateCounter needs the adcno and ch set just above.
            UpdateCounter();

            UpdateTimeTop();
            txtTimeWidth.Text = appParam.X_TimeWidth.ToString();

            txtYAxisSMax.Text = appParam.Y_MAX.ToString();
            txtYAxisSMin.Text = appParam.Y_MIN.ToString();
        }
        /// <summary>
        /// 現在保持しているデータ数とサンプリングレートを表示
        /// </summary>
        public void UpdateCounter()
        {
            // DataCnt and BaseSPS are stored in the shared waveCtrl as well as shown; BaseSPS is
            // the converter-wide ALLSPS, not a per-channel rate.
            waveCtrl.DataCnt = sampleData.Channel[waveCtrl.adcno].sampleCount[waveCtrl.ch];
            waveCtrl.BaseSPS = sampleData.Channel[waveCtrl.adcno].ALLSPS;
            txtCnt.Text = waveCtrl.DataCnt.ToString();
            txtSps.Text = waveCtrl.BaseSPS.ToString();
        }

        private bool TxtTimeTopCheck(NumberBox numBox)
        {//表示範囲を左右に移動
            // Any whole number entered becomes the left edge of the window; no range check is done
            // here.
            appParam.X_TimeTop = numBox.NumberInt;
            UpdateWaveForm();
            return true;
        }

        private bool TxtTimeWidthCheck(NumberBox numBox)
        {//表示範囲を拡大縮小
            // Width is stored as entered, and UpdateVoltMinMax uses it to estimate the visible
            // sample count while capture runs.
            appParam.X_TimeWidth = numBox.NumberInt;
            UpdateWaveForm();
            return true;
        }

        private bool TxtYAxisVMinCheck(NumberBox numBox)
        {
            // A voltage lower limit is accepted only if it is not above the current voltage
            // maximum, and it is then converted to an AD code for the selected channel with
            // Volt2AD. Otherwise UpdateCtrl rewrites the boxes from the unchanged appParam.
            if (numBox.NumberDouble <= waveCtrl.Y_VoltMax)
            {
                waveCtrl.Y_VoltMin = numBox.NumberDouble;
                appParam.Y_MIN = Volt2AD(waveCtrl.Y_VoltMin);
            }
            UpdateCtrl();
            UpdateWaveForm();
            return true;
        }

        private bool TxtYAxisVMaxCheck(NumberBox numBox)
        {
            // Mirrors the voltage minimum handler: the value is accepted when it is not below
            // Y_VoltMin.
            if (numBox.NumberDouble >= waveCtrl.Y_VoltMin)
            {
                waveCtrl.Y_VoltMax = numBox.NumberDouble;
                appParam.Y_MAX = Volt2AD(waveCtrl.Y_VoltMax);
            }
            UpdateCtrl();
            UpdateWaveForm();
            return true;
        }

        private bool TxtYAxisSMinCheck(NumberBox numBox)
        {
            // Clamps the entry into −2^23 … MAX_AD − grid_no_y, so at least one grid step remains
            // above it.
            if (numBox.NumberInt < (-POW_2_23))
            {
                numBox.NumberInt = (int)(-POW_2_23);
            }

            if (numBox.NumberInt > (MAX_AD - waveCtrl.grid_no_y))
            {
                numBox.NumberInt = (int)(MAX_AD - waveCtrl.grid_no_y);
            }


            // A minimum is stored only when it is not above Y_MAX; otherwise UpdateCtrl below
            // rewrites the box from the unchanged appParam.Y_MIN.
            if ((numBox.NumberInt <= appParam.Y_MAX) && (numBox.NumberInt >= (-POW_2_23)) && (numBox.NumberInt <= (MAX_AD - waveCtrl.grid_no_y)))
            {
                // If the span is smaller than grid_no_y, Y_MAX is raised to min + grid_no_y; for
                // example, min 100, max 105 and grid 10 give max 110.
                if (appParam.Y_MAX - numBox.NumberInt < waveCtrl.grid_no_y)
                {
                    appParam.Y_MAX = numBox.NumberInt + waveCtrl.grid_no_y;
                }
                else if (waveCtrl.grid_no_y != 0 && (appParam.Y_MAX - numBox.NumberInt) % waveCtrl.grid_no_y != 0)
                {
                    // A span not divisible by grid_no_y is rounded to the nearest multiple of 10
                    // with integer arithmetic, and Y_MAX moves to min + span. For example, with
                    // min 100, max 1334 and grid 10, span 1234 becomes (1239 / 10) × 10 = 1230, so
                    // Y_MAX is 1330.
                    int div = appParam.Y_MAX - numBox.NumberInt;
                    div = (div + 5) / 10 * 10;
                    appParam.Y_MAX = numBox.NumberInt + div;
                }
                // The Y_MAX box is rewritten because the steps above may have moved Y_MAX.
                txtYAxisSMax.Text = appParam.Y_MAX.ToString();

                appParam.Y_MIN = numBox.NumberInt;

            }
            UpdateCtrl();
            UpdateWaveForm();
            return true;

        }

        private bool TxtYAxisSMaxCheck(NumberBox numBox)
        {
            // Clamps into −2^23 + grid_no_y … MAX_AD, so one grid step fits below the value.
            if (numBox.NumberInt < ((-POW_2_23) + waveCtrl.grid_no_y))
            {
                numBox.NumberInt = (int)((-POW_2_23) + waveCtrl.grid_no_y);
            }
            if (numBox.NumberInt > MAX_AD)
            {
                numBox.NumberInt = (int)MAX_AD;
            }
            // A maximum is stored only when it is not below Y_MIN; the adjustments mirror the
            // minimum handler but move Y_MIN down instead.
            if ((numBox.NumberInt >= appParam.Y_MIN) && (numBox.NumberInt >= (-POW_2_23) + waveCtrl.grid_no_y) && (numBox.NumberInt <= MAX_AD))
            {
                if (numBox.NumberInt - appParam.Y_MIN < waveCtrl.grid_no_y)
                {
                    appParam.Y_MIN = numBox.NumberInt - waveCtrl.grid_no_y;
                }
                else if (waveCtrl.grid_no_y != 0 && (numBox.NumberInt - appParam.Y_MIN) % waveCtrl.grid_no_y != 0)
                {
                    // For example, with Y_MIN 100, entry 1336 and grid 10, span 1236 rounds to
                    // 1240, so Y_MIN becomes 96.
                    int div_ = numBox.NumberInt - appParam.Y_MIN;
                    div_ = (div_ + 5) / 10 * 10;
                    appParam.Y_MIN = numBox.NumberInt - div_;
                }
                txtYAxisSMin.Text = appParam.Y_MIN.ToString();

                appParam.Y_MAX = numBox.NumberInt;
            }
            UpdateCtrl();
            UpdateWaveForm();
            return true;

        }

        private void UpdateWaveForm()
        {
            // Every redraw this panel requests goes through the main window's waveform tab.
            g_MainWindow.waveFormTab.UpdateWaveForm();
        }
        /// <summary>
        /// 表示範囲最左を更新
        /// </summary>
        public void UpdateTimeTop()
        {
            txtTimeTop.Text = appParam.X_TimeTop.ToString();
        }
        /// <summary>
        /// 電圧計算
        /// </summary>
        /// <param name="ad"></param>
        /// <returns></returns>
        public double AD2Volt(int ad, uint _12ch)
        {
            // The flat channel number is split into converter and channel (8 gives 1 and 2 with
            // six per converter). Voltage = (vref / gain) × ad / 2^23; for example, vref 2, gain 1
            // and ad 4194304 give 1.0. When fmt is 1, one full scale is subtracted, giving −1.0.
            double voltage, vref, gain;
            uint dsad_no;
            uint ch;
            dsad_no = _12ch / Rx23reg.MAX_CH_NO;
            ch = _12ch % Rx23reg.MAX_CH_NO;

            int fmt = rx23Reg.GetFmt(dsad_no, ch);
            vref = rx23Reg.GetVRef(dsad_no, ch);
            gain = rx23Reg.GetGain(dsad_no, ch);

            voltage = (vref / gain) * (ad / POW_2_23);
            if (fmt == 1)   // グランド相対
            {
                voltage -= vref / gain;
            }
            return voltage;
        }

        /// <summary>
        /// 電圧から自己型条件のAD値を求める
        /// </summary>
        /// <param name="volt"></param>
        /// <returns></returns>
        public int Volt2AD(double volt)
        {
            // Inverse of AD2Volt, but for the channel currently selected in waveCtrl rather than a
            // passed one. With fmt 1 the full-scale offset is added back before scaling, so vref
            // 2, gain 1 and −1.0 give round(2^23 × 1.0 / 2) = 4194304.
            int fmt = rx23Reg.GetFmt(waveCtrl.adcno, waveCtrl.ch);
            double vref = rx23Reg.GetVRef(waveCtrl.adcno, waveCtrl.ch);
            double gain = rx23Reg.GetGain(waveCtrl.adcno, waveCtrl.ch);

            if (fmt == 1)
            {
                volt += vref / gain;
            }
            return (int)Math.Round(POW_2_23 * volt * gain / vref);
        }


        private void CmbADCNo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored until the main window finishes initialising; an index of −1, meaning no
            // selection, is also ignored.
            if (g_MainWindow.InitializeComplete)
            {
                int idx = cmbADCNo.SelectedIndex;
                if (idx < 0)
                {
                    return;
                }

                // DataContext carries the flat channel number set in UpdateCH_DropDownList; the
                // list position idx differs from it whenever unavailable channels are skipped.
                waveCtrl.Ch = int.Parse(((ComboBoxItem)cmbADCNo.Items[idx]).DataContext.ToString());

                waveCtrl.adcno = (uint)waveCtrl.Ch / Rx23reg.MAX_CH_NO;
                waveCtrl.ch = (uint)waveCtrl.Ch % Rx23reg.MAX_CH_NO;

                UpdateCtrl();
                g_MainWindow.waveFormTab.UpdateWaveForm();

                //ダンプウィンドウの反映
                if (g_MainWindow.waveFormTab.dlgDump != null)
                {
                    // An open dump dialog is switched to the same list position, reinitialised,
                    // and refilled starting at the new channel's window start DispMinIdx[Ch].
                    g_MainWindow.waveFormTab.dlgDump.cmbADCNo.SelectedIndex = idx;
                    g_MainWindow.waveFormTab.dlgDump.WaveDump_Init();
                    g_MainWindow.waveFormTab.dlgDump.UpdateScroll();
                    g_MainWindow.waveFormTab.dlgDump.UpdateData((uint)waveCtrl.DispMinIdx[waveCtrl.Ch]);
                }
            }
        }

        /// <summary>
        /// チャネルチェックボックスイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChkCH_Changed(object sender, EventArgs e)
        {
            // Raised by both user clicks and programmatic IsChecked changes. It only redraws,
            // because the Click handlers change the State flags.
            g_MainWindow.waveFormTab.WaveView.DrawWave();
        }

        /// <summary>
        /// チェックボックスの状況を更新
        /// </summary>
        public void UpdateChkCHCtrl()
        {
            for (uint i = 0; i < Rx23reg.MAX_CH_NO * Rx23reg.DSAD_MAX; i++)
            {
                // Enables each box by availability and sets its checked flag to the same value, so
                // every available channel becomes checked; UpdateChk then copies the flags onto
                // the boxes.
                chkCh[i].IsEnabled = State.CanDSADCh_Waveform[i];
                State.Wave_Ch_cheked[i] = State.CanDSADCh_Waveform[i];
            }
        }

        /// <summary>
        /// プルダウンメニューの状況を更新
        /// </summary>
        public void UpdateCH_DropDownList()
        {
            // Rebuilds the channel list from State.CanDSADCh_Waveform and keeps the previously
            // selected channel if it is still available.
            int oldDataIdx = cmbADCNo.SelectedIndex;
            int oldCh = -1;

            if (oldDataIdx >= 0)
            {
                // The previous channel is read before Clear, which drops the items and the
                // selection.
                oldCh = int.Parse(((ComboBoxItem)cmbADCNo.Items[oldDataIdx]).DataContext.ToString());
            }
            int chNo;
            int newIdx = 0;
            cmbADCNo.Items.Clear();
            for (chNo = 0; chNo < BELNONIA.Rx23reg.MAX_CH_NO * BELNONIA.Rx23reg.DSAD_MAX; chNo++)
            {
                //セットチェック
                if (State.CanDSADCh_Waveform[chNo] == true)
                {
                    ComboBoxItem newItem = new ComboBoxItem();
                    //用途、動作モードに従って設定
                    newItem.Content = string.Format("DSAD{0}.ch{1}", (chNo / 6).ToString(), (chNo % 6).ToString());
                    newItem.DataContext = chNo;        //CH番号
                    cmbADCNo.Items.Add(newItem);
                    // With no previous channel, the first available one is selected and becomes
                    // oldCh, so later items do not match; otherwise only the item for the old
                    // channel is selected. Setting SelectedIndex raises SelectionChanged, so
                    // CmbADCNo_SelectionChanged may already update waveCtrl and redraw.
                    if (oldCh == -1 || oldCh == chNo)
                    {
                        oldCh = chNo;
                        oldDataIdx = newIdx;
                        cmbADCNo.SelectedIndex = oldDataIdx;
                    }

                    newIdx++;

                }
            }
            oldDataIdx = cmbADCNo.SelectedIndex;
            // If the old channel is no longer available, the first item is selected instead; with
            // an empty list, waveCtrl is left unchanged.
            if (oldDataIdx < 0)
            {
                if (cmbADCNo.Items.Count > 0)
                {
                    oldDataIdx = 0;
                    cmbADCNo.SelectedIndex = oldDataIdx;
                    oldCh = int.Parse(((ComboBoxItem)cmbADCNo.Items[oldDataIdx]).DataContext.ToString());
                }
                else
                {
                    return;
                }
            }
            waveCtrl.Ch = oldCh;

            waveCtrl.adcno = (uint)waveCtrl.Ch / Rx23reg.MAX_CH_NO;
            waveCtrl.ch = (uint)waveCtrl.Ch % Rx23reg.MAX_CH_NO;

            // DataCnt is refreshed for the chosen channel; only UpdateCounter updates txtCnt
            // itself.
            waveCtrl.DataCnt = sampleData.Channel[waveCtrl.adcno].sampleCount[waveCtrl.ch];
        }

        /// <summary>
        /// チェックボックスの状態更新
        /// </summary>
        public void UpdateChk()
        {
            // While State.ChkUpdate_flag is set, the boxes are left alone. Otherwise each box gets
            // its State.Wave_Ch_cheked flag, and every box whose state changes raises
            // ChkCH_Changed and a redraw.
            if (!State.ChkUpdate_flag)
            {
                for (uint i = 0; i < Rx23reg.MAX_CH_NO * Rx23reg.DSAD_MAX; i++)
                {
                    chkCh[i].IsChecked = State.Wave_Ch_cheked[i];
                }
            }
        }

        public void UpdateCHCtrl()
        {
            for (uint i = 0; i < (Rx23reg.DSAD_MAX * Rx23reg.MAX_CH_NO); i++)
            {
                // Unlike UpdateChkCHCtrl, this changes only enablement and keeps the checked
                // flags.
                chkCh[i].IsEnabled = State.CanDSADCh_Waveform[i];
            }
        }

        private void WaveParamSetDsad0ch0_Click(object sender, RoutedEventArgs e)
        {
            // Click fires on user action but not on programmatic IsChecked changes, so the flag
            // toggles in step with the box; slots 0–11 follow the order in InitCheckBox.
            State.Wave_Ch_cheked[0] = !State.Wave_Ch_cheked[0];
        }

        private void WaveParamSetDsad0ch1_Click(object sender, RoutedEventArgs e)
        {
            State.Wave_Ch_cheked[1] = !State.Wave_Ch_cheked[1];
        }

        private void WaveParamSetDsad0ch2_Click(object sender, RoutedEventArgs e)
        {
            State.Wave_Ch_cheked[2] = !State.Wave_Ch_cheked[2];
        }

        private void WaveParamSetDsad0ch3_Click(object sender, RoutedEventArgs e)
        {
            State.Wave_Ch_cheked[3] = !State.Wave_Ch_cheked[3];
        }

        private void WaveParamSetDsad0ch4_Click(object sender, RoutedEventArgs e)
        {
            State.Wave_Ch_cheked[4] = !State.Wave_Ch_cheked[4];
        }

        private void WaveParamSetDsad0ch5_Click(object sender, RoutedEventArgs e)
        {
            State.Wave_Ch_cheked[5] = !State.Wave_Ch_cheked[5];
        }

        private void WaveParamSetDsad1ch0_Click(object sender, RoutedEventArgs e)
        {
            State.Wave_Ch_cheked[6] = !State.Wave_Ch_cheked[6];
        }

        private void WaveParamSetDsad1ch1_Click(object sender, RoutedEventArgs e)
        {
            State.Wave_Ch_cheked[7] = !State.Wave_Ch_cheked[7];
        }

        private void WaveParamSetDsad1ch2_Click(object sender, RoutedEventArgs e)
        {
            State.Wave_Ch_cheked[8] = !State.Wave_Ch_cheked[8];
        }

        private void WaveParamSetDsad1ch3_Click(object sender, RoutedEventArgs e)
        {
            State.Wave_Ch_cheked[9] = !State.Wave_Ch_cheked[9];
        }

        private void WaveParamSetDsad1ch4_Click(object sender, RoutedEventArgs e)
        {
            State.Wave_Ch_cheked[10] = !State.Wave_Ch_cheked[10];
        }

        private void WaveParamSetDsad1ch5_Click(object sender, RoutedEventArgs e)
        {
            State.Wave_Ch_cheked[11] = !State.Wave_Ch_cheked[11];
        }
        public void Update_VoltDiv()
        {
            double volt;
            // DSAD0 ch No.
            uint _12ch_no = 0;

            // With no grid rows, no connection, or SampleData.FilePrint set, every per-division
            // box is blanked; the grid_no_y test also keeps the division below from dividing by
            // zero.
            if (waveCtrl.grid_no_y == 0 || !State.Connect || SampleData.FilePrint)
            {
                txtDsad0Ch0VoltDiv.Text = "";
                txtDsad0Ch1VoltDiv.Text = "";
                txtDsad0Ch2VoltDiv.Text = "";
                txtDsad0Ch3VoltDiv.Text = "";
                txtDsad0Ch4VoltDiv.Text = "";
                txtDsad0Ch5VoltDiv.Text = "";

                txtDsad1Ch0VoltDiv.Text = "";
                txtDsad1Ch1VoltDiv.Text = "";
                txtDsad1Ch2VoltDiv.Text = "";
                txtDsad1Ch3VoltDiv.Text = "";
                txtDsad1Ch4VoltDiv.Text = "";
                txtDsad1Ch5VoltDiv.Text = "";
                return;
            }

            // AD counts per grid division, using integer division; for example, Y_MIN −1000, Y_MAX
            // 9000 and 10 rows give 1000.
            int dif = (appParam.Y_MAX - appParam.Y_MIN) / waveCtrl.grid_no_y;

            if (State.CanDSADCh_Waveform[0] && !rx23Reg.TempsFlag(_12ch_no))
            {
                // Subtracting AD2Volt(0) cancels the fmt 1 offset, so only the span remains; the
                // value is multiplied by 1000 and shown with eight decimals. DSAD0 channels for
                // which TempsFlag returns true are left blank.
                volt = AD2Volt(dif, _12ch_no) - AD2Volt(0, _12ch_no);
                txtDsad0Ch0VoltDiv.Text = (volt * 1000).ToString("F8");
            }
            else
            {
                txtDsad0Ch0VoltDiv.Text = "";
            }
            _12ch_no++;
            if (State.CanDSADCh_Waveform[1] && !rx23Reg.TempsFlag(_12ch_no))
            {
                volt = AD2Volt(dif, _12ch_no) - AD2Volt(0, _12ch_no);
                txtDsad0Ch1VoltDiv.Text = (volt * 1000).ToString("F8");
            }
            else
            {
                txtDsad0Ch1VoltDiv.Text = "";
            }
            _12ch_no++;
            if (State.CanDSADCh_Waveform[2] && !rx23Reg.TempsFlag(_12ch_no))
            {
                volt = AD2Volt(dif, _12ch_no) - AD2Volt(0, _12ch_no);
                txtDsad0Ch2VoltDiv.Text = (volt * 1000).ToString("F8");
            }
            else
            {
                txtDsad0Ch2VoltDiv.Text = "";
            }
            _12ch_no++;
            if (State.CanDSADCh_Waveform[3] && !rx23Reg.TempsFlag(_12ch_no))
            {
                volt = AD2Volt(dif, _12ch_no) - AD2Volt(0, _12ch_no);
                txtDsad0Ch3VoltDiv.Text = (volt * 1000).ToString("F8");
            }
            else
            {
                txtDsad0Ch3VoltDiv.Text = "";
            }
            _12ch_no++;
            if (State.CanDSADCh_Waveform[4] && !rx23Reg.TempsFlag(_12ch_no))
            {
                volt = AD2Volt(dif, _12ch_no) - AD2Volt(0, _12ch_no);
                txtDsad0Ch4VoltDiv.Text = (volt * 1000).ToString("F8");
            }
            else
            {
                txtDsad0Ch4VoltDiv.Text = "";
            }
            _12ch_no++;
            if (State.CanDSADCh_Waveform[5] && !rx23Reg.TempsFlag(_12ch_no))
            {
                volt = AD2Volt(dif, _12ch_no) - AD2Volt(0, _12ch_no);
                txtDsad0Ch5VoltDiv.Text = (volt * 1000).ToString("F8");
            }
            else
            {
                txtDsad0Ch5VoltDiv.Text = "";
            }
            _12ch_no++;
            // DSAD1 channels are shown whenever they are available; TempsFlag is not consulted for
            // them.
            if (State.CanDSADCh_Waveform[6])
            {
                volt = AD2Volt(dif, _12ch_no) - AD2Volt(0, _12ch_no);
                txtDsad1Ch0VoltDiv.Text = (volt * 1000).ToString("F8");
            }
            else
            {
                txtDsad1Ch0VoltDiv.Text = "";
            }
            _12ch_no++;
            if (State.CanDSADCh_Waveform[7])
            {
                volt = AD2Volt(dif, _12ch_no) - AD2Volt(0, _12ch_no);
                txtDsad1Ch1VoltDiv.Text = (volt * 1000).ToString("F8");
            }
            else
            {
                txtDsad1Ch1VoltDiv.Text = "";
            }
            _12ch_no++;
            if (State.CanDSADCh_Waveform[8])
            {
                volt = AD2Volt(dif, _12ch_no) - AD2Volt(0, _12ch_no);
                txtDsad1Ch2VoltDiv.Text = (volt * 1000).ToString("F8");
            }
            else
            {
                txtDsad1Ch2VoltDiv.Text = "";
            }
            _12ch_no++;
            if (State.CanDSADCh_Waveform[9])
            {
                volt = AD2Volt(dif, _12ch_no) - AD2Volt(0, _12ch_no);
                txtDsad1Ch3VoltDiv.Text = (volt * 1000).ToString("F8");
            }
            else
            {
                txtDsad1Ch3VoltDiv.Text = "";
            }
            _12ch_no++;
            if (State.CanDSADCh_Waveform[10])
            {
                volt = AD2Volt(dif, _12ch_no) - AD2Volt(0, _12ch_no);
                txtDsad1Ch4VoltDiv.Text = (volt * 1000).ToString("F8");
            }
            else
            {
                txtDsad1Ch4VoltDiv.Text = "";
            }
            _12ch_no++;
            if (State.CanDSADCh_Waveform[11])
            {
                volt = AD2Volt(dif, _12ch_no) - AD2Volt(0, _12ch_no);
                txtDsad1Ch5VoltDiv.Text = (volt * 1000).ToString("F8");
            }
            else
            {
                txtDsad1Ch5VoltDiv.Text = "";
            }
            _12ch_no++;
        }
    }
}
