/*
 * Provides an attached SelectMonth property that turns a DatePicker into a year-and-month picker.
 * Setting it to true subscribes to the picker's CalendarOpened and CalendarClosed events. On
 * opening, the popup's Calendar is switched to year view and watched for display-mode changes.
 * Picking a month makes the Calendar switch to month view, which CalendarOnDisplayModeChanged
 * intercepts: it returns to year view, selects a day in the chosen month and closes the drop-down.
 * On closing, the Calendar's selection is copied to the DatePicker and the mode-change handler is
 * removed again.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// DatePickerの年月入力用ビヘイビア
    /// </summary>
    public class DatePickerBehaviors
    {
        // 接続プロパティ：年月の選択を容易にする
        public static readonly DependencyProperty SelectMonthProperty = DependencyProperty.RegisterAttached(
            "SelectMonth", typeof(bool), typeof(DatePickerBehaviors)
                                , new PropertyMetadata(false, OnSelectMonthChanged));

        /// <summary>
        /// 年月のみの入力
        /// </summary>
        /// <param name="_obj"></param>
        /// <returns></returns>
        public static bool GetSelectMonth(DependencyObject _obj)
        {
            return (bool)_obj.GetValue(SelectMonthProperty);
        }

        /// <summary>
        /// 年月のみの入力
        /// </summary>
        /// <param name="_obj"></param>
        /// <param name="_value"></param>
        public static void SetSelectMonth(DependencyObject _obj, bool _value)
        {
            _obj.SetValue(SelectMonthProperty, _value);
        }

        /// <summary>
        /// 年月のみの入力が変更に成った時に呼ばれる
        /// </summary>
        /// <param name="_sender"></param>
        /// <param name="_e"></param>
        private static void OnSelectMonthChanged(DependencyObject _sender, DependencyPropertyChangedEventArgs _e)
        {
            DatePicker datePicker = _sender as DatePicker;
            if(null == datePicker)
            {
                return;
            }
            
            if(_e.NewValue == _e.OldValue)
            {
                return;
            }

            // 確実にメソッドが呼ばれるように一旦解除する。
            datePicker.CalendarOpened -= DatePickerOnCalendarOpened;
            // Removing the handlers first keeps them attached at most once however often true is
            // set; setting false leaves them removed.
            datePicker.CalendarClosed -= DatePickerOnCalendarClosed;

            // 年月入力が true なら、メソッドの呼出しを登録する。
            if((bool)_e.NewValue)
            {
                datePicker.CalendarOpened += DatePickerOnCalendarOpened;
                datePicker.CalendarClosed += DatePickerOnCalendarClosed;
            }
        }

        /// <summary>
        /// DatePicker内のCalendarが開いたイベント時の処理
        /// </summary>
        /// <param name="_sender"></param>
        /// <param name="_e"></param>
        private static void DatePickerOnCalendarOpened(object _sender, RoutedEventArgs _e)
        {
            DatePicker datePicker = _sender as DatePicker;
            if(null == datePicker)
            {
                return;
            }

            // テンプレート内のPART_Popupは、Popupクラスに対する一種の「名前」のようなもの。
            // PART_Popupという名前が付けられたPopup型の要素のChildプロパティの参照を取得する。
            Calendar CalendarPicker = (Calendar)((Popup)datePicker.Template.FindName("PART_Popup", datePicker)).Child;
            // CalendarのDisplayModeを年にする。
            CalendarPicker.DisplayMode = CalendarMode.Year;

            // DatePickerの選択中の日付をCalendarの表示中の日付にする。
            if(datePicker.SelectedDate.HasValue)
            {
                // The calendar opens on the year of the picker's current date; with no date
                // selected, it keeps its own display date.
                CalendarPicker.DisplayDate = datePicker.SelectedDate.Value;
            }

            // CalendarのDisplayModeの変更を捕らえるメソッドを指定
            CalendarPicker.DisplayModeChanged += CalendarOnDisplayModeChanged;
        }

        /// <summary>
        /// DatePicker内のCalendarが閉じたイベント時の処理
        /// </summary>
        /// <param name="_sender"></param>
        /// <param name="_e"></param>
        private static void DatePickerOnCalendarClosed(object _sender, RoutedEventArgs _e)
        {
            // The calendar is looked up again through the template's PART_Popup. Its SelectedDate
            // becomes the picker's date, and removing the handler pairs with the one added on
            // opening, so repeated openings do not stack handlers.
            DatePicker datePicker = _sender as DatePicker;
            if(null == datePicker)
            {
                return;
            }

            // テンプレート内のPART_Popupは、Popupクラスに対する一種の「名前」のようなもの。
            // PART_Popupという名前が付けられたPopup型の要素のChildプロパティの参照を取得する。
            Calendar CalendarPicker = (Calendar)((Popup)datePicker.Template.FindName("PART_Popup", datePicker)).Child;

            // CalendarのSelectedDateをDatePickerの選択中の日付にする。
            datePicker.SelectedDate = CalendarPicker.SelectedDate;

            // CalendarのDisplayModeの変更を捕らえるメソッドの指定を解除
            CalendarPicker.DisplayModeChanged -= CalendarOnDisplayModeChanged;
        }

        /// <summary>
        /// Calendarの年月日表示が切り替わった時（キーボードのEscを押した時等）
        /// </summary>
        /// <param name="_sender"></param>
        /// <param name="_e"></param>
        private static void CalendarOnDisplayModeChanged(object _sender, CalendarModeChangedEventArgs _e)
        {
            Calendar calendar = _sender as Calendar;
            if(null == calendar)
            {
                return;
            }

            // 年表示で月が選択され、月表示に切り替わった時のみに処理をする。
            if(CalendarMode.Month == calendar.DisplayMode)
            {
                // 表示を年にして、ドロップダウンを閉じてやる
                calendar.DisplayMode = CalendarMode.Year;
                // Setting DisplayMode back to Year raises this event again, but that nested call
                // sees Year and does nothing.
                DatePicker datePicker = GetParentDatePicker(calendar);
                if(datePicker.IsDropDownOpen)
                {
                    // 年月日のうち日付が31日だった時にエラーが発生する可能性があるため再設定しておく
                    // 元々の日付
                    int value = 1;
                    // The day is taken from the previous selection, or 1 if there was none, and
                    // capped at the number of days in the month now shown; for example, a day of
                    // 31 moved into a 30-day month becomes 30.
                    if (calendar.SelectedDate.HasValue)
                    {
                        value = calendar.SelectedDate.Value.Day;
                    }

                    // 指定した年月の日数
                    int maxDay = DateTime.DaysInMonth(calendar.DisplayDate.Year, calendar.DisplayDate.Month);

                    // 指定した年月の日数で日付を上書きして、時間を0時にする。
                    if (maxDay < value)
                    {
                        value = maxDay;
                    }
                    // The date is created at midnight. Closing the drop-down raises
                    // CalendarClosed, where DatePickerOnCalendarClosed copies this date to the
                    // DatePicker.
                    calendar.SelectedDate = new DateTime(calendar.DisplayDate.Year, calendar.DisplayDate.Month, value);
                    datePicker.IsDropDownOpen = false;
                }
            }
        }

        /// <summary>
        /// 親要素のDatePickerの参照を探して返す
        /// </summary>
        /// <param name="_child">子要素</param>
        /// <returns></returns>
        private static DatePicker GetParentDatePicker(FrameworkElement _child)
        {
            // Recursively walks up the Parent chain until it reaches an element named PART_Root,
            // then returns that element's TemplatedParent, or null if it is not a DatePicker. The
            // calendar must have such an ancestor in its Parent chain.
            FrameworkElement parent = _child.Parent as FrameworkElement;
            if("PART_Root" == parent.Name)
            {
                return parent.TemplatedParent as DatePicker;
            }
            else
            {
                return GetParentDatePicker(parent);
            }
        }
    }
}
