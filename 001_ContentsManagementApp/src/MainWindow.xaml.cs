/*
 * Hosts the screens in a frame, restores and saves the window placement through the Win32
 * placement calls and the application config, and forwards device-change messages to the view
 * model. The placement is applied in OnSourceInitialized, once the window handle exists but before
 * the window is drawn. It is captured in OnClosing only after the view model agrees to close. The
 * config is exported on every accepted close, whether or not a placement could be read.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Navigation;
using ContentsManagementApp.Model;
using ContentsManagementApp.ViewModel;

namespace ContentsManagementApp
{
    /// <summary>
    /// メインウィンドウ：各画面を Frame に表示する
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Win32 の WINDOWPLACEMENT（設定ファイルに保存する前回のウィンドウ位置）
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            /// <summary>
            /// Must hold the struct size before SetWindowPlacement is called; OnSourceInitialized
            /// fills it in.
            /// </summary>
            public int length;
            public int flags;
            public int showCmd;
            public POINT minPosition;
            public POINT maxPosition;
            public RECT normalPosition;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        private const int WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// showCmd values used to replace a saved minimized state with a normal one.
        /// </summary>
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWNORMAL = 1;

        private readonly MainViewModel viewModel;

        public MainWindow()
        {
            InitializeComponent();

            // PlaylistTabItem などが Application.Current.MainWindow を参照するので、先に設定する
            Application.Current.MainWindow = this;
            // The view model gets a dialog service built on this window.
            viewModel = new MainViewModel(new CreateDialogService(this));
            DataContext = viewModel;

            // 履歴による戻る・進むは編集画面の終了確認を通らないので行わない
            mainWindow_Frame.Navigating += (s, e) =>
            {
                // Only history navigation is cancelled; all other navigation goes through.
                if (e.NavigationMode == NavigationMode.Back || e.NavigationMode == NavigationMode.Forward)
                {
                    e.Cancel = true;
                }
            };
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            // 前回のウィンドウ位置を復元する（最小化では開かない）
            AppConfigData config = AppConfigDataManager.GetInstance().configData;
            if (config.isPlacementValid)
            {
                WINDOWPLACEMENT placement = config.prevPlacement;
                // The length is refilled and the saved flags reset, so the call always gets a
                // correctly sized struct with no stored flag bits.
                placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                placement.flags = 0;
                if (placement.showCmd == SW_SHOWMINIMIZED)
                {
                    placement.showCmd = SW_SHOWNORMAL;
                }
                SetWindowPlacement(hwnd, ref placement);
            }

            // リムーバブルドライブの抜き差しを通知する
            HwndSource.FromHwnd(hwnd)?.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                viewModel.OnDeviceChanged();
            }
            // Returning zero without setting handled lets the message continue to normal
            // processing; every device-change message reaches the view model, whatever kind of
            // change it reports.
            return IntPtr.Zero;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // If CheckProjectClose returns false, the close is cancelled and nothing is saved.
            if (!viewModel.CheckProjectClose())
            {
                e.Cancel = true;
                return;
            }

            // ウィンドウ位置を保存して設定ファイルを書き出す
            AppConfigDataManager config = AppConfigDataManager.GetInstance();
            // The placement is stored only when GetWindowPlacement succeeds; otherwise the
            // previously saved placement stays.
            if (GetWindowPlacement(new WindowInteropHelper(this).Handle, out WINDOWPLACEMENT placement))
            {
                config.configData.prevPlacement = placement;
                config.configData.isPlacementValid = true;
            }
            // Export runs even when no placement was read.
            config.Export();
        }
    }
}
