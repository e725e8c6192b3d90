using System.Windows;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// プレイリスト設定ダイアログのコードビハインド クラス
    /// </summary>
    public partial class PlaylistSettingDialog : Window
    {
        /// <summary>
        /// プレイリスト設定ダイアログ クラス コンストラクタ
        /// </summary>
        public PlaylistSettingDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ウィンドウ終了イベントハンドラ
        /// <para>
        ///   [x] ボタンをクリックした場合、Cancelコマンドが実行されます。
        /// </para>
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">キャンセルイベント情報</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only intercepts the close while the owning PreviewDialog is not itself closing. A
            // null owner or a non-PreviewDialog owner yields null, which is not false, so the
            // window closes normally.
            if ((this.Owner as PreviewDialog)?.IsClosing == false)
            {
                (this.DataContext as ViewModel.PreviewViewModel)?.CancelButtonClickCommand.Execute();
                // The close is always vetoed here, so whether and how the window goes away is left
                // to the cancel command.
                e.Cancel = true;
            }
        }
    }
}
