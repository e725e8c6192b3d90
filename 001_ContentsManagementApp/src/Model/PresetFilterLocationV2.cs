/*
 * Keeps a preset filter location in the coordinates of ProjectorResolution.V2 and maps it to and
 * from each known resolution with fixed scales and offsets. A null inner location means nothing is
 * stored: the getters then report V2's defaults, and Convert returns the destination's defaults.
 * Update turns a location from some resolution into V2 space, and Convert maps it back, clamping
 * at both ends.
 */
using System;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// プリセットフィルターの位置情報
    /// </summary>
    public class PresetFilterLocationV2
    {
        /// <summary>
        /// Null until it is set by Update, by the four-value constructor, or by copying a non-null
        /// source.
        /// </summary>
        PresetFilterLocation _locV2;

        public int shape_width_v2 { get { return (null == _locV2) ? ProjectorResolution.V2.DefFilterSize : _locV2.shape_width; } }

        /// <summary>フィルターの高さ</summary>
        public int shape_height_v2 { get { return (null == _locV2) ? ProjectorResolution.V2.DefFilterSize : _locV2.shape_height; } }

        /// <summary>フィルター左上のX座標</summary>
        public int shape_rect_x_v2 { get { return (null == _locV2) ? ProjectorResolution.V2.DefFilterX : _locV2.shape_rect_x; } }

        /// <summary>フィルター左上のY座標</summary>
        public int shape_rect_y_v2 { get { return (null == _locV2) ? ProjectorResolution.V2.DefFilterY : _locV2.shape_rect_y; } }

        /// <summary>コンストラクタ</summary>
        public PresetFilterLocationV2()
        {
            _locV2 = null;
        }

        /// <summary>コンストラクタ</summary>
        public PresetFilterLocationV2(PresetFilterLocationV2 src)
        {
            // A null source location stays null here, since that is the field's default.
            if (null != src._locV2)
            {
                _locV2 = new PresetFilterLocation(src._locV2);
            }
        }

        /// <summary>コンストラクタ</summary>
        public PresetFilterLocationV2(int width, int height, int x, int y)
        {
            _locV2 = new PresetFilterLocation(width, height, x, y);
        }

        /// <summary>座標位置の変換</summary>
        public PresetFilterLocation Convert(ProjectorResolution dstResolution)
        {
            PresetFilterLocation dstLoc = new PresetFilterLocation(dstResolution);
            if (null == _locV2)
            { 
                return dstLoc;
            }
            // These scales and offsets map V2's defaults onto each target's defaults. V2's x 960,
            // y 600 and size 900 become 512, 384, 600 on XGA; 640, 400, 600 on WXGA; and 960, 540,
            // 900 on FullHD. An ID not listed keeps the destination defaults.
            switch (dstResolution.ResolutionID)//セルのY,X位置と変形の補正
            {
                case Resolution.XGA:
                    dstLoc.ConvertHelper(dstResolution, _locV2, 2 / 3.0, -128, -16);
                    break;
                case Resolution.WXGA:
                    dstLoc.ConvertHelper(dstResolution, _locV2, 2 / 3.0, 0, 0);
                    break;
                case Resolution.FullHD:
                    dstLoc.ConvertHelper(dstResolution, _locV2, 1, 0, -60);
                    break;
                case Resolution.WUXGA:
                    dstLoc.ConvertHelper(dstResolution, _locV2, 1, 0, 0);
                    break;
                default:
                    break;
            }
            return dstLoc;
        }

        /// <summary>座標位置の変換</summary>
        public void Update(ProjectorResolution res, PresetFilterLocation loc)
        {
            // A first Update starts from V2's defaults, and those values stay if the resolution ID
            // matches no case below.
            if (null == _locV2)
            {
                _locV2 = new PresetFilterLocation(ProjectorResolution.V2);
            }
            // Each case inverts the matching case in Convert. For example, an XGA x of 512 becomes
            // 512 * 1.5 + 192 = 960, and a FullHD y of 480 becomes 540. Clamping can make a round
            // trip differ.
            switch (res.ResolutionID)//セルのY,X位置と変形の補正
            {
                case Resolution.XGA:
                    _locV2.ConvertHelper(ProjectorResolution.V2, loc, 1.5, 192, 24);
                    break;
                case Resolution.WXGA:
                    _locV2.ConvertHelper(ProjectorResolution.V2, loc, 1.5, 0, 0);
                    break;
                case Resolution.FullHD:
                    _locV2.ConvertHelper(ProjectorResolution.V2, loc, 1, 0, 60);
                    break;
                case Resolution.WUXGA:
                    _locV2.ConvertHelper(ProjectorResolution.V2, loc, 1, 0, 0);
                    break;
                default:
                    break;
            }
        }
    }
}
