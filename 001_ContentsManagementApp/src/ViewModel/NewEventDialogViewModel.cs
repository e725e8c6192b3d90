/*
 * Backs the dialog that creates or edits one event in a day schedule: the user picks a playlist
 * and sets start and end times as two-digit hour and minute strings. Changing the start time moves
 * the end time so that the event keeps its length. Editing the end time changes the stored length
 * instead. OK checks the times against the schedule and, if they pass, sets Result and closes the
 * dialog with true. Cancel closes with false and leaves Result null.
 */
using ContentsManagementApp.Model;

using Prism.Commands;
using Prism.Mvvm;

using System;
using System.Linq;
using System.Windows.Input;


namespace ContentsManagementApp.ViewModel
{
	public class NewEventDialogViewModel : DialogViewModelBase
	{
		/// <summary>
		/// Raised only when OK finds the times unreadable or reversed, so the view can move focus
		/// to the end hour.
		/// </summary>
		public event EventHandler SetFocusOnEndHourEvent;

		public ICommand OkButtonClickCommand { get; private set; }
		public ICommand CancelButtonClickCommand { get; private set; }

		public string DialogTitle { get; private set; }

		public PlaylistNameAndID[] PlaylistInfoList { get; private set; }
		private PlaylistNameAndID playlistInfo_SelectedItem;
		public PlaylistNameAndID PlaylistInfo_SelectedItem {
			get { return playlistInfo_SelectedItem; }
			set { SetProperty(ref playlistInfo_SelectedItem, value); }
		}


		private string eventStartTimeHours;
		// 開始時(30分単位 0:00,0:30,1:00, 1:30, 2:00,...,23:30)
		public string EventStartTimeHours {
			get { return eventStartTimeHours; }
			set {
				if (SetProperty(ref eventStartTimeHours, value)) {
					// While the start setter recomputes the end time, this flag stops the end
					// setters from calling EndTimeChanged. Without it, eventTimeSpan would be
					// recomputed from an end time whose hours are updated but whose minutes are
					// not.
					_inner_set = true;  //EventStartTimeHours setterの再帰を防止するために_inner_setを導入
					StartTimeChanged();
					_inner_set = false;
				}
			}
		}
		private string eventStartTimeMinutes;
		// 開始時(30分単位 0:00,0:30,1:00, 1:30, 2:00,...,23:30)
		public string EventStartTimeMinutes
		{
			get { return eventStartTimeMinutes; }
			set
			{
				if (SetProperty(ref eventStartTimeMinutes, value)) {
					_inner_set = true; //EventStartTimeMinutes setterの再帰を防止するために_inner_setを導入
					StartTimeChanged();
					_inner_set = false;
				}
			}
		}
		private int StartHourMin {
			get { return TimeTableUtil.GetHourMinTime(EventStartTimeHours, EventStartTimeMinutes); }
		}

		private string eventEndTimeHours;
		// 終了時(30分単位 0:00,0:30,1:00, 1:30, 2:00,...,23:30)
		public string EventEndTimeHours {
			get { return eventEndTimeHours; }
			set {
				if (SetProperty(ref eventEndTimeHours, value)) {
					if (!_inner_set) {
						EndTimeChanged();
					}
				}
			}
		}
		private string eventEndTimeMinutes;
		public string EventEndTimeMinutes
		{
			get { return eventEndTimeMinutes; }
			set
			{
				if (SetProperty(ref eventEndTimeMinutes, value)) {
					if (!_inner_set) {
						EndTimeChanged();
					}
				}
			}
		}
		private int EndHourMin {
			get { return TimeTableUtil.GetHourMinTime(EventEndTimeHours, EventEndTimeMinutes); }
		}

		private DayScheduleInfo daySchedule;
		private EventInfo srcEvent;
		private int eventTimeSpan;	//（終了時刻は動的に変化するが、時間幅は維持したいので）現在の時間帯の時間幅

		public EventInfo Result { get; private set; }

		// 入力値の再帰を防止するために、beginとendの代入を保護
		private bool _inner_set = false;

		// 両方引数ありのConstructor
		NewEventDialogViewModel(PlaylistNameAndID[] _plList, DayScheduleInfo _dayInfo)
		{
			this.OkButtonClickCommand = new DelegateCommand(OkButtonClicked);
			this.CancelButtonClickCommand = new DelegateCommand(CanceledButtonClicked);

			this.PlaylistInfoList = _plList;
			this.daySchedule = _dayInfo;
			// Result stays null unless OK passes every check.
			this.Result = null;
		}

		// 新規イベントの生成時のConstructor
		public NewEventDialogViewModel(PlaylistNameAndID[] _plList,DayScheduleInfo _dayInfo,int _startHour,int _startMinute)
			: this(_plList, _dayInfo)
		{
			this.DialogTitle = App.LoadString("NEW_EVENT_DIALOG_TITLE");
			this.srcEvent = null;
			// The span must be set before the start fields, because their setters call
			// StartTimeChanged, which reads it; a new event starts with a span of 30.
			this.eventTimeSpan = 30;
			this.EventStartTimeHours = _startHour.ToString("D2");
            // Setting the hours and then the minutes runs StartTimeChanged twice; the second run,
            // with both parts set, fixes the end time.
            this.EventStartTimeMinutes = _startMinute.ToString("D2");
			// PlaylistInfoList must not be empty; its first playlist is preselected.
			this.PlaylistInfo_SelectedItem = this.PlaylistInfoList[0];
		}

