/*
 * A date input made of three two-digit text boxes (year, month, day) plus a drop-down DatePicker,
 * exposed through bindable dependency properties. CheckValue coerces the text in each box as it is
 * typed. When a box loses focus, its text is padded, turned into a date clamped to
 * DisplayDateStart..DisplayDateEnd by CreateSafeDate, and written to SelectedDate, which binds
 * two-way. Each SelectedDate change runs back through ForceUpdate, which rewrites all three texts.
 * MoveNextFocusEvent and CalendarClosedEvent let the hosting view decide where focus goes next.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows;

namespace ContentsManagementApp.View
{
	public partial class CustomDatePicker : UserControl
	{
		/// <summary>
		/// Lower bound for the selection, defaulting to DateTime.MinValue. Raising it above the
		/// current selection pulls SelectedDate up to it in OnDisplayDateStartChanged.
		/// </summary>
		public static readonly DependencyProperty _displayDateStartProperty =
			DependencyProperty.Register( "DisplayDateStart",
					typeof( DateTime), typeof( CustomDatePicker),
					new UIPropertyMetadata( DateTime.MinValue, ( o, e ) =>
					{
						( o as CustomDatePicker )?.OnDisplayDateStartChanged( (DateTime)e.OldValue, (DateTime)e.NewValue );
					} ) );

		/// <summary>
		/// Upper bound, defaulting to DateTime.MaxValue. Lowering it below the current selection
		/// pulls SelectedDate down to it.
		/// </summary>
		private static readonly DependencyProperty _displayDateEndProperty =
			DependencyProperty.Register( "DisplayDateEnd",
					typeof( DateTime ), typeof( CustomDatePicker ),
					new UIPropertyMetadata( DateTime.MaxValue, ( o, e ) =>
					{
						( o as CustomDatePicker )?.OnDisplayDateEndChanged( (DateTime)e.OldValue, (DateTime)e.NewValue );
					}));

		/// <summary>
		/// Binds two-way by default, so dates committed from the text boxes or clamped by the
		/// bounds reach the bound source without setting a Mode.
		/// </summary>
		private static readonly DependencyProperty _selectedDateProperty =
			DependencyProperty.Register( "SelectedDate",
					typeof( DateTime ), typeof( CustomDatePicker ),
					new FrameworkPropertyMetadata( DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
						( o, e ) =>
					{
						( o as CustomDatePicker )?.OnSelectedDateChanged( (DateTime)e.OldValue, (DateTime)e.NewValue );
					}));

		private static readonly DependencyProperty _yearTextProperty =
			DependencyProperty.Register( "Year",
					typeof( string ), typeof( CustomDatePicker ),
					new UIPropertyMetadata( null,
						( o, e ) =>
					{
						( o as CustomDatePicker )?.OnYearTextChanged( (string)e.OldValue, (string)e.NewValue );
					},
						( o, e ) =>
					{
						// Coercion callback: the second lambda parameter is the proposed text,
						// which CheckValue trims before it is stored. The year box accepts 00 to
						// 99, which OnYearLostFocus later reads as 2000 to 2099.
						return CheckValue( (string)e, 0, 99 );
					}));

		private static readonly DependencyProperty _monthTextProperty =
			DependencyProperty.Register( "Month",
					typeof( string ), typeof( CustomDatePicker ),
					new UIPropertyMetadata( null,
						( o, e ) =>
					{
						( o as CustomDatePicker )?.OnMonthTextChanged( (string)e.OldValue, (string)e.NewValue );
					},
						( o, e ) =>
					{
						// The month box accepts 1 to 12, plus a lone "0" while a value is still
						// being typed.
						return CheckValue( (string)e, 1, 12 );
					} ) );

		private static readonly DependencyProperty _dayTextProperty =
			DependencyProperty.Register( "Day",
					typeof( string ), typeof( CustomDatePicker ),
					new UIPropertyMetadata( null,
						( o, e ) =>
					{
						( o as CustomDatePicker )?.OnDayTextChanged( (string)e.OldValue, (string)e.NewValue );
					},
						( o, e ) =>
					{
						// The day box accepts up to 31 for every month. A day past the end of the
						// month is cut later by CreateSafeDate.
						return CheckValue( (string)e, 1, 31 );
					} ) );

		/// <summary>
		/// Last committed two-digit texts, set by ForceUpdate. The lost-focus handlers fall back to
		/// them when a box is left empty, or when a month or day box holds only "0".
		/// </summary>
		private string _yearText = null;
		private string _monthText = null;
		private string _dayText = null;

		public DateTime DisplayDateStart
		{
			get { return (DateTime)GetValue( _displayDateStartProperty ); }
			set { SetValue( _displayDateStartProperty, value ); }
		}
		public DateTime DisplayDateEnd
		{
			get { return (DateTime)GetValue( _displayDateEndProperty ); }
			set { SetValue( _displayDateEndProperty, value ); }
		}
		public DateTime SelectedDate
		{
			get { return (DateTime)GetValue( _selectedDateProperty ); }
			set { SetValue( _selectedDateProperty, value ); }
		}

		public string Year
		{
			get { return (string)GetValue( _yearTextProperty ); }
			set { SetValue( _yearTextProperty, value ); }
		}

		public string Month
		{
			get { return (string)GetValue( _monthTextProperty ); }
			set { SetValue( _monthTextProperty, value ); }
		}

		public string Day
		{
			get { return (string)GetValue( _dayTextProperty ); }
			set { SetValue( _dayTextProperty, value ); }
		}

		// 一番最初にフォーカスを当てる要素
		public Control FirstFocus { get { return customDatePicker_YearTextBox; } }

		/// <summary>
		/// Field copies of the dependency values, seeded from the same defaults, so the clamping
		/// checks compare against the values the change callbacks last stored.
		/// </summary>
		private DateTime _displayDateStart = (DateTime)_displayDateStartProperty.DefaultMetadata.DefaultValue;
		private DateTime _displayDateEnd = (DateTime)_displayDateEndProperty.DefaultMetadata.DefaultValue;
		private DateTime _selectedDate = (DateTime)_selectedDateProperty.DefaultMetadata.DefaultValue;

		public CustomDatePicker()
		{
			InitializeComponent();
		}

		protected void OnDisplayDateStartChanged( DateTime _oldValue, DateTime _newValue )
		{
			_displayDateStart = _newValue;
			if ( _selectedDate < _displayDateStart )
			{
				SelectedDate = _displayDateStart;
			}
		}

		protected void OnDisplayDateEndChanged( DateTime _oldValue, DateTime _newValue )
		{
			_displayDateEnd = _newValue;
			if ( _selectedDate > _displayDateEnd )
			{
				SelectedDate = _displayDateEnd;
			}
		}

		private bool isLoaded = false;
		private bool isUpdateDatePicker = false;

		protected void OnSelectedDateChanged( DateTime _oldValue, DateTime _newValue )
		{
			_selectedDate = _newValue;

			// True when any of the three texts differs from what was shown before this change.
			bool isUpdate = ForceUpdate( _newValue );

			// Note :
			// カレンダー表示中だった場合、カレンダーの表示を更新したいので、
			// カレンダー表示中フラグを設定しておいてもらい、
			// カレンダーが閉じられたタイミングで dummy の Focus 呼出して貰う。
			if ( customDatePicker_DatePicker != null &&
				customDatePicker_DatePicker.IsDropDownOpen == true )
			{
				// Set only while the drop-down is open. OnCalendarClosed reads it to choose
				// between raising CalendarClosedEvent and refocusing the year box.
				isUpdateDatePicker = isUpdate;
			}

			// 一番最初の編集でスタートさせる
			if ( !isLoaded )
			{
				// Runs only on the first SelectedDate change. The Dispatcher call defers the
				// selection until the current change has finished.
				if ( customDatePicker_YearTextBox.IsFocused )
				{
					this.Dispatcher.InvokeAsync( () =>
					{
						// 年を選択済みにして可変部分から変更
						customDatePicker_YearTextBox.SelectAll();
					} );
				}
				isLoaded = true;
			}
		}

		private bool ForceUpdate( DateTime _value )
		{
			// The year keeps only its last two digits, so 2031 becomes "2031" and then "31". Month
			// and day are zero-padded, so 3 becomes "03".
			string year = _value.Year.ToString( "D4" ).Substring( 2 );
			string month = _value.Month.ToString( "D2" );
			string day = _value.Day.ToString( "D2" );

			// Compared before the fields are overwritten, so the caller learns whether the visible
			// text actually changes.
			bool ret = ( _yearText != year || _monthText != month || _dayText != day );

			_yearText = year;
			_monthText = month;
			_dayText = day;

			// These two-digit values pass through CheckValue unchanged, because each one parses
			// within its box's range.
			Year = _yearText;
			Month = _monthText;
			Day = _dayText;

			return ret;
		}
		
		/// <summary>
		/// Builds a date from its parts. It first shrinks the day to the month's length, so day 31
		/// in a 30-day month becomes 30. It then clamps the result to the display range.
		/// </summary>
		private DateTime CreateSafeDate( int _year, int _month, int _day )
		{
			int maxDay = DateTime.DaysInMonth( _year, _month );
			if ( _day > maxDay )
			{
				_day = maxDay;
			}

			var date = new DateTime( _year , _month, _day );

			if ( date < _displayDateStart )
			{
				return _displayDateStart;
			}

			if ( date > _displayDateEnd )
			{
				return _displayDateEnd;
			}

			return date;
		}

		/// <summary>
		/// Keeps at most the first two characters and lets a lone "0" through as an unfinished
		/// entry. A number within range is accepted as is. Otherwise the first character is kept if
		/// it is a digit, and anything else becomes null, which empties the box. For the month box,
		/// "13" becomes "1" and "ab" becomes null.
		/// </summary>
		private static string CheckValue( string _value, int _minValue, int _maxValue )
		{
			if ( string.IsNullOrEmpty( _value ) )
			{
				return null;
			}

			// 長い場合は区切る
			if ( _value.Length > 2 )
			{
				_value = _value.Substring( 0, 2 );
			}

			// 入力途中の値なのでチェックしない
			if ( _value.Length == 1 && _value == "0" )
			{
				return _value;
			}

			int value = 0;
			if ( int.TryParse( _value, out value ) && _minValue <= value && value <= _maxValue )
			{
				return _value;
			}
			else
			{
				// 値が有効な 1 文字に正規化する
				if ( _value.Length > 1 )
				{
					_value = _value.Substring( 0, 1 );
					if ( int.TryParse( _value, out value ) )
					{
						return _value;
					}
				}
			}

			return null;
		}

		private void OnYearTextChanged( string _oldValue, string _newValue )
		{
			// 先頭部分に 1 文字入力したら次に移動
			if ( _oldValue?.Length == 1 && _newValue?.Length == 2 )
			{
				// A change from one to two characters means the second digit was just accepted, so
				// the host can move focus to the next box.
				MoveNextFocusEvent?.Invoke( this, EventArgs.Empty );
			}
		}

		/// <summary>
		/// An empty box restores the last committed text, and a single digit is zero-padded, so "7"
		/// becomes "07".
		/// </summary>
		private void OnYearLostFocus( object sender, RoutedEventArgs e )
		{
			string year = Year;
			if ( string.IsNullOrEmpty( year ) )
			{
				year = _yearText;
				Year = year;
			}
			else if ( year.Length == 1 )
			{
				year = "0" + year;
				Year = year;
			}
			_yearText = year;

			// "07" gives 2007. If that differs from the selected year, the date is rebuilt with
			// the current month and day, so February 29 becomes February 28 in a non-leap year.
			// The range clamp may also replace the result.
			int value = int.Parse( year ) + 2000;
			if ( _selectedDate.Year != value )
			{
				var date = CreateSafeDate( value, _selectedDate.Month, _selectedDate.Day );
				// ForceUpdate runs before SelectedDate is assigned, so a clamped date replaces the
				// typed text in all three boxes.
				ForceUpdate( date );
				SelectedDate = date;
			}
		}

		protected void OnMonthTextChanged( string _oldValue, string _newValue )
		{
			// 先頭部分に 1 文字入力したら次に移動
			if ( _oldValue?.Length == 1 && _newValue?.Length == 2 )
			{
				MoveNextFocusEvent?.Invoke( this, EventArgs.Empty );
			}
		}

		private void OnMonthLostFocus( object sender, RoutedEventArgs e )
		{
			string month = Month;
			if ( string.IsNullOrEmpty( month ) )
			{
				month = _monthText;
				Month = month;
			}
			else if ( month.Length == 1 )
			{
				// "0" is not a valid month, so the previous month text is restored instead of
				// becoming "00".
				month = ( month == "0" ? _monthText : "0" + month );
				Month = month;
			}
			_monthText = month;

			int value = int.Parse( month );
			if ( _selectedDate.Month != value )
			{
				var date = CreateSafeDate( _selectedDate.Year, value, _selectedDate.Day );
				ForceUpdate( date );
				SelectedDate = date;
			}
		}

		protected void OnDayTextChanged( string _oldValue, string _newValue )
		{
			// 先頭部分に 1 文字入力したら次に移動
			if ( _oldValue?.Length == 1 && _newValue?.Length == 2 )
			{
				MoveNextFocusEvent?.Invoke( this, EventArgs.Empty );
			}
		}

		private void OnDayLostFocus( object sender, RoutedEventArgs e )
		{
			string day = Day;
			if ( string.IsNullOrEmpty( day ) )
			{
				day = _dayText;
				Day = day;
			}
			else if ( day.Length == 1 )
			{
				// "0" is not a valid day, so the previous day text is restored.
				day = ( day == "0" ? _dayText : "0" + day );
				Day = day;
			}
			_dayText = day;

			int value = int.Parse( day );
			if ( _selectedDate.Day != value )
			{
				// A day past the end of the current month is cut, so 31 typed in a 30-day month
				// commits as 30.
				var date = CreateSafeDate( _selectedDate.Year, _selectedDate.Month, value );
				ForceUpdate( date );
				SelectedDate = date;
			}
		}

		/// <summary>
		/// Raised by OnCalendarClosed only when the shown date changed while the drop-down was
		/// open. The copy dialog uses it to focus its execute button.
		/// </summary>
		public EventHandler CalendarClosedEvent;
		/// <summary>
		/// Raised by each box's text-change handler once a second character arrives. The subscriber
		/// chooses the next focus target.
		/// </summary>
		public EventHandler MoveNextFocusEvent;

		private void TextOnGotFocus( object sender, RoutedEventArgs e )
		{
			( sender as TextBox )?.SelectAll();
		}

		/// <summary>
		/// Consumes every mouse press on a box, so a click never places the caret. An unfocused box
		/// is focused instead, and TextOnGotFocus then selects its whole text.
		/// </summary>
		private void TextOnPreviewMouseDown( object sender, MouseEventArgs e )
		{
			var textBox = sender as TextBox;
			e.Handled = true;
			if ( textBox == null || textBox.IsFocused )
			{
				return;
			}
			textBox.Focus();
		}

		/// <summary>
		/// If no shown date changed while the drop-down was open, focus returns to the year box
		/// instead.
		/// </summary>
		private void OnCalendarClosed( object sender, RoutedEventArgs e )
		{
			if ( isUpdateDatePicker )
			{
				CalendarClosedEvent?.Invoke( this, e );
			}
			else
			{
				FirstFocus.Focus();
			}
		}

		/// <summary>
		/// Sends a press on the year label to the year box's handler, so clicking the label focuses
		/// that box.
		/// </summary>
		private void YearLabelPreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			TextOnPreviewMouseDown( customDatePicker_YearTextBox, e );
		}
	}
}
