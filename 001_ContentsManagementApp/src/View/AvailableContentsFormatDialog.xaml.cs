/*
 * Code-behind for the formats dialog; its only logic closes the window from its close button.
 */
using System.Windows;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// 利用可能な形式ダイアログ（モードレス表示）
    /// </summary>
    public partial class AvailableContentsFormatDialog : Window
    {
        public AvailableContentsFormatDialog()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object _sender, RoutedEventArgs _e)
        {
            Close();
        }
    }
}
