/*
 * Writes and reads one playlist's detail file, LIST\Playlist<ID>.xml, under a project folder. The
 * file holds the playlist's ID, interval, effect and its ordered media IDs under a contents
 * element. Export saves from a PlaylistInfo. LoadAndModify fills an existing PlaylistInfo in place
 * rather than creating one.
 */
using System;
using System.Xml.Linq;


namespace ContentsManagementApp.Model
{
    /// <summary>
    ///     一つのプレイリスト(Playlist<ID>.xml)の入出力を行うクラス
    /// </summary>
    public class PlaylistIdXml : BaseXml
    {
        private const string XML_ROOT_NAME = "playlist";
        private const string XML_ID_NAME = "playlist_id";
        private const string XML_INTERVAL_NAME = "interval";
        private const string XML_EFFECT_NAME = "effect";
        private const string XML_CONENTS_NAME = "contents";
        private const string XML_MEDIA_ID_NAME = "media_id";

        private const string PLAYLIST_XML_FOLDER = @"\LIST";
        private const string PLAYLIST_XML_FILEBASE = "Playlist";

        public PlaylistIdXml(string projectorFolder)
            : base(projectorFolder + PLAYLIST_XML_FOLDER, PLAYLIST_XML_FILEBASE)
        {
        }

        protected override BaseXml CreateInstance(string projectorFolder)
        {
            return new PlaylistIdXml(projectorFolder);
        }

        public void Export(PlaylistInfo info)
        {
            XElement rootElement = new XElement(XML_ROOT_NAME);
            AddElement(XML_ID_NAME, info.PlaylistID, rootElement);
            AddElement(XML_INTERVAL_NAME, info.Interval, rootElement);
            AddElement(XML_EFFECT_NAME, info.Effect, rootElement);

            XElement contentsElement = new XElement(XML_CONENTS_NAME);
            // Each media ID becomes one media_id child in list order, and an empty list still
            // writes an empty contents element.
            info.MediaIdList.ForEach(x =>
            {
                AddElement(XML_MEDIA_ID_NAME, x, contentsElement);
            });

            rootElement.Add(contentsElement);

            // The playlist ID is both stored inside the file and used as its number, so ID 4 goes
            // to Playlist4.xml.
            Save(rootElement, info.PlaylistID);
        }

        /// <summary>
        /// id only chooses the file, and PlaylistID is then overwritten with the value stored
        /// inside it. Fields are assigned as they are read, so a failure partway leaves info partly
        /// updated.
        /// </summary>
        public void LoadAndModify(int id, PlaylistInfo info)
        {
            var rootElement = Load(id);
            info.PlaylistID = LoadElementInt(rootElement, XML_ID_NAME);
            info.Interval = LoadElementInt(rootElement, XML_INTERVAL_NAME);
            info.Effect = LoadElementInt(rootElement, XML_EFFECT_NAME);
            var contentsElement = rootElement.Element(XML_CONENTS_NAME);
            if(contentsElement == null)
            {
                throw new XmlElementException(this, XML_CONENTS_NAME);
            }

            // The list is cleared only after the contents element has been found. If a media ID
            // then fails to parse, the list keeps the IDs read before it.
            info.MediaIdList.Clear();

            try
            {
                var contents = contentsElement.Elements(XML_MEDIA_ID_NAME);
                foreach (var media in contents)
                {
                    info.MediaIdList.Add(int.Parse(media.Value));
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                throw new XmlElementException(this, XML_MEDIA_ID_NAME);
            }
        }
    }
}
