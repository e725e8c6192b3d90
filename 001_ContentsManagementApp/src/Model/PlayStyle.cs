/*
 * Plain data for one play style, filled and saved by PlayStyleXml.
 */
namespace ContentsManagementApp.Model
{
    public class PlayStyle
    {
        public int Number { get; set; }
        public string AppType { get; set; }
        public string PlayMode { get; set; }
        public int Grouping { get; set; }
    }
}
