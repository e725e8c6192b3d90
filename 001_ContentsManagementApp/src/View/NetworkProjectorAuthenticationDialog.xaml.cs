/*
 * A dialog that inherits the removed system menu from ModelessDialogBase but registers no WndProc
 * hook in its constructor.
 */
using ContentsManagementApp.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace ContentsManagementApp.View
{
    public partial class NetworkProjectorAuthenticationDialog : ModelessDialogBase
    {
        public NetworkProjectorAuthenticationDialog()
        {
            InitializeComponent();
        }
    }
}
