/*
 * Drives the dialog that sets up repeated copying of events. It holds the copy method (daily or
 * weekly), a start and end date, and seven weekday check boxes, and it enables the execute button
 * only while the date range is valid and at least one weekday is checked. Each date exists twice:
 * as a DateTime, and as year, month and day strings. Setting the DateTime rewrites the strings,
 * and setting a string rebuilds the DateTime once all three parts pass
 * TimeTableUtil.CheckValidDate; the edit flags stop the two directions from feeding back into each
 * other. SetObject, run from the constructor, derives default periods from the selected date and
 * clamps them into the display range.
 */
using ContentsManagementApp.Model;
using Prism.Commands;
using System;
using System.Windows;
using System.Windows.Input;


namespace ContentsManagementApp.ViewModel
{
    public class RepeatCopyEventsDialogViewModel : DialogViewModelBase
    {
        public ICommand OkButtonClickCommand { get; private set; }
        public ICommand CancelButtonClickCommand { get; private set; }

        DateTime displayDateStart;
        public DateTime DisplayDateStart
        {
            get { return displayDateStart; }
            set { SetProperty(ref displayDateStart, value); }
        }

        DateTime displayDateEnd;
        public DateTime DisplayDateEnd
        {
            get { return displayDateEnd; }
            set { SetProperty(ref displayDateEnd, value); }
        }

        /// <summary>
        /// This is the default start for the daily method, the day after the selected date, and it
        /// is clamped only when used.
        /// </summary>
        DateTime _defStartDateDaily;
        public string DateDaily { get; private set; }

        /// <summary>
        /// This is the default start for the weekly method, seven days after the selected date.
        /// </summary>
        DateTime _defStartDateWeekly;
        public string DateWeekly { get; private set; }
        
        public enum RepeatCopyMethod
		{
            Method_Daily,
            Method_Weekly,
        }

        /// <summary>
        /// Changing the method through the property calls SetDefaultPeriod. Assigning the field
        /// directly, as SetObject does, does not.
        /// </summary>
        RepeatCopyMethod _copyMethod = RepeatCopyMethod.Method_Daily;
        public RepeatCopyMethod CopyMethod
        {
            get { return _copyMethod; }
            set
            {
                if(SetProperty(ref _copyMethod, value))
                {
                    SetDefaultPeriod();
                }
            }
        }

        #region フィールドなし　開始月日、終了月日、繰り返しコピー機能時に使用する曜日チェック

        DateTime repeatCopyStartDate;
        public DateTime RepeatCopyStartDate
        {
            get { return repeatCopyStartDate; }
            set
            {
                SetProperty(ref repeatCopyStartDate, value);
                // While a Select setter is rebuilding this date the flag is set, so the strings
                // are not rewritten under it. Otherwise the date is formatted back into a
                // four-digit year and two-digit month and day, so month 3 becomes "03".
                if (!editInputStartDateFlag)
				{
                    // Each assignment here runs a SelectStart setter, which re-parses the date
                    // from a mix of new and old parts. Only the final day assignment sees all
                    // three new parts, so it decides the success flag.
                    SelectStartYear = value.Year.ToString("D4");
                    SelectStartMonth = value.Month.ToString("D2");
                    SelectStartDay = value.Day.ToString("D2");
                }
            }
        }

        DateTime repeatCopyEndDate;
        public DateTime RepeatCopyEndDate
        {
            get { return repeatCopyEndDate; }
            set
            {
                SetProperty(ref repeatCopyEndDate, value);
                if (!editInputEndDateFlag)
				{
                    SelectEndYear = value.Year.ToString("D4");
                    SelectEndMonth = value.Month.ToString("D2");
                    SelectEndDay = value.Day.ToString("D2");
                }
            }
        }

        bool sun_IsChecked;
        public bool Sun_IsChecked
        {
            get { return sun_IsChecked; }
            set
            {
                // Every weekday setter re-checks whether any day is checked and then refreshes the
                // execute button.
                SetProperty(ref sun_IsChecked, value);
                successWeekButtonFlag = WeekButtonCheck();
                UpdateExecutButton();
            }
        }

