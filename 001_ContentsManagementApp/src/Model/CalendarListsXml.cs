/*
 * Keeps an index of which monthly timetable files exist, stored as one XML file under the
 * projector's CONFIG\TIMETABLE folder. Export writes one monthly element per key of the schedule
 * list, holding the relative path that MonthEventXml derives from that year-month, then saves.
 * Import loads the file and turns each path back into a year-month int through MonthEventXml, so
 * both directions depend on the same path scheme.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// タイムテーブルの月別XMLファイルの一覧をXMLに保持する。
    /// </summary>
    public class CalendarListsXml : BaseXml
    {
        private const string XML_FOLDER = "\\CONFIG\\TIMETABLE";
        private const string XML_FILEBASE = "CalendarLists";
        private readonly string XML_ROOT_NAME = "calendar_lists";
        private readonly string XML_MONTHLY_NAME = "monthly";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="projectorFolder">プロジェクターのフォルダ</param>
        public CalendarListsXml(string projectorFolder) :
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
            return new CalendarListsXml(projectorFolder);
        }

        /// <summary>
        /// 月別スケジュールファイルの一覧をXMLに保持する。
        /// </summary>
        /// <param name="scheduleInfoList">保存するスケジュール</param>
        public void Export(ScheduleInfoList scheduleInfoList)
        {
            XElement rootElement = new XElement(XML_ROOT_NAME);
            foreach (var item in scheduleInfoList)
            {
                // Entries follow the enumeration order of scheduleInfoList; an empty list saves a
                // root element with no children.
                AddElement(XML_MONTHLY_NAME, MonthEventXml.GetRelativePathName(item.Key), rootElement);
            }
            Save(rootElement);
        }

        /// <summary>
        /// 読み込み、記録されている年月のリストを返す
        /// </summary>
        /// <returns>年月のリスト</returns>
        public List<int> Import()
        {
            List<int> list = new List<int>();
            XElement rootElement = Load();
            foreach (XElement element in rootElement.Elements(XML_MONTHLY_NAME))
            {
                // A root without monthly elements gives an empty list; values come back in
                // document order.
                int yearMonth = MonthEventXml.GetYearMonthFromRelativePathName(this, element.Value);
                list.Add(yearMonth);
            }
            return list;
        }
    }
}
