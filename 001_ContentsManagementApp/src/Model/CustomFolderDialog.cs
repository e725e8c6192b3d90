/*
 * Lets the user pick a folder through the Windows API Code Pack folder picker, with a title that
 * depends on the content category. Picture gets the picture title and every other category gets
 * the video title. FileName is set only when the dialog returns Ok, and a start folder that no
 * longer exists is dropped.
 */
using System.IO;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// コンテンツ（動画・画像）フォルダの選択ダイアログ
    /// </summary>
    public class CustomFolderDialog
    {
        public string InitialDirectory { get; set; }

        /// <summary>
        /// 選択したフォルダ
        /// </summary>
        public string FileName { get; private set; }

        public bool ShowDialog(MediaInfo.Category category)
        {
            var dlg = new CommonOpenFileDialog();
            dlg.IsFolderPicker = true;
            dlg.Title = App.LoadString(category == MediaInfo.Category.Picture ? "PLAYLIST_CONTENT_PICTURE" : "PLAYLIST_CONTENT_VIDEO");
            dlg.InitialDirectory = Directory.Exists(InitialDirectory) ? InitialDirectory : null;
            if (dlg.ShowDialog() != CommonFileDialogResult.Ok)
            {
                return false;
            }
            FileName = dlg.FileName;
            return true;
        }
    }
}
