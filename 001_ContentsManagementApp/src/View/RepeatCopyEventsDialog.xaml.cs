/*
 * Gives the repeat-copy dialog arrow-key and Enter navigation between its Daily/Weekly radio
 * buttons, start and end date pickers, weekday check boxes and execute button. The constructor
 * chains the date pickers so that closing a calendar moves focus forward: start date, then end
 * date, then the Monday check box. Each PreviewKeyDown handler ignores keys pressed with modifiers
 * and gives the base class the first chance at the key. Then each moves focus to fixed controls,
 * or to the next or previous control, and marks the key handled.
 */
using ContentsManagementApp.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// 繰り返しコピーイベントダイアログ
    /// </summary>
    public partial class RepeatCopyEventsDialog : EventDialogBase
    {
        /// <summary>
        /// 初期化
        /// </summary>
        public RepeatCopyEventsDialog()
        {
            InitializeComponent();
            // The Daily radio button is passed to the shared setup in the base class.
            InitCommonEventHandler(repeatCopyEventsDialog_DailyCopyRadioButton);

            // カレンダーを閉じる事でフォーカスを移動処理
            // 開始日
            repeatCopyEventsDialog_RepeatCopyStartDatePicker.CalendarClosedEvent += (_o, _e) =>
            {
                // 終了日にフォーカスを移動
                repeatCopyEventsDialog_RepeatCopyEndDatePicker.FirstFocus.Focus();
            };

            // 終了日
            repeatCopyEventsDialog_RepeatCopyEndDatePicker.CalendarClosedEvent += (_o, _e) =>
            {
                // 月曜にチェックを移動
                repeatCopyEventsDialog_RepeatCopyWeekMondayCheckbox.Focus();
            };

        }

        /// <summary>
        /// PreviewKeyDown
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        protected override void CommonPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }

            // When the base class has already handled the key, it is left alone; otherwise Up goes
            // to Weekly and Down to Monday.
            base.CommonPreviewKeyDown(sender, e);
            if (e.Handled)
            {
                return;
            }

            if (e.Key == Key.Up) // ↑
            {
                // 「Weekly」へ
                repeatCopyEventsDialog_WeeklyCopyRadioButton.Focus();

                e.Handled = true;
                return;
            }
            if (e.Key == Key.Down) // ↓
            {
                // 「月曜日」へ
                repeatCopyEventsDialog_RepeatCopyWeekMondayCheckbox.Focus();

                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Enter is checked before the base handler runs, so the base never sees Return on a radio
        /// button.
        /// </summary>
        protected void PreviewKeyDownRadio(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }

            // エンターキーでラジオボタンを切替
            if (e.Key == Key.Return)
            {
                var _o = sender as RadioButton;
                if (_o != null)
                {
                    // Enter only selects the radio button and never clears it, so pressing Enter
                    // twice on Daily leaves Daily checked.
                    _o.IsChecked = true;
                }

                // フォーカスを次へ
                MoveNextFocus(sender, e);
                // Marking the key handled stops Enter from reaching the dialog's default button
                // after focus has moved.
                e.Handled = true;
                return;
            }

            // それ以外 (十字キーなど)
            base.CommonPreviewKeyDown(sender, e);
            if (e.Handled)
            {
                return;
            }

            if (e.Key == Key.Up) // ↑
            {
                // フォーカスを前へ
                MovePrevFocus(sender, e);

                e.Handled = true;
                return;
            }
            if (e.Key == Key.Down) // ↓
            {
                // フォーカスを次へ
                MoveNextFocus(sender, e);

                e.Handled = true;
                return;
            }
        }

        protected void PreviewKeyDownButton(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }

            // The base class gets the key first; if it did not handle it, the arrows move focus
            // below.
            base.CommonPreviewKeyDown(sender, e);
            if (e.Handled)
            {
                return;
            }

            if (e.Key == Key.Up) // ↑
            {
                // 「月曜日」へ
                repeatCopyEventsDialog_RepeatCopyWeekMondayCheckbox.Focus();

                e.Handled = true;
                return;
            }
            // Down from a button wraps to the Daily radio button at the top, while Up returns to
            // the Monday check box.
            if (e.Key == Key.Down) // ↓
            {
                // 「Daily」へ
                repeatCopyEventsDialog_DailyCopyRadioButton.Focus();

                e.Handled = true;
                return;
            }

        }

        protected void PreviewKeyDownCheck(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }


            // エンターキーでチェックボックスを切替
            if (e.Key == Key.Return)
            {
                var _o = sender as CheckBox;
                if (_o != null)
                {
                    // IsChecked is a nullable bool, so negation maps true to false and false to
                    // true, but leaves null as null.
                    _o.IsChecked = !(_o.IsChecked);
                }

                // フォーカスを次へ
                MoveNextFocus(sender, e);
                e.Handled = true;
                return;
            }

            // それ以外 (十字キーなど)
            base.CommonPreviewKeyDown(sender, e);
            // Only unhandled keys reach the arrow mapping, which sends Up to the start date and
            // Down to the execute button.
            if (e.Handled)
            {
                return;

            }

            if (e.Key == Key.Up) // ↑
            {
                // 「開始日」へ
                repeatCopyEventsDialog_RepeatCopyStartDatePicker.FirstFocus.Focus();

                e.Handled = true;
                return;
            }
            if (e.Key == Key.Down) // ↓
            {
                // 「決定」へ
                repeatCopyEventsDialog_ExecuteButton.Focus();

                e.Handled = true;
                return;
            }
        }

    }
}
