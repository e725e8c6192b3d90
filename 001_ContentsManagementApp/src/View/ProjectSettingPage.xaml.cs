using System.Windows.Controls;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// プロジェクト設定画面
    /// </summary>
    public partial class ProjectSettingPage : Page
    {
        /// <summary>
        /// The page's behaviour comes from its XAML. The constructor only loads it.
        /// </summary>
        public ProjectSettingPage()
        {
            InitializeComponent();
        }
    }
}
