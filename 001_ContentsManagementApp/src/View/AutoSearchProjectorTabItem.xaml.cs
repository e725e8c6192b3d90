/*
 * Code-behind for the auto-search projector list: a left-button press on a row toggles that
 * projector's selection and passes the projector to the view model.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ContentsManagementApp.Model;
using ContentsManagementApp.ViewModel;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// AutoSearchProjectorTabItem.xaml の相互作用ロジック
    /// </summary>
    public partial class AutoSearchProjectorTabItem : UserControl
    {
        public AutoSearchProjectorTabItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 行のクリックでプロジェクターの選択状態を切り替える
        /// </summary>
        private void AutoSearchProjectorDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var row = sender as DataGridRow;
            // The grid row is marked selected even when the projector cannot be chosen; only the
            // projector's own flag is guarded below.
            row.IsSelected = true;

            var row_item = row.DataContext as NetworkProjectorInfo;
            if (!row_item.IsSelectEnable)
            {
                // 選択不可の場合はなにもしない
                return;
            }
            // Each press flips the flag, so a second press on the same row deselects it.
            row_item.IsSelected = !row_item.IsSelected;

            // プロジェクター選択状態を検索条件へ反映する
            (DataContext as AutoSearchProjectorTabItemViewModel).UpdateProjectorList(row_item);
        }
    }
}
