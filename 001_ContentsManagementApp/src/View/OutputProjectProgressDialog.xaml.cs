/*
 * A progress dialog that inherits ModelessDialogBase and also hooks the base WndProc, which blocks
 * Alt+F4 and the system close command.
 */
using System.Windows;
using System.Windows.Interop;

namespace ContentsManagementApp.View
{
    public partial class OutputProjectProgressDialog : ModelessDialogBase
    {
        public OutputProjectProgressDialog()
        {
            InitializeComponent();
            // The hook is added at Loaded, when the window's native handle already exists.
            this.Loaded += (o, e) => HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }
    }
}
