/*
 * Base view-model for a list entry that wraps one MediaViewModel and exposes its file data for
 * binding. The kind of entry (unregistered, temporary or registered) is worked out on every read
 * from the runtime type of the wrapped object, and most other properties read straight through to
 * it. Subclasses choose the tooltip text in their constructors with SetFileTooltip or
 * SetFolderTooltip. When they recompute it, they raise PropertyChanged themselves, because neither
 * the pass-through properties nor the FileTooltip setter raise anything.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;

using ContentsManagementApp.Model;

namespace ContentsManagementApp.ViewModel
{
    public abstract class ContentInfo : INotifyPropertyChanged
    {
        #region プロパティ

        /// <summary>
        /// Set once by the constructor; every getter below reads through it, so it must not be
        /// null.
        /// </summary>
        protected MediaViewModel _mediaBase;
        
        // 未登録ファイルかどうか.
        public bool IsUnregistered
        {
            get { return _mediaBase is UnregisteredMedia; }
        }

        // データ登録を完了していない、一時的なファイルかどうか.
        public bool IsTemporary
        {
            get { return _mediaBase is TemporaryMedia; }
        }

        // 登録済みのファイルかどうか.
        public bool IsRegistered
        {
            get { return _mediaBase is RegisteredMedia; }
        }

        // メディアの種類を取得.
        public MediaInfo.Category MediaType
        {
            get { return _mediaBase.MediaType; }
        }

        // メディアかどうか.
        public bool IsMedia
        {
            // True for every category except Folder, so entries made for folders report false.
            get { return MediaType != MediaInfo.Category.Folder; }
        }

        // ファイル名を取得.
        public string FileName
        {
            get { return _mediaBase.FileName; }
        }

        // ファイルの更新日時を取得.
        public System.DateTime UpdateTime
        {
            get { return _mediaBase.UpdateTime; }
        }

        // ファイルのバイトサイズを取得.
        public long FileLength
        {
            get { return _mediaBase.FileLength; }
        }

        // ビュー画像を取得.
        public BitmapSource ViewImage
        {
            get { return _mediaBase.ViewImage; }
        }

        // ビュー画像の幅を取得.
        public int ViewWidth
        {
            get { return _mediaBase.ViewWidth; }
        }

        // ビュー画像の高さを取得.
        public int ViewHeight
        {
            get { return _mediaBase.ViewHeight; }
        }

        // ファイル名のツールチップを取得.
        public string FileTooltip { get; private set; }

        #endregion プロパティ


        #region メソッド

        protected ContentInfo(MediaViewModel _info)
        {
            _mediaBase = _info;
        }

        #region INotifyPropertyChanged メンバ

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with no subscribers the call
        /// does nothing.
        /// </summary>
        protected void NotifyPropertyChanged(string _propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(_propertyName));
        }

        #endregion // INotifyPropertyChanged メンバ

        /// <summary>
        /// コンテンツ情報の表示tooltipを更新.
        /// </summary>
        protected void SetFileTooltip(bool _needConvert, bool _isConverting)
        {
            // Only movies can get a second tooltip line; pictures and folders always show just the
            // file name.
            if (MediaType == MediaInfo.Category.Movie)
            {
                // A needed conversion wins when both flags are true. For example, clip.mov needing
                // conversion gives clip.mov, a line break, then the localized need-convert text.
                if (_needConvert)
                {
                    FileTooltip = FileName + System.Environment.NewLine + App.LoadString("TOOLTIP_PLAYLIST_CONTENT_VIDEO_NEED_CONVERT");
                }
                else if (_isConverting)
                {
                    // The line for an ongoing conversion starts with an asterisk before the
                    // localized status text.
                    FileTooltip = FileName + System.Environment.NewLine + "*" + App.LoadString("CONVERT_PROGRESS_DIALOG_STATUS_PROCESSING");
                }
                else
                {
                    FileTooltip = FileName;
                }
            }
            else
            {
                FileTooltip = FileName;
            }
        }

        /// <summary>
        /// フォルダ情報の表示tooltipを更新.
        /// </summary>
        protected void SetFolderTooltip()
        {
            FileTooltip = FileName;
        }

        #endregion // メソッド
    }
}
