/*
 * Backs a dialog that picks the target date for copying an event. The date can be set whole,
 * through SelectedTargetDate from a calendar or the constructor, or part by part through year,
 * month and day strings, and each path keeps the other in step. editInputDateFlag stops the echo
 * loop: a part setter raises it before rebuilding SelectedTargetDate, so that setter does not
 * write the parts back. The execute button is turned off when the parts fail
 * TimeTableUtil.CheckValidDate against the display range, or when the date's schedule entry is
 * locked. OK and Cancel only close the dialog, with true or false.
 */
using ContentsManagementApp.Model;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace ContentsManagementApp.ViewModel
{
    internal class CopyEventDialogViewModel : DialogViewModelBase
    {
        public ICommand OkButtonClickCommand { get; private set; }
        public ICommand CancelButtonClickCommand { get; private set; }

        /// <summary>
        /// In a custom format string "/" is replaced by the current culture's date separator, so
        /// the shown separator can differ from a slash.
        /// </summary>
        public string SrcDateStr { get; set; }

        /// <summary>
        /// The start and end bounds are handed to every date check. The constructor sets them
        /// before the first date so that the initial parts are checked against the real range.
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

        private DateTime selectedTargetDate;
        public DateTime SelectedTargetDate
        {
            get { return selectedTargetDate; }
            set
            {
                this.SetProperty(ref selectedTargetDate, value);
                // Only a date set from outside is split into the text parts. When a part setter
                // rebuilds the date the flag is up, so the parts are not rewritten while the user
                // types. D4 and D2 pad with zeros, so month 3 becomes "03". Each part setter
                // lowers the flag when it returns, so the following month and day pushes still run
                // their own checks.
                if (!editInputDateFlag)
                {
                    SelectYear = value.Year.ToString("D4");
                    SelectMonth = value.Month.ToString("D2");
                    SelectDay = value.Day.ToString("D2");
                }
                
                // This runs after the pushes, so it overrides what the part setters decided. A
                // date with no schedule entry counts as unlocked. This line does not look at the
                // display range, which is why the constructor checks validity again.
                ExecutButton_IsEnabled = IsLocked(selectedTargetDate) ? false : true;
            }
        }

        private bool executButton_IsEnabled;
        public bool ExecutButton_IsEnabled
        {
            get { return executButton_IsEnabled; }
            set { this.SetProperty(ref executButton_IsEnabled, value); }
        }

        private string selectYear;
        public string SelectYear
        {
            get { return selectYear; }
            set
            {
                // Raised first so that the SelectedTargetDate assignment below does not echo the
                // parts back into these setters.
                editInputDateFlag = true;
                this.SetProperty(ref selectYear, value);
                // The check sees all three current parts, so a new year is validated together with
                // the month and day typed earlier. A combination the check rejects disables the
                // button and leaves SelectedTargetDate at its last accepted value.
                if (TimeTableUtil.CheckValidDate(selectYear, selectMonth, selectDay, DisplayDateStart, DisplayDateEnd))
                {
                    // All three parts are taken from the text boxes, which the check has just
                    // validated together.
                    SelectedTargetDate = new DateTime(int.Parse(selectYear), int.Parse(selectMonth), int.Parse(selectDay));
                    ExecutButton_IsEnabled = IsLocked(SelectedTargetDate) ? false : true;
                }
                else
                {
                    ExecutButton_IsEnabled = false;
                }
                // Lowered whichever branch ran, so later outside changes to SelectedTargetDate
                // push parts again.
                editInputDateFlag = false;
            }
        }

        private string selectMonth;
        public string SelectMonth
        {
            get { return selectMonth; }
            set
            {
                // Same sequence as SelectYear: raise the flag, store the part, check all three
                // parts, then rebuild the date or disable the button.
                editInputDateFlag = true;
                this.SetProperty(ref selectMonth, value);
                if (TimeTableUtil.CheckValidDate(selectYear, selectMonth, selectDay, DisplayDateStart, DisplayDateEnd))
                {
                    SelectedTargetDate = new DateTime(int.Parse(selectYear), int.Parse(selectMonth), int.Parse(selectDay));
                    ExecutButton_IsEnabled = IsLocked(SelectedTargetDate) ? false : true;
                }
                else
                {
                    ExecutButton_IsEnabled = false;
                }
                editInputDateFlag = false;
            }
        }

        private string selectDay;
        public string SelectDay
        {
            get { return selectDay; }
            set
            {
                // Same sequence as SelectYear, for the day part.
                editInputDateFlag = true;
                this.SetProperty(ref selectDay, value);
                if (TimeTableUtil.CheckValidDate(selectYear, selectMonth, selectDay, DisplayDateStart, DisplayDateEnd))
                {
                    SelectedTargetDate = new DateTime(int.Parse(selectYear), int.Parse(selectMonth), int.Parse(selectDay));
                    ExecutButton_IsEnabled = IsLocked(SelectedTargetDate) ? false : true;
                }
                else
                {
                    ExecutButton_IsEnabled = false;
                }
                editInputDateFlag = false;
            }
        }

        /// <summary>
        /// True only while a part setter is running.
        /// </summary>
        private bool editInputDateFlag;
        /// <summary>
        /// Consulted only to look up the lock state of the chosen date.
        /// </summary>
        private ScheduleInfoList scheduleList;

        /// <summary>
        /// Order matters here: the display range must be set before SelectedTargetDate, because
        /// assigning the date pushes its parts through setters that validate against that range.
        /// </summary>
        public CopyEventDialogViewModel(ScheduleInfoList _scheduleList, DateTime _srcDate, DateTime _dateStart, DateTime _dateEnd)
        {
            OkButtonClickCommand = new DelegateCommand(OkButtonClicked);
            CancelButtonClickCommand = new DelegateCommand(CanceledButtonClicked);

            scheduleList = _scheduleList;

            SrcDateStr = _srcDate.ToString("yyyy/MM/dd");
            DisplayDateStart = _dateStart;
            DisplayDateEnd = _dateEnd;
            SelectedTargetDate = DateTime.Today;
            // Today goes through the setter, whose last step enables the button when the date is
            // unlocked, even if Today fails the check. Rechecking the parts here turns the button
            // off in that case.
            if (!TimeTableUtil.CheckValidDate(selectYear, selectMonth, selectDay, DisplayDateStart, DisplayDateEnd))
            {
                ExecutButton_IsEnabled = false;
            }
        }

        /// <summary>
        /// No copy is done here. The dialog closes passing true, and the chosen date stays readable
        /// in SelectedTargetDate.
        /// </summary>
        private void OkButtonClicked()
        {
            CloseDialog(true);
        }

        private void CanceledButtonClicked()
        {
            CloseDialog(false);
        }

        /// <summary>
        /// scheduleList.Get may find no entry for the date. The null-conditional and ?? make that
        /// count as unlocked, so days without a schedule can be targets.
        /// </summary>
        private bool IsLocked(DateTime date)
        {
            return scheduleList.Get(date)?.IsLocked ?? false; 
        }
    }
}
