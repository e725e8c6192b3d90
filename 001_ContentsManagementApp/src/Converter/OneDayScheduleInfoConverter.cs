/*
 * For a given date, yields at most the first two events of that day's schedule. Convert gets the
 * schedule collection and the shown DateTime from a multi-binding. It finds the first
 * OneDayScheduleInfo whose Date equals that DateTime and adds its first two EventInfo items to a
 * new collection. Null comes back when the collection is null or empty, when nothing matches, or
 * when the matching day has no events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using ContentsManagementApp.Model;
using ContentsManagementApp.Common;
using System.Windows.Data;
using System.Globalization;

namespace ContentsManagementApp.Converter
{
    [ValueConversion(typeof(ObservableCollection <OneDayScheduleInfo>), typeof(ObservableCollection<EventInfo>))]
    public class OneDayScheduleInfoConverter : IMultiValueConverter
    {
        public object Convert(object[] _values, Type _targetType, object _parameter, CultureInfo _culture)
        {
            if( _values[0] == null)
            {
                return null;
            }

            ObservableCollection<OneDayScheduleInfo> scheduleInfo_ICollection = (ObservableCollection<OneDayScheduleInfo>)_values[0];
            // The cast throws if the second binding value is not a DateTime.
            DateTime dateTime = (DateTime)_values[1];

            if (scheduleInfo_ICollection.Count() == 0)
            {
                return null;
            }
            
            //表示中の日付に対応するイベント情報を抽出
            IEnumerable<OneDayScheduleInfo> result = scheduleInfo_ICollection.Where(info => info.Date == dateTime);

            //イベントが登録されているかどうかで戻り値を分岐
            if ((0 < result.Count()) && (0 < result.First().OneItemSchedule.Count()))
            {
                ObservableCollection<EventInfo> eventList = new ObservableCollection<EventInfo>();

                // This repeats the outer check and always passes here; the next check adds a
                // second event only when one exists.
                if (0 < result.First().OneItemSchedule.Count())
                { 
                    eventList.Add(result.First().OneItemSchedule[0]);
                }
                if (1 < result.First().OneItemSchedule.Count())
                {
                    eventList.Add(result.First().OneItemSchedule[1]);
                }

                return eventList;
            }
            else
            {
                return null;
            }   
        }

        /// <summary>
        /// Only one-way binding is supported; converting back throws.
        /// </summary>
        public object[] ConvertBack(object _value, Type[] _targetTypes, object _parameter, CultureInfo _culture)
        {
            throw new NotSupportedException();
        }
    }
}
