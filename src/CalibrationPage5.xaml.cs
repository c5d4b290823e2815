/*
 * Result page that shows the computed GCR and OFCR in hex and in decimal.
 */
using System.Windows;
using System.Windows.Controls;

namespace BELNONIA
{
    /// <summary>
    /// Calibration5.xaml の相互作用ロジック
    /// </summary>
    public partial class CalibrationPage5 : Page
    {
        Calibration Calib;

        public CalibrationPage5(Calibration calibration)
        {
            Calib = calibration;
            InitializeComponent();
        }

        public void UpdatePage()
        {
            // The labels use the whole channel number 0 to 11, not the number within the unit.
            // OFCR in X8 format shows a negative value as two's complement, so -1 appears as
            // FFFFFFFF.
            int chNo = Calib.appParam.CalibrationChannel;

            GCR_CH.Content = string.Format("GCR{0}", chNo);
            GCR0.Content = Calib.GCR.ToString("X8");
            GCR0_1.Content = Calib.GCR.ToString();
            OFCR_CH.Content = string.Format("OFCR{0}", chNo);
            OFCR0.Content = Calib.OFCR.ToString("X8");
            OFCR0_1.Content = Calib.OFCR.ToString();
        }
    }
}
