/*
 * Turns bound minute text into an error flag: true when the text is not a whole number or lies
 * outside 0 to 59, otherwise false. Input that is not a string becomes null, which fails parsing
 * and reports an error.
 */
using System;
using System.Windows.Data;

namespace ContentsManagementApp.Converter
{
    class MinutesHasErrorValidationConverter : IValueConverter
    {
        public object Convert(object _value, Type _targetType, object _parameter, System.Globalization.CultureInfo _culture)
        {
            string text = _value as string;

            int value = 0;
            if (!int.TryParse(text, out value))
            {
                return true;
            }
            
            if ((value < 0) || (59 < value))
            {
                return true;
            }

            return false;
        }

        public object ConvertBack(object _value, Type _targetType, object _parameter, System.Globalization.CultureInfo _culture)
        {
            throw new NotSupportedException();
        }
    }
}
