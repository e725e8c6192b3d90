/*
 * A page whose code-behind only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

using ContentsManagementApp.ViewModel;

namespace ContentsManagementApp.View
{
    public partial class EditScreen : Page
    {
        public EditScreen()
        {
            InitializeComponent();
        }
    }
}
