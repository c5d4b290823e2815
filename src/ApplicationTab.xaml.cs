/*
 * Drives the sampling tab: it starts and stops acquisition through serialCom, loads and saves data
 * files, shows the dump window and redraws the plot. UpdateApplication is the shared refresh path.
 * It derives the base channel's sample count and elapsed time into applicationCtrl, then refreshes
 * ApplicationView and the ApplicationParamSet panel in a fixed order. Run clears appData, picks
 * the base channel and hands StopAction, FullAction and UpdateSndCmdBtn to the serial layer as
 * callbacks. Channel data updates reach the tab through UpdateSample, which merges a burst of
 * calls into one refresh per idle period. Open, Save and Dump are disabled while State.RunApp is
 * Run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Threading.Tasks;

namespace BELNONIA
{
    /// <summary>
    /// ApplicationTab.xaml の相互作用ロジック
    /// </summary>
    public partial class ApplicationTab : UserControl
    {
        /// <summary>
        /// Read once when the tab is built, so the main window must already be set as
        /// Application.Current.MainWindow at that point.
        /// </summary>
        private MainWindow g_MainWindow = (MainWindow)Application.Current.MainWindow;
        AppParam appParam;
        ApplicationCtrl applicationCtrl;
        AppData appData;

        /// <summary>
        /// Created on the first dump request, then hidden and shown again rather than recreated; it
        /// is null until then, which Run and DoOpen check before clearing its channel list.
        /// </summary>
        public ApplicationDump dlgDump = null;

        public ApplicationTab()
        {
            InitializeComponent();

            appParam = ((App)Application.Current).appParam;
            applicationCtrl = ((App)Application.Current).applicationCtrl;
            this.SizeChanged += new SizeChangedEventHandler(ApplicationTab_SizeChanged);

            appData = ((App)Application.Current).appData;
            // Both channel groups call UpdateSample through updateAction; without appData, no
            // subscription is made.
            if (appData != null)
            {
                appData.Channel[0].updateAction += UpdateSample;
                appData.Channel[1].updateAction += UpdateSample;
            }

            serialCom = ((App)Application.Current).serialCom;
        }

        /*========================================================*/
        /* アプリケーション                                       */
        /*========================================================*/

        private SerialCom serialCom;

        /*------------------------------------------------------*/
        /* サンプリング領域一杯                                 */
        /*------------------------------------------------------*/
        private void FullAction()
        {
            // Stamps StopUtc before the modal box opens; it changes neither RunApp nor the button
            // label.
            appData.StopUtc = DateTime.UtcNow;
            MessageBox.Show("Sample Full. Stop Sampling", "Error", MessageBoxButton.OK);
        }

        /*------------------------------------------------------*/
        /* サンプリング終了処理                                 */
        /*------------------------------------------------------*/
        public void StopAction()
        {
            appData.StopUtc = DateTime.UtcNow;
            UpdateApplication();
            // A run that ended normally moves from Run to Stop here. Any other state apart from
            // Stop, such as TransmissionError, falls through to the error message and disconnect
            // below.
            if (State.RunApp == State.RunState.Run)
            {
                State.RunApp = State.RunState.Stop;
            }
            btnRunStop.Content = "Run";
            // Makes WPF ask every CanExecute handler again, so Open, Save and Dump become
            // available once the state is Stop.
            CommandManager.InvalidateRequerySuggested();

            if (State.RunApp != State.RunState.Stop)
            {
                MessageBox.Show("TransmissionError", "Error", MessageBoxButton.OK);
                ((MainWindow)System.Windows.Application.Current.MainWindow).DisConnect();
            }
        }

        /*------------------------------------------------------*/
        /* コマンド送信ボタン状態更新                           */
        /*------------------------------------------------------*/
        private void UpdateSndCmdBtn()
        {
            // Passed to the serial layer so it can force SndCmd_CanExecute and the other handlers
            // to be checked again.
            CommandManager.InvalidateRequerySuggested();
        }

        /*------------------------------------------------------*/
        /* サンプリングスタート                                 */
        /*------------------------------------------------------*/
        private void Run()
        {
            Trace.WriteLine("Run");
            // GetBaseCh receives the same floatSps array that GetExtraInfoSPSExec was just given,
            // and the offset and start time are set before the first redraw below.
            appData.Clear();
            serialCom.GetExtraInfoSPSExec(appData.floatSps);
            applicationCtrl.GetBaseCh(appData.floatSps);
            appData.UpdateOffset();
            appData.StartUtc = DateTime.UtcNow;
            // The Run source takes availability from State.CanAPPCh. The dump list is emptied so
            // BtnDump_Checked rebuilds it from the newly enabled channels.
            this.ApplicationParamSet.UpdateDispCH(State.DispStateApp.Run);
            this.ApplicationParamSet.UpdateX();
            if (dlgDump != null) dlgDump.cmbADCNo.Items.Clear();
            UpdateSample();

            // The serial layer receives StopAction, FullAction and UpdateSndCmdBtn as callbacks,
            // and only then does the button switch to Stop.
            serialCom.ApplicationRunExec(StopAction, FullAction, UpdateSndCmdBtn);

            btnRunStop.Content = "Stop";
        }

        /*------------------------------------------------------*/
        /* サンプリングストップ                                 */
        /*------------------------------------------------------*/
        private void Stop()
        {
            Trace.WriteLine("Stop");
            // Only requests the stop; StopAction, not this method, changes RunApp and the button
            // label.
            appData.StopUtc = DateTime.UtcNow;
            serialCom.ApplicationStopExec();
        }

        /*========================================================*/
        /* イベント処理                                           */
        /*========================================================*/

        /*------------------------------------------------------*/
        /* サンプリング                                         */
        /*------------------------------------------------------*/
        public static RoutedCommand RunStopCommand = new RoutedCommand();
 
        /*------------------------------------------------------*/
        /* サンプリング開始/終了                                */
        /*------------------------------------------------------*/
        public void RunStop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // RunApp decides the toggle: Stop starts a run, and any other state requests a stop;
            // TransmissionError never gets here because RunStop_CanExecute blocks it.
            if (State.RunApp == State.RunState.Stop)
            {
                Run();
            }
            else
            {
                Stop();
            }
        }

        /*------------------------------------------------------*/
        /* サンプリング開始/終了可能                            */
        /*------------------------------------------------------*/
        public void RunStop_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs a connection and State.CanAPP, and stays disabled while RunApp is
            // TransmissionError.
            e.CanExecute = State.Connect  && State.CanAPP && !(State.RunApp == State.RunState.TransmissionError);
        }

        /*------------------------------------------------------*/
        /* ファイルを開く                                       */
        /*------------------------------------------------------*/
        public static RoutedCommand OpenCommand = new RoutedCommand();

        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {

            // The dialog opens on the last file name stored in appParam.
            var dialog = new OpenFileDialog
            {
                Title = "Open Application Data file",
                Filter = "dat file|*.mea|All Files|*.*",
                FileName = appParam.ApplicationFileName
            };

            if (dialog.ShowDialog() == true)
            {
                // The chosen name is stored before loading, so it is kept even if the load fails.
                appParam.ApplicationFileName = dialog.FileName;
                DoOpen();

            }
        }

        private async void DoOpen()
        {
            var popup = new UserPopup("Now Loading....");
            try
            {
                popup.Show();
                g_MainWindow.IsEnabled = false;
                // The load runs on a thread-pool thread while the main window is disabled; the
                // finally block closes the popup and enables the window again whether the load
                // succeeds or throws.
                await Task.Run(() =>
                    appData.Load(appParam.ApplicationFileName)
                );
            }
            catch (Exception e)
            {
                Trace.Write(e.Message);
                MessageBox.Show("File Open Error", "Error", MessageBoxButton.OK);
                // On failure the display is left unchanged, because the channel and view updates
                // below run only after a successful load.
                return;
            }
            finally
            {
                popup.Close();
                g_MainWindow.IsEnabled = true;
            }

            // The base channel is chosen from appData.floatSps as it stands after the load.
            applicationCtrl.GetBaseCh(appData.floatSps);

            // The FileOpen source takes availability from State.App_Ch_checked and checks every
            // available channel.
            this.ApplicationParamSet.UpdateDispCH(State.DispStateApp.FileOpen);
            this.ApplicationParamSet.UpdateX();
            if (dlgDump != null) dlgDump.cmbADCNo.Items.Clear();
            UpdateApplication();
        }

        /*------------------------------------------------------*/
        /* ファイルを開く 可能                                  */
        /*------------------------------------------------------*/
        private void Open_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !(State.RunApp == State.RunState.Run);
        }

        /*------------------------------------------------------*/
        /* ファイルを保存                                       */
        /*------------------------------------------------------*/
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {

            var dialog = new SaveFileDialog
            {
                Title = "Save Application Data file",
                Filter = "dat file|*.mea|All Files|*.*",
                FileName = appParam.ApplicationFileName
            };

            if (dialog.ShowDialog() == true)
            {
                // As with Open, the name is remembered even if saving throws.
                appParam.ApplicationFileName = dialog.FileName;
                try
                {
                    appData.Save(appParam.ApplicationFileName);
                }
                catch (Exception ex)
                {
                    Trace.Write(ex.Message);
                    MessageBox.Show("File Save Error", "Error", MessageBoxButton.OK);
                }
           }
        }

        /*------------------------------------------------------*/
        /* ファイルを保存                                       */
        /*------------------------------------------------------*/
        public static RoutedCommand SaveCommand = new RoutedCommand();

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The Save command reuses the button handler.
            BtnSave_Click(sender, e);
        }

        /*------------------------------------------------------*/
        /* ファイルを保存 可能                                  */
        /*------------------------------------------------------*/
        private void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !(State.RunApp == State.RunState.Run);
        }

        /*------------------------------------------------------*/
        /* ダンプ(チェックON)                                　*/
        /*------------------------------------------------------*/
        private void BtnDump_Checked(object sender, RoutedEventArgs e)
        {
            if (dlgDump == null)
            {
                dlgDump = new ApplicationDump();
                dlgDump.Owner = g_MainWindow;
            }

            // What carries over is the channel number, not the list position. Each item's
            // DataContext holds its channel, so the earlier selection can be found again after the
            // list is rebuilt.
            int idx = dlgDump.cmbADCNo.SelectedIndex;
            int baseChNo = -1;
            if (idx >= 0)
            {
                dlgDump.cmbADCNo.Items.GetItemAt(idx);
                baseChNo = int.Parse(((ComboBoxItem)dlgDump.cmbADCNo.Items[idx]).DataContext.ToString());
            }
            dlgDump.cmbADCNo.Items.Clear();
            int newIdx = 0;
            // Only channels whose check box is enabled are listed, and the previous channel is
            // reselected, or the first listed one if nothing was selected. For example, with ch7
            // selected before and channels 0, 3 and 7 enabled, items ch0, ch3 and ch7 are added
            // and index 2 is selected.
            for (int i = 0; i < 12; i++)
            {
                if (this.ApplicationParamSet.chkCh[i].IsEnabled)
                {
                    System.Windows.Controls.ComboBoxItem item = new ComboBoxItem();
                    item.Content = string.Format("ch{0}", i.ToString());
                    item.DataContext = i;
                    dlgDump.cmbADCNo.Items.Add(item);
                    if (baseChNo == -1 || baseChNo == i)
                    {
                        baseChNo = i;
                        idx = newIdx;
                        dlgDump.cmbADCNo.SelectedIndex = idx;
                    }
                    newIdx++;
                }
            }
            idx = dlgDump.cmbADCNo.SelectedIndex;

            // If the previous channel is no longer enabled, nothing is selected and the first item
            // is taken; with no enabled channels at all, the toggle is cleared and the dump is not
            // shown.
            if (idx < 0)
            {
                if (dlgDump.cmbADCNo.Items.Count > 0)
                {
                    idx = 0;
                    dlgDump.cmbADCNo.SelectedIndex = idx;
                    dlgDump.cmbADCNo.Items.GetItemAt(idx);
                    baseChNo = int.Parse(((ComboBoxItem)dlgDump.cmbADCNo.Items[idx]).DataContext.ToString());
                }
                else
                {
                    btnDump.IsChecked = false;
                    return;
                }
            }

            int chNo = baseChNo;
            // Channel n sits in group n / 6 at slot n % 6; for example, ch11 gives
            // Channel[1].sampleCount[5].
            applicationCtrl.DataCnt = appData.Channel[chNo / 6].sampleCount[chNo % 6];

            dlgDump.UpdateScroll();
            // The dump opens at the chosen channel's first displayed index.
            dlgDump.UpdateData((uint)applicationCtrl.DispMinIdx[chNo]);

            dlgDump.Show();
            if (dlgDump.WindowState == WindowState.Minimized) dlgDump.WindowState = WindowState.Normal;
            // Tab switching stays disabled until the dump is unchecked.
            g_MainWindow.TabControlChgEnable(false);
        }

        /*------------------------------------------------------*/
        /* ダンプ(チェックOFF)                               　 */
        /*------------------------------------------------------*/
        private void BtnDump_Unchecked(object sender, RoutedEventArgs e)
        {
            dlgDump.Hide();
            g_MainWindow.TabControlChgEnable(true);
        }

        /*------------------------------------------------------*/
        /* ダンプ                                        　　 */
        /*------------------------------------------------------*/
        public static RoutedCommand DumpCommand = new RoutedCommand();

        private void Dump_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The toggle button's current state decides whether the command shows or hides the
            // dump.
            if (btnDump.IsChecked == true)
            {
                BtnDump_Checked(sender, e);
            }
            else
            {
                BtnDump_Unchecked(sender, e);
            }
        }

        /*------------------------------------------------------*/
        /* ダンプ 可能                                        　*/
        /*------------------------------------------------------*/
        private void Dump_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !(State.RunApp == State.RunState.Run);
        }


        /*------------------------------------------------------*/
        /* タブ選択時処理                                       */
        /*------------------------------------------------------*/
        public void ApplicationTabSelected()
        {
            this.ApplicationParamSet.UpdateCtrl();
            UpdateApplication();
        }

        public void UpdateApplication()
        {
            // Count and time come from the base channel only. DataTime is the time in milliseconds
            // from the first sample to the last: 101 samples at 250 SPS give ceil(100 * 1000 /
            // 250) = 400. If BaseSPS is not positive, the previous DataTime is kept.
            applicationCtrl.DataCnt = appData.Channel[applicationCtrl.BaseCH / 6].sampleCount[applicationCtrl.BaseCH % 6];
            if (applicationCtrl.BaseSPS > 0)
            {
                applicationCtrl.DataTime = (int)Math.Ceiling((applicationCtrl.DataCnt - 1.0f) * 1000.0f / applicationCtrl.BaseSPS);
            }

            this.ApplicationView.UpdateScroll();
            this.ApplicationParamSet.UpdateCounter();
            this.ApplicationParamSet.UpdateSampleTop();
            applicationCtrl.UpdateDispIdx();
            this.ApplicationView.DrawBackground();
            this.ApplicationView.DrawApplication();

        }

        /*========================================================*/
        /* グラフ表示                                             */
        /*========================================================*/
        /*------------------------------------------------------*/
        /* 大きさが変わった時のイベント                          */
        /*------------------------------------------------------*/
        private void ApplicationTab_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Any resize triggers a full recount and redraw.
            UpdateApplication();
        }

        private void UpdateView(Object sender, EventArgs e)
        {
            // Refreshes only the scroll state, with no recount or redraw.
            this.ApplicationView.UpdateScroll();
        }

        /// <summary>
        /// Set while a refresh is pending for the current idle period; volatile makes each read see
        /// the latest write instead of a cached value.
        /// </summary>
        public volatile bool ApplicationUpdating = false;
        public void UpdateSample()
        {
            // The first call redraws at once and queues a reset at ApplicationIdle priority. Calls
            // that arrive before the dispatcher goes idle return here, so a burst of channel
            // updates costs one redraw.
            if (ApplicationUpdating)
            {
                return;
            }
            ApplicationUpdating = true;
            this.Dispatcher.BeginInvoke(new Action(() => ApplicationUpdating = false),
                       System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            UpdateApplication();
        }
    }
}
