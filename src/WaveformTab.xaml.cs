/*
 * Drives the waveform tab of a WPF app that samples two ADC units of six sub-channels each,
 * addressed as slots 0–11 where slot i is Channel[i / 6], sub-channel i % 6. Run resets sample
 * data and histograms, then gives serialCom three callbacks: StopAction for the end of a run,
 * FullAction for a full buffer and NackAction for a refused run. Stop only disables the button and
 * asks serialCom to stop, so StopAction does the UI reset. Both units' update notifications go to
 * UpdateSample, which throttles redraws. Shared state lives in the static State class and in the
 * app-wide objects taken from App.
 */
namespace BELNONIA;
using System.Windows; using System.Windows.Controls; using Microsoft.Win32; using System.IO; using System.Windows.Input; using System.Windows.Media; using System; using System.Threading.Tasks; using System.Drawing;
/// <summary>
/// WaveFormTab.xaml の相互作用ロジック
/// </summary>
public partial class WaveFormTab : UserControl
{
    /// <summary>
    /// Captured once when the field is initialised, so the application's main window must already
    /// be a MainWindow when this control is created.
    /// </summary>
    private readonly MainWindow g_MainWindow = (MainWindow)Application.Current.MainWindow;
    public Rx23reg rx23Reg = ((App)Application.Current).rx23Reg;
    private readonly AppParam appParam;
    private readonly WaveCtrl waveCtrl;
    private readonly SampleData sampleData;
    private readonly Histograms histograms;
    private readonly SerialCom serialCom;

    public WaveDump dlgDump;
    /// <summary>
    /// Set by UpdateSample and cleared by the dispatcher callback it queues; volatile so each read
    /// sees the latest write across threads.
    /// </summary>
    public volatile bool WaveUpdating;

    // RoutedCommands
    public static RoutedCommand RunStopCommand = new();

    public static RoutedCommand OpenCommand = new();
    public static RoutedCommand SaveCommand = new();
    public static RoutedCommand DumpCommand = new();

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public WaveFormTab()
    {
        // コントロールを初期化する
        this.InitializeComponent();

        // AppParam
        appParam = ((App)Application.Current).appParam;

        // WaveCtrl
        waveCtrl = ((App)Application.Current).waveCtrl;

        // this
        SizeChanged += WaveFormTab_SizeChanged;

        // SampleData
        sampleData = ((App)Application.Current).sampleData;
        // Both ADC units report new samples through the same throttled handler.
        sampleData.Channel[0].updateAction += UpdateSample;
        sampleData.Channel[1].updateAction += UpdateSample;

        // Histograms
        histograms = ((App)Application.Current).histograms;

        // SerialCom
        serialCom = ((App)Application.Current).serialCom;
    }

    /// <summary>
    /// FullAction
    /// </summary>
    private void FullAction()
    {
        // The stop time is taken before the modal box, so it records when the buffer filled rather
        // than when the user dismissed the message.
        sampleData.StopUtc = DateTime.UtcNow;
        MessageBox.Show("Sample Full. Stop Sampling", "Error", MessageBoxButton.OK);
    }

    /// <summary>
    /// NackAction
    /// </summary>
    private void NackAction()
    {
        MessageBox.Show("Could not run", "Error", MessageBoxButton.OK);
        // Restores the Run button and the run state after the refused run.
        StopAction();
    }

