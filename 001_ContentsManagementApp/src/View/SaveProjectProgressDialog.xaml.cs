/*
 * Progress dialog for saving a project; as with the other modeless dialog, it adds
 * ModelessDialogBase.WndProc as a message hook in Loaded, when the native handle exists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// Interaction logic for SaveProjectProgressDialog.xaml
    /// </summary>
    public partial class SaveProjectProgressDialog : ModelessDialogBase
    {
        public SaveProjectProgressDialog()
        {
            InitializeComponent();

            /// モードレスダイアログのチェック処理
            this.Loaded += (o, e) =>
            {
                var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                source.AddHook(ModelessDialogBase.WndProc);
            };
        }

    }
}
