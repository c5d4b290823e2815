/*
 * Hosts the histogram view and its parameter panel, links the two through their public fields, and
 * routes every channel's UpdateAction to one throttled redraw of the active channel. Run/Stop is
 * handed to the waveform tab's handler, and the channel list is rebuilt afterwards when a run has
 * started. Dump opens a modal dialog only while stopped. UpdateHistogram is the redraw path used
 * here: the background first, which clears the canvas, then the bars.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace BELNONIA
{
    /// <summary>
    /// HistogramTab.xaml の相互作用ロジック
    /// </summary>
    public partial class HistogramTab : System.Windows.Controls.UserControl
    {
        AppParam appParam;
        SampleData sampleData;
        Histograms histograms;
        bool HistoUpdating = false;

        public static RoutedCommand RunStopCommand = new RoutedCommand();
        public static RoutedCommand DumpCommand = new RoutedCommand();

        public Rx23reg rx23Reg = ((App)App.Current).rx23Reg;

        public HistogramTab()
        {
            InitializeComponent();

            appParam = ((App)App.Current).appParam;

            this.SizeChanged += new SizeChangedEventHandler(this.HistogramTab_SizeChanged);

            sampleData = ((App)App.Current).sampleData;
            histograms = ((App)App.Current).histograms;

            // All twelve channels share one handler, which redraws the active channel whichever
            // channel raised it.
            histograms.Channel[0].UpdateAction = Update_ch;
            histograms.Channel[1].UpdateAction = Update_ch;
            histograms.Channel[2].UpdateAction = Update_ch;
            histograms.Channel[3].UpdateAction = Update_ch;
            histograms.Channel[4].UpdateAction = Update_ch;
            histograms.Channel[5].UpdateAction = Update_ch;
            histograms.Channel[6].UpdateAction = Update_ch;
            histograms.Channel[7].UpdateAction = Update_ch;
            histograms.Channel[8].UpdateAction = Update_ch;
            histograms.Channel[9].UpdateAction = Update_ch;
            histograms.Channel[10].UpdateAction = Update_ch;
            histograms.Channel[11].UpdateAction = Update_ch;

            HistogramView.histogramParamSet = HistogramParamSet;
            HistogramParamSet.histogramTab = this;
        }

        void DumpOpen()
        {
            if (histograms.activeChannel < 0) return;
            HistoDump wDump = new HistoDump(histograms);
            wDump.Owner = Application.Current.MainWindow;
            wDump.ShowDialog();
        }

        void Dump_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DumpOpen();
        }

        void Dump_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Dump is offered only while acquisition is not running.
            e.CanExecute = ((State.Run != State.RunState.Run));
        }

        void RunStop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).waveFormTab.RunStop_Executed(sender, e);
            // Checked after the waveform tab's handler has switched the run state, so the list is
            // rebuilt only when a run has just started.
            if (State.Run == State.RunState.Run)
            {
                HistogramParamSet.UpdateCH_DropDownList();
            }
        }

        void RunStop_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The button label is set here as a side effect each time WPF re-queries the command.
            if (State.Run == State.RunState.Run)
            {
                this.btnRunStop.Content = "Stop";
            }
            else
            {
                this.btnRunStop.Content = "Run";
            }

            // Enabled only when connected, CanDSAD is true, there is no transmission error and
            // CanAPP is false, and one DSAD unit at least qualifies. Unit 0 needs dsad0_mr_val !=
            // 16128 with bit 16 of afe_opcr_val set; unit 1 needs dsad1_mr_val != 16128 with bit
            // 32 set.
            e.CanExecute = (true)
            && (State.Connect == true)
            && (State.CanDSAD == true)
            && (State.Run != State.RunState.TransmissionError)
            && (State.CanAPP == false)
            && ((rx23Reg.dsad0_mr_val != 16128) && ((rx23Reg.afe_opcr_val & 16) == 16)
             || (rx23Reg.dsad1_mr_val != 16128) && ((rx23Reg.afe_opcr_val & 32) == 32))
            ;

        }

        public void UpdateHistogram()
        {
            HistogramView.DrawBackground();
            HistogramView.DrawHistogram();
        }

        void HistogramTab_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The scale grid margins depend on the canvas size, so they are recomputed before the
            // redraw.
            HistogramView.InitScaleGridX();
            HistogramView.InitScaleGridY();
            UpdateHistogram();
        }

        private void Update_ch()
        {
            UpdateCh(histograms.activeChannel);
        }

        private void UpdateCh(int ch)
        {
            if (histograms.activeChannel != ch) return;
            // After one redraw, further requests are dropped until the dispatcher reaches
            // ApplicationIdle priority and runs the queued reset, so a burst of updates costs one
            // redraw per idle cycle.
            if (HistoUpdating) return;

            HistoUpdating = true;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                HistoUpdating = false;
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            UpdateHistogram();
        }
    }

}
