/*
 * Saves and loads one play style per numbered file, CONFIG\PlayStyle<n>.xml, under a project
 * folder. Export writes app_type, play_mode and grouping and uses the style's Number only to
 * choose the file. Import takes that number back from its argument, not from the file contents.
 */
using System.Xml.Linq;
using System.Xml;

namespace ContentsManagementApp.Model
{
    /// <summary>
    ///     各再生単位に対する再生方法の入出力を行うクラス
    ///
    ///     <code>
    ///     Public Member functions
    ///         void Export(PlayStyle)
    ///         PlayStyle Import(int number)
    ///     </code>
    ///
    /// </summary>
    public class PlayStyleXml : BaseXml
    {
        #region Xml Description
        private const string XML_ROOT_NAME = "play_style";
        private const string XML_APP_TYPE_NAME = "app_type";
        private const string XML_PLAY_MODE_NAME = "play_mode";
        private const string XML_GROUPING_NAME = "grouping";
        private const string XML_FOLDER = @"\CONFIG";
        private const string XML_FILEBASE = "PlayStyle";
        #endregion

        public PlayStyleXml(string projectorFolder)
            : base(projectorFolder + XML_FOLDER, XML_FILEBASE)
        {
        }

        protected override BaseXml CreateInstance(string projectorFolder)
        {
            return new PlayStyleXml(projectorFolder);
        }

        public void Export(PlayStyle style)
        {
            var rootElement = new XElement(XML_ROOT_NAME);
            AddElement(XML_APP_TYPE_NAME, style.AppType, rootElement);
            AddElement(XML_PLAY_MODE_NAME, style.PlayMode, rootElement);
            AddElement(XML_GROUPING_NAME, style.Grouping, rootElement);

            // Number selects the file: Number 2 writes PlayStyle2.xml, while -1 would write the
            // unnumbered PlayStyle.xml.
            Save(rootElement, style.Number);
        }

        public PlayStyle Import(int number)
        {
            var style = new PlayStyle();
            var rootElement = Load(number);

            style.Number = number;
            style.AppType = LoadElementString(rootElement, XML_APP_TYPE_NAME);
            style.PlayMode = LoadElementString(rootElement, XML_PLAY_MODE_NAME);
            // All three elements are required; a missing one or a non-integer grouping throws
            // XmlElementException.
            style.Grouping = LoadElementInt(rootElement, XML_GROUPING_NAME);
            return style;
        }
    }
}