		// イベントの編集時のConstructor
		public NewEventDialogViewModel(PlaylistNameAndID[] _plList, DayScheduleInfo _dayInfo, EventInfo _eventInfo)
			: this(_plList, _dayInfo)
		{
			this.DialogTitle = App.LoadString("EDIT_EVENT_DIALOG_TITLE");
			this.srcEvent = _eventInfo;
			// Keeps the length of the edited event, so the end time follows the start time as it
			// is filled in.
			this.eventTimeSpan = _eventInfo.EndHourMin - _eventInfo.StartHourMin;
			this.EventStartTimeHours = _eventInfo.StartHour.ToString("D2");
			this.EventStartTimeMinutes = _eventInfo.StartMinute.ToString("D2");
			// First throws InvalidOperationException if the list lacks the event's playlist.
			this.PlaylistInfo_SelectedItem = this.PlaylistInfoList.First(x => x.PlaylistID == _eventInfo.PlaylistId);
		}

		// 開始時間が変更された時
		private void StartTimeChanged()
		{
			int startHourMin = this.StartHourMin;
			// While StartHourMin is negative, the end fields are left as they are.
			if (startHourMin < 0) {
				return;
			}

			int endHourMin = startHourMin + this.eventTimeSpan;     //終了時刻は動的に変化するが、時間幅は変えない
			int endHour = TimeTableUtil.GetHour(endHourMin);
			int endMin = TimeTableUtil.GetMin(endHourMin);
			// An end past midnight is clamped to 24:00, which can shorten the event. eventTimeSpan
			// is not changed here, because _inner_set blocks EndTimeChanged, so moving the start
			// earlier again restores the full length.
			if (endHour >= 24) {
				this.EventEndTimeHours = "24";
				this.EventEndTimeMinutes = "00";
			}
			else {
				this.EventEndTimeHours = endHour.ToString("D2");
				this.EventEndTimeMinutes = endMin.ToString("D2");
			}
		}

		// 終了時間が変更された時（入力値のチェックを行う。）
		private void EndTimeChanged()
		{
			int startHourMin = this.StartHourMin;
			int endHourMin = this.EndHourMin;
			if (startHourMin < 0 || endHourMin < 0) {
				return;
			}
			// When the end is at or before the start, the old span is kept, and later start
			// changes still use the last valid length.
			if (startHourMin < endHourMin) {	// 開始時刻と終了時刻があり得るときは、
				this.eventTimeSpan = endHourMin - startHourMin;	// 時間幅を更新する
			}
		}


		// OKボタン押下
		private void OkButtonClicked()
		{
			int startHourMin = this.StartHourMin;
			int endHourMin = this.EndHourMin;

			// 長さ0のイベントを登録しようとしているとき
			if (startHourMin < 0 || endHourMin < 0 || endHourMin <= startHourMin) {
				App.ShowWarningBox("NEW_EVENT_DIALOG_REGISTER_ERROR_MESSAGE_BODY_REVERSION", "NEW_EVENT_DIALOG_REGISTER_ERROR_MESSAGE_CAPTION", "");
				SetFocusOnEndHourEvent?.Invoke(this, EventArgs.Empty);
				return;
			}
			// The event is built before the schedule checks because they use its StartHour,
			// EndHour and EndMinute.
			EventInfo result = new EventInfo(startHourMin, endHourMin, this.PlaylistInfo_SelectedItem.PlaylistID);
			// 同時刻に開始するイベントを登録しようとしているとき
			if (daySchedule != null && daySchedule.Count > 0) {
				// srcEvent is null for a new event; when editing, it is passed along with the
				// times to be checked.
				if (daySchedule.IsOverlaped(startHourMin, endHourMin, srcEvent)) {
					App.ShowWarningBox("NEW_EVENT_DIALOG_REGISTER_ERROR_MESSAGE_BODY_DUPLICATION", "NEW_EVENT_DIALOG_REGISTER_ERROR_MESSAGE_CAPTION","");
					return;
				}

				// 1時間にイベントを４つを超えて登録しようとしているとき
				if (this.daySchedule.CountHourEvents(result.StartHour, this.srcEvent) >= 4) {
					App.ShowWarningBox("NEW_EVENT_DIALOG_REGISTER_ERROR_MESSAGE_BODY_OVER_EVENT_MAX", "NEW_EVENT_DIALOG_REGISTER_ERROR_MESSAGE_CAPTION", "");
					return;
				}

				// 終了時刻の1時間に関する検査（開始時刻の1時間と終了時刻の1時間が異なって、かつ終了時刻の分がゼロでないとき検査）
				if (result.EndHour != result.StartHour && result.EndMinute > 0 && this.daySchedule.CountHourEvents(result.EndHour, this.srcEvent) >= 4) {
					App.ShowWarningBox("NEW_EVENT_DIALOG_REGISTER_ERROR_MESSAGE_BODY_OVER_EVENT_MAX", "NEW_EVENT_DIALOG_REGISTER_ERROR_MESSAGE_CAPTION", "");
					return;
				}
			}

			this.Result = result;
			// Result is set before CloseDialog so that handlers of CloseEvent can read it.
			this.CloseDialog(true);
		}

		// Cancelボタン押下
		private void CanceledButtonClicked()
		{
			this.CloseDialog(false);
		}

	}
}
