/*
 * Stores the content catalogue, a list of MediaInfo records, in one XML file under the projector's
 * MEDIA folder and reads it back. Export turns each record into a media element through
 * MakeMediaInfoElement and saves once; Import loads the root and rebuilds a record from each media
 * element through LoadMediaInfoElment, keeping document order. The two helpers agree on the
 * conditional entries: file_path2 and play_time are written only in some cases and read under
 * matching conditions.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// コンテンツ情報をXMLに保持する。
    /// </summary>
    public class MedialistXml : BaseXml
    {
        #region XMLテーブル名

        // コンテンツ情報
        private const string XML_ROOT_NAME = "medialist";
        private const string XML_MEDIA_NAME = "media";
        private const string XML_MEDIA_ID_NAME = "media_id";
        /// <summary>
        /// file_path2 and original_name are read with a null default; the other fields are read
        /// without one.
        /// </summary>
        private const string XML_FILE_PATH_NAME = "file_path";
        private const string XML_FILE_PATH2_NAME = "file_path2";
        private const string XML_FILE_TYPE_NAME = "file_type";
        private const string XML_THUMBNAIL_PATH_NAME = "thumbnail_path";
        private const string XML_PLAY_TIME_NAME = "play_time";
        private const string XML_ORIGINAL_NAME = "original_name";

        #endregion

        #region XMLファイル名関連

        private const string XML_FOLDER = "\\MEDIA";
        private const string XML_FILEBASE = "Medialist";

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="projectorFolder">プロジェクターのフォルダ</param>
        public MedialistXml(string projectorFolder) : 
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
            return new MedialistXml(projectorFolder);
        }

        /// <summary>
        /// コンテンツ情報リストをXMLに保持する。
        /// </summary>
        /// <param name="mediaInfoList">保存するコンテンツ情報リスト</param>
        public void Export(List<MediaInfo> mediaInfoList)
        {
            XElement _rootElement = new XElement(XML_ROOT_NAME);
            mediaInfoList.ForEach(x => _rootElement.Add(MakeMediaInfoElement(x)));
            Save(_rootElement);
        }

        /// <summary>
        /// コンテンツ情報リストをXMLから復元する。
        /// </summary>
        /// <returns>コンテンツ情報リスト</returns>
        public List<MediaInfo> Import()
        {
            XElement _rootElement = Load();
            List<MediaInfo> list = new List<MediaInfo>();
            foreach (XElement element in _rootElement.Elements(XML_MEDIA_NAME))
            {
                list.Add(LoadMediaInfoElment(element));
            }
            return list;
        }

        private XElement MakeMediaInfoElement(MediaInfo info)
        {
            XElement element = new XElement(XML_MEDIA_NAME);
            AddElement(XML_MEDIA_ID_NAME, info.MediaID, element);
            AddElement(XML_FILE_PATH_NAME, info.RelativeFilePath, element);
            // file_path2 is written only when RelativeFilePath2 is non-empty, so records without a
            // second path have no such element.
            if(!string.IsNullOrEmpty(info.RelativeFilePath2))
                AddElement(XML_FILE_PATH2_NAME, info.RelativeFilePath2, element);
            AddElement(XML_FILE_TYPE_NAME, info.MediaType.ToString(), element);
            AddElement(XML_THUMBNAIL_PATH_NAME, info.RelativeThumbnailPath, element);
            // play_time exists only for Movie records; Import reads it under the same condition
            // and uses 0 for every other category.
            if (info.MediaType == MediaInfo.Category.Movie)
                AddElement(XML_PLAY_TIME_NAME, info.PlayTime, element);
            AddElement(XML_ORIGINAL_NAME, info.OrgFileName, element);

            return element;
        }

        private MediaInfo LoadMediaInfoElment(XElement rootElement)
        {
            int mediaId = LoadElementInt(rootElement, XML_MEDIA_ID_NAME);
            // The category is read before the paths because it decides whether play_time is read;
            // the text written by MediaType.ToString() is mapped back by
            // MediaInfo.ConvertCategory.
            MediaInfo.Category category = MediaInfo.ConvertCategory(LoadElementString(rootElement, XML_FILE_TYPE_NAME));
            string filePath = LoadElementString(rootElement, XML_FILE_PATH_NAME);
            string thumbnailPath = LoadElementString(rootElement, XML_THUMBNAIL_PATH_NAME);
            int playTime = 0;
            if (category == MediaInfo.Category.Movie)
                playTime = LoadElementInt(rootElement, XML_PLAY_TIME_NAME);

            string orgFileName = LoadElementString(rootElement, XML_ORIGINAL_NAME, null);
            string filepath2 = LoadElementString(rootElement, XML_FILE_PATH2_NAME, null);
            // A missing, empty or whitespace-only file_path2 becomes null, which matches Export
            // writing nothing for such a value on the next save.
            if (string.IsNullOrWhiteSpace(filepath2))
                filepath2 = null;
            return new MediaInfo(category, mediaId, filePath, thumbnailPath, playTime, orgFileName,filepath2);
        }
    }
}
