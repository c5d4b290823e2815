/*
 * A window base class that clears the system menu style once the native window exists, which
 * removes the title bar's icon menu and caption buttons.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;


namespace BELNONIA
{
    public class NoTitleBtnWindow : System.Windows.Window

    {
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            int wndStyle = GetWindowLong(hwnd, GWL_STYLE);
            // Only WS_SYSMENU is cleared; every other style bit read back is kept.
            wndStyle = wndStyle & ~WS_SYSMENU;
            SetWindowLong(hwnd, GWL_STYLE, wndStyle);

        }
    }
}
