/*
 * Lets the user pick an image file through the standard open-file dialog, owned by the main window
 * when one exists. FileName is set only when the user confirms, and an InitialDirectory that does
 * not exist is replaced by null.
 */
using System.IO;
using Microsoft.Win32;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// ユーザー形状フィルターにする画像ファイルの選択ダイアログ
    /// </summary>
    public class CustomFilterOpenDialog
    {
        public string InitialDirectory { get; set; }

        /// <summary>
        /// 選択した画像ファイル
        /// </summary>
        public string FileName { get; private set; }

        public bool ShowDialog()
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "Image files|*.jpg;*.jpeg;*.jpe;*.png;*.bmp;*.gif|All files|*.*";
            dlg.InitialDirectory = Directory.Exists(InitialDirectory) ? InitialDirectory : null;
            if (dlg.ShowDialog(App.Current?.MainWindow) != true)
            {
                return false;
            }
            FileName = dlg.FileName;
            return true;
        }
    }
}
