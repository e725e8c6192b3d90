/*
 * Base window for dialogs that adds keyboard navigation. Once loaded, it walks its visual tree and
 * hooks each CustomDatePicker and CustomTimePicker so that their MoveNextFocusEvent advances
 * focus. It also turns on focus visuals and focuses a given first control. CommonPreviewKeyDown
 * maps arrow and Enter keys onto focus moves, which derived dialogs can override and extend.
 * Derived classes must call InitCommonEventHandler for any of these hooks to be installed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ContentsManagementApp.View;


namespace ContentsManagementApp
{
    //============================================================================
    public class EventDialogBase : Window
    // [概要]
    //   カスタムコントロール追加時の処理をまとめる
    //============================================================================
    {
        //--------------------------------------------------------------------
        private void SetEventCustomPicker(DependencyObject parent)
        // [概要]
        //   CustomDatePicker、CustomTimePicker を検索してイベント処理を登録
        // [引数]
        //   parent  .. 検索対象ツリー
        // [戻り値]
        //   なし
        //--------------------------------------------------------------------
        {
            // Recursive depth-first walk: a picker that is found gets hooked and its own children
            // are not searched, while any other element is searched further.
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject Child = VisualTreeHelper.GetChild(parent, i);
                if (Child is CustomDatePicker)
                {
                    ((CustomDatePicker)Child).MoveNextFocusEvent += (_o,_e)=>{ this.MoveNextFocus(_o,_e); };
                }
                else if(Child is CustomTimePicker)
                {
                    ((CustomTimePicker)Child).MoveNextFocusEvent += (_o,_e)=>{ this.MoveNextFocus(_o,_e); };
                }
                else
                {
                    SetEventCustomPicker(Child);
                }
            }
        }
        //--------------------------------------------------------------------
        protected void InitCommonEventHandler(Control firstFocus)
        // [概要]
        //   EventDialogBase のコンストラクタで呼ぶ
        // [引数]
        //   firstFocus  .. 一番最初に表示される ボタンなどのUIエレメント
        // [戻り値]
        //   なし
        //--------------------------------------------------------------------
        {
            this.Loaded += (_o,_e)=>{
                // Runs at Loaded because the window's visual tree is built by then; a walk from
                // the constructor would find no children to hook.
                SetEventCustomPicker(this);
                // Reflection sets KeyboardNavigation's non-public static AlwaysShowFocusVisual to
                // true while this window is loaded; because it is static, the setting applies to
                // every window in the process until Unloaded sets it back to false.
                typeof(KeyboardNavigation).GetProperty("AlwaysShowFocusVisual", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, true, null);
                // firstFocus must not be null; it receives keyboard focus as soon as the window
                // has loaded.
                firstFocus.Focus();
            };
            this.Unloaded += (_o,_e)=>{
                typeof(KeyboardNavigation).GetProperty("AlwaysShowFocusVisual", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false, null);
            };
        }
        //--------------------------------------------------------------------
        protected void MoveNextFocus(object sender, EventArgs e)
        // [概要]
        //   カスタムコントロールの フォーカス移動
        // [引数]
        //   sender .. 送信元
        //   e      .. イベント引数
        // [戻り値]
        //   なし
        //--------------------------------------------------------------------
        {
            (System.Windows.Input.FocusManager.GetFocusedElement(this) as FrameworkElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
        //--------------------------------------------------------------------
        protected void MovePrevFocus(object sender, EventArgs e)
        // [概要]
        //   カスタムコントロールの フォーカス逆移動
        // [引数]
        //   sender .. 送信元
        //   e      .. イベント引数
        // [戻り値]
        //   なし
        //--------------------------------------------------------------------
        {
            (System.Windows.Input.FocusManager.GetFocusedElement(this) as FrameworkElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
        }
        //-------------------------------------------------------------------
        protected virtual void CommonPreviewKeyDown(object sender, KeyEventArgs e)
        // [概要]
        //   入力キー
        // [引数]
        //   sender .. 送信元
        //   e      .. イベント引数
        // [戻り値]
        //   なし
        //-------------------------------------------------------------------
        {
            // Any held modifier (Shift, Ctrl or Alt) leaves the key to default handling, so
            // Ctrl+Right in a text box, for example, is untouched.
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }
            // Right, or Enter on anything other than a Button, moves focus to the next control;
            // Enter on a Button stays unhandled so that it still clicks the button. For example,
            // Enter in a text box jumps to the following field.
            if (e.Key == Key.Right || (e.Key == Key.Return && !(sender is Button)))
            {
                this.MoveNextFocus(sender, e);
                // Marking the preview event handled stops the key from reaching the focused
                // control, so a text box does not also move its caret.
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                // Left moves focus back in the same way that Right moves it forward.
                this.MovePrevFocus(sender, e);
                e.Handled = true;
            }
        }
    }
}
