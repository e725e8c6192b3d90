/*
 * A base window for dialogs that strips the system menu from the window style once the native
 * handle exists. It also provides a static message hook that swallows Alt+F4 and the system close
 * command. A derived dialog must add WndProc to its own HwndSource for the close blocking to take
 * effect.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ContentsManagementApp.View
{
    public class ModelessDialogBase : Window
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;
        private const int WM_SYSKEYDOWN = 0x0104;  // ALT + F4
        private const int WM_SYSCOMMAND = 0x0112;  // ウインドウの閉じるボタンの押下
        private const int SC_CLOSE = 0xF060;
        private const int VK_F4 = 0x73;

        [DllImport("user32.dll")] private static extern int GetWindowLong(IntPtr _hWnd, int _nIndex);
        [DllImport("user32.dll")] private static extern int SetWindowLong(IntPtr _hWnd, int _nIndex, int _dwNewLong);

        protected override void OnSourceInitialized(EventArgs _e)
        {
            base.OnSourceInitialized(_e);
            IntPtr handle = new WindowInteropHelper(this).Handle;

            int windowLong = GetWindowLong(handle, GWL_STYLE);
            windowLong = windowLong & ~WS_SYSMENU;
            SetWindowLong(handle, GWL_STYLE, windowLong);
        }

        protected static IntPtr WndProc(IntPtr _hwnd, int _msg, IntPtr _wParam, IntPtr _lParam, ref bool _handled)
        {
            // WM_SYSKEYDOWN with VK_F4 in wParam is the Alt+F4 press; marking it handled keeps it
            // from default processing.
            if (_msg == WM_SYSKEYDOWN && _wParam.ToInt32() == VK_F4)
            {
                // ダイアログの破棄はブロック
                _handled = true;
            }

            // The low four bits of wParam are masked off before the comparison because the system
            // uses them internally; for example, 0xF062 & 0xFFF0 gives 0xF060, which counts as
            // SC_CLOSE.
            if (_msg == WM_SYSCOMMAND && (_wParam.ToInt32() & 0xFFF0) == SC_CLOSE)
            {
                // ダイアログの破棄はブロック
                _handled = true;
            }
            
            return IntPtr.Zero;
        }
    }
}
