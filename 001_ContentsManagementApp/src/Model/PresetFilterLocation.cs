/*
 * Stores a filter's size and top-left position as doubles but exposes them as integers rounded
 * half up, so scaled values keep their fractions until they are read. A location starts from
 * explicit integers, from another location, or from a resolution's defaults. ConvertHelper
 * rescales a source location into a destination resolution and clamps it to that resolution's
 * limits.
 */
namespace ContentsManagementApp.Model
{
    /// <summary>
    /// プリセットフィルターの位置情報
    /// </summary>
    public class PresetFilterLocation
    {
        double _shape_width;
        double _shape_height;
        double _shape_rect_x;
        double _shape_rect_y;

        public int shape_width
        {
            // Adding 0.5 before the int cast rounds halves up for the non-negative values held
            // here: 533.33 reads as 533 and 533.5 as 534.
            get { return (int)(_shape_width + 0.5); }
            set { _shape_width = value; }
        }

        /// <summary>フィルターの高さ</summary>
        public int shape_height
        {
            get { return (int)(_shape_height + 0.5); }
            set { _shape_height = value; }
        }

        /// <summary>フィルター左上のX座標</summary>
        public int shape_rect_x
        {
            get { return (int)(_shape_rect_x + 0.5); }
            set { _shape_rect_x = value; }
        }

        /// <summary>フィルター左上のY座標</summary>
        public int shape_rect_y
        {
            get { return (int)(_shape_rect_y + 0.5); }
            set { _shape_rect_y = value; }
        }

        /// <summary>コンストラクタ</summary>
        public PresetFilterLocation(int width, int height, int x, int y)
        {
            _shape_width = width;
            _shape_height = height;
            _shape_rect_x = x;
            _shape_rect_y = y;
        }

        /// <summary>コンストラクタ</summary>
        public PresetFilterLocation(PresetFilterLocation src)
        {
            // Copies the unrounded doubles, so chained conversions do not pick up rounding from
            // the integer getters.
            _shape_width = src._shape_width;
            _shape_height = src._shape_height;
            _shape_rect_x = src._shape_rect_x;
            _shape_rect_y = src._shape_rect_y;
        }

        /// <summary>コンストラクタ</summary>
        public PresetFilterLocation(ProjectorResolution res)
        {
            // Creates a square default filter whose X and Y are half the width and height. For
            // 1280x800 that gives size 600 at 640, 400.
            _shape_width = res.DefFilterSize;
            _shape_height = res.DefFilterSize;
            _shape_rect_x = res.DefFilterX;
            _shape_rect_y = res.DefFilterY;
        }

        /// <summary>座標位置の変換</summary>
        public void ConvertHelper(ProjectorResolution dstResolution, PresetFilterLocation src, double scale, double offsetX, double offsetY)
        {
            // Scale applies to both position and size, but the offset applies to position only.
            // For example, x 960, y 600 and size 900 with scale 2/3 and offsets -128, -16 give x
            // 512, y 384 and size 600.
            _shape_rect_x = src._shape_rect_x * scale + offsetX;
            _shape_rect_y = src._shape_rect_y * scale + offsetY;
            _shape_width = src._shape_width * scale;
            _shape_height = src._shape_height * scale;
            // The clamps match the ranges ProjectorResolution.IsValid checks. Because every bound
            // is an integer, the rounded getters stay inside them, so the result passes IsValid
            // for dstResolution.
            if (_shape_rect_x < 0)
            {
                _shape_rect_x = 0;
            }
            else if (_shape_rect_x > dstResolution.MaxFilterX)
            {
                _shape_rect_x = dstResolution.MaxFilterX;
            }
            if (_shape_rect_y < 0)
            {
                _shape_rect_y = 0;
            }
            else if (_shape_rect_y > dstResolution.MaxFilterY)
            {
                _shape_rect_y = dstResolution.MaxFilterY;
            }
            if (_shape_width < dstResolution.MinFilterSize)
            {
                _shape_width = dstResolution.MinFilterSize;
            }
            else if (_shape_width > dstResolution.Width)
            {
                _shape_width = dstResolution.Width;
            }
            if (_shape_height < dstResolution.MinFilterSize)
            {
                _shape_height = dstResolution.MinFilterSize;
            }
            else if (_shape_height > dstResolution.Height)
            {
                _shape_height = dstResolution.Height;
            }
        }
    }
}
