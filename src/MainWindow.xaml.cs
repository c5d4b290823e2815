/*
 * Takes the shared parameter, serial, sample, register and histogram objects from the App
 * instance, restores the saved window geometry, and optionally adds an Application menu item and
 * tab. Routed commands drive tab switching, connect and disconnect, calibration, configuration and
 * the about box, and their CanExecute handlers read the global State flags. Connect shows a popup,
 * disables the window and passes ConnectEnd to serialCom.ConnectExec. ConnectEnd re-enables the
 * window and, on success, clears stored data and refreshes every tab. Closing the window writes
 * the geometry back into appParam and saves it.
 */
using System;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using BELNONIA.Properties;

namespace BELNONIA
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared routed commands; the Application menu item built in the constructor reuses
        /// TabChangeCommand with the parameter "4".
        /// </summary>
        public static RoutedCommand TabChangeCommand = new RoutedCommand();
        public static RoutedCommand ConnectCommand = new RoutedCommand();
        public static RoutedCommand CalibrationCommand = new RoutedCommand();
        public static RoutedCommand ConfigureCommand = new RoutedCommand();
        public static RoutedCommand AboutCommand = new RoutedCommand();
        /// <summary>
        /// Set to true right after InitializeComponent returns, before the shared objects below are
        /// assigned.
        /// </summary>
        public bool InitializeComplete = false;
        private AppParam appParam;
        private SerialCom serialCom;
        public SampleData sampleData;
        public AppData appData;
        private RegParam regParam;
        private Rx23reg rx23Reg;

        /// <summary>
        /// Index stored after each selection change that originates from tabControl itself.
        /// </summary>
        private int LastTabSelected;
        private Task comTask;
        private UserPopup connectingPopup;
        private Histograms histograms;
        public MenuItem m_Application;
        public ApplicationTab applicationTab;

        
        public MainWindow()
        {
            InitializeComponent();
            InitializeComplete = true;
            // Checks the WaveForm menu item to match tab index 0 as handled in Update_tab.
            this.m_WaveForm.IsChecked = true;

            // Reuses the instances held by the App object instead of creating new ones; the debug
            // log is set up before anything else here uses appParam.
            appParam = ((App)Application.Current).appParam;
            appParam.InitDebugLog();
            serialCom = ((App)Application.Current).serialCom;
            sampleData = ((App)Application.Current).sampleData;
            appData = ((App)Application.Current).appData;
            regParam = ((App)Application.Current).regParam;
            rx23Reg = ((App)Application.Current).rx23Reg;
            histograms = ((App)Application.Current).histograms;

            this.Width = appParam.Width;
            this.Height = appParam.Height;
            this.Top = appParam.Top;
            this.Left = appParam.Left;
            // Maximizing is applied after the size and position are set, so the normal bounds
            // still come from the saved values.
            if (appParam.FullScreen)
            {
                this.WindowState = WindowState.Maximized;
            }

            // TabChange_Executed parses the parameter "4" into tabControl.SelectedIndex, so this
            // tab must be appended after the tabs at indices 0 to 3 that Update_tab handles.
            if (appParam.Application_Enable)
            {
                m_Application = new MenuItem
                {
                    Header = "Application",
                    Command = TabChangeCommand,
                    CommandParameter = "4"
                };
                menuDisplay.Items.Add(m_Application);

                applicationTab = new ApplicationTab();
                TabItem applicationTabItem = new TabItem { Header = m_Application.Header, Content = applicationTab };
                tabControl.Items.Add(applicationTabItem);
                State.DispApp = State.DispStateApp.None;
            }

            waveFormTab.WaveView.InitCheckBox();
        }

        /// <summary>
        /// Unchecks every view menu item, then checks the one for the current SelectedIndex and
        /// refreshes that tab. An index outside 0 to 4 leaves all items unchecked. m_Application
        /// and applicationTab exist only when Application_Enable was set, hence the null checks.
        /// </summary>
        private void Update_tab()
        {
            this.m_WaveForm.IsChecked = false;
            this.m_Histogram.IsChecked = false;
            this.m_Registers.IsChecked = false;
            this.m_SINC4.IsChecked = false;
            if (m_Application != null)
            {
                this.m_Application.IsChecked = false;
            }

            switch (tabControl.SelectedIndex)
            {
                case 0: // WaveForm
                    this.m_WaveForm.IsChecked = true;
                    waveFormTab.WaveFormTabSelected();
                    break;
                case 1: // Histogram
                    this.m_Histogram.IsChecked = true;
                    histogramTab.HistogramParamSet.UpdateCH_DropDownList();
                    histograms.Reload();
                    histogramTab.UpdateHistogram();
                    break;
                case 2: // Registers
                    this.m_Registers.IsChecked = true;
                    break;
                case 3: // SINC4
                    this.m_SINC4.IsChecked = true;
                    sinc4tab.Sinc4TabSelected();
                    break;
                case 4: // Application
                    if (m_Application != null)
                    {
                        this.m_Application.IsChecked = true;
                    }
                    if (applicationTab != null)
                    {
                        applicationTab.ApplicationTabSelected();
                    }
                    break;
            }
        }

        private void TabChange_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Int32.Parse throws if the parameter is not numeric. A change of SelectedIndex also
            // raises SelectionChanged, which runs Update_tab as well; the explicit call covers the
            // case where the index did not change.
            tabControl.SelectedIndex = Int32.Parse(e.Parameter.ToString());
            Update_tab();
        }
        private void TabChange_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // TabControlChgEnable turns off the tab control, and with it this command.
            e.CanExecute = tabControl.IsEnabled;
        }

        private void TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors nested inside the tabs, such as combo
            // boxes, so events from any other source are ignored.
            if ((e.OriginalSource as FrameworkElement).Name != "tabControl")
            {
                return;
            }
            Update_tab();
            LastTabSelected = tabControl.SelectedIndex;
        }

        public void TabControlChgEnable(bool enable)
        {
            tabControl.IsEnabled = enable;
        }

        
        /// <summary>
        /// Completion step for a connection attempt, passed to ConnectExec and also called directly
        /// with false when the port fails to open; it always returns 0. The command value group is
        /// shown only when both State.CanAPP and State.CanSndCmd are set.
        /// </summary>
        private int ConnectEnd(bool f)
        {
            Visibility vs = Visibility.Hidden;
            if (State.CanAPP && State.CanSndCmd)
            {
                vs = Visibility.Visible;
            }
            if (applicationTab != null)
            {
                applicationTab.ApplicationParamSet.CommandValueGroup.Visibility = vs;
            }
            sinc4tab.UpdateOperationBtn();
            if (connectingPopup != null) { connectingPopup.Close(); }
            this.IsEnabled = true;

            if (f)
            {
                btnConnect.IsChecked = true;
                btnConnect.Content = "Disconnect";
                ConnectMenu.Header = btnConnect.Content;
                sampleData.Clear();
                if (appData != null)
                {
                    appData.Clear();
                }
                sampleData.UpdateSPS();

                rx23Reg.DSAD0and1_GCRmOFCRm_AllUncheck();

                // Applies regParam to the register object before the register view is refreshed,
                // so the view shows the newly applied values.
                rx23Reg.SetParam(regParam);
                regtab.RegV.Param2View(); regtab.RegV.UpdateView();

                sinc4tab.Sinc4TabSelected();

                // The constructor sets m_Application and applicationTab together, so testing one
                // covers both.
                if (m_Application != null)
                {
                    applicationTab.ApplicationParamSet.UpdateX();
                    applicationTab.UpdateApplication();
                    applicationTab.ApplicationParamSet.UpdateDispCH(State.DispStateApp.Connect);
                    if (applicationTab.dlgDump != null)
                    {
                        applicationTab.dlgDump.cmbADCNo.Items.Clear();
                    }
                }

                waveFormTab.WaveParamSet.UpdateCounter();
                waveFormTab.UpdateChkCHCtrl();
                histogramTab.HistogramParamSet.UpdateCH_DropDownList();
                regParam.UpdateVRef();

                waveFormTab.UpdateWaveForm();
                waveFormTab.btnRunStop.Content = "Run";
                histograms.Reload();
                histogramTab.UpdateHistogram();
                State.ChkUpdate_flag = true;
                State.DispApp = State.DispStateApp.None;
            }
            else
            {
                // Serial port is closed on this path too, including when Open itself failed.
                MessageBox.Show("Failed to connect");
                ConnectMenu.IsEnabled = true;
                btnConnect.IsChecked = false;
                serialCom.Close();
            }
            // State flags changed outside WPF's knowledge, so CanExecute is re-queried to refresh
            // the enabled state of the buttons and menus.
            CommandManager.InvalidateRequerySuggested();
            return 0;
        }

        /// <summary>
        /// Both paths end in ConnectEnd, which closes the popup and re-enables the window. If Open
        /// fails, ConnectEnd(false) runs synchronously.
        /// </summary>
        public void Connect()
        {
            connectingPopup = new UserPopup("Connecting...\nWait for a moment");
            connectingPopup.Show();
            this.IsEnabled = false;
            if (serialCom.Open())
            {
                comTask = serialCom.ConnectExec(ConnectEnd);
            }
            else
            {
                ConnectEnd(false);
            }
        }

        /// <summary>
        /// Unlike ConnectEnd, this does not call InvalidateRequerySuggested.
        /// </summary>
        public void DisConnect()
        {
            if (applicationTab != null)
            {
                applicationTab.ApplicationParamSet.CommandValueGroup.Visibility = Visibility.Hidden;
            }
            sinc4tab.UpdateOperationBtn();
            serialCom.Close();
            btnConnect.Content = "Connect";
            ConnectMenu.Header = btnConnect.Content;
            btnConnect.IsChecked = false;
            regtab.RegV.UpdateView();
            regtab.RegVal.UpdateTemps();
            waveFormTab.UpdateWaveForm();
        }

        private void Connect_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Toggles the connection based on State.Connect.
            if (!State.Connect)
            {
                Connect();
                return;
            }
            DisConnect();
        }
        private void Connect_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Both run states must be Stop or TransmissionError; for example, Run = Stop with
            // RunApp running gives false.
            e.CanExecute = (((State.Run == State.RunState.Stop) || (State.Run == State.RunState.TransmissionError)) &&
                          ((State.RunApp == State.RunState.Stop) || (State.RunApp == State.RunState.TransmissionError)));
        }

        
        private void Configure_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ConnectSetting connectSetting = new ConnectSetting();
            connectSetting.Owner = this;
            connectSetting.ShowDialog();
        }
        private void Configure_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Connection settings can be changed only while disconnected.
            e.CanExecute = !(State.Connect);
        }

        private void Calibration_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Calibration calibration = new Calibration();
            calibration.Owner=this;
            // Any exception thrown during the dialog is traced and reported as a calibration
            // failure, and the dialog is closed.
            try
            {
                calibration.ShowDialog();
            }catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                MessageBox.Show("Calibration Fail", "Error", MessageBoxButton.OK);
                calibration.Close();
            }
        }
        private void Calibration_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Requires a live connection, both run states at Stop, and State.CanWrite.
            e.CanExecute = ((State.Connect) && (State.Run == State.RunState.Stop) && (State.CanWrite) && (State.RunApp == State.RunState.Stop));
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Casting to int truncates, so a width of 1024.6 is saved as 1024.
            appParam.Height = (int)this.Height;
            appParam.Width = (int)this.Width;
            appParam.Top = (int)this.Top;
            appParam.Left = (int)this.Left;
            appParam.FullScreen = (this.WindowState == WindowState.Maximized) ? true : false;
            appParam.Save();
        }
        private void Close_Executed(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void About_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AboutBox aboutBox = new AboutBox();
            // The owner comes from Application.Current.MainWindow rather than this.
            Window mainWindow = Application.Current.MainWindow;
            aboutBox.Owner = mainWindow;
            aboutBox.ShowDialog();
        }

    }
}
