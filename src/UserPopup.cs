/*
 * Shows a text message in a bordered light-blue box centered over the application's main window.
 * Show and Close only open and close the popup by setting IsOpen, so one instance can be shown
 * again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace BELNONIA
{
    class UserPopup : Popup
    {
        private Border border;
        private TextBlock textblock;

        public UserPopup(string txt)
        {
            border = new Border();
            border.BorderThickness = new Thickness(3);

            textblock = new TextBlock();
            textblock.Padding = new Thickness(15, 15, 15, 15);
            textblock.FontSize = 16;
            textblock.Text = txt;
            textblock.Background = Brushes.LightBlue;
            textblock.Foreground = Brushes.DarkBlue;
 
            border.Child = textblock;
            this.Child = border;

            // The main window is captured as the placement target when the popup is built, so it
            // must exist at that time.
            PlacementTarget = Application.Current.MainWindow;
            Placement = PlacementMode.Center;
        }

        public void Show()
        {
            this.IsOpen = true;
        }

        public void Close()
        {
            this.IsOpen = false;
        }
    }
}
