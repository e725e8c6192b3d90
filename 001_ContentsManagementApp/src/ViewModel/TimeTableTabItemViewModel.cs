/*
 * Builds the data behind a timetable tab: a month calendar whose day cells each show a short list
 * of scheduled playlist events with a lock icon, plus a one-day event list for the selected date.
 * Day-cell view models come from a fixed pool managed by DayButtonViewModelManager, keyed by a
 * date number and recycled when the pool runs out. TimeTableTabItemViewModel turns commands and
 * dialog results into changes on the shared ScheduleInfoList, then rebuilds its own event list and
 * clears the affected day cells. After each clear it swaps between two wrapper objects so bindings
 * ask for fresh cells. Init must run before any command, because nearly every handler reads the
 * schedule and playlist query stored there.
 */
using ContentsManagementApp.Model;
using ContentsManagementApp.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// One line of a calendar day cell. The start text and the playlist name are read once, when
    /// the object is built, so later renames show only after the cell is rebuilt.
    /// </summary>
    public class EventDispViewModel
    {
        public string StartTime { get; private set; }
        public string PlaylistName { get; private set; }

        public EventDispViewModel(EventInfo info, IQueryPlaylist query)
        {
            StartTime = info.StartTimeStr;
            // The playlist is looked up by id through the query, so the cell stores a name rather
            // than the id.
            PlaylistName = query.GetPlaylistName(info.PlaylistId);
        }
    }

    //カレンダーの日表示に貼り付けるユーザーコントロールのデータコンテクスト
    public class CalendarDayButtonViewModel
    {
        /// <summary>
        /// Holds the date as yyyymmdd, for example 20240305, and is used only by ToString. It stays
        /// 0 while the instance sits unused in the pool.
        /// </summary>
        private int dateForDebug;

        /// <summary>
        /// Set never keeps more than this many events for a day, however many the schedule holds.
        /// </summary>
        private const int MaxRow = 16;

        public BitmapImage LockIcon { get; private set; }
        /// <summary>
        /// Stays null until Set runs, and GetDispList reports that null to its caller.
        /// </summary>
        private List<EventDispViewModel> eventList { get; set; }
        /// <summary>
        /// Holds the last prefix built by GetDispList so that repeated calls with the same row
        /// count reuse one list object.
        /// </summary>
        private List<EventDispViewModel> dispListCache { get; set; }

        public override string ToString()
        {
            return dateForDebug.ToString();
        }

        /// <summary>
        /// Pool entries start empty: no icon, no events, and GetDispList returns null until Set is
        /// called.
        /// </summary>
        public CalendarDayButtonViewModel()
        {
            dateForDebug = 0;
            LockIcon = null;
            eventList = null;

            dispListCache = null;
        }

        //nullインスタンス用のコンストラクタ
        public CalendarDayButtonViewModel(BitmapImage unlockIcon)
            : this()
        {
            // Shared by every date that has no schedule, so it carries only the unlocked icon and
            // never receives events.
            LockIcon = unlockIcon;
        }


        //遅延初期化のSetメソッド
        public void Set(int dateInt, BitmapImage lockIcon, DayScheduleInfo daySchedule, IQueryPlaylist query)
        {
            // Set refills a pooled instance for a new date, replacing whatever date it showed
            // before.
            dateForDebug = dateInt;

            LockIcon = lockIcon;

            // A day with 20 events keeps only the first 16, in the order the day schedule indexes
            // them.
            int nextLoopCount = daySchedule.Count;
            if (nextLoopCount > MaxRow)
            {
                nextLoopCount = MaxRow;
            }

            eventList = new List<EventDispViewModel>(nextLoopCount);
            for (int i = 0; i < nextLoopCount; i++)
            {
                eventList.Add(new EventDispViewModel(daySchedule[i], query));
            }
            // The old prefix belongs to the previous date, so it is dropped here and rebuilt on
            // the next GetDispList call.
            dispListCache = null;
        }

        /// <summary>
        /// Returns the whole list when it fits in maxRow rows; otherwise it returns its first
        /// maxRow entries. With 10 events and maxRow 4 it builds a 4-item copy and caches it; a
        /// later call with 4 returns that same copy, while a call with 6 builds and caches a new
        /// one.
        /// </summary>
        public List<EventDispViewModel> GetDispList(int maxRow)
        {
            if (eventList == null)
            {
                return null;
            }
            if (eventList.Count <= maxRow)
            {
                return eventList;
            }

            // The null-conditional makes a missing cache compare as not equal, so a cache only of
            // the same length is reused.
            if (dispListCache?.Count == maxRow)
            {
                return dispListCache;
            }

            dispListCache = eventList.GetRange(0, maxRow);
            return dispListCache;
        }
    }

    //ここから
    public class DayButtonViewModelManager
    {
        /// <summary>
        /// Size of the pool; all of these instances are built up front in the constructor.
        /// </summary>
        private const int NumInstance = 256;
        /// <summary>
        /// Cells in use, keyed by GetDateKey. The keys stay sorted, so the first and last entries
        /// are the earliest and latest cached dates.
        /// </summary>
        private SortedList<int, CalendarDayButtonViewModel> usedList;
        /// <summary>
        /// Free instances. Each instance is in exactly one of the two collections, and clearing
        /// moves it back here.
        /// </summary>
        private Queue<CalendarDayButtonViewModel> emptyQueue;

        ScheduleInfoList scheduleList;
        IQueryPlaylist queryPlaylist;

        BitmapImage bmpUnlock;
        BitmapImage bmpLock;

        /// <summary>
        /// Returned for days without a schedule. It is never put into either collection, so
        /// clearing the cache never recycles it.
        /// </summary>
        CalendarDayButtonViewModel nullInstance;

        /// <summary>
        /// Gives each month 31 slots and each year 372 slots, so the order of the keys follows the
        /// order of the dates, with gaps after short months. For 2024-03-05 the key is 2024*372 +
        /// 2*31 + 4 = 752994. Get relies on this order to compare distances between dates.
        /// </summary>
        public static int GetDateKey(DateTime date)
        {
            return date.Year * 372 + (date.Month - 1) * 31 + date.Day - 1;
        }

        /// <summary>
        /// All pooled instances and both icons are created once; Set later only assigns the icons
        /// and never loads them again.
        /// </summary>
        public DayButtonViewModelManager()
        {
            usedList = new SortedList<int, CalendarDayButtonViewModel>(NumInstance);
            emptyQueue = new Queue<CalendarDayButtonViewModel>(NumInstance);
            for (int i = 0; i < NumInstance; i++)
            {
                emptyQueue.Enqueue(new CalendarDayButtonViewModel());
            }

            bmpUnlock = new BitmapImage(new Uri("pack://application:,,,/Image/priorityOFF.png"));
            bmpLock = new BitmapImage(new Uri("pack://application:,,,/Image/priority.png"));

            nullInstance = new CalendarDayButtonViewModel(bmpUnlock);
        }

        /// <summary>
        /// Any cell already built from an earlier schedule is sent back to the pool here, so new
        /// cells are filled only from the schedule passed in.
        /// </summary>
        public void Initialize(ScheduleInfoList schedule, IQueryPlaylist query)
        {
            scheduleList = schedule;
            queryPlaylist = query;

            ClearAllCache();
        }

        /// <summary>
        /// Moves every cached cell back to the free queue. The objects stay allocated and are
        /// refilled by the next Set.
        /// </summary>
        public void ClearAllCache()
        {
            foreach (var item in usedList)
            {
                emptyQueue.Enqueue(item.Value);
            }
            usedList.Clear();
        }

        /// <summary>
        /// Frees the cell for one date, if one is cached, so the next Get rebuilds it from the
        /// current schedule.
        /// </summary>
        public void ClearCache(DateTime date)
        {
            int key = GetDateKey(date);
            CalendarDayButtonViewModel instance = null;
            usedList.TryGetValue(key, out instance);
            if (instance != null)
            {
                emptyQueue.Enqueue(instance);
                usedList.Remove(key);
            }
        }

        /// <summary>
        /// Frees every cached cell whose key lies between the two dates, both ends included. The
        /// keys are sorted, so the loop skips keys below the range and stops at the first key above
        /// it.
        /// </summary>
        public void ClearCache(DateTime startDate, DateTime endDate)
        {
            int startKey = GetDateKey(startDate);
            int endKey = GetDateKey(endDate);

            List<int> keyList = new List<int>(usedList.Count);

            foreach (var item in usedList)
            {
                if (item.Key < startKey)
                {
                    continue;
                }
                else if (endKey < item.Key)
                {
                    break;
                }

                emptyQueue.Enqueue(item.Value);
                keyList.Add(item.Key);
            }

            // Keys are collected first because a SortedList cannot be changed while it is
            // enumerated. Removing the highest key first means each removal shifts fewer entries
            // in the list's backing arrays.
            keyList.Reverse();
            keyList.ForEach(x => usedList.Remove(x));
        }

        /// <summary>
        /// Returns the cached cell when there is one. Otherwise it picks an instance, from the free
        /// queue or by evicting one, and fills it from the day's schedule before caching it.
        /// </summary>
        public CalendarDayButtonViewModel Get(DateTime date)
        {
            int key = GetDateKey(date);
            CalendarDayButtonViewModel instance = null;
            usedList.TryGetValue(key, out instance);

            if (instance != null)
            {
                return instance;
            }

            DayScheduleInfo day = ProjectDataManager.GetInstance().ScheduleList.Get(date);

            // A date without a schedule gets the shared empty cell and takes no pool slot.
            if (day == null)
            {
                return nullInstance;
            }

            // The queue empties only after NumInstance dates are cached; from then on one cached
            // date must be given up.
            if (emptyQueue.Count > 0)
            {
                instance = emptyQueue.Dequeue();
            }
            else
            {
                //最初と最後を比較して、対象日から遠いほうを再利用する。
                int d1 = usedList.First().Key;
                int d2 = usedList.Last().Key;

                // The new key is compared with the midpoint of the cached range, and the end
                // farther from it is evicted. With cached keys 100 to 300 and a new key 150, 300 <
                // 400, so the cell for key 300 is reused.
                if (key * 2 < d1 + d2)
                {
                    instance = usedList.Last().Value;
                    usedList.Remove(d2);
                }
                else
                {
                    instance = usedList.First().Value;
                    usedList.Remove(d1);
                }
            }

            // For 2024-03-05 this gives 20240305, the value that ToString returns.
            int intDate = date.Year * 10000 + date.Month * 100 + date.Day;
            // The icon follows the day's lock flag at the time of the fill, so a change to the
            // lock later needs ClearCache before the cell shows it.
            instance.Set(intDate, day.IsLocked ? bmpLock : bmpUnlock, day, queryPlaylist);

            usedList.Add(key, instance);

            return instance;
        }
    }

    /// <summary>
    /// Exposes only Get from the manager. Two of these wrap the same manager so that the view model
    /// can swap the reference it binds.
    /// </summary>
    public class DayButtonVMMgrWrapper
    {
        DayButtonViewModelManager _mgr;

        public CalendarDayButtonViewModel Get(DateTime date)
        {
            return _mgr.Get(date);
        }

        public DayButtonVMMgrWrapper(DayButtonViewModelManager src)
        {
            _mgr = src;
        }
    }
    //ここまで

    //タイムテーブルタブのビューモデル
    public class TimeTableTabItemViewModel : Prism.Mvvm.BindableBase
    {
        private DateTime _periodStartDate;
        public DateTime PeriodStartDate
        {
            get { return _periodStartDate; }
            set { SetProperty(ref _periodStartDate, value); }
        }

        private DateTime _periodEndDate;
        public DateTime PeriodEndDate
        {
            get { return _periodEndDate; }
            set { SetProperty(ref _periodEndDate, value); }
        }

        //今表示しているカレンダーの日付
        private DateTime displayDate;
        /// <summary>
        /// The setter below ignores any value that differs from SelectedDate, so the calendar's
        /// shown date can only move together with the selection.
        /// </summary>
        public DateTime DisplayDate
        {
            get { return displayDate; }
            set
            {
                if (SelectedDate.CompareTo(value) == 0)
                {
                    SetProperty(ref displayDate, value);
                }
            }
        }

        //今選択しているカレンダーの日付
        private DateTime selectedDate;
        public DateTime SelectedDate
        {
            get { return selectedDate; }
            set { SetProperty(ref selectedDate, value); }
        }

        //選択した日付のイベントリストのタイトル
        private string oneDayScheduleView_Title;
        public string OneDayScheduleView_Title
        {
            get { return oneDayScheduleView_Title; }
            set { SetProperty(ref oneDayScheduleView_Title, value); }
        }


        //左端に置く時間のラベルのリスト
        public List<string> TimeScale_List { get; private set; }

        //現在の選択日において、実際に表示する色付きバーのリスト.
        private List<EventListItem> eventList;
        public List<EventListItem> EventList
        {
            get { return eventList; }
            set { SetProperty(ref eventList, value); }
        }

        private int eventList_SelectedIndex;
        public int EventList_SelectedIndex
        {
            get { return eventList_SelectedIndex; }
            set
            {
                // SetProperty returns true only when the index really changed, so
                // SelectedEventExists is recomputed only then; -1 makes it false.
                var r = SetProperty(ref eventList_SelectedIndex, value);
                if (r)
                {
                    SelectedEventExists = (EventList_SelectedIndex >= 0);
                }
            }
        }

        private int scrollOffset;
        public int ScrollOffset
        {
            get { return scrollOffset; }
            set
            {
                // PropertyChanged is raised even when the value is the same, so the view scrolls
                // again to the same offset when asked.
                scrollOffset = value;
                OnPropertyChanged("ScrollOffset");
            }
        }

        //Ctrl.Lock_IsEnableを制御するプロパティ
        private bool lock_IsEnabled;
        public bool Lock_IsEnabled
        {
            get { return lock_IsEnabled; }
            set { SetProperty(ref lock_IsEnabled, value); }
        }

        //Ctrl.Lock_IsCheckedプロパティ(IsLocked判定はここでする)
        private bool lock_IsChecked;
        public bool Lock_IsChecked
        {
            get { return lock_IsChecked; }
            set
            {
                // The flag lives on the selected day's schedule. When the checkbox differs from
                // the day, the day is changed, its calendar cell is refreshed and ModifiedEvent is
                // raised. When UpdateEventList copies the day's own flag back here, the values
                // already match and only the checkbox changes.
                if (lock_IsChecked != value)
                {
                    DayScheduleInfo day = scheduleInfo.Get(SelectedDate);
                    if (day != null)
                    {
                        if (day.IsLocked != value)
                        {
                            day.IsLocked = value;
                            RaiseDayButtonUpdate(SelectedDate);

                            // プロジェクトの適用
                            if (ModifiedEvent != null)
                                ModifiedEvent(this, EventArgs.Empty);
                        }
                        SetProperty(ref lock_IsChecked, value);
                    }
                    else //選択日にスケージュールがない場合はFalseの状態から変更しない
                    {
                        // A date with no schedule has nothing to lock, so the checkbox is forced
                        // back to unchecked.
                        SetProperty(ref lock_IsChecked, false);
                    }
                }
            }
        }

        //Delete,EditのButtonの活性状態をきめる条件
        //Null:false Empty:false Exist:true

        private bool dayEventExists;
        public bool DayEventExists
        {
            get { return dayEventExists; }
            set { SetProperty(ref dayEventExists, value); }
        }

        private bool selectedEventExists;
        public bool SelectedEventExists
        {
            get { return selectedEventExists; }
            set { SetProperty(ref selectedEventExists, value); }
        }

        #region コマンド
        public ICommand PreviousMonthButtonClickCommand { get; private set; }
        public ICommand NextMonthButtonClickCommand { get; private set; }
        public ICommand SyncSettingButtonClickCommand { get; private set; }
        public ICommand CalendarMouseDoubleClickCommand { get; private set; }
        public ICommand CalendarSelectedDateChangeCommand { get; private set; }
        public ICommand CalendarLockButtonClickCommand { get; set; }

        public ICommand CopyButtonClickCommand { get; set; }
        public ICommand RepeatButtonClickCommand { get; set; }
        public ICommand DeleteOneDayButtonClickCommand { get; set; }
        public ICommand DeletePeriodButtonClickCommand { get; set; }

        public ICommand EventListPreviewMouseUpCommand { get; set; }
        public ICommand EventListMouseDoubleClickCommand { get; set; }
        public ICommand NewEventButtonClickCommand { get; set; }
        public ICommand DeleteEventButtonClickCommand { get; set; }
        public ICommand EditEventButtonClickCommand { get; set; }
        #endregion
        #region DI
        private ScheduleInfoList scheduleInfo { get; set; }
        private IQueryPlaylist queryPlaylist { get; set; }
        private List<string> groupList { get; set; }

        private IDialogService dlgNewEvent { get; set; }
        private IDialogService dlgCopyEvent { get; set; }
        private IDialogService dlgRepeatCopy { get; set; }
        private IDialogService dlgDeletePeriod { get; set; }
        private IDialogService dlgSyncSetting { get; set; }
        #endregion

        #region TimeTableUC DataPacks

        /// <summary>
        /// Shared pool of calendar cells; the two wrappers in wrapperInstance both point at it.
        /// </summary>
        DayButtonViewModelManager dayButtonVMManager;
        DayButtonVMMgrWrapper dayButtonVMMgrWrapper;
        DayButtonVMMgrWrapper[] wrapperInstance;

        public DayButtonVMMgrWrapper DayButtonManager
        {
            get { return dayButtonVMMgrWrapper; }
            private set { SetProperty(ref dayButtonVMMgrWrapper, value); }
        }

        /// <summary>
        /// Clears the cell for one date, then swaps the bound wrapper. Assigning the same object
        /// again would not raise PropertyChanged through SetProperty, so the swap is what makes
        /// bindings call Get again and pick up the rebuilt cell.
        /// </summary>
        void RaiseDayButtonUpdate(DateTime day)
        {
            dayButtonVMManager.ClearCache(day);
            DayButtonManager = DayButtonManager == wrapperInstance[0] ? wrapperInstance[1] : wrapperInstance[0];
        }

        /// <summary>
        /// Same as the one-day form, but clears every cached cell from dayStart to dayEnd, both
        /// ends included.
        /// </summary>
        void RaiseDayButtonUpdate(DateTime dayStart, DateTime dayEnd)
        {
            dayButtonVMManager.ClearCache(dayStart, dayEnd);
            DayButtonManager = DayButtonManager == wrapperInstance[0] ? wrapperInstance[1] : wrapperInstance[0];
        }
        #endregion

        public TimeTableTabItemViewModel(IDialogService _dlgNewEvent, IDialogService _dlgCopyEvent, IDialogService _dlgRepeatCopy, IDialogService _dlgDeletePeriod, IDialogService _dlgSyncSetting)
        {
            dayButtonVMManager = new DayButtonViewModelManager();

            // Both wrappers delegate to the same manager; only their reference identity differs,
            // and RaiseDayButtonUpdate swaps between them.
            wrapperInstance = new DayButtonVMMgrWrapper[2]; //for wpf-bindiong trick
            wrapperInstance[0] = new DayButtonVMMgrWrapper(dayButtonVMManager);
            wrapperInstance[1] = new DayButtonVMMgrWrapper(dayButtonVMManager);
            DayButtonManager = wrapperInstance[0];

            EventList = new List<EventListItem>();

            #region ダイアログサービス
            dlgNewEvent = _dlgNewEvent;
            dlgCopyEvent = _dlgCopyEvent;
            dlgRepeatCopy = _dlgRepeatCopy;
            dlgDeletePeriod = _dlgDeletePeriod;
            dlgSyncSetting = _dlgSyncSetting;
            #endregion

            #region Command初期化
            PreviousMonthButtonClickCommand = new Prism.Commands.DelegateCommand(PreviousMonthButtonClicked);
            NextMonthButtonClickCommand = new Prism.Commands.DelegateCommand(NextMonthButtonClicked);
            SyncSettingButtonClickCommand = new Prism.Commands.DelegateCommand(SyncSettingButtonClicked);
            CalendarMouseDoubleClickCommand = new Prism.Commands.DelegateCommand(CalendarMouseDoubleClicked);
            CalendarSelectedDateChangeCommand = new Prism.Commands.DelegateCommand(CalendarSelectedDateChanged);
            CalendarLockButtonClickCommand = new Prism.Commands.DelegateCommand<object>(CalendarLockButtonClicked);

            CopyButtonClickCommand = new Prism.Commands.DelegateCommand(CopyButtonClicked);
            RepeatButtonClickCommand = new Prism.Commands.DelegateCommand(RepeatButtonClicked);
            DeleteOneDayButtonClickCommand = new Prism.Commands.DelegateCommand(DeleteOneDayButtonClicked);
            DeletePeriodButtonClickCommand = new Prism.Commands.DelegateCommand(DeletePeriodButtonClicked);

            EventListPreviewMouseUpCommand = new Prism.Commands.DelegateCommand<object>(EventListPreviewMouseUp);
            EventListMouseDoubleClickCommand = new Prism.Commands.DelegateCommand<object>(EventListMouseDoubleClicked);
            NewEventButtonClickCommand = new Prism.Commands.DelegateCommand(NewEventButtonClicked);
            DeleteEventButtonClickCommand = new Prism.Commands.DelegateCommand(DeleteEventButtonClicked);
            EditEventButtonClickCommand = new Prism.Commands.DelegateCommand(EditEventButtonClicked);
            #endregion

            #region 時刻ラベル初期化
            // Builds 24 labels, from "00:00" to "23:00", for the hour scale beside the event list.
            TimeScale_List = new List<string>(24);
            for (int i = 0; i < 24; i++)
            {
                this.TimeScale_List.Add(String.Format("{0:D2}:00", i));
            }
            #endregion
        }

        /// <summary>
        /// Raised after each change to the schedule or to the group list so the owner can apply the
        /// project.
        /// </summary>
        public event EventHandler ModifiedEvent;

        /// <summary>
        /// Stores the schedule, the groups and the playlist query that every command handler reads.
        /// It must run before any command, and it selects today's date.
        /// </summary>
        public void Init(ScheduleInfoList schedule, List<string> group, IQueryPlaylist query)
        {
            scheduleInfo = schedule;
            groupList = group;
            queryPlaylist = query;

            PeriodStartDate = schedule.PeriodStartDate;
            PeriodEndDate = schedule.PeriodEndDate;
            SelectedDate = DateTime.Today;

            // Initialize sends back every cached cell built from a previous schedule before the
            // calendar binds again.
            dayButtonVMManager.Initialize(schedule, query);

            RaiseDayButtonUpdate(SelectedDate);
            // Called directly because assigning SelectedDate does not run the selection-change
            // command, which sets the title, the shown date and the event list.
            CalendarSelectedDateChanged(); //明示的に呼び出しておく。

            // Starts with no event selected, so SelectedEventExists is false.
            EventList_SelectedIndex = -1;
        }

        /// <summary>
        /// Drops every cached cell and rebuilds the list, for when the schedule or the playlists
        /// changed outside this view model.
        /// </summary>
        public void Refresh()
        {
            dayButtonVMManager.ClearAllCache();
            RaiseDayButtonUpdate(SelectedDate);
            UpdateEventList();
        }

        #region Execute Methods

        public void PreviousMonthButtonClicked()
        {
            // AddMonths keeps the day when it can and otherwise clamps it to the month's end; for
            // example March 31 moves to the last day of February. The move is made only if the
            // result lies within the period, both ends included.
            DateTime datePrev = this.SelectedDate.AddMonths(-1);
            if (0 <= datePrev.CompareTo(PeriodStartDate) && datePrev.CompareTo(PeriodEndDate) <= 0)
            {
                this.SelectedDate = datePrev;
            }
        }

        public void NextMonthButtonClicked()
        {
            DateTime dateNext = this.SelectedDate.AddMonths(1);
            if (0 <= dateNext.CompareTo(PeriodStartDate) && dateNext.CompareTo(PeriodEndDate) <= 0)
            {
                this.SelectedDate = dateNext;
            }
        }

        public void SyncSettingButtonClicked()
        {
            // The dialog starts from the current groups. On OK the shared list is emptied and
            // refilled in place, so other holders of the same list object see the result.
            SyncSettingDialogViewModel dlgModel = new SyncSettingDialogViewModel(groupList);
            dlgModel.Init();
            if (dlgSyncSetting.ShowDialog(dlgModel))
            {
                groupList.Clear();
                groupList.AddRange(dlgModel.ResultList);

                // プロジェクトの適用
                if (ModifiedEvent != null)
                    ModifiedEvent(this, EventArgs.Empty);
            }
        }

        public void CalendarMouseDoubleClicked()
        {
            // New events can be added only while the selected day is unlocked; the dialog opens at
            // 00:00.
            if (Lock_IsChecked == false)
            {
                ShowNewEventDialog(0, 0);
            }
        }

        public void CalendarSelectedDateChanged()
        {
            // The date is formatted as month/day and inserted into the localized title template.
            OneDayScheduleView_Title = string.Format(
                                        App.LoadString("TIME_TABLE_EVENT"),
                                        SelectedDate.ToString("MM/dd"));

            DisplayDate = SelectedDate;
            
            //リストの中身を更新
            UpdateEventList();
        }

        void UpdateEventList()
        {
            // Rebuilds the one-day bars from the selected date. A missing day gives an empty list
            // and disables the day's Delete and Edit buttons.
            DayScheduleInfo daySchedule = scheduleInfo.Get(SelectedDate);
            if (daySchedule != null)
            {
                EventList = EventListItem.CreateDayEventList(daySchedule, queryPlaylist);

                DayEventExists = true;
                // Copies the day's flag to the checkbox; the setter finds the values equal and
                // leaves the schedule unchanged.
                Lock_IsChecked = daySchedule.IsLocked;
            }
            else
            {
                EventList = new List<EventListItem>();
                DayEventExists = false;
                Lock_IsChecked = false;
            }
        }

        public void CalendarLockButtonClicked(object _date)
        {
            // The command parameter must be a boxed DateTime. For the selected date the toggle
            // goes through Lock_IsChecked so the checkbox and the model stay in step.
            DateTime date = (DateTime)_date;
            if (SelectedDate.CompareTo(date) == 0)
            {
                Lock_IsChecked = !Lock_IsChecked;
            }
            else
            {
                DayScheduleInfo sc = scheduleInfo.Get(date);
                if (sc != null)
                {
                    // For any other date the flag is flipped on the model directly; its cell is
                    // cleared so the icon is redrawn.
                    sc.IsLocked = (sc.IsLocked == true) ? false : true;
                    RaiseDayButtonUpdate(date);

                    // プロジェクトの適用
                    if (ModifiedEvent != null)
                        ModifiedEvent(this, EventArgs.Empty);
                }
            }
        }

        private void CopyButtonClicked()
        {
            CopyEventDialogViewModel dlgModel = new CopyEventDialogViewModel(scheduleInfo,
                                                    SelectedDate, PeriodStartDate, PeriodEndDate);

            if (dlgCopyEvent.ShowDialog(dlgModel))
            {
                // A copy onto the same day would change nothing, so it returns without changes or
                // events.
                if (TimeTableUtil.IsSameDay(SelectedDate, dlgModel.SelectedTargetDate))
                {
                    return;
                }

                DayScheduleInfo daySchedule = scheduleInfo.Get(SelectedDate);

                if (daySchedule == null)//コピー元のスケージュールが存在しない場合、コピー先にも存在しない。
                {
                    return;
                }

                //単純に新しいキーを作るのは良くない。
                //オブジェクトが存在しているとは限らないから。(事前にFromでnullが保存されているとは限らない).
                scheduleInfo.Set(dlgModel.SelectedTargetDate, daySchedule);
                // Only the target date's cell is cleared; the source day and the selected day's
                // list are left unchanged.
                RaiseDayButtonUpdate(dlgModel.SelectedTargetDate);


                // プロジェクトの適用
                if (ModifiedEvent != null)
                    ModifiedEvent(this, EventArgs.Empty);
            }
        }

        private void RepeatButtonClicked()
        {
            RepeatCopyEventsDialogViewModel dlgModel =
                new RepeatCopyEventsDialogViewModel(PeriodStartDate, PeriodEndDate, SelectedDate);

            if (dlgRepeatCopy.ShowDialog(dlgModel))
            {
                // Index 0 is Sunday, which matches the numbering of DayOfWeek, so
                // CopyScheduleByWeekly can index both arrays by a date's weekday.
                bool[] RepeatCopyTargetDays = new bool[7];
                RepeatCopyTargetDays[0] = dlgModel.Sun_IsChecked;
                RepeatCopyTargetDays[1] = dlgModel.Mon_IsChecked;
                RepeatCopyTargetDays[2] = dlgModel.Tue_IsChecked;
                RepeatCopyTargetDays[3] = dlgModel.Wen_IsChecked;
                RepeatCopyTargetDays[4] = dlgModel.Thu_IsChecked;
                RepeatCopyTargetDays[5] = dlgModel.Fri_IsChecked;
                RepeatCopyTargetDays[6] = dlgModel.Sat_IsChecked;

                DayScheduleInfo[] origins = new DayScheduleInfo[7];
                switch (dlgModel.CopyMethod)
                {
                    case RepeatCopyEventsDialogViewModel.RepeatCopyMethod.Method_Daily:
                        {
                            // Daily mode uses the selected day as the source for all seven
                            // weekdays. If that day has no schedule, every source entry is null.
                            DayScheduleInfo daySchedule = scheduleInfo.Get(SelectedDate);
                            for (int i = 0; i < origins.Length; i++)
                            {
                                origins[i] = daySchedule;
                            }
                            break;
                        }
                    case RepeatCopyEventsDialogViewModel.RepeatCopyMethod.Method_Weekly:
                        {
                            for (int i = 0; i < origins.Length; i++)
                            {
                                // Weekly mode reads the seven days that start at the selected date
                                // and files each one under its weekday. If the selected date is a
                                // Wednesday, i = 0 fills origins[3] and i = 4 fills origins[0]
                                // with the following Sunday. Days without a schedule leave null
                                // entries.
                                DateTime copyDate = SelectedDate.AddDays(i);
                                origins[(int)(copyDate.DayOfWeek)] = scheduleInfo.Get(copyDate);
                            }
                            break;
                        }
                }

                // With any CopyMethod other than the two cases above, origins stays all null.
                scheduleInfo.CopyScheduleByWeekly(dlgModel.RepeatCopyStartDate, dlgModel.RepeatCopyEndDate,
                    RepeatCopyTargetDays, origins);

                // Clears every cached cell in the copied range so the calendar shows the copies.
                RaiseDayButtonUpdate(dlgModel.RepeatCopyStartDate, dlgModel.RepeatCopyEndDate);

                // プロジェクトの適用
                if (ModifiedEvent != null)
                    ModifiedEvent(this, EventArgs.Empty);
            }
        }

        private void DeleteOneDayButtonClicked()
        {
            DayScheduleInfo daySchedule = scheduleInfo.Get(SelectedDate);
            if (daySchedule == null)
            {
                return;
            }

            string caption = App.LoadString("TIME_TABLE_DELETE_QUESTION_MESSAGE_CAPTION");
            string msg = "";

            // A locked day still can be deleted, but the warning line is put before the question.
            if (daySchedule.IsLocked)
            {
                msg = App.LoadString("TIME_TABLE_COMMON_MESSAGE_LOCK") + "\n";
            }

            msg += App.LoadString("TIME_TABLE_DELETE_QUESTION_MESSAGE_BODY");

            // Cancel is the default answer, so only an explicit OK deletes the day.
            if (App.ShowMessageBox(msg, caption, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) != MessageBoxResult.OK)
            {
                return;
            }

            scheduleInfo.Delete(SelectedDate);
            // Rebuilds the list, which is now empty for this date, and clears its calendar cell.
            UpdateDaySchedule();
            RaiseDayButtonUpdate(SelectedDate);

            // プロジェクトの適用
            if (ModifiedEvent != null)
                ModifiedEvent(this, EventArgs.Empty);
        }

        private void DeletePeriodButtonClicked()
        {
            DeletePeriodDialogViewModel dlgModel =
                new DeletePeriodDialogViewModel(scheduleInfo, PeriodStartDate, PeriodEndDate);

            if (dlgDeletePeriod.ShowDialog(dlgModel))
            {
                // Both dates come from the dialog, and the same range is then cleared from the
                // cell cache.
                scheduleInfo.Delete(dlgModel.DeleteStartDate, dlgModel.DeleteEndDate);
                UpdateDaySchedule();

                RaiseDayButtonUpdate(dlgModel.DeleteStartDate, dlgModel.DeleteEndDate);

                // プロジェクトの適用
                if (ModifiedEvent != null)
                    ModifiedEvent(this, EventArgs.Empty);
            }
        }


        public void EventListPreviewMouseUp(object _parameter)
        {
            // Acts only on a click over the bar that is already selected, and then scrolls to that
            // bar's top.
            if (EventList_SelectedIndex < 0)
            {
                return;
            }

            ListBox clickedList = _parameter as ListBox;
            if (clickedList == null)
            {
                return;
            }

            // The position is relative to the list box, so X below 0 or beyond ActualWidth means
            // the click fell outside it horizontally.
            Point clickPoint = Mouse.GetPosition(clickedList);
            //リスト外クリック
            if (clickPoint.X < 0 || clickedList.ActualWidth < clickPoint.X)
            {
                return;
            }

            // The bar's EventStart and EventEnd are compared with the Y position below, so they
            // are in the same units as the pointer position inside the list box.
            EventListItem item = EventList[EventList_SelectedIndex];

            //選択アイテム以外のY座標
            if (clickPoint.Y < item.EventStart || item.EventEnd < clickPoint.Y)
            {
                return;
            }

            // The value is set even when it is unchanged, and the setter still raises a
            // notification, so the view scrolls back to the bar.
            ScrollOffset = item.EventStart;
        }

        public void EventListMouseDoubleClicked(object _parameter)
        {
            ListBox clickedList = _parameter as ListBox;
            if (clickedList == null)
            {
                return;
            }
            // Double-clicks do nothing on a locked day, neither edit nor create.
            if (Lock_IsChecked)
            {
                return;
            }

            //クリックした座標
            Point clickPoint = Mouse.GetPosition(clickedList);
            if (clickPoint.X < 0 || clickedList.Width < clickPoint.X)//リスト外
            {
                return;
            }

            //選択した時刻と該当するイベントの情報をとる
            foreach (var item in EventList)
            {
                // A double-click on a bar edits the first event whose vertical span contains the
                // click.
                if (item.EventStart <= clickPoint.Y && clickPoint.Y <= item.EventEnd)//バーの上をクリック
                {
                    ShowEditEventDialog(item.OriginalEvent);
                    return;
                }
            }

            // Outside any bar, Y is read as minutes after midnight, clamped to 0 through 1439, and
            // rounded down to a half hour. For example Y = 615.4 gives 615, which is 10:15 and
            // opens 10:00; Y = 645 gives 10:45, which opens 10:30.
            int minute = (int)(clickPoint.Y);
            if (minute < 0)
            {
                minute = 0;
            }
            if (24 * 60 <= minute)
            {
                minute = 24 * 60 - 1;
            }

            //空き領域をクリックした場合、クリック位置の時刻を開始時刻としてダイアログを表示する。
            ShowNewEventDialog(minute / 60, ((minute % 60 < 30) ? 0 : 30));
        }

        private void NewEventButtonClicked()
        {
            if (Lock_IsChecked == false)
            {
                ShowNewEventDialog(0, 0);
            }
        }

        private void DeleteEventButtonClicked()
        {
            // Needs a selected event and an unlocked day; otherwise the click is ignored.
            if (EventList_SelectedIndex < 0 || Lock_IsChecked == true)
            {
                return;
            }

            // The question box takes resource keys, not finished text.
            MessageBoxResult result = App.ShowQuestionBox(
                "TIME_TABLE_EVENT_DELETE_QUESTION_MESSAGE_BODY",
                "TIME_TABLE_EVENT_DELETE_QUESTION_MESSAGE_CAPTION",
                ""
                );
            if (result != MessageBoxResult.OK)
            {
                return;
            }

            // The event to delete is matched through the bar's OriginalEvent on the selected date.
            scheduleInfo.DeleteEvent(SelectedDate, EventList[EventList_SelectedIndex].OriginalEvent);

            UpdateDaySchedule();
        }

        private void EditEventButtonClicked()
        {
            if (EventList_SelectedIndex < 0 || Lock_IsChecked == true)
            {
                return;
            }
            ShowEditEventDialog(EventList[EventList_SelectedIndex].OriginalEvent);
        }

        #endregion
        #region Method

        private void ShowNewEventDialog(int _startHour, int _startMinute)
        {
            // With no playlists an event could not reference one, so a warning is shown and no
            // dialog opens.
            if (queryPlaylist.IsEmpty())
            {
                App.ShowWarningBox(
                    "TIME_TABLE_REGISTER_ERROR_MESSAGE_BODY_NO_PLAYLIST",
                    "NEW_EVENT_DIALOG_REGISTER_ERROR_MESSAGE_CAPTION",
                    "");
                return;
            }

            // The dialog receives the current day's schedule, which may be null, together with the
            // chosen start hour and minute.
            NewEventDialogViewModel dlgModel =
                new NewEventDialogViewModel(queryPlaylist.GetPlaylistNameList(), scheduleInfo.Get(SelectedDate), _startHour, _startMinute);

            // Only an OK result adds the event; cancelling leaves the schedule unchanged.
            if (dlgNewEvent.ShowDialog(dlgModel))
            {
                scheduleInfo.AddEvent(SelectedDate, dlgModel.Result);
                UpdateDaySchedule(dlgModel.Result);
            }
        }

        private void ShowEditEventDialog(EventInfo _srcEvent)
        {
            if (queryPlaylist.IsEmpty())
            {
                App.ShowWarningBox(
                    "TIME_TABLE_REGISTER_ERROR_MESSAGE_BODY_NO_PLAYLIST",
                    "NEW_EVENT_DIALOG_REGISTER_ERROR_MESSAGE_CAPTION",
                    "");
                return;
            }

            NewEventDialogViewModel dlgModel =
                new NewEventDialogViewModel(queryPlaylist.GetPlaylistNameList(), scheduleInfo.Get(SelectedDate), _srcEvent);

            if (dlgNewEvent.ShowDialog(dlgModel))
            {
                // The edited result replaces the source event on the selected date, and the list
                // then selects the result.
                scheduleInfo.ModifyEvent(SelectedDate, _srcEvent, dlgModel.Result);
                UpdateDaySchedule(dlgModel.Result);
            }
        }

        /// <summary>
        /// The shared step after any change to the selected day's events: it rebuilds the list,
        /// optionally selects and scrolls to an event, clears the day's calendar cell and raises
        /// ModifiedEvent.
        /// </summary>
        private void UpdateDaySchedule(EventInfo selectedEvent = null)
        {
            //スケージュールの更新
            UpdateEventList();

            if (selectedEvent != null)
            {
                // The event is found again by its start time, because the list was just rebuilt
                // with new items. If two events share a start time, the first one is selected.
                int index = EventList.FindIndex(x => x.OriginalEvent.StartHourMin == selectedEvent.StartHourMin);
                if (index >= 0)
                {
                    ScrollOffset = EventList[index].EventStart;
                    EventList_SelectedIndex = index;
                }
            }

            // The calendar cell for the day is rebuilt so its event lines and icon match the
            // changed schedule.
            RaiseDayButtonUpdate(SelectedDate);

            // プロジェクトの適用
            if (ModifiedEvent != null)
                ModifiedEvent(this, EventArgs.Empty);
        }
        #endregion
    }
}
