/*
 * Round-trips project settings through the XML writers and readers. Each value is exported into a
 * TestFolder by one object and read back by a new object built on the same path. The first test
 * covers the group, Remocon and play-style files. The second writes a calendar list plus one event
 * file for each month of a ScheduleInfoList, then reads back a single month.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentsManagementApp.Model;
using Xunit;

namespace ContentsManagementApp.Tests
{
    // The writers that saving a project runs, read back as opening a project reads them
    public class ProjectXmlTests
    {
        [Fact]
        public void GroupRemoconAndPlayStyle_RoundTrip()
        {
            using (var dir = new TestFolder())
            {
                // Assert.Equal compares the sequences element by element, so Import must return
                // the names in export order.
                new GroupXml(dir.Path).Export(new List<string> { "PJ-A", "PJ-B" });
                Assert.Equal(new[] { "PJ-A", "PJ-B" }, new GroupXml(dir.Path).Import());

                // The keys are given out of order, 7 before 3, and are read back by key, so the
                // test does not depend on the order they are stored in.
                new RemoconXml(dir.Path).Export(new Dictionary<int, int> { { 7, 2 }, { 3, 1 } });
                var remocon = new RemoconXml(dir.Path).Import();
                Assert.Equal(2, remocon[7]);
                Assert.Equal(1, remocon[3]);

                // Import is asked for style 1, the Number given at export. After reading, only
                // PlayMode and Grouping are checked.
                new PlayStyleXml(dir.Path).Export(new PlayStyle { Number = 1, AppType = "signage", PlayMode = "timetable", Grouping = 1 });
                PlayStyle style = new PlayStyleXml(dir.Path).Import(1);
                Assert.Equal("timetable", style.PlayMode);
                Assert.Equal(1, style.Grouping);
            }
        }

        [Fact]
        public void MonthEventsAndCalendarList_RoundTripKeepsEventsAndLocks()
        {
            using (var dir = new TestFolder())
            {
                var list = new ScheduleInfoList();
                // Every month has a 10th, and AddMonths(1) keeps the 10th, so the events fall on
                // one day in each of two consecutive months.
                var day = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 10);
                list.AddEvent(day, new EventInfo(9, 0, 9, 30, 1));
                list.AddEvent(day, new EventInfo(13, 15, 14, 0, 2));
                // The lock is set after both events are added, so the flag must come back from the
                // month file together with the events.
                list.Get(day).IsLocked = true;
                list.AddEvent(day.AddMonths(1), new EventInfo(20, 0, 21, 0, 1));

                new CalendarListsXml(dir.Path).Export(list);
                foreach (var month in list)
                {
                    // Writes one file for each month key. The read below builds its key with
                    // CalcYearMonth, so this test relies on the two keys matching.
                    new MonthEventXml(dir.Path, month.Key).Export(month.Value);
                }

                var loader = new CalendarListsXml(dir.Path);
                List<int> months = loader.Import();
                var keys = new List<int>();
                foreach (var month in list)
                {
                    keys.Add(month.Key);
                }
                // The month list read back must hold the same keys, in the same order, as
                // enumerating the schedule list.
                Assert.Equal(keys, months);
                // Import is given an all-true array of 50 flags, and the test never varies it.
                var flags = Enumerable.Repeat(true, 50).ToArray();
                var days = new MonthEventXml(dir.Path, MonthEventXml.CalcYearMonth(day.Year, day.Month)).Import(flags);
                // Single fails unless the file holds exactly one day, so the event from the
                // following month must not appear in this month's file.
                DayScheduleInfo read = days.Single();
                Assert.Equal(10, read.Day);
                Assert.True(read.IsLocked);
                Assert.Equal(2, read.Count);
                // Times come back as zero-padded hours and minutes. For example, 9 and 0 read back
                // as "09:00".
                Assert.Equal("09:00-09:30", read[0].StartTimeStr + "-" + read[0].EndTimeStr);
                Assert.Equal("13:15-14:00", read[1].StartTimeStr + "-" + read[1].EndTimeStr);
                Assert.Equal(2, read[1].PlaylistId);
            }
        }
    }
}
