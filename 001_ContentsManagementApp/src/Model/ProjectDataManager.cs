/*
 * Keeps the single in-memory model of the open project: playlists, registered media, deleted
 * media, schedules, groups and the custom and preset shape filters, plus the project's name,
 * resolution, movie type and edit state. Load clears the model, creates a temp folder, reads the
 * project XML from MivolixProjectorFolder (or sample images for a new project) and writes a
 * working copy of the XML into TempProjectorFolder. Edits are saved into the temp folder through
 * the SaveX methods. Save and SaveAs then copy the temp XML and binaries into a project folder and
 * write playstyle, playlist, group, timetable and AutoStart.sfc files. While files are copied or
 * written, progress is reported to the app in tenths of a percent. UpdateProject is a static pass
 * that rewrites the XML of a project whose major version is not 2 through the same instance, and
 * it clears the model when it finishes.
 */
using ContentsManagementApp.View;
using ContentsManagementApp.ViewModel;
using Microsoft.WindowsAPICodePack.Dialogs;
using Prism.Mvvm;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace ContentsManagementApp.Model
{
    public class ProjectDataManager : BindableBase, IQueryPlaylist, IEffectFilter
    {
        #region シングルトンパターン
        /// <summary>
        /// PresetFilter_List is static, so the six preset filters are built by the first instance
        /// only. Custom filter shape IDs continue after the highest preset ID: with presets 1–6,
        /// the four custom filters get ShapeIDs 7–10, CustomIDs 1–4 and resource keys
        /// EFFECT_FILTER_CUSTOM1 to EFFECT_FILTER_CUSTOM4.
        /// </summary>
        private ProjectDataManager() 
        {
            if (PresetFilter_List == null) 
            {
                PresetFilter_List = new List<PresetFilter> 
                {
                    new PresetFilter("EFFECT_FILTER_PRESET1", 1, "pack://application:,,,/Image/Filter/Circle1"),
                    new PresetFilter("EFFECT_FILTER_PRESET2", 2, "pack://application:,,,/Image/Filter/Circle2"),
                    new PresetFilter("EFFECT_FILTER_PRESET3", 3, "pack://application:,,,/Image/Filter/Circle3"),
                    new PresetFilter("EFFECT_FILTER_PRESET4", 4, "pack://application:,,,/Image/Filter/Square1"),
                    new PresetFilter("EFFECT_FILTER_PRESET5", 5, "pack://application:,,,/Image/Filter/Square2"),
                    new PresetFilter("EFFECT_FILTER_PRESET6", 6, "pack://application:,,,/Image/Filter/Square3")
                };
            }

            int nextFilterID = PresetFilter_List.Max(x => x.ShapeID) + 1;
            CustomFilter_List = new List<CustomFilter>(CUSTOM_FILTER_NUM);
            for (int i = 1; i <= CUSTOM_FILTER_NUM; i++)
            {
                CustomFilter_List.Add(new CustomFilter(string.Format("EFFECT_FILTER_CUSTOM{0}", i), nextFilterID++, i));
            }

            PlaylistInfo_List = new ObservableCollection<PlaylistInfo>();
            MediaList = new List<RegisteredMedia>();
            DeletedMediaList = new List<MediaInfo>();
            ScheduleList = new ScheduleInfoList();
            GroupList = new List<string>();
        }

        /// <summary>
        /// Fixed number of custom filter slots; the constructor, LoadDefaultCustomFilter and the
        /// user shape XML all work on this many filters.
        /// </summary>
        private const int CUSTOM_FILTER_NUM = 4;
        private static ProjectDataManager _singleInstance;

        /// <summary>
        /// Creates the instance lazily on first call, and every later call returns that same
        /// object, so all callers share one project model.
        /// </summary>
        public static ProjectDataManager GetInstance()
        {
            if (_singleInstance == null)
            {
                _singleInstance = new ProjectDataManager();
            }

            return _singleInstance;
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// Supplies every folder path used here; SaveAs swaps it for the destination folder
        /// manager, which moves the project root, projector folder and temp folder together.
        /// </summary>
        private ProjectFolderManager _projFolder = new ProjectFolderManager();

        /// <summary>
        /// プロジェクトフォルダ
        /// </summary>
        public string ProjRootFolder
        {
            get { return _projFolder.ProjRootFolder; }
            set { _projFolder.ProjRootFolder = value; }
        }

        /// <summary>
        /// プロジェクトに使うファイルを格納するフォルダ
        /// </summary>
        public string MivolixProjectorFolder
        {
            get { return _projFolder.MivolixProjectorFolder; }
        }

        /// <summary>
        /// プロジェクトの一時ファイルを格納するフォルダ
        /// </summary>
        public string TempProjectorFolder
        {
            get { return _projFolder.TempProjectorFolder; }
        }
        #endregion

        #region メンバ
        /// <summary>
        /// プロジェクト名
        /// </summary>
        private string _projectName;
        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                // Any assignment, even of the same name, marks the project as edited unless a
                // conversion is running, because the state check runs whatever SetProperty
                // returns.
                SetProperty(ref _projectName, value);
                if (State != ProjectState.Convert)
                {
                    State = ProjectState.Edit;
                }
            }
        }

        /// <summary>
        /// プロジェクトの解像度
        /// </summary>
        public ProjectorResolution Resolution
        {
            get; private set;
        }

        /// <summary>
        /// 動画のタイプ
        /// </summary>
        public AcceptableMovieInfo MovieType
        {
            get; private set;
        }

        /// <summary>
        /// Load sets NoEdit or Edit, editing methods move to Edit, Save and SaveAs return to
        /// NoEdit, and while the state is Convert only SetEditStateFromConvertState leaves it.
        /// </summary>
        public enum ProjectState
        {
            /// <summary>保存状態</summary>
            NoEdit,
            /// <summary>編集中</summary>
            Edit,
            /// <summary>変換中</summary>
            Convert
        }
        private ProjectState _state;
        /// <summary>
        /// プロジェクトの状態
        /// </summary>
        public ProjectState State
        {
            get { return _state; }
            set { SetProperty(ref _state, value); }
        }

        /// <summary>
        /// スケジュールリスト
        /// </summary>
        public ScheduleInfoList ScheduleList
        {
            get; private set;
        }

        /// <summary>
        /// グループリスト
        /// </summary>
        public List<string> GroupList
        {
            get;private set;
        }

        /// <summary>
        /// プレイリストリスト
        /// </summary>
        public ObservableCollection<PlaylistInfo> PlaylistInfo_List
        {
            get; private set;
        }

        public static List<PresetFilter> PresetFilter_List
        {
            get; private set;
        }

        /// <summary>
        /// プレーヤー用フィルターリスト
        /// </summary>
        public List<CustomFilter> CustomFilter_List
        {
            get; private set;
        }

        /// <summary>
        /// メディアリスト
        /// </summary>
        public List<RegisteredMedia> MediaList
        {
            get; private set;
        }

        /// <summary>
        /// コンテンツ削除リスト
        /// </summary>
        public List<MediaInfo> DeletedMediaList
        {
            get; private set;
        }
        #endregion

        /// <summary>
        /// プレイリストが存在しているか
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            return PlaylistInfo_List.Count == 0;
        }

        /// <summary>
        /// Looks up the first playlist with the given ID and returns its name.
        /// </summary>
        public string GetPlaylistName(int playlistId)
        {
            return PlaylistInfo_List.FirstOrDefault(x => x.PlaylistID == playlistId).PlaylistName;
        }

        public PlaylistNameAndID[] GetPlaylistNameList()
        {
            return PlaylistInfo_List.Select(x => new PlaylistNameAndID(x.PlaylistName, x.PlaylistID)).ToArray();
        }

        public string GetTempProjectorFolder()
        {
            return TempProjectorFolder;
        }

        /// <summary>
        /// シェイプが使われているか
        /// </summary>
        /// <param name="shapeID"></param>
        /// <returns></returns>
        public bool IsUsedPlaylist(int shapeID)
        {
            // True when any playlist's filter uses the given shape ID, for example 7 for the first
            // custom filter.
            return PlaylistInfo_List.Any(x => x.Filter.ShapeID == shapeID);
        }

        /// <summary>
        /// ユーザーシェイプを保存する
        /// </summary>
        public void SaveFilter()
        {
            // Writes the custom filter list into the temp folder only; it reaches the project
            // folder at the next Save or SaveAs.
            var xml = new UserShapeXml(TempProjectorFolder);
            xml.Export(CustomFilter_List);
        }

        /// <summary>
        /// 編集中状態に移行する
        /// </summary>
        public void SetEditState()
        {
            if (State != ProjectState.Convert)
            {
                State = ProjectState.Edit;
            }
        }

        /// <summary>
        /// 変換中状態から編集状態に移行する
        /// </summary>
        public void SetEditStateFromConvertState()
        {
            // Leaves Convert only when no conversion entry in the progress dialog still has the
            // result None, meaning every item has finished; it then brings the dialog to the
            // front. While any item is still pending, the state stays Convert.
            if (State != ProjectState.Convert)
            {
                return;
            }

            var progressDlg = App.GetConvertProgressDialog();
            if (!(progressDlg.DataContext as ParallelConvertProgressDialogViewModel).ConvertInfo_List.Any(x => x.InnerResult == ConvertResult.None))
            {
                State = ProjectState.Edit;
                progressDlg.Activate();
            }
        }


        /// <summary>
        /// 一時フォルダを削除する
        /// </summary>
        public void DeleteTempFolder()
        {
            _projFolder.DeleteTempFolder();
        }
        #region プロジェクトの読み込み
        /// <summary>
        /// プロジェクトをクリアする
        /// </summary>
        public void ClearProject()
        {
            // Custom filters are cleared in place rather than removed, so the four slots and their
            // IDs survive between projects.
            PlaylistInfo_List.Clear();
            MediaList.Clear();
            DeletedMediaList.Clear();
            CustomFilter_List.ForEach(x => x.Clear());
            ScheduleList.Clear();
            GroupList.Clear();
        }

        /// <summary>
        /// Media must be registered before the playlists are normalized, because
        /// NormalizePlaylistInfoList computes total times from MediaList.
        /// </summary>
        private void LoadProject(string projectorFolder, ProjectorResolution res)
        {
            var medialistXml = new MedialistXml(projectorFolder);
            RegisteredMedia.SetRegisterdMediaList(this, medialistXml.Import());

            var playlistXml = new PlaylistXmlManager(projectorFolder);
            PlaylistInfo_List.AddRange(playlistXml.Import(res));
            NormalizePlaylistInfoList();

            var userShapeXml = new UserShapeXml(projectorFolder);
            userShapeXml.Import(CustomFilter_List);

            // Marks which playlist IDs exist so the timetable import can use them; a playlist with
            // ID n sets index n−1, so IDs 1 to 50 fit the array.
            bool[] usedPlaylistFlags = new bool[50];
            foreach (var playlist in PlaylistInfo_List)
            {
                usedPlaylistFlags[playlist.PlaylistID - 1] = true;
            }

            var schedXml = new TimetableXmlManager(projectorFolder);
            // ScheduleList is replaced with the imported list rather than filled in place.
            this.ScheduleList = schedXml.Import(usedPlaylistFlags);

            // Group XML is read inside a catch-all, so a missing or unreadable group file leaves
            // GroupList empty and loading carries on.
            try
            {
                var groupXml = new GroupXml(projectorFolder);
                this.GroupList.AddRange(groupXml.Import());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 合計時間の同期、フィルターIDの設定
        /// </summary>
        private void NormalizePlaylistInfoList()
        {
            // Filter XML files are named by playlist ID, so each playlist's FilterID is set to its
            // PlaylistID. AddCopyXmlItemForSaving relies on this when it copies the filter file
            // for each playlist.
            foreach (var playlist in PlaylistInfo_List)
            {
                playlist.UpdateTotalTime(MediaList);
                playlist.Filter.FilterID = playlist.PlaylistID;     // Filter.xmlのFilterタグのID属性にはプレイリストID整数値が入っている
            }
        }

        /// <summary>
        /// projectorフォルダにxmlを出力する
        /// </summary>
        private void CreateTempXML(string tempProjectorFolder, ProjectorResolution res)
        {
            // medialist.xml
            var medialistXml = new MedialistXml(tempProjectorFolder);
            // Rebuilds the working XML set in the given folder from the in-memory model, so the
            // temp folder matches what was just loaded.
            medialistXml.Export(this.MediaList.ConvertAll(x => x.Info));

            // playlist1.xml, remocon.xml
            var playlistXml = new PlaylistXmlManager(tempProjectorFolder);
            playlistXml.ExportAll(this.PlaylistInfo_List, res);

            // user_shape.xml, UserShape*.bin
            var userShapeXml = new UserShapeXml(tempProjectorFolder);
            userShapeXml.Export(this.CustomFilter_List);
        }

        /// <summary>
        /// ファイルを読み込む
        /// </summary>
        /// <param name="projRootFolder"></param>
        public void Load(string projRootFolder, ProjectInfo info, bool isNewProject)
        {
            // ClearProject runs after the name and folder are set, and State is set at the end, so
            // the Edit state that the ProjectName setter triggers is always overwritten.
            ProjectName = info.ProjectName;
            ProjRootFolder = projRootFolder;
            Resolution = info.Resolution;
            MovieType = info.MovieType;
            ClearProject();

            // メモリー解放
            App.RunGC();

            // Any failure while reading or writing removes the temp folder and empties the model
            // before rethrowing, so a failed load leaves no half-filled project behind.
            _projFolder.CreateLockedTempFolder();
            try
            {
                if (isNewProject)
                {
                    // 新規プロジェクトの場合はデフォルトのカスタムシェイプを読み込む
                    LoadDefaultCustomFilter();
                }
                else
                {
                    LoadProject(MivolixProjectorFolder, info.Resolution);
                    LoadCustomFilter();
                }

                // Runs for both new and existing projects, so TempProjectorFolder always holds the
                // working XML once loading succeeds.
                CreateTempXML(TempProjectorFolder, info.Resolution);
            }
            catch
            {
                _projFolder.DeleteTempFolder();
                ClearProject();
                throw;
            }

            // A project whose major version is 1 opens as already edited, and any other version
            // opens as saved.
            if (info.MajorVersion == 1)
            {
                State = ProjectState.Edit;
            }
            else
            {
                State = ProjectState.NoEdit;
            }
        }
        #endregion

        /// <summary>
        /// AutoStart.sfcの内容に従ってプロジェクトファイルを更新する。
        /// </summary>
        /// <param name="projRootFolder"></param>
        /// <param name="info"></param>
        public static void UpdateProject(string projRootFolder, ProjectInfo info)
        {
            // Projects with no info or with major version 2 are skipped; any other version is
            // rewritten and stamped as CurrentVersion, so the next call for the same project skips
            // it.
            if (info == null || info.MajorVersion == 2)
            {
                return;
            }
            // Works through the shared instance and clears the model before and after, so any
            // project open in that instance is emptied by this call.
            var dm = GetInstance();
            dm.ProjectName = info.ProjectName;
            dm.ProjRootFolder = projRootFolder;

            // プロジェクトを一時クリアしてxmlファイルを書き換える
            dm.ClearProject();

            // mediaフォルダを更新する
            var medialistXml = new MedialistXml(dm.MivolixProjectorFolder);
            // The media list XML is rewritten and the file names updated only when the
            // registration step returns true, which the existing comment ties to finding files
            // with upper-case names.
            if (RegisteredMedia.SetRegisterdMediaList(dm, medialistXml.Import()))   // 大文字のファイルが1ファイルでも検出されたらリネームする
            {
                medialistXml.RemoveXml();
                medialistXml.Export(dm.MediaList.ConvertAll(x => x.Info));
                dm.MediaList.ForEach(x => x.UpdateFilename(dm));
            }

            // playlistを更新する
            var playlistXml = new PlaylistXmlManager(dm.MivolixProjectorFolder);
            List<PlaylistInfo> playlists = playlistXml.Import(info.Resolution);
            // Filter XML files are removed and written again for every imported playlist only when
            // at least one playlist exists; with none, the existing filter files stay as they are.
            if (playlists?.Count > 0)
            {
                FilterXml _filterXml = new FilterXml(dm.MivolixProjectorFolder);
                _filterXml.RemoveAllXml();
                playlists.ForEach(x => _filterXml.Export(x.Filter, info.Resolution));
            }

            // user_shape.xml, UserShape*.binを更新する
            var userShapeXml = new UserShapeXml(dm.MivolixProjectorFolder);
            userShapeXml.Import(dm.CustomFilter_List);
            // Each custom filter's user shape files in the projector folder are refreshed after
            // the filter has read its data from user_shape.xml.
            dm.CustomFilter_List.ForEach(x => FilterUserShapeData.UpdateFilter(dm.MivolixProjectorFolder, x));

            // AutoStart.sfcを更新する
            var startSfc = new AutoStartSfc(projRootFolder);
            // Stamping CurrentVersion before export makes AutoStart.sfc record that this project
            // has been updated.
            info.Version = ProjectInfo.CurrentVersion;
            startSfc.Export(info);

            // プロジェクトをクリアする
            dm.ClearProject();
        }

        /// <summary>
        /// カスタムシェイプの読み込み
        /// </summary>
        private void LoadDefaultCustomFilter()
        {
            // Sample images are looked for in a usershape_sample folder next to the running
            // assembly; if the folder is absent, the new project starts with empty custom filters.
            string exeDir = Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location).FullName;
            string sampleDir = Path.Combine(exeDir, "usershape_sample");

            if (!Directory.Exists(sampleDir))
            {
                return;
            }

            string[] imagePaths =
            {
                Path.Combine(sampleDir, "pattern02.jpg"),
                Path.Combine(sampleDir, "windowbird02.jpg"),
                Path.Combine(sampleDir, "spring02.jpg"),
                Path.Combine(sampleDir, "maple.jpg"),
            };

            int num = imagePaths.Length;
            // Uses as many samples as there are filter slots: with 4 images and 4 slots, all four
            // filters get one sample each in order.
            if (num > this.CustomFilter_List.Count) { num = this.CustomFilter_List.Count; }
            for (int i = 0; i < num; i++)
            {
                CreateCustomFilterImageFile(this.CustomFilter_List[i], imagePaths[i]);
            }
        }

        /// <summary>
        /// For each slot, finds the original image file by CustomID and skips the slot if none is
        /// found. If the stored filter data cannot be loaded, the filter images are rebuilt from
        /// that original.
        /// </summary>
        private void LoadCustomFilter()
        {
            foreach (var filter in CustomFilter_List)
            {
                // オリジナルファイルを探す
                var target = FilterUserShapeData.FindFilterOriginalImageFile(MivolixProjectorFolder, filter.CustomID);
                if (string.IsNullOrEmpty(target))
                {
                    continue;
                }

                // 構築してみる
                if (!FilterUserShapeData.LoadFilter(MivolixProjectorFolder, filter, target))
                {
                    CreateCustomFilterImageFile(filter, target);
                }
            }
        }

        /// <summary>
        /// フィルター画像ファイルの作成
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="_imagePath"></param>
        private void CreateCustomFilterImageFile(CustomFilter filter, string _imagePath)
        {
            // A missing file or an unsupported format returns quietly and leaves the filter as it
            // was.
            if (!File.Exists(_imagePath))
            {
                return;
            }
            if (!FilterImageCreator.CheckFormat(_imagePath))
            {
                return;
            }

            try
            {
                // The image is opened with the filter's AutoLevel setting, the original file is
                // imported into the temp folder, and the generated images are written there. Any
                // exception is logged and the filter is cleared, so one bad image does not stop
                // loading.
                FilterImageCreator imageCreator = new FilterImageCreator();
                imageCreator.OpenCustomFilter(_imagePath, filter.AutoLevel);
                FilterUserShapeData.ImportOrignalFile(TempProjectorFolder, filter, _imagePath);
                imageCreator.Export(TempProjectorFolder, filter);
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                filter.Clear();
            }
        }

        #region プロジェクトの保存

        /// <summary>
        /// Advances the running byte count (by 16384 unless told otherwise) and reports progress as
        /// count × 1000 / total: for example 16384 of 163840 gives 100.
        /// </summary>
        private void UpdateProgress(ref long curLength, long totalLength, long addLength = 0x4000)
        {
            curLength += addLength;
            App.UpdateWatingRingProgress((int)(curLength * 1000 / totalLength));
        }

        /// <summary>
        /// MIVOLIX_PROJECTORフォルダに保存する
        /// </summary>
        public void Save(ProjectorResolution outResolution)
        {
            // Cleanup of the existing project folder runs only when the folder already exists; for
            // a first save, the folders are simply created.
            if (Directory.Exists(MivolixProjectorFolder))
            {
                // MIVOLIX_PROJECTORフォルダのプロジェクトXMLを削除する
                ProjectXml.RemoveProjectXml(MivolixProjectorFolder);

                // カスタムフィルター.binファイルを削除する
                CustomFilter_List.ForEach(x => FilterUserShapeData.DeleteFilterFilesInMivolixProjectorFolder(MivolixProjectorFolder, x));

                // 削除されたメディアファイルを削除する
                DeletedMediaList.ForEach(x => x.DeleteFile(MivolixProjectorFolder));
                DeletedMediaList.Clear();

                // RegisteredMediaの削除状態、ファイル名をMediaInfoに反映する
                MediaList.ForEach(x => x.UpdateFilename(this));
            }

            // MIVOLIX_PROJECTORフォルダのフォルダーを作成する
            ProjectFolderManager.CreateProjectFolders(MivolixProjectorFolder);

            // 解像度が変更された時だけ、filter*.xmlを更新する
            // この処理を中断するとプロジェクトが壊れるので、ファイルコピーの前に処理する
            if (this.Resolution != outResolution)
            {
                // Filter XML files are written again only when the output resolution differs from
                // the current one, and this happens before any copying, as the existing comment
                // requires.
                this.Resolution = outResolution;
                SaveAllFilters();
            }

            // コピー対象のXMLのコピーリストを作る
            var copyItemList = new List<CopyFileItem>();
            AddCopyXmlItemForSaving(copyItemList, TempProjectorFolder, MivolixProjectorFolder);

            // コピー対象のバイナリのコピーリストを作る
            CustomFilter_List.ForEach(x =>
            {
                // Binaries are copied only for custom filters whose ExistsInMivolixProjector flag
                // is false.
                if (!x.ExistsInMivolixProjector)
                {
                    FilterUserShapeData.AddCopyFileItem(copyItemList, x, MivolixProjectorFolder);
                }
            });

            // プログレスバー設定
            long copyFileTotalLength = copyItemList.Sum(x => x.Length);
            long outputXmlTotalLength = CalcLengthOutputXmlForSaving();
            // Each media file still in the temp folder counts as 16384 units, the same amount
            // UpdateProgress adds when that file is moved. This keeps the progress total and the
            // increments in step.
            long registeredMediaTotalLength = MediaList.Count(x => x.InTempFolder) * 16384;
            long totalLength = outputXmlTotalLength + copyFileTotalLength + registeredMediaTotalLength;

            // コピーリストの内容をコピーする
            var copyUtil = new FileCopyUtil();
            // During the copy, progress comes from the copier's running byte count; after it, the
            // count carries on from copyFileTotalLength.
            copyUtil.ProgressChanged += (_s, _e) => App.UpdateWatingRingProgress((int)(copyUtil.CopiedLength * 1000 / totalLength));
            copyUtil.Copy(copyItemList);

            // xmlを出力する
            long curLength = copyFileTotalLength;
            // curLength is passed by value, so the XML step's increments do not come back here.
            // Adding outputXmlTotalLength afterwards puts the local count where that step
            // finished.
            OutputXmlForSaving(MivolixProjectorFolder, curLength, totalLength);
            curLength += outputXmlTotalLength;

            // 一時フォルダのコンテンツをEPSON_PROJECTORフォルダに移動する
            MediaList.ForEach(x => { if (x.MoveFileToMivolixProjectorFolder(this)) UpdateProgress(ref curLength, totalLength); });

            // AutoStart.sfcを出力する
            OutputAutoStart(ProjectName, Resolution, MovieType, ProjRootFolder);

            // The project is marked saved only after every copy, XML write and AutoStart.sfc
            // export has returned.
            State = ProjectState.NoEdit;
        }

        /// <summary>
        /// 新しいプロジェクトに保存する
        /// </summary>
        /// <param name="dstProject"></param>
        /// <param name="outResolution"></param>
        public void SaveAs(ProjectFolderManager dstProject, ProjectorResolution outResolution)
        {
            // 解像度が変更された時だけ、filter*.xmlを更新する
            // この処理を中断するとプロジェクトが壊れるので、ファイルコピーの前に処理する
            if (this.Resolution != outResolution)
            {
                // As in Save, the filter XML files are written again for a new resolution before
                // any copying.
                this.Resolution = outResolution;
                SaveAllFilters();
            }

            // 保存先のフォルダのファイルをすべて削除する
            FileSystemUtil.SafeDeleteFolder(dstProject.MivolixProjectorFolder);

            // MIVOLIX_PROJECTORフォルダのフォルダーを作成する
            ProjectFolderManager.CreateProjectFolders(dstProject.MivolixProjectorFolder);

            // コピー対象のXMLのコピーリストを作る
            var copyItemList = new List<CopyFileItem>();
            // The XML is copied into both the destination's projector folder and its temp folder,
            // so after the switch the temp folder already holds a working copy.
            AddCopyXmlItemForSaving(copyItemList, TempProjectorFolder, dstProject.MivolixProjectorFolder);
            AddCopyXmlItemForSaving(copyItemList, TempProjectorFolder, dstProject.TempProjectorFolder);

            // コピー対象のバイナリのコピーリストを作る
            CustomFilter_List.ForEach(x => FilterUserShapeData.AddCopyFileItem(copyItemList, x, dstProject.MivolixProjectorFolder));
            // Unlike Save, every custom filter binary and every media file is copied, because the
            // destination folder was just emptied.
            MediaList.ForEach(x => x.AddCopyFileItemToTargetProjectorFolder(copyItemList, this, dstProject.MivolixProjectorFolder));

            // プログレスバー設定
            long copyFileTotalLength = copyItemList.Sum(x => x.Length);
            long outputXmlTotalLength = CalcLengthOutputXmlForSaving();
            long totalLength = outputXmlTotalLength + copyFileTotalLength;

            // コピーリストの内容をコピーする
            var copyUtil = new FileCopyUtil();
            copyUtil.ProgressChanged += (_s, _e) => App.UpdateWatingRingProgress((int)(copyUtil.CopiedLength * 1000 / totalLength));
            copyUtil.Copy(copyItemList);

            // xmlを出力する
            OutputXmlForSaving(dstProject.MivolixProjectorFolder, copyFileTotalLength, totalLength);

            // AutoStart.sfcを出力する
            var autoStart = new AutoStartSfc(ProjRootFolder);
            // An existing AutoStart.sfc is copied first, so OutputAutoStart on the destination
            // keeps its settings and overwrites only the project fields.
            if (autoStart.IsFileExist(-1))
            { 
                autoStart.CopyXml(dstProject.ProjRootFolder, -1); 
            }
            OutputAutoStart(dstProject.OriginalProjectName, Resolution, MovieType, dstProject.ProjRootFolder);

            // 一時フォルダを削除する
            DeletedMediaList.Clear();
            // The old temp folder is deleted before _projFolder is replaced, because
            // DeleteTempFolder works on the current folder manager.
            DeleteTempFolder();
            _projFolder = dstProject;
            ProjectName = dstProject.OriginalProjectName;
            // Once the folder manager points at the destination, each filter's original file path
            // is moved to the new projector folder and no media counts as being in the temp
            // folder.
            CustomFilter_List.ForEach(x => FilterUserShapeData.ChangeProjectOfOriginalFilePath(x, MivolixProjectorFolder));
            MediaList.ForEach(x => x.ForcedClearInTempFolderFlag());

            State = ProjectState.NoEdit;
        }

        /// <summary>
        /// Starts from the settings in an existing AutoStart.sfc, or from ProjectInfo defaults if
        /// there is none or it fails to read, then overwrites version, name, resolution, movie type
        /// and play style.
        /// </summary>
        private void OutputAutoStart(string projectName, ProjectorResolution resolution, AcceptableMovieInfo movieType, string projRootFolder)
        {
            var autoStart = new AutoStartSfc(projRootFolder);
            ProjectInfo info = new ProjectInfo();
            try
            {
                if (autoStart.IsFileExist(-1))
                {
                    info = autoStart.Import();
                }
            }
            catch (Exception ex) when (ex is IOException || ex is BaseXml.BaseXmlException)
            {
                // AutoStart.sfc読み込み失敗時はデフォルト設定となるの、全部書き込む
            }

            info.Version = ProjectInfo.CurrentVersion;
            info.ProjectName = projectName;
            info.Resolution = resolution;
            info.MovieType = movieType;
            // The play style follows the model: no schedules gives PlayStyle1, schedules without
            // groups gives PlayStyle2, and schedules with groups gives PlayStyle3. These match the
            // three playstyle files written by OutputXmlForSaving.
            if (ScheduleList.Count == 0)
            {
                info.PlayStyle = "CONFIG/PlayStyle1.xml";
            }
            else if (GroupList.Count() == 0)
            {
                info.PlayStyle = "CONFIG/PlayStyle2.xml";
            }
            else
            {
                info.PlayStyle = "CONFIG/PlayStyle3.xml";
            }

            autoStart.Export(info);
        }

        /// <summary>
        /// 保存時にコピーするファイルのパスを設定する
        /// </summary>
        /// <param name="list"></param>
        private void AddCopyXmlItemForSaving(List<CopyFileItem> list, string srcProjectorFolder, string dstProjectorFolder)
        {
            // 必ず存在するファイル
            var remoconXml = new RemoconXml(srcProjectorFolder);
            // An index of -1 selects the single, unnumbered file of that kind, while playlist and
            // filter entries pass a playlist ID or filter ID.
            list.Add(remoconXml.CreateCopyEntry(dstProjectorFolder, -1));
            var playlistsXml = new PlaylistsXml(srcProjectorFolder);
            list.Add(playlistsXml.CreateCopyEntry(dstProjectorFolder, -1));
            if (PlaylistInfo_List.Count > 0)
            {
                var playlistIdXml = new PlaylistIdXml(srcProjectorFolder);
                var filterXml = new FilterXml(srcProjectorFolder);
                foreach (PlaylistInfo info in PlaylistInfo_List)
                {
                    list.Add(playlistIdXml.CreateCopyEntry(dstProjectorFolder, info.PlaylistID));
                    // FilterID equals PlaylistID after NormalizePlaylistInfoList, so each playlist
                    // brings the filter file with its own number.
                    list.Add(filterXml.CreateCopyEntry(dstProjectorFolder, info.Filter.FilterID));
                }
            }

            // プレイリストが無くてもmedialistは存在する
            var medialistXml = new MedialistXml(srcProjectorFolder);
            list.Add(medialistXml.CreateCopyEntry(dstProjectorFolder, -1));

            // user_shape.xmlを保存先フォルダに出力する
            var userShapeXml = new UserShapeXml(srcProjectorFolder);
            list.Add(userShapeXml.CreateCopyEntry(dstProjectorFolder, -1));
        }

        /// <summary>
        /// 出力xmlのファイル長を計算する
        /// </summary>
        /// <returns></returns>
        private int CalcLengthOutputXmlForSaving()
        {
            // The estimate counts five fixed XML writes (three playstyles, playlist and group)
            // plus one per timetable file, 16384 units each: two timetable files give (5 + 2) ×
            // 16384 = 114688.
            var grpXmlNum = TimetableXmlManager.GetExportFileCount(ScheduleList);
            return (5 + grpXmlNum) * 16384;
        }

        /// <summary>
        /// projectorフォルダにxmlを出力する
        /// </summary>
        private void OutputXmlForSaving(string dstProjectorFolder, long curLength, long totalLength)
        {
            // playstyle*.xml
            var playstyle = new PlayStyle();
            // One PlayStyle object is reused, and Number picks the output file, so all three
            // variants are written in turn with only the changed fields set.
            var playstyleXml = new PlayStyleXml(dstProjectorFolder);

            // 最終プレイリスト
            playstyle.Number = 1;
            playstyle.AppType = "PlaylistPlayer";
            playstyle.PlayMode = "LastPlaylist";
            playstyle.Grouping = 0;
            playstyleXml.Export(playstyle);
            // Each fixed write advances progress by 16384, the per-file amount that
            // CalcLengthOutputXmlForSaving assumed.
            UpdateProgress(ref curLength, totalLength);

            // 時間帯
            playstyle.Number = 2;
            playstyle.AppType = "PlaylistPlayer";
            playstyle.PlayMode = "TimeTable";
            playstyle.Grouping = 0;
            playstyleXml.Export(playstyle);
            UpdateProgress(ref curLength, totalLength);

            // 時間帯＋グループ
            playstyle.Number = 3;
            playstyle.AppType = "PlaylistPlayer";
            playstyle.PlayMode = "TimeTable";
            playstyle.Grouping = 1;
            playstyleXml.Export(playstyle);
            UpdateProgress(ref curLength, totalLength);

            // Playlist1.xml
            var playlistMngr = new PlaylistXmlManager(dstProjectorFolder);
            playlistMngr.ExportMedialistUsedPlaylist(PlaylistInfo_List, MediaList.ConvertAll(x => x.Info));
            UpdateProgress(ref curLength, totalLength);

            // group.xml
            var groupXml = new GroupXml(dstProjectorFolder);
            groupXml.Export(GroupList);
            UpdateProgress(ref curLength, totalLength);

            // Timetable.xml, TimetableGupX.xml
            var timetableXmlMngr = new TimetableXmlManager(dstProjectorFolder);
            // The handler captures curLength, so each exported timetable file adds another 16384
            // to the same running count.
            timetableXmlMngr.XmlExpoted += (_s, _e) => UpdateProgress(ref curLength, totalLength);
            timetableXmlMngr.Export(ScheduleList);
        }
        #endregion


        #region プロジェクトの個別保存

        /// <summary>
        /// playlist*.xmlとremocon.xmlを出力する
        /// </summary>
        public void SavePlaylistsAndRemocon()
        {
            var playlistManager = new PlaylistXmlManager(TempProjectorFolder);
            // Like the other SaveX methods, this writes only into TempProjectorFolder; the project
            // folder changes at Save or SaveAs.
            playlistManager.ExportPlaylistsAndRemocon(PlaylistInfo_List);
        }

        /// <summary>
        /// playlist*.xmlを出力する
        /// </summary>
        public void SavePlaylistId(PlaylistInfo playlist)
        {
            // The playlist's total time is recomputed from the current media before export, so the
            // written XML reflects any change to the media.
            playlist.UpdateTotalTime(MediaList);
            var playlistManager = new PlaylistXmlManager(TempProjectorFolder);
            playlistManager.ExportPlaylistId(playlist, Resolution);
        }

        /// <summary>
        /// filter*.xmlを出力する
        /// </summary>
        public void SaveAllFilters()
        {
            var playlistManager = new PlaylistXmlManager(TempProjectorFolder);
            // Writes filter XML for every playlist at the current Resolution; Save and SaveAs call
            // this after changing the resolution.
            playlistManager.ExportAllFilters(PlaylistInfo_List, Resolution);
        }

        /// <summary>
        /// medialist.xmlを出力する
        /// </summary>
        public void SaveMedialist()
        {
            var medialistXml = new MedialistXml(TempProjectorFolder);
            medialistXml.Export(MediaList.ConvertAll(x => x.Info));
        }
        #endregion
    }
}
