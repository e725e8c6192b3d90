/*
 * Saves the timetable as several XML files and reads the in-period part back. Export writes the
 * calendar index through CalendarListsXml, the playlist usage through PlaylistUsedInTimetableXml,
 * then one MonthEventXml file per month, raising XmlExpoted after each file so a listener can
 * measure progress against GetExportFileCount. Import reads the index, keeps the year-months
 * inside the period of a new ScheduleInfoList, and loads only those month files.
 */
using System;
using System.Collections.Generic;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// タイムテーブルのXMLファイルの入出力を行うクラス
    /// カレンダー期間のXMLはムダが大きいので保存時は月単位のXMLに
    /// 分割して出力する。
    /// </summary>
    public class TimetableXmlManager
    {
        #region プロパティ
        /// <summary>
        /// Projector root handed to every XML class this manager creates.
        /// </summary>
        string _projectorFolder { get; }
        #endregion

        #region イベント
        public event EventHandler XmlExpoted;
        #endregion

        #region コントラクタ
        /// <summary>
        /// コントラクタ
        /// </summary>
        /// <param name="projectorFolder">プロジェクターのフォルダ</param>
        public TimetableXmlManager(string projectorFolder)
        {
            _projectorFolder = projectorFolder;
        }
        #endregion

        #region パブリックメソッド
        /// <summary>
        /// 保存時のXMLファイルの個数を求める
        /// 保存した場合に総数が求められるので、イベント発生の際の分母にするための関数。
        /// +2はカレンダーID一覧とプレイリスト使用状況のファイル個数
        /// </summary>
        /// <param name="scheduleInfoList">保存する内容</param>
        /// <returns>XMLファイルの個数</returns>
        public static int GetExportFileCount(ScheduleInfoList scheduleInfoList)
        {
            // One file per month plus the index and the usage file; 12 months give 14, matching
            // the 14 XmlExpoted events Export raises.
            return 2 + scheduleInfoList.Count;
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="scheduleInfoList">保存する内容</param>
        public void Export(ScheduleInfoList scheduleInfoList)
        {
            // カレンダーID一覧を計算しながらスケジュールを出力
            CalendarListsXml idsXml = new CalendarListsXml(_projectorFolder);
            idsXml.Export(scheduleInfoList);
            this.XmlExpoted?.Invoke(this, EventArgs.Empty);

            // プレイリスト使用状況出力
            PlaylistUsedInTimetableXml playlistUsedInTimetableXml = new PlaylistUsedInTimetableXml(_projectorFolder);
            playlistUsedInTimetableXml.Export(scheduleInfoList);
            this.XmlExpoted?.Invoke(this, EventArgs.Empty);

            // 月毎のスケジュール出力
            foreach (var item in scheduleInfoList)
            {
                MonthEventXml monthEventXml = new MonthEventXml(_projectorFolder, item.Key);
                monthEventXml.Export(item.Value);
                this.XmlExpoted?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// ロードし、カレンダー期間内のタイムテーブル情報のみ返す
        /// </summary>
        /// <param name="exitsPlaylistFlag">プレイリストIDが存在するか</param>
        /// <returns>カレンダー期間内のタイムテーブル情報</returns>
        public ScheduleInfoList Import(bool[] exitsPlaylistFlag)
        {
            ScheduleInfoList result = new ScheduleInfoList();
            // The period comes from a freshly constructed ScheduleInfoList; its start and end are
            // compared with each stored year-month as ints, inclusive at both ends.
            int start = MonthEventXml.CalcYearMonth(result.PeriodStartDate.Year, result.PeriodStartDate.Month);
            int end = MonthEventXml.CalcYearMonth(result.PeriodEndDate.Year, result.PeriodEndDate.Month);

            CalendarListsXml idsXml = new CalendarListsXml(_projectorFolder);
            foreach (var yearMonth in idsXml.Import())
            {
                if (start <= yearMonth && yearMonth <= end)
                {
                    MonthEventXml monthlyXml = new MonthEventXml(_projectorFolder, yearMonth);
                    // exitsPlaylistFlag is passed unchanged to every month import.
                    List<DayScheduleInfo> list = monthlyXml.Import(exitsPlaylistFlag);
                    // Months whose file yields no day schedules are left out of the result.
                    if (list.Count > 0)
                    {
                        result.AddMonthList(yearMonth, list);
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
