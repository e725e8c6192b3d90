/*
 * Saves and restores one playlist filter per XML file in the projector's FILTER folder. Export
 * writes colour, brightness, shape and alpha values, then the filter's placement twice: once
 * converted to the given device resolution as the V1 fields, and once as the stored V2
 * coordinates. Import reads everything back, preferring the V2 placement and falling back to the
 * V1 fields checked against the caller's resolution.
 */
using System.Xml.Linq;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// XMLフィルター情報をXMLファイルで読み書きする。
    /// </summary>
    public class FilterXml : BaseXml
    {
        #region XMLテーブル名

        // XML全体のRoot
        private const string XML_ROOT_NAME = "filter";

        // フィルター情報
        private const string XML_FILTER_ID_NAME = "filter_id";
        /// <summary>
        /// Export and Import must use the same names; the _v2 variants hold placement in the V2
        /// resolution, while the unsuffixed shape names hold it converted to a device resolution.
        /// </summary>
        private const string XML_RESOLUTION_NAME = "resolution";
        private const string XML_COLOR_ID_NAME = "color_id";
        private const string XML_COLOR_R_NAME = "color_r";
        private const string XML_COLOR_G_NAME = "color_g";
        private const string XML_COLOR_B_NAME = "color_b";
        private const string XML_BRIGHTNESS_NAME = "brightness";
        private const string XML_SHAPE_ID_NAME = "shape_id";
        private const string XML_ALPHA_PATTERN_NAME = "alpha_pattern";

        private const string XML_SHAPE_HEIGHT_NAME = "shape_height";
        private const string XML_SHAPE_WIDTH_NAME = "shape_width";
        private const string XML_SHAPE_RECT_X_NAME = "shape_rect_x";
        private const string XML_SHAPE_RECT_Y_NAME = "shape_rect_y";
        private const string XML_SHAPE_HEIGHT_V2_NAME = "shape_height_v2";
        private const string XML_SHAPE_WIDTH_V2_NAME = "shape_width_v2";
        private const string XML_SHAPE_RECT_X_V2_NAME = "shape_rect_x_v2";
        private const string XML_SHAPE_RECT_Y_V2_NAME = "shape_rect_y_v2";
        #endregion

        #region XMLファイル名関連
        private const string FILTER_XML_FOLDER = "\\FILTER";
        private const string FILTER_XML_FILEBASE = "Filter";
        /// <summary>
        /// Marker passed to every placement read in Import, so the IsValid checks decide whether
        /// those reads gave a usable position.
        /// </summary>
        private const int InvalidParameterValue = -1;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="projectorFolder">XMLファイルのルートフォルダ</param>
        public FilterXml(string projectorFolder) : base(projectorFolder + FILTER_XML_FOLDER, FILTER_XML_FILEBASE, ".xml")
        {
        }

        /// <summary>
        /// 複製生成する。
        /// </summary>
        /// <param name="projectorFolder">検索対象プロジェクタールート</param>
        /// <returns>生成したインスタンス</returns>
        protected override BaseXml CreateInstance(string projectorFolder)
        {
            return new FilterXml(projectorFolder);
        }

        /// <summary>
        /// プレイリストフィルター情報をXMLに保持する。
        /// </summary>
        /// <param name="info">対象プレイリストフィルター情報</param>
        /// <param name="res">対象プロジェクター装置の解像度定義</param>
        public void Export(PlaylistFilter info, ProjectorResolution res)
        {
            XElement root = new XElement(XML_ROOT_NAME);
            AddElement(XML_FILTER_ID_NAME, info.FilterID, root);
            AddElement(XML_RESOLUTION_NAME, info.Resolution, root);
            // ColorID, ShapeID and AlphaPattern are stored as two-digit uppercase hex, for example
            // 10 becomes "0A", which is why Import reads these three with LoadElementHex rather
            // than LoadElementInt.
            AddElement(XML_COLOR_ID_NAME, info.ColorID.ToString("X2"), root);
            AddElement(XML_COLOR_R_NAME, info.ColorRgb.Red, root);
            AddElement(XML_COLOR_G_NAME, info.ColorRgb.Green, root);
            AddElement(XML_COLOR_B_NAME, info.ColorRgb.Blue, root);
            AddElement(XML_BRIGHTNESS_NAME, info.Brightness, root);
            AddElement(XML_SHAPE_ID_NAME, info.ShapeID.ToString("X2"), root);
            AddElement(XML_ALPHA_PATTERN_NAME, info.AlphaPattern.ToString("X2"), root);

            // The V1 fields come from Location.Convert(res), so they depend on the resolution
            // passed in, while the V2 fields are written unconverted from the location itself.
            var converted = info.Location.Convert(res);
            AddElement(XML_SHAPE_HEIGHT_NAME, converted.shape_height, root);
            AddElement(XML_SHAPE_WIDTH_NAME, converted.shape_width, root);
            AddElement(XML_SHAPE_RECT_X_NAME, converted.shape_rect_x, root);
            AddElement(XML_SHAPE_RECT_Y_NAME, converted.shape_rect_y, root);
            AddElement(XML_SHAPE_HEIGHT_V2_NAME, info.Location.shape_height_v2, root);
            AddElement(XML_SHAPE_WIDTH_V2_NAME, info.Location.shape_width_v2, root);
            AddElement(XML_SHAPE_RECT_X_V2_NAME, info.Location.shape_rect_x_v2, root);
            AddElement(XML_SHAPE_RECT_Y_V2_NAME, info.Location.shape_rect_y_v2, root);
            // Save is given info.FilterID, the same kind of value Import passes to Load as id when
            // reading the filter back.
            Save(root, info.FilterID);
        }

        /// <summary>
        /// プレイリストフィルター情報をXMLから復元する。
        /// </summary>
        /// <param name="id">フィルターID(GUIテーブルでの通し番号。通称：UI番号)</param>
        /// <param name="res">対象プロジェクター装置の解像度定義</param>
        /// <returns>プレイリストフィルター情報</returns>
        public PlaylistFilter Import(int id, ProjectorResolution res)
        {
            XElement rootElement = Load(id);
            // filterId comes from the file content, not from the id argument used to load it.
            int filterId = LoadElementInt(rootElement, XML_FILTER_ID_NAME);
            string resolution = LoadElementString(rootElement, XML_RESOLUTION_NAME);
            int colorId = LoadElementHex(rootElement, XML_COLOR_ID_NAME);
            int colorR = LoadElementInt(rootElement, XML_COLOR_R_NAME);
            int colorG = LoadElementInt(rootElement, XML_COLOR_G_NAME);
            int colorB = LoadElementInt(rootElement, XML_COLOR_B_NAME);
            int brightness = LoadElementInt(rootElement, XML_BRIGHTNESS_NAME);
            int shapeId = LoadElementHex(rootElement, XML_SHAPE_ID_NAME);
            int alphaPattern = LoadElementHex(rootElement, XML_ALPHA_PATTERN_NAME);
            // V2形式解像度
            PresetFilterLocationV2 loc = new PresetFilterLocationV2();
            // The V2 placement is tried first; the location is updated from it only when
            // ProjectorResolution.V2.IsValid accepts all four values.
            int height = LoadElementInt(rootElement, XML_SHAPE_HEIGHT_V2_NAME, InvalidParameterValue);
            int width = LoadElementInt(rootElement, XML_SHAPE_WIDTH_V2_NAME, InvalidParameterValue);
            int x = LoadElementInt(rootElement, XML_SHAPE_RECT_X_V2_NAME, InvalidParameterValue);
            int y = LoadElementInt(rootElement, XML_SHAPE_RECT_Y_V2_NAME, InvalidParameterValue);
            if (ProjectorResolution.V2.IsValid(width, height, x, y))
            {
                loc.Update(ProjectorResolution.V2, new PresetFilterLocation(width, height, x, y));
            }
            else
            {
                // 未設定の場合はV1形式のサイズを補助的に引き継ぎ
                height = LoadElementInt(rootElement, XML_SHAPE_HEIGHT_NAME, InvalidParameterValue);
                width = LoadElementInt(rootElement, XML_SHAPE_WIDTH_NAME, InvalidParameterValue);
                x = LoadElementInt(rootElement, XML_SHAPE_RECT_X_NAME, InvalidParameterValue);
                y = LoadElementInt(rootElement, XML_SHAPE_RECT_Y_NAME, InvalidParameterValue);
                // In the fallback, the V1 values are validated against res, the caller's device
                // resolution, rather than V2, and recorded in the location under res.
                if (res.IsValid(width, height, x, y))
                {
                    loc.Update(res, new PresetFilterLocation(width, height, x, y));
                }
            }

            // If neither placement passes its IsValid check, loc stays as a freshly constructed
            // PresetFilterLocationV2 and the filter is still returned.
            return new PlaylistFilter(filterId, resolution, colorId,
                new FilterRGB(colorR, colorG, colorB), brightness, shapeId, alphaPattern, loc);
        }
    }
}
