/*
 * Turns one day's EventInfo entries into timeline items measured in five-minute slots. The
 * constructor rounds each event to slot boundaries and builds its title text. CreateDayEventList
 * makes one item per entry, in the order the day yields them, then shifts and trims their slots so
 * each item follows the one before it without overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using ContentsManagementApp.Model;


namespace ContentsManagementApp.ViewModel
{
    public class EventListItem
    {
        public const int ONE_MINUTE_HEIGHT = 1;

        const int ONE_SLOT_MINUTES = 5;  // 1スロットを5分に
        const int ONE_SLOT_HEIGHT = ONE_SLOT_MINUTES * ONE_MINUTE_HEIGHT;

        string eventTitle;

        int slotIndexStart = 0;     // 開始位置スロット番号
        int slotIndexEnd = 0;       // 終了位置スロット番号

        /// <summary>
        /// Items spanning two slots or fewer, which is up to 10 minutes, get no title and show only
        /// the tooltip.
        /// </summary>
        public string PlaylistName => (slotIndexEnd - slotIndexStart) <= 2 ? null : eventTitle;
        public string ToolTip => eventTitle;

        public int EventStart => slotIndexStart * ONE_SLOT_MINUTES;
        public int EventEnd => slotIndexEnd * ONE_SLOT_MINUTES;
        public int EventSpan => (slotIndexEnd - slotIndexStart) * ONE_SLOT_MINUTES;

        public EventInfo OriginalEvent { get; private set; }

        private EventListItem(EventInfo info, IQueryPlaylist query)
        {
            OriginalEvent = info;

            #region Calc playlist position
            // The start rounds down and the end rounds up. StartHourMin 62 and EndHourMin 68 give
            // slots 12 and (68+4)/5 = 14, so EventStart is 60 and EventEnd is 70.
            this.slotIndexStart = info.StartHourMin / ONE_SLOT_MINUTES;
            this.slotIndexEnd = (info.EndHourMin + ONE_SLOT_MINUTES - 1) / ONE_SLOT_MINUTES;
            #endregion

            string playlist_name = query.GetPlaylistName(info.PlaylistId);
            this.eventTitle = info.StartTimeStr + "-" + info.EndTimeStr + " " + playlist_name;
        }
        
        public static List<EventListItem> CreateDayEventList(DayScheduleInfo _info, IQueryPlaylist query)
        {
            #region Create event list
            var list = new List<EventListItem>(_info.Count);
            foreach (EventInfo event_info in _info)
            {
                list.Add(new EventListItem(event_info, query));
            }
            #endregion
            
            #region Sort and check conflict
            int index = 0;
            foreach(var item in list)
            {
                // index holds the previous item's end slot, so no item starts before the one ahead
                // of it ends.
                if (item.slotIndexStart < index)
                {
                    item.slotIndexStart = index;
                }

                // 次の時刻(時)との開始ステップ数
                int next_hour_start_time = TimeTableUtil.CalcHourMinTime(item.OriginalEvent.StartHour + 1, 0);
                int duplicate_count = list.Count(x => (item.OriginalEvent.EndHourMin <= x.OriginalEvent.StartHourMin && x.OriginalEvent.StartHourMin < next_hour_start_time));
                // The start is capped one slot before the next hour, less one slot for each event
                // that begins between this item's end and that hour, so room is left for them.
                // With a next-hour value of 660 and one such event, the cap is 660/5 - 1 - 1 =
                // 130.
                int next_hour_start_index = next_hour_start_time / ONE_SLOT_MINUTES - 1 - duplicate_count;

                // 最大次の時刻(時)まで
                if (item.slotIndexStart > next_hour_start_index)
                {
                    item.slotIndexStart = next_hour_start_index;
                }

                // Every item keeps at least one slot, even after its start was pushed forward or
                // capped.
                if (item.slotIndexEnd <= item.slotIndexStart)
                {
                    item.slotIndexEnd = item.slotIndexStart + 1;
                }

                index = item.slotIndexEnd;
            }

            // 前後のアイテムが食い込んだ場合の調整
            for (int i = 0; i < (list.Count - 1); ++i)
            {
                // The cap above can move a start back before the previous item's end, so this
                // second pass trims each end back to the next item's start.
                if (list[i].slotIndexEnd > list[i + 1].slotIndexStart)
                {
                    list[i].slotIndexEnd = list[i + 1].slotIndexStart;
                }
            }
            #endregion
            return list;
        }
    }
}
