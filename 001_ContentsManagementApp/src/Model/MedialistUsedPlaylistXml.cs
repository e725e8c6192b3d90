/*
 * Records, for each content item, the playlists that use it, in one XML file under the projector's
 * MEDIA folder; the class only writes. Each dictionary entry becomes one medialist element built
 * by MakeUsedMedialistInfoElement, and the root is saved once after every entry is added.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// 複数のプレイリストで使用されているコンテンツ情報をXMLに保持する。
    /// </summary>
    public class MedialistUsedPlaylistXml : BaseXml
    {
        #region XMLテーブル名

        // コンテンツ情報
        private const string XML_ROOT_NAME = "used_medialist";
        private const string XML_MEDIA_LIST_NAME = "medialist";
        private const string XML_MEDIA_ID_NAME = "media_id";
        private const string XML_PLAYLIST_ID_NAME = "playlist_id";

        #endregion

        #region XMLファイル名関連

        private const string XML_FOLDER = "\\MEDIA";
        private const string XML_FILEBASE = "MedialistUsedPlaylist";

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="projectorFolder">プロジェクターのフォルダ</param>
        public MedialistUsedPlaylistXml(string projectorFolder) :
            base(projectorFolder + XML_FOLDER, XML_FILEBASE, ".xml")
        {
        }

        /// <summary>
        /// 複製生成する。
        /// </summary>
        /// <param name="projectorFolder">検索対象プロジェクタールート</param>
        /// <returns>生成したインスタンス</returns>
        protected override BaseXml CreateInstance(string projectorFolder)
        {
            return new MedialistUsedPlaylistXml(projectorFolder);
        }

        /// <summary>
        /// コンテンツ情報をXMLに保持する。
        /// </summary>
        /// <param name="mediaUsedList">コンテンツID・使用しているプレイリストIDリスト のペア</param>
        public void Export(Dictionary<int, List<int>> mediaUsedList)
        {
            XElement rootElement = new XElement(XML_ROOT_NAME);
            foreach (KeyValuePair<int, List<int>> info in mediaUsedList)
            {
                rootElement.Add(MakeUsedMedialistInfoElement(info));
            }
            Save(rootElement);
        }

        /// <summary>
        /// Writes the media ID first, then one playlist_id child per list item in list order; key 5
        /// with [1, 3] gives media_id 5, playlist_id 1, playlist_id 3. An empty list leaves only
        /// media_id, and a null list throws at ForEach.
        /// </summary>
        private XElement MakeUsedMedialistInfoElement(KeyValuePair<int, List<int>> info)
        {
            XElement medialistElement = new XElement(XML_MEDIA_LIST_NAME);
            AddElement(XML_MEDIA_ID_NAME, info.Key, medialistElement);
            info.Value.ForEach(x => AddElement(XML_PLAYLIST_ID_NAME, x, medialistElement));
            return medialistElement;
        }
    }
}
