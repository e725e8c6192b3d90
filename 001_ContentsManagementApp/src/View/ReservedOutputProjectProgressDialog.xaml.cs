/*
 * Progress dialog for a reserved project output, built on ModelessDialogBase, that routes its
 * window's Win32 messages through ModelessDialogBase.WndProc once it is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using ContentsManagementApp.ViewModel;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// Interaction logic for ReservedOutputProjectProgressDialog.xaml
    /// </summary>
    public partial class ReservedOutputProjectProgressDialog : ModelessDialogBase
    {
        public ReservedOutputProjectProgressDialog()
        {
            InitializeComponent();

            /// モードレスダイアログのチェック処理
            this.Loaded += (o, e) =>
            {
                // This runs in Loaded because WindowInteropHelper.Handle is zero until the native
                // window exists.
                var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                source.AddHook(ModelessDialogBase.WndProc);
            };
        }
    }
}
