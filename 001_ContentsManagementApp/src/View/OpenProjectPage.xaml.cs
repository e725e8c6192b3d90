/*
 * WPF page code-behind with no logic beyond building its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// OpenProjectPage.xaml の相互作用ロジック
    /// </summary>
    public partial class OpenProjectPage : Page
    {
        public OpenProjectPage()
        {
            // Named controls exist only after this call.
            InitializeComponent();
        }
    }
}
