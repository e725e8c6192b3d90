/*
 * Data classes that Newtonsoft.Json maps to and from the projector's JSON messages: device status,
 * input source lists in two shapes, storage and timetable status, timetable events and playlist
 * uploads. A property marked DefaultValueHandling.Ignore is left out when serializing while it
 * holds its type's default. Callers therefore set only the fields they want sent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// All five fields are strings kept as the projector sends them; none is parsed here.
    /// </summary>
    [JsonObject]
    public class PJStatus
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string power { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string mute { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string source { get; set; }  // sourceListは取得できない
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string name { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string language { get; set; }
    }

    // GET /source/list
    [JsonObject("SourceList_V1")]
    public class PjSourceList_V1
    {
        /// <summary>
        /// Version 1 lists sources by name and gives the signage source by name. Version 2 lists
        /// objects carrying a name and an id, and refers to the signage source by id.
        /// </summary>
        [JsonProperty]
        public List<string> sources { get; set; }
        [JsonProperty]
        public string signageSource { get; set; }
    }
    [JsonObject("SourceList_V2")]
    public class PjSourceList_V2
    {
        [JsonProperty]
        public List<PjSourceInfo> sources { get; set; }
        [JsonProperty]
        public string signageSourceId { get; set; }
    }
    [JsonObject("SourceInfo")]
    public class PjSourceInfo
    {
        [JsonProperty]
        public string name { get; set; }
        [JsonProperty]
        public string sourceId { get; set; }
    }


    [JsonObject("StorageStatus")]
    public class PjStorageStatus
    {
        [JsonProperty]
        public bool exist { get; set; }
        [JsonProperty]
        public bool writeProtect { get; set; }
        [JsonProperty]
        public ulong size { get; set; }
        [JsonProperty]
        public ulong available { get; set; }
        [JsonProperty]
        public ulong projectSize { get; set; }
    }

    // GET /contents/timetable/status
    [JsonObject("TimetableStatus")]
    public class PjTimetableStatus
    {
        [JsonProperty]
        public bool enabled { get; set; }
    }
    // GET /playlist/timetable

    [JsonObject("EventInfo")]
    public class PjEventInfo
    {
        /// <summary>
        /// Start and end times stay strings here; any parsing or formatting happens elsewhere.
        /// </summary>
        [JsonProperty]
        public string startTime { get; set; }
        [JsonProperty]
        public string endTime { get; set; }
        [JsonProperty]
        public int playlistId { get; set; }
    }

    // PUT /playlist/{playlistId}

    [JsonObject("PlaylistData")]
    public class PjPlaylistData
    {
        [JsonProperty]
        public PjPlaylistInfo playlist { get; set; }
        [JsonProperty]
        public PjFilterInfo filter { get; set; }

        /// <summary>
        /// Only stores the two references; the objects are not copied.
        /// </summary>
        public void SetUploadPlaylistData(PjPlaylistInfo _uploadPlaylistInfo, PjFilterInfo _uploadFilterInfo)
        {
            this.playlist = _uploadPlaylistInfo;
            this.filter = _uploadFilterInfo;
        }
    }

    [JsonObject("PlaylistInfo")]
    public class PjPlaylistInfo
    {
        [JsonProperty]
        [DefaultValue(0)]
        public int? playlistId { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string name { get; set; }
        /// <summary>
        /// Nullable, so Ignore drops only null, and an explicit false is still written.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? doFilter { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? doLoop { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<int> contents { get; set; }
        /// <summary>
        /// A plain int, so with Ignore an interval or effect of 0 is omitted from the JSON.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int interval { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int effect { get; set; }

        /// <summary>
        /// Fills every property except playlistId from the app's PlaylistInfo.
        /// </summary>
        public void SetUploadPlaylistInfo(ContentsManagementApp.Model.PlaylistInfo _playlistInfo)
        {
            this.name = _playlistInfo.PlaylistName;
            this.doFilter = _playlistInfo.IsDoFilter;
            this.doLoop = _playlistInfo.IsLoop;
            this.effect = _playlistInfo.Effect;             // 構造がProjector固有型で統一できていないので流用
            this.interval = _playlistInfo.Interval;         // 構造がProjector固有型で統一できていないので流用
            this.contents = _playlistInfo.MediaIdList;
        }
    }
}
