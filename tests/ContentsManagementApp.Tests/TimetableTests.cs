using System;
using ContentsManagementApp.Model;
using Xunit;

namespace ContentsManagementApp.Tests
{
    public class TimetableTests
    {
        // J40: a new event is added to the day; an overlapping one is found as such
        [Fact]
        public void AddEvent_StoresEventAndDetectsOverlap()
        {
            var list = new ScheduleInfoList();
            var date = DateTime.Today;
            list.AddEvent(date, new EventInfo(10, 0, 10, 30, 1));

            DayScheduleInfo day = list.Get(date);
            Assert.Equal(1, day.Count);
            Assert.Equal("10:00", day[0].StartTimeStr);
            Assert.True(day.IsOverlaped(TimeTableUtil.CalcHourMinTime(10, 15), TimeTableUtil.CalcHourMinTime(10, 45)));
            Assert.False(day.IsOverlaped(TimeTableUtil.CalcHourMinTime(10, 30), TimeTableUtil.CalcHourMinTime(11, 0)));
        }
    }
}
