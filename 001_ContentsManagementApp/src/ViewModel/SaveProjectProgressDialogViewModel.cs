/*
 * Exposes the save-progress dialog's stop button as a command whose only action is to raise the
 * Cancelled event, so this class stops nothing itself.
 */
using Prism.Commands;
using System;
using System.Windows.Input;

namespace ContentsManagementApp.ViewModel
{
    class SaveProjectProgressDialogViewModel : Prism.Mvvm.BindableBase
    {
        #region プロパティ

        // 中止ボタンのクリックイベント
        public ICommand CancelButtonClickCommand { get; private set; }
        // 「中止」クリック時のイベント
        public event EventHandler Cancelled;

        #endregion

        #region 初期化

        /// <summary>
        /// A handler must be attached to Cancelled before the button can be clicked. The event is
        /// invoked without a null check, so a click with no subscriber throws
        /// NullReferenceException.
        /// </summary>
        public SaveProjectProgressDialogViewModel()
        {
            // 中止ボタン押下時のイベントハンドラをバインド
            this.CancelButtonClickCommand = new DelegateCommand(CanceledButtonClicked);
        }

        #endregion

        #region メソッド

        // 中止ボタンクリック時の処理
        private void CanceledButtonClicked()
        {
            // 中止ボタンのクリックイベントを発火
            this.Cancelled(this, EventArgs.Empty);
        }

        #endregion

    }
}
