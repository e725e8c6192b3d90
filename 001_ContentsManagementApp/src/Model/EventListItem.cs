/*
 * One timeline block: label, tooltip, and vertical start and height in display units.
 */
namespace ContentsManagementApp.Model
{
    public class EventListItem
    {
        // プレイリストの設定
        public string PlaylistName { get; set; }
        public string ToolTip { get; set; }
        public int EventStart { get; set; }
        public int EventSpan { get; set; }
    }
}
