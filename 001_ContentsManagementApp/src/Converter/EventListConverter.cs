/*
 * Turns one day's schedule into positioned EventListItem blocks for a vertical timeline. Convert
 * takes the schedule collection and the shown date from a multi-binding. It picks the first
 * OneDayScheduleInfo for that date and walks its events in order, mapping times onto 5-minute
 * slots. A running end slot carries over between events, so each block starts no earlier than the
 * one before it ended. Playlist names come from the ProjectDataManager singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Data;
using ContentsManagementApp.Model;

namespace ContentsManagementApp.Converter
{
    [ValueConversion(typeof(ObservableCollection<OneDayScheduleInfo>), typeof(ObservableCollection<EventListItem>))]
    public class EventListConverter : IMultiValueConverter
    {
        // 1項目の縦方向の時間間隔(分)
        private const int EVENT_LIST_ONE_INTERVAL = 5; //UI詳細レイアウト.docx
        // 1intervalの大きさ
        private const int EVENT_LIST_HEIGHT_OF_ONE_INTERVAL = 5; //UI詳細レイアウト.docx

        /// <summary>
        /// Expects _values[0] to be an ObservableCollection&lt;OneDayScheduleInfo&gt; and
        /// _values[1] a DateTime. Returns null when the collection is null or empty, when no entry
        /// matches the date, or when the matching entry has no events.
        /// </summary>
        public object Convert(object[] _values, Type _targetType, object _parameter, System.Globalization.CultureInfo _culture)
        {
            if (_values[0] == null)
            {
                return null;
            }

            ObservableCollection<OneDayScheduleInfo> scheduleInfo_ICollection = (ObservableCollection<OneDayScheduleInfo>)_values[0];
            // The cast throws if the second value is not a DateTime. The match below needs Date to
            // equal it exactly, time of day included.
            DateTime _date = (DateTime)_values[1];
            
            // データ0の時は、nullを返す
            if (scheduleInfo_ICollection.Count() == 0)
            {
                return null;
            }   

            // カレントの日付データが残っていない時は、nullを返す
            IEnumerable<OneDayScheduleInfo> result = scheduleInfo_ICollection.Where(info => info.Date == _date);
            // Only the first entry with a matching date is used; later duplicates are ignored.
            if ((0 < result.Count()) && 0 < result.First().OneItemSchedule.Count())
            {
                // データループ
                ObservableCollection<EventListItem> listData = new ObservableCollection<EventListItem>();
                // 最上位のEventListItemボタンの位置を決めるための一時カウンタ
                int tmpOldEnd = 0;

                // Events are taken in collection order, and tmpOldEnd holds the previous block's
                // end slot. Each block is therefore placed after the one listed before it, not the
                // one earliest in time.
                foreach (EventInfo eventInfo in result.First().OneItemSchedule)
                {
                    EventListItem eventListItem = new EventListItem();

                    // イベント開始位置の設定は、前回のボタン終了位置以前の開始位置にならないように、
                    // もし変な開始位置だった場合は、1つ後ろの終了位置から始まるようにする。
                    TimeSpan startTime = new TimeSpan(eventInfo.StartTime.Hour, eventInfo.StartTime.Minute, eventInfo.StartTime.Second);
                    // The slot index comes from time of day only, with the date dropped. For 10:07
                    // that is 607 minutes, and 607 / 5 floors to slot 121.
                    int startInterval = (int)startTime.TotalMinutes / EVENT_LIST_ONE_INTERVAL;
                    // 開始が1つ前のイベント終了位置より手前だった場合は、終了位置を開始位置にする。
                    if (startInterval < tmpOldEnd)
                    {
                        // Moving the start to the previous end stops blocks from overlapping, so a
                        // block can sit later than its real start.
                        startInterval = tmpOldEnd;
                    }

                    // 開始時刻の時間帯
                    DateTime _startTimeHourMin = new DateTime(_date.Year, _date.Month, _date.Day, eventInfo.StartTime.Hour, 0, 0);
                    // 同じ時間帯の存在チェック
                    IEnumerable<EventInfo> countInequalityResult = result.First().OneItemSchedule.Where(info => (eventInfo.EndTime <= info.StartTime) && (info.StartTime < _startTimeHourMin.AddHours(1.0d)));
                    // 開始位置の上限を求める
                    int startIntervalLimit = ((eventInfo.StartTime.Hour + 1) * 60) / EVENT_LIST_ONE_INTERVAL - 1 - countInequalityResult.Count();
                    // The cap is the last slot of the start hour, minus one slot for each event
                    // that begins at or after this one ends and still within that hour. This keeps
                    // room for those later events. For a 10:07 start with one such event the cap
                    // is (11 * 60) / 5 - 1 - 1 = 130.
                    if (startIntervalLimit < startInterval)
                    {
                        startInterval = startIntervalLimit;
                    }

                    // 表示を開始する高さを決める
                    eventListItem.EventStart = startInterval * 5;

                    // 継続時間
                    TimeSpan timeSpan = eventInfo.EndTime.Subtract(eventInfo.StartTime);
                    // 継続時間から終了までの高さを設定
                    int spanInterval = startInterval + ((int)timeSpan.TotalMinutes + EVENT_LIST_ONE_INTERVAL - 1) / EVENT_LIST_ONE_INTERVAL;
                    // 終了時間を求める
                    DateTime _endTimeHourMin = new DateTime(_date.Year, _date.Month, _date.Day, eventInfo.EndTime.AddMinutes(-1).Hour, 0, 0);
                    // 同じ時間帯の存在チェック
                    IEnumerable<EventInfo> countEndInequalityResult = result.First().OneItemSchedule.Where(info => (eventInfo.EndTime <= info.StartTime) && ( info.StartTime < _endTimeHourMin.AddHours(1.0d) ) );
                    // 終了位置の上限を求める
                    int spanIntervalLimit = ((eventInfo.EndTime.AddMinutes(-1).Hour + 1) * 60) / EVENT_LIST_ONE_INTERVAL - countEndInequalityResult.Count();
                    // The length rounds up to whole slots, so 10:07-10:32 (25 minutes from slot
                    // 121) ends at 126. The cap is the end of the hour that holds EndTime minus
                    // one minute, less one slot per later event starting in that hour. Subtracting
                    // the minute makes an end of exactly 11:00 count in hour 10, so here the cap
                    // is 132.
                    if (spanIntervalLimit < spanInterval)
                    {
                        spanInterval = spanIntervalLimit;
                    }
                    
                    // 継続時間
                    tmpOldEnd = spanInterval;
                    // tmpOldEnd takes the capped end. Heights use 5 units per slot, so the example
                    // gives EventStart 605 and EventSpan 25.
                    eventListItem.EventSpan = (spanInterval - startInterval) * 5;
                                        
                    eventListItem.PlaylistName = "";
                    eventListItem.ToolTip = "";

                    // 時間日付
                    string startTimeStr = "";
                    // Times are shown relative to _date. Anything before it shows 00:00 and
                    // anything 24 hours or more after shows 24:00, so events crossing days are
                    // clipped in the text.
                    TimeSpan startDiff = eventInfo.StartTime - _date;
                    if (startDiff.TotalMinutes < 0.0d)
                    {
                        startTimeStr = "00:00";
                    }
                    else if (startDiff.TotalHours < 24.0d)
                    {
                        startTimeStr = string.Format("{0:D2}:{1:D2}", startDiff.Hours, startDiff.Minutes);
                    }
                    else
                    { 
                        startTimeStr = "24:00";
                    }

                    string endTimeStr = "";
                    // The end is clipped the same way; an end exactly 24 hours after _date shows
                    // 24:00.
                    TimeSpan endDiff = eventInfo.EndTime - _date;
                    if (endDiff.TotalMinutes < 0.0d)
                    {
                        endTimeStr = "00:00";
                    }
                    else if (endDiff.TotalHours < 24.0d)
                    {
                        endTimeStr = string.Format("{0:D2}:{1:D2}", endDiff.Hours, endDiff.Minutes);
                    }
                    else
                    {
                        endTimeStr = "24:00";
                    }

                    // テーマ名
                    string playListStr = "";
                    // Looks up the playlist by id in the project singleton; an unknown id leaves
                    // the name empty.
                    IEnumerable<PlaylistInfo> playlistResult = ProjectDataManager.GetInstance().PlaylistInfo_List.Where(info => info.PlaylistID == eventInfo.PlaylistId);
                    if (0 < playlistResult.Count())
                    {
                        playListStr = playlistResult.First().PlaylistName;
                    }

                    // The visible label is set only when the block spans at least 3 slots (15
                    // minutes); shorter blocks keep an empty label.
                    if (2 < spanInterval - startInterval)
                    {
                        eventListItem.PlaylistName +=  startTimeStr;
                        eventListItem.PlaylistName +=  "-";
                        eventListItem.PlaylistName +=  endTimeStr;
                        eventListItem.PlaylistName +=  " ";
                        eventListItem.PlaylistName +=  playListStr;
                    }
                    // The tooltip always carries the full text, for example 10:07-10:32 followed
                    // by the playlist name.
                    eventListItem.ToolTip += startTimeStr;
                    eventListItem.ToolTip += "-";
                    eventListItem.ToolTip += endTimeStr;
                    eventListItem.ToolTip += " ";
                    eventListItem.ToolTip += playListStr;
                    listData.Add(eventListItem);
                }
                return listData;
            }

            return null;
        }

        public object[] ConvertBack(object _value, Type[] _targetTypes, object _parameter, System.Globalization.CultureInfo _culture)
        {
            throw new NotSupportedException();
        }

    }
}
