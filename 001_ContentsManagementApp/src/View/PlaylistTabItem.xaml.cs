/*
 * Code-behind for a playlist editing tab. It handles drag and drop, list selection, scrolling and
 * sorting, and hands the data changes to a PlaylistTabItemViewModel. There are three drag sources:
 * rows of the playlist grid, which reorder playlists with a Move effect; media items in the
 * picture and video lists, which are copied into the timeline; and items already in the timeline,
 * which are moved within it. Files dragged in from outside also count. The drag fields hold what
 * is being dragged between the mouse-move handler that starts a drag and the drop handlers that
 * use it. The drop handlers null those fields once they are used. The sort descriptions built in
 * the constructor are combined per list by ChangeSort and SetImportedSortOrder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ContentsManagementApp.Common;
using ContentsManagementApp.Model;
using ContentsManagementApp.ViewModel;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// PlaylistTabItem.xaml の相互作用ロジック
    /// </summary>
    public partial class PlaylistTabItem : UserControl
    {
        /// <summary>
        /// Playlist row being dragged in the grid. It is set only while a grid drag is in progress,
        /// and PlaylistInfoDataGrid_PreviewDrop ignores drops while it is null.
        /// </summary>
        private PlaylistInfo dragPlaylistInfo = null;
        /// <summary>
        /// Paths of existing files from an external file drag over the timeline. PreviewDragOver
        /// fills it, PreviewDragLeave clears it, and a drop handler consumes it.
        /// </summary>
        private List<String> dragFileList = null;
        /// <summary>
        /// Selected items being dragged out of a contents list or the timeline. It is a reference
        /// to the list box's own SelectedItems collection, not a snapshot.
        /// </summary>
        private IList dragContentsList = null;
        /// <summary>
        /// Tells the drop handlers what kind of drag this is. -1 means the items come from a
        /// contents list and must be inserted. Zero or more means a timeline drag, which is a move
        /// from that index.
        /// </summary>
        private int dragContentsInfoIndex = -1;

        /// <summary>
        /// The main window's content. During a drag its AllowDrop is switched on and its
        /// PreviewDragOver is hooked, so the adorner can follow the pointer anywhere in the window.
        /// </summary>
        private FrameworkElement dragFramework;
        private DragAdorner adorner;

        /// <summary>
        /// True between the start and the return of the drag call. While it is set, the mouse
        /// handlers do not record a new drag candidate.
        /// </summary>
        private bool isDragging;
        /// <summary>
        /// Element that received the left-button press and the pointer position in window
        /// coordinates at that moment. A later mouse move on the same element compares against this
        /// position to decide whether a drag starts.
        /// </summary>
        private struct DragItemInfo
        {
            public object item;
            public Point pt;
        }
        private DragItemInfo dragCandidate;
        /// <summary>
        /// Already-selected contents item pressed without Ctrl or Shift. Its default selection
        /// change was suppressed, and if the button is released on the same item the selection is
        /// reduced to that item.
        /// </summary>
        private ListBoxItem itemMouseDown = null;

        private Cursor allOpsCursor = null;

      /// <summary>
      /// Built once and reused. sortMediaType orders by IsMedia ascending, so false values come
      /// before true values in each list it is applied to.
      /// </summary>
      private SortDescription sortMediaType;
      private SortDescription sortUpdateTimeAscending;
      private SortDescription sortUpdateTimeDescending;
      private SortDescription sortNameAscending;
      private SortDescription sortNameDescending;

      public PlaylistTabItem()
        {
            InitializeComponent();

            // Read once here, so the control must be created after the main window's content has
            // been set.
            dragFramework = Application.Current.MainWindow.Content as FrameworkElement;
         this.sortMediaType = new SortDescription("IsMedia", ListSortDirection.Ascending);
         this.sortNameAscending = new SortDescription("FileName", ListSortDirection.Ascending);
         this.sortNameDescending = new SortDescription("FileName", ListSortDirection.Descending);
         this.sortUpdateTimeAscending = new SortDescription("UpdateTime", ListSortDirection.Ascending);
         this.sortUpdateTimeDescending = new SortDescription("UpdateTime", ListSortDirection.Descending);
      }

      /// <summary>
      /// 画面イベントハンドリング
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PlaylistTabItemViewModel vm = (PlaylistTabItemViewModel)this.DataContext;
            // The view model raises these events to ask the view to scroll the timeline to its
            // end, or to reset selection and scrolling on one of the three lists.
            vm.TimelineScrollToBottomEvent += (_o, _e) => { TimelineContentsInfoListBox_ScrollToBottom(); };
            vm.PictureListBoxResetEvent += (_o, _e) => { ClearSelectionAndScrollPosition(playlistTabItem_PictureContentsInfoListBox); };
            vm.VideoListBoxResetEvent += (_o, _e) => { ClearSelectionAndScrollPosition(playlistTabItem_VideoContentsInfoListBox); };
            vm.TimelineListBoxResetEvent += (_o, _e) => { ClearSelectionAndScrollPosition(playlistTabItem_TimelineContentsInfoListBox); };

            // The imported list always uses one fixed order. The picture and video lists start
            // with the order stored in the view model.
            SetImportedSortOrder(playlistTabItem_ImportContentsInfoListBox.ItemsSource as ICollectionView);
            ChangeSort(playlistTabItem_PictureContentsInfoListBox.ItemsSource as ICollectionView, vm.PictureContentsOrder);
            ChangeSort(playlistTabItem_VideoContentsInfoListBox.ItemsSource as ICollectionView, vm.VideoContentsOrder);
        }

        /// <summary>
        /// プレイリスト情報リストボックスの行の
        /// マウス左ボタン押下プレビューイベントハンドラ
        /// </summary>
        /// <param name="_sender">イベント通知もと</param>
        /// <param name="_e">イベント情報</param>
        private void PlaylistInfoDataGrid_PreviewMouseLeftButtonDown(Object _sender, MouseButtonEventArgs _e)
        {
            DataGridRow row = _sender as DataGridRow;
            // Only records the press. The drag itself starts in PreviewMouseMove once the pointer
            // has moved far enough.
            if (!this.isDragging && row != null)
            {
                this.dragCandidate.item = _sender; // this is the element of the cell
                this.dragCandidate.pt = _e.GetPosition(null); // save the start position
            }
        }

        /// <summary>
        /// プレイリスト情報リストボックスの行の
        /// マウスポインタ移動プレビューイベントハンドラ
        /// </summary>
        /// <param name="_sender">イベント通知もと</param>
        /// <param name="_e">イベント情報</param>
        private void PlaylistInfoDataGrid_PreviewMouseMove(Object _sender, MouseEventArgs _e)
        {
            DataGridRow row = _sender as DataGridRow;
            // The button must still be held and the move must happen on the same row that was
            // pressed. This keeps a press on one row followed by a move over another from starting
            // a drag.
            if (_e.LeftButton == MouseButtonState.Pressed &&
                !this.isDragging && this.dragCandidate.item == _sender)
            {
                // drag-and-drop-operation should be started
                Point pt = _e.GetPosition(null);

                // The move must exceed the system drag distance on either axis. For example, with
                // a 4 pixel minimum, a press at (100,50) followed by a move to (103,55) starts a
                // drag, because the Y change of 5 is greater than 4.
                if ((Math.Abs(pt.X - this.dragCandidate.pt.X) > SystemParameters.MinimumHorizontalDragDistance)
                  || (Math.Abs(pt.Y - this.dragCandidate.pt.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    this.dragPlaylistInfo = row.DataContext as PlaylistInfo;
                    // The window content's AllowDrop value is saved and restored after the drag,
                    // so the window only accepts drag-over events for as long as this drag lasts.
                    bool oldAllowDrop = this.dragFramework.AllowDrop;
                    this.dragFramework.AllowDrop = true;
                    row.GiveFeedback += this.OnDragSourceGiveFeedback;
                    this.dragFramework.PreviewDragOver += this.OnDragOver;
                    this.adorner = new DragAdorner(this.dragFramework, row, 0.5, 1);
                    AdornerLayer.GetAdornerLayer(this.dragFramework).Add(this.adorner);
                    this.isDragging = true;
                    // Everything after this call undoes the setup above: it restores AllowDrop,
                    // removes the adorner, unhooks the handlers and clears the drag state.
                    App.DoDragDrop(row, this.dragPlaylistInfo, DragDropEffects.Move);
                    this.dragFramework.AllowDrop = oldAllowDrop;
                    AdornerLayer.GetAdornerLayer(this.dragFramework).Remove(this.adorner);
                    this.adorner = null;
                    this.dragPlaylistInfo = null;
                    row.GiveFeedback -= this.OnDragSourceGiveFeedback;
                    this.dragFramework.PreviewDragOver -= this.OnDragOver;
                    this.isDragging = false;
                }
            }
        }

        /// <summary>
        /// プレイリスト情報リストボックスの行の
        /// ドロッププレビューイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント通知もと</param>
        /// <param name="e">イベント情報</param>
        private async void PlaylistInfoDataGrid_PreviewDrop(Object _sender, DragEventArgs _e)
        {
            // Drops whose drag did not start in this grid are ignored, because dragPlaylistInfo is
            // set only by the grid's own drag.
            if (_e.Data == null || this.dragPlaylistInfo == null)
                return;
            PlaylistInfo dropInfo = (_sender as DataGridRow).DataContext as PlaylistInfo;
            ObservableCollection<PlaylistInfo> itemsSource =
                this.playlistTabItem_PlaylistInfoDataGrid.ItemsSource as ObservableCollection<PlaylistInfo>;
            // Both indices come from the grid's ObservableCollection. The view model moves the
            // dragged playlist from its old position to the row it was dropped on.
            int oldIndex = itemsSource.IndexOf(this.dragPlaylistInfo);
            int newIndex = itemsSource.IndexOf(dropInfo);

            await ((PlaylistTabItemViewModel)this.DataContext).MovePlaylistInfo(oldIndex, newIndex);
        }

        /// <summary>
        /// リストボックスのドラッグ開始チェック用インスタンス削除
        /// </summary>
        /// <param name="_sender">イベント通知もと</param>
        /// <param name="_e">イベント情報</param>
        private void ListBox_ClearStartPoint(Object _sender, MouseButtonEventArgs _e)
        {
            // Forgets any pending drag candidate and any suppressed click, so the next mouse move
            // cannot start a drag from an old press.
            this.dragCandidate.item = null;
            this.itemMouseDown = null;
        }

        /// <summary>
        /// リストボックスのドラッグ開始チェック用インスタンス削除
        /// </summary>
        /// <param name="_sender">イベント通知もと</param>
        /// <param name="_e">イベント情報</param>
        private void ListBox_ClearStartPoint(Object _sender, MouseEventArgs _e)
        {
            // Same reset for events that carry MouseEventArgs rather than MouseButtonEventArgs.
            this.dragCandidate.item = null;
            this.itemMouseDown = null;
        }

        /// <summary>
        /// 指定オブジェクトから子要素を参照し
        /// CheckBoxを返す
        /// </summary>
        /// <param name="parent">親要素</param>
        /// <returns>CheckBox</returns>
        private static CheckBox FindChildCheckBox(DependencyObject parent)
        {
            // Depth-first search of the visual tree that returns the first CheckBox it finds, or
            // null if there is none.
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is CheckBox)
                {
                    return child as CheckBox;
                }
                else if ((child is ContentPresenter) == false)
                {
                    CheckBox checkbox = FindChildCheckBox(child);

                    if (checkbox != null)
                        return checkbox;
                }
            }
            return null;
        }
        /// <summary>
        /// コンテンツ情報リストボックスの行の
        /// マウス左ボタン押下プレビューイベントハンドラ
        /// </summary>
        /// <param name="_sender">イベント通知もと</param>
        /// <param name="_e">イベント情報</param>
        private void ContentsInfoListBox_PreviewMouseLeftButtonDown(Object _sender, MouseButtonEventArgs _e)
        {
            // Reset on every press, so a press that returns early leaves no drag candidate or
            // pending click behind.
            this.dragCandidate.item = null;
            this.itemMouseDown = null;

            ListBoxItem row = _sender as ListBoxItem;

            if (!this.isDragging && row != null)
            {
                CheckBox checkBox = FindChildCheckBox(row);
                // A press that lands on the item's check box is left to the check box. No drag
                // candidate is recorded, and CheckBox_Click updates the selection.
                if (checkBox != null && checkBox.InputHitTest(_e.GetPosition(checkBox)) != null)
                {
                    return;
                }

                this.dragCandidate.item = _sender; // this is the element of the cell
                this.dragCandidate.pt = _e.GetPosition(null); // save the start position

                // Pressing an already-selected item without Ctrl or Shift is marked handled so the
                // ListBox keeps the current multi-selection. That lets the whole selection be
                // dragged. The change to a single selection is deferred to the button-up handler.
                if (row.IsSelected && (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == 0)
                {
                    itemMouseDown = row;
                    _e.Handled = true;
                }
            }
        }

        private void ContentsInfoListBox_PreviewMouseLeftButtonUp(Object _sender, MouseButtonEventArgs _e)
        {
            // Reached only when the press was suppressed above and the release happens on the same
            // item. That is a click without a drag, so the selection becomes just this item.
            if (itemMouseDown != null && itemMouseDown == _sender)
            {
                // Tag is expected to hold the ListBox that owns this item.
                ListBox listBox = itemMouseDown.Tag as ListBox;

                listBox.UnselectAll();
                // The mode is switched to Single around the selection so only this item ends up
                // selected, then switched back to Extended for multi-select.
                listBox.SelectionMode = SelectionMode.Single;
                itemMouseDown.IsSelected = true;
                listBox.SelectionMode = SelectionMode.Extended;
            }
            this.dragCandidate.item = null;
            this.itemMouseDown = null;
        }

        /// <summary>
        /// コンテンツ情報リストボックスの行の
        /// マウスポインタ移動プレビューイベントハンドラ
        /// </summary>
        /// <param name="_sender">イベント通知もと</param>
        /// <param name="_e">イベント情報</param>
        private void ContentsInfoListBox_PreviewMouseMove(Object _sender, MouseEventArgs _e)
        {
            ListBoxItem row = _sender as ListBoxItem;
            if (row == null) return;
            ListBox listBox = row.Tag as ListBox;
            if (_e.LeftButton == MouseButtonState.Pressed &&
                !this.isDragging && this.dragCandidate.item == _sender)
            {

                // Only items whose ContentInfo has IsMedia set can start a drag. Other items
                // return before the distance check.
                if (!(row.DataContext as ContentInfo).IsMedia)
                {
                    return;
                }

                // drag-and-drop-operation should be started
                Point pt = _e.GetPosition(null);

                if ((Math.Abs(pt.X - dragCandidate.pt.X) > SystemParameters.MinimumHorizontalDragDistance)
                  || (Math.Abs(pt.Y - dragCandidate.pt.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    // The item under the pointer is added to the selection if it was not selected,
                    // so it is always part of what is dragged.
                    if (!row.IsSelected)
                        row.IsSelected = true;

                    // Because this is the live SelectedItems collection, the drop handlers see the
                    // selection as it stands at drop time.
                    dragContentsList = listBox.SelectedItems;
                    this.dragContentsInfoIndex = -1;
                    // Counts the selected items that have IsMedia set. The count is passed to the
                    // adorner in place of the fixed 1 that the other drag sources pass.
                    int medCount = 0;
                    foreach (var obj in this.dragContentsList)
                    {
                        if (((ContentInfo)obj).IsMedia)
                            ++medCount;
                    }
                    this.isDragging = true;
                    // Clears the candidate before the drag call, so moves that arrive while
                    // dragging cannot start a second drag from the same press.
                    this.dragCandidate.item = null;
                    bool oldAllowDrop = dragFramework.AllowDrop;
                    this.dragFramework.AllowDrop = true;
                    row.GiveFeedback += this.OnDragSourceGiveFeedback;
                    this.dragFramework.PreviewDragOver += this.OnDragOver;
                    this.adorner = new DragAdorner(this.dragFramework, row, 0.5, medCount);
                    AdornerLayer.GetAdornerLayer(this.dragFramework).Add(this.adorner);

                    // A Copy effect is used because items dragged out of a contents list are
                    // inserted into the timeline, not removed from their source.
                    App.DoDragDrop(row, this.dragContentsList, DragDropEffects.Copy);
                    this.dragFramework.AllowDrop = oldAllowDrop;
                    AdornerLayer.GetAdornerLayer(this.dragFramework).Remove(this.adorner);
                    this.adorner = null;
                    row.GiveFeedback -= this.OnDragSourceGiveFeedback;
                    this.dragFramework.PreviewDragOver -= this.OnDragOver;
                    this.dragContentsList = null;
                    this.dragContentsInfoIndex = -1;
                    this.isDragging = false;
                }
            }
        }

        /// <summary>
        /// タイムラインのコンテンツ情報リストボックスの行の
        /// マウス左ボタン押下プレビューイベントハンドラ
        /// </summary>
        /// <param name="_sender">イベント通知もと</param>
        /// <param name="_e">イベント情報</param>
        private void TimelineContentsInfoListBox_PreviewMouseLeftButtonDown(Object _sender, MouseButtonEventArgs _e)
        {
            // This runs in the preview phase, before the ListBox applies the click. So the view
            // model receives the index that was selected before this press.
            this.dragCandidate.item = null;
            ((PlaylistTabItemViewModel)this.DataContext).TimelineContentsInfo_SelectedIndex =
                this.playlistTabItem_TimelineContentsInfoListBox.SelectedIndex;

            ListBoxItem row = _sender as ListBoxItem;
            if (!this.isDragging && row != null)
            {
                this.dragCandidate.item = _sender; // this is the element of the cell
                this.dragCandidate.pt = _e.GetPosition(null); // save the start position
            }
        }

        /// <summary>
        /// タイムラインのコンテンツ情報リストボックスの行の
        /// マウスポインタ移動プレビューイベントハンドラ
        /// </summary>
        /// <param name="_sender">イベント通知もと</param>
        /// <param name="_e">イベント情報</param>
        private void TimelineContentsInfoListBox_PreviewMouseMove(Object _sender, MouseEventArgs _e)
        {
            ListBoxItem row = _sender as ListBoxItem;
            if (row == null) return;
            if (_e.LeftButton == MouseButtonState.Pressed &&
                !this.isDragging && this.dragCandidate.item == _sender)
            {
                // drag-and-drop-operation should be started
                Point pt = _e.GetPosition(null);

                if ((Math.Abs(pt.X - this.dragCandidate.pt.X) > SystemParameters.MinimumHorizontalDragDistance)
                  || (Math.Abs(pt.Y - this.dragCandidate.pt.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    // A timeline drag carries its selection and the selected index. The index
                    // being zero or more is what later makes the drop a move instead of an insert.
                    this.dragContentsList = playlistTabItem_TimelineContentsInfoListBox.SelectedItems;
                    this.dragContentsInfoIndex = playlistTabItem_TimelineContentsInfoListBox.SelectedIndex;

                    this.isDragging = true;
                    this.dragCandidate.item = null;
                    bool oldAllowDrop = this.dragFramework.AllowDrop;
                    this.dragFramework.AllowDrop = true;
                    row.GiveFeedback += this.OnDragSourceGiveFeedback;
                    this.dragFramework.PreviewDragOver += this.OnDragOver;
                    this.adorner = new DragAdorner(this.dragFramework, row, 0.5, 1);
                    AdornerLayer.GetAdornerLayer(this.dragFramework).Add(this.adorner);
                    App.DoDragDrop(row, this.dragContentsList, DragDropEffects.Copy);
                    this.dragFramework.AllowDrop = oldAllowDrop;
                    AdornerLayer.GetAdornerLayer(this.dragFramework).Remove(this.adorner);
                    this.adorner = null;
                    row.GiveFeedback -= this.OnDragSourceGiveFeedback;
                    this.dragFramework.PreviewDragOver -= this.OnDragOver;
                    this.dragContentsList = null;
                    this.dragContentsInfoIndex = -1;
                    this.isDragging = false;
                }
            }
        }

        /// <summary>
        /// タイムラインのコンテンツ情報リストボックスの行の
        /// ドロッププレビューイベントハンドラ
        /// </summary>
        /// <param name="_sender">イベント通知もと</param>
        /// <param name="_e">イベント情報</param>
        private void TimelineContentsInfoListBoxItem_PreviewDrop(Object _sender, DragEventArgs _e)
        {
            // Handles a drop onto a specific timeline item. The new content is placed at that
            // item's index.
            if (this.dragContentsList == null && this.dragFileList == null)
            {
                return;
            }

            // The drop position is the index of the target item in the timeline's
            // ObservableCollection.
            var dropContentsInfo = (_sender as ListBoxItem).DataContext as TimelineContent;
            var timelineContents = this.playlistTabItem_TimelineContentsInfoListBox.ItemsSource as ObservableCollection<TimelineContent>;
            int index = timelineContents.IndexOf(dropContentsInfo);
            PlaylistTabItemViewModel vm = this.DataContext as PlaylistTabItemViewModel;

            // A file drag leaves dragContentsList null. This control's own drags set
            // dragContentsList.
            if (this.dragContentsList == null)
            {
                List<String> list = this.dragFileList;
                // The field is cleared before the view model is called, so a later Drop handler
                // for the same drop finds nothing left and returns.
                this.dragFileList = null;
                vm.InsertContentsFromExplorer(index, list);
            }
            else
            {
                IList list = this.dragContentsList;
                this.dragContentsList = null;
                // A timeline drag moves the previously selected item to the target index. A drag
                // from a contents list inserts the dragged items at that index.
                if (this.dragContentsInfoIndex >= 0)
                {
                    vm.MoveTimelineContentsInfo(this.dragContentsInfoIndex, index);
                }
                else
                {
                    vm.InsertContentsList(index, list);
                }
            }
        }

        /// <summary>
        /// タイムラインのコンテンツ情報リストボックスの行の
        /// ドロップイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimelineContentsInfoListBox_Drop(Object _sender, DragEventArgs _e)
        {
            // Handles a drop on the timeline list box outside any item's preview drop. New content
            // is appended at the end instead of inserted.
            if (this.dragContentsList == null && this.dragFileList == null)
            {
                return;
            }
            PlaylistTabItemViewModel vm = this.DataContext as PlaylistTabItemViewModel;
            if (this.dragContentsList == null)
            {
                List<String> list = this.dragFileList;
                this.dragFileList = null;
                vm.AddContentsFromExplorer(list);
            }
            else
            {
                IList list = this.dragContentsList;
                this.dragContentsList = null;

                if (this.dragContentsInfoIndex >= 0)
                {
                    ObservableCollection<TimelineContent> timelineContents =
                        this.playlistTabItem_TimelineContentsInfoListBox.ItemsSource as ObservableCollection<TimelineContent>;
                    // A timeline item dropped on empty space moves to the last index. For example,
                    // with 5 items, the item moves to index 4.
                    vm.MoveTimelineContentsInfo(this.dragContentsInfoIndex, timelineContents.Count - 1);
                }
                else
                {
                    // The timeline is scrolled to its end only when the view model reports that it
                    // added the items.
                    if (vm.AddContentsList(list))
                        TimelineContentsInfoListBox_ScrollToBottom();
                }
            }
        }

        /// <summary>
        /// タイムラインのコンテンツ情報リストボックスに
        /// ドラッグマウスポインタが入った場合のプレビューイベントハンドラ
        /// </summary>
        /// <param name="_sender">イベント通知もと</param>
        /// <param name="_e">イベント情報</param>
        private void TimelineContentsInfoListBox_PreviewDragEnter(Object _sender, DragEventArgs _e)
        {
            // Entering and moving use the same rule: a Copy effect for files or for contents
            // dragged by this control, and None otherwise.
            SetDragDropEffect(_e);
        }

        /// <summary>
        /// タイムラインのコンテンツ情報リストボックスで
        /// ドラッグマウスポインタが移動した場合のプレビューイベントハンドラ
        /// </summary>
        /// <param name="_sender">イベント通知もと</param>
        /// <param name="_e">イベント情報</param>
        private void TimelineContentsInfoListBox_PreviewDragOver(Object _sender, DragEventArgs _e)
        {
            SetDragDropEffect(_e);
            // Once the effect is None, the file list and auto-scroll steps below are skipped.
            if (_e.Effects == DragDropEffects.None) return;

            // The existing-file paths are refreshed on every drag-over, so the drop handlers have
            // a current list when the drop comes.
            if (_e.Data.GetDataPresent(DataFormats.FileDrop)) this.dragFileList = GetDragFileList(_e);

            ListBox listBox = playlistTabItem_TimelineContentsInfoListBox;
            ListBoxAutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(listBox) as ListBoxAutomationPeer;
            System.Windows.Automation.Provider.IScrollProvider scrollInterface = peer.GetPattern(PatternInterface.Scroll) as System.Windows.Automation.Provider.IScrollProvider;
            // Auto-scroll: while dragging within 16 pixels of either horizontal edge, the timeline
            // scrolls toward that edge by one step.
            if ((scrollInterface != null) && (scrollInterface.HorizontallyScrollable))
            {
                ObservableCollection<TimelineContent> listBoxContentsInfo = listBox.ItemsSource as ObservableCollection<TimelineContent>;
                if (listBoxContentsInfo == null) return;

                int itemcount = listBoxContentsInfo.Count + 1;
                // The step is in scroll percent and is sized to about one item. For example, with
                // a 50 percent view size and 9 items, itemcount is 10 and the step is 10000 / 50 /
                // 10 = 20 percent.
                double scroll = 10000 / (100 - scrollInterface.HorizontalViewSize) / itemcount;

                Point pt = _e.GetPosition(listBox);
                if ((pt.X < 16d) && (scrollInterface.HorizontalScrollPercent > 0))
                {
                    // The result is kept within 0 to 100. For example, at 15 percent a 20 percent
                    // step back ends at 0.
                    double percent = scrollInterface.HorizontalScrollPercent - scroll;
                    if (percent < 0) percent = 0;
                    scrollInterface.SetScrollPercent(percent, scrollInterface.VerticalScrollPercent);
                }
                if ((pt.X > (listBox.ActualWidth - 16d)) && (scrollInterface.HorizontalScrollPercent < 100))
                {
                    double percent = scrollInterface.HorizontalScrollPercent + scroll;
                    if (percent > 100) percent = 100;
                    scrollInterface.SetScrollPercent(percent, scrollInterface.VerticalScrollPercent);
                }
            }
        }

        /// <summary>
        /// タイムラインのコンテンツ情報リストボックスから
        /// ドラッグマウスポインタが出た場合のプレビューイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント通知もと</param>
        /// <param name="e">イベント情報</param>
        private void TimelineContentsInfoListBox_PreviewDragLeave(object sender, DragEventArgs e)
        {
            // When the pointer leaves the timeline, the file list from this drag is dropped, so a
            // drop elsewhere cannot use it.
            if (this.dragFileList != null)
            {
                this.dragFileList.Clear();
                this.dragFileList = null;
            }
        }

        /// <summary>
        /// ドラッグアンドドロップ時の効果を設定する
        /// </summary>
        /// <param name="_e"></param>
        private void SetDragDropEffect(DragEventArgs _e)
        {
            // While the view model reports the add-contents error dialog condition, every drop on
            // the timeline is refused.
            if (((PlaylistTabItemViewModel)this.DataContext).IsShowPlaylistAddContentsErrorDialog())
            {
                _e.Effects = DragDropEffects.None;
                _e.Handled = true;
                return;
            }

            // File drags and this control's own content drags are accepted as Copy. Playlist row
            // drags are not accepted here, because they leave dragContentsList null.
            if (_e.Data.GetDataPresent(DataFormats.FileDrop) || this.dragContentsList != null)
            {
                _e.Effects = DragDropEffects.Copy;
            }
            else
            {
                _e.Effects = DragDropEffects.None;
            }
            _e.Handled = true;
        }

        /// <summary>
        /// ドロップ情報から存在するファイルの
        /// ファイルパス一覧を返す
        /// </summary>
        /// <param name="_e">ドロップイベント情報</param>
        /// <returns>ファイルパス一覧</returns>
        private List<String> GetDragFileList(DragEventArgs _e)
        {
            // Returns null when the data is not a file drop. Otherwise it returns a list, which
            // may be empty.
            if (!_e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return null;
            }

            string[] filePaths = (string[])_e.Data.GetData(DataFormats.FileDrop);
            List<String> fileList = new List<string>();
            foreach (string s in filePaths)
            {
                // Only paths for which File.Exists is true are kept, so folders and paths that no
                // longer exist are left out.
                if (File.Exists(s))
                {
                    fileList.Add(s);
                }
            }
            return fileList;
        }

        /// <summary>
        /// ドラッグマウスポインタが移動した場合に
        /// ドラッグアンドドロップに表示するアドーナーを移動させる
        /// </summary>
        /// <param name="_sender">イベント通知もと</param>
        /// <param name="_e">イベント情報</param>
        private void OnDragOver(Object _sender, DragEventArgs _e)
        {
            // The adorner is placed at the pointer position relative to the window content while a
            // drag is active.
            if (this.adorner != null)
            {
                this.adorner.LeftOffset = _e.GetPosition(this.dragFramework).X;
                this.adorner.TopOffset = _e.GetPosition(this.dragFramework).Y;
            }
        }

        /// <summary>
        /// ドラッグアンドドロップ時のマウスポインタを指定する
        /// </summary>
        /// <param name="_sender">イベント通知もと</param>
        /// <param name="_e">イベント情報</param>
        private void OnDragSourceGiveFeedback(Object _sender, GiveFeedbackEventArgs _e)
        {
            // The Hand cursor is cached on first use. Turning off the default cursors keeps the
            // hand shown for the whole drag, whatever the effect.
            if (this.allOpsCursor == null)
            {
                this.allOpsCursor = Cursors.Hand;
            }
            Mouse.SetCursor(this.allOpsCursor);
            _e.UseDefaultCursors = false;
            _e.Handled = true;
        }

        /// <summary>
        /// リストボックスのアイテム内にあるチェックボックスのイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            if (chk == null) return;
            // The check box is found through its TemplatedParent, which works only for a CheckBox
            // that is part of the ListBoxItem template. Checking it selects the item, and
            // unchecking it, or a null state, deselects it.
            ListBoxItem item = chk.TemplatedParent as ListBoxItem;
            if (item == null) return;
            item.IsSelected = chk.IsChecked.GetValueOrDefault();
        }

        /// <summary>
        /// コンテンツ情報リストボックスの項目ダブルクリック時処理
        /// </summary>
        /// <param name="sender">イベント通知もと</param>
        /// <param name="e">イベント情報</param>
        private void ContentsInfoListBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;
            if (item == null) return;

            // Only items whose data is an UnregisteredContent are forwarded to the view model.
            // Double-clicks on other items are ignored.
            UnregisteredContent content = item.DataContext as UnregisteredContent;
            if (content == null) return;

            PlaylistTabItemViewModel viewModel = this.DataContext as PlaylistTabItemViewModel;
            if (viewModel != null)
            {
                viewModel.OnContentItemDoubleClick(content);
            }
        }

        /// <summary>
        /// リストボックスで項目の選択解除・スクロール位置の初期化
        /// </summary>
        /// <param name="_listbox"></param>
        private void ClearSelectionAndScrollPosition(ListBox _listbox)
        {
            // Empties the selection, then scrolls each scrollable axis back to 0 percent.
            if (_listbox.SelectedItems.Count > 0)
                _listbox.UnselectAll();

            ListBoxAutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(_listbox) as ListBoxAutomationPeer;
            if (peer == null)
                return;

            System.Windows.Automation.Provider.IScrollProvider scrollinterface = peer.GetPattern(PatternInterface.Scroll) as System.Windows.Automation.Provider.IScrollProvider;
            if (scrollinterface == null)
                return;

            // Each call changes one axis and passes the current value of the other, so the two
            // resets do not undo each other.
            if (scrollinterface.HorizontallyScrollable)
                scrollinterface.SetScrollPercent(0, scrollinterface.VerticalScrollPercent);
            if (scrollinterface.VerticallyScrollable)
                scrollinterface.SetScrollPercent(scrollinterface.HorizontalScrollPercent, 0);
        }

        /// <summary>
        /// タイムラインのリストボックスの水平方向スクロール位置を終端に移動させる
        /// </summary>
        private void TimelineContentsInfoListBox_ScrollToBottom()
        {
            // Layout is updated first so that newly added items count in the scroll extent before
            // the timeline is scrolled to 100 percent horizontally.
            playlistTabItem_TimelineContentsInfoListBox.UpdateLayout();

            ListBox listBox = playlistTabItem_TimelineContentsInfoListBox;
            ListBoxAutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(listBox) as ListBoxAutomationPeer;
            System.Windows.Automation.Provider.IScrollProvider scrollInterface = peer.GetPattern(PatternInterface.Scroll) as System.Windows.Automation.Provider.IScrollProvider;
            if (scrollInterface.HorizontallyScrollable)
            {
                scrollInterface.SetScrollPercent(100, scrollInterface.VerticalScrollPercent);
            }
        }

        /// <summary>
        /// タイムライン部分でのスクロールホイール回転による
        /// 水平方向スクロールを実装
        /// </summary>
        /// <param name="sender">イベント通知もと</param>
        /// <param name="e">イベント情報</param>
        private void ListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ListBox listBox = playlistTabItem_TimelineContentsInfoListBox;
            ListBoxAutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(listBox) as ListBoxAutomationPeer;
            System.Windows.Automation.Provider.IScrollProvider scrollInterface = peer.GetPattern(PatternInterface.Scroll) as System.Windows.Automation.Provider.IScrollProvider;
            if (scrollInterface == null || !scrollInterface.HorizontallyScrollable) return;

            // The wheel delta is rounded up to whole 120-unit notches. For example, a Delta of 120
            // gives 1, 240 gives 2, and 30 gives 1.
            int delta = (Math.Abs(e.Delta) + 119) / 120;
            if (e.Delta > 0)
            {
                // Rolling forward, with a positive Delta, scrolls left, and rolling back scrolls
                // right.
                delta = -delta;
            }
            // Each notch moves the view 2.5 percent, kept between 0 and 100. For example, from 50
            // percent one forward notch gives 47.5.
            double percent = scrollInterface.HorizontalScrollPercent + delta * 2.5;
            if (percent < 0)
            {
                percent = 0;
            }
            else if (percent > 100)
            {
                percent = 100;
            }

            scrollInterface.SetScrollPercent(percent, scrollInterface.VerticalScrollPercent);
            // The event is marked handled so the wheel does not also do its default scrolling.
            e.Handled = true;
        }

        private void SortOrderButton_Loaded(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            // The button's checked state follows ContextMenu.IsOpen, so the toggle appears pressed
            // only while its menu is open. The menu opens below the button.
            button.SetBinding(ToggleButton.IsCheckedProperty,
                new Binding("IsOpen") { Source = button.ContextMenu });

            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        }

        private void ChangeSort(ICollectionView viewSource, ContentsSortOrder order)
      {
         // The existing sort keys are cleared first. An order value that no case matches leaves
         // the view unsorted.
         viewSource.SortDescriptions.Clear();

         // In every case IsMedia is the first key. The UpdateTime orders add the name as a
         // tie-breaker in the same direction. For example, UpdateTime_DESC sorts by IsMedia, then
         // newest first, then names in descending order.
         switch (order)
         {
            case ContentsSortOrder.Name:
               viewSource.SortDescriptions.Add(this.sortMediaType);
               viewSource.SortDescriptions.Add(this.sortNameAscending);
               break;
            case ContentsSortOrder.Name_DESC:
          viewSource.SortDescriptions.Add(this.sortMediaType);
          viewSource.SortDescriptions.Add(this.sortNameDescending);
          break;
            case ContentsSortOrder.UpdateTime:
               viewSource.SortDescriptions.Add(this.sortMediaType);
               viewSource.SortDescriptions.Add(this.sortUpdateTimeAscending);
               viewSource.SortDescriptions.Add(this.sortNameAscending);
               break;
            case ContentsSortOrder.UpdateTime_DESC:
               viewSource.SortDescriptions.Add(this.sortMediaType);
               viewSource.SortDescriptions.Add(this.sortUpdateTimeDescending);
               viewSource.SortDescriptions.Add(this.sortNameDescending);
               break;
         }

         // Refresh makes the view apply the new sort keys at once.
         viewSource.Refresh();
      }


        private void PictureSortMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            // CommandParameter is parsed as a ContentsSortOrder name without regard to case. The
            // list is re-sorted only when the view model accepts the new order.
            ContentsSortOrder newOrder = (ContentsSortOrder)Enum.Parse(typeof(ContentsSortOrder), menu.CommandParameter as string, true);
            if (((PlaylistTabItemViewModel)this.DataContext).SetPictureContentsOrder(newOrder))
            {
                ChangeSort(playlistTabItem_PictureContentsInfoListBox.ItemsSource as ICollectionView, newOrder);
            }
        }

        private void VideoSortMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            ContentsSortOrder newOrder = (ContentsSortOrder)Enum.Parse(typeof(ContentsSortOrder), menu.CommandParameter as string, true);
            if (((PlaylistTabItemViewModel)this.DataContext).SetVideoContentsOrder(newOrder))
            {
                ChangeSort(playlistTabItem_VideoContentsInfoListBox.ItemsSource as ICollectionView, newOrder);
            }
        }
        private void SetImportedSortOrder(ICollectionView viewSource)
        {
            // The imported list is sorted newest first, with names in ascending order for equal
            // times.
            viewSource.SortDescriptions.Clear();
            viewSource.SortDescriptions.Add(this.sortUpdateTimeDescending);
            viewSource.SortDescriptions.Add(this.sortNameAscending);
            viewSource.Refresh();
        }

        private void playlistTabItem_VideoFolderPathTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textbox = sender as TextBox;

            PlaylistTabItemViewModel vm = (PlaylistTabItemViewModel)this.DataContext;
            // The edit flag is raised only when the text differs from the view model's path. When
            // LostFocus writes the path back into the box, the texts match and the flag is not
            // raised again.
            if (vm.VideoFolderPath == textbox.Text) return;

            vm.IsVideoPathTextEdit = true;
        }

        private void playlistTabItem_VideoFolderPathTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                PlaylistTabItemViewModel vm = (PlaylistTabItemViewModel)this.DataContext;
                TextBox textbox = sender as TextBox;

                // The text box itself is handed to the view model when Return is pressed.
                vm.VideoFolderPathEnterKeyPushed(textbox);
            }
        }

        private void playlistTabItem_VideoFolderPathTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;

            PlaylistTabItemViewModel vm = (PlaylistTabItemViewModel)this.DataContext;
            // When focus leaves, the text is reset to the view model's path and the edit flag is
            // cleared. An unconfirmed edit is therefore discarded.
            textbox.Text = vm.VideoFolderPath;
            vm.IsVideoPathTextEdit = false;
        }

        private void playlistTabItem_PictureFolderPathTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textbox = sender as TextBox;

            PlaylistTabItemViewModel vm = (PlaylistTabItemViewModel)this.DataContext;
            if (vm.PictureFolderPath == textbox.Text) return;

            vm.IsPicturePathTextEdit = true;
        }

        private void playlistTabItem_PictureFolderPathTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                PlaylistTabItemViewModel vm = (PlaylistTabItemViewModel)this.DataContext;
                TextBox textbox = sender as TextBox;

                vm.PictureFolderPathEnterKeyPushed(textbox);
            }
        }

        private void playlistTabItem_PictureFolderPathTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;

            PlaylistTabItemViewModel vm = (PlaylistTabItemViewModel)this.DataContext;
            textbox.Text = vm.PictureFolderPath;
            vm.IsPicturePathTextEdit = false;
        }

        private void ContentsListBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            PlaylistTabItemViewModel vm = (PlaylistTabItemViewModel)this.DataContext;

            // Passes the current visibility of the video or picture list to the matching view
            // model property.
            if (sender == playlistTabItem_VideoContentsInfoListBox)
            {
                vm.VideoListIsVisible = playlistTabItem_VideoContentsInfoListBox.IsVisible;
            }
            if (sender == playlistTabItem_PictureContentsInfoListBox)
            {
                vm.PictureListIsVisible = playlistTabItem_PictureContentsInfoListBox.IsVisible;
            }
        }
    }
}
