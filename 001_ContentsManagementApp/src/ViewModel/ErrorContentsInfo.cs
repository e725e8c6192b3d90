/*
 * Holds one file's rejection record for the playlist-add error dialog: a file name, an ErrorType
 * and three display texts. The constructor sets only the name and type, and the caller then calls
 * the Set method that matches the type to fill ErrorDetailsText. For format errors, that method
 * also fills InputFileInfoText and AvailableFormatText. ErrorDescription is recomputed from
 * ContentErrorType on every read. PlaylistAddContentsErrorDialogViewModel copies these texts into
 * its own bound properties when the entry is selected.
 */
using ContentsManagementApp.Model;
using MJpegConverterCLNs;
using Prism.Mvvm;

namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// プレイリスト追加コンテンツ - エラーデータ情報
    /// </summary>
    public class ErrorContentsInfo : BindableBase
    {
        /// <summary>
        /// エラータイプ
        /// </summary>
        public enum ErrorType
        {
            /// <summary>
            /// None maps to no resource key, so ErrorDescription returns an empty string for it.
            /// </summary>
            None,
            ContentsFormatError,               // 対象ファイル（コンテンツ）の形式エラー
            MaxConvertContentsCount,           // 変換ファイルが最大数超過
            MaxPlaylistContentsCount,          // 追加ファイルが最大数超過
            FileAccessError,                   // ファイルアクセスエラー
            NoEnoughDiskSpaceError,            // プロジェクターの空き容量不足によるエラー → プロジェクター空き容量不足
            NoExistFileError,                  // プレイリストへの追加が行われた際のファイルの存在エラー
        }

        /// <summary>
        /// エラーコンテンツの種類
        /// </summary>
        public ErrorType ContentErrorType { get; set; }

        /// <summary>
        /// Input file infomationテキスト
        /// </summary>
        public string InputFileInfoText { get; set; }

        /// <summary>
        /// Available file formatテキスト
        /// </summary>
        public string AvailableFormatText { get; set; }

        /// <summary>
        /// 詳細テキスト
        /// </summary>
        public string ErrorDetailsText { get; set; }

        /// <summary>
        /// ファイル名
        /// </summary>
        private string _fileName;
        /// <summary>
        /// FileName is the only member here that raises change notification through SetProperty;
        /// the other texts are plain auto-properties, so a binding does not see later changes to
        /// them.
        /// </summary>
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                SetProperty(ref _fileName, value);
            }
        }

        /// <summary>
        /// エラー内容テキスト
        /// </summary>
        public string ErrorDescription
        {
            get 
            {
                string _description = "";

                // Each type maps to one resource key looked up on every read.
                // NoEnoughDiskSpaceError and NoExistFileError share the same caption key. A value
                // outside the enum matches no case and also yields an empty string.
                switch(ContentErrorType)
                {
                    case ErrorType.ContentsFormatError:
                        _description = App.LoadString("PLAYLIST_ADD_CONTENTS_FORMAT_ERROR_CAPTION");
                        break;
                    case ErrorType.MaxConvertContentsCount:
                        _description = App.LoadString("PLAYLIST_ADD_CONTENTS_OVER_CONVERT_CONTENTS_MAX");
                        break;
                    case ErrorType.MaxPlaylistContentsCount:
                        _description = App.LoadString("PLAYLIST_ADD_CONTENTS_OVER_PLAYLIST_CONTENTS_MAX");
                        break;
                    case ErrorType.FileAccessError:
                        _description = App.LoadString("COMMON_ERROR_MESSAGE_BODY_FILE_ACCESS");
                        break;
                    case ErrorType.NoEnoughDiskSpaceError:
                        _description = App.LoadString("PLAYLIST_ADD_CONTENTS_ERROR_MESSAGE_CAPTION");
                        break;
                    case ErrorType.NoExistFileError:
                        _description = App.LoadString("PLAYLIST_ADD_CONTENTS_ERROR_MESSAGE_CAPTION");
                        break;
                    case ErrorType.None:
                        break;
                }

                return _description;
            }
        }

        /// <summary>
        /// エラー登録コンテンツ情報 初期化
        /// </summary>
        /// <param name="_fileName">ファイル名</param>
        /// <param name="_errorType">エラータイプ</param>
        public ErrorContentsInfo(string _fileName, ErrorType _errorType)
        {
            this.FileName = _fileName;
            this.ContentErrorType = _errorType;
        }

        /// <summary>
        /// 対象ファイル再生可否表示（画像・動画）
        /// </summary>
        /// <param name="_category">メディアタイプ</param>
        /// <param name="_inputFileInfoText">対象ファイル情報テキスト</param>
        public void SetPictureAndMovieFormatErrorInfo(MediaInfo.Category _category, string _inputFileInfoText)
        {
            // Only Picture and Movie set AvailableFormatText; any other category leaves it
            // unchanged, which is null unless it was set earlier.
            switch (_category)
            {
                case MediaInfo.Category.Picture:
                    this.AvailableFormatText = ContentsFileFormatCheck.CreateAvailablePictureFormatText();
                    break;
                case MediaInfo.Category.Movie:
                    this.AvailableFormatText = ContentsFileFormatCheck.CreateAvailableVideoFormatText();
                    break;
            }
            // The input-file text is taken from the caller as given, unlike the non-AV method
            // below, which builds it from the path.
            this.InputFileInfoText = _inputFileInfoText;
            this.ErrorDetailsText = App.LoadString("FORMAT_CHECK_RESULT_DIALOG_DESCTIPTION");
        }

        /// <summary>
        /// 対象ファイル再生可否表示（画像・動画以外）
        /// </summary>
        /// <param name="_filePath">登録ファイルパス</param>
        public void SetNoPictureAndMovieFormatErrorInfo(string _filePath)
        {
            // A file that is neither picture nor movie is shown both lists of accepted formats,
            // and its file info is built from the path.
            this.AvailableFormatText = ContentsFileFormatCheck.CreateAvailablePictureAndVideoFormatText();
            this.InputFileInfoText = ContentsFileFormatCheck.GetNoAVFileInfoString(_filePath);
            this.ErrorDetailsText = App.LoadString("FORMAT_CHECK_RESULT_DIALOG_DESCTIPTION");
        }

        /// <summary>
        /// 最大数超過_変換コンテンツ
        /// </summary>
        public void SetMaxConvertContentsCountError()
        {
            // None of these Set methods changes ContentErrorType, so the caller must pair each one
            // with the matching type passed to the constructor.
            this.ErrorDetailsText =  App.LoadString("PLAYLIST_ADD_CONTENTS_ERROR_MESSAGE_MAXCONVERTCONTENT_BODY");
        }


        /// <summary>
        /// 最大数超過_プレイリスト登録コンテンツ
        /// </summary>
        public void SetMaxPlaylistContentsCountError()
        {
            this.ErrorDetailsText = App.LoadString("PLAYLIST_ADD_CONTENTS_ERROR_MESSAGE_BODY_OVER_CONTENTS_MAX");
        }

        /// <summary>
        /// ファイルアクセスエラー
        /// </summary>
        public void SetFileAccessError()
        {
            this.ErrorDetailsText = App.LoadString("COMMON_ERROR_MESSAGE_BODY_FILE_ACCESS");
        }

        /// <summary>
        /// プロジェクターの空き容量不足によるエラー
        /// </summary>
        public void SetNoEnoughDiskSpaceError()
        {
            // The detail text uses the free-space key, while ErrorDescription for the same type
            // shows the shared caption key.
            this.ErrorDetailsText = App.LoadString("COMMON_ERROR_MESSAGE_FREE_SPACE");
        }

        /// <summary>
        /// プレイリストへの追加が行われた際のファイルの存在エラー
        /// </summary>
        public void SetNoExistFileError()
        {
            // The detail text uses the same key as ErrorDescription for this type, so both show
            // the same string.
            this.ErrorDetailsText = App.LoadString("PLAYLIST_ADD_CONTENTS_ERROR_MESSAGE_CAPTION");
        }
    }
}
