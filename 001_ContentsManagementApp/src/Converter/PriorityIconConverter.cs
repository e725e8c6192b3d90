/*
 * Chooses the priority icon for the displayed day. It shows the Priority image when the first
 * schedule entry for the date has Priority set, and the OFF image in every other non-null case.
 * Values arrive from a multi-binding as the schedule collection and the shown DateTime. Each call
 * builds a new BitmapImage from a pack URI under the application's Image resources.
 */
using ContentsManagementApp.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace ContentsManagementApp.Converter
{
    // 優先するアイコン生成
    [ValueConversion(typeof(ObservableCollection<OneDayScheduleInfo>), typeof(BitmapImage))]
    public class PriorityIconConverter : IMultiValueConverter
    {
        public object Convert(object[] _values, Type _targetType, object _parameter, System.Globalization.CultureInfo _culture)
        {
            // A null collection gives null and so no image, while an empty collection gives the
            // OFF icon.
            if (_values[0] == null)
            {
                return null;
            }

            ObservableCollection<OneDayScheduleInfo> scheduleInfo_ICollection = (ObservableCollection<OneDayScheduleInfo>)_values[0];
            DateTime dateTime = (DateTime)_values[1];

            // データ0の時は、OFFにする。
            if (scheduleInfo_ICollection.Count() == 0)
            {
                Uri uri = new Uri("pack://application:,,,/Image/priorityOFF.png");
                return new BitmapImage(uri);
            }
            
            // 表示中の日付に対応するイベント情報を抽出
            IEnumerable<OneDayScheduleInfo>  result = scheduleInfo_ICollection.Where(info => info.Date == dateTime);
            // Only the first entry for the date decides. A date with no entry falls through to the
            // OFF icon.
            if (0 < result.Count())
            {
                if (result.First().Priority == true)
                {
                    Uri uri = new Uri("pack://application:,,,/Image/Priority.png");
                    return new BitmapImage(uri);
                }
                else
                {
                    Uri uri = new Uri("pack://application:,,,/Image/priorityOFF.png");
                    return new BitmapImage(uri);
                }
            }

            Uri uriDefault = new Uri("pack://application:,,,/Image/priorityOFF.png");
            return new BitmapImage(uriDefault);
        }

        public object[] ConvertBack(object _value, Type[] _targetTypes, object _parameter, System.Globalization.CultureInfo _culture)
        {
            throw new NotSupportedException();
        }
    }
}
