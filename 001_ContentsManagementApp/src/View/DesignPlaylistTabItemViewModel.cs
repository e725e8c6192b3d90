namespace ContentsManagementApp.View
{
    /// <summary>
    /// デザイン用のプレイリストタブアイテムの上位定義クラス
    /// </summary>
    public class DesignPlaylistTabItemViewModel
    {
        /// <summary>
        /// 全スライドの再生時間の合計を取得/設定
        /// </summary>
        public string TotalDuration { get; set; }
    }
}
