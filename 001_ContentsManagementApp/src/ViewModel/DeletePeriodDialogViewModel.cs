/*
 * Backs a dialog that chooses a period to delete. Each end can be edited either as a whole
 * DateTime (DeleteStartDate, DeleteEndDate) or as year, month and day strings. As in the copy
 * dialog, editInputStartDateFlag and editInputEndDateFlag stop a part setter's rebuilt date from
 * being pushed back into its parts. The execute button is decided only in the part setters: it is
 * enabled when both ends' parts pass TimeTableUtil.CheckValidDate against the display range and
 * the start is not after the end. OK asks for confirmation, adding a lock warning when
 * scheduleList.CheckLocked returns true for the period, and closes with true only on OK.
 */
using ContentsManagementApp.Model;
using Prism.Commands;
using System;
using System.Windows;
using System.Windows.Input;

namespace ContentsManagementApp.ViewModel
{
    public class DeletePeriodDialogViewModel : DialogViewModelBase
    {
        /* EventHandler */
        public ICommand OkButtonClickCommand { get; private set; }
        public ICommand CancelButtonClickCommand { get; private set; }

        /// <summary>
        /// Display range. SetObject assigns it before the delete dates because every part setter
        /// validates against it.
        /// </summary>
        private DateTime displayDateStart;
        public DateTime DisplayDateStart
        {
            get { return displayDateStart; }
            set { this.SetProperty(ref displayDateStart, value); }
        }

        private DateTime displayDateEnd;
        public DateTime DisplayDateEnd
        {
            get { return displayDateEnd; }
            set { this.SetProperty(ref displayDateEnd, value); }
        }
        private DateTime deleteStartDate;
        public DateTime DeleteStartDate
        {
            get { return deleteStartDate; }
            set
            {
                // Dates assigned from outside are split into padded text parts, so month 3 becomes
                // "03". The button is not touched here because each part setter recomputes it.
                this.SetProperty(ref deleteStartDate, value);
                if (!editInputStartDateFlag)
                {
                    SelectStartYear = value.Year.ToString("D4");
                    SelectStartMonth = value.Month.ToString("D2");
                    SelectStartDay = value.Day.ToString("D2");
                }
            }
        }

        private DateTime deleteEndDate;
        public DateTime DeleteEndDate
        {
            get { return deleteEndDate; }
            set
            {
                // Same split for the end date, guarded by its own flag.
                this.SetProperty(ref deleteEndDate, value);
                if (!editInputEndDateFlag)
                {
                    SelectEndYear = value.Year.ToString("D4");
                    SelectEndMonth = value.Month.ToString("D2");
                    SelectEndDay = value.Day.ToString("D2");
                }
            }
        }

        private bool executButton_IsEnabled;
        public bool ExecutButton_IsEnabled
        {
            get { return executButton_IsEnabled; }
            set { this.SetProperty(ref executButton_IsEnabled, value); }
        }

        private string selectStartYear;
        public string SelectStartYear
        {
            get { return selectStartYear; }
            set
            {
                // Raised so that assigning DeleteStartDate below does not rewrite the start parts.
                editInputStartDateFlag = true;
                this.SetProperty(ref selectStartYear, value);
                // Validates all three start parts as they now stand. A rejected combination
                // disables the button and leaves DeleteStartDate at its last accepted value.
                if (DateTimeInputCheck(selectStartYear, selectStartMonth, selectStartDay))
                {
                    // All date parts come from the text, which DateTimeInputCheck has just validated.
                    DeleteStartDate = new DateTime(int.Parse(selectStartYear), int.Parse(selectStartMonth), int.Parse(selectStartDay));
                    // DeleteEndDate holds the last accepted end, not the end text, hence the
                    // separate end-part check. Equal dates are allowed. For example, a start typed
                    // to a day after DeleteEndDate gives start > end, so the button turns off.
                    if (DeleteStartDate > DeleteEndDate || !DateTimeInputCheck(selectEndYear, selectEndMonth, selectEndDay))
                    {
                        ExecutButton_IsEnabled = false;
                    }
                    else
                    {
                        ExecutButton_IsEnabled = true;
                    }
                }
                else
                {
                    ExecutButton_IsEnabled = false;
                }
                // Lowered whichever branch ran.
                editInputStartDateFlag = false;
            }
        }

