/*
 * Holds a fixed table of lighting filter colours, one entry per ColorID, built once and shared
 * through Table. The off and custom entries both hold white, so IsCustom, not Value, tells them
 * apart.
 */
using System.Windows.Media;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// 照明効果の色（ColorID の順、カスタムが最後）
    /// </summary>
    public class FilterColor
    {
        /// <summary>
        /// 色の一覧（毎回同じインスタンスを返す）
        /// </summary>
        public static FilterColor[] Table { get; } =
        {
            new FilterColor(ColorID.off, Colors.White),
            new FilterColor(ColorID.warmWhite, Color.FromRgb(0xFF, 0xE0, 0xB0)),
            new FilterColor(ColorID.coolWhite, Color.FromRgb(0xD0, 0xE8, 0xFF)),
            new FilterColor(ColorID.red, Colors.Red),
            new FilterColor(ColorID.blue, Colors.Blue),
            new FilterColor(ColorID.green, Colors.Lime),
            new FilterColor(ColorID.custom, Colors.White),
        };

        /// <summary>
        /// 色ID（ColorID の値）
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// 色
        /// </summary>
        public Color Value { get; private set; }

        /// <summary>
        /// カスタム色（RGB は利用者が決める）
        /// </summary>
        public bool IsCustom => ID == (int)ColorID.custom;

        /// <summary>
        /// The constructor is private, so the seven entries in Table are the only instances and can
        /// be compared by reference.
        /// </summary>
        private FilterColor(ColorID id, Color value)
        {
            ID = (int)id;
            Value = value;
        }
    }
}
