using System;
using System.Collections.Generic;
using ContentsManagementApp.Model;
using Xunit;
using EventListItem = ContentsManagementApp.ViewModel.EventListItem;

namespace ContentsManagementApp.Tests
{
    // The selected day's event bars (1 minute = 1 unit of height, 5-minute slots)
    public class EventListItemTests
    {
        private class Playlists : IQueryPlaylist
        {
            public bool IsEmpty() { return false; }
            public string GetPlaylistName(int playlistId) { return "PL" + playlistId; }
            public PlaylistNameAndID[] GetPlaylistNameList() { return new PlaylistNameAndID[0]; }
        }

        private static List<EventListItem> Layout(params EventInfo[] events)
        {
            var day = new DayScheduleInfo(1);
            foreach (var e in events)
            {
                day.AddEvent(e);
            }
            return EventListItem.CreateDayEventList(day, new Playlists());
        }

        // An end rounded up to the next slot overlaps the following event, which then starts below it.
        [Fact]
        public void OverlappingEvent_StartsAfterRoundedEnd()
        {
            var list = Layout(new EventInfo(10, 7, 10, 20, 2), new EventInfo(10, 0, 10, 7, 1));

            Assert.Equal(new[] { 600, 610 }, new[] { list[0].EventStart, list[1].EventStart });
            Assert.Equal(new[] { 10, 10 }, new[] { list[0].EventSpan, list[1].EventSpan });
            Assert.Equal("10:00-10:07 PL1", list[0].ToolTip);
        }

        // Events at the end of one hour stay within it: each later one keeps a slot, earlier bars are cut short.
        [Fact]
        public void SameHourEvents_StayInTheirHour()
        {
            var list = Layout(new EventInfo(10, 0, 10, 57, 1), new EventInfo(10, 57, 10, 58, 2), new EventInfo(10, 58, 10, 59, 3));

            Assert.Equal(new[] { 600, 650, 655 }, new[] { list[0].EventStart, list[1].EventStart, list[2].EventStart });
            Assert.Equal(new[] { 50, 5, 5 }, new[] { list[0].EventSpan, list[1].EventSpan, list[2].EventSpan });
            Assert.Equal("10:00-10:57 PL1", list[0].PlaylistName);
            Assert.Null(list[2].PlaylistName);
        }
    }
}
