using System.Runtime.InteropServices;
using System.Windows;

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

        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
