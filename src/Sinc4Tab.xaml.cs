/*
 * Provides the view and editor for the sinc4 filter settings of two DSAD converters, each with six
 * channels, and draws their response graph. Each setting is kept in a two-row array: row Type_REG
 * holds the values last read from or written to the shared regParam, and row Type_EDIT holds the
 * values the parameter panel shows. Selecting the tab loads the current channel of both converters
 * from regParam into both rows, then UpdateSinc4 refreshes the clock frequency, the panel
 * controls, the graph and the button state. Apply copies the edit row to the register row and into
 * regParam, then calls regParam.Update. Reset reloads from regParam. The Dump button shows a
 * dialog bound to g_ListData and turns off tab changes while it is checked.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace BELNONIA
{
    /// <summary>
    /// Sinc4Tab.xaml の相互作用ロジック
    /// </summary>
    public partial class Sinc4Tab : UserControl
    {
        //---縦横軸初期設定変数---
        private readonly double H_AXIS_MIN = 0;
        /// <summary>
        /// The horizontal limits are normalized to the modulator clock, and the physical limit is
        /// the normalized limit times fMod. For example, a dsad0_fmod_ of 4 gives an fMod of
        /// 4,000,000, so the default maximum of 0.05 becomes 200000.
        /// </summary>
        private readonly double H_AXIS_MAX = 0.05;
        private readonly double V_AXIS_MIN = -100;
        private readonly double V_AXIS_MAX = 0;
        /// <summary>
        /// Multiplies the fmod values stored in regParam to get the fMod used for the physical
        /// axis.
        /// </summary>
        private readonly int FREQ_UNIT = 1000000;

        //---各種フィールド---
        private RegParam regParam;
        private MainWindow g_MainWindow;
        private Sinc4Ctrl sinc4Ctrl;
        private WaveCtrl waveCtrl;

        /// <summary>
        /// These are the row indexes of every two-row array below, and UpdateCtrl hard-codes 1 for
        /// the edit row.
        /// </summary>
        public readonly int Type_REG = 0;
        public readonly int Type_EDIT = 1;

        /// <summary>
        /// Indexed [row, ADCNo], so each converter keeps its own register and edit copy of the
        /// clock value.
        /// </summary>
        public double[,] g_REG_fMOD = new double[2,2];

        //---DSAD0---
        public int[,] g_DSAD0_REG_MRCH_OSR_sel = new int[2, 6];
        public int[,] g_DSAD0_REG_MRCH_AVMD_sel = new int[2, 6];
        public int[,] g_DSAD0_REG_MRCH_AVDN_sel = new int[2, 6];
        /// <summary>
        /// Each DSAD0 array is indexed [row, channel], with channels 0 to 5. The *_sel arrays hold
        /// values that UpdateCtrl assigns directly to combo-box SelectedIndex, and the other arrays
        /// hold raw register values.
        /// </summary>
        public UInt32[,] g_DSAD0_REG_OSRCH = new UInt32[2, 6];
        public UInt32[,] g_DSAD0_REG_GCRCH = new UInt32[2, 6];
        public int[,] g_DSAD0_REG_OFCRCH = new int[2, 6];
        /// <summary>
        /// Its Data property becomes the DataContext of the dump dialog's list view when the dialog
        /// is first created.
        /// </summary>
        public Sinc4DumpListData g_ListData;

        //---DSAD1---
        public int[,] g_DSAD1_REG_MRCH_OSR_sel = new int[2, 6];
        /// <summary>
        /// The DSAD1 arrays use the same [row, channel] layout as the DSAD0 arrays.
        /// </summary>
        public int[,] g_DSAD1_REG_MRCH_AVMD_sel = new int[2, 6];
        public int[,] g_DSAD1_REG_MRCH_AVDN_sel = new int[2, 6];
        public UInt32[,] g_DSAD1_REG_OSRCH = new UInt32[2, 6];
        public UInt32[,] g_DSAD1_REG_GCRCH = new UInt32[2, 6];
        public int[,] g_DSAD1_REG_OFCRCH = new int[2, 6];

        //---Sinc4Dump---
        public Sinc4Dump dlgDump;

        /// <summary>
        /// The App must already hold regParam, sinc4Ctrl and waveCtrl, because the axis setup below
        /// dereferences regParam and sinc4Ctrl immediately.
        /// </summary>
        public Sinc4Tab()
        {
            InitializeComponent();

            //---フィールドに参照代入---
            g_MainWindow = (MainWindow)Application.Current.MainWindow;
            // Every resize runs the full UpdateSinc4 refresh and redraw.
            this.SizeChanged += Sinc4Tab_SizeChanged;

            regParam = ((App)Application.Current).regParam;
            sinc4Ctrl = ((App)Application.Current).sinc4Ctrl;
            waveCtrl = ((App)Application.Current).waveCtrl;

            g_ListData = new Sinc4DumpListData(); //プロパティを初期化
            
            //---縦横軸変数初期化---
            sinc4Ctrl.fMod = regParam.dsad0_fmod_ * FREQ_UNIT;
            sinc4Ctrl.x_axis_norm_min = H_AXIS_MIN;
            sinc4Ctrl.x_axis_norm_max = H_AXIS_MAX;
            sinc4Ctrl.x_axis_phy_min = sinc4Ctrl.x_axis_norm_min * sinc4Ctrl.fMod;
            sinc4Ctrl.x_axis_phy_max = sinc4Ctrl.x_axis_norm_max * sinc4Ctrl.fMod;
            sinc4Ctrl.y_axis_min = V_AXIS_MIN;
            sinc4Ctrl.y_axis_max = V_AXIS_MAX;
            sinc4Ctrl.PhysicalFlg = true;
        }

        /// <summary>
        /// Applyボタン クリックイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // The ADC combo index 0 to 11 combines converter and channel. For example, 8 gives
            // converter 8 / 6 = 1 and channel 8 % 6 = 2, and SetRegisterValue splits it this way.
            int ch_12chs = sinc4paramSet.cmbADCNo.SelectedIndex;
            // Setting Register
            SetRegisterValue(ch_12chs);

            // Operation Button control
            UpdateOperationBtn();
        }

        /// <summary>
        /// Resetボタン クリックイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            // Only the converter number is taken from the combo index here. GetRegisterValue reads
            // the channel from sinc4paramSet.ch, and it overwrites that channel's edit row with
            // the register values.
            int ADCNo = sinc4paramSet.cmbADCNo.SelectedIndex / 6;
            // Setting Register
            GetRegisterValue(ADCNo);

            // reset and update fields
            UpdateSinc4();
        }

        /// <summary>
        /// Dumpボタン Checkedイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnDump_Checked(object sender, RoutedEventArgs e)
        {
            // The dialog is created once and reused, because the Unchecked handler hides it rather
            // than closing it.
            if (dlgDump == null)
            {
                dlgDump = new Sinc4Dump();
                dlgDump.Owner = g_MainWindow;
                dlgDump.listView.DataContext = g_ListData.Data;
            }
            sinc4graph.DrawGraph();
            dlgDump.Show();
            // Show does not restore a minimized window, so the state is set back to Normal to
            // bring the dialog into view.
            if (dlgDump.WindowState == WindowState.Minimized)
            {
                dlgDump.WindowState = WindowState.Normal;
            }
            // Tab switching stays off until BtnDump_Unchecked turns it back on.
            g_MainWindow.TabControlChgEnable(false);
        }

        /// <summary>
        /// Dumpボタン Uncheckedイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnDump_Unchecked(object sender, RoutedEventArgs e)
        {
            // dlgDump was assigned by the Checked handler, and hiding it keeps that instance for
            // the next Checked event.
            dlgDump.Hide();
            g_MainWindow.TabControlChgEnable(true);
        }

        /// <summary>
        /// Apply Resetボタン有効/無効設定メソッド
        /// </summary>
        public void UpdateOperationBtn()
        {
            // Apply and Reset are turned off while either run state is Run. Stop and
            // TransmissionError leave both buttons on.
            bool flg = true;

            if (State.Run == State.RunState.Run || State.RunApp == State.RunState.Run)
            {
                flg = false;
            }
            btnApply.IsEnabled = flg;
            btnReset.IsEnabled = flg;
        }

        /// <summary>
        /// 画面のサイズが変更された際のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Sinc4Tab_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSinc4();
        }

        /// <summary>
        /// Sinc4タブが選択された時に、呼ばれるメソッド
        /// </summary>
        public void Sinc4TabSelected()
        {
            // まずはレジスタから値を取得する
            GetRegisterValue(0);
            // Both converters are loaded, but for each one only the channel currently in
            // sinc4paramSet.ch is read.
            GetRegisterValue(1);
            // 取得した値でフィールドや画面を更新する
            UpdateSinc4();
        }

        /// <summary>
        /// Sinc4フィールドを更新 (横軸上限下限、レーニュメリック設定、ComboBoxの中身を更新するメソッド)
        /// </summary>
        public void UpdateCtrl()
        {
            // The panel is filled from the edit row (index 1), so edits that have not been applied
            // stay visible until Apply or Reset.
            int ADCNo = sinc4paramSet.ADCNo;
            int ch = sinc4paramSet.ch;

            //---横軸両端初期設定---
            sinc4Ctrl.x_axis_phy_min = sinc4Ctrl.x_axis_norm_min * sinc4Ctrl.fMod;
            sinc4Ctrl.x_axis_phy_max = sinc4Ctrl.x_axis_norm_max * sinc4Ctrl.fMod;

            // 表示テキストボックス更新
            sinc4paramSet.txtFMOD.Text = sinc4Ctrl.fMod.ToString();
            
            // Parameter Set コンポーネントの横軸の値を更新する
            sinc4paramSet.OverSamplingRatioUpdate();

            //--- コンボボックス動的生成 ---
            sinc4paramSet.SetComboBoxItems();
            if (ADCNo == 0)
            {
                sinc4paramSet.cmbOSR.SelectedIndex = g_DSAD0_REG_MRCH_OSR_sel[1, ch];
                // 平均化処理の設定におけるコンボボックスの選択処理
                sinc4paramSet.cmbAvgDataNum.SelectedIndex = g_DSAD0_REG_MRCH_AVDN_sel[1, ch];
                sinc4paramSet.cmbAvgMode.SelectedIndex = g_DSAD0_REG_MRCH_AVMD_sel[1, ch];
            }
            else
            {
                sinc4paramSet.cmbOSR.SelectedIndex = g_DSAD1_REG_MRCH_OSR_sel[1, ch];
                // 平均化処理の設定におけるコンボボックスの選択処理
                sinc4paramSet.cmbAvgDataNum.SelectedIndex = g_DSAD1_REG_MRCH_AVDN_sel[1, ch];
                sinc4paramSet.cmbAvgMode.SelectedIndex = g_DSAD1_REG_MRCH_AVMD_sel[1, ch];
            }

            // 平均化処理の設定部分に対応するレーニュメリック設定部分のコントロール
            sinc4paramSet.AvgDataNumCtrlUpdate();

            //--- 遅延補償設定 ---
            if (ADCNo == 0)
            {
                // The raw OSR register value is converted by ChgOSR02Ratio before it is shown.
                sinc4paramSet.txtRatio.Text = sinc4Ctrl.ChgOSR02Ratio(g_DSAD0_REG_OSRCH[1, ch]).ToString();
                sinc4paramSet.txtGCR0.Text = g_DSAD0_REG_GCRCH[1, ch].ToString();
                sinc4paramSet.txtOFCR0.Text = g_DSAD0_REG_OFCRCH[1, ch].ToString();
            }
            else
            {
                sinc4paramSet.txtRatio.Text = sinc4Ctrl.ChgOSR02Ratio(g_DSAD1_REG_OSRCH[1, ch]).ToString();
                sinc4paramSet.txtGCR0.Text = g_DSAD1_REG_GCRCH[1, ch].ToString();
                sinc4paramSet.txtOFCR0.Text = g_DSAD1_REG_OFCRCH[1, ch].ToString();
            }
            // The label suffix is the channel within the converter. For example, combo index 7
            // gives "MR1.OSR".
            sinc4paramSet.LBL_MR0.Content = string.Format("MR{0}.OSR",(sinc4paramSet.cmbADCNo.SelectedIndex % 6));
            sinc4paramSet.LBL_OSR0.Content = string.Format("OSR{0}", (sinc4paramSet.cmbADCNo.SelectedIndex % 6));
            sinc4paramSet.LBL_GCR0.Content = string.Format("GCR{0}", (sinc4paramSet.cmbADCNo.SelectedIndex % 6));
            sinc4paramSet.LBL_OFCR0.Content = string.Format("OFCR{0}", (sinc4paramSet.cmbADCNo.SelectedIndex % 6));

            // ComboBoxで選択された値をレーニュメリックスの表示テキストボックスに反映する
            sinc4paramSet.UpdateRatio();

            // 遅延量を更新する
            sinc4paramSet.UpdateDataNums();

            // 平均化データ数の設定コンポーネントの値を更新する
            sinc4paramSet.AvgDataNumCtrlUpdate();

            //--- Out Sample Rateの表示 ---
            sinc4paramSet.DispOutSRate();

            //---横軸のスケール切り替え---
            if (sinc4Ctrl.PhysicalFlg)
            {
                // The text boxes show the limits in the unit that PhysicalFlg selects, while the
                // vertical limits below have a single form.
                sinc4paramSet.txtMinH.Text = sinc4Ctrl.x_axis_phy_min.ToString();
                sinc4paramSet.txtMaxH.Text = sinc4Ctrl.x_axis_phy_max.ToString();

            }
            else
            {
                sinc4paramSet.txtMinH.Text = sinc4Ctrl.x_axis_norm_min.ToString();
                sinc4paramSet.txtMaxH.Text = sinc4Ctrl.x_axis_norm_max.ToString();
            }
            sinc4paramSet.txtMinV.Text = sinc4Ctrl.y_axis_min.ToString();
            sinc4paramSet.txtMaxV.Text = sinc4Ctrl.y_axis_max.ToString();

            // Passes the current unit mode on to the panel, the graph and the dump dialog if it
            // exists.
            UpdateUnit(sinc4Ctrl.PhysicalFlg);
        }

        /// <summary>
        /// Acts only when the physical minimum is exactly 0, as the constructor sets it. The
        /// minimum becomes the output rate times 0.00005; for example, a txtOutSRate of "1000"
        /// gives 0.05. If that reaches the maximum, the minimum falls back to a tenth of it, so a
        /// maximum of 0.03 gives 0.003. double.Parse throws if the text is not a number.
        /// </summary>
        public void CheckMinFreq(bool PhysicalFlg)
        {
            if (sinc4Ctrl.x_axis_phy_min != 0)
            {
                return;
            }

            // 横軸最小値 = 出力データレート値 * 0.00005
            sinc4Ctrl.x_axis_phy_min = double.Parse(sinc4paramSet.txtOutSRate.Text) * 0.00005;
            if (sinc4Ctrl.x_axis_phy_min >= sinc4Ctrl.x_axis_phy_max)
            {
                sinc4Ctrl.x_axis_phy_min = sinc4Ctrl.x_axis_phy_max / 10;
            }
            // The normalized minimum is derived back from the physical one so the two scales stay
            // consistent.
            sinc4Ctrl.x_axis_norm_min = sinc4Ctrl.x_axis_phy_min / sinc4Ctrl.fMod;
            // x_axis_min is set in whichever unit is active, matching what is written to txtMinH.
            if (PhysicalFlg)
            {
                sinc4Ctrl.x_axis_min = sinc4Ctrl.x_axis_phy_min;
                sinc4paramSet.txtMinH.Text = sinc4Ctrl.x_axis_min.ToString();
            }
            else
            {
                sinc4Ctrl.x_axis_min = sinc4Ctrl.x_axis_norm_min;
                sinc4paramSet.txtMinH.Text = sinc4Ctrl.x_axis_min.ToString();
            }
        }

        public void UpdateUnit(bool PhysicalFlg)
        {
            sinc4paramSet.UpdateUnit(PhysicalFlg);
            sinc4graph.UpdateUnit(PhysicalFlg);
            // The dump dialog exists only after the Dump button has been checked at least once.
            if(dlgDump != null)
            {
                dlgDump.UpdateUnit(PhysicalFlg);
            }
        }
        /// <summary>
        /// Sinc4GraphとSinc4ParamSetを更新するメソッド
        /// </summary>
        public void UpdateSinc4()
        {
            //---読み出しボタンが押された時にレジスタから読み出した値を取得しておく---
            UpdateFreq(sinc4paramSet.ADCNo);
            // UpdateFreq runs first so that the axis recomputation in UpdateCtrl uses the current
            // clock. The graph is redrawn only after the panel has been refreshed.
            UpdateCtrl();
            sinc4graph.DrawBackground();
            sinc4graph.DrawGraph();
            UpdateOperationBtn();
        }

        /// <summary>
        /// Reads one channel (sinc4paramSet.ch) of the given converter from regParam into the
        /// register row, then mirrors it into the edit row, which discards unapplied edits for that
        /// channel. Any ADCNo other than 0 is treated as DSAD1.
        /// </summary>
        public void GetRegisterValue(int ADCNo)
        {
            int ch = sinc4paramSet.ch;
            // まず、本ツールで読み出し、設定したパラメータレジスタ値を格納する
            if(ADCNo == 0)
            {
                g_REG_fMOD[Type_REG, ADCNo] = regParam.dsad0_fmod_;
                g_DSAD0_REG_MRCH_OSR_sel[Type_REG, ch] = regParam.dsad0_mrCH_osr_[ch].sel_;
                g_DSAD0_REG_MRCH_AVMD_sel[Type_REG, ch] = regParam.dsad0_mrCH_avmd_[ch].sel_;
                g_DSAD0_REG_MRCH_AVDN_sel[Type_REG, ch] = regParam.dsad0_mrCH_avdn_[ch].sel_;
                g_DSAD0_REG_OSRCH[Type_REG, ch] = regParam.dsad0_osrCH_[ch].val_;
                g_DSAD0_REG_GCRCH[Type_REG, ch] = regParam.dsad0_gcrCH_[ch].val_;
                g_DSAD0_REG_OFCRCH[Type_REG, ch] = regParam.dsad0_ofcrCH_[ch].val_;

            }
            else
            {
                g_REG_fMOD[Type_REG, ADCNo] = regParam.dsad1_fmod_;
                g_DSAD1_REG_MRCH_OSR_sel[Type_REG, ch] = regParam.dsad1_mrCH_osr_[ch].sel_;
                g_DSAD1_REG_MRCH_AVMD_sel[Type_REG, ch] = regParam.dsad1_mrCH_avmd_[ch].sel_;
                g_DSAD1_REG_MRCH_AVDN_sel[Type_REG, ch] = regParam.dsad1_mrCH_avdn_[ch].sel_;
                g_DSAD1_REG_OSRCH[Type_REG, ch] = regParam.dsad1_osrCH_[ch].val_;
                g_DSAD1_REG_GCRCH[Type_REG, ch] = regParam.dsad1_gcrCH_[ch].val_;
                g_DSAD1_REG_OFCRCH[Type_REG, ch] = regParam.dsad1_ofcrCH_[ch].val_;

            }

            // Editing側にパラメータレジスタ値をコピーする
            g_REG_fMOD[Type_EDIT, ADCNo] = g_REG_fMOD[Type_REG, ADCNo];
            if (ADCNo == 0)
            {
                g_DSAD0_REG_MRCH_OSR_sel[Type_EDIT, ch] = g_DSAD0_REG_MRCH_OSR_sel[Type_REG, ch];
                g_DSAD0_REG_MRCH_AVMD_sel[Type_EDIT, ch] = g_DSAD0_REG_MRCH_AVMD_sel[Type_REG, ch];
                g_DSAD0_REG_MRCH_AVDN_sel[Type_EDIT, ch] = g_DSAD0_REG_MRCH_AVDN_sel[Type_REG, ch];
                g_DSAD0_REG_OSRCH[Type_EDIT, ch] = g_DSAD0_REG_OSRCH[Type_REG, ch];
                g_DSAD0_REG_GCRCH[Type_EDIT, ch] = g_DSAD0_REG_GCRCH[Type_REG, ch];
                g_DSAD0_REG_OFCRCH[Type_EDIT, ch] = g_DSAD0_REG_OFCRCH[Type_REG, ch];
            }
            else
            {
                g_DSAD1_REG_MRCH_OSR_sel[Type_EDIT, ch] = g_DSAD1_REG_MRCH_OSR_sel[Type_REG, ch];
                g_DSAD1_REG_MRCH_AVMD_sel[Type_EDIT, ch] = g_DSAD1_REG_MRCH_AVMD_sel[Type_REG, ch];
                g_DSAD1_REG_MRCH_AVDN_sel[Type_EDIT, ch] = g_DSAD1_REG_MRCH_AVDN_sel[Type_REG, ch];
                g_DSAD1_REG_OSRCH[Type_EDIT, ch] = g_DSAD1_REG_OSRCH[Type_REG, ch];
                g_DSAD1_REG_GCRCH[Type_EDIT, ch] = g_DSAD1_REG_GCRCH[Type_REG, ch];
                g_DSAD1_REG_OFCRCH[Type_EDIT, ch] = g_DSAD1_REG_OFCRCH[Type_REG, ch];
            }
        }


        /// <summary>
        /// The changes of one channel move from the edit row to the register row and then into
        /// regParam, after which regParam.Update is called. The clock value is copied only between
        /// the two rows and is not written to regParam here.
        /// </summary>
        public void SetRegisterValue(int ch_12chs)
        {
            UInt32 ch;
            // For example, 11 gives converter 11 / 6 = 1 and channel 11 % 6 = 5.
            int ADCNo = ch_12chs / 6;
            ch = (UInt32)ch_12chs % 6;

            // Editing側のパラメータレジスタ値をMEM(Main)にコピー
            g_REG_fMOD[Type_REG, ADCNo] = g_REG_fMOD[Type_EDIT, ADCNo];
            if (ADCNo == 0)
            {
                g_DSAD0_REG_MRCH_OSR_sel[Type_REG, ch] = g_DSAD0_REG_MRCH_OSR_sel[Type_EDIT, ch];
                g_DSAD0_REG_MRCH_AVMD_sel[Type_REG, ch] = g_DSAD0_REG_MRCH_AVMD_sel[Type_EDIT, ch];
                g_DSAD0_REG_MRCH_AVDN_sel[Type_REG, ch] = g_DSAD0_REG_MRCH_AVDN_sel[Type_EDIT, ch];
                g_DSAD0_REG_OSRCH[Type_REG, ch] = g_DSAD0_REG_OSRCH[Type_EDIT, ch];
                g_DSAD0_REG_GCRCH[Type_REG, ch] = g_DSAD0_REG_GCRCH[Type_EDIT, ch];
                g_DSAD0_REG_OFCRCH[Type_REG, ch] = g_DSAD0_REG_OFCRCH[Type_EDIT, ch];
            }
            else
            {
                g_DSAD1_REG_MRCH_OSR_sel[Type_REG, ch] = g_DSAD1_REG_MRCH_OSR_sel[Type_EDIT, ch];
                g_DSAD1_REG_MRCH_AVMD_sel[Type_REG, ch] = g_DSAD1_REG_MRCH_AVMD_sel[Type_EDIT, ch];
                g_DSAD1_REG_MRCH_AVDN_sel[Type_REG, ch] = g_DSAD1_REG_MRCH_AVDN_sel[Type_EDIT, ch];
                g_DSAD1_REG_OSRCH[Type_REG, ch] = g_DSAD1_REG_OSRCH[Type_EDIT, ch];
                g_DSAD1_REG_GCRCH[Type_REG, ch] = g_DSAD1_REG_GCRCH[Type_EDIT, ch];
                g_DSAD1_REG_OFCRCH[Type_REG, ch] = g_DSAD1_REG_OFCRCH[Type_EDIT, ch];
            }

            // MEM(Main)のパラメータレジスタ値をMEM(Param)にコピー
            if (ADCNo == 0)
            {
                regParam.dsad0_mrCH_osr_[ch].sel_ = g_DSAD0_REG_MRCH_OSR_sel[Type_REG, ch];
                regParam.dsad0_mrCH_avmd_[ch].sel_ = g_DSAD0_REG_MRCH_AVMD_sel[Type_REG, ch];
                regParam.dsad0_mrCH_avdn_[ch].sel_ = g_DSAD0_REG_MRCH_AVDN_sel[Type_REG, ch];
                regParam.dsad0_osrCH_[ch].val_ = g_DSAD0_REG_OSRCH[Type_REG, ch];
                regParam.dsad0_gcrCH_[ch].val_ = g_DSAD0_REG_GCRCH[Type_REG, ch];
                regParam.dsad0_ofcrCH_[ch].val_ = g_DSAD0_REG_OFCRCH[Type_REG, ch];
            }
            else
            {
                regParam.dsad1_mrCH_osr_[ch].sel_ = g_DSAD1_REG_MRCH_OSR_sel[Type_REG, ch];
                regParam.dsad1_mrCH_avmd_[ch].sel_ = g_DSAD1_REG_MRCH_AVMD_sel[Type_REG, ch];
                regParam.dsad1_mrCH_avdn_[ch].sel_ = g_DSAD1_REG_MRCH_AVDN_sel[Type_REG, ch];
                regParam.dsad1_osrCH_[ch].val_ = g_DSAD1_REG_OSRCH[Type_REG, ch];
                regParam.dsad1_gcrCH_[ch].val_ = g_DSAD1_REG_GCRCH[Type_REG, ch];
                regParam.dsad1_ofcrCH_[ch].val_ = g_DSAD1_REG_OFCRCH[Type_REG, ch];
            }
            regParam.Update();
        }

        /// <summary>
        /// Reloads the converter's clock from regParam into both rows, which overwrites any edited
        /// clock value. It then scales the result by FREQ_UNIT to get fMod.
        /// </summary>
        public void UpdateFreq(int ADCNo)
        {
            if(ADCNo == 0)
            {
                g_REG_fMOD[Type_REG, ADCNo] = regParam.dsad0_fmod_;
            }
            else
            {
                g_REG_fMOD[Type_REG, ADCNo] = regParam.dsad1_fmod_;
            }

            g_REG_fMOD[Type_EDIT, ADCNo] = g_REG_fMOD[Type_REG, ADCNo];
            //---変調器クロック表示を切り替える---
            sinc4Ctrl.fMod = g_REG_fMOD[Type_EDIT, ADCNo] * FREQ_UNIT;
        }
    }
}
