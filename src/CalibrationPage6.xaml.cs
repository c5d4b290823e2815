/*
 * Code-behind for a further WPF calibration page that is built with a Calibration; its constructor
 * sets up the page's XAML controls.
 */
using System.Windows.Controls;

namespace BELNONIA
{
    /// <summary>
    /// CalibrationPage6.xaml の相互作用ロジック
    /// </summary>
    public partial class CalibrationPage6 : Page
    {
        public CalibrationPage6(Calibration calibration)
        {
            InitializeComponent();
        }
    }
}
