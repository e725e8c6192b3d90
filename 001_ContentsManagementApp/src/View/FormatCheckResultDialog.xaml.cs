/*
 * Window that only loads its XAML layout through InitializeComponent; all of its content comes
 * from the markup and its data context.
 */
using System.Windows;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// FormatCheckResultダイアログ
    /// </summary>
    //============================================================================
    public partial class FormatCheckResultDialog : Window
    //============================================================================
    {
        public FormatCheckResultDialog()
        {
            InitializeComponent();
        }
    }
}
