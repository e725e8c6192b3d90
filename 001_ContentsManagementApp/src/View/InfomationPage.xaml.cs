/*
 * Code-behind for a page and a dialog window; each constructor only calls InitializeComponent, so
 * everything else they show and do comes from their XAML markup and bindings.
 */
using System.Windows.Controls;
using ContentsManagementApp.ViewModel;
using System.Windows;
using System.Diagnostics.CodeAnalysis;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// InfomationPage.xaml の相互作用ロジック
    /// </summary>
    public partial class InfomationPage : Page
    {
        public InfomationPage()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// UpdateProjectDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class UpdateProjectDialog : Window
    {
        public UpdateProjectDialog()
        {
            InitializeComponent();
        }
    }
}
