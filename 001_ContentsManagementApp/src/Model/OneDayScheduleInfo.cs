/*
 * Represents one day's schedule: a date, a priority flag and that day's events. Date and Priority
 * raise change notifications through Prism's SetProperty. Assigning a new OneItemSchedule raises
 * none; only the collection's own events report changes to its items.
 */
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;

namespace ContentsManagementApp.Model
{
    public class OneDayScheduleInfo : BindableBase
    {
        private DateTime date;
        public DateTime Date
        {
            get
            {
                return date;
            }
            set
            {
                this.SetProperty(ref this.date, value);
            }

        }

        public ObservableCollection<EventInfo> OneItemSchedule
        {
            get;
            set;
        }

        private bool priority;
        public bool Priority
        {
            get
            {
                return priority;
            }
            set
            {
                this.SetProperty(ref this.priority, value);
            }

        }

        public OneDayScheduleInfo()
        {
            OneItemSchedule = new ObservableCollection<EventInfo>();
        }


        /// <summary>
        /// The copy constructor builds new EventInfo objects from start, end and playlist id, so
        /// editing the copy's events leaves the source's list unchanged.
        /// </summary>
        public OneDayScheduleInfo(OneDayScheduleInfo _info)
        {
            Date = _info.Date;
            Priority = _info.Priority;

            OneItemSchedule = new ObservableCollection<EventInfo>();

            foreach (EventInfo eInfo in _info.OneItemSchedule)
            {
                OneItemSchedule.Add(new EventInfo(eInfo.StartTime, eInfo.EndTime, eInfo.PlaylistId));
            }
        }
    }
}
