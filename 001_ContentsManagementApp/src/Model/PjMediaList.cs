/*
 * JSON media list for the projector: a total count serialized as "total" plus the item records.
 */
using System.Collections.Generic;

using Newtonsoft.Json;


namespace ContentsManagementApp.Model
{
    /// <summary>
    /// プロジェクター向けのメディアリスト情報クラス
    /// </summary>
    [JsonObject("MediaList")]
    public class PjMediaList
    {
        /// <summary>
        /// すべてのメディアの個数
        /// </summary>
        [JsonProperty("total")]
        public int totalMediaCount          { get; set; }

        /// <summary>
        /// Serializes as "datas"; the total count is set separately and is not derived from this
        /// list here.
        /// </summary>
        [JsonProperty]
        public List<PjMediaInfo> datas      { get; set; }
    }
}
