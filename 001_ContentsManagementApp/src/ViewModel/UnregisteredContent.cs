/*
 * List entry for a file or folder not yet registered in the project. The folder constructor gives
 * a tooltip with only the name. The file constructor lets a movie that needs conversion show an
 * extra tooltip line, but never a converting line.
 */
using ContentsManagementApp.Model;

namespace ContentsManagementApp.ViewModel
{
    public class UnregisteredContent : ContentInfo
    {
        public UnregisteredMedia Media { get; private set; }
        public bool NeedConvert { get { return Media.NeedConvert; } }

        public UnregisteredContent(string _folderPath)
            : base(new UnregisteredMedia(_folderPath))
        {
            Media = (UnregisteredMedia)_mediaBase;

            SetFolderTooltip();
        }

        public UnregisteredContent(MediaInfo.Category _category, string _contentsPath)
            : base(new UnregisteredMedia(_category, _contentsPath))
        {
            Media = (UnregisteredMedia)_mediaBase;

            SetFileTooltip(NeedConvert, false);
        }
    }
}