        private string selectStartMonth;
        public string SelectStartMonth
        {
            get { return selectStartMonth; }
            set
            {
                // Same steps as SelectStartYear, for the month part.
                editInputStartDateFlag = true;
                this.SetProperty(ref selectStartMonth, value);
                if (DateTimeInputCheck(selectStartYear, selectStartMonth, selectStartDay))
                {
                    DeleteStartDate = new DateTime(int.Parse(selectStartYear), int.Parse(selectStartMonth), int.Parse(selectStartDay));
                    if (DeleteStartDate > DeleteEndDate || !DateTimeInputCheck(selectEndYear, selectEndMonth, selectEndDay))
                    {
                        ExecutButton_IsEnabled = false;
                    }
                    else
                    {
                        ExecutButton_IsEnabled = true;
                    }
                }
                else
                {
                    ExecutButton_IsEnabled = false;
                }
                editInputStartDateFlag = false;
            }
        }

        private string selectStartDay;
        public string SelectStartDay
        {
            get { return selectStartDay; }
            set
            {
                // Same steps as SelectStartYear, for the day part.
                editInputStartDateFlag = true;
                this.SetProperty(ref selectStartDay, value);
                if (DateTimeInputCheck(selectStartYear, selectStartMonth, selectStartDay))
                {
                    DeleteStartDate = new DateTime(int.Parse(selectStartYear), int.Parse(selectStartMonth), int.Parse(selectStartDay));
                    if (DeleteStartDate > DeleteEndDate || !DateTimeInputCheck(selectEndYear, selectEndMonth, selectEndDay))
                    {
                        ExecutButton_IsEnabled = false;
                    }
                    else
                    {
                        ExecutButton_IsEnabled = true;
                    }
                }
                else
                {
                    ExecutButton_IsEnabled = false;
                }
                editInputStartDateFlag = false;
            }
        }

        private string selectEndYear;
        public string SelectEndYear
        {
            get { return selectEndYear; }
            set
            {
                // Mirrors the start setters: raise the end flag, rebuild DeleteEndDate from the
                // end parts, then require valid start parts and a start not after the end.
                editInputEndDateFlag = true;
                this.SetProperty(ref selectEndYear, value);
                if (DateTimeInputCheck(selectEndYear, selectEndMonth, selectEndDay))
                {
                    DeleteEndDate = new DateTime(int.Parse(selectEndYear), int.Parse(selectEndMonth), int.Parse(selectEndDay));
                    // Uses the stored DeleteStartDate together with a fresh check of the start
                    // text, since the stored date may be older than what the start boxes show.
                    if (DeleteStartDate > DeleteEndDate || !DateTimeInputCheck(selectStartYear, selectStartMonth, selectStartDay))
                    {
                        ExecutButton_IsEnabled = false;
                    }
                    else
                    {
                        ExecutButton_IsEnabled = true;
                    }
                }
                else
                {
                    ExecutButton_IsEnabled = false;
                }
                editInputEndDateFlag = false;
            }
        }

        private string selectEndMonth;
        public string SelectEndMonth
        {
            get { return selectEndMonth; }
            set
            {
                // Same steps as SelectEndYear, for the month part.
                editInputEndDateFlag = true;
                this.SetProperty(ref selectEndMonth, value);
                if (DateTimeInputCheck(selectEndYear, selectEndMonth, selectEndDay))
                {
                    DeleteEndDate = new DateTime(int.Parse(selectEndYear), int.Parse(selectEndMonth), int.Parse(selectEndDay));
                    if (DeleteStartDate > DeleteEndDate || !DateTimeInputCheck(selectStartYear, selectStartMonth, selectStartDay))
                    {
                        ExecutButton_IsEnabled = false;
                    }
                    else
                    {
                        ExecutButton_IsEnabled = true;
                    }
                }
                else
                {
                    ExecutButton_IsEnabled = false;
                }
                editInputEndDateFlag = false;
            }
        }

