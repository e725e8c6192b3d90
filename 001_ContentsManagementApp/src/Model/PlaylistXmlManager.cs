/*
 * Coordinates the per-project playlist files: the Playlists summary, the per-playlist detail
 * files, their filters, the remote-control mapping and the media-to-playlist index. Import
 * assembles complete PlaylistInfo objects from all of these. The export methods write the summary
 * with the mapping, one playlist, every playlist, only the filters, or the media index. Each call
 * builds fresh readers and writers on the same project folder.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ContentsManagementApp.Model
{
    public class PlaylistXmlManager
    {
        private string _projectorFolder { get; }
        public PlaylistXmlManager(string projectorFolder)
        {
            _projectorFolder = projectorFolder;
        }

        /// <summary>
        /// The summary is read first because it supplies each playlist's ID and filter ID. Each
        /// entry is then completed from its detail file, and its filter is replaced by the one
        /// FilterXml loads for that ID and resolution.
        /// </summary>
        public List<PlaylistInfo> Import(ProjectorResolution res)
        {
            // Playlists
            var reader = new PlaylistsXml(_projectorFolder);
            var playlistInfoList = reader.Import();

            // Remocon
            var remocon = new RemoconXml(_projectorFolder);
            Dictionary<int, int> remoconData = remocon.Import();

            // Playlist
            var playlistReader = new PlaylistIdXml(_projectorFolder);
            // Filter
            var filterReader = new FilterXml(_projectorFolder);

            for (int i = 0; i < playlistInfoList.Count; ++i)
            {
                playlistReader.LoadAndModify(playlistInfoList[i].PlaylistID, playlistInfoList[i]);
                playlistInfoList[i].Filter = filterReader.Import(playlistInfoList[i].Filter.FilterID, res);

                playlistInfoList[i].RemoconNo = -1; // default value
                // The lookup uses the ID stored in the detail file, since LoadAndModify has just
                // overwritten PlaylistID; a playlist with no mapping keeps -1.
                if (remoconData.ContainsKey(playlistInfoList[i].PlaylistID))
                {
                    playlistInfoList[i].RemoconNo = remoconData[playlistInfoList[i].PlaylistID];
                }
            }

            return playlistInfoList;
        }

        public void ExportPlaylistsAndRemocon(ObservableCollection<PlaylistInfo> playlistInfoList)
        {
            // Playlists
            var writer = new PlaylistsXml(_projectorFolder);
            writer.Export(playlistInfoList);

            // remapping remocon
            var remoconData = new Dictionary<int, int>();
            // export remocon
            foreach (var info in playlistInfoList)
            {
                // Only positive numbers are mapped, so 0 or -1 leaves a playlist out of the
                // remote-control file. Two playlists with the same ID make Dictionary.Add throw.
                if (info.RemoconNo > 0)
                {
                    remoconData.Add(info.PlaylistID, info.RemoconNo);
                }
            }

            var remoconWriter = new RemoconXml(_projectorFolder);
            remoconWriter.Export(remoconData);
        }

        /// <summary>
        /// Only this playlist's detail and filter files are written; the summary and remote-control
        /// files are left as they are.
        /// </summary>
        public void ExportPlaylistId(PlaylistInfo playlist, ProjectorResolution res)
        {
            // Playlist
            var playlistWriter = new PlaylistIdXml(_projectorFolder);
            // Filter
            var filterWriter = new FilterXml(_projectorFolder);

            playlistWriter.Export(playlist);
            filterWriter.Export(playlist.Filter, res);
        }

        public void ExportAll(ObservableCollection<PlaylistInfo> playlistInfoList, ProjectorResolution res)
        {
            // Playlists
            var playlistWriter = new PlaylistsXml(_projectorFolder);
            // The summary is written first; each detail and filter file follows, and the mapping
            // is collected in the same loop and saved last.
            playlistWriter.Export(playlistInfoList);

            // Playlist
            var playlistIdWriter = new PlaylistIdXml(_projectorFolder);
            // Filter
            var filterWriter = new FilterXml(_projectorFolder);

            var remoconData = new Dictionary<int, int>();
            foreach (var info in playlistInfoList)
            {
                playlistIdWriter.Export(info);
                filterWriter.Export(info.Filter, res);
                if(info.RemoconNo > 0)
                {
                    remoconData.Add(info.PlaylistID, info.RemoconNo);
                }
            }
            
            var remoconWriter = new RemoconXml(_projectorFolder);
            remoconWriter.Export(remoconData);
        }

        public void ExportAllFilters(ObservableCollection<PlaylistInfo> playlistInfoList, ProjectorResolution res)
        {
            var filterWriter = new FilterXml(_projectorFolder);
            foreach (var info in playlistInfoList)
            {
                filterWriter.Export(info.Filter, res);
            }
        }

        public void ExportMedialistUsedPlaylist(ObservableCollection<PlaylistInfo> playlistInfoList, List<MediaInfo> mediaInfoList)
        {
            // Every known media ID starts with an empty list, so unused media still appear in the
            // output. A media ID in a playlist that is not in mediaInfoList makes the indexer
            // throw KeyNotFoundException. For example, playlist 1 with media 5, 5, 7 and playlist
            // 2 with media 7 give 5 → [1] and 7 → [1, 2].
            var dict = new Dictionary<int, List<int>>();
            foreach (var media in mediaInfoList)
            {
                dict.Add(media.MediaID, new List<int>());
            }

            foreach (var playlist in playlistInfoList)
            {
                foreach (int mediaId in playlist.MediaIdList)
                {
                    if (!dict[mediaId].Contains(playlist.PlaylistID))
                    {
                        dict[mediaId].Add(playlist.PlaylistID);
                    }
                }
            }

            var writer = new MedialistUsedPlaylistXml(_projectorFolder);
            writer.Export(dict);
        }

    }
}
