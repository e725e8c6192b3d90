/*
 * Manages conversion of registered media through one non-modal progress dialog, which
 * App.GetConvertProgressDialog locates. StartConvertingContent either opens that dialog with its
 * first item or adds the media to the dialog already open, each time at the quality chosen in the
 * setting dialog. When the dialog's view model raises ConvertFinishEvent, UpdateConvertResult
 * applies the outcome. It marks a plain success as converted, replaces a media that came back
 * split into several files with those parts in the media list, the playlists and the timeline, or
 * removes a failed or cancelled media everywhere. ProjectData.State is set to Convert when a
 * conversion starts and is handed back through SetEditStateFromConvertState as items finish or are
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using ContentsManagementApp.Model;
using ContentsManagementApp.View;

namespace ContentsManagementApp.ViewModel
{
    public partial class PlaylistTabItemViewModel : Prism.Mvvm.BindableBase
    {


        // 畳み込み設定ボタンで表示する画質
        private readonly int[] CONVERT_QUALITY = new int[] { 90, 80, 60 };

        // 畳み込み時の画質
        private int quality_SelectedIndex = 1;

        private ParallelConvertSettingDialog ParallelConvertSettingDialog { get; set; }

        /// <summary>
        /// Looks up the quality for the current index: the default index 1 yields 80.
        /// ConvertTemporaryToRegistered also reads it, both to match a temporary media against
        /// existing registered ones and to register new media, so changing the setting affects that
        /// matching as well as later conversions.
        /// </summary>
        private int CurrentConvertQuality
        {
            get
            {
                return CONVERT_QUALITY[quality_SelectedIndex];
            }
        }

        /// <summary>
        /// 画質設定ボタンを押した場合の処理(並列変換用)
        /// </summary>
        private void VideoConvertSettingButtonClicked()
        {
            // VMを作って登録対象動画数を入れて動的リソース
            ParallelConvertSettingDialogViewModel dialogVM = new ParallelConvertSettingDialogViewModel();

            //動的リソースのVMに値を反映
            dialogVM.Quality_SelectedIndex = quality_SelectedIndex;

            //動的リソースのVMからビューを呼び出しbool値を取得：Cancelならやめる
            if (dlgConvertSetting.ShowDialog(dialogVM) == false)
            {
                // Returning here on cancel leaves quality_SelectedIndex as it was, so the dialog's
                // edits are discarded.
                return;
            }
            // The new index only affects items queued after this point, because SetConvertInfo
            // receives the quality value at the moment each item is added.
            quality_SelectedIndex = dialogVM.Quality_SelectedIndex;
        }

        // 取り込み中のメディア数取得
        private int GetCurrentConvertingCount()
        {
            // Counts every entry in the progress dialog's list, whatever its state, and falls back
            // to 0 when no dialog is open or its DataContext is not the expected view model.
            // AddUnregisteredContent uses the count for its limit of 20 conversions.
            // PlaylistCopyButtonClicked compares it before and after saving to see whether the
            // save queued new conversions.
            var wnd = App.GetConvertProgressDialog();
            if (wnd == null)
            {
                return 0;
            }

            var vm = wnd.DataContext as ParallelConvertProgressDialogViewModel;
            if (vm == null)
            {
                return 0;
            }

            return vm.ConvertInfo_List.Count();
        }

        private void DeleteConvertingContentEntry(RegisteredContent _contentsInfo)
        {
            // Stops and removes the pending conversion of a registered content that the user is
            // deleting. Only an entry for the same MediaID whose InnerResult is still None is
            // affected; a finished entry, or the absence of a dialog, makes this a no-op.
            var wnd = App.GetConvertProgressDialog();
            if (wnd != null)
            {
                var vm = wnd.DataContext as ParallelConvertProgressDialogViewModel;
                // The match on InnerResult None skips entries for the same media that have already
                // completed, so only work still in progress is stopped.
                var info = vm.ConvertInfo_List.FirstOrDefault(x => (x.MediaID == _contentsInfo.MediaID) && (x.InnerResult == ConvertResult.None));
                if (info == null)
                {
                    return;
                }
                vm.StopAndDeleteConvertContent(info);
            }
        }

        /// <summary>
        ///　コンテンツを変換開始させる。
        /// </summary>
        /// <param name="_info"></param>
        private void StartConvertingContent(RegisteredMedia _info)
        {
            // State goes to Convert before the item is queued, so CloseConvertProgressDialog knows
            // it must stop running conversions. The finish and cancel handlers return the state to
            // editing through SetEditStateFromConvertState.
            ProjectData.State = ProjectDataManager.ProjectState.Convert;

            //変換中ダイアログを開いていないなら、開く。　※非モーダル
            var convertProgressDialog = App.GetConvertProgressDialog();
            // With no dialog open, a new dialog is created with this media as its first item and
            // started. Otherwise the media is appended to the running dialog's list, and that
            // window is activated to bring it forward.
            if (convertProgressDialog == null)
            {
                ShowConvertProgressDialog(_info);
                return;
            }

            //さらに進捗率を表示したリストに変換中のコンテンツを追加する。
            ParallelConvertProgressDialogViewModel convertProgressDialogViewModel = convertProgressDialog.DataContext as ParallelConvertProgressDialogViewModel;
            AddConvertContent(convertProgressDialogViewModel, _info);
            convertProgressDialog.Activate();
        }

        private void ShowConvertProgressDialog(RegisteredMedia _media)
        {
            // These three subscriptions are the only link from the dialog back to this view model:
            // window close, per-item completion, and completion of a cancel-and-delete.
            ParallelConvertProgressDialogViewModel vm = new ParallelConvertProgressDialogViewModel();
            vm.ConvertClosed += CloseConvertProgressDialogEvent;
            vm.ConvertFinishEvent += this.ConvertFinishEvent;
            vm.CancelAndDeleteConvertingContentEvent += this.CancelAndDeleteConvertingContentEvent;

            // The quality is read now and stored with the item, so a later change in the setting
            // dialog does not alter it.
            int _quality = CONVERT_QUALITY[quality_SelectedIndex];

            //変換するファイルをダイアログのリストViewに追加。
            vm.SetConvertInfo(_media, _quality);
            
            //変換処理を開始する。
            vm.StartConvert();

            //オブジェクトを渡したいので、コンストラクタにはデータコンテキストを渡さない
            var convertProgressDialog = new ParallelConvertProgressDialog 
            { 
                DataContext = vm,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
            // Show is non-modal, so playlist editing continues while conversion runs. StartConvert
            // has already been called above, so conversion begins before the window appears.
            convertProgressDialog.Show();
        }


        private void AddConvertContent(ParallelConvertProgressDialogViewModel _convertProgressDialogViewModel, RegisteredMedia _info)
        {

            // Each added media takes the quality selected at the time it is added, so items in one
            // dialog can differ in quality.
            int _quality = CONVERT_QUALITY[quality_SelectedIndex];

            // StartConvert is called again after every addition so that the newly listed entry is
            // picked up by the already running dialog.
            _convertProgressDialogViewModel.SetConvertInfo(_info, _quality);


            //リストに追加した変換する情報から変換する。
            _convertProgressDialogViewModel.StartConvert();
        }



        // 畳み込みダイアログのCloseイベント
        private void CloseConvertProgressDialogEvent(object _sender, EventArgs _e)
        {
            // Handles the dialog view model's ConvertClosed event by running the same shutdown as
            // an external close request.
            CloseConvertProgressDialog();
        }

        // 畳み込みダイアログの終了
        public void CloseConvertProgressDialog()
        {
            // Does nothing when no dialog is open. While ProjectData.State is still Convert, the
            // converters are stopped and released before the window closes; in any other state the
            // window simply closes.
            var convertProgressDialog = App.GetConvertProgressDialog();
            if (convertProgressDialog != null)
            {
                if (ProjectData.State == ProjectDataManager.ProjectState.Convert)
                {
                    var vm = convertProgressDialog.DataContext as ParallelConvertProgressDialogViewModel;
                    vm.StopConvertAndDeleteConvertor();
                }
                convertProgressDialog.Close();
            }
        }

        /// <summary>
        /// 各コンテンツの変換終了イベント
        /// </summary>
        /// <param name="_info">変換対象情報</param>
        private void ConvertFinishEvent(ParallelConvertInfo _info)
        {
            //変換結果を各ビューに適応する
            UpdateConvertResult(_info);
            // Runs for every finished item, after its result has been applied to the lists, so the
            // project leaves the convert state only once the views are up to date.
            ProjectData.SetEditStateFromConvertState();
        }

        //変換と削除が終わった後、呼ばれる
        private void CancelAndDeleteConvertingContentEvent(object _sender, EventArgs _e)
        {
            // A cancelled-and-deleted item finishes here without UpdateConvertResult, so only the
            // project state is restored.
            ProjectData.SetEditStateFromConvertState();
        }

        /// <summary>
        /// 変換結果を反映
        /// </summary>
        /// <param name="_info">変換対象情報</param>
        private void UpdateConvertResult(ParallelConvertInfo _info)
        {
            try
            {
                // InnerResult is the converter's raw outcome, and Result is what this method
                // reports back. A success with split files goes to AutoInsertDividedContents,
                // which sets Result itself. A plain success marks the media as converted. Failed
                // and Cancel remove the media from every list and delete its file. Any other
                // InnerResult value changes nothing.
                switch (_info.InnerResult)
                {
                    case ConvertResult.Success:
                        if (_info.DividedFilePathList.Count > 0)
                        {
                            AutoInsertDividedContents(_info);
                        }
                        else
                        {
                            UpdateContentConvertFlag(_info.MediaID);
                            _info.Result = ConvertResult.Success;
                        }

                        break;

                    case ConvertResult.Failed:
                        DeleteConvertContentEntry(_info.MediaID);
                        _info.Result = ConvertResult.Failed;
                        break;

                    case ConvertResult.Cancel:
                        DeleteConvertContentEntry(_info.MediaID);
                        _info.Result = ConvertResult.Cancel;
                        break;
                }

            }
            catch (Exception _e)
            {
                // Any exception while applying the result is logged and reported as a file-access
                // error, and the item is marked Failed, so the dialog does not show a success for
                // a half-applied change.
                App.LogException(_e);
                App.ShowErrorBox("COMMON_ERROR_MESSAGE_BODY_FILE_ACCESS", "DEVIDED_CONTENTS_INSERT_RESULT_CAPTION");
                _info.Result = ConvertResult.Failed;
            }
        }

        /// <summary>
        /// 分割された動画コンテンツを自動挿入させる
        /// </summary>
        /// <param name="_info">変換対象情報</param>
        private void AutoInsertDividedContents(ParallelConvertInfo _info)
        {
            // The original imported entry is looked up by MediaID; its file name and update time
            // seed the names and timestamps of the parts.
            var orgContentsInfo = ImportedContentsInfo_List.FirstOrDefault(x => x.MediaID == _info.MediaID);

            List<RegisteredContent> dividedContentList = null;
            try
            {
                // When building the parts fails, GetDevidedContentList has already deleted the new
                // part files. This handler then removes the original media from all lists and
                // deletes it too, so nothing of the failed conversion is left behind.
                dividedContentList = GetDevidedContentList(_info.DividedFilePathList, orgContentsInfo.FileName, orgContentsInfo.UpdateTime);
            }
            catch (Exception)
            {
                App.ShowErrorBox("DEVIDED_CONTENTS_INSERT_RESULT_ERROR_BODY", "DEVIDED_CONTENTS_INSERT_RESULT_CAPTION");
                _info.Result = ConvertResult.Failed;
                DeleteConvertContentEntry(_info.MediaID);
                return;
            }

            // The original is dropped only after every part has been created. The steps that
            // follow run in a fixed order: the media list first, then the playlists, then the
            // timeline, and last the used flags, which read the updated playlists.
            ImportedContentsInfo_List.Remove(orgContentsInfo);
            orgContentsInfo.Media.DeleteFile(ProjectData);

            //まずはメディアリストとコンテンツリストに分割コンテンツを追加する
            InsertDivicedContentsToImportedContentList(orgContentsInfo.MediaID, dividedContentList);

            //分割コンテンツ化されたメディアリストを含むプレイリスト情報に情報を反映する
            InsertDividedContentsToPlaylistList(_info, orgContentsInfo.MediaID, dividedContentList);


            //タイムラインに表示されている分割コンテンツ以外のメディアリストを含むオリジナルコンテンツを、まるごと削除、分割コンテンツに差し替える
            InsertDivicedContentsToTimeline(orgContentsInfo.MediaID, dividedContentList);

            //未使用の正式登録コンテンツの使用されているフラグを更新する
            UpdateImportedContentsInfoUsedTimelineFlag();

            // InsertNotice reports that at least one playlist could not take every part because of
            // the TIMELINE_CONTENTS_MAX limit; otherwise the split counts as a full success.
            if (_info.SomeContentsNotInsertedPlaylist_List.Count > 0)
            {
                _info.Result = ConvertResult.InsertNotice;
                return;
            }
            else
            {
                _info.Result = ConvertResult.Success;
                return;
            }
        }

        /// <summary>
        /// 分割されたメディアリストを取得 失敗したら例外を返す
        /// </summary>
        /// <param name="dividedFilePathList">分割されたファイルパスリスト</param>
        /// <param name="orgFileName">分割元のファイル名</param>
        /// <param name="updateTime">分割元のファイルの更新時間</param>
        /// <returns>分割されたコンテンツ情報リスト</returns>
        private List<RegisteredContent> GetDevidedContentList(List<string> dividedFilePathList, string orgFileName, DateTime updateTime)
        {
            // Works on a copy of MediaList that grows by each part created, and passes it to
            // CreateDividedMediaInfo. ProjectData.MediaList itself is left untouched until
            // InsertDivicedContentsToImportedContentList. GetNewMediaID reserves a consecutive
            // block of IDs, so the parts receive IDs n, n+1, and so on.
            List<RegisteredMedia> mediaList = new List<RegisteredMedia>(ProjectData.MediaList);
            List<RegisteredContent> list = new List<RegisteredContent>(dividedFilePathList.Count);

            // 新規MediaIDを必要数取得
            int mediaID = GetNewMediaID(dividedFilePathList.Count);

            // Parts are named from the original's name without its extension, followed by a
            // 1-based index and the extension of the first part file. The caller reaches this
            // method only when the part list is not empty, so index 0 exists.
            string prefixName = Path.GetFileNameWithoutExtension(orgFileName);
            string ext = Path.GetExtension(dividedFilePathList[0]);

            try
            {
                for (int i = 0; i < dividedFilePathList.Count; i++)
                {
                    string src = dividedFilePathList[i];

                    // ファイルの更新時間を変更前に戻す。
                    File.SetLastWriteTime(src, updateTime);

                    int DividedIndex = i + 1;
                    // The index is zero-padded to two digits when there are ten or more parts, so
                    // names keep their order when sorted. For example, "clip.mp4" split into 12
                    // gives "clip(01).mp4" to "clip(12).mp4", while 3 parts give "clip(1).mp4" to
                    // "clip(3).mp4".
                    string strIndex = dividedFilePathList.Count >= 10 ? string.Format("({0:D2})", DividedIndex) : string.Format("({0})", DividedIndex);
                    RegisteredMedia media = RegisteredMedia.CreateDividedMediaInfo(ProjectData, mediaList, mediaID, src, prefixName + strIndex + ext);
                    list.Add(new RegisteredContent(media));

                    // The ID moves to the next one in the reserved block, and the part joins the
                    // working list so that the next CreateDividedMediaInfo call sees it.
                    mediaID++;
                    mediaList.Add(media);
                }
            }
            catch
            {
                // リスト化に失敗したので生成されたファイルを削除した後に、例外を送出する。
                list.ForEach(x => x.Media.DeleteFile(ProjectData));
                // Media already created have their files deleted, and every part file is deleted
                // as well, including the ones not yet processed. The exception is then rethrown so
                // that AutoInsertDividedContents can report the failure.
                dividedFilePathList.ForEach(x => FileSystemUtil.SafeDeleteFile(x, true));
                throw;
            }


            return list;
        }

        /// <summary>
        /// メディアリストとコンテンツリストに分割コンテンツを追加する
        /// </summary>
        /// <param name="_orgMediaId">分割のもとになったメディアID</param>
        /// <param name="_devidedContentList">分割されたコンテンツのリスト</param>
        private void InsertDivicedContentsToImportedContentList(int _orgMediaId, List<RegisteredContent> _devidedContentList)
        {
            // The parts take over the original's position in MediaList. For example, with the
            // original at index 4 and three parts, the parts end up at 4, 5 and 6 in part order.
            // The original must still be present in MediaList for FindIndex to find it.
            int _orgMediaListIndex = ProjectData.MediaList.FindIndex((x) => x.MediaID == _orgMediaId);   //オリジナルの登録動画をメディアリストから削除
            ProjectData.MediaList.RemoveAt(_orgMediaListIndex);

            //登録動画メディアリストに分割動画のメディアリストを挿入
            for (int i = 0; i < _devidedContentList.Count; i++)
            {
                ProjectData.MediaList.Insert(_orgMediaListIndex++, _devidedContentList[i].Media);
            }
            // MediaList is saved once, after all parts are inserted. In the imported list the
            // parts are simply appended at the end rather than placed at the original's position.
            ProjectData.SaveMedialist();

            //登録動画コンテンツリストに分割動画のコンテンツリストを挿入
            ImportedContentsInfo_List.AddRange(_devidedContentList);
        }

        /// <summary>
        /// プレイリスト情報の該当箇所に分割コンテンツのメディアIDを挿入する
        /// プレイリストは残りの枠から増えないように調整する。
        /// </summary>
        /// <param name="_info">変換対象情報</param>
        /// <param name="_orgMediaId">分割のもとになったメディアID</param>
        /// <param name="_devidedContentList">分割されたコンテンツのリスト</param>
        private void InsertDividedContentsToPlaylistList(ParallelConvertInfo _info, int _orgMediaId, List<RegisteredContent> _devidedContentList)
        {
            // プレイリスト入れ替え情報があるプレイリスト情報を保存をする、
            bool isHit = false;
            // Each playlist that contained the original is saved on its own with SavePlaylistId.
            // The combined playlist and remote-control save then runs only once, and only if at
            // least one playlist changed.
            foreach
                (PlaylistInfo item in ProjectData.PlaylistInfo_List)
            {
                bool isInsertAllContent = true;
                // Only playlists that actually contained the original are recorded as incomplete
                // when truncated; a playlist without the original is left alone.
                if (InsertDividedContentsToPlaylist(item, _orgMediaId, _devidedContentList, ref isInsertAllContent) == true)
                {
                    if (isInsertAllContent == false)
                    {
                        _info.SomeContentsNotInsertedPlaylist_List.Add(item);
                    }

                    isHit = true;
                    ProjectData.SavePlaylistId(item);
                }

            }

            if (isHit == true)
            {
                ProjectData.SavePlaylistsAndRemocon();
            }
        }

        /// <summary>
        /// プレイリスト情報の該当箇所に分割コンテンツのメディアIDを挿入する
        /// プレイリストは残りの枠から増えないように調整する。
        /// </summary>
        /// <param name="_playlistInfo">プレイリスト情報</param>
        /// <param name="_orgMediaId">分割のもとになったメディアID</param>
        /// <param name="_devidedContentList">分割されたコンテンツのリスト</param>
        /// <param name="_isInsertAllContent">分割動画数分すべて挿入できた場合はtrue</param>
        /// <returns>分割元のメディアIDが含まれていた場合はtrue</returns>
        private bool InsertDividedContentsToPlaylist(PlaylistInfo _playlistInfo, int _orgMediaId, List<RegisteredContent> _devidedContentList, ref bool _isInsertAllContent)
        {
            // Replaces every occurrence of the original ID. Example with a limit of 100: a
            // playlist holding 98 IDs, one of them the original, and 5 parts. Removing the
            // original leaves 97, so only 3 parts fit; parts 1 to 3 are inserted in its place and
            // _isInsertAllContent becomes false. The return value tells the caller whether the
            // playlist contained the original at all.
            _isInsertAllContent = true;

            //プレイリスト入れ替え情報 
            bool isFindHit = false;
            int findIndex = 0;
            while (findIndex < _playlistInfo.MediaIdList.Count)
            {
                // The search resumes at findIndex, which points just past the parts inserted in
                // the previous pass. Part IDs are new IDs, so they are not matched again, and the
                // loop ends once no further occurrence remains.
                findIndex = _playlistInfo.MediaIdList.IndexOf(_orgMediaId, findIndex);
                if (findIndex < 0)
                {
                    break;
                }

                isFindHit = true;
                /* 該当するコンテンツを削除して */
                _playlistInfo.MediaIdList.RemoveAt(findIndex);

                /* 余裕を見たコンテンツ数を数える。*/
                int dividedCnt = _devidedContentList.Count();
                // The room is measured after the original is removed, so one occurrence always
                // frees at least one slot. When the playlist is already full, dividedCnt drops to
                // the single freed slot.
                if (dividedCnt > TIMELINE_CONTENTS_MAX - _playlistInfo.MediaIdList.Count)
                {
                    dividedCnt = TIMELINE_CONTENTS_MAX - _playlistInfo.MediaIdList.Count;
                    _isInsertAllContent = false;
                }

                /* 同じ場所に分割された分だけのコンテンツを追加する。*/
                for (int i = 0; i < dividedCnt; i++)
                {
                    // The part IDs are inserted at the original's position in part order,
                    // advancing findIndex so they keep that order.
                    _playlistInfo.MediaIdList.Insert(findIndex++, _devidedContentList[i].MediaID);
                }

            }

            return isFindHit;
        }

        /// <summary>
        /// タイムラインに分割コンテンツのメディアIDを挿入する
        /// </summary>
        /// <param name="_orgMediaId">分割のもとになったメディアID</param>
        /// <param name="_devidedContentList">分割されたコンテンツのリスト</param>
        private void InsertDivicedContentsToTimeline(int _orgMediaId, List<RegisteredContent> _devidedContentList)
        {
            //分割コンテンツ以外の同じ動画が含まれていたら該当個所をすべて取り除いて
            foreach (TimelineContent findContentsinfo in TimelineContentsInfo_List.Where(x => x.MediaID == _orgMediaId).ToList())
            {
                // Applies the same replacement and the same TIMELINE_CONTENTS_MAX limit to the
                // visible timeline, but does not report truncation. The Where query is copied with
                // ToList first because the collection is modified inside the loop.
                int findIndex = TimelineContentsInfo_List.IndexOf(findContentsinfo);
                TimelineContentsInfo_List.RemoveAt(findIndex);

                /* 余裕を見たコンテンツ数を数える。*/
                int dividedCnt = _devidedContentList.Count();
                if (dividedCnt > TIMELINE_CONTENTS_MAX - TimelineContentsInfo_List.Count)
                {
                    dividedCnt = TIMELINE_CONTENTS_MAX - TimelineContentsInfo_List.Count;
                }

                /* 同じ場所に分割された分だけのコンテンツを追加する。*/
                for (int i = 0; i < dividedCnt; i++)
                {
                    TimelineContentsInfo_List.Insert(findIndex++, new TimelineContent(_devidedContentList[i].Media));
                }

            }
        }


        /// <summary>
        /// 登録動画コンテンツリストの変換フラグ(NeedConvert)を更新する
        /// </summary>
        /// <param name="_mediaId">メディアID</param>
        private void UpdateContentConvertFlag(int _mediaId)
        {
            // Records completed conversion on the media through UpdateConvertComplate, then
            // refreshes the convert flag and tooltip on the imported entry and on every timeline
            // entry that shows this media.
            RegisteredContent orgContentsInfo = ImportedContentsInfo_List.FirstOrDefault(x => x.MediaID == _mediaId);

            orgContentsInfo.Media.UpdateConvertComplate(ProjectData);
            orgContentsInfo.UpdateConvertFlag();
            orgContentsInfo.UpdateFileTooltip();


            foreach (TimelineContent info in TimelineContentsInfo_List.Where(x => x.MediaID == _mediaId))
            {
                info.UpdateConvertFlag();
                info.UpdateFileTooltip();
            }

            return;
        }

        /// <summary>
        /// 登録動画コンテンツリストからコンテンツ情報を削除する
        /// </summary>
        /// <param name="_mediaId"></param>
        private void DeleteConvertContentEntry(int _mediaId)
        {
            //MediaListから削除
            var content = ImportedContentsInfo_List.FirstOrDefault(x => x.MediaID == _mediaId);
            // Removes a failed or cancelled media everywhere it can appear. In order: the imported
            // list and the file on disk, MediaList (saved at once), every saved playlist, and
            // finally the unsaved timeline. The timeline entries are removed through a ToList
            // snapshot because the collection is modified.
            ImportedContentsInfo_List.Remove(content);
            content.Media.DeleteFile(ProjectData);
            ProjectData.MediaList.RemoveAll(x => x.MediaID == _mediaId);
            ProjectData.SaveMedialist();

            //使用していたプレイリストのIDリストの該当IDを削除
            bool isHit = false;
            foreach (PlaylistInfo plilst in ProjectData.PlaylistInfo_List)
            {
                if (plilst.MediaIdList.RemoveAll(x => x == _mediaId) > 0)
                {
                    isHit = true;
                    ProjectData.SavePlaylistId(plilst);
                }
            }

            if (isHit == true)
            {
                ProjectData.SavePlaylistsAndRemocon();
            }


            //タイムラインの該当するコンテンツを削除する。
            TimelineContentsInfo_List.Where(x => x.MediaID == _mediaId).ToList().ForEach((x) => TimelineContentsInfo_List.Remove(x));
        }
    }

}
