/*
 * Loads the stored thumbnail and file data of a registered media item whose paths are kept
 * relative to a projector folder. The constructor records the ID, type and relative paths.
 * LoadFileProperties and OpenThumbnailImage each take the base folder, resolve paths with
 * Path.Combine and are called separately.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using ContentsManagementApp.Model;

namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// サムネイル画像ロードクラス
    /// </summary>
    public class ThumbnailLoader
    {
        private MediaInfo.Category _mediaType;
        public int MediaID { get; private set; }
        public string RelativeFilePath { get; private set; }
        public string RelativeFilePath2 { get; private set; }
        public string RelativeThumbnailPath { get; private set; }
        public DateTime UpdateTime { get; private set; }
        public long FileLength { get; private set; }
        public long FileLength2 { get; private set; }
        public BitmapSource ThumbnailImage { get; private set; }
        public BitmapSource ViewImage { get; private set; }

        public ThumbnailLoader(int mediaId, MediaInfo.Category mediaType, string relativeFilePath, string relativeThumbnailPath, string relativeFilePath2)
        {
            this.MediaID = mediaId;
            this._mediaType = mediaType;
            this.RelativeFilePath = relativeFilePath;
            this.RelativeFilePath2 = relativeFilePath2;
            this.RelativeThumbnailPath = relativeThumbnailPath;
            this.FileLength = 0;
            this.FileLength2 = 0;
        }

        public void LoadFileProperties(string projectorFolder)
        {
            string filePath = Path.Combine(projectorFolder, RelativeFilePath);
            this.UpdateTime = File.GetLastWriteTime(filePath);
            this.FileLength = FileSystemUtil.GetFileLength(filePath);
            // The second file is optional; FileLength2 stays 0 when no second path is set.
            if (!string.IsNullOrEmpty(RelativeFilePath2))
            {
                this.FileLength2 = FileSystemUtil.GetFileLength(Path.Combine(projectorFolder, RelativeFilePath2));
            }
        }

        public void OpenThumbnailImage(string projectorFolder)
        {
            string thumbnailPath = Path.Combine(projectorFolder, RelativeThumbnailPath);
            this.ThumbnailImage = ThumbnailCreator.OpenThumbnailImageFile(thumbnailPath);
            // A failed open is raised as FileFormatException carrying the thumbnail path, rather
            // than leaving ThumbnailImage null.
            if (this.ThumbnailImage == null) throw new FileFormatException(new Uri(thumbnailPath));
            this.ThumbnailImage.Freeze();
            // Pictures show the stored thumbnail as it is; every other type shows a copy with a
            // band drawn from the thumbnail, which is frozen separately.
            if (_mediaType == MediaInfo.Category.Picture)
            {
                this.ViewImage = this.ThumbnailImage;
            }
            else
            {
                this.ViewImage = ThumbnailCreator.CreateThumbnailWithBand(this.ThumbnailImage);
                this.ViewImage.Freeze();
            }
        }
    }
}
