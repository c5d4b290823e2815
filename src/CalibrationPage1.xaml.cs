/*
 * First wizard page. It picks the channel to calibrate and the first reference voltage, writing
 * both straight into appParam. Next is enabled only when rx23Reg reports that channel as enabled.
 */
using System.Windows;
using System.Windows.Controls;

namespace BELNONIA
{
    /// <summary>
    /// Calibration1.xaml の相互作用ロジック
    /// </summary>
    public partial class CalibrationPage1 : Page
    {

        Calibration Calib;

        public CalibrationPage1(Calibration calibration)
        {
            Calib = calibration;
            InitializeComponent();
            InitDsadCombo();
            RefV1.Text = Calib.appParam.CalibrationRefVoltage1.ToString();
            RefV1.CheckFunc = RefV1Check;
        }

        /// <summary>
        /// Lists those of the 12 channels whose State flag is set, labelled DSADn.chm, with each
        /// item holding its channel number. The first listed item is selected unless the saved
        /// CalibrationChannel is listed. For example, listed channels 1 and 7 with saved channel 7
        /// select index 1. With nothing listed, the index stays -1.
        /// </summary>
        void InitDsadCombo()
        {
            int exist_idx = -1;
            int combo_max_idx = 0;
            uint max_num = 12;
            
            for (uint i = 0; i < max_num; i++)
            {
                if (State.CanDSADCh_Waveform_conect[i])
                {
                    ComboBoxItem combo = new ComboBoxItem();
                    combo.Content = string.Format("DSAD{0}.ch{1}", (i / 6).ToString(), (i % 6).ToString());
                    combo.DataContext = i;
                    DsadCombo.Items.Add(combo);
                    if (i == Calib.appParam.CalibrationChannel || exist_idx == -1)
                        exist_idx = combo_max_idx;
                    combo_max_idx++;
                }
            }

            DsadCombo.SelectedIndex = exist_idx;
        }

        bool IsNextOk()
        {
            if (Calib.rx23Reg.IsEnableCh(Calib.appParam.CalibrationChannel) == true)
                return true;
            else
                return false;
        }

        public void UpdatePage()
        {
            Calib.Nextbutton.IsEnabled = IsNextOk();
        }

        /// <summary>
        /// Stores the chosen item's channel number in appParam and rechecks Next. An index of -1,
        /// meaning no selection, is ignored.
        /// </summary>
        private void DsadCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = (ComboBox)sender;

            int idx = combo.SelectedIndex;
            if (idx < 0)
                return;

            Calib.appParam.CalibrationChannel = int.Parse(((ComboBoxItem)combo.Items[idx]).DataContext.ToString());

            UpdatePage();
        }

        /// <summary>
        /// Accepts every entered value and stores it as the first reference voltage.
        /// </summary>
        bool RefV1Check(NumberBox numBox)
        {
            Calib.appParam.CalibrationRefVoltage1 = numBox.NumberDouble;
            UpdatePage();

            return true;
        }
    }
}
