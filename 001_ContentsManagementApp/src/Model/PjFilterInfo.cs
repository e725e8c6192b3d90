/*
 * Builds the projector's JSON filter payload from a playlist's filter settings.
 * SetUploadFilterInfo copies colour, brightness and shape values from the playlist's filter and
 * formats three IDs as hex strings. It converts the first-version shape rectangle to the target
 * projector resolution through Location.Convert and copies the V2 rectangle unchanged.
 * Newtonsoft.Json serializes each property under its member name.
 */
using Newtonsoft.Json;

using ContentsManagementApp.Common;


namespace ContentsManagementApp.Model
{
    /// <summary>
    /// プロジェクター向けのフィルター情報クラス
    /// </summary>
    [JsonObject("FilterInfo")]
    public class PjFilterInfo
    {
        #region メンバ変数

        /// <summary>
        /// Filled from the playlist filter's own resolution string, not from the resolution
        /// argument of SetUploadFilterInfo.
        /// </summary>
        [JsonProperty]
        public string resolution { get; set;}             // 再生する画像の解像度

        /// <summary>
        /// A hex string of at least two upper-case digits, produced by SetUploadFilterInfo.
        /// </summary>
        [JsonProperty]
        public string colorId { get; set; }               // 色ID

        /// <summary>
        /// colorR, colorG and colorB are copied unchanged from the filter's ColorRgb components,
        /// with no range check here.
        /// </summary>
        [JsonProperty]
        public int colorR { get; set; }                   // カスタム色のRGB(R);

        [JsonProperty]
        public int colorG { get; set; }                   // カスタム色のRGB(G);

        [JsonProperty]
        public int colorB { get; set; }                   // カスタム色のRGB(B);

        /// <summary>
        /// Copied as-is from the playlist filter.
        /// </summary>
        [JsonProperty]
        public int brightness { get; set; }               // 明るさ

        /// <summary>
        /// Same two-digit hex format as colorId.
        /// </summary>
        [JsonProperty]
        public string shapeId { get; set; }               // 形状ID

        /// <summary>
        /// Also a two-digit hex string.
        /// </summary>
        [JsonProperty]
        public string alphaPattern { get; set; }          // 透明効果ID

        /// <summary>
        /// The four V1 shape fields hold values already converted for the projector's resolution.
        /// </summary>
        [JsonProperty]
        public int shapeHeight { get; set; }              // カスタム形状：高さ

        [JsonProperty]
        public int shapeWidth { get; set; }               // カスタム形状：幅

        [JsonProperty]
        public int shapeRectX { get; set; }               // カスタム形状：描画開始座標X

        [JsonProperty]
        public int shapeRectY { get; set; }               // カスタム形状：描画開始座標Y

        /// <summary>
        /// The four V2 fields are copied straight from the filter location with no resolution
        /// conversion.
        /// </summary>
        [JsonProperty]
        public int shapeHeightV2 { get; set; }            // カスタム形状V2：高さ

        [JsonProperty]
        public int shapeWidthV2 { get; set; }             // カスタム形状V2：幅

        [JsonProperty]
        public int shapeRectXV2 { get; set; }             // カスタム形状V2：描画開始座標X

        [JsonProperty]
        public int shapeRectYV2 { get; set; }             // カスタム形状V2：描画開始座標Y

        #endregion

        /// <summary>
        /// プレイリスト情報からアップロード用フィルター情報の設定を行う
        /// </summary>
        /// <param name="_playlistInfo">プレイリスト情報</param>
        /// <param name="resolution">プロジェクターの解像度</param>
        public void SetUploadFilterInfo(PlaylistInfo _playlistInfo,ProjectorResolution resolution)
        {
            // this. is needed because the resolution parameter hides the property of the same
            // name.
            this.resolution = _playlistInfo.Filter.Resolution;                                              // 再生する画像の解像度
            // {0:X2} pads to at least two upper-case hex digits: 10 becomes "0A", 255 becomes
            // "FF", and 256 becomes "100".
            colorId = string.Format("{0:X2}", _playlistInfo.Filter.ColorID);                                // 色ID
            colorR = _playlistInfo.Filter.ColorRgb.Red;                                                     // カスタム色のRGB(R);
            colorG = _playlistInfo.Filter.ColorRgb.Green;                                                   // カスタム色のRGB(G);
            colorB = _playlistInfo.Filter.ColorRgb.Blue;                                                    // カスタム色のRGB(B);
            brightness = _playlistInfo.Filter.Brightness;                                                   // 明るさ
            shapeId = string.Format("{0:X2}", _playlistInfo.Filter.ShapeID);                                // 形状ID
            alphaPattern = string.Format("{0:X2}", _playlistInfo.Filter.AlphaPattern);                     // 透明効果ID
            // Only the V1 rectangle is converted using the projector resolution; Convert returns a
            // separate PresetFilterLocation whose fields are read below.
            PresetFilterLocation pfl = _playlistInfo.Filter.Location.Convert(resolution);// カスタム形状V1
            shapeHeight = pfl.shape_height;                                                                 // 形状 高さ
            shapeWidth = pfl.shape_width;                                                                   // 形状 幅
            shapeRectX = pfl.shape_rect_x;                                                                  // クスタム形状：描画開始座標X
            shapeRectY = pfl.shape_rect_y;                                                                  // クスタム形状：描画開始座標Y
            // V2 values are taken directly from the filter location, bypassing the conversion
            // applied above.
            shapeHeightV2 = _playlistInfo.Filter.Location.shape_height_v2;                                  // カスタム形状V2 高さ
            shapeWidthV2 = _playlistInfo.Filter.Location.shape_width_v2;                                    // カスタム形状V2 幅
            shapeRectXV2 = _playlistInfo.Filter.Location.shape_rect_x_v2;                                   // カスタム形状V2 描画開始座標X
            shapeRectYV2 = _playlistInfo.Filter.Location.shape_rect_y_v2;                                   // カスタム形状V2 描画開始座標Y
        }
    }
}
