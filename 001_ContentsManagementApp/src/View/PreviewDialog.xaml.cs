/*
 * Code-behind for the preview window. Once loaded, it drives the view model on every WPF render
 * frame and listens for the view model's request to close the settings dialog. On close it unhooks
 * both and calls Terminate. The settings dialog opens modeless, owned by this window and sharing
 * its DataContext. It is kept in settingDialog so that only one exists at a time.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using ContentsManagementApp.ViewModel;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// プレイリストのプレビュー画面。描画のたびに再生を進め、プレイリスト設定ダイアログを子として開く
    /// </summary>
    public partial class PreviewDialog : Window
    {
        /// <summary>
        /// 表示中のプレイリスト設定ダイアログ（なければ null）
        /// </summary>
        private PlaylistSettingDialog settingDialog = null;

        /// <summary>
        /// 閉じる処理に入ったら true（PlaylistSettingDialog はこの間だけ閉じるのを妨げない）
        /// </summary>
        public bool IsClosing { get; private set; } = false;

        public PreviewDialog()
        {
            InitializeComponent();
        }

        private PreviewViewModel ViewModel
        {
            get { return DataContext as PreviewViewModel; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.CloseSettingDialogEvent += OnCloseSettingDialog;
            // CompositionTarget.Rendering is a static event, so this handler must be removed in
            // Window_Closed; otherwise the closed window would keep being called and stay in
            // memory.
            CompositionTarget.Rendering += OnRendering;
        }

        /// <summary>
        /// 描画フレームごとに再生とマスク描画を進める
        /// </summary>
        private void OnRendering(object sender, EventArgs e)
        {
            // Runs on the UI thread once per rendered frame.
            ViewModel.TargetRenderCommand.Execute();
        }

        private void SeekSlider_DragStarted(object sender, DragStartedEventArgs e)
        {
            ViewModel.SeekSliderDragStart.Execute();
        }

        private void SeekSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            ViewModel.SeekSliderDragComplete.Execute();
        }

        private void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            if (settingDialog == null)
            {
                // Owner keeps the dialog above this window, and the shared DataContext means the
                // dialog edits the same PreviewViewModel that renders the preview.
                settingDialog = new PlaylistSettingDialog { Owner = this, DataContext = DataContext };
                settingDialog.Show();
            }
            // A second click brings the open dialog forward instead of creating another.
            settingDialog.Activate();
        }

        /// <summary>
        /// 設定ダイアログの OK / Cancel（× ボタンは Closing から Cancel になる）で閉じる。
        /// Closing の中からも呼ばれるので閉じるのは後に回し、オーナーを外して Closing に止められないようにする
        /// </summary>
        private void OnCloseSettingDialog(object sender, EventArgs e)
        {
            PlaylistSettingDialog dlg = settingDialog;
            // The field is cleared at once, so a repeated event returns at the null check, and a
            // later click can open a fresh dialog.
            settingDialog = null;
            if (dlg == null)
            {
                return;
            }

            // The close is deferred because calling Close from inside the dialog's own Closing
            // handler throws InvalidOperationException in WPF.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                dlg.Owner = null;
                dlg.Close();
                Activate();
            }));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Set at the start of closing and not reset afterwards.
            IsClosing = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Unhooked before Terminate while DataContext, which the ViewModel getter reads, is
            // still set.
            CompositionTarget.Rendering -= OnRendering;
            ViewModel.CloseSettingDialogEvent -= OnCloseSettingDialog;
            ViewModel.Terminate();
        }
    }
}
