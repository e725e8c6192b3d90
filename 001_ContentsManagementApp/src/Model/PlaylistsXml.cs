/*
 * Reads and writes LIST\Playlists.xml under a project folder, which summarizes every playlist as
 * one playlist element each. Export turns the collection into elements in order and saves them.
 * Import loads the file and turns each element back into a PlaylistInfo, failing as a whole if any
 * one is incomplete.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Linq;

namespace ContentsManagementApp.Model
{
    /// <summary>
    ///     プレイリストの一覧情報ファイル(.Playlists.xml)の入出力を行うクラス
    ///
    ///     <code>
    ///     Public Member functions
    ///         void Export(ObservableCollection)
    ///         List Import()
    ///     Impl Memebr functions
    ///         XElement MakePlaylistInfoElement(PlaylistInfo)
    ///         PlaylistInfo LoadPlaylistElment(XElement)
    ///     relative Class
    ///         PlaylistInfo : Model/Playlist.cs
    ///     </code>
    ///
    ///
    /// </summary>
    /// <example>
    ///     sample:
    ///     <code>
    ///         PlaylistsXml writer = new PlaylistsXml(@".\");
    ///         writer.Export(list);
    ///     </code>
    /// </example>
    public class PlaylistsXml : BaseXml
    {
        #region Xml Description
        private const string XML_ROOT_NAME = "playlists";
        private const string XML_PLAY_LIST_NAME = "playlist";
        
        private const string XML_PLAY_LIST_ID_NAME = "playlist_id";
        private const string XML_NAME_NAME = "name";
        private const string XML_TOTAL_TIME_NAME = "total_time";
        private const string XML_FILTER_ID_NAME = "filter_id";
        private const string XML_DO_FILTER_NAME = "do_filter";
        private const string XML_DO_LOOP_NAME = "do_loop";
        private const string XML_THUMBNAIL_PATH_NAME = "thumbnail_path";
        private const string XML_FOLDER = @"\LIST";
        private const string XML_FILEBASE = "Playlists";
        #endregion

        public PlaylistsXml(string projectorFolder)
           : base(projectorFolder + XML_FOLDER, XML_FILEBASE)
        {
        }

        protected override BaseXml CreateInstance(string projectorFolder)
        {
            return new PlaylistsXml(projectorFolder);
        }

       
        public void Export(ObservableCollection<PlaylistInfo> _playlists)
        {
            XElement rootElement = new XElement(XML_ROOT_NAME);
            // The collection's order is kept in the file, and Import returns the playlists in that
            // same order.
            foreach (var playlist in _playlists)
            {
                rootElement.Add(MakePlaylistInfoElement(playlist));
            }

            Save(rootElement, InvalidIndex);
        }

        public List<PlaylistInfo> Import()
        {
            var playlists = new List<PlaylistInfo>();
            // A missing file throws XmlFileIOException, and a root with no playlist elements
            // yields an empty list.
            var rootElement = Load(InvalidIndex);
            var elements = rootElement.Elements(XML_PLAY_LIST_NAME);
            foreach (var element in elements)
            {
                playlists.Add(LoadPlaylistElment(element));
            }

            return playlists;
        }

        private XElement MakePlaylistInfoElement(PlaylistInfo _info)
        {
            var element = new XElement(XML_PLAY_LIST_NAME);
            AddElement(XML_PLAY_LIST_ID_NAME, _info.PlaylistID, element);
            AddElement(XML_NAME_NAME, _info.PlaylistName, element);
            AddElement(XML_TOTAL_TIME_NAME, _info.TotalTime, element);
            // Only the filter's ID is stored here; the filter's own settings are exported and
            // imported separately by this ID.
            AddElement(XML_FILTER_ID_NAME, _info.Filter.FilterID, element);
            // Both flags go through the bool overload of AddElement, so they are written as 1 or
            // 0.
            AddElement(XML_DO_FILTER_NAME, _info.IsDoFilter, element);
            AddElement(XML_DO_LOOP_NAME, _info.IsLoop, element);
            AddElement(XML_THUMBNAIL_PATH_NAME, _info.ThumbnailPath, element);

            return element;
        }

        private PlaylistInfo LoadPlaylistElment(XElement _playlistElement)
        {
            // Every element read here is required, so one missing or malformed value throws
            // XmlElementException for the whole Import. The nested Filter initializer sets
            // FilterID on the Filter object that PlaylistInfo already holds rather than assigning
            // a new one, so Filter must be non-null after construction. The other filter fields
            // keep their defaults.
            return new PlaylistInfo()
            {
                PlaylistID = LoadElementInt(_playlistElement, XML_PLAY_LIST_ID_NAME),
                PlaylistName = LoadElementString(_playlistElement, XML_NAME_NAME),
                Filter = {FilterID = LoadElementInt(_playlistElement, XML_FILTER_ID_NAME)},
                IsDoFilter = LoadElementBool(_playlistElement, XML_DO_FILTER_NAME),
                IsLoop = LoadElementBool(_playlistElement, XML_DO_LOOP_NAME),
                ThumbnailPath = LoadElementString(_playlistElement, XML_THUMBNAIL_PATH_NAME)
            };
        }
    }
}
