/*
 * Describes a named filter with its mode and the image and binary file paths it uses. The
 * constructor sets only the name, so Mode starts as preset, the zero value, and every path starts
 * null.
 */
namespace ContentsManagementApp.Model
{
    /// <summary>
	/// フィルタ設定
	/// </summary>
	public enum FilterMode
    {
        preset,		//既定
        custom		//設定済み(ユーザが個別に設定したデータを持つ)
    }

    public class FilterInfo
	{
        // プロパティ
        public string FilterName { get; set; }
        public FilterMode Mode { get; set; }
        public string FilterImagePath { get; set; }
        public string VignetteImagePath { get; set; }
        public string ReverseVignetteImagePath { get; set; }
        public string HighlightImagePath { get; set; }
        public string ReverseHighlightImagePath { get; set; }
        public string BinPath { get; set; }

        // コンストラクタ
        public FilterInfo(string _filterName)
        {
            FilterName = _filterName;
        }
    }
}
