/*
 * Splash window whose code-behind only loads its XAML-defined content.
 */
using System.Windows;

namespace ContentsManagementApp.View
{
    public partial class ContentsManagementSplashScreen : Window
    {
        public ContentsManagementSplashScreen()
        {
            InitializeComponent();
        }
    }
}
