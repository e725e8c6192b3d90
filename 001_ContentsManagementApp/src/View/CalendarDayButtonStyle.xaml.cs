/*
 * Code-behind for a day-button resource dictionary. A lock button click climbs the visual tree
 * from the button to the nearest CmaCalendar, then hands that calendar the button's DataContext as
 * the day's date.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// スケジュールカレンダーの日付ボタンのコードビハインド クラス
    /// </summary>
    public partial class CalendarDayButtonStyle : ResourceDictionary
    {
        /// <summary>
        /// 親オブジェクトを再帰検索してCmaCalendarインスタンスを取得する。
        /// </summary>
        /// <param name="obj">探索に使用するノード</param>
        /// <returns>見つかったCmaCalendarインスタンス</returns>
        private static CmaCalendar FindCalendar(DependencyObject obj)
        {
            // Reaching null means the search passed the root without finding a calendar, so the
            // caller gets null.
            if (obj == null) { return null; }
            CmaCalendar cal = obj as CmaCalendar;
            if (cal != null) { return cal; }
            return FindCalendar(VisualTreeHelper.GetParent(obj));
        }

        /// <summary>
        /// ロックボタンクリック ハンドラ
        /// </summary>
        /// <param name="sender">クリック元Buttonオブジェクト</param>
        /// <param name="e">発生したイベントのデータ</param>
        private void OnLockButtonClicked(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null) { return; }
            // With no calendar ancestor the null-conditional skips the call; the DataContext is
            // unboxed as the day's DateTime.
            FindCalendar(sender as DependencyObject)?.OnLockClicked((DateTime)btn.DataContext);
        }
    }
}
