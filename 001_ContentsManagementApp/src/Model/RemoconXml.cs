/*
 * Persists the mapping from playlist IDs to IR remote-control numbers in one XML file under the
 * projector's CONFIG folder. Export writes one pair element per entry, ordered by remote number,
 * and saves; Import reads the pairs back into a dictionary keyed by playlist ID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// プロジェクター IRリモコン認識用番号情報をXMLで保持する。
    /// </summary>
    public class RemoconXml : BaseXml
    {
        #region XMLテーブル名

        // リモコン認識番号情報
        private const string XML_ROOT_NAME = "remocon";
        private const string XML_PAIR_NAME = "pair";
        private const string XML_REMOCON_NUMBER_NAME = "remocon_number";
        private const string XML_PLAYLIST_ID_NAME = "playlist_id";

        #endregion

        #region XMLファイル名関連
        private const string XML_FOLDER = "\\CONFIG";
        private const string XML_FILEBASE = "Remocon";
        #endregion
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="projectorFolder">プロジェクターのフォルダ</param>
        public RemoconXml(string projectorFolder) : base(projectorFolder + XML_FOLDER, XML_FILEBASE, ".xml")
        {
        }

        /// <summary>
        /// 複製生成する。
        /// </summary>
        /// <param name="projectorFolder">検索対象プロジェクタールート</param>
        /// <returns>生成したインスタンス</returns>
        protected override BaseXml CreateInstance(string projectorFolder)
        {
            return new RemoconXml(projectorFolder);
        }

        /// <summary>
        /// IRリモコン認識用番号情報をXMLに保持する。
        /// 出力の際は、IRリモコン認識用番号情報（remoconList）の値の順にソートされる。
        /// </summary>
        /// <param name="remoconList">プレイリストID・リモコン認識番号 のペア</param>
        public void Export(Dictionary<int, int> remoconList)
        {
            // OrderBy sorts by remote number ascending and is stable, so playlists sharing a
            // number keep dictionary order; {10: 2, 4: 1} is written as pair(1, 4) then pair(2,
            // 10).
            var orderList = remoconList.OrderBy(x => x.Value); // IR番号の順にソート
            XElement rootElement = new XElement(XML_ROOT_NAME);
             foreach (KeyValuePair<int, int> info in orderList)
            {
                XElement pairElement = new XElement(XML_PAIR_NAME);
                // Inside each pair the remote number comes before the playlist ID; Import looks
                // both up by name, so this order is not relied on when reading.
                AddElement(XML_REMOCON_NUMBER_NAME, info.Value, pairElement);
                AddElement(XML_PLAYLIST_ID_NAME, info.Key, pairElement);
                rootElement.Add(pairElement);
            }
            Save(rootElement);
        }


        /// <summary>
        /// IRリモコン認識用番号の情報をXMLデータから読み込む
        /// </summary>
        /// <returns>プレイリストID・リモコン認識番号 のペア</returns>
        public Dictionary<int, int> Import()
        {
            XElement rootElement = Load();
            Dictionary<int, int> result = new Dictionary<int, int>();
            IEnumerable<XElement> pairElements = rootElement.Elements(XML_PAIR_NAME);
            foreach (XElement pairElement in pairElements)
            {
                // Keys are playlist IDs: Dictionary.Add throws ArgumentException if the file holds
                // the same playlist_id twice, while repeated remote numbers are accepted. A file
                // with no pair elements gives an empty dictionary.
                result.Add(LoadElementInt(pairElement, XML_PLAYLIST_ID_NAME),
                    LoadElementInt(pairElement, XML_REMOCON_NUMBER_NAME)
                );
            }
            return result;
        }
    }
}
