/*
 * Negates a bound bool for WPF bindings and returns false for null or non-bool input. ConvertBack
 * throws, so only one-way bindings work.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ContentsManagementApp.Converter
{
    /// <summary>
    /// bool型の値を反転して返す
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class BoolNotConverter : IValueConverter
    {
        public object Convert(object _value, Type _targetType, object _parameter, CultureInfo _culture)
        {
            // 引数が bool でなければ無効な値とみなす
            if (_value == null || !(_value is bool))
            {
                // The fallback is a plain false, not a negation, so an unset source never reads as
                // true.
                return false;
            }

            // value を反転して返す
            return !(bool)_value;
        }

        public object ConvertBack(object _value, Type _targetType, object _parameter, CultureInfo _culture)
        {
            throw new NotSupportedException();
        }
    }
}
