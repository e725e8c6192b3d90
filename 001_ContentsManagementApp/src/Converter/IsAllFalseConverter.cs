/*
 * Multi-binding converter that yields true when none of the bound values is a true bool. Non-bool
 * entries such as DependencyProperty.UnsetValue are skipped, so an empty set gives true.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ContentsManagementApp.Converter
{
    public class IsAllFalseConverter : IMultiValueConverter
    {
        public object Convert(object[] _values, Type _targetType, object _parameter, CultureInfo _culture)
        {
            // _values の全ての要素が false かどうか調べる
            return _values.OfType<bool>().All(x => !x);
        }

        public object[] ConvertBack(object _value, Type[] _targetTypes, object _parameter, CultureInfo _culture)
        {
            throw new NotSupportedException();
        }
    }
}
