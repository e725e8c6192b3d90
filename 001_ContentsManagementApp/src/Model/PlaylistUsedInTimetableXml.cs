/*
 * Records, for each playlist ID from 1 to 50 used anywhere in a ScheduleInfoList, the relative
 * paths of the month files that use it. The result is saved as PlaylistUsedInTimetable.xml beside
 * those month files. Export first collects a per-playlist list of year-month keys, then emits one
 * playlist element per used ID.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// 月間スケジュールで使用しているプレイリストを記録したXML
    /// </summary>
    public class PlaylistUsedInTimetableXml :BaseXml
    {
        // 自身のファイルが配置されているフォルダの名前
        private const string XML_FOLDER = @"\CONFIG\TIMETABLE";

        // 自身のファイル名
        private const string XML_FILEBASE = @"PlaylistUsedInTimetable";

        // XMLファイル内の要素名
        private readonly string XML_ROOT_NAME = @"used_playlists";
        private readonly string XML_PLAYLIST_NAME = @"playlist";
        private readonly string XML_PLAYLIST_ID_NAME = @"playlist_id";
        private readonly string XML_MONTHLY_NAME = @"monthly";


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="projectFolder">ベースフォルダ</param>
        public PlaylistUsedInTimetableXml(string projectFolder) :
            base(projectFolder + XML_FOLDER, XML_FILEBASE, ".xml")
        {
        }


        /// <summary>
        /// BaseXmlのCreateInstanceの実装
        /// </summary>
        /// <param name="pathProjRoot"></param>
        /// <returns></returns>
        protected override BaseXml CreateInstance(string pathProjRoot)
        {
            return new PlaylistUsedInTimetableXml(pathProjRoot);
        }


        /// <summary>
        /// 月間スケジュールリストの情報からのエクスポート
        /// </summary>
        /// <param name="scheduleInfoList">エクスポートしたい月間スケジュールリスト情報</param>
        public void Export(ScheduleInfoList scheduleInfoList)
        {
            // プレイリストを使用実績を記録するフラグ群
            bool[] usedFlag = new bool[50];

            // プレイリスト単位の月間スケジュール一覧のリストを用意する
            List<int>[] playlistWithMonthlyEvent = new List<int>[50];
            for (int i = 0; i < 50; i++)
            {
                playlistWithMonthlyEvent[i] = new List<int>();
            }

            // 月間スケジュール単位のプレイリストの使用状況を調べていく
            foreach (KeyValuePair<int, List<DayScheduleInfo>> dayScheduleInfoList in scheduleInfoList)
            {
                // Flags are reset for each month because UpdateUsedPlaylistFlag only ever sets
                // entries to true. Without the reset, a playlist would be credited to every later
                // month as well.
                System.Array.Clear(usedFlag, 0, usedFlag.Length);

                // Each day marks usedFlag[PlaylistId - 1]; the array holds 50 flags, matching IDs
                // 1 to 50.
                dayScheduleInfoList.Value.ForEach(x => x.UpdateUsedPlaylistFlag(usedFlag));

                // 使用しているプレイリストの月間スケジュールとの関連付けを行う
                for (int i = 0; i < 50; i++)
                {
                    if(usedFlag[i])
                    {
                        // Months arrive in ascending key order from the sorted list, so each
                        // playlist's month list is ascending too.
                        playlistWithMonthlyEvent[i].Add(dayScheduleInfoList.Key);
                    }
                }
            }

            // プレイリスト単位の月間スケジュールの関連付けを出力する
            XElement usedPlaylists = new XElement(XML_ROOT_NAME);

            for (int i = 0; i < 50; i++)
            {
                // Playlists used in no month get no element at all.
                if (playlistWithMonthlyEvent[i].Count > 0)
                {
                    // エクスポート
                    XElement playlist = new XElement(XML_PLAYLIST_NAME);

                    AddElement(XML_PLAYLIST_ID_NAME, i + 1, playlist);
                    // Index i stands for ID i + 1. E.g. if ID 3 is used in 203005 and 203006, its
                    // element holds playlist_id 3 and two monthly entries,
                    // CONFIG/TIMETABLE/203005.xml and CONFIG/TIMETABLE/203006.xml.
                    playlistWithMonthlyEvent[i].ForEach(x => AddElement(XML_MONTHLY_NAME, MonthEventXml.GetRelativePathName(x), playlist));
                    usedPlaylists.Add(playlist);
                }
            }
            Save(usedPlaylists, InvalidIndex);
        }
    }
}
