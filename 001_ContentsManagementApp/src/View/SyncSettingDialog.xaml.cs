/*
 * Code-behind for the sync settings window, which hands its events to the
 * SyncSettingDialogViewModel held in DataContext. Closing awaits the model's unload, a delete
 * button in the registered projector list calls the model's delete handler, and the tab control
 * opens on its first tab each time it loads.
 */
using ContentsManagementApp.ViewModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ContentsManagementApp.View
{
    public partial class SyncSettingDialog : Window
    {
        public SyncSettingDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 画面終了時の処理を定義
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベントパラメータ</param>
        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            // Nothing here sets e.Cancel, so the close always goes ahead, and the rest of the
            // unload runs after this handler has returned control to WPF.
            await (DataContext as SyncSettingDialogViewModel).UnloadSyncSettingDialog();
        }

        /// <summary>
        /// 登録済みプロジェクターリスト領域：プロジェクター単体情報の「消去」ボタン押下時の処理を定義
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベントパラメータ</param>
        private void SyncProjectorList_DeleteButtonClick(object sender, RoutedEventArgs e)
        {
            (DataContext as SyncSettingDialogViewModel).DeleteButtonClicked();
        }

        /// <summary>
        /// タブコントロールのロード時に、編集対象のタブを先頭のタブにする。
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベントパラメータ</param>
        private void TabControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again whenever the control re-enters the visual tree, so any tab chosen
            // earlier is reset to index 0 each time.
            TabControl tabControl = (sender as TabControl);
            tabControl.SelectedIndex = 0;
        }
    }
}
