/*
 * Pairs a content file path with its thumbnail path as public fields.
 */
namespace ContentsManagementApp.Model
{
    public class ContentsDeleteInfo
    {
        public string contentsPath;
        public string thumbnailPath;
    }
}
