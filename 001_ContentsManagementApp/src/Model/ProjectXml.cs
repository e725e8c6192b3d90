/*
 * Handles project-wide file operations across all XML kinds in a project folder. It builds the
 * list of source/destination pairs needed to copy a project, removes every project file, or
 * removes only the medialist, playlist summary and filters before an import. Copy entries are only
 * described here, not performed. Playlist and calendar month files are found by first reading the
 * source's playlist summary and calendar list.
 */
using System.Collections.Generic;

namespace ContentsManagementApp.Model
{
    public static class ProjectXml
    {
        /// <summary>
        /// Play style files are numbered from 1 up to this value.
        /// </summary>
        private const int PLAY_STYLE_NUM = 3;

        /// <summary>
        /// プロジェクトをコピーする際に、必要なファイルを追加します。
        /// </summary>
        /// <param name="list">拡張対象のリスト</param>
        /// <param name="srcProjectorFolder">コピー元のファイル</param>
        /// <param name="dstProjectorFolder">コピー先のファイル</param>
        public static void AddCopyFileItem(List<CopyFileItem> list, string srcProjectorFolder, string dstProjectorFolder)
        {
            {
                // Entries for PlayStyle1 to PlayStyle3 are added whether or not those files exist.
                var playStyleXml = new PlayStyleXml(srcProjectorFolder);
                //PlayStyle
                for (int i = 1; i <= PLAY_STYLE_NUM; ++i)
                {
                    list.Add(playStyleXml.CreateCopyEntry(dstProjectorFolder, i));
                }
            }

            {
                // This entry is added without an existence check, whereas the group entry below is
                // added only when its source file exists.
                var remoconXml = new RemoconXml(srcProjectorFolder);
                //Remocon
                list.Add(remoconXml.CreateCopyEntry(dstProjectorFolder));
            }

            {
                var groupXml = new GroupXml(srcProjectorFolder);
                var entry = groupXml.CreateCopyEntry(dstProjectorFolder);
                if(System.IO.File.Exists(entry.SrcPath))
                {
                    list.Add(entry);
                }
            }

            {
                //Playlists
                var writer = new PlaylistsXml(srcProjectorFolder);
                // Import runs on the source summary, so a missing or malformed Playlists.xml
                // throws before the remaining entries are added; entries already added stay in
                // list.
                var playlistInfoList = writer.Import();
                list.Add(writer.CreateCopyEntry(dstProjectorFolder));
                
                if (playlistInfoList.Count > 0)
                {
                    // Playlist
                    var playlistXml = new PlaylistIdXml(srcProjectorFolder);
                    //Filter
                    var filterXml = new FilterXml(srcProjectorFolder);
                    foreach (var info in playlistInfoList)
                    {
                        // Each playlist contributes its detail file by PlaylistID and its filter
                        // file by FilterID. For example, playlist 3 with filter 8 adds
                        // Playlist3.xml and the FilterXml file for index 8.
                        list.Add(playlistXml.CreateCopyEntry(dstProjectorFolder, info.PlaylistID));
                        list.Add(filterXml.CreateCopyEntry(dstProjectorFolder, info.Filter.FilterID));
                    }
                }
            }
            {
                //Medialist
                var writer = new MedialistXml(srcProjectorFolder);
                list.Add(writer.CreateCopyEntry(dstProjectorFolder));
            }

            {
                //Medialist_UsedPlaylist
                var writer = new MedialistUsedPlaylistXml(srcProjectorFolder);
                list.Add(writer.CreateCopyEntry(dstProjectorFolder));
            }

            {
                //User Shape
                var writer = new UserShapeXml(srcProjectorFolder);
                list.Add(writer.CreateCopyEntry(dstProjectorFolder));
            }

            {
                //Calendar
                var calendarListsXml = new CalendarListsXml(srcProjectorFolder);
                // The calendar IDs read here decide which month files are copied, with one entry
                // added per ID.
                var calendarIdList = calendarListsXml.Import();
                list.Add(calendarListsXml.CreateCopyEntry(dstProjectorFolder));

                var writer = new PlaylistUsedInTimetableXml(srcProjectorFolder);
                list.Add(writer.CreateCopyEntry(dstProjectorFolder));

                //Month
                foreach (var calendarId in calendarIdList)
                {
                    var monthEventXml = new MonthEventXml(srcProjectorFolder, calendarId);
                    list.Add(monthEventXml.CreateCopyEntry(dstProjectorFolder));
                }
            }
        }

        /// <summary>
        /// プロジェクト削除時に、関連するファイルも削除します。
        /// </summary>
        public static void RemoveProjectXml(string projectorFolder)
        {
            // Play Style
            var playStyleXml = new PlayStyleXml(projectorFolder);
            // RemoveAllXml deletes only PlayStyle files with a positive number, so an unnumbered
            // PlayStyle.xml stays. The RemoveXml and RemoveAllXml calls report failure by
            // returning false instead of throwing, so one undeletable file does not stop the rest.
            playStyleXml.RemoveAllXml();
            // Remocon
            var remoconXml = new RemoconXml(projectorFolder);
            remoconXml.RemoveXml();
            // Group
            var groupXml = new GroupXml(projectorFolder);
            groupXml.RemoveXml();
            // Playlists
            var playlistsXml = new PlaylistsXml(projectorFolder);
            playlistsXml.RemoveXml();
            // Playlist
            var playlistXml = new PlaylistIdXml(projectorFolder);
            // This removes the numbered Playlist<ID>.xml files; Playlists.xml, removed just above,
            // would not match anyway because "s" is not a number.
            playlistXml.RemoveAllXml();
            // Filter
            var filterXml = new FilterXml(projectorFolder);
            filterXml.RemoveAllXml();
            // Medialist
            var medialistXml = new MedialistXml(projectorFolder);
            medialistXml.RemoveXml();
            // Medialist_UsedPlaylist
            var medialistUsedPlaylistXml = new MedialistUsedPlaylistXml(projectorFolder);
            medialistUsedPlaylistXml.RemoveXml();
            // UserShape
            var userShapeXml = new UserShapeXml(projectorFolder);
            userShapeXml.RemoveXml();
            // Calendar
            var calendarListsXml = new CalendarListsXml(projectorFolder);
            calendarListsXml.RemoveXml();
            // Playlist In Timetable
            var playlistInTimetableXml = new PlaylistUsedInTimetableXml(projectorFolder);
            playlistInTimetableXml.RemoveXml();
            // Month_***
            MonthEventXml.RemoveAllXml(projectorFolder);
        }

        /// <summary>
        /// プロジェクトのインポート時に初期化用に使います。
        /// クリアにはプロジェクトのコピーを使います
        /// </summary>
        public static void RemoveMedialistAndPlaylistsAndFilters(string projectorFolder)
        {
            // Playlists
            var playlistsXml = new PlaylistsXml(projectorFolder);
            // The summary, the numbered filter files and the medialist are removed, while the
            // Playlist<ID>.xml detail files are left in place.
            playlistsXml.RemoveXml();
            // Filter
            var filterXml = new FilterXml(projectorFolder);
            filterXml.RemoveAllXml();
            // Medialist
            var medialistXml = new MedialistXml(projectorFolder);
            medialistXml.RemoveXml();
        }

    }
}
