/*
 * Tab content holding a grid of projectors whose check state the user toggles by clicking a row or
 * pressing Space. Each toggle flips the item's IsSelected and passes the item to the view model's
 * UpdateProjectorList so the search conditions follow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ContentsManagementApp.Model;
using ContentsManagementApp.ViewModel;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// HistorySearchProjectorTabItem.xaml の相互作用ロジック
    /// </summary>
    public partial class HistorySearchProjectorTabItem : UserControl
    {
        public HistorySearchProjectorTabItem()
        {
            InitializeComponent();
        }

        private void HistoryProjectorDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as DataGridRow).IsSelected = true;

            var row_item = (sender as DataGridRow).DataContext as NetworkProjectorInfo;
            // An item whose IsSelectEnable is false still gets row selection, but its check state
            // is left unchanged.
            if (!row_item.IsSelectEnable)
            {
                // 選択不可の場合はなにもしない
                return;
            }
            row_item.IsSelected = !row_item.IsSelected;

            // プロジェクター選択状態を検索条件へ反映する
            (DataContext as HistorySearchProjectorTabItemViewModel).UpdateProjectorList(row_item);
        }

        /// <summary>
        /// The tunnelling event reaches the row handler before the check box, so marking it handled
        /// here stops the check box from toggling the item a second time.
        /// </summary>
        private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void CheckBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var viewModel = DataContext as HistorySearchProjectorTabItemViewModel;
            if (viewModel == null)
            {
                return;
            }
            var selectedItem = viewModel.HistorySearchProjector_SelectedItem;
            if (selectedItem == null)
            {
                return;
            }
            // Space toggles the view model's selected item rather than the sender, and is marked
            // handled so the check box does not toggle it again.
            if (e.Key == Key.Space)
            {
                selectedItem.IsSelected = !selectedItem.IsSelected;

                // プロジェクター選択状態を検索条件へ反映する
                viewModel.UpdateProjectorList(selectedItem);
                e.Handled = true;
            }
        }
    }
}
