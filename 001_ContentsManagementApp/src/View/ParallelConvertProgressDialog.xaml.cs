/*
 * Progress dialog that the user cannot close while the view model says so. Once the native window
 * handle exists, OnSourceInitialized clears the system menu style bit, which removes the title
 * bar's system menu and close button. Window_Closing separately cancels closes such as Alt+F4
 * while CannotClose is true. It allows them when the DataContext is null or another type.
 */
using ContentsManagementApp.ViewModel;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// ParallelConvertProgressDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ParallelConvertProgressDialog : Window
    {
        /// <summary>
        /// Win32 index used to read and write the window style through GetWindowLong and
        /// SetWindowLong.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000; // システムメニューのビットマップ
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr _hWnd, int _nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr _hWnd, int _nIndex, int _dwNewLong);

        /// <summary>
        /// ハンドルが初期化された際に実行するイベント
        /// </summary>
        /// <param name="_e">イベント引数</param>
        protected override void OnSourceInitialized(EventArgs _e)
        {
            // The window handle only exists from this point on, so the style change has to come
            // after base.OnSourceInitialized.
            base.OnSourceInitialized(_e);
            //閉じるボタンを無効にする
            IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Reads the current style and clears only the system menu bit, so every other style
            // flag is kept.
            int subWindsStyle = GetWindowLong(hWnd, GWL_STYLE);
            subWindsStyle = subWindsStyle & ~WS_SYSMENU;
            SetWindowLong(hWnd, GWL_STYLE, subWindsStyle);
        }

        public ParallelConvertProgressDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 閉じるとき
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // ペアレント側で強制的に閉じられないようにする
            if ((DataContext as ParallelConvertProgressDialogViewModel)?.CannotClose ?? false)
            {
                // Alt+F4での終了を阻止
                e.Cancel = true;
            }
        }

    }
}
