/*
 * Code-behind for the timetable tab. It releases mouse capture held by a calendar after a click,
 * and evens out the heights of the four action buttons on every render. It also blocks the
 * automatic scrolling of the event list.
 */
using ContentsManagementApp.Model;
using ContentsManagementApp.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// TimeTable画面のUserControl
    /// </summary>
    public partial class TimeTableTabItem : UserControl
    {
        /// <summary>
        /// 初期化する
        /// </summary>
        public TimeTableTabItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// マウスUp時の動作
        /// </summary>
        /// <param name="_mouseEvent">マウスイベント</param>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs _mouseEvent)
        {
            base.OnPreviewMouseUp(_mouseEvent);
            // WPF's Calendar can keep mouse capture after a date is picked, which swallows the
            // next click elsewhere; releasing it on mouse-up lets that click reach its target.
            if ((Mouse.Captured as Calendar != null) || (Mouse.Captured as CalendarItem != null))
            {
                Mouse.Capture(null);
            }
        }

        /// <summary>
        /// Button heights are equalised before the base render, so each frame uses the latest
        /// ActualHeight values.
        /// </summary>
        protected override void OnRender(DrawingContext _drawingContext)
        {
            SetControl();
            base.OnRender(_drawingContext);
        }


        public void SetControl()
        {
            double[] _heightList = {
                timeTableTabItem_CopyButton.ActualHeight,
                timeTableTabItem_RepeatCopyButton.ActualHeight,
                timeTableTabItem_DeleteOneDayButton.ActualHeight,
                timeTableTabItem_DeletePeriodButton.ActualHeight,
            };

            // A linear scan finds the tallest button. For example, heights 30, 42, 30 and 36 give
            // 42, and all four buttons are then set to 42.
            double _maxHeight = 0;
            foreach (var _height in _heightList)
            {
                if (_maxHeight < _height)
                {
                    _maxHeight = _height;
                }
            }

             // Once Height is set, each button's ActualHeight matches the maximum, so later
             // renders keep the same value unless the content grows.
             timeTableTabItem_CopyButton.Height           = _maxHeight;
            timeTableTabItem_RepeatCopyButton.Height      = _maxHeight;
            timeTableTabItem_DeleteOneDayButton.Height    = _maxHeight;
            timeTableTabItem_DeletePeriodButton.Height    = _maxHeight;

        }
        /// <summary>
        /// listboxの自動スクロールを阻止させる
        /// </summary>
        /// <param name="_sender">イベントソース</param>
        /// <param name="_e">イベント引数</param>
        private void EventList_RequestBringIntoView(object _sender, RequestBringIntoViewEventArgs _e)
        {
            // Marking the request handled stops the ListBox from scrolling a focused or selected
            // item into view.
            _e.Handled = true;
        }

    }
}
