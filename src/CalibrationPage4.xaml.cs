/*
 * Code-behind for another WPF calibration page that is built with a Calibration; its constructor
 * loads the controls defined in its XAML.
 */
using System.Windows.Controls;

namespace BELNONIA
{
    /// <summary>
    /// CalibrationPage4.xaml の相互作用ロジック
    /// </summary>
    public partial class CalibrationPage4 : Page
    {
        public CalibrationPage4(Calibration calibration)
        {
            InitializeComponent();
        }
    }
}
