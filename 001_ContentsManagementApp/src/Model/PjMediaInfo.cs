/*
 * Maps a registered MediaInfo onto the per-item JSON record sent to the projector.
 * SetPjMediaInfoData picks which stored file to send, and what name to report, from the project's
 * movie format and the projector's MP4 support. Only the filePath and originalName fields depend
 * on that choice; the other fields are copied directly.
 */
using System.IO;

using Newtonsoft.Json;


namespace ContentsManagementApp.Model
{
    /// <summary>
    /// プロジェクター向けのメディア情報クラス(mediaDetailに相当します)
    /// </summary>
    [JsonObject("MediaInfo")]
    public class PjMediaInfo
    {
        #region メンバ変数

        /// <summary>
        /// Every field serializes under its member name.
        /// </summary>
        [JsonProperty]
        public int mediaId { get; set; }                     // メディアID

        [JsonProperty]
        public string thumbnailPath { get; set; }            // サムネイルのファイルパス(コンテンツ管理アプリのプロジェクトディレクトリからの相対パス)

        [JsonProperty]
        public string fileType { get; set; }                 // 画像ファイルの種類

        [JsonProperty]
        public string filePath { get; set; }                 // 画像ファイルのパス(コンテンツ管理アプリのプロジェクトディレクトリからの相対パス)

        /// <summary>
        /// Nullable in the JSON model, but SetPjMediaInfoData always assigns it from an int, so it
        /// is never null after that call.
        /// </summary>
        [JsonProperty]
        public int? playTime { get; set; }                   // 動画の再生時間 ※動画のみ有効

        [JsonProperty]
        public string originalName { get; set; }             // アップロードしたファイルの元のアップロード時のファイル名

        #endregion  // メンバ変数


        /// <summary>
        /// 登録されているメディア情報から、プロジェクター向けのメディア情報を設定する
        /// </summary>
        /// <param name="_mediaInfo">登録されているメディア情報</param>
        /// <param name="_projectType">プロジェクトの動画形式</param>
        /// <param name="_pjSupportMp4">プロジェクターがMP4に対応しているか</param>
		public void SetPjMediaInfoData(MediaInfo _mediaInfo, AcceptableMovieFormat _projectType, bool _pjSupportMp4)
        {
            // Copied directly, so the ID matches the one in the local registration.
            mediaId = _mediaInfo.MediaID;
            // The enum name as text: "Picture", "Movie" or "Folder".
            fileType = _mediaInfo.MediaType.ToString();

            // For a project accepting both formats and a projector supporting MP4, the converted
            // file is preferred when it exists.
            if (_projectType == AcceptableMovieFormat.MP4_AVI && _pjSupportMp4)
            {
                //MP4対応プロジェクターの場合は、変換後のファイルを優先する(ファイル名も変更)
                if (!string.IsNullOrEmpty(_mediaInfo.RelativeFilePath2))
                {
                    // The original name takes its extension from the chosen file; for example
                    // OrgFileName "clip.avi" and RelativeFilePath2 "media/clip.mp4" give
                    // "clip.mp4".
                    filePath = _mediaInfo.RelativeFilePath2;
                }
                else
                {
                    filePath = _mediaInfo.RelativeFilePath;
                }
                originalName = Path.GetFileNameWithoutExtension(_mediaInfo.OrgFileName) + Path.GetExtension(filePath);
            }
            else if (_projectType == default(AcceptableMovieFormat) && !_pjSupportMp4)
            {
                //元ファイルを使用し、ファイル名の拡張子を合わせる
                filePath = _mediaInfo.RelativeFilePath;
                // This branch applies when the project format is the enum's default (zero) value
                // and the projector lacks MP4 support; the reported name gets the original file's
                // extension.
                originalName = Path.GetFileNameWithoutExtension(_mediaInfo.OrgFileName) + Path.GetExtension(filePath);
            }
            else
            {
                //元ファイルを使用する(ファイル名は変更しない)
                filePath = _mediaInfo.RelativeFilePath;
                // Every other combination sends the original file under its stored name,
                // unchanged.
                originalName = _mediaInfo.OrgFileName;
            }
            // Thumbnail and play time are the same in all three branches.
            thumbnailPath = _mediaInfo.RelativeThumbnailPath;
            playTime = _mediaInfo.PlayTime;
        }
    }
}
