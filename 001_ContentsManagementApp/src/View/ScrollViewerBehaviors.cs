/*
 * Attached behaviour that keeps a vertical position in view on a ScrollViewer: when the bound
 * ScrollOffset changes, the viewer scrolls to it only if it lies above the visible area or near or
 * past its bottom edge, and otherwise stays put. Because a dependency property raises its callback
 * only on a real change, setting the same offset twice scrolls at most once.
 */
using System.Windows;
using System.Windows.Controls;

namespace ContentsManagementApp.View
{
    // スクロールビュー操作用のビヘイビア
    public class ScrollViewerBehaviors
    {
        // 縦スクロール位置を示す依存プロパティ
        public static readonly DependencyProperty ScrollOffsetProperty =
            DependencyProperty.RegisterAttached("ScrollOffset", typeof(double), typeof(ScrollViewerBehaviors),
                new PropertyMetadata(0.0, new PropertyChangedCallback(ScrollOffsetChanged)));

        // 縦スクロール位置を取得するメソッド
        public static double GetScrollOffset(DependencyObject _obj)
        {
            return (double)_obj.GetValue(ScrollOffsetProperty);
        }

        // 縦スクロール位置を設定するメソッド
        public static void SetScrollOffset(DependencyObject _obj, double _value)
        {
            _obj.SetValue(ScrollOffsetProperty, _value);
        }

        // 縦スクロール位置変更時処理
        private static void ScrollOffsetChanged(DependencyObject _sender, DependencyPropertyChangedEventArgs _e)
        {
            var scrollViewer = _sender as ScrollViewer;

            if (scrollViewer == null)
            {
                return;
            }

            var scrollOffset = (double)_e.NewValue;

            // 変更後のスクロール位置が負なら何もしない
            if (scrollOffset < 0)
            {
                // The default value is 0.0, so a negative value is a way to set the property
                // without moving the view.
                return;
            }

            // 変更後のスクロール位置がビューより上ならその位置へスクロールする
            if (scrollOffset < scrollViewer.VerticalOffset)
            {
                // ScrollToVerticalOffset puts the requested offset at the top of the view.
                scrollViewer.ScrollToVerticalOffset(scrollOffset);
            }
            // 変更後のスクロール位置がビューより下ならその位置へスクロールする
            else if (scrollViewer.VerticalOffset + scrollViewer.ActualHeight - 30 < scrollOffset)
            {
                // For example, with VerticalOffset 100 and ActualHeight 200 the limit is 270: an
                // offset of 280 scrolls to 280, while 250 leaves the view where it is.
                scrollViewer.ScrollToVerticalOffset(scrollOffset);
            }
        }
    }
}
