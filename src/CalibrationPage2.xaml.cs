/*
 * Code-behind for a WPF calibration page that is built with a Calibration; its constructor loads
 * the page's XAML-defined controls.
 */
using System.Windows.Controls;

namespace BELNONIA
{
    /// <summary>
    /// CalibrationPage2.xaml の相互作用ロジック
    /// </summary>
    public partial class CalibrationPage2 : Page
    {
        public CalibrationPage2(Calibration calibration)
        {
            InitializeComponent();
        }
    }
}
