// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog (not served here): a folder picker (the
// program only picks folders) that hands on to the framework's System.Windows.Forms.FolderBrowserDialog.
using System;
using System.Windows;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2,
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }

        public string Title { get; set; }

        // null lets the picker start where it likes.
        public string InitialDirectory { get; set; }

        // The chosen folder after Ok.
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog() => Show(null);

        public CommonFileDialogResult ShowDialog(Window owner) => Show(new OwnerHandle(new WindowInteropHelper(owner).Handle));

        private CommonFileDialogResult Show(Forms.IWin32Window owner)
        {
            using (var dlg = new Forms.FolderBrowserDialog())
            {
                dlg.Description = Title;
                if (!string.IsNullOrEmpty(InitialDirectory)) dlg.SelectedPath = InitialDirectory;
                if (dlg.ShowDialog(owner) != Forms.DialogResult.OK) return CommonFileDialogResult.Cancel;
                FileName = dlg.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }

        private sealed class OwnerHandle : Forms.IWin32Window
        {
            public OwnerHandle(IntPtr handle) { Handle = handle; }
            public IntPtr Handle { get; }
        }
    }
}