    /// <summary>
    /// StopAction
    /// </summary>
    private void StopAction()
    {
        sampleData.StopUtc = DateTime.UtcNow;

        // Only a running state is turned into Stop; any other non-Stop state is left as it is, so
        // the check further down can detect it.
        if (State.Run == State.RunState.Run)
            State.Run = State.RunState.Stop;
        UpdateWaveForm();
        if (g_MainWindow.m_Histogram.IsChecked)
        {
            histograms.Reload();
            g_MainWindow.histogramTab.UpdateHistogram();
        }
        // Re-enables the button that Stop disabled while waiting for the device.
        btnRunStop.IsEnabled = true;
        btnRunStop.Content = "Run";
        // Forces every command's CanExecute to be re-evaluated, so Open, Save and Dump become
        // usable once the state leaves Run.
        CommandManager.InvalidateRequerySuggested();
        // Example: if State.Run was TransmissionError on entry, the earlier check leaves it
        // unchanged, so this branch shows the error and disconnects.
        if (State.Run != State.RunState.Stop)
        {
            MessageBox.Show("TransmissionError", "Error", MessageBoxButton.OK);
            ((MainWindow)Application.Current.MainWindow).DisConnect();
        }
    }

    /// <summary>
    /// Run
    /// </summary>
    private void Run()
    {
        System.Diagnostics.Trace.WriteLine("Run");
        // Restores the channel enables from the copy before the sample data is cleared and its
        // rate, offset and type are re-derived.
        ReturnCHCtrl();
        sampleData.Clear();
        sampleData.UpdateSPS();
        sampleData.UpdateOffset();
        sampleData.UpdateType();
        sampleData.StartUtc = DateTime.UtcNow;
        if (dlgDump != null)
        {
            dlgDump.cmbADCNo.Items.Clear();
        }
        UpdateSample();
        // Recomputes per-channel time offsets from the freshly restored channel enables.
        Update_SumTime();
        histograms.Clear();
        // The serial run starts only after every buffer and histogram has been reset.
        serialCom.RunExec(StopAction, FullAction, NackAction);
        btnRunStop.Content = "Stop";
    }

    /// <summary>
    /// Stop
    /// </summary>
    private void Stop()
    {
        System.Diagnostics.Trace.WriteLine("Stop");
        sampleData.StopUtc = DateTime.UtcNow;
        // Stays disabled until StopAction runs, which blocks a second Stop request while the
        // device is still stopping.
        btnRunStop.IsEnabled = false;
        State.ChkUpdate_flag = true;
        serialCom.StopExec();
    }

