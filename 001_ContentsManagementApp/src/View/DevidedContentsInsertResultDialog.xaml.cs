/*
 * Result dialog window with no code-behind logic beyond loading its XAML through
 * InitializeComponent; its content and bindings come from the markup.
 */
using System.Windows;
using System.Windows.Controls;
using ContentsManagementApp.Model;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// ON TIMERプレイリスト分割作成の結果ダイアログ
    /// </summary>
    //============================================================================
    public partial class DevidedContentsInsertResultDialog : Window
    //============================================================================
    {
        public DevidedContentsInsertResultDialog()
        {
            InitializeComponent();
        }

    }
}
