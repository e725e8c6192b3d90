/*
 * Three small Newtonsoft.Json payload classes, each carrying a single projector value: an API
 * version string, a supported-codec string and a reload flag.
 */
using Newtonsoft.Json;


namespace  ContentsManagementApp.Model
{
    /// <summary>
    /// プロジェクター向けのリファレンスバーション情報クラス
    /// </summary>
    [JsonObject("APIVersion")]
    public class PjAPIVersion
    {
        #region メンバ変数
        /// <summary>
        /// The JSON key is the member name itself, "version".
        /// </summary>
        [JsonProperty]
        public string version { get; set; }            // バーション
        #endregion
    }
    /// <summary>
    /// Serializes as {"supportCodec": ...}.
    /// </summary>
    public class PjSupportCodec
    {
        #region メンバ変数
        [JsonProperty]
        public string supportCodec { get; set; }            // 対応コーデック
        #endregion
    }

    /// <summary>
    /// Serializes as {"reload": true/false}.
    /// </summary>
    public class ProjectReload
    {
        #region メンバ変数
        /// <summary>
        /// The flag reports whether the project must be reloaded.
        /// </summary>
        [JsonProperty]
        public bool reload { get; set; }            // 再読み込み要否
        #endregion
    }

}
