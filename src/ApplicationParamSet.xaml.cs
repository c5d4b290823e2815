/*
 * Holds the sampling settings panel: twelve channel check boxes and number boxes for the X start,
 * X width, Y limits and a command value, all backed by objects taken from the App instance.
 * Entering a value runs that box's CheckFunc, which writes appParam and then asks the main
 * window's applicationTab to recount and redraw. The channel boxes start disabled. UpdateDispCH
 * enables and checks them from State flags and records the new display state, and toggling a box
 * by hand redraws the plot. Commands are sent through serialCom, gated by State.SndCmd.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


namespace BELNONIA
{
    /// <summary>
    /// ApplicationParamSet.xaml の相互作用ロジック
    /// </summary>
    public partial class ApplicationParamSet : UserControl
    {
        AppParam appParam;
        Rx23reg rx23Reg;
        MainWindow g_MainWindow;
        ApplicationCtrl applicationCtrl;
        AppData appData;

        public CheckBox[] chkCh = new CheckBox[12];
        public SerialCom serialCom;
        
        public ApplicationParamSet()
        {
            InitializeComponent();

            // These are the same objects ApplicationTab reads from App, so values written here are
            // the ones it uses when it recomputes and draws.
            appParam = ((App)Application.Current).appParam;
            rx23Reg = ((App)Application.Current).rx23Reg;
            g_MainWindow = (MainWindow)Application.Current.MainWindow;
            applicationCtrl = ((App)Application.Current).applicationCtrl;
            appData = ((App)Application.Current).appData;
            serialCom = ((App)Application.Current).serialCom;

            // Clears the sample count, the elapsed time and the first display index range before
            // any data is shown; ApplicationTab.UpdateApplication later recomputes the count and
            // the time.
            applicationCtrl.DataCnt = 0;
            applicationCtrl.DataTime = 0;
            applicationCtrl.DispMinIdx[0] = 0;
            applicationCtrl.DispMaxIdx[0] = 0;

            InitCheckBox();

            // Each NumberBox calls its CheckFunc with itself, and the handlers below read
            // NumberInt or NumberFloat from that argument.
            txtSampleTop.CheckFunc = TxtSampleTopCheck;
            txtSampleWidth.CheckFunc = TxtSampleWidthCheck;
            txtYAxisSMax.CheckFunc = TxtYAxisSMaxCheck;
            txtYAxisSMin.CheckFunc = TxtYAxisSMinCheck;
            txtCommandValue.CheckFunc = TxtCommandValueCheck;
        }

        /*------------------------------------------------------*/
        /* CheckBox アレイ初期化                                */
        /*------------------------------------------------------*/
        public void InitCheckBox()
        {
            // Index i of chkCh is channel i, and UpdateDispCH, the counter text boxes and the dump
            // channel list all rely on this 0 to 11 order.
            int chNo = 0;

            chkCh[chNo++] = ApplicationParamSetCh0;
            chkCh[chNo++] = ApplicationParamSetCh1;
            chkCh[chNo++] = ApplicationParamSetCh2;
            chkCh[chNo++] = ApplicationParamSetCh3;
            chkCh[chNo++] = ApplicationParamSetCh4;
            chkCh[chNo++] = ApplicationParamSetCh5;
            chkCh[chNo++] = ApplicationParamSetCh6;
            chkCh[chNo++] = ApplicationParamSetCh7;
            chkCh[chNo++] = ApplicationParamSetCh8;
            chkCh[chNo++] = ApplicationParamSetCh9;
            chkCh[chNo++] = ApplicationParamSetCh10;
            chkCh[chNo++] = ApplicationParamSetCh11;

            for (chNo = 0; chNo < 12; chNo++)
            {
                // Removing before adding leaves exactly one subscription per event, even if
                // InitCheckBox runs more than once.
                chkCh[chNo].Checked -= new RoutedEventHandler(ChkCH_Changed);
                chkCh[chNo].Checked += new RoutedEventHandler(ChkCH_Changed);
                chkCh[chNo].Unchecked -= new RoutedEventHandler(ChkCH_Changed);
                chkCh[chNo].Unchecked += new RoutedEventHandler(ChkCH_Changed);
                // A box stays disabled until UpdateDispCH finds its channel available.
                chkCh[chNo].IsEnabled = false;
            }
        }

        /*------------------------------------------------------*/
        /* コントロールの表示を最新抜きに更新                   */
        /*------------------------------------------------------*/
        public void UpdateCtrl()
        {
            UpdateCounter();
            UpdateSampleTop();
            txtSampleWidth.Text = appParam.Application_X_Width.ToString();
            txtYAxisSMax.Text = appParam.Application_Y_MAX.ToString();
            txtYAxisSMin.Text = appParam.Application_Y_MIN.ToString();
        }

        /*------------------------------------------------------*/
        /* プロットしたサンプル数を更新                         */
        /*------------------------------------------------------*/
        public void UpdateCounter()
        {
            int i;

            // Channels 0 to 5 come from Channel[0] and channels 6 to 11 from Channel[1], each
            // indexed 0 to 5 within its group; for example, ch8 reads Channel[1].sampleCount[2].
            i = 0;
            txtCntCh0.Text = appData.Channel[0].sampleCount[i++].ToString();
            txtCntCh1.Text = appData.Channel[0].sampleCount[i++].ToString();
            txtCntCh2.Text = appData.Channel[0].sampleCount[i++].ToString();
            txtCntCh3.Text = appData.Channel[0].sampleCount[i++].ToString();
            txtCntCh4.Text = appData.Channel[0].sampleCount[i++].ToString();
            txtCntCh5.Text = appData.Channel[0].sampleCount[i++].ToString();
            i = 0;
            txtCntCh6.Text = appData.Channel[1].sampleCount[i++].ToString();
            txtCntCh7.Text = appData.Channel[1].sampleCount[i++].ToString();
            txtCntCh8.Text = appData.Channel[1].sampleCount[i++].ToString();
            txtCntCh9.Text = appData.Channel[1].sampleCount[i++].ToString();
            txtCntCh10.Text = appData.Channel[1].sampleCount[i++].ToString();
            txtCntCh11.Text = appData.Channel[1].sampleCount[i++].ToString();
        }

        /*========================================================*/
        /* イベント処理                                           */
        /*========================================================*/

        /*------------------------------------------------------*/
        /* コマンド値 入力ボックスのエンターキーチェック        */
        /*------------------------------------------------------*/
        private bool TxtCommandValueCheck(NumberBox numBox)
        {
            // Rewrites the box with the parsed float, so the text shows the value that
            // SndCmd_Executed will send.
            float num = numBox.NumberFloat;
            numBox.Text = num.ToString();

            return true;
        }

        /*------------------------------------------------------*/
        /* サンプル開始位置 入力ボックスのエンターキーチェック  */
        /*------------------------------------------------------*/
        private bool TxtSampleTopCheck(NumberBox numBox)
        {
            // The new top is stored as entered, and the tab then recomputes counts and redraws.
            appParam.Application_X_Top = numBox.NumberInt;
            UpdateApplication();

            return true;
        }

        /*------------------------------------------------------*/
        /* サンプル数 入力ボックスのエンターキーチェック        */
        /*------------------------------------------------------*/
        private bool TxtSampleWidthCheck(NumberBox numBox)
        {
            appParam.Application_X_Width = numBox.NumberInt;
            UpdateApplication();

            return true;
        }

        /*------------------------------------------------------*/
        /* Ｙ軸最小値 入力ボックスのエンターキーチェック        */
        /*------------------------------------------------------*/
        private bool TxtYAxisSMinCheck(NumberBox numBox)
        {
            // A new minimum is kept only if it does not exceed the current maximum. For example,
            // with a maximum of 10 an entry of 12 is dropped, and UpdateCtrl then rewrites the box
            // with the old minimum.
            if (numBox.NumberFloat <= appParam.Application_Y_MAX)
            {
                appParam.Application_Y_MIN = numBox.NumberFloat;
            }
            UpdateCtrl();
            UpdateApplication();

            return true;
        }

        /*------------------------------------------------------*/
        /* Ｙ軸最大値 入力ボックスのエンターキーチェック        */
        /*------------------------------------------------------*/
        private bool TxtYAxisSMaxCheck(NumberBox numBox)
        {
            // This mirrors the minimum check: a maximum below the current minimum is ignored, so
            // Y_MIN <= Y_MAX still holds after either edit.
            if (numBox.NumberFloat >= appParam.Application_Y_MIN)
            {
                appParam.Application_Y_MAX = numBox.NumberFloat;
            }
            UpdateCtrl();

            UpdateApplication();

            return true;
        }

        /*------------------------------------------------------*/
        /* アプリケーション更新                                 */
        /*------------------------------------------------------*/
        private void UpdateApplication()
        {
            // Hands off to ApplicationTab, which recomputes DataCnt and DataTime, refreshes the
            // counters and redraws.
            g_MainWindow.applicationTab.UpdateApplication();
        }

        /*------------------------------------------------------*/
        /* Ｘ軸開始位置 入力ボックスの更新                      */
        /*------------------------------------------------------*/
        public void UpdateSampleTop()
        {
            txtSampleTop.Text = appParam.Application_X_Top.ToString();
        }

        /*------------------------------------------------------*/
        /* サブパネルイベント                                 　*/
        /*------------------------------------------------------*/
        public static RoutedCommand SndCmdCommand = new RoutedCommand();

        /*------------------------------------------------------*/
        /* コマンド送信                                         */
        /*------------------------------------------------------*/
        public void SndCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Sends the parsed command value, and gives the serial layer ApplicationTab.StopAction
            // as a callback.
            serialCom.CommandValueExec(txtCommandValue.NumberFloat, g_MainWindow.applicationTab.StopAction);
        }

        /*------------------------------------------------------*/
        /* コマンド送信可能                                     */
        /*------------------------------------------------------*/
        public void SndCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is disabled while State.SndCmd is set; ApplicationTab.UpdateSndCmdBtn
            // forces WPF to ask again.
            e.CanExecute = !State.SndCmd;
        }

        /*------------------------------------------------------*/
        /* Xチャンネルグラフ表示切り替え処理                    */
        /*------------------------------------------------------*/
        private void ChkCH_Changed(object sender, EventArgs e)
        {
            // Every check or uncheck by the user triggers a full redraw; UpdateDispCH detaches
            // this handler while it sets boxes itself.
            g_MainWindow.applicationTab.ApplicationView.DrawApplication();
        }

        /*------------------------------------------------------*/
        /* サンプリング領域 ラベル等切り替え処理                */
        /*------------------------------------------------------*/
        public void UpdateX()
        {
            // With AppSpsFlag set, the X top and width fields are labelled as times in
            // milliseconds; otherwise they carry no unit.
            if (State.AppSpsFlag)
            {
                lblTop.Content = "Time Top";
                lblTopUnit.Content = "ms";
                lblWidth.Content = "Time Width";
                lblWidthUnit.Content = "ms";
            }
            else
            {
                lblTop.Content = "Top";
                lblTopUnit.Content = "";
                lblWidth.Content = "Width";
                lblWidthUnit.Content = "";
            }
        }

        /*------------------------------------------------------*/
        /* チャンネルグラフ選択データ更新                       */
        /*------------------------------------------------------*/
        public void UpdateDispCH(State.DispStateApp source)
        {
            bool bTmp;
            bool bDef;

            // Channels are checked by default when the previous display state was Init or
            // FileOpen, or when this call comes from Connect or FileOpen; a Run that follows an
            // earlier Run keeps the user's existing checks.
            if (State.DispApp == State.DispStateApp.Init ||
                State.DispApp == State.DispStateApp.FileOpen ||
                source == State.DispStateApp.Connect ||
                source == State.DispStateApp.FileOpen)
            {
                bDef = true;
            }
            else
            {
                bDef = false;
            }


            for (int i = 0; i < 12; i++)
            {
                // Run and Connect take availability from State.CanAPPCh, and any other source,
                // such as FileOpen, uses State.App_Ch_checked.
                if (source == State.DispStateApp.Run || source == State.DispStateApp.Connect)
                {
                    bTmp = State.CanAPPCh[i];
                }
                else
                {
                    bTmp = State.App_Ch_checked[i];
                }

                if (bTmp)
                {
                    chkCh[i].IsEnabled = true;
                    if (bDef)
                    {
                        // The handler is detached around this programmatic change, so setting many
                        // boxes does not redraw once per box.
                        chkCh[i].Checked -= new RoutedEventHandler(ChkCH_Changed);
                        chkCh[i].IsChecked = true;
                        chkCh[i].Checked += new RoutedEventHandler(ChkCH_Changed);
                    }
                }
                else
                {
                    // An unavailable channel is both disabled and unchecked, again without firing
                    // the redraw handler.
                    chkCh[i].IsEnabled = false;
                    chkCh[i].Unchecked -= new RoutedEventHandler(ChkCH_Changed);
                    chkCh[i].IsChecked = false;
                    chkCh[i].Unchecked += new RoutedEventHandler(ChkCH_Changed);
                }
            }

            // Stored last, so the next call tests this source as the previous state when it
            // decides bDef.
            State.DispApp = source;
        }
    }
}