        bool mon_IsChecked;
        public bool Mon_IsChecked
        {
            get { return mon_IsChecked; }
            set
            {
                SetProperty(ref mon_IsChecked, value);
                successWeekButtonFlag = WeekButtonCheck();
                UpdateExecutButton();
            }
        }

        bool tue_IsChecked;
        public bool Tue_IsChecked
        {
            get { return tue_IsChecked; }
            set
            {
                SetProperty(ref tue_IsChecked, value);
                successWeekButtonFlag = WeekButtonCheck();
                UpdateExecutButton();
            }
        }

        bool wen_IsChecked;
        public bool Wen_IsChecked
        {
            get { return wen_IsChecked; }
            set
            {
                SetProperty(ref wen_IsChecked, value);
                successWeekButtonFlag = WeekButtonCheck();
                UpdateExecutButton();
            }
        }

        bool thu_IsChecked;
        public bool Thu_IsChecked
        {
            get { return thu_IsChecked; }
            set
            {
                SetProperty(ref thu_IsChecked, value);
                successWeekButtonFlag = WeekButtonCheck();
                UpdateExecutButton();
            }
        }

        bool fri_IsChecked;
        public bool Fri_IsChecked
        {
            get { return fri_IsChecked; }
            set
            {
                SetProperty(ref fri_IsChecked, value);
                successWeekButtonFlag = WeekButtonCheck();
                UpdateExecutButton();
            }
        }

        bool sat_IsChecked;
        public bool Sat_IsChecked
        {
            get { return sat_IsChecked; }
            set
            {
                SetProperty(ref sat_IsChecked, value);
                successWeekButtonFlag = WeekButtonCheck();
                UpdateExecutButton();
            }
        }

        bool executButton_IsEnabled;
        public bool ExecutButton_IsEnabled
        {
            get { return executButton_IsEnabled; }
            set { SetProperty(ref executButton_IsEnabled, value); }
        }

        #endregion

        #region フィールドなし 開始月日、終了月日の選択項目

        string selectStartYear;
        public string SelectStartYear
        {
            get { return selectStartYear; }
            set
            {
                // The flag keeps RepeatCopyStartDate's setter from writing the strings back while
                // this setter rebuilds the date.
                editInputStartDateFlag = true;
                SetProperty(ref selectStartYear, value);
                if (DateTimeInputCheck(selectStartYear, selectStartMonth, selectStartDay))
                {
                    // int.Parse runs only after DateTimeInputCheck has accepted all three strings.
                    RepeatCopyStartDate = new DateTime(int.Parse(selectStartYear), int.Parse(selectStartMonth), int.Parse(selectStartDay));
                    // The range is valid only if the start is not after the end and the end
                    // strings also pass the check. A start one day after the end disables the
                    // button.
                    successDateTimeFlag = (RepeatCopyStartDate > RepeatCopyEndDate) ? false : DateTimeInputCheck(selectEndYear, selectEndMonth, selectEndDay);
                }
                else
                {
                    // Invalid or incomplete parts leave RepeatCopyStartDate unchanged but mark the
                    // range invalid.
                    successDateTimeFlag = false;
                }
                editInputStartDateFlag = false;
                UpdateExecutButton();
            }
        }

        string selectStartMonth;
        public string SelectStartMonth
        {
            get{ return selectStartMonth; }
            set
            {
                editInputStartDateFlag = true;
                SetProperty(ref selectStartMonth, value);
                if (DateTimeInputCheck(selectStartYear, selectStartMonth, selectStartDay))
                {
                    RepeatCopyStartDate = new DateTime(int.Parse(selectStartYear), int.Parse(selectStartMonth), int.Parse(selectStartDay));
                    successDateTimeFlag = (RepeatCopyStartDate > RepeatCopyEndDate) ? false : DateTimeInputCheck(selectEndYear, selectEndMonth, selectEndDay);
                }
                else
                {
                    successDateTimeFlag = false;
                }
                editInputStartDateFlag = false;
                UpdateExecutButton();
            }
        }

