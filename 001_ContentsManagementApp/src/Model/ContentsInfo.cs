/*
 * Holds one media item's paths, type, thumbnail image and display size for binding. It is filled
 * from a bare path through SetFilePath, or from a MediaInfo through SetMediaInfo. The thumbnail
 * then comes from ThumbnailCreator, either generated from the content or loaded from a saved file;
 * both ways freeze the image and fit it into a 120 by 80 box. Methods return 0 on success and -1
 * on empty input or failure. Only the Update methods raise PropertyChanged; plain setters do not.
 */
using System.Windows.Media.Imaging;
using ContentsManagementApp.Common;
using System.ComponentModel;

namespace ContentsManagementApp.Model
{
    public class ContentsInfo : INotifyPropertyChanged
    {
        // INotifyPropertyChangedのメンバ
        public event PropertyChangedEventHandler PropertyChanged;

        // プロパティをバインディング対象として更新するためのメソッド。
        private void NotifyPropertyChanged(string _propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(_propertyName));
            }
        }

        /// <summary>
        /// -1 marks an item set from a bare path that has no media record yet.
        /// </summary>
        public int MediaID { get; set; }

        public string ContentsPath { get; set; }

        public string ThumbnailPath { get; set; }

        public BitmapSource ThumbnailImage { get; set; }

        public bool UsedTimelineFlag { get; set; }

        public int ViewWidth { get; set; }
        public int ViewHeight { get; set; }

        public string PictureType { get; set; }

        public ContentsInfo()
        {
        }

        /// <summary>
        /// A null or empty path or type returns -1 and changes nothing. On success MediaID becomes
        /// -1 and ThumbnailPath and the timeline flag are cleared; ThumbnailImage and the view size
        /// keep their old values.
        /// </summary>
        public int SetFilePath(string _contentsPath, string _pictureType)
        {
            if ((_contentsPath == null) || (_contentsPath == "") || (_pictureType == null) || (_pictureType == ""))
            {
                return -1;
            }

            MediaID = -1;
            ContentsPath = _contentsPath;
            ThumbnailPath = "";
            UsedTimelineFlag = false;
            PictureType = _pictureType;
            return 0;
        }

        /// <summary>
        /// Copies id, paths and type from the media record; a null record returns -1 and leaves the
        /// fields untouched.
        /// </summary>
        public int SetMediaInfo(MediaInfo _mediaInfo, bool _usedTimelineFlag)
        {
            if (_mediaInfo == null)
            {
                return -1;
            }

            MediaID = _mediaInfo.MediaID;
            ContentsPath = _mediaInfo.FilePath;
            ThumbnailPath = _mediaInfo.ThumbnailPath;
            UsedTimelineFlag = _usedTimelineFlag;
            PictureType = _mediaInfo.FileType;

            return 0;
        }

        /// <summary>
        /// If the creator returns null, ThumbnailImage is left null and the view size keeps its old
        /// values.
        /// </summary>
        public int CreateThumbnailImage(string _contentsPath)
        {
            if ((_contentsPath == null) || (_contentsPath == ""))
            {
                return -1;
            }

            ThumbnailCreator thumbnailCreator = new ThumbnailCreator();
            ThumbnailImage = thumbnailCreator.CreateThumbnail(_contentsPath);
            if (ThumbnailImage == null)
            {
                return -1;
            }

            // Freezing makes the bitmap read-only, so it can be read from threads other than the
            // one that created it.
            ThumbnailImage.Freeze();

            // The display size is computed by ThumbnailCreator from the pixel size and the 120 by
            // 80 box.
            System.Drawing.Size viewSize = thumbnailCreator.GetViewSize(ThumbnailImage.PixelWidth, ThumbnailImage.PixelHeight, 120, 80);
            ViewWidth = viewSize.Width;
            ViewHeight = viewSize.Height;

            return 0;
        }

        /// <summary>
        /// Works like CreateThumbnailImage, but loads an existing thumbnail file instead of
        /// building one from the content.
        /// </summary>
        public int OpenThumbnailImage(string _thumbnailImagePath)
        {
            if ((_thumbnailImagePath == null) || (_thumbnailImagePath == ""))
            {
                return -1;
            }

            ThumbnailCreator thumbnailCreator = new ThumbnailCreator();
            ThumbnailImage = thumbnailCreator.OpenThumbnailImageFile(_thumbnailImagePath);
            if (ThumbnailImage == null)
            {
                return -1;
            }

            ThumbnailImage.Freeze();

            System.Drawing.Size viewSize = thumbnailCreator.GetViewSize(ThumbnailImage.PixelWidth, ThumbnailImage.PixelHeight, 120, 80);
            ViewWidth = viewSize.Width;
            ViewHeight = viewSize.Height;

            return 0;
        }

        /// <summary>
        /// Overwrites every field of the target and clones the thumbnail, so the two objects do not
        /// share one bitmap. The target must not be null. No change events are raised.
        /// </summary>
        public void Copy(ref ContentsInfo _targetContentsInfo)
        {   
            _targetContentsInfo.MediaID = this.MediaID;
            _targetContentsInfo.ContentsPath = this.ContentsPath;
            _targetContentsInfo.ThumbnailPath = this.ThumbnailPath;

            if (this.ThumbnailImage == null)
            {
                _targetContentsInfo.ThumbnailImage = null;
            }
            else
            {
                _targetContentsInfo.ThumbnailImage = this.ThumbnailImage.Clone();
            }

            _targetContentsInfo.UsedTimelineFlag = this.UsedTimelineFlag;
            _targetContentsInfo.ViewWidth = this.ViewWidth;
            _targetContentsInfo.ViewHeight = this.ViewHeight;
            _targetContentsInfo.PictureType = this.PictureType;
        }

        /// <summary>
        /// Updates paths and type but not MediaID. Only ContentsPath raises a change, so bindings
        /// to ThumbnailPath or PictureType are not notified.
        /// </summary>
        public int UpdateMediaInfo(MediaInfo _mediaInfo)
        {
            if(_mediaInfo == null)
            {
                return -1;
            }

            ContentsPath = _mediaInfo.FilePath;
            ThumbnailPath = _mediaInfo.ThumbnailPath;
            PictureType = _mediaInfo.FileType;

            NotifyPropertyChanged("ContentsPath");

            return 0;
        }


        /// <summary>
        /// Always returns 0.
        /// </summary>
        public int UpdateUsedTimelineFlag(bool _usedTimelineFlag)
        {
            UsedTimelineFlag = _usedTimelineFlag;
            NotifyPropertyChanged("UsedTimelineFlag");

            return 0;
        }
    }
}