        private string selectEndDay;
        public string SelectEndDay
        {
            get { return selectEndDay; }
            set
            {
                // Same steps as SelectEndYear, for the day part.
                editInputEndDateFlag = true;
                this.SetProperty(ref selectEndDay, value);
                if (DateTimeInputCheck(selectEndYear, selectEndMonth, selectEndDay))
                {
                    DeleteEndDate = new DateTime(int.Parse(selectEndYear), int.Parse(selectEndMonth), int.Parse(selectEndDay));
                    if (DeleteStartDate > DeleteEndDate || !DateTimeInputCheck(selectStartYear, selectStartMonth, selectStartDay))
                    {
                        ExecutButton_IsEnabled = false;
                    }
                    else
                    {
                        ExecutButton_IsEnabled = true;
                    }
                }
                else
                {
                    ExecutButton_IsEnabled = false;
                }
                editInputEndDateFlag = false;
            }
        }

        /// <summary>
        /// There is one flag per end, so editing the start parts never blocks pushing parts for the
        /// end date, and the reverse.
        /// </summary>
        private bool editInputStartDateFlag;
        private bool editInputEndDateFlag;
        /// <summary>
        /// Used only in OkButtonClicked to check for locks within the period.
        /// </summary>
        private ScheduleInfoList scheduleList;

        public DeletePeriodDialogViewModel(ScheduleInfoList _scheduleList, DateTime _dateStart, DateTime _dateEnd)
        {
            this.scheduleList = _scheduleList;

            // The initial dates are set here, and their part setters compute the first button
            // state.
            SetObject(_dateStart, _dateEnd);

            OkButtonClickCommand = new DelegateCommand(OkButtonClicked);
            CancelButtonClickCommand = new DelegateCommand(CanceledButtonClicked);
        }

        private void SetObject(DateTime _dateStart, DateTime _dateEnd)
        {
            // The display range comes first because the date assignments below run part setters
            // that validate against it.
            DisplayDateStart = _dateStart;
            DisplayDateEnd = _dateEnd;

            // 初期値は今日から1ヶ月後の日付
           DeleteStartDate = DateTime.Today;
           // While the start parts were pushed, DeleteEndDate was still default(DateTime), so
           // start > end kept the button off. This assignment reruns the end part setters, which
           // now see the start parts and set the real initial state. AddMonths clamps to the
           // month's last day, so a start on the 31st gives an end on the 30th or earlier in
           // shorter months.
           DeleteEndDate = DateTime.Today.AddMonths(1);
        }

        private void OkButtonClicked()
        {
            string question = "";
            // The lock line comes first, followed by a newline, then the standard delete question.
            if (scheduleList.CheckLocked(DeleteStartDate, DeleteEndDate))
            {
                question = App.LoadString("DELETE_PERIOD_DIALOG_DELETE_QUESTION_MESSAGE_BODY_LOCK") + "\n";
            }
            question +=  App.LoadString("TIME_TABLE_DELETE_QUESTION_MESSAGE_BODY");

            // Any answer but OK returns early and keeps the dialog open for further editing.
            if (App.ShowMessageBox(question, 
                App.LoadString("TIME_TABLE_DELETE_QUESTION_MESSAGE_CAPTION"), 
                MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                return;
            }

            CloseDialog(true);
        }

        private void CanceledButtonClicked()
        {
            CloseDialog(false);
        }

        /// <summary>
        /// Fixes the display range into the shared check, so each part setter passes only the three
        /// strings.
        /// </summary>
        private bool DateTimeInputCheck(string _year, string _month, string _day)
        {
            return TimeTableUtil.CheckValidDate(_year, _month, _day, DisplayDateStart, DisplayDateEnd);
        }
    }
}