        string selectStartDay;
        public string SelectStartDay
        {
            get { return selectStartDay; }
            set
            {
                editInputStartDateFlag = true;
                SetProperty(ref selectStartDay, value);
                if (DateTimeInputCheck(selectStartYear, selectStartMonth, selectStartDay))
                {
                    RepeatCopyStartDate = new DateTime(int.Parse(selectStartYear), int.Parse(selectStartMonth), int.Parse(selectStartDay));
                    successDateTimeFlag = (RepeatCopyStartDate > RepeatCopyEndDate) ? false : DateTimeInputCheck(selectEndYear, selectEndMonth, selectEndDay);
                }
                else
                {
                    successDateTimeFlag = false;
                }
                editInputStartDateFlag = false;
                UpdateExecutButton();
            }
        }

        string selectEndYear;
        public string SelectEndYear
        {
            get { return selectEndYear; }
            set
            {
                // The end setters mirror the start setters with the roles swapped: they rebuild
                // the end date and recheck the start strings.
                editInputEndDateFlag = true;
                SetProperty(ref selectEndYear, value);
                if (DateTimeInputCheck(selectEndYear, selectEndMonth, selectEndDay))
                {
                    RepeatCopyEndDate = new DateTime(int.Parse(selectEndYear), int.Parse(selectEndMonth), int.Parse(selectEndDay));
                    successDateTimeFlag = (RepeatCopyStartDate > RepeatCopyEndDate) ? false : DateTimeInputCheck(selectStartYear, selectStartMonth, selectStartDay);
                }
                else
                {
                    successDateTimeFlag = false;
                }
                editInputEndDateFlag = false;
                UpdateExecutButton();
            }
        }

        string selectEndMonth;
        public string SelectEndMonth
        {
            get{ return selectEndMonth; }
            set
            {
                editInputEndDateFlag = true;
                SetProperty(ref selectEndMonth, value);
                if (DateTimeInputCheck(selectEndYear, selectEndMonth, selectEndDay))
                {
                    RepeatCopyEndDate = new DateTime(int.Parse(selectEndYear), int.Parse(selectEndMonth), int.Parse(selectEndDay));
                    successDateTimeFlag = (RepeatCopyStartDate > RepeatCopyEndDate) ? false : DateTimeInputCheck(selectStartYear, selectStartMonth, selectStartDay);
                }
                else
                {
                    successDateTimeFlag = false;
                }
                editInputEndDateFlag = false;
                UpdateExecutButton();
            }
        }

        string selectEndDay;
        public string SelectEndDay
        {
            get { return selectEndDay;}
            set
            {
                editInputEndDateFlag = true;
                SetProperty(ref selectEndDay, value);
                if (DateTimeInputCheck(selectEndYear, selectEndMonth, selectEndDay))
                {
                    RepeatCopyEndDate = new DateTime(int.Parse(selectEndYear), int.Parse(selectEndMonth), int.Parse(selectEndDay));
                    successDateTimeFlag = (RepeatCopyStartDate > RepeatCopyEndDate) ? false : DateTimeInputCheck(selectStartYear, selectStartMonth, selectStartDay);
                }
                else
                {
                    successDateTimeFlag = false;
                }
                editInputEndDateFlag = false;
                UpdateExecutButton();
            }
        }

        /// <summary>
        /// The edit flags guard the two-way date sync, and the two success flags are combined by
        /// UpdateExecutButton.
        /// </summary>
        bool editInputStartDateFlag = false;
        bool successWeekButtonFlag = false;
        bool successDateTimeFlag = false;
        bool editInputEndDateFlag = false;

        #endregion

        public RepeatCopyEventsDialogViewModel(DateTime _dateStart, DateTime _dateEnd, DateTime _dateSelected)
        {
            SetObject(_dateStart, _dateEnd, _dateSelected);
            OkButtonClickCommand = new DelegateCommand(OkButtonClicked);
            CancelButtonClickCommand = new DelegateCommand(CanceledButtonClicked);
        }
        
