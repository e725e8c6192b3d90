/*
 * Thumbnail display models for media at three stages. The abstract MediaViewModel holds the
 * category, name, timestamp, size, two images and a display size. UnregisteredMedia is built from
 * a folder or file path and can make its own thumbnails. TemporaryMedia is copied from an
 * UnregisteredMedia and adds an ID and, for movies, a play time and an MP4 frame-rate check read
 * from the stream. Bitmaps are frozen once created, so one instance can be shared between objects.
 */
using MJpegConverterCLNs;
using System;
using System.IO;
using System.Windows.Media.Imaging;
using ContentsManagementApp.Model;

namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// ViewModelのサムネイルメディア表示情報基底クラス
    /// </summary>
    public abstract class MediaViewModel
    {
        public MediaInfo.Category MediaType { get; private set; }
        /// <summary>
        /// Registration is decided by runtime type, not by a stored flag: only a RegisteredMedia
        /// instance reports true.
        /// </summary>
        public bool IsRegistered { get { return this is RegisteredMedia; } }
        public string FileName { get; protected set; }
        public DateTime UpdateTime { get; protected set; }
        public long FileLength { get; protected set; }
        public BitmapSource ThumbnailImage { get; protected set; }
        public BitmapSource ViewImage { get; protected set; }
        public int ViewWidth { get; protected set; }
        public int ViewHeight { get; protected set; }

        protected MediaViewModel(MediaInfo.Category _category, string _fileName)
        {
            this.MediaType = _category;
            this.FileName = _fileName;
            this.FileLength = 0;
            this.ThumbnailImage = null;
        }

        /// <summary>
        /// The copy constructor copies references, so the source and the copy share the same bitmap
        /// objects.
        /// </summary>
        protected MediaViewModel(MediaViewModel _src)
        {
            this.MediaType = _src.MediaType;
            this.FileName = _src.FileName;
            this.UpdateTime = _src.UpdateTime;
            this.FileLength = _src.FileLength;
            this.ThumbnailImage = _src.ThumbnailImage;
            this.ViewImage = _src.ViewImage;
            this.ViewWidth = _src.ViewWidth;
            this.ViewHeight = _src.ViewHeight;
        }

        /// <summary>
        /// Reads the last-write time and the length from disk at the moment of the call.
        /// </summary>
        protected void UpdateFileProperties(string _contentsPath)
        {
            this.UpdateTime = File.GetLastWriteTime(_contentsPath);
            this.FileLength = FileSystemUtil.GetFileLength(_contentsPath);
        }
    }

    /// <summary>
    /// 事前登録前情報
    /// </summary>
    public class UnregisteredMedia : MediaViewModel
    {
        public string ContentPath { get; private set; }
        public bool NeedConvert { get; private set; }

        /// <summary>
        /// The folder icon is static: all folder entries share one instance, which is created on
        /// the first folder construction.
        /// </summary>
        static BitmapImage FolderImage; // フォルダのアイコン画像

		/// <summary>
		/// 初期化
		/// </summary>
        /// <param name="_folderPath">登録しているフォルダのパス</param>
        public UnregisteredMedia(string _folderPath) : base(MediaInfo.Category.Folder, Path.GetFileName(_folderPath))
        {
            this.ContentPath = _folderPath;
            this.UpdateTime = File.GetLastWriteTime(_folderPath);
            this.FileLength = 0;

            // フォルダのアイコン画像が未作成の場合
            if (FolderImage == null)
            {
                FolderImage = new BitmapImage(new Uri("pack://application:,,,/Image/folder_150x100_color.png"));
                // A frozen bitmap is immutable and can be read from any thread, which lets this
                // single shared instance back every folder entry.
                FolderImage.Freeze(); // Freezeで.Netの応化に任せる
            }

            this.ViewImage = FolderImage;

            // Folders always use the full view box instead of a size computed from image pixels.
            this.ViewWidth = ThumbnailCreator.THUMBNAIL_VIEW_WIDTH;
			this.ViewHeight = ThumbnailCreator.THUMBNAIL_VIEW_HEIGHT;

			this.NeedConvert = false;

		}

        public UnregisteredMedia(MediaInfo.Category category, string contentsPath) : base(category, Path.GetFileName(contentsPath))
        {
            this.ContentPath = contentsPath;
            // Conversion is flagged only for movies whose extension passes the conversion check;
            // pictures are never flagged.
            this.NeedConvert = (MediaType == MediaInfo.Category.Movie) &&
                               ContentsFileFormatCheck.CheckConvertVideoExtension(contentsPath);

            UpdateFileProperties(contentsPath);
        }

		/// <summary>
		/// 登録コンテンツパスと、この元データのファイル名
		/// </summary>
		public UnregisteredMedia(string contentsPath, string orgFileName) : base(MediaInfo.Category.Movie, orgFileName)
		{
			// The category is always Movie, and the display name is the given original name rather
			// than the name taken from contentsPath. NeedConvert is always false here.
			this.ContentPath = contentsPath;
			this.NeedConvert = false;

			UpdateFileProperties(contentsPath);
		}

		/// <summary>
		/// サムネイル画像の作成
		/// </summary>
		public bool CreateThumbnailImage()
        {
            // Any exception during creation returns false. In that case ThumbnailImage may already
            // hold a new value while ViewImage and the view size do not.
            try
            {
                if (MediaType == MediaInfo.Category.Picture)
                {
                    this.ThumbnailImage = ThumbnailCreator.CreatePictureThumbnail(ContentPath);
                    // A null result is checked before Freeze, because calling Freeze on null would
                    // throw.
                    if (this.ThumbnailImage == null) { return false; }
                    this.ThumbnailImage.Freeze();
                    this.ViewImage = this.ThumbnailImage;
                }
                else // 動画
                {
                    // The movie result is a pair: element 0 is stored as the thumbnail and element
                    // 1 as the view image. Both are frozen.
                    BitmapSource[] imgs = ThumbnailCreator.CreateMovieThumbnail(ContentPath);
                    if (imgs == null) { return false; }
                    this.ThumbnailImage = imgs[0];
                    this.ThumbnailImage.Freeze();
                    this.ViewImage = imgs[1];
                    this.ViewImage.Freeze();
                }
            }
            catch (Exception)
            {
                return false;
            }

            // This is reached only on success. It fits ViewImage's pixel size into the view bounds
            // and stores the resulting width and height.
            System.Drawing.Size size = ThumbnailCreator.GetViewSize(ViewImage.PixelWidth, ViewImage.PixelHeight, ThumbnailCreator.THUMBNAIL_VIEW_WIDTH, ThumbnailCreator.THUMBNAIL_VIEW_HEIGHT);
            this.ViewWidth = size.Width;
            this.ViewHeight = size.Height;

            return true;
        }
    }

    /// <summary>
    /// 登録前情報
    /// </summary>
    public class TemporaryMedia : MediaViewModel
    {
        // ファイルに割り当てた一意なID
        public int MediaID { get; private set; }
        // 選択した登録ファイルパス
        public string ContentPath { get; private set; }
        // 変換が必要なファイルフラグ
        public bool NeedConvert { get; private set; }

        /// <summary>
        /// 再生時間（秒）
        /// </summary>
        public int PlayTime { get; private set; }
        /// <summary>
        /// 詳細フレームレートがMP4へ変換する制限に対して、フレームレートが超過するかどうか
        /// </summary>
        public bool CanConvertMP4 { get; private set; }

        /// <summary>
        /// Only files copied unchanged count their length; a file that needs conversion reports 0.
        /// </summary>
        public long CopyLength
        {
            get
            {
                if (NeedConvert == false)
                    return FileLength;

                return 0;
            }
        }

        /// <summary>
        /// 登録前情報 初期化
        /// </summary>
        /// <param name="_mediaId">ファイルに割り当てた一意なID</param>
        /// <param name="_src">事前登録前情報</param>
        public TemporaryMedia(int _mediaId, UnregisteredMedia _src) : base(_src)
        {
            this.MediaID = _mediaId;
            this.ContentPath = _src.ContentPath;
            this.NeedConvert = _src.NeedConvert;
            this.PlayTime = 0;
            this.CanConvertMP4 = false;
            // Only movies are probed. For other types, PlayTime stays 0 and CanConvertMP4 stays
            // false.
            if (_src.MediaType == MediaInfo.Category.Movie)
            {
                MJpegConverterCL.AVStreamInfo srcInfo;
                new MJpegConverterCL().MJ_GetAVStreamInfo(this.ContentPath, out srcInfo);
                //ビデオストリームの再生時間  10000000ns(nano sec) convert to 1s
                this.PlayTime = (int)(srcInfo.Duration / 10000000L);
                // The frame-rate check uses the same stream info that supplied the duration.
                this.CanConvertMP4 = ConvertFileFormatCheck.CheckConvertMP4FrameRate(srcInfo);
            }
        }

		/// <summary>
		/// プレイリスの事前登録・作成時に呼び出されるメソッド
		/// </summary>
		public void UpdateFilePropertiesForPreRegistration() {

			// Re-reads the timestamp and length from ContentPath, so values captured at
			// construction are replaced by the file's current state.
			this.UpdateFileProperties(this.ContentPath);
		}

    }
}
