/*
 * Timeline entry built from either a temporary or a registered media item. It keeps the media ID
 * and, for movies, the play time and its mm:ss text. Pictures share one static duration and text,
 * which UpdatePictureDuration sets for every entry; after that call, UpdateDurationText must be
 * called on each picture entry so bindings re-read DurationText. Conversion state comes from
 * whichever wrapped type is present: NeedConvert only from temporary media, IsConverting only from
 * registered media.
 */
using ContentsManagementApp.Model;

namespace ContentsManagementApp.ViewModel
{
    public class TimelineContent : ContentInfo
    {
        #region プロパティ

        public int MediaID { get; private set; } // メディアID

        public bool NeedConvert
        {
            get { return (IsTemporary ? _temporary.NeedConvert : false); }
        }

        public bool IsConverting
        {
            get { return (IsRegistered ? _registered.IsConverting : false); }
        }

        public bool IsMovie
        {
            get { return MediaType == MediaInfo.Category.Movie; }
        }

        private int _duration;
        /// <summary>
        /// Shared by every picture entry; it stays 0, and its text stays null, until
        /// UpdatePictureDuration is first called.
        /// </summary>
        private static int _pictureDuration;
        private static string _pictureDurationText;
        public int Duration
        {
            get { return (MediaType == MediaInfo.Category.Movie) ? _duration : _pictureDuration; }
        }

        private string _durationText;
        public string DurationText
        {
            // _durationText is set only for movies, so every other entry falls back to the shared
            // picture text.
            get { return _durationText ?? _pictureDurationText; }
        }

        /// <summary>
        /// 一時データ情報.
        /// </summary>
        public TemporaryMedia _temporary
        {
            // Null unless the wrapped item is a TemporaryMedia; NeedConvert checks IsTemporary
            // before reading it.
            get { return _mediaBase as TemporaryMedia; }
        }

        /// <summary>
        /// 登録済みデータ情報.
        /// </summary>
        public RegisteredMedia _registered
        {
            get { return _mediaBase as RegisteredMedia; }
        }

        #endregion プロパティ


        #region メソッド

        /// <summary>
        /// 一時ファイル情報からコンテンツ情報を作成.
        /// </summary>
        public TimelineContent(TemporaryMedia src)
            : base(src)
        {
            MediaID = src.MediaID;
            SetFileTooltip(NeedConvert, IsConverting);

            if (MediaType == MediaInfo.Category.Movie)
            {
                _duration = src.PlayTime;
                _durationText = GetDurationText(src.PlayTime);
            }
        }

        /// <summary>
        /// 登録済みファイル情報からコンテンツ情報を作成.
        /// </summary>
        public TimelineContent(RegisteredMedia src)
            : base(src)
        {
            MediaID = src.MediaID;
            SetFileTooltip(NeedConvert, IsConverting);

            if (MediaType == MediaInfo.Category.Movie)
            {
                _duration = src.PlayTime;
                _durationText = GetDurationText(src.PlayTime);
            }
        }

        public void UpdateConvertFlag()
        {
            NotifyPropertyChanged("IsConverting");
        }

        public void UpdateDurationText()
        {
            // Movie entries keep their own text, so only pictures are affected when the shared
            // picture duration changes.
            if (MediaType == MediaInfo.Category.Picture)
            {
                NotifyPropertyChanged("DurationText");
            }
        }

        public void UpdateFileTooltip()
        {
            SetFileTooltip(NeedConvert, IsConverting);

            NotifyPropertyChanged("FileTooltip");
        }

        // 00:00形式で再生時間を返す.
        public static string GetDurationText(int duration)
        {
            // Splits whole seconds into minutes and remaining seconds, each padded to at least two
            // digits: 125 gives 02:05, and 6000 gives 100:00 because minutes are not capped.
            int m = duration / 60;
            int s = duration % 60;
            return $"{m:D2}:{s:D2}";
        }

        // 画像の時間をアップデートする処理.
        public static void UpdatePictureDuration(int pictureDuration)
        {
            // Static, so the new value applies to every picture entry at once, with no
            // notification raised here.
            _pictureDuration = pictureDuration;
            _pictureDurationText = GetDurationText(pictureDuration);
        }

        #endregion メソッド
    }
}
