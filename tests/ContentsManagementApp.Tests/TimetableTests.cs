/*
 * Exercises ScheduleInfoList and DayScheduleInfo, which store timetable events by date, together
 * with the delete-period and repeat-copy dialog view models. Most tests work on Day, the first of
 * the month after the current one. Tests add events by date and read them back through Get. Get
 * gives null for a date with no schedule, so a null result is how the tests check that a day was
 * cleared.
 */
using System;
using System.Linq;
using ContentsManagementApp.Model;
using ContentsManagementApp.ViewModel;
using Xunit;

namespace ContentsManagementApp.Tests
{
    public class TimetableTests
    {
        /// <summary>
        /// Computed once, when the class is first used. AddMonths(1) on the 1st stays on the 1st,
        /// so 1 December gives 1 January of the next year.
        /// </summary>
        private static readonly DateTime Day = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);

        // A new event is added to the day; an overlapping one is found as such
        [Fact]
        public void AddEvent_StoresEventAndDetectsOverlap()
        {
            var list = new ScheduleInfoList();
            list.AddEvent(Day, new EventInfo(10, 0, 10, 30, 1));

            DayScheduleInfo day = list.Get(Day);
            Assert.Equal(1, day.Count);
            Assert.Equal("10:00", day[0].StartTimeStr);
            // 10:15–10:45 cuts into 10:00–10:30, while 10:30–11:00 only touches its end. The
            // second case counts as no overlap, so an event's end is exclusive.
            Assert.True(day.IsOverlaped(TimeTableUtil.CalcHourMinTime(10, 15), TimeTableUtil.CalcHourMinTime(10, 45)));
            Assert.False(day.IsOverlaped(TimeTableUtil.CalcHourMinTime(10, 30), TimeTableUtil.CalcHourMinTime(11, 0)));
        }

        // The dialog refuses a fifth event in one hour, counting an event that runs into the hour
        [Fact]
        public void CountHourEvents_CountsEventsReachingIntoTheHour()
        {
            var list = new ScheduleInfoList();
            // This event starts in hour 9 but runs to 10:10, so it is counted both for hour 9 and
            // for hour 10.
            list.AddEvent(Day, new EventInfo(9, 50, 10, 10, 1));
            list.AddEvent(Day, new EventInfo(10, 10, 10, 20, 1));
            list.AddEvent(Day, new EventInfo(10, 20, 10, 30, 1));
            var last = new EventInfo(10, 30, 11, 0, 1);
            list.AddEvent(Day, last);

            DayScheduleInfo day = list.Get(Day);
            Assert.Equal(4, day.CountHourEvents(10));
            // Passing an event leaves that event out of the count: the 4 events in hour 10, minus
            // the 10:30 one, gives 3.
            Assert.Equal(3, day.CountHourEvents(10, last));
            Assert.Equal(1, day.CountHourEvents(9));
        }

        // Editing replaces the event found by its start; deleting the last event removes the day
        [Fact]
        public void ModifyAndDeleteEvent()
        {
            var list = new ScheduleInfoList();
            var org = new EventInfo(8, 0, 9, 0, 1);
            list.AddEvent(Day, org);
            list.AddEvent(Day, new EventInfo(12, 0, 13, 0, 1));

            // The replacement at 14:00 sorts after the untouched 12:00 event, so the day stays
            // ordered by start time and the edited event moves from index 0 to index 1.
            list.ModifyEvent(Day, org, new EventInfo(14, 0, 15, 0, 2));
            DayScheduleInfo edited = list.Get(Day);
            Assert.Equal("12:00", edited[0].StartTimeStr);
            Assert.Equal("14:00", edited[1].StartTimeStr);
            Assert.Equal(2, edited[1].PlaylistId);

            // Index 0 is read again before each delete because removing the first event shifts the
            // other one down into its place.
            list.DeleteEvent(Day, list.Get(Day)[0]);
            list.DeleteEvent(Day, list.Get(Day)[0]);
            Assert.Null(list.Get(Day));
        }

        // Copy a day, delete a period over months, locked days are reported
        [Fact]
        public void CopyDeletePeriodAndLocks()
        {
            var list = new ScheduleInfoList();
            list.AddEvent(Day, new EventInfo(10, 0, 11, 0, 1));
            // Stores the day's schedule under a second date. That copy must read back its 10:00
            // event and be unlocked.
            list.Set(Day.AddDays(3), list.Get(Day));
            Assert.Equal("10:00", list.Get(Day.AddDays(3))[0].StartTimeStr);
            Assert.False(list.Get(Day.AddDays(3)).IsLocked);

            var nextMonth = Day.AddMonths(1).AddDays(4);
            list.AddEvent(nextMonth, new EventInfo(7, 0, 8, 0, 1));
            list.Get(nextMonth).IsLocked = true;
            // The range ends exactly on the locked nextMonth day, so the end date counts as part
            // of the range. The range from Day to Day+20 holds no locked day and gives false.
            Assert.True(list.CheckLocked(Day.AddDays(5), nextMonth));
            Assert.False(list.CheckLocked(Day, Day.AddDays(20)));

            // The range runs from the day after Day to the day before nextMonth, across the month
            // boundary. Only Day+3 is cleared, and both neighbouring days keep their schedules.
            list.Delete(Day.AddDays(1), nextMonth.AddDays(-1));
            Assert.NotNull(list.Get(Day));
            Assert.Null(list.Get(Day.AddDays(3)));
            Assert.NotNull(list.Get(nextMonth));

            // The single-date overload clears just that one day.
            list.Delete(Day);
            Assert.Null(list.Get(Day));
        }

