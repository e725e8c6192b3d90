/*
 * Defines an attached bool property, IsFocused, that lets a view model move keyboard focus to an
 * element by setting a bound value to true. When the value becomes true, the element is focused
 * and the property is queued to go back to false. Because the binding is two-way by default, the
 * reset flows back to the source, so the next true is again a change and focuses the element
 * again.
 */
using System.Windows;
 
namespace ContentsManagementApp
{
     //============================================================================
     public static class FocusExtension
     // [概要]
     //  フォーカス制御処理
     //============================================================================
    {
        // アタッチプロパティ定義処理
        public static readonly DependencyProperty IsFocusedProperty =
        DependencyProperty.RegisterAttached(
        "IsFocused",
        typeof(bool),
        typeof(FocusExtension),
        new FrameworkPropertyMetadata(false,
                              FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                            new PropertyChangedCallback(OnIsFocusedPropertyChanged)));

         //-------------------------------------------------------------------
         public static bool GetIsFocused(DependencyObject _obj)
         // [概要]
         //  フォーカス制御処理
         // [引数]
         //  _obj    .. オブジェクト
         // [戻り値]
         //  取得結果
         //-------------------------------------------------------------------
         {
             // Reads the attached value; it is false when the property was never set.
             return (bool)_obj.GetValue(IsFocusedProperty);
         }

         //-------------------------------------------------------------------
         public static void SetIsFocused(DependencyObject _obj, bool _value)
         // [概要]
         //  フォーカス制御処理
         // [引数]
         //  _obj    .. オブジェクト
         //  _value  .. 設定値
         // [戻り値]
         //  処理結果
         //-------------------------------------------------------------------
         {
             // Setting true from code focuses the element through the change callback.
             _obj.SetValue(IsFocusedProperty, _value);
         }


         //-------------------------------------------------------------------
         private static void OnIsFocusedPropertyChanged(DependencyObject _d, DependencyPropertyChangedEventArgs _e)
         // [概要]
         //  フォーカス制御処理
         // [引数]
         //  _d      .. オブジェクト
         //  _e      .. 引数
         // [戻り値]
         //  処理結果
         //-------------------------------------------------------------------
         {
             // The cast requires the property to be attached to a UIElement.
             var uie = (UIElement)_d;

             // 入力フォーカス用のアタッチドプロパティが設定されたら、
             // フォーカスを設定する。
             if ((bool)_e.NewValue)
             {
                 uie.Focus(); // Don't care about false values.

                 // The reset runs later through the dispatcher, so the current change and the
                 // focus finish first; only then does the value drop to false, which this callback
                 // ignores.
                 System.Action<UIElement> fa = delegate (UIElement elem)
                                        {
                                            if (elem != null)
                                            {
                                                SetIsFocused(elem, false);
                                            }
                                        };
                 // The element itself is passed as the delegate's argument, and the null check
                 // above guards that argument.
                 uie.Dispatcher.BeginInvoke(fa, uie);
             }
         }
    }

}
