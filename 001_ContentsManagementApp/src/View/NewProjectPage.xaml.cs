/*
 * A page whose only behavior beyond loading its XAML is selecting all of a text box's text on
 * focus.
 */
using System.Windows;
using System.Windows.Controls;
using ContentsManagementApp.ViewModel;

namespace ContentsManagementApp.View
{
    public partial class NewProjectPage : Page
    {
        public NewProjectPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sender is cast directly, so this handler must only be attached to TextBox elements.
        /// </summary>
        private void TextBox_GotFocus(object _sender, RoutedEventArgs _e)
        {
            ((TextBox)_sender).SelectAll();
        }
    }
}