        // The dialogs take the dates their text boxes show, and enable OK only when both dates are valid
        [Fact]
        public void PeriodDialogs_TakeTheTypedDates()
        {
            var delete = new DeletePeriodDialogViewModel(new ScheduleInfoList(), new DateTime(2000, 1, 1), new DateTime(2100, 12, 31));
            delete.DeleteStartDate = new DateTime(2030, 4, 10);
            delete.DeleteEndDate = new DateTime(2030, 6, 15);
            // Setting the date also updates the day and month text, so day 10 reads back as "10".
            Assert.Equal("10", delete.SelectStartDay);
            // Day 31 is typed while the month is still April, yet once the month becomes 05 the
            // start date is 31 May 2030. The invalid pair 31 April does not block the valid pair
            // that follows.
            delete.SelectStartDay = "31";
            delete.SelectStartMonth = "05";
            Assert.Equal(new DateTime(2030, 5, 31), delete.DeleteStartDate);
            Assert.True(delete.ExecutButton_IsEnabled);
            // End day 31 in June does not exist, so OK is disabled even though the start, 30 May,
            // is valid.
            delete.SelectEndDay = "31";
            delete.SelectStartDay = "30";
            Assert.False(delete.ExecutButton_IsEnabled);

            var repeat = new RepeatCopyEventsDialogViewModel(new DateTime(2000, 1, 1), new DateTime(2100, 12, 31), new DateTime(2030, 4, 9));
            repeat.RepeatCopyEndDate = new DateTime(2030, 5, 31);
            repeat.SelectStartDay = "31";
            repeat.SelectStartMonth = "05";
            Assert.Equal(new DateTime(2030, 5, 31), repeat.RepeatCopyStartDate);
            // No month has a day 32, so the start date is invalid. End day 30 makes the end date
            // 30 May, which is valid, but OK stays disabled anyway.
            repeat.SelectStartDay = "32";
            repeat.SelectEndDay = "30";
            Assert.False(repeat.ExecutButton_IsEnabled);
        }

        // Weekly repeat copy fills the chosen weekdays, keeps locked days, clears weekdays without a template
        [Fact]
        public void CopyScheduleByWeekly_FollowsTheWeekPattern()
        {
            var list = new ScheduleInfoList();
            DateTime start = Day;
            DateTime end = Day.AddDays(13);
            // Only Monday gets a template. Tuesday is flagged without one, which is the case where
            // days are cleared.
            var template = new DayScheduleInfo(1);
            template.AddEvent(new EventInfo(18, 0, 19, 0, 3));
            var week = new DayScheduleInfo[7];
            week[(int)DayOfWeek.Monday] = template;
            var flags = new bool[7];
            flags[(int)DayOfWeek.Monday] = true;
            flags[(int)DayOfWeek.Tuesday] = true;

            // The first Tuesday among the seven days from start. It gets an event that the weekly
            // copy is expected to remove.
            DateTime tuesday = Enumerable.Range(0, 7).Select(i => start.AddDays(i)).First(d => d.DayOfWeek == DayOfWeek.Tuesday);
            list.AddEvent(tuesday, new EventInfo(6, 0, 7, 0, 1));
            // Six days after that Tuesday is the next Monday, which always falls within the 14-day
            // range. Locking it checks that the copy leaves it alone.
            DateTime lockedMonday = tuesday.AddDays(6);
            list.AddEvent(lockedMonday, new EventInfo(6, 0, 7, 0, 1));
            list.Get(lockedMonday).IsLocked = true;

            list.CopyScheduleByWeekly(start, end, flags, week);

            for (DateTime d = start; d <= end; d = d.AddDays(1))
            {
                DayScheduleInfo info = list.Get(d);
                // Expected result: the locked Monday keeps its own 06:00 event. Other Mondays get
                // a single copy of the 18:00 template with playlist 3. Every other date has no
                // schedule, including the Tuesday that had an event.
                if (d == lockedMonday)
                {
                    Assert.Equal("06:00", info[0].StartTimeStr);
                }
                else if (d.DayOfWeek == DayOfWeek.Monday)
                {
                    Assert.Equal(1, info.Count);
                    Assert.Equal(3, info[0].PlaylistId);
                }
                else
                {
                    Assert.Null(info);
                }
            }
        }
    }
}
