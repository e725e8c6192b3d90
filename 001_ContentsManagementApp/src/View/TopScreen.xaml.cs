/*
 * Page code-behind that only loads the top screen's XAML-defined content.
 */
using System.Windows.Controls;

namespace ContentsManagementApp.View
{
    public partial class TopScreen : Page
    {
        public TopScreen()
        {
            InitializeComponent();
        }
    }
}