    /// <summary>
    /// RunStop_Executed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void RunStop_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // Any state other than Stop, including an error state, is treated as a request to stop.
        if (State.Run == State.RunState.Stop)
            Run();
        else
            Stop();
    }

    /// <summary>
    /// RunStop_CanExecute
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void RunStop_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        // Allowed only when connected, CanDSAD is set, CanAPP is clear, there is no transmission
        // error, and at least one unit is usable: its mode register differs from 0x3F00 and its
        // bit in afe_opcr_val is set (0x10 for unit 0, 0x20 for unit 1). Example: afe_opcr_val
        // 0x20 and dsad1_mr_val 0x0100 enable the command even if unit 0 is off.
        e.CanExecute = State.Connect && State.CanDSAD && State.Run != State.RunState.TransmissionError && !State.CanAPP && ((rx23Reg.dsad0_mr_val != 0x3F00 && (rx23Reg.afe_opcr_val & 0x10) == 0x10) || (rx23Reg.dsad1_mr_val != 0x3F00 && (rx23Reg.afe_opcr_val & 0x20) == 0x20));
    }

    /// <summary>
    /// Open_Executed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        var sfd = new OpenFileDialog()
        {
            Title = "Open ADC file",
            Filter = "dat file|*.dat|All Files|*.*",
            FileName = appParam.WaveFileName,
        };
        if (sfd.ShowDialog() == true)
        {
            // The chosen path is stored first because DoOpen reads the file name from appParam.
            appParam.WaveFileName = sfd.FileName;
            DoOpen();
        }
    }

    async private void DoOpen()
    {
        UserPopup popup = new("Now Loading....");
        try
        {
            popup.Show();
            // The main window stays disabled while loading, so no command can run at the same
            // time; the finally block re-enables it even after a failure.
            g_MainWindow.IsEnabled = false;
            // The load and the derived totals run on a thread-pool thread, including
            // Update_SumTime, UpdateDispIdx and the histogram reload.
            await Task.Run(() =>
            {
                sampleData.Load(appParam.WaveFileName);
                sampleData.Channel[0].Total_Time = 0;
                sampleData.Channel[1].Total_Time = 0;
                for (int i = 0; i < 6; i++)
                {
                    // A sub-channel with samples in the file is marked usable and adds its sample
                    // period 1/Sps to its unit's Total_Time; unit 1 uses slots 6–11.
                    if (sampleData.Channel[0].sampleCount[i] != 0)
                    {
                        State.CanDSADCh_Waveform[i] = true;
                        sampleData.Channel[0].Total_Time += 1 / sampleData.Channel[0].Sps[i];
                    }
                    else
                    {
                        State.CanDSADCh_Waveform[i] = false;
                    }
                    if (sampleData.Channel[1].sampleCount[i] != 0)
                    {
                        State.CanDSADCh_Waveform[i + 6] = true;
                        sampleData.Channel[1].Total_Time += 1 / sampleData.Channel[1].Sps[i];
                    }
                    else
                    {
                        State.CanDSADCh_Waveform[i + 6] = false;
                    }
                }
                // ALLSPS is the reciprocal of the summed periods of all sub-channels that have
                // samples.
                sampleData.Channel[0].ALLSPS = 1 / sampleData.Channel[0].Total_Time;
                sampleData.Channel[1].ALLSPS = 1 / sampleData.Channel[1].Total_Time;
                // When no sub-channel of a unit has samples, the total is zero and the rate is
                // forced to 0.
                if (sampleData.Channel[0].Total_Time == 0) sampleData.Channel[0].ALLSPS = 0;
                if (sampleData.Channel[1].Total_Time == 0) sampleData.Channel[1].ALLSPS = 0;
                // Must follow the flag updates above, because Update_SumTime reads
                // CanDSADCh_Waveform.
                Update_SumTime();
                SampleData.FilePrint = true;
                waveCtrl.UpdateDispIdx();
                histograms.Reload();
            });
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.Write(ex.Message);
            MessageBox.Show("File Open Error", "Error", MessageBoxButton.OK);
            // Skips the dump-list clearing and the redraw below, but the finally block still runs.
            return;
        }
        finally
        {
            popup.Close();
            // Runs whether or not the load succeeded, and rebuilds the channel checkboxes and
            // drop-down from the current flags.
            State.ChkUpdate_flag = false;
            WaveParamSet.UpdateChkCHCtrl();
            WaveParamSet.UpdateCH_DropDownList();
            g_MainWindow.IsEnabled = true;
        }
        // ダンプのリストをクリアする
        if (dlgDump != null)
        {
            dlgDump.cmbADCNo.Items.Clear();
        }
        // 表示を更新する
        UpdateWaveForm();
    }

    /// <summary>
    /// Open_CanExecute
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Open_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = State.Run != State.RunState.Run;
    }

    /// <summary>
    /// BtnSave_Click
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnSave_Click(object sender, RoutedEventArgs e)
    {
        var sfd = new SaveFileDialog()
        {
            Title = "Save ADC file",
            Filter = "dat file|*.dat|All Files|*.*",
            FileName = appParam.WaveFileName,
        };
        if (sfd.ShowDialog() == true)
        {
            // The name is stored before saving, so it is kept even if the save fails.
            appParam.WaveFileName = sfd.FileName;
            try
            {
                sampleData.Save(appParam.WaveFileName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write(ex.Message);
                MessageBox.Show("File Save Error", "Error", MessageBoxButton.OK);
            }
        }
    }

    /// <summary>
    /// Save_Executed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        => BtnSave_Click(sender, e);

    /// <summary>
    /// Save_CanExecute
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = State.Run != State.RunState.Run;
    }

    /// <summary>
    /// BtnDump_Checked
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnDump_Checked(object sender, RoutedEventArgs e)
    {
        // dumpCh is an index into the combo list, while dispCh is the 0–11 channel slot.
        int dumpCh = -1;
        int dispCh = -1;

        // Created once, reused afterwards, and only hidden when the button is unchecked.
        if (dlgDump == null)
        {
            dlgDump = new WaveDump
            {
                Owner = g_MainWindow
            };
        }
        // リストを作る
        dlgDump.cmbADCNo.Items.Clear();
        int n = 0;
        for (int i = 0; i < 12; i++)
        {
            // Only slots whose checkbox is enabled are listed; DataContext keeps the slot number
            // because list positions skip disabled slots.
            if (WaveParamSet.chkCh[i].IsEnabled)
            {
                ComboBoxItem item = new()
                {
                    Content = string.Format("DSAD{0}.ch{1}", (i / 6).ToString(), (i % 6).ToString()),
                    DataContext = i
                };
                dlgDump.cmbADCNo.Items.Add(item);
                // The first listed slot is the default, and the slot matching waveCtrl.Ch
                // overrides it. Example: with slots 1, 4 and 7 enabled and Ch 7, the first pick is
                // item 0 (slot 1), then item 2 (slot 7).
                if (dumpCh < 0 || waveCtrl.Ch == i)
                {
                    dispCh = i;
                    dumpCh = n;
                }
                n++;
            }
        }
        // 表示ch 確認
        if (dumpCh < 0)
        {
            // With no enabled channel, the button is unchecked and the window is not shown.
            btnDump.IsChecked = false;
            return;
        }
        // 表示 seleceted
        dlgDump.cmbADCNo.SelectedIndex = dumpCh;
        // 表示
        int intItem = dispCh;
        // The sample count comes from the chosen slot; for example, slot 7 reads unit 1,
        // sub-channel 1.
        waveCtrl.DataCnt = sampleData.Channel[intItem / 6].sampleCount[(intItem % 6)];
        dlgDump.UpdateScroll();
        // The dump starts at the current left-edge index of the waveform view.
        dlgDump.UpdateData((uint)(waveCtrl.DispMinIdx[waveCtrl.Ch]));
        dlgDump.Show();
        if (dlgDump.WindowState == WindowState.Minimized)
        {
            dlgDump.WindowState = WindowState.Normal;
        }

        // TabControlを禁止する
        g_MainWindow.TabControlChgEnable(false);
    }

    /// <summary>
    /// BtnDump_Unchecked
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnDump_Unchecked(object sender, RoutedEventArgs e)
    {
        dlgDump.Hide();

        // TabControl使用可にする
        g_MainWindow.TabControlChgEnable(true);
    }

    /// <summary>
    /// Dump_Executed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Dump_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // Acts on the button's current check state.
        if (btnDump.IsChecked == true)
        {
            BtnDump_Checked(sender, e);
        }
        else
        {
            BtnDump_Unchecked(sender, e);
        }
    }

    /// <summary>
    /// Dump_CanExecute
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Dump_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = State.Run != State.RunState.Run;
    }

    /// <summary>
    /// タブが切り替わった時の通知
    /// </summary>
    public void WaveFormTabSelected()
    {
        // Refreshes the parameter controls before redrawing.
        WaveParamSet.UpdateCtrl();
        // 表示を更新する
        UpdateWaveForm();
    }

    /// <summary>
    /// 表示を更新する
    /// </summary>
    public void UpdateWaveForm()
    {
        // Selects the base channel whose rate and count define the time axis.
        waveCtrl.GetBaseCh();
        // The guard avoids a division by a zero rate.
        if (waveCtrl.BaseSPS > 0)
        {
            waveCtrl.BaseDataCnt = sampleData.Channel[waveCtrl.BaseADC].sampleCount[waveCtrl.BaseCH];
            // Span from first to last sample in milliseconds, rounded up. Example: 1001 samples at
            // 1000 SPS give 1000 ms; a single sample gives 0.
            waveCtrl.BaseDataTime = (int)Math.Ceiling((waveCtrl.BaseDataCnt - 1f) * 1000f / waveCtrl.BaseSPS);
        }
        WaveView.UpdateScroll();
        WaveParamSet.UpdateCounter();
        WaveParamSet.UpdateTimeTop();
        WaveParamSet.UpdateVoltMinMax();
        WaveParamSet.UpdateChk();
        WaveParamSet.UpdateCHCtrl();
        // Scroll and parameter updates always run, but drawing happens only when the waveform menu
        // item is checked.
        if (g_MainWindow.m_WaveForm.IsChecked)
        {
            WaveView.DrawBackground();
            WaveView.DrawWave();
            WaveParamSet.Update_VoltDiv();
        }
    }

    /// <summary>
    /// Background Size Change
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void WaveFormTab_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateWaveForm();
    }


    /// <summary>
    /// スクロールを更新する
    /// </summary>
    private void UpdateView(object sender, EventArgs e)
    {
        WaveView.UpdateScroll();
    }

    /// <summary>
    /// サンプルデータの更新
    /// </summary>
    public void UpdateSample()
    {
        // The first call redraws and sets the flag; later calls return at once until the
        // dispatcher reaches idle and clears it, so a burst of notifications causes one redraw.
        if (WaveUpdating) return;
        WaveUpdating = true;
        // 表示を更新する
        this.Dispatcher.BeginInvoke(new Action(() =>
        {
            WaveUpdating = false;
        }),
            System.Windows.Threading.DispatcherPriority.ApplicationIdle);

        UpdateWaveForm();

        if (g_MainWindow.m_Histogram.IsChecked)
        {
            // New samples are counted into the histograms here, while StopAction reloads them once
            // the run ends.
            histograms.Count();
        }
    }

    /// <summary>
    /// ChkBox更新
    /// </summary>
    public void UpdateChkCHCtrl()
    {
        WaveParamSet.UpdateChkCHCtrl();
        WaveParamSet.UpdateCH_DropDownList();
    }

    /// <summary>
    /// チャネルごとの累積時間を更新する
    /// </summary>
    public void Update_SumTime()
    {
        // Within each unit, the first usable sub-channel has offset 0, and each later usable one
        // adds 1000/Sps ms at its own rate; unusable ones get 0. Example: unit 0 with ch0, ch2 and
        // ch3 usable at 1000, 500 and 250 SPS gives offsets 0, 2 and 6.
        bool isFirst = true;
        double sum = 0;
        for (uint i = 0; i < 12; i++)
        {
            uint ch_i = i / 6;
            uint ch_j = i % 6;
            // Sub-channel 0 begins a new unit, so the running sum restarts at slot 6.
            if (ch_j == 0)
            {
                sum = 0;
                isFirst = true;
            }
            if (!State.CanDSADCh_Waveform[i])
            {
                sampleData.Channel[ch_i].Sum_Time[ch_j] = 0;
            }
            else
            {
                if (isFirst == true)
                {
                    sampleData.Channel[ch_i].Sum_Time[ch_j] = 0;
                }
                else
                {
                    sum += 1000 / sampleData.Channel[ch_i].Sps[ch_j];
                    sampleData.Channel[ch_i].Sum_Time[ch_j] = sum;
                }
                isFirst = false;
            }
        }
    }

    /// <summary>
    /// CH有効化のバックアップした値を戻す
    /// </summary>
    public void ReturnCHCtrl()
    {
        // Copies all twelve flags from CanDSADCh_Waveform_conect, then refreshes the checkboxes
        // and drop-down to match.
        for (int i = 0; i < 12; i++)
        {
            State.CanDSADCh_Waveform[i] = State.CanDSADCh_Waveform_conect[i];
        }
        UpdateChkCHCtrl();
    }
}
