using System.Windows.Controls;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// InputSyncProjectorNameTabItem.xaml の相互作用ロジック
    /// </summary>
    public partial class InputSyncProjectorNameTabItem : UserControl
    {
        /// <summary>
        /// This code adds no behaviour.
        /// </summary>
        public InputSyncProjectorNameTabItem()
        {
            InitializeComponent();
        }
    }
}
