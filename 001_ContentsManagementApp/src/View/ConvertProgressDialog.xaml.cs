/*
 * A window whose system menu, and with it the title-bar close button, is removed once its native
 * handle exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace ContentsManagementApp.View
{
    public partial class ConvertProgressDialog : Window
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;

        [DllImport("user32.dll")] private static extern int GetWindowLong(IntPtr _hWnd, int _nIndex);
        [DllImport("user32.dll")] private static extern int SetWindowLong(IntPtr _hWnd, int _nIndex, int _dwNewLong);

        protected override void OnSourceInitialized(EventArgs _e)
        {
            base.OnSourceInitialized(_e);
            IntPtr handle = new WindowInteropHelper(this).Handle;

            int windowLong = GetWindowLong(handle, GWL_STYLE);
            // Only the WS_SYSMENU bit is cleared; all other style bits are written back unchanged.
            windowLong = windowLong & ~WS_SYSMENU;

            SetWindowLong(handle, GWL_STYLE, windowLong);

        }
        public ConvertProgressDialog()
        {
            InitializeComponent();
        }
    }
}
