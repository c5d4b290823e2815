/*
 * Second wizard page, which takes the second reference voltage into appParam. Next is always
 * enabled on this page.
 */
using System.Windows;
using System.Windows.Controls;

namespace BELNONIA
{
    /// <summary>
    /// Calibration3.xaml の相互作用ロジック
    /// </summary>
    public partial class CalibrationPage3 : Page
    {
        Calibration Calib;

        public CalibrationPage3(Calibration calibration)
        {
            Calib = calibration;
            InitializeComponent();

            RefV2.Text = Calib.appParam.CalibrationRefVoltage2.ToString();
            RefV2.CheckFunc = RefV2Check;
        }

        public void UpdatePage()
        {
            Calib.Nextbutton.IsEnabled = true;
        }
        /// <summary>
        /// Accepts every entered value and stores it as the second reference voltage.
        /// </summary>
        bool RefV2Check(NumberBox numberBox)
        {
            Calib.appParam.CalibrationRefVoltage2 = numberBox.NumberDouble;
            UpdatePage();

            return true;
        }
    }
}
