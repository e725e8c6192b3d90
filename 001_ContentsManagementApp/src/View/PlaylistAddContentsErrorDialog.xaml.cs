/*
 * Code-behind with no logic beyond loading the dialog's XAML.
 */
using System.Windows;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// プレイリストに追加できなかったコンテンツとその理由を表示するダイアログ
    /// </summary>
    public partial class PlaylistAddContentsErrorDialog : Window
    {
        public PlaylistAddContentsErrorDialog()
        {
            InitializeComponent();
        }
    }
}
