/*
 * Edits the histogram's X range, bin count and displayed channel. Three NumberBox validators clamp
 * user input, write accepted values into the shared AppParam, call histograms.Reload only when a
 * value actually changes, and ask the linked HistogramTab to redraw. The ADC combo box maps each
 * item's DataContext, parsed as an int channel index, to histograms.activeChannel.
 * UpdateCH_DropDownList rebuilds the list from State.CanDSADCh_Waveform and keeps the old channel
 * when it is still listed.
 */
using System.Windows.Controls;

namespace BELNONIA
{
    public partial class HistogramParamSet : System.Windows.Controls.UserControl
    {
        Histograms histograms;
        SampleData sampleData;
        AppParam appParam;
        MainWindow g_MainWindow;
        /// <summary>
        /// Assigned by HistogramTab's constructor after this control exists, so it is null until
        /// then and every redraw call goes through ?. to allow for that.
        /// </summary>
        public HistogramTab histogramTab;

        public HistogramParamSet()
        {
            InitializeComponent();

            sampleData = ((App)App.Current).sampleData;
            histograms = ((App)App.Current).histograms;
            appParam = ((App)App.Current).appParam;
            g_MainWindow = (MainWindow)App.Current.MainWindow;

            NumXmax.NumberInt = appParam.Histogram_X_MAX;
            NumXmin.NumberInt = appParam.Histogram_X_MIN;
            NumXBins.NumberUint = appParam.Histogram_X_Bins;
            NumXmax.CheckFunc = XMax_Check;
            NumXmin.CheckFunc = XMin_Check;
            NumXBins.CheckFunc = XBins_Check;

            // Selects the XAML item whose DataContext parses to the active channel; if no item
            // matches, the combo box keeps the selection it got from XAML.
            for (int i = 0; i < cmbADCNo.Items.Count; i++)
            {
                int ch = int.Parse(((System.Windows.Controls.ComboBoxItem)cmbADCNo.Items[i]).DataContext.ToString());

                if (ch == histograms.activeChannel)
                {
                    cmbADCNo.SelectedIndex = i;
                }
            }
        }

        /// <summary>
        /// Accepts a new maximum only if it is strictly above the stored minimum, otherwise puts
        /// the stored maximum back in the box. With min 0 and max 1000, typing -5 shows 1000 again,
        /// while 20000000 is clamped to 16777215 and stored. Returns true in every case.
        /// </summary>
        bool XMax_Check(NumberBox numberBox)
        {
            int val = numberBox.NumberInt;
            if (val <= -8388608) val = -8388608;
            if (16777215 < val) val = 16777215;

            if (appParam.Histogram_X_MIN < val)
            {
                if (appParam.Histogram_X_MAX != val)
                {
                    appParam.Histogram_X_MAX = val;
                    histograms.Reload();
                    numberBox.NumberInt = val;
                }
            }
            else
            {
                numberBox.NumberInt = appParam.Histogram_X_MAX;
            }

            histogramTab?.UpdateHistogram();
            return true;
        }

        /// <summary>
        /// Mirror of XMax_Check: the new minimum must stay strictly below the stored maximum, so
        /// min &lt; max still holds after either edit.
        /// </summary>
        bool XMin_Check(NumberBox numberBox)
        {
            int val = numberBox.NumberInt;
            if (val <= -8388608) val = -8388608;
            if (16777215 < val) val = 16777215;

            if (val < appParam.Histogram_X_MAX)
            {
                if (appParam.Histogram_X_MIN != val)
                {
                    appParam.Histogram_X_MIN = val;
                    histograms.Reload();
                    numberBox.NumberInt = val;
                }
            }
            else
            {
                numberBox.NumberInt = appParam.Histogram_X_MIN;
            }

            histogramTab?.UpdateHistogram();
            return true;
        }

        bool XBins_Check(NumberBox numberBox)
        {
            uint val = numberBox.NumberUint;
            // For a uint this test only catches 0, so the bin count always lands in 1..2048; for
            // example 5000 becomes 2048.
            if (val <= 0) val = 1;
            if (2048 < val) val = 2048;

            if (appParam.Histogram_X_Bins != val)
            {
                appParam.Histogram_X_Bins = val;
                histograms.Reload();
                numberBox.NumberUint = val;
            }

            histogramTab?.UpdateHistogram();
            return true;
        }

        private void CmbADCNo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If SelectionChanged fires during InitializeComponent, g_MainWindow has not been
            // assigned yet, so such early events are ignored.
            if (g_MainWindow == null) return;

            if (g_MainWindow.InitializeComplete)
            {
                int i = cmbADCNo.SelectedIndex;
                // SelectedIndex is -1 while Items.Clear in UpdateCH_DropDownList empties the list,
                // and then there is no channel to read.
                if (i < 0) return;

                int ch = int.Parse(((System.Windows.Controls.ComboBoxItem)cmbADCNo.Items[i]).DataContext.ToString());

                histograms.activeChannel = ch;
                histograms.Reload();

                histogramTab?.UpdateHistogram();
            }
        }
        /// <summary>
        /// Rebuilds the list with one item for each channel 0..11 flagged in
        /// State.CanDSADCh_Waveform, labelled DSAD(ch/6).ch(ch%6); channel 7 becomes DSAD1.ch1. The
        /// old channel stays selected if it is still listed, and with no earlier selection the
        /// first listed channel is chosen. Each SelectedIndex change raises SelectionChanged.
        /// </summary>
        public void UpdateCH_DropDownList()
        {
            int index = cmbADCNo.SelectedIndex;
            int ch = -1;

            if (index >= 0)
            {
                ch = int.Parse(((System.Windows.Controls.ComboBoxItem)cmbADCNo.Items[index]).DataContext.ToString());
            }

            int ch_tmp;
            int index_tmp = 0;

            cmbADCNo.Items.Clear();
            for (ch_tmp = 0; ch_tmp < 12; ch_tmp++)
            {
                if (State.CanDSADCh_Waveform[ch_tmp])
                {
                    System.Windows.Controls.ComboBoxItem cmbItem = new System.Windows.Controls.ComboBoxItem();
                    cmbItem.Content = string.Format("DSAD{0}.ch{1}", (ch_tmp / 6).ToString(), (ch_tmp % 6).ToString());
                    cmbItem.DataContext = ch_tmp;
                    cmbADCNo.Items.Add(cmbItem);

                    // ch == -1 can match only the first listed item, because ch is set to that
                    // item's channel right here.
                    if (ch == -1 || ch == ch_tmp)
                    {
                        ch = ch_tmp;
                        index = index_tmp;
                        cmbADCNo.SelectedIndex = index;
                    }
                    index_tmp++;
                }
            }

            index = cmbADCNo.SelectedIndex;

            // Reached when the old channel was not listed again: falls back to the first item if
            // there is one, and leaves nothing selected when the list is empty.
            if (index < 0)
            {
                if (cmbADCNo.Items.Count > 0)
                {
                    index = 0;
                    cmbADCNo.SelectedIndex = index;
                    ch = int.Parse(((System.Windows.Controls.ComboBoxItem)cmbADCNo.Items[index]).DataContext.ToString());
                }
            }
        }
    }
}