        void SetObject(DateTime _dateStart, DateTime _dateEnd, DateTime _dateSelected)
        {
            DisplayDateStart = _dateStart;
            DisplayDateEnd = _dateEnd;
            DateDaily = _dateSelected.ToString("yyyy/MM/dd");
            _defStartDateDaily = _dateSelected.AddDays(1);
            // Shows the selected date through six days later, with the later date clamped to
            // DisplayDateEnd.
            DateWeekly = DateDaily + "～" + GetValidDate(_dateSelected.AddDays(6)).ToString("yyyy/MM/dd");
            _defStartDateWeekly = _dateSelected.AddDays(7);

			// 初期値は「日付を指定」選択時のデフォルト値で設定
            RepeatCopyStartDate = GetValidDate(_defStartDateDaily);
            RepeatCopyEndDate = GetValidDate(_defStartDateDaily.AddMonths(1));

			// 上記の日付設定がトリガーにならないタイミングで_copyMethodをリセット
			_copyMethod = RepeatCopyMethod.Method_Daily;

            // Checking every weekday runs each setter. The flags are then forced true, so the
            // button starts enabled whatever the date setters computed during setup.
            Sun_IsChecked = true;
            Mon_IsChecked = true;
            Tue_IsChecked = true;
            Wen_IsChecked = true;
            Thu_IsChecked = true;
            Fri_IsChecked = true;
            Sat_IsChecked = true;
            successWeekButtonFlag = true;
			successDateTimeFlag = true;
            UpdateExecutButton();
		}

		private void OkButtonClicked()
        {
            CloseDialog(true);
        }

        private void CanceledButtonClicked()
        {
            CloseDialog(false);
        }
        
        bool DateTimeInputCheck(string _year, string _month, string _day)
        {
            // Checking the strings against the display range is left entirely to
            // TimeTableUtil.CheckValidDate.
            return TimeTableUtil.CheckValidDate(_year, _month, _day, DisplayDateStart, DisplayDateEnd);
        }

        bool WeekButtonCheck()
        {
            bool returnCheck = false;
            if (Sun_IsChecked || Mon_IsChecked || Tue_IsChecked || Wen_IsChecked || Thu_IsChecked || Fri_IsChecked || Sat_IsChecked)
            {
                returnCheck = true;
            }
            return returnCheck;
        }

        void UpdateExecutButton()
        {
            if (successDateTimeFlag && successWeekButtonFlag)
            {
                ExecutButton_IsEnabled = true;
            }
            else
            {
                ExecutButton_IsEnabled = false;
            }
        }

        /// <summary>
        /// Clamps a date into the display range. A date before DisplayDateStart returns the start,
        /// one after DisplayDateEnd returns the end, and anything in between comes back unchanged.
        /// </summary>
        DateTime GetValidDate(DateTime val)
        {
            if (val < DisplayDateStart)
            {
                return DisplayDateStart;
            }
            else if (val > DisplayDateEnd)
            {
                return DisplayDateEnd;
            }
            return val;
        }

        /// <summary>
        /// Moves the period to the new method's defaults only when the current period still equals
        /// the other method's defaults, so a range the user edited is kept. Here daily is the new
        /// method's default start and weekly is the previous method's. For example, switching to
        /// weekly while the daily defaults are untouched (start one day after the selected date,
        /// end one month later) moves the period to seven days after the selected date through one
        /// month after that.
        /// </summary>
        private void SetDefaultPeriod()
        {
            DateTime daily;
            DateTime weekly;
            if (CopyMethod == RepeatCopyMethod.Method_Daily)
            {
                daily = GetValidDate(_defStartDateDaily);
                weekly = GetValidDate(_defStartDateWeekly);
            }
            else
            {
                daily = GetValidDate(_defStartDateWeekly);
                weekly = GetValidDate(_defStartDateDaily);
            }

            // daily_end is the end of the previous method's default period and weekly_start the
            // end of the new one's. Every value is clamped, so the comparison matches the clamped
            // dates SetObject stored.
            var daily_end = GetValidDate(weekly.AddMonths(1));
            var weekly_start = GetValidDate(daily.AddMonths(1));
            if (RepeatCopyStartDate == weekly && RepeatCopyEndDate == daily_end)
            {
                RepeatCopyStartDate = daily;
                RepeatCopyEndDate = weekly_start;
            }
        }
    }
}
