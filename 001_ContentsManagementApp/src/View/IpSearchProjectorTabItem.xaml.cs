/*
 * A user control that, while loaded, subscribes to the focus-move and text-change events of each
 * CustomIpAddrTextBox in its visual tree, and unsubscribes on unload. Focus-move events shift
 * keyboard focus to the next or previous element, so entry can run across the boxes. A text change
 * re-evaluates the search button. The view model's IsIpSearchForUpload picks which owning window's
 * view model is asked whether a projector search is running. The button is enabled only when no
 * search is running and the IP text passes the view model's check.
 */
using ContentsManagementApp.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ContentsManagementApp.View
{
    public partial class IpSearchProjectorTabItem : UserControl
    {
        public IpSearchProjectorTabItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The visual tree is walked at Loaded, when the child elements exist.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetEventCustomIpAddrTextBox(this);
        }

        /// <summary>
        /// This repeats the Loaded walk, so each box that was subscribed loses the same three
        /// handlers.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            RemoveEventCustomIpAddrTextBox(this);
        }

        /// <summary>
        /// カスタムIPアドレステキストボックスの各種イベント設定
        /// </summary>
        /// <param name="parent">親DependencyObject</param>
        private void SetEventCustomIpAddrTextBox(DependencyObject parent)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                // The walk is depth-first and does not descend into a CustomIpAddrTextBox, so a
                // box nested inside another box is never subscribed.
                if (child is CustomIpAddrTextBox)
                {
                    // カスタムIPアドレステキストボックスに各種イベント設定
                    ((CustomIpAddrTextBox)child).MoveNextFocusEvent += MoveNextFocusEvent;
                    ((CustomIpAddrTextBox)child).MovePreviousFocusEvent += MovePreviousFocusEvent;
                    ((CustomIpAddrTextBox)child).CustomIpTextChangeEvent += CustomIpTextChangeEvent;
                }
                else
                {
                    // 再帰呼出しで子要素を検索
                    SetEventCustomIpAddrTextBox(child);
                }
            }
        }

        /// <summary>
        /// カスタムIPアドレステキストボックスの各種イベント解除
        /// </summary>
        /// <param name="parent">親DependencyObject</param>
        private void RemoveEventCustomIpAddrTextBox(DependencyObject parent)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                // This follows the same stopping rule as the subscribe walk, so both walks reach
                // the same boxes while the tree is unchanged.
                if (child is CustomIpAddrTextBox)
                {
                    // カスタムIPアドレステキストボックスから各種イベント解除
                    ((CustomIpAddrTextBox)child).MoveNextFocusEvent -= MoveNextFocusEvent;
                    ((CustomIpAddrTextBox)child).MovePreviousFocusEvent -= MovePreviousFocusEvent;
                    ((CustomIpAddrTextBox)child).CustomIpTextChangeEvent -= CustomIpTextChangeEvent;
                }
                else
                {
                    // 再帰呼出しで子要素を検索
                    RemoveEventCustomIpAddrTextBox(child);
                }
            }
        }

        /// <summary>
        /// カスタムIPアドレステキストボックスのフォーカス移動(次)イベントが実行された。
        /// </summary>
        /// <param name="sender">呼び出し元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void MoveNextFocusEvent(Object sender, EventArgs e)
        {
            // Focus moves from whatever element currently holds keyboard focus, not from the
            // sender; if that element is not a FrameworkElement, nothing happens.
            var element = (Keyboard.FocusedElement as FrameworkElement);
            element?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// カスタムIPアドレステキストボックスのフォーカス移動(前)イベントが実行された。
        /// </summary>
        /// <param name="sender">呼び出し元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void MovePreviousFocusEvent(Object sender, EventArgs e)
        {
            // Mirrors the next-focus handler, moving backward from the focused element.
            var element = (Keyboard.FocusedElement as FrameworkElement);
            element?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
        }

        /// <summary>
        /// カスタムIPアドレステキストボックスのテキスト変更イベントが実行された。
        /// </summary>
        /// <param name="sender">呼び出し元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void CustomIpTextChangeEvent(Object sender, EventArgs e)
        {
            // Without a view model of the expected type, the button state is left as it is.
            var viewModel = this.DataContext as IpSearchProjectorTabItemViewModel;
            // ビューモデルが無い場合は終了
            if (viewModel == null)
            {
                return;
            }

            // 検索中またはIPアドレスが不正な場合は検索ボタンを非活性にする
            if (viewModel.IsIpSearchForUpload() == false)
            {
                // プロジェクター機種検索UIの場合
                var window = Window.GetWindow(this);
                // For the projector-model search UI, the owning window's
                // SyncSettingDialogViewModel is consulted. For example, valid IP text with no
                // search running enables the button, while a running search disables it whatever
                // the text.
                if ((window.DataContext as SyncSettingDialogViewModel).IsProjectorSearching() || (false == viewModel.CheckIpAddressText()))
                {
                    viewModel.UpdateSearchButtonState(false);
                }
                else
                {
                    viewModel.UpdateSearchButtonState(true);
                }
            }
            else
            {
                // コンテンツアップロードUIの場合
                var window = Window.GetWindow(this);
                // The upload UI applies the same rule, but it asks the owning window's
                // OutputProjectToNetworkPJDialogViewModel instead.
                if ((window.DataContext as OutputProjectToNetworkPJDialogViewModel).IsProjectorSearching() || (false == viewModel.CheckIpAddressText()))
                {
                    viewModel.UpdateSearchButtonState(false);
                }
                else
                {
                    viewModel.UpdateSearchButtonState(true);
                }
            }
        }
    }
}
