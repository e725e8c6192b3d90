/*
 * Maps a playlist id from a multi-binding to its display name, found in the ProjectDataManager
 * singleton's playlist list. A null first value yields null, an id with no match yields an empty
 * string, and the first match wins when ids repeat. The unboxing cast requires _values[0] to be a
 * boxed int.
 */
using ContentsManagementApp.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace ContentsManagementApp.Converter
{
    [ValueConversion(typeof(int), typeof(String))]
    public class PlaylistNameConverter : IMultiValueConverter
    {
        public object Convert(object[] _values, Type _targetType, object _parameter, System.Globalization.CultureInfo _culture)
        {
            if (_values[0] == null)
            {
                return null;
            }

            string playListName = "";
            IEnumerable<PlaylistInfo> result = ProjectDataManager.GetInstance().PlaylistInfo_List.Where(info => info.PlaylistID == (int)_values[0]);
            if (0 < result.Count())
            {
                playListName = result.First().PlaylistName;
            }
            return playListName;
        }

        public object[] ConvertBack(object _value, Type[] _targetTypes, object _parameter, System.Globalization.CultureInfo _culture)
        {
            throw new NotSupportedException();
        }
    }
}
