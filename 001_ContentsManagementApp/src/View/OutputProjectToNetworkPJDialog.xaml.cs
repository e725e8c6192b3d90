/*
 * Code-behind for a dialog whose work lives in OutputProjectToNetworkPJDialogViewModel. Closing
 * awaits the view model's unload, the delete button forwards to DeleteButtonClicked, and the tab
 * control opens on its first tab. DataContext must be that view model type before these handlers
 * run.
 */
using ContentsManagementApp.ViewModel;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// OutputProjectToNetworkPJDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class OutputProjectToNetworkPJDialog : Window
    {
        public OutputProjectToNetworkPJDialog()
        {
            InitializeComponent();
        }

        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            // Because the handler is async void, the window closes as soon as it reaches its first
            // incomplete await; the unload continues afterwards and cannot cancel the close.
            await (DataContext as OutputProjectToNetworkPJDialogViewModel).UnloadOutputProjectToNetworkPJDialog();
        }

        /// <summary>
        /// 出力先PJ登録データ削除ボタンを押したときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OutputProjectorList_DeleteButtonClick(object sender, RoutedEventArgs e)
        {
            (DataContext as OutputProjectToNetworkPJDialogViewModel).DeleteButtonClicked();
        }

        /// <summary>
        /// タブコントロールロード時
        /// </summary>
        private void TabControl_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as TabControl).SelectedIndex = 0;   // 最初に開くタブは[PJ一覧]
        }
    }
}
