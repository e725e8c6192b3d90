/*
 * Builds the projector's project-configuration JSON from a ProjectInfo. It copies the name,
 * version, root folder, play style and resolution name. The H.264 flag and codec string are then
 * chosen from the project's movie format and the projector's MP4 support.
 */
using Newtonsoft.Json;

using ContentsManagementApp.Common;


namespace ContentsManagementApp.Model
{
    /// <summary>
    /// プロジェクター向けのプロジェクト設定情報クラス
    /// </summary>
    [JsonObject("ProjectConfig")]
    public class PjProjectConfig
    {
        #region メンバ変数
        /// <summary>
        /// Serialized under the member names, like the other fields.
        /// </summary>
        [JsonProperty]
        public string version { get; set;}            // バーション

        [JsonProperty]
        public string projectName { get; set; }       // プロジェクト名

        [JsonProperty]
        public string playlistRootDir { get; set; }   // 再生ルートフォルダ

        [JsonProperty]
        public string playStyle { get; set; }         // 再生方法
        
        [JsonProperty]
        public string resolution { get; set; }        // 解像度

        /// <summary>
        /// A string, not a bool: "1" or "0" as set by the switch below.
        /// </summary>
        [JsonProperty]
        public string doH264optimize { get; set; }    // 動画を再生する場合、H.264を最適化する場合1

        /// <summary>
        /// Ignore omits the key when the value is null, so configurations without codec support
        /// leave out "supportCodec" entirely.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string supportCodec { get; set; }    // 対応コーデック

        #endregion
        /// <summary>
        /// 登録されているプロジェクト情報から、プロジェクター向けのプロジェクト情報を設定する
        /// </summary>
        /// <param name="_projectInfo">プロジェクト情報</param>
        /// <param name="_pjSupportMp4">プロジェクターがMP4に対応しているか</param>
		public void SetUploadProjectConfigInfo(ProjectInfo _projectInfo,bool _pjSupportMp4)
        {
            version = _projectInfo.Version;                  // バージョン
            projectName = _projectInfo.ProjectName;          // プロジェクト名
            playlistRootDir = _projectInfo.RootDirectory;    // プレイリストのルートフォルダ
            playStyle = _projectInfo.PlayStyle;              // 再生方法
            // The resolution's element name is sent, not the whole resolution object.
            resolution = _projectInfo.Resolution.ElementName;// 解像度

            //H.264設定
            switch (_projectInfo.MovieType.FormatID)
            {
                // A dual-format project turns on H.264 optimisation only when the projector
                // supports MP4.
                case AcceptableMovieFormat.MP4_AVI:
                    if (_pjSupportMp4)
                    {
                        doH264optimize = "1";
                        supportCodec = "h.264_h.265";
                    }
                    else
                    {
                        // supportCodec is not assigned here, so a new instance keeps it null and
                        // the key is dropped from the JSON.
                        doH264optimize = "0";
                    }
                    break;
                // An MP4-only project always sends the codec string, whatever the projector
                // reports.
                case AcceptableMovieFormat.MP4_only:
                    doH264optimize = "1";
                    supportCodec = "h.264_h.265";
                    break;
                // Format IDs not listed in this switch leave both H.264 fields unchanged.
                case AcceptableMovieFormat.AVI_only:
                    doH264optimize = "0";
                    break;
            }
        }
    }
}
