/*
 * Maps a bound bool to Visibility for WPF. True gives Visible, while false, null or any non-bool
 * value gives Hidden. ConvertBack throws, so only one-way bindings work.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ContentsManagementApp.Converter
{
    /// <summary>
    /// bool型の値を Visibility 型に変換する
    /// 真なら visible、偽なら hidden を返す
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolVisibilityConverter : IValueConverter
    {
        public object Convert(object _value, Type _targetType, object _parameter, CultureInfo _culture)
        {
            // 引数が bool でなければ、hidden を返す
            if (_value == null || !(_value is bool))
            {
                return Visibility.Hidden;
            }
            // Hidden keeps the element's layout space, unlike Collapsed, so hiding an element does
            // not shift its neighbours.
            return ((bool)_value) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object _value, Type _targetType, object _parameter, CultureInfo _culture)
        {
            throw new NotSupportedException();
        }
    }
}
