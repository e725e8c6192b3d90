/*
 * Describes each supported projector resolution: its ID, its size, its filter size limits, and the
 * WxH element name used in XML and in file names. CreateTable builds the fixed Table and then
 * resolves Default and V2 from it. It must therefore run before any static lookup here and before
 * FilterUserShapeData.CreateFileTable. Instances are made only through the private constructor
 * inside CreateTable.
 */
using System;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// プロジェクターの解像度情報
    /// </summary>
    public class ProjectorResolution
    {
        public static ProjectorResolution[] Table { get; private set; }
        public static ProjectorResolution Default { get; private set; }
        public static ProjectorResolution V2 { get; private set; }

        public Resolution ResolutionID { get; private set; }//プロジェクター解像度↑
        public int Width { get; private set; }//プロジェクター解像度X
        public int Height { get; private set; }//プロジェクター解像度Y
        /// <summary>
        /// The default position is half of each dimension, and the maximum is the last pixel index:
        /// 640, 400 and 1279, 799 on 1280x800.
        /// </summary>
        public int DefFilterX { get { return Width / 2; } }
        public int DefFilterY { get { return Height / 2; } }
        public int MaxFilterX { get { return Width - 1; } }
        public int MaxFilterY { get { return Height - 1; } }
        public int DefFilterSize { get; private set; }//カスタムフィルターサイズデフォルト値
        public int MinFilterSize { get; private set; }//カスタムフィルター最小サイズ

        //ToStringでのデバッグ表示用の名前
        private string _displayName;
        //ToStringで文字列に変換
        public override string ToString() { return _displayName; }
        // プロジェクター解像度
        public string ElementName { get; private set; }

        //カスタムフィルター関連(XMLで使用可能サイズなど情報を持つ)
        public const int MaxWidth = 1920;
        public const int MaxHeight = 1200;

        public static string DefaultElement = "1280x800";//default
        private static string V2Element = "1920x1200";//V2

        /// <summary>XMLの要素から、解像度情報を取得する</summary>
        /// <param name="element">x要素</param>
        /// <returns></returns>
        public static ProjectorResolution ParseXML(string element)
        {
            // Blank, malformed or unmatched text yields Default. "1920X1080" lowercases and
            // matches FullHD, while "800x600" falls back. int.TryParse accepts surrounding spaces,
            // so " 1920 x 1080 " also matches.
            if (string.IsNullOrWhiteSpace(element))
            {
                return Default;
            }
            string[] sizes = element.ToLower().Split('x');
            if (sizes == null || sizes.Length != 2)
            {
                return Default;
            }
            int width = 0, height = 0;
            if (!int.TryParse(sizes[0], out width) || !int.TryParse(sizes[1], out height))
            {
                return Default;
            }
            // When CreateTable parses the default element, Default is not yet set, so the fallback
            // there would be null. The fixed string matches a Table entry, so the fallback is not
            // used.
            return Array.Find(Table, (x) => x.Width == width && x.Height == height) ?? Default;
        }

        /// <summary>
        /// Uses inclusive ranges, the same ones PresetFilterLocation.ConvertHelper clamps to: sizes
        /// from MinFilterSize to Width or Height, positions from 0 to MaxFilterX or MaxFilterY.
        /// </summary>
        public bool IsValid(int shape_width, int shape_height, int shape_rect_x, int shape_rect_y)
        {
            if (shape_width < MinFilterSize || shape_width > Width)
            {
                return false;
            }
            if (shape_height < MinFilterSize || shape_height > Height)
            {
                return false;
            }
            if (shape_rect_x < 0 || shape_rect_x > MaxFilterX)
            {
                return false;
            }
            if (shape_rect_y < 0 || shape_rect_y > MaxFilterY)
            {
                return false;
            }
            return true;
        }

        private ProjectorResolution(Resolution res, string idResource, int width, int height, int minSize, int defSize)
        {
            ResolutionID = res;
            // The display name is loaded from the string resource with the given ID. ElementName
            // is built from the numeric size, so it is exactly what ParseXML matches.
            _displayName = App.LoadString(idResource);
            Width = width;
            Height = height;
            MinFilterSize = minSize;
            DefFilterSize = defSize;
            ElementName = string.Format("{0}x{1}", Width, Height);
        }

        /// <summary>
        /// The default filter size is four times the minimum: 600 for a 150 minimum and 900 for
        /// 225. Table order sets the order of binary and thumbnail names in FilterUserShapeData.
        /// </summary>
        public static void CreateTable()
        {
            //カスタムフィルター仕様から解像度のサイズとフィルターサイズのデフォルト値、下限値を決める
            Table = new ProjectorResolution[] {
               new ProjectorResolution(Resolution.XGA, "COMMON_RESOLUTION_XGA", 1024, 768, 150, 150 * 4),
               new ProjectorResolution(Resolution.WXGA, "COMMON_RESOLUTION_WXGA", 1280, 800, 150, 150 * 4),
               new ProjectorResolution(Resolution.FullHD, "COMMON_RESOLUTION_FHD", MaxWidth, 1080, 225, 225 * 4),
               new ProjectorResolution(Resolution.WUXGA, "COMMON_RESOLUTION_WUXGA", MaxWidth, MaxHeight, 225, 225 * 4),
            };
            // Resolved after Table is assigned because ParseXML searches it. 1280x800 resolves to
            // WXGA and 1920x1200 to WUXGA.
            Default = ParseXML(DefaultElement);
            V2 = ParseXML(V2Element);
        }
    }
}
