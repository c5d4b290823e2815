/*
 * Code-behind for an About dialog whose only behaviour is closing the window when its OK button is
 * clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace BELNONIA
{
    /// <summary>
    /// AboutBox.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutBox : Window
    {
        public AboutBox()
        {
            InitializeComponent();
        }

        private void OKbutton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
