/*
 * Reads and writes one month's schedule as an XML file under CONFIG/TIMETABLE, named by a
 * six-digit year-month number. It also supplies static helpers that pack a year and month into
 * that number and map it to and from file names. Export sorts the days and writes one day_event
 * element per day, holding its day number, lock flag, and event elements with start and end times
 * as HH:MM text plus a playlist ID. Import reads the file back and drops events whose playlist ID
 * is outside 1 to 50 or not flagged as existing. It also drops days outside the month and days
 * left with no events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// 月次スケジュールを読み書きする情報 XML
    /// </summary>
    public class MonthEventXml : BaseXml
    {
        // XML要素の名前
        private const string XML_ROOT_NAME = "month_event";
        /// <summary>
        /// These are the element names Export writes and Import reads; renaming any of them stops
        /// files already saved from loading.
        /// </summary>
        private const string DAY_EVENT_NAME = "day_event";
        private const string DAY_NAME = "day";
        private const string LOCK_NAME = "lock";
        private const string EVENT_NAME = "event";
        private const string START_TIME_NAME = "start_time";
        private const string END_TIME_NAME = "end_time";
        private const string PLAYLIST_ID_NAME = "playlist_id";

        // XMLファイルが配置される相対パス名
        private const string RELATIVE_FOLDER = "CONFIG/TIMETABLE/";

        // XMLファイルが配置されるフォルダの名前
        private const string XML_FOLDER = @"\CONFIG\TIMETABLE";


        /// <summary>
        /// 年と月数字から年月整数值を算出する
        /// </summary>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <returns></returns>
        public static int CalcYearMonth(int year, int month)
        {
            // Packs year and month into one decimal number with the month in the last two digits,
            // e.g. 2030 and 5 give 203005. ScheduleInfoList uses this as its sorted key, and the
            // keys order chronologically as long as the month is 1 to 12.
            return year * 100 + month;
        }


        /// <summary>
        /// 年月整数値から年を取り出す
        /// </summary>
        /// <param name="yearMonth">年月整数値</param>
        /// <returns>年</returns>
        public static int CalcYear(int yearMonth)
        {
            // Integer division drops the two month digits: 203005 / 100 is 2030.
            return yearMonth / 100;
        }


        /// <summary>
        /// 年月整数値から月を取り出す
        /// </summary>
        /// <param name="yearMonth">年月整数値</param>
        /// <returns>月</returns>
        public static int CalcMonth(int yearMonth)
        {
            // The remainder keeps the last two digits: 203005 % 100 is 5.
            return yearMonth % 100;
        }


        /// <summary>
        /// 年月整数値の妥当性を検査
        /// </summary>
        /// <param name="yearMonth">検査したい年月整数値</param>
        /// <returns>妥当なら真、異常なら偽</returns>
        private static bool IsValidYearMonth(int yearMonth)
        {
            int year = CalcYear(yearMonth);
            int month = CalcMonth(yearMonth);
            // Accepts only years 2000 to 2099 and months 1 to 12, so 209913 (month 13) and 199912
            // are both rejected.
            return 2000 <= year && year <= 2099 && 1 <= month && 12 >= month;
        }


        // このインスタンスで扱う年月
        private int event_yearMonth { get; }


        /// <summary>
        /// 年月整数値からの6桁数字文字列生成
        /// </summary>
        /// <param name="yearMonth">年月整数値</param>
        /// <returns>6桁数字文字列</returns>
        public static string GetBaseNameString(int yearMonth)
        {
            // D6 pads to at least six digits, so every valid year-month gives exactly six, e.g.
            // 203005 gives "203005". This string is the file base name.
            return yearMonth.ToString("D6");
        }


        /// <summary>
        /// 年月整数値からの相対パス名生成
        /// </summary>
        /// <param name="yearMonth">年月整数値</param>
        /// <returns>相対パス名</returns>
        public static string GetRelativePathName(int yearMonth)
        {
            // For 203005 this gives "CONFIG/TIMETABLE/203005.xml", the form that
            // GetYearMonthFromRelativePathName parses back.
            return RELATIVE_FOLDER + GetBaseNameString(yearMonth) + ".xml";
        }


        /// <summary>
        /// 相対パス名から年月整数値の生成
        /// </summary>
        /// <param name="loader"></param>
        /// <param name="relativeName"></param>
        /// <returns></returns>
        /// <exception cref="BaseXml.XmlFormatException"></exception>
        public static int GetYearMonthFromRelativePathName(CalendarListsXml loader, string relativeName)
        {
            // 有効な文字列でないか
            if (relativeName == null)
            {
                throw new BaseXml.XmlFormatException(loader, "MonthEventXml path name is null.");
            }

            // 不正な文字列
            if (!relativeName.StartsWith(RELATIVE_FOLDER, true, null) ||
                relativeName.Length < RELATIVE_FOLDER.Length + 6)
            {
                // Reached when the name does not start with the folder prefix (compared ignoring
                // case) or is too short to hold six characters after it.
                throw new BaseXml.XmlFormatException(loader, "Illegal MonthEventXml path name: " + relativeName);
            }

            // 年月数値を抽出
            string yearMonthStr = relativeName.Substring(RELATIVE_FOLDER.Length, 6);
            int yearMonth = 0;
            // Only the six characters after the prefix are read, and anything after them, such as
            // the extension, is not looked at, so "CONFIG/TIMETABLE/203005.xml" yields 203005.
            // Text that parses but is out of range, like 209913, fails the same way as non-digits.
            if (!int.TryParse(yearMonthStr, out yearMonth) || !IsValidYearMonth(yearMonth))
            {
                throw new BaseXml.XmlFormatException(loader, "Illegal MonthEventXml path name: " + relativeName);
            }
            return yearMonth;
        }


        /// <summary>
        /// このクラスで扱うXMLファイルのうち、年月が異常値のファイルをプロジェクトフォルダから削除する
        /// </summary>
        /// <param name="projectorFolder">投影機プロジェクトフォルダのパス</param>
        /// <returns>成功すればtrue、失敗すればfalse</returns>
        public static bool RemoveAllXml(string projectorFolder)
        {
            try
            {
                // A missing folder makes GetFiles throw DirectoryNotFoundException, which is an
                // IOException, so the method returns false.
                string[] xmlPaths = Directory.GetFiles(Path.Combine(projectorFolder, RELATIVE_FOLDER), "*.xml");

                foreach (string xmlPath in xmlPaths)
                {
                    // ファイル名が6桁か
                    string filebase = Path.GetFileNameWithoutExtension(xmlPath);
                    // Names that are not six characters long, such as the PlaylistUsedInTimetable
                    // file kept in the same folder, are left alone.
                    if (filebase.Length != 6)
                    {
                        continue;
                    }

                    // 数値として読めて、年月として異常値なら削除する
                    int yearMonth = 0;
                    // Only six-character names that parse as a number and fail IsValidYearMonth
                    // are deleted. Valid months and non-numeric names stay, so 209913.xml goes
                    // while 203005.xml remains.
                    if (int.TryParse(filebase, out yearMonth) && !IsValidYearMonth(yearMonth))
                    {
                        FileSystemUtil.SafeDeleteFile(xmlPath, false);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // An IO or access error stops the scan partway; files deleted before it stay
                // deleted.
                return false;
            }
            return true;
        }



        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="projectorFolder">投影機プロジェクトフォルダパス</param>
        /// <param name="yearMonth">年月整数値</param>
        public MonthEventXml(string projectorFolder, int yearMonth) :
            base(projectorFolder + XML_FOLDER, GetBaseNameString(yearMonth), ".xml")
        {
            // The year-month is kept so that Import knows the month length and CreateInstance can
            // rebuild for another folder.
            event_yearMonth = yearMonth;
        }


        /// <summary>
        /// BaseXmlのCreateInstanceの実装
        /// </summary>
        /// <param name="projectorFolder"></param>
        /// <returns></returns>
        protected override BaseXml CreateInstance(string projectorFolder)
        {
            // Builds the same month's file object rooted at a different project folder.
            return new MonthEventXml(projectorFolder, event_yearMonth);
        }


        /// <summary>
        /// 指定した月次スケジュールのスケジュール情報リストのエクスポート
        /// </summary>
        /// <param name="monthSchedule">エクスポートしたい月次スケジュールのスケジュール情報リスト</param>
        public void Export(List<DayScheduleInfo> monthSchedule)
        {
            // Sorts the caller's list in place by Day through DayScheduleInfo.CompareTo, so days
            // are written in ascending order and the caller also sees the reordered list.
            monthSchedule.Sort();

            // エクスポート
            XElement monthEvent = new XElement(XML_ROOT_NAME);
            foreach (DayScheduleInfo dayScheduleInfo in monthSchedule)
            {
                monthEvent.Add(MakeDayEventElement(dayScheduleInfo));
            }
            Save(monthEvent, InvalidIndex);
        }


        /// <summary>
        /// 月次スケジュールを読み込みスケジュール情報リストを返す
        /// </summary>
        /// <returns>読み込みに成功したスケジュール情報リスト</returns>
        public List<DayScheduleInfo> Import(bool[] existsPlaylistFlag)
        {
            // The month length bounds the accepted day numbers, e.g. 30 for month 4 and 29 for a
            // leap-year month 2.
            int lastDay = DateTime.DaysInMonth(CalcYear(event_yearMonth), CalcMonth(event_yearMonth));

            // 読み込み
            XElement monthEvent = Load(InvalidIndex);
            List<DayScheduleInfo> monthEventList = new List<DayScheduleInfo>();
            // Only day_event children directly under the root element are read; other elements are
            // ignored.
            foreach (XElement dayEventElement in monthEvent.Elements(DAY_EVENT_NAME))
            {
                DayScheduleInfo dayEventInfo = LoadDayEventElement(dayEventElement, existsPlaylistFlag);

                // 異常値のスケジュールは捨てる
                if (dayEventInfo.Day < 1 || dayEventInfo.Day > lastDay)
                {
                    // Days outside the month, such as day 31 in a 30-day month, are dropped.
                    continue;
                }

                // 正常に読み込めたスケジュールのみ登録（空のスケジュールは登録しない）
                if (dayEventInfo.Count > 0)
                {
                    // A day whose events were all filtered out in LoadDayEventElement has Count 0
                    // and is dropped here, so its lock flag is not kept either.
                    monthEventList.Add(dayEventInfo);
                }
            }

            return monthEventList;
        }


        /// <summary>
        /// 指定した「ある日のスケジュール情報」XML要素の生成
        /// </summary>
        /// <param name="info">生成したい「ある日のスケジュール情報」</param>
        /// <returns>生成した「ある日のスケジュール情報」XML要素</returns>
        private XElement MakeDayEventElement(DayScheduleInfo info)
        {
            XElement dayEvent = new XElement(DAY_EVENT_NAME);
            AddElement(DAY_NAME, info.Day, dayEvent);
            AddElement(LOCK_NAME, info.IsLocked, dayEvent);
            // Events are written in stored order; AddEvent and ModifyEvent keep that order sorted
            // by start time.
            foreach (EventInfo eventInfo in info) // スケジュールイベント情報をExportする
            {
                dayEvent.Add(MakeEventElement(eventInfo));
            }
            return dayEvent;
        }


        /// <summary>
        /// 指定した「時刻文字列」を読んで、時刻情報に変換する
        /// </summary>
        /// <param name="element">読み込みたい要素を含む親要素</param>
        /// <param name="elementName">読み込みたい要素の名前</param>
        /// <returns>結果</returns>
        /// <exception cref="BaseXml.XmlFormatException">XMLの要素が異常な場合に発生する例外</exception>
        private int LoadElementDateTime(XElement element, string elementName)
        {
            // 時刻文字列を読む
            string hourMinText = LoadElementString(element, elementName);

            // 時と分に分解
            int hour, min;
            try
            {
                // Expects text like "09:30": characters 0-1 give the hour and 3-4 the minute, here
                // 9 and 30. The character between them is not checked.
                hour = int.Parse(hourMinText.Substring(0, 2));
                min = int.Parse(hourMinText.Substring(3, 2));
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                throw new BaseXml.XmlFormatException(this, elementName + " is invalid value: " + hourMinText);
            }
            // Negative parts and minutes over 59 are rejected; hours of 24 or more pass on to the
            // rounding below.
            if (hour < 0 || min < 0 || min > 59)
            {
                throw new BaseXml.XmlFormatException(this, elementName + " is invalid value: " + hourMinText);
            }

            // 24時以降は24:00に丸める
            if (hour >= 24)
            {
                // Any time from 24:00 on becomes 24:00, which is 1440 minutes, so "25:10" reads as
                // 1440.
                hour = 24;
                min = 0;
            }

            // Returns minutes since 0:00, e.g. 9:30 gives 570.
            return TimeTableUtil.CalcHourMinTime(hour, min);
        }


        /// <summary>
        /// 指定した「スケジュールイベント情報」XML要素の生成
        /// </summary>
        /// <param name="info">生成したい「スケジュールイベント情報」</param>
        /// <returns>生成した「スケジュールイベント情報」XML要素</returns>
        private XElement MakeEventElement(EventInfo info)
        {
            XElement eventInfo = new XElement(EVENT_NAME);
            // StartTimeStr and EndTimeStr produce zero-padded HH:MM text (570 becomes "09:30",
            // 1440 becomes "24:00"), which is the shape LoadElementDateTime parses.
            AddElement(START_TIME_NAME, info.StartTimeStr, eventInfo);
            AddElement(END_TIME_NAME, info.EndTimeStr, eventInfo);
            AddElement(PLAYLIST_ID_NAME, info.PlaylistId, eventInfo);
            return eventInfo;
        }


        /// <summary>
        /// 「ある日のスケジュール情報」XML要素の読み込み
        /// </summary>
        /// <param name="dayEventElement">「ある日のスケジュール情報」XML要素</param>
        /// <param name="existsPlaylistFlag"></param>
        /// <returns>読み込んだスケジュール情報。プレイリストが無効なイベント情報は登録されていない</returns>
        private DayScheduleInfo LoadDayEventElement(XElement dayEventElement, bool[] existsPlaylistFlag)
        {
            // A new DayScheduleInfo starts unlocked with no events; the lock is then read from the
            // file.
            DayScheduleInfo dayScheduleInfo = new DayScheduleInfo(LoadElementInt(dayEventElement, DAY_NAME));
            dayScheduleInfo.IsLocked = LoadElementBool(dayEventElement, LOCK_NAME);

            // イベント群をループする
            foreach (XElement eventElement in dayEventElement.Elements(EVENT_NAME))
            {
                // プレイリストIDが範囲外のイベント、プレイリストが存在しないイベントは捨てる
                EventInfo eventInfo = LoadEventElement(eventElement);
                // The range check runs first, so the index PlaylistId - 1 is never negative or
                // past 49, and existsPlaylistFlag needs at least 50 entries. For ID 3 the flag
                // read is existsPlaylistFlag[2].
                if (eventInfo.PlaylistId >= 1 && eventInfo.PlaylistId <= 50
                    && existsPlaylistFlag[eventInfo.PlaylistId - 1])
                {
                    // AddEvent re-sorts by start time, so the order of events in the file does not
                    // matter.
                    dayScheduleInfo.AddEvent(eventInfo);
                }
            }
            return dayScheduleInfo;
        }


        /// <summary>
        /// スケジュールイベント情報の読み込み
        /// </summary>
        /// <param name="eventElement">スケジュールイベント情報を含む親要素</param>
        /// <returns>読み込んだイベント情報</returns>
        private EventInfo LoadEventElement(XElement eventElement)
        {
            // 要素の読み込み
            int startHourMin = LoadElementDateTime(eventElement, START_TIME_NAME);
            int endHourMin = LoadElementDateTime(eventElement, END_TIME_NAME);
            int playlistId = LoadElementInt(eventElement, PLAYLIST_ID_NAME);

            return new EventInfo(startHourMin, endHourMin, playlistId);
        }
    }
}
