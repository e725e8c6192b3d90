/*
 * Code-behind for a WPF page that holds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// OutputProjectPage.xaml の相互作用ロジック
    /// </summary>
    public partial class OutputProjectPage : Page
    {
        public OutputProjectPage()
        {
            // Builds the controls declared in markup; nothing else runs here.
            InitializeComponent();
        }
    }
}
