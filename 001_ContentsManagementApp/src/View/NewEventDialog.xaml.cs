/*
 * Adds dialog-specific keyboard focus handling to the new-event dialog on top of the shared
 * handling in EventDialogBase. The constructor switches the focus-visual flag on at Loaded and off
 * at Unloaded. It also hooks the view model's end-hour request and chains the time pickers so that
 * closing a drop-down moves focus forward: start time, then end time, then OK. Each PreviewKeyDown
 * handler lets the base class act first and then maps Up and Down to fixed targets.
 */
using ContentsManagementApp.Model;
using ContentsManagementApp.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// 新規イベントダイアログ
    /// </summary>
    public partial class NewEventDialog : EventDialogBase
    {
        /// <summary>
        /// 初期化
        /// </summary>
        public NewEventDialog()
        {
            InitializeComponent();
            InitCommonEventHandler(NewEventDialog_PlaylistInfoListComboBox);
            // ダイアログが開く際、フォーカス枠の常時表示を有効化
            Loaded += (_o, _e) =>
            {
                // AlwaysShowFocusVisual is a non-public static member, so it is reached by
                // reflection. Its value applies to every window of the application, not just this
                // dialog, until Unloaded sets it back to false.
                typeof(KeyboardNavigation).GetProperty("AlwaysShowFocusVisual", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                                                           .SetValue(null, true, null);
                // 終了時間のViewModelにコールバックを設定（エラー時にフォーカスする）
                (DataContext as NewEventDialogViewModel).SetFocusOnEndHourEvent += (_o1, _e1) =>
                {
                    // The cast just above needs DataContext to already be a
                    // NewEventDialogViewModel when Loaded fires; otherwise it yields null and no
                    // callback is registered.
                    NewEventDialog_EndTimePicker.FirstFocus.Focus();
                };
            };

            // ダイアログが閉じる際、フォーカス枠の常時表示を無効化

            Unloaded += (_o, _e) =>
            {
                // The flag is process-wide, so without this reset focus rectangles would stay
                // forced on in other windows after the dialog closes.
                typeof(KeyboardNavigation).GetProperty("AlwaysShowFocusVisual", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                                                          .SetValue(null, false, null);
            };

            // ドロップダウンを閉じる事でフォーカスを移動処理
            // 開始時刻
            NewEventDialog_StartTimePicker.DropDownClosedEvent += (_o, _e) =>
            {
                // 終了時刻にフォーカスを移動
                NewEventDialog_EndTimePicker.FirstFocus.Focus();
            };

            // 終了時刻
            NewEventDialog_EndTimePicker.DropDownClosedEvent += (_o, _e) =>
            {
                //OKボタンにフォーカスを移動
                NewEventDialog_OkButton.Focus();
            };
        }

        /// <summary>
        /// PreviewKeyDown
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        protected override void CommonPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A held Shift, Ctrl or Alt leaves the key untouched, so combinations such as
            // Shift+Tab keep their default WPF behaviour.
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }

            base.CommonPreviewKeyDown(sender, e);
            // If the base class already consumed the key, the arrow mapping below is skipped, so
            // one press never moves focus twice.
            if (e.Handled)
            {
                return;
            }

            // 十字キー等による上下キー移動
            if (e.Key == Key.Up) // ↑
            {
                // プレイリスト選択コンボボックスにフォーカス
                NewEventDialog_PlaylistInfoListComboBox.Focus();
                
                e.Handled = true;
            }
            if (e.Key == Key.Down) // ↓
            {
                // OKボタンにフォーカス
                NewEventDialog_OkButton.Focus();

                e.Handled = true;
            }
        }

        /// <summary>
        /// OK, Cancel のボタンの処理
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">PreviewKeyDownイベント</param>
        protected void PreviewKeyDownButton(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }

            // This calls the base handler directly rather than this class's override, so the Up
            // and Down targets below replace the playlist/OK mapping for the buttons.
            base.CommonPreviewKeyDown(sender, e);
            if (e.Handled)
            {
                return;
            }

            // 十字キー等による上下キー移動
            if (e.Key == Key.Up) // ↑
            {
                // 時間入力欄にフォーカス
                NewEventDialog_StartTimePicker.FirstFocus.Focus();

                e.Handled = true;
            }
            if (e.Key == Key.Down) // ↓
            {
                // プレイリスト選択コンボボックスにフォーカス
                NewEventDialog_PlaylistInfoListComboBox.Focus();

                e.Handled = true;
            }

        }

        /// <summary>
        /// プレイリストコンボボックス
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">PreviewKeyDownイベント</param>
        protected void PreviewKeyDownPlaylist(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }

            // While the list is open, the arrow keys must stay with it to change the selection, so
            // the handler returns before any focus move.
            var _o = sender as ComboBox;
            if (_o != null)
            {
                if (_o.IsDropDownOpen)
                {
                    return;
                }
            }

            // Only the base handling runs here; this class's own Up/Down mapping is never applied
            // to the playlist box.
            base.CommonPreviewKeyDown(sender, e);
        }


    }
}
