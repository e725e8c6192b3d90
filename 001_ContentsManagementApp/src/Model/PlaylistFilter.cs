/*
 * Holds one playlist's filter settings: ID, resolution name, color, brightness, shape, alpha
 * pattern and location. The three constructors give defaults, take every value, or copy another
 * filter.
 */
using System.Runtime.CompilerServices;

namespace ContentsManagementApp.Model
{
    public class PlaylistFilter
    {
        public int FilterID { get; set; }
        public string Resolution { get; set; }
        public int ColorID { get; set; }
        public FilterRGB ColorRgb { get; set; }
        public int Brightness { get; set; }
        public int ShapeID { get; set; }
        public int AlphaPattern { get; set; }
        /// <summary>
        /// Only the constructors can set Location; callers change the location through the object
        /// it holds.
        /// </summary>
        public PresetFilterLocationV2 Location { get; private set; }

        public PlaylistFilter()
        {
            FilterID = 0;
            Resolution = "WXGA";
            ColorID = 0;
            ColorRgb = new FilterRGB();
            Brightness = 100;
            ShapeID = EffectShapeKinds.NONE;
            // Without arguments you get filter 0 on "WXGA" at brightness 100 with no shape, which
            // is the state a new playlist starts from.
            AlphaPattern = 1;
            Location = new PresetFilterLocationV2();
        }

        public PlaylistFilter(int filterId, string resolution, int colorId, FilterRGB customRGB, int brightness, int shapeId, int alphaPattern, PresetFilterLocationV2 loc)
        {
            FilterID = filterId;
            Resolution = resolution;
            ColorID = colorId;
            ColorRgb = customRGB;
            Brightness = brightness;
            ShapeID = shapeId;
            AlphaPattern = alphaPattern;
            Location = loc;
        }

        public PlaylistFilter(PlaylistFilter _src)
        {
            FilterID = _src.FilterID;
            Resolution = _src.Resolution;
            ColorID = _src.ColorID;
            // ColorRgb and Location are rebuilt through their copy constructors rather than
            // assigned, so the copy does not share those instances with _src.
            ColorRgb = new FilterRGB(_src.ColorRgb);
            Brightness = _src.Brightness;
            ShapeID = _src.ShapeID;
            AlphaPattern = _src.AlphaPattern;
            Location = new PresetFilterLocationV2(_src.Location);
        }
    }
}
