/*
 * Holds the playlist tab's state and editing logic. That state covers the playlists in
 * ProjectData, the playlist loaded for editing (a working copy in currentPlaylistInfo, shown
 * through TimelineContentsInfo_List), the imported media list that a BackgroundWorker fills, and
 * temporary media picked from folders that are copied into the project only when a save runs.
 * EditState moves between idl, newPlaylist and editPlaylist and drives the enable flags that
 * UpdateControlEnable refreshes. Any action that leaves the loaded playlist first calls
 * AutoSaveAsync, which validates the playlist, runs SavePlaylistCore on a worker thread and then
 * returns to idle. Additions are checked against a limit of 100 timeline items and 20 conversions,
 * and their failures are gathered into one error dialog. StopThreadTransitionPageTop cancels
 * background loading and raises QuitEditEvent once every loader has finished.
 */
using Prism.Mvvm;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System;
using Prism.Commands;
using System.ComponentModel;
using System.Windows.Controls;

using System.Threading.Tasks;
using System.IO;

using ContentsManagementApp.Model;
using ContentsManagementApp.View;

using Microsoft.WindowsAPICodePack.Dialogs;

namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// コンテンツ管理 プレイリストタブ　ViewModel
    /// </summary>
    public partial class PlaylistTabItemViewModel : BindableBase
    {
        /// <summary>
        /// These events let the view react without a reference from this view model: QuitEditEvent
        /// when editing may end after background work stops, and the reset events before lists are
        /// cleared or rebuilt.
        /// </summary>
        public event EventHandler QuitEditEvent;
        public event EventHandler TimelineScrollToBottomEvent;
        public event EventHandler VideoListBoxResetEvent;
        public event EventHandler PictureListBoxResetEvent;
        public event EventHandler TimelineListBoxResetEvent;

        /// <summary>
        /// All commands are assigned once in SetCommands during construction. Because their setters
        /// raise no change notification, they must be set before the view binds to them.
        /// </summary>
        public ICommand PlaylistSelectionChangedCommand { get; private set; }
        public ICommand PlaylistNewButtonClickCommand { get; private set; }
        public ICommand PlaylistCopyButtonClickCommand { get; private set; }
        public ICommand PlaylistDeleteButtonClickCommand { get; private set; }

        public ICommand VideoParentButtonClickCommand { get; private set; }
        public ICommand VideoBrowseButtonClickCommand { get; private set; }
        public ICommand VideoReloadAndSearchButtonClickCommand { get; private set; }
        public ICommand VideoConvertSettingButtonClickCommand { get; private set; }
        public ICommand AvailableVideoFormatsCommand { get; private set; }

        public ICommand PictureParentButtonClickCommand { get; private set; }
        public ICommand PictureBrowseButtonClickCommand { get; private set; }
        public ICommand PictureReloadAndSearchButtonClickCommand { get; private set; }
        public ICommand AvailablePictureFormatsCommand { get; private set; }

        public ICommand AddContentsButtonClickCommand { get; private set; }
        public ICommand DeleteContentsButtonClickCommand { get; private set; }
        public ICommand TimelineSettingButtonClickCommand { get; private set; }
        public ICommand TimelineSaveButtonClickCommand { get; private set; }
        public ICommand TimelineCancelButtonClickCommand { get; private set; }
        public ICommand TimelineDeleteButtonClickCommand { get; private set; }
        public ICommand PreviewButtonClickCommand { get; private set; }

        /// <summary>
        /// The generic TextBox commands receive the folder path box, so reload/search can read a
        /// typed path. The object commands receive the view's list selection and treat it as an
        /// IList.
        /// </summary>
        private void SetCommands()
        {
            PlaylistSelectionChangedCommand = new DelegateCommand(PlaylistSelectionChanged);
            PlaylistNewButtonClickCommand = new DelegateCommand(PlaylistNewButtonClicked);
            PlaylistCopyButtonClickCommand = new DelegateCommand(PlaylistCopyButtonClicked);
            PlaylistDeleteButtonClickCommand = new DelegateCommand(PlaylistDeleteButtonClicked);

            VideoParentButtonClickCommand = new DelegateCommand(VideoParentButtonClicked);
            VideoBrowseButtonClickCommand = new DelegateCommand(VideoBrowseButtonClicked);
            VideoReloadAndSearchButtonClickCommand = new DelegateCommand<TextBox>(VideoReloadAndSearchButtonClicked);
            VideoConvertSettingButtonClickCommand = new DelegateCommand(VideoConvertSettingButtonClicked);
            AvailableVideoFormatsCommand = new DelegateCommand(AvailableVideoFormatsClicked);

            PictureParentButtonClickCommand = new DelegateCommand(PictureParentButtonClicked);
            PictureBrowseButtonClickCommand = new DelegateCommand(PictureBrowseButtonClicked);
            PictureReloadAndSearchButtonClickCommand = new DelegateCommand<TextBox>(PictureReloadAndSearchButtonClicked);
            AvailablePictureFormatsCommand = new DelegateCommand(AvailablePictureFormatsClicked);

            AddContentsButtonClickCommand = new DelegateCommand<object>(AddContentsButtonClicked);
            DeleteContentsButtonClickCommand = new DelegateCommand<object>(DeleteContentsButtonClicked);
            TimelineSettingButtonClickCommand = new DelegateCommand(TimelineSettingButtonClicked);
            TimelineSaveButtonClickCommand = new DelegateCommand(TimelineSaveButtonClicked);
            TimelineCancelButtonClickCommand = new DelegateCommand(TimelineCancelButtonClicked);
            TimelineDeleteButtonClickCommand = new DelegateCommand(TimelineDeleteButtonClicked);
            PreviewButtonClickCommand = new DelegateCommand(PreviewButtonClicked);
        }

        // プレイリストに登録可能な最大数
        public const int PLAYLIST_MAX = 50;
        /// <summary>
        /// Remote-control numbers run from 1 to 9, matching the digit entries of REMOTE_SHORTCUT.
        /// </summary>
        private const int REMOCON_NO_MIN = 1;
        private const int REMOCON_NO_MAX = 9;
        /// <summary>
        /// The maximum number of items on one playlist's timeline. The split insertion uses the
        /// same cap, and the folder listing uses it as a batch-size threshold.
        /// </summary>
        private const int TIMELINE_CONTENTS_MAX = 100;

        /// <summary>
        /// These computed flags raise no notification of their own; UpdateControlEnable raises it
        /// when the loaded index, EditState or the playlist collection changes. Copying is refused
        /// while the loaded playlist is still new and unsaved, or when PLAYLIST_MAX playlists
        /// already exist.
        /// </summary>
        public bool Playlist_IsEnable => playlistInfo_LoadedIndex >= 0;
        public bool Playlist_CanCreate => ProjectData.PlaylistInfo_List.Count() < PLAYLIST_MAX;
        public bool CopyButton_IsEnabled => Playlist_IsEnable && (EditState != PlaylistState.newPlaylist) && Playlist_CanCreate;
        public bool TimelineSaveButton_IsEnabled => EditState != PlaylistState.idl;

        /// <summary>
        /// No change notification is raised for IsEdit, so bindings to it are not refreshed
        /// automatically.
        /// </summary>
        public bool IsEdit => (playlistInfo_LoadedIndex >= 0) && (EditState != PlaylistState.idl);



        /// <summary>
        /// Raises change notifications for every derived enable flag, because they have no backing
        /// fields of their own.
        /// </summary>
        private void UpdateControlEnable()
        {
            OnPropertyChanged("Playlist_IsEnable");
            OnPropertyChanged("Playlist_CanCreate");
            OnPropertyChanged("CopyButton_IsEnabled");
            OnPropertyChanged("TimelineSaveButton_IsEnabled");
        }

        private bool _previewButton_IsEnabled;
        /// <summary>
        /// Set by UpdateTotalDuration, so preview is possible exactly when the timeline has at
        /// least one item.
        /// </summary>
        public bool PreviewButton_IsEnabled
        {
            get
            {
                return _previewButton_IsEnabled;
            }
            set
            {
                SetProperty(ref _previewButton_IsEnabled, value);
            }
        }



        /// <summary>
        /// プレイリスト選択インデックス
        /// </summary>
        private int playlistInfo_SelectedIndex = -1;
        /// <summary>
        /// The index selected in the playlist list. It can differ from PlaylistInfo_LoadedIndex
        /// between a click and the moment PlaylistSelectionChanged loads that playlist, or resets
        /// the selection when the autosave fails.
        /// </summary>
        public int PlaylistInfo_SelectedIndex
        {
            get { return playlistInfo_SelectedIndex; }
            set { SetProperty(ref playlistInfo_SelectedIndex, value); }
        }

        /// <summary>
        /// プレイリスト読込済みインデックス
        /// </summary>
        private int playlistInfo_LoadedIndex = -1;
        /// <summary>
        /// The index whose copy is shown on the timeline, or -1 for none. The setter only refreshes
        /// the enable flags on a real change and raises no notification for this property itself.
        /// </summary>
        public int PlaylistInfo_LoadedIndex
        {
            get { return playlistInfo_LoadedIndex; }
            set
            {
                if (playlistInfo_LoadedIndex != value)
                {
                    playlistInfo_LoadedIndex = value;
                    UpdateControlEnable();
                }
            }
        }

        /// <summary>
        /// コンテンツタブ連動タブ選択インデックス
        /// </summary>
        private int contentsTab_SelectedIndex;
        /// <summary>
        /// Tab 0 is the only tab that shows the delete button. Every change closes the
        /// available-formats window, and the constructor uses tab 2 when the config stores -1.
        /// </summary>
        public int ContentsTab_SelectedIndex
        {
            get { return contentsTab_SelectedIndex; }
            set
            {
                SetProperty(ref contentsTab_SelectedIndex, value);

                if (contentsTab_SelectedIndex == 0)
                {
                    DeleteContentsButton_Visibility = Visibility.Visible;
                }
                else
                {
                    DeleteContentsButton_Visibility = Visibility.Hidden;
                }

                CloseAvailableContentsFormatsDialog();
            }
        }

        /// <summary>
        /// 再生用コンテンツリスト
        /// </summary>
        private ObservableCollection<RegisteredContent> importedContentsInfo_List = new ObservableCollection<RegisteredContent>();
        /// <summary>
        /// Registered media shown in the imported tab. The background loader, conversion results,
        /// saves and deletions all add to or remove from it on the UI thread.
        /// </summary>
        public ObservableCollection<RegisteredContent> ImportedContentsInfo_List
        {
            get { return importedContentsInfo_List; }
            set { SetProperty(ref importedContentsInfo_List, value); }
        }

        // 読込済みで登録済みコンテンツリストへの追加待ちのコンテンツ
        private Queue<RegisteredContent> loaded_queue = new Queue<RegisteredContent>(100);

        /// <summary>
        /// コンテンツ削除ボタン 表示制御
        /// </summary>
        private Visibility deleteContentsButton_Visibility;
        public Visibility DeleteContentsButton_Visibility
        {
            get { return deleteContentsButton_Visibility; }
            set { SetProperty(ref deleteContentsButton_Visibility, value); }
        }

        /// <summary>
        /// プレイリスト名
        /// </summary>
        private string timelinePlaylistName;
        /// <summary>
        /// The playlist is marked as edited only when the name really changes while a playlist is
        /// loaded. SetCurrentPlaylistInfo sets the name while the loaded index is -1, so loading a
        /// playlist does not count as editing it.
        /// </summary>
        public string TimelinePlaylistName
        {
            get { return timelinePlaylistName; }
            set
            {
                if (SetProperty(ref timelinePlaylistName, value))
                {
                    if (playlistInfo_LoadedIndex >= 0)
                    {
                        EditState = PlaylistState.editPlaylist;
                    }
                }
            }
        }

        private bool timelinePlaylistName_IsFocused;
        public bool TimelinePlaylistName_IsFocused
        {
            get { return timelinePlaylistName_IsFocused; }
            set { SetProperty(ref timelinePlaylistName_IsFocused, value); }
        }

        /// <summary>
        /// Bound as the remote-number choices; the constructor fills it from REMOTE_SHORTCUT.
        /// </summary>
        private string[] timelineRemoteShortcut_List;
        public string[] TimelineRemoteShortcut_List
        {
            get { return timelineRemoteShortcut_List; }
            set { SetProperty(ref timelineRemoteShortcut_List, value); }
        }

        /// <summary>
        /// The empty entry stands for no remote number. UpdateRemoconNo maps it to -1 and parses
        /// the digit entries into RemoconNo.
        /// </summary>
        private readonly string[] REMOTE_SHORTCUT = new string[] { "", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

        private string timelineRemoteShortcut_SelectedItem;
        /// <summary>
        /// Follows the same rule as TimelinePlaylistName: it flags editing only on a real change
        /// while a playlist is loaded, so loading a playlist does not count.
        /// </summary>
        public string TimelineRemoteShortcut_SelectedItem
        {
            get { return timelineRemoteShortcut_SelectedItem; }
            set
            {
                if (SetProperty(ref timelineRemoteShortcut_SelectedItem, value))
                {
                    if (playlistInfo_LoadedIndex >= 0)
                    {
                        EditState = PlaylistState.editPlaylist;
                    }
                }
            }
        }


        // プレイリスト時間軸表示コンテンツリスト
        public ObservableCollection<TimelineContent> TimelineContentsInfo_List { get; private set; }

        // プレイリスト時間軸コンテンツリスト選択インデックス
        private int timelineContentsInfo_SelectedIndex;
        /// <summary>
        /// Written by the view without change notification; TimelineDeleteButtonClicked treats -1
        /// as no selection.
        /// </summary>
        public int TimelineContentsInfo_SelectedIndex
        {
            get { return timelineContentsInfo_SelectedIndex; }
            set { timelineContentsInfo_SelectedIndex = value; }
        }


        /// <summary>
        /// The shared project instance; playlists, media list, schedule and saving all go through
        /// it.
        /// </summary>
        public ProjectDataManager ProjectData { get; private set; }

        // ファイル読込中
        public bool IsLoadingEditFiles { get; set; }

        /// <summary>
        /// The dialogs are injected services, so this view model opens them through ShowDialog
        /// without creating windows itself.
        /// </summary>
        private IDialogService dlgPlaylistSetting;
        private IDialogService dlgConvertSetting;
        private IDialogService dlgAddContentsError;
        private IDialogService dlgPreview;

        private PlaylistState _editState;
        /// <summary>
        /// A new playlist stays newPlaylist however much it is edited, because the change to
        /// editPlaylist is ignored. That keeps the copy button disabled and lets CancelEdit delete
        /// the playlist instead of reloading it. Leaving newPlaylist for idl is still allowed.
        /// </summary>
        public PlaylistState EditState
        {
            get
            {
                return _editState;
            }
            set
            {
                // プレイリスト切り替え時に編集状態を退避するため、
                // 新規状態を編集状態に変更しないようにする。
                if ((_editState == PlaylistState.newPlaylist)
                    && (value == PlaylistState.editPlaylist))
                {
                    return;
                }

                if (SetProperty(ref _editState, value))
                {
                    UpdateControlEnable();
                }
            }
        }

        /// <summary>
        /// A working copy made in SetCurrentPlaylistInfo. Settings and timeline edits go into it
        /// and reach the stored entry only through CopyFrom in SavePlaylistCore. It is null while
        /// no playlist is loaded.
        /// </summary>
        private PlaylistInfo currentPlaylistInfo;

        /// <summary>
        /// Media chosen from folders but not yet registered in the project. The list is created in
        /// LoadProjectData, and methods that use it depend on that call having run. It is cleared
        /// on save, cancel and playlist switch.
        /// </summary>
        private List<TemporaryMedia> tmpMediaList;

        // 現在選択されている動画画質
        public ProjectorResolution CurrentResolution;


        #region 合計時間 変数

        // 合計時間
        private string _totalDuration;
        /// <summary>
        /// Display text of the summed duration, or null when the timeline is empty.
        /// </summary>
        public string TotalDuration
        {
            get
            {
                return _totalDuration;
            }
            set
            {
                SetProperty(ref _totalDuration, value);
            }
        }

        // 合計時間算出
        private void UpdateTotalDuration()
        {
            // Runs on every timeline collection change through the constructor's handler, and
            // again after interval changes that alter picture durations without changing the
            // collection.
            TotalDuration = (TimelineContentsInfo_List.Count > 0) ? TimelineContent.GetDurationText(TimelineContentsInfo_List.Sum(x => x.Duration)) : null;
            PreviewButton_IsEnabled = (TimelineContentsInfo_List.Count > 0);
        }

        #endregion

        // 登録済みコンテンツ取込用BackgroundWorker
        private BackgroundWorker importedContentsInfoListLoadBackgroundWorker;

        /// <summary>
        /// Set by StopThreadTransitionPageTop. Completion handlers check it and raise QuitEditEvent
        /// when the last background task finishes.
        /// </summary>
        private bool transitionPageTop_Flag;

        /// <summary>
        /// The folder list helpers are created first, and the playlist collection handler renumbers
        /// playlists and refreshes the enable flags on any add, remove or move. Setting
        /// ContentsTab_SelectedIndex here already updates the delete button's visibility.
        /// </summary>
        public PlaylistTabItemViewModel(IDialogService _dlgPlaylistSetting, IDialogService _dlgConvertSetting, IDialogService _dlgAddContentsError, IDialogService _dlgPreview)
        {
            dlgPlaylistSetting = _dlgPlaylistSetting;
            dlgConvertSetting = _dlgConvertSetting;
            dlgAddContentsError = _dlgAddContentsError;
            dlgPreview = _dlgPreview;

            _videoContents = new VideoContentsListInfo(this);
            _pictureContents = new PictureContentsListInfo(this);

            // プロジェクトデータ
            ProjectData = ProjectDataManager.GetInstance();

            // プレイリストリスト更新通知イベント
            ProjectData.PlaylistInfo_List.CollectionChanged +=
                (_o, _e) =>
                {
                    // Renumbering runs on every change, so No always matches the list order,
                    // including after Move.
                    RefreshPlaylistNumber();    // プレイリストの番号を再計算
                    UpdateControlEnable();
                };

            TimelineContentsInfo_List = new ObservableCollection<TimelineContent>();
            TimelineContentsInfo_List.CollectionChanged +=
                (_o, _e) =>
                {
                    UpdateTotalDuration();
                };

            SetCommands();

            IsVideoPathTextEdit = false;
            IsPicturePathTextEdit = false;

            var cfg = AppConfigDataManager.GetInstance();

            // A stored value of -1 means no tab has been remembered yet, so the picture tab is
            // used.
            if (cfg.configData.playlistContentsTab == -1)
            {
                ContentsTab_SelectedIndex = 2;  //写真
            }
            else
            {
                ContentsTab_SelectedIndex = cfg.configData.playlistContentsTab;
            }

            TimelineRemoteShortcut_List = REMOTE_SHORTCUT;
        }

        /// <summary>
        /// Points both folder lists at the configured folders; InitVideoContentsTab and
        /// InitPictureContentsTab fall back to the user's video and picture folders when a
        /// configured folder is missing. Both selections are then cleared.
        /// </summary>
        public void Init()
        {
            _videoContents.Initialize();
            _pictureContents.Initialize();

            transitionPageTop_Flag = false;

            // コンフィグファイル読込
            var cfg = AppConfigDataManager.GetInstance();
            InitVideoContentsTab(cfg.configData.contentsVideoFolder);
            InitPictureContentsTab(cfg.configData.contentsPictureFolder);

            EditState = PlaylistState.idl;

            //選択解除
            PlaylistInfo_LoadedIndex = -1;
            PlaylistInfo_SelectedIndex = -1;
        }

        /// <summary>
        /// Clears the timeline, the imported list and the temporary media. tmpMediaList must
        /// already exist, which LoadProjectData ensures.
        /// </summary>
        public void ClearList()
        {
            TimelineContentsInfo_List.Clear();
            ImportedContentsInfo_List.Clear();
            tmpMediaList.Clear();

        }

        /// <summary>
        /// 編集データに保存されいている	全プレイリスト情報とメディアの集合ファイルを読み込む
        /// </summary>
        public void LoadProjectData()
        {
            // Starts with empty temporary and imported lists, then loads the first playlist if
            // there is one. The timeline is therefore built before the background load of imported
            // media starts, and EditState returns to idle after the load.
            tmpMediaList = new List<TemporaryMedia>();
            ImportedContentsInfo_List.Clear();

            // プレイリスト
            if (ProjectData.PlaylistInfo_List.Count > 0)
            {
                SetCurrentPlaylistInfo(0);
                PlaylistInfo_SelectedIndex = 0;
            }
            else
            {
                SetCurrentPlaylistInfo(-1);
                PlaylistInfo_SelectedIndex = -1;
            }

            EditState = PlaylistState.idl;
            StartLoadingImportedContentsList();
        }


        /// <summary>
        /// Returns the first ID of the lowest run of num consecutive free IDs above 0, across
        /// registered and temporary media. Example with IDs {1, 2, 5, 9}: num 2 finds the gap 3–4
        /// and returns 3; num 3 finds 6–8 and returns 6; num 4 finds no gap and returns 10. With no
        /// media at all it returns 1.
        /// </summary>
        private int GetNewMediaID(int num)
        {
            int _num = ProjectData.MediaList.Count + tmpMediaList.Count;
            if (_num == 0)
            {
                return 1;
            }

            int[] buf = new int[_num];

            for (int i = 0; i < ProjectData.MediaList.Count; i++)
            {
                buf[i] = ProjectData.MediaList[i].MediaID;
            }

            for (int i = 0; i < tmpMediaList.Count; i++)
            {
                buf[ProjectData.MediaList.Count + i] = tmpMediaList[i].MediaID;
            }

            Array.Sort(buf);

            int last = 0;
            for (int i = 0; i < buf.Length; i++)
            {
                int cur = buf[i];
                // cur - last - 1 is the number of free IDs strictly between the previous and the
                // current ID, so the first run wide enough wins.
                if (cur - last - 1 >= num)
                {
                    // 連番で範囲を数えて空きがあれば返す。
                    return last + 1;
                }
                last = cur;
            }
            // 空きがなければMAXの次の数を返す。
            return buf[_num - 1] + 1;
        }

        /// <summary>
        /// プレイリスト番号を再計算
        /// </summary>
        private void RefreshPlaylistNumber()
        {
            // Numbers the playlists from 1 in list order, so the first is No 1 and the third is No
            // 3.
            int num = 1;
            foreach (var info in ProjectData.PlaylistInfo_List)
            {
                info.No = num++;
            }
        }

        /// <summary>
        /// 登録済みコンテンツ取込スレッド開始
        /// </summary>
        public void StartLoadingImportedContentsList()
        {
            //ロードキューをクリア。
            this.loaded_queue.Clear();

            // Media already present in the imported list get no loader, so a repeated start only
            // fetches what is missing. Each start creates a new worker and stores it in a field,
            // which is used for cancellation and counted by ThreadCount. The field is set to null
            // when there is nothing to load.
            var list = new List<ThumbnailLoader>(ProjectData.MediaList.Count);
            ProjectData.MediaList.ForEach(x =>
            {
                //既に登録済みコンテンツリストにあるコンテンツは、ロードしない。
                if (ImportedContentsInfo_List.Any(y => y.MediaID == x.MediaID) == false)
                {
                    list.Add(x.CreateLoader());
                }
            });

            if (list.Count > 0)
            {
                var bw = new BackgroundWorker();
                bw.WorkerSupportsCancellation = true;
                bw.DoWork += new DoWorkEventHandler(ImportedContentsInfoListLoadBackgroundWorker_DoWork);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ImportedContentsInfoListLoadBackgroundWorker_RunWorkerCompleted);
                importedContentsInfoListLoadBackgroundWorker = bw;

                importedContentsInfoListLoadBackgroundWorker.RunWorkerAsync(list);
            }
            else
            {
                importedContentsInfoListLoadBackgroundWorker = null;
            }
        }

        /// <summary>
        /// 登録済みコンテンツ取込スレッド終了要求
        /// </summary>
        public void StopLoadingImportedContentsList()
        {
            // Only requests cancellation. The worker notices it between items and completes
            // through RunWorkerCompleted.
            if (importedContentsInfoListLoadBackgroundWorker != null && importedContentsInfoListLoadBackgroundWorker.IsBusy == true)
            {
                importedContentsInfoListLoadBackgroundWorker.CancelAsync();
            }
        }







        // 登録済みコンテンツ取込BackgroundWorkerDoWork
        private void ImportedContentsInfoListLoadBackgroundWorker_DoWork(object _sender, DoWorkEventArgs _e)
        {
            // Runs on the worker thread; App.RunGC follows the load, which creates many thumbnail
            // objects.
            LoadImportedContentsInfoListBackground(_e);
            App.RunGC();
        }

        private void LoadImportedContentsInfoListBackground(DoWorkEventArgs _e)
        {
            // Works in two passes. The first reads file properties for all loaders and keeps only
            // those with a non-zero length, sorted newest first and then by file name. The second
            // opens thumbnails and hands them to the UI in batches.
            List<ThumbnailLoader> list = _e.Argument as List<ThumbnailLoader>;

            foreach (var info in list)
            {
                if (importedContentsInfoListLoadBackgroundWorker.CancellationPending == true)
                {
                    _e.Cancel = true;
                    return;
                }

                try
                {
                    // Read errors are only traced. Loaders left with FileLength 0 are dropped
                    // below, but their media stays in MediaList, so it can still be deleted.
                    info.LoadFileProperties(ProjectData.MivolixProjectorFolder);
                }
                catch (Exception)
                {
                    Trace.WriteLine("[Error]FilePath : " + info.RelativeFilePath);
                }
            }

            //ファイル読み込みに失敗しても、メディア情報は残っているので削除が可能。
            list.RemoveAll(x => x.FileLength == 0);

            //更新日時の降順、ファイル名順に並べ替え
            List<ThumbnailLoader> secondList =
                list.OrderByDescending(x => x.UpdateTime).
                ThenBy(x => Path.GetFileName(x.RelativeFilePath)).ToList();

            //キューで入力する。
            var queue = new List<ThumbnailLoader>();

            //一定時間ごとにリストに追加するための基準時間
            int diff = Environment.TickCount;

            // The list is walked by index because AddImportedContentsList, running on the UI
            // thread, may set later entries to null when their media already arrived through
            // loaded_queue. The null check skips those entries.
            for (int i = 0; i < secondList.Count; i++)
            {
                // 数が多いと終了まで時間がかかるので、終了指示が来たら抜ける
                if (importedContentsInfoListLoadBackgroundWorker.CancellationPending == true)
                {
                    _e.Cancel = true;
                    return;
                }
                /*読み込んだメディアのサムネイルを開く*/
                ThumbnailLoader info = secondList[i];
                if (info != null)
                {
                    try
                    {
                        //サムネイルの読み込み準備
                        info.OpenThumbnailImage(ProjectData.MivolixProjectorFolder);
                    }
                    catch (Exception)
                    {
                        // エラーが発生時は該当するコンテンツを追加しない
                        Trace.WriteLine("[Error]OpenThumbnailImage : " + info.RelativeThumbnailPath);
                        continue;
                    }

                    queue.Add(info);

                    // About every 500 ms the collected batch is handed to the UI thread with the
                    // current index i, so AddImportedContentsList can null out later duplicates.
                    // The batch and the timer then restart.
                    if (Environment.TickCount - diff > 500)
                    {
                        //前回から500ms時間がたったのでUIに以下を反映する
                        App.Current.Dispatcher.InvokeFunc(() =>
                        {
                            AddImportedContentsList(queue, secondList, i);
                        });
                        queue.Clear();
                        diff = Environment.TickCount;
                    }
                }
            }

            //キューに残ったコンテンツを描画して終了。
            App.Current.Dispatcher.InvokeFunc(() =>
            {
                // The final flush passes secondList.Count as the index, so no later entries remain
                // to be nulled out.
                AddImportedContentsList(queue, secondList, secondList.Count);
            });
        }

        /// <summary>
        /// Merges a loaded batch with loaded_queue, which holds contents that
        /// SetTimelineContentsList or a save created before the background load reached them. A
        /// queued content replaces the batch entry for the same media, so the object already shown
        /// on the timeline is reused. Otherwise it is appended, and the same media's later worker
        /// entry is set to null so it is not added twice.
        /// </summary>
        private void AddImportedContentsList(List<ThumbnailLoader> queue, List<ThumbnailLoader> workerList, int workerCurrentIndex)
        {
            if (queue.Count == 0 && loaded_queue.Count == 0)
            {
                return;
            }

            List<RegisteredContent> registeredMediaInfo_ChangeDateList = new List<RegisteredContent>(queue.Count + loaded_queue.Count);

            //最初にロードして追加するキュー
            foreach (var item in queue)
            {
                // The loader's media is expected to still be in MediaList. Its MediaList entry is
                // updated from the loader only if it is not loaded yet, and that shared entry is
                // what the new RegisteredContent wraps.
                int index = ProjectData.MediaList.FindIndex(x => x.MediaID == item.MediaID);
                if (ProjectData.MediaList[index].IsLoaded == false)
                {
                    ProjectData.MediaList[index].Update(item);     //ロードされてない場合があるので、ロード・更新処理
                }

                registeredMediaInfo_ChangeDateList.Add(new RegisteredContent(ProjectData.MediaList[index]));   //ThumbnailLoaderからRegiteredContentに変換
            }


            // タイムライン表示のために先に読み込まれたキュー
            while (loaded_queue.Count > 0)
            {
                var item = loaded_queue.Dequeue();
                var resultInfoCollectionIndex = registeredMediaInfo_ChangeDateList.FindIndex(x => x.MediaID == item.MediaID);

                if (resultInfoCollectionIndex >= 0)
                {
                    //上書き：最初にロードされて追加された情報を置き換える
                    registeredMediaInfo_ChangeDateList[resultInfoCollectionIndex] = item;
                }
                else
                {
                    registeredMediaInfo_ChangeDateList.Add(item);

                    //追加：次にロードされる画像情報を破棄する
                    int secondIndex = workerCurrentIndex + 1;
                    if (secondIndex < workerList.Count)
                    {
                        resultInfoCollectionIndex = workerList.FindIndex(secondIndex, (x => x?.MediaID == item.MediaID));
                        if (resultInfoCollectionIndex >= 0)
                        {
                            workerList[resultInfoCollectionIndex] = null;
                        }
                    }
                }
            }

            // The used flag is computed against the saved playlists before the contents become
            // visible.
            registeredMediaInfo_ChangeDateList.ForEach(x => x.UpdateUsedTimelineFlag(IsUsedMedia_inPlaylists(x.MediaID)));

            ImportedContentsInfo_List.AddRange(registeredMediaInfo_ChangeDateList);
        }

        // 登録済みコンテンツ取込BackgroundWorkerRunWorkerCompleted
        private void ImportedContentsInfoListLoadBackgroundWorker_RunWorkerCompleted(object _sender, RunWorkerCompletedEventArgs _e)
        {
            // The outcome is only traced; in every case the completion check for leaving the page
            // runs afterwards.
            if (_e.Cancelled == true)
            {
                Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fffffff") + " Imported_RunWorkerCompleted [Cancelled]");
            }
            else if (_e.Error != null)
            {
                Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fffffff") + " Imported_RunWorkerCompleted [Error]" + _e.Error.Message);
            }
            else
            {
                Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fffffff") + " Imported_RunWorkerCompleted [OK]");
            }

            ImportedContentsInfoListCompleted();
        }

        /// <summary>
        /// Leaving is deferred until ThreadCount reaches 0, so whichever background task finishes
        /// last raises QuitEditEvent. BackgroundWorkerCompleted performs the same check for the
        /// folder listings.
        /// </summary>
        private void ImportedContentsInfoListCompleted()
        {
            // ページ遷移指示が出ていて、すべてのBWが終了しているならページを遷移させる
            if (transitionPageTop_Flag == true && ThreadCount() == 0)
            {
                QuitEditEvent?.Invoke(this, EventArgs.Empty);
                transitionPageTop_Flag = false;
                return;
            }
        }


        /// <summary>
        /// 指定されたメディアがいずれかのプレイリストで使用されているか
        /// </summary>
        /// <param name="mediaId"></param>
        /// <returns>使用されている場合はTrue</returns>
        private bool IsUsedMedia_inPlaylists(int mediaId)
        {
            // Checks only saved playlists, not unsaved edits on the timeline, which is why
            // DeleteContentsButtonClicked also checks the timeline separately.
            foreach (var item in ProjectData.PlaylistInfo_List)
            {
                if (item.MediaIdList.Contains(mediaId) == true)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// 指定されたプレイリストを表示
        /// </summary>
        private async void PlaylistSelectionChanged()
        {

            // Nothing happens when the selection is already the loaded playlist. If the autosave
            // fails, the selection returns to the loaded playlist so the unsaved edits stay
            // visible; otherwise the chosen playlist is loaded and starts idle.
            if (PlaylistInfo_SelectedIndex != PlaylistInfo_LoadedIndex)
            {
                // 編集中の場合は自動保存
                if (false == await AutoSaveAsync(true))
                {
                    PlaylistInfo_SelectedIndex = PlaylistInfo_LoadedIndex;
                    return;
                }
                SetCurrentPlaylistInfo(PlaylistInfo_SelectedIndex);
                EditState = PlaylistState.idl;
            }
        }

        /// <summary>
        /// 新規ボタンクリック
        /// </summary>
        private async void PlaylistNewButtonClicked()
        {
            // 編集中の場合は自動保存
            if (false == await AutoSaveAsync(true))
            {
                return;
            }

            // A new PlaylistInfo's default name goes through GetUnusedPlaylistName, so repeated
            // clicks give numbered names.
            AddPlaylist(new PlaylistInfo());
        }

        private async void PlaylistCopyButtonClicked()
        {
            if (PlaylistInfo_SelectedIndex == -1)
            {
                App.ShowWarningBox("PLAYLIST_COMMON_ERROR_MESSAGE_BODY_PLAYLIST_NON_SELECTED", "PLAYLIST_COPY_ERROR_MESSAGE_CAPTION");
                return;
            }

            // The convert count is taken before the autosave, because saving can queue new
            // conversions through StartConvertingContent. In that case the message is shown
            // through the progress dialog's ShowModalDialog instead of directly.
            int prevCount = GetCurrentConvertingCount();
            // 編集中の場合は自動保存
            if (false == await AutoSaveAsync(true))
            {
                return;
            }

            // 選択中のプレイリスト情報をコピー
            PlaylistInfo srcPlaylistInfo = ProjectData.PlaylistInfo_List[PlaylistInfo_SelectedIndex];
            string copyOriginalName = srcPlaylistInfo.PlaylistName;
            AddPlaylist(new PlaylistInfo(srcPlaylistInfo));

            var msg = string.Format(App.LoadString("PLAYLIST_COPY_INFOMATION_MESSAGE_BODY"), "[" + copyOriginalName + "]");
            var caption = App.LoadString("PLAYLIST_COPY_INFOMATION_MESSAGE_CAPTION");

            if (GetCurrentConvertingCount() > prevCount)
            {
                var vm = App.GetConvertProgressDialog()?.DataContext as ParallelConvertProgressDialogViewModel;
                vm?.ShowModalDialog(() =>
                 {
                     App.ShowMessageBox(msg, caption,
                                MessageBoxButton.OK, MessageBoxImage.Information);
                 });

            }
            else
            {
                App.ShowMessageBox(msg, caption,
                                MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }

        /// <summary>
        /// プレイリストを追加
        /// </summary>
        /// <param name="_playlistInfo"></param>
        private void AddPlaylist(PlaylistInfo _playlistInfo)
        {
            // プレイリスト名を未使用の名称に決定
            _playlistInfo.PlaylistName = GetUnusedPlaylistName(_playlistInfo.PlaylistName);		//プレイリスト名が同じ場合にリネームが発生する。

            // プレイリスト情報更新  リモコンナンバー 未使用分の最小値採用
            _playlistInfo.RemoconNo = GetNewRemoconNo();

            // プレイリストID
            _playlistInfo.PlaylistID = GetNewPlaylistID();
            // The filter shares the playlist's ID. EditState newPlaylist, set below, marks the
            // entry as unsaved, so CancelEdit removes it rather than reloading it.
            _playlistInfo.Filter.FilterID = _playlistInfo.PlaylistID;

            // プレイリストに追加
            ProjectData.PlaylistInfo_List.Add(_playlistInfo);
            PlaylistInfo_SelectedIndex = ProjectData.PlaylistInfo_List.Count() - 1;

            EditState = PlaylistState.newPlaylist;
        }

        // 重複しない名前に変更
        private string GetUnusedPlaylistName(string _playlistName)
        {
            // Tries the name itself, then name(1), name(2) and so on. Example: with "A" and "A(1)"
            // taken, "A" is tried, then "A(1)", and "A(2)" is returned. Names are compared
            // case-sensitively with Equals.
            string _tempPlaylistName = _playlistName;

            for (int i = 1; i <= PlaylistTabItemViewModel.PLAYLIST_MAX; i++)
            {
                if (ProjectData.PlaylistInfo_List.Where(x => x.PlaylistName.Equals(_tempPlaylistName)).Count() == 0)
                {
                    break;
                }
                _tempPlaylistName = string.Format("{0}({1})", _playlistName, i);
            }

            return _tempPlaylistName;
        }

        // 空いているリモコンナンバーを返す。（-1 空いてなければエラー）
        private int GetNewRemoconNo()
        {
            // Returns the smallest remote number from 1 to 9 not used by any playlist, or -1 when
            // all nine are taken. Example: with 1, 2 and 4 used, it returns 3.
            int _no = REMOCON_NO_MIN;

            while (_no <= REMOCON_NO_MAX)
            {
                if (ProjectData.PlaylistInfo_List.Where(x => x.RemoconNo.Equals(_no)).Count() == 0)
                {
                    return _no;
                }
                _no++;
            }

            return -1;
        }

        // 未使用のプレイリストIDを取得（最大数を超えたらエラー）
        private int GetNewPlaylistID()
        {
            // Returns the smallest playlist ID from 1 to PLAYLIST_MAX not in use, and throws
            // IndexOutOfRangeException when all 50 are taken.
            int _index = 1;
            while (_index <= PlaylistTabItemViewModel.PLAYLIST_MAX)
            {
                if (ProjectData.PlaylistInfo_List.Any(x => x.PlaylistID.Equals(_index)) == false)
                {
                    return _index;
                }
                _index++;
            }
            throw new IndexOutOfRangeException("GetNewPlaylistID: number of Playlist over PLAYLIST_MAX.");
        }

        /// <summary>
        /// 削除ボタンクリック
        /// </summary>
        private void PlaylistDeleteButtonClicked()
        {
            if (PlaylistInfo_SelectedIndex == -1)
            {
                App.ShowWarningBox("PLAYLIST_COMMON_ERROR_MESSAGE_BODY_PLAYLIST_NON_SELECTED", "PLAYLIST_DELETE_PLAYLIST_ERROR_MESSAGE_CAPTION");
                return;
            }
            // A playlist referenced by the schedule cannot be deleted, so the schedule never
            // points at a missing playlist.
            if (ProjectData.ScheduleList.IsUsedPlaylist(ProjectData.PlaylistInfo_List[PlaylistInfo_SelectedIndex].PlaylistID) == true)
            {
                App.ShowWarningBox("PLAYLIST_DELETE_PLAYLIST_ERROR_MESSAGE_BODY_USED_PLAYLIST", "PLAYLIST_DELETE_PLAYLIST_ERROR_MESSAGE_CAPTION");
                return;
            }

            if (App.ShowQuestionBox("PLAYLIST_DELETE_PLAYLIST_QUESTION_MESSAGE_BODY", "PLAYLIST_DELETE_PLAYLIST_QUESTION_MESSAGE_CAPTION") != MessageBoxResult.OK)
            {
                return;
            }

            try
            {
                // プレイリスト削除
                DeletePlaylist();

                ProjectData.SavePlaylistsAndRemocon();
            }
            catch (Exception _e)
            {
                App.LogException(_e);
                App.ShowErrorBox("COMMON_ERROR_MESSAGE_BODY_FILE_ACCESS", "PLAYLIST_DELETE_PLAYLIST_ERROR_MESSAGE_CAPTION");
            }

            // The edit state is set even when the deletion or save failed, so the project is
            // treated as changed in either case.
            ProjectData.SetEditState();
        }

        /// <summary>
        /// The sequence runs in this order: stop editing, unload the timeline, clear the selection,
        /// then remove the entry, so no index refers to a removed item. Used flags are recomputed
        /// because the deleted playlist's media may no longer be used. The selection then stays at
        /// the same index or moves to the new last item: deleting index 2 of 3 selects 1, and
        /// deleting the only playlist gives -1.
        /// </summary>
        private void DeletePlaylist()
        {
            // 編集状態を「待機」に設定
            EditState = PlaylistState.idl;

            // プレイリスト情報から削除
            int _idx = PlaylistInfo_SelectedIndex;
            SetCurrentPlaylistInfo(-1);
            PlaylistInfo_SelectedIndex = -1;
            ProjectData.PlaylistInfo_List.RemoveAt(_idx);

            UpdateImportedContentsInfoUsedTimelineFlag();

            // 選択インデックスの変更
            if ((ProjectData.PlaylistInfo_List.Count() - 1) < _idx)
            {
                _idx = ProjectData.PlaylistInfo_List.Count() - 1;
            }

            PlaylistInfo_SelectedIndex = _idx;
        }

        /// <summary>
        /// コンテンツリストから検索等で選択されているIListのコンテンツ情報を、時間軸表示コンテンツリストの末尾に追加
        /// </summary>
        /// <param name="iList">コンテンツリスト選択リスト</param>
        /// <returns>1つでも追加できた場合　Trueを返す。</returns>
        public bool AddUnregisteredContentsList(IList iList)
        {
            // Folder entries (IsMedia false) are ignored, so a selection made only of folders is
            // reported as empty.
            var selectedList = new List<UnregisteredContent>();

            foreach (UnregisteredContent info in iList)
            {
                if (info.IsMedia)
                {
                    selectedList.Add(info);
                }
            }
            if (selectedList.Count == 0)
            {
                App.ShowWarningBox("PLAYLIST_COMMON_ERROR_MESSAGE_BODY_CONTENTS_NON_SELECTED", "PLAYLIST_ADD_CONTENTS_ERROR_MESSAGE_CAPTION");
                return false;
            }

            // When no playlist exists one is created first. With no playlist loaded, AutoSaveAsync
            // completes at once, so the new playlist is added before the contents below.
            if (ProjectData.PlaylistInfo_List.Count == 0)
            {
                PlaylistNewButtonClicked();
            }

            int num = 0;
            try
            {
                // The wait cursor covers the checks and the file work, and the finally block
                // restores it even if an error is thrown.
                Mouse.OverrideCursor = Cursors.Wait;

                //問題点を記録するリスト
                var errorContentsInfoList = new List<ErrorContentsInfo>();

                //登録動画に追加
                num = AddUnregisteredContentsListCore(selectedList, errorContentsInfoList);

                if (errorContentsInfoList.Count > 0)
                {
                    ShowPlaylistAddContentsErrorDialog(errorContentsInfoList);
                }

            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            // EditState becomes editPlaylist only when at least one item was actually added.
            if (num == 0)
            {
                return false;
            }

            EditState = PlaylistState.editPlaylist;

            return true;
        }

        /// <summary>
        /// Adds each item independently, so one failure does not stop the rest. Every failure
        /// becomes an ErrorContentsInfo whose detail text depends on its type.
        /// </summary>
        private int AddUnregisteredContentsListCore(List<UnregisteredContent> _list, List<ErrorContentsInfo> _errorContentsInfoList)
        {
            int _successContentsCount = 0;

            // 指定されたコンテンツ情報を、時間軸コンテンツリストに追加
            foreach (UnregisteredContent info in _list)
            {
                ErrorContentsInfo.ErrorType errorType = ErrorContentsInfo.ErrorType.None;

                if (AddUnregisteredContent(info, out errorType) == true)
                {
                    ++_successContentsCount;
                }
                else
                {
                    ErrorContentsInfo _errorContentsInfo = CreateErrorContentsInfo(info, errorType);
                    _errorContentsInfoList.Add(_errorContentsInfo);
                }
            }

            return _successContentsCount;
        }

        /// <summary>
        /// Checks run in order: the file exists, the conversion limit, the timeline limit, then
        /// format and free space for a path not already pending. The first check that fails sets
        /// _errorType and stops. On success one timeline item is appended.
        /// </summary>
        public bool AddUnregisteredContent(UnregisteredContent _info, out ErrorContentsInfo.ErrorType _errorType)
        {
            // 対象コンテンツファイルが存在しないエラーチェック
            string _contentsPath = _info.Media.ContentPath;
            if (File.Exists(_contentsPath) == false)
            {
                _errorType = ErrorContentsInfo.ErrorType.NoExistFileError;
                return false;
            }

            int newContentsCnt = 1;

            if (_info.NeedConvert == true)
            {
                /* 変換数制限チェック */
                int count = GetCurrentConvertingCount();
                // Conversions running in the dialog and items on the timeline that still need
                // conversion both count. Example: 15 running and 5 on the timeline make 15 + 5 + 1
                // = 21 > 20, so the item is refused.
                int timelineConvertCount = TimelineContentsInfo_List.Count(x => x.NeedConvert);
                //変換は20ファイルが限界であとは、新規に追加しない
                if (count + timelineConvertCount + newContentsCnt > 20)
                {
                    _errorType = ErrorContentsInfo.ErrorType.MaxConvertContentsCount;
                    return false;
                }
            }


            /* 追加可能数チェック */
            if (TimelineContentsInfo_List.Count() + newContentsCnt > TIMELINE_CONTENTS_MAX)
            {
                _errorType = ErrorContentsInfo.ErrorType.MaxPlaylistContentsCount;
                return false;
            }

            /* 一時コンテンツの作成 */
            TemporaryMedia temporaryMedia = tmpMediaList.FirstOrDefault(x => string.Compare(x.ContentPath, _contentsPath, true) == 0);
            // A path already pending, compared case-insensitively, reuses its TemporaryMedia and
            // ID, so adding the same file twice skips the format and space checks and shares one
            // copy at save time.
            if (temporaryMedia == null)
            {
                try
                {
                    //変換対象ファイル：変換可能な拡張子と中身が一致するか
                    if (_info.NeedConvert == true)
                    {
                        ConvertFileFormatCheck availableFiles = new ConvertFileFormatCheck();
                        if (availableFiles.CheckFormat(_contentsPath) == false)
                        {
                            _errorType = ErrorContentsInfo.ErrorType.ContentsFormatError;
                            return false;
                        }
                    }
                    //変換対象外ファイル：対応フォーマットで、空き容量があるか
                    else
                    {
                        if (ContentsFileFormatCheck.CheckFormat(_info.MediaType, _contentsPath) != ContentsFileFormatCheck.ErrorItemIndex.noError)
                        {
                            _errorType = ErrorContentsInfo.ErrorType.ContentsFormatError;
                            return false;
                        }

                        // Every pending temporary copy counts toward the space needed, because all
                        // of them are copied into the project at save time.
                        long fileSize = tmpMediaList.Sum(x => x.CopyLength) + _info.FileLength;

                        // The total is checked against the project root's drive, with 100 MiB
                        // passed as the minimum margin.
                        if (FileSystemUtil.CheckFreeSpaceOfMinimum(ProjectData.ProjRootFolder, fileSize, 100 * 1024 * 1024) == false)
                        {
                            _errorType = ErrorContentsInfo.ErrorType.NoEnoughDiskSpaceError;
                            return false;
                        }
                    }

                    // GetNewMediaID also counts tmpMediaList, so two pending files cannot receive
                    // the same ID.
                    temporaryMedia = new TemporaryMedia(GetNewMediaID(newContentsCnt), _info.Media);
                    tmpMediaList.Add(temporaryMedia);
                }
                catch (Exception)
                {
                    // Any exception during the checks or creation is reported as a file access
                    // error rather than propagated.
                    _errorType = ErrorContentsInfo.ErrorType.FileAccessError;
                    return false;
                }
            }
            _errorType = ErrorContentsInfo.ErrorType.None;

            // コンテンツ情報の作成
            TimelineContentsInfo_List.Add(new TimelineContent(temporaryMedia));


            return true;
        }


        // 時間軸表示コンテンツリストへ追加(ボタンから)
        private void AddContentsButtonClicked(object param)
        {
            // The timeline scrolls to the end only when something was appended.
            if (AddContentsList(param as IList))
            {
                TimelineScrollToBottomEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// コンテンツリストから検索等で選択されているIListのコンテンツ情報を、時間軸表示コンテンツリストの末尾に追加
        /// </summary>
        /// <param name="_iList">コンテンツリスト選択リスト</param>
        /// <returns>1つでも追加できた場合　Trueを返す。</returns>
        public bool AddContentsList(IList _iList)
        {
            // The type of the first item decides the path, so the selection is expected to contain
            // one kind only. Registered items need no file checks and are limited only by
            // TIMELINE_CONTENTS_MAX. Example: with 98 items on the timeline and 5 selected, 2 are
            // added and 3 are listed in the error dialog.
            if (_iList == null || _iList.Count == 0)
            {
                App.ShowWarningBox("PLAYLIST_COMMON_ERROR_MESSAGE_BODY_CONTENTS_NON_SELECTED", "PLAYLIST_ADD_CONTENTS_ERROR_MESSAGE_CAPTION");
                return false;
            }

            if (_iList[0] is UnregisteredContent)
            {
                return AddUnregisteredContentsList(_iList);
            }

            if (ProjectData.PlaylistInfo_List.Count == 0)
            {
                PlaylistNewButtonClicked();
            }

            List<RegisteredContent> _errorContentList = new List<RegisteredContent>();
            int _successContentsCount = 0;

            // 指定されたコンテンツ情報を、時間軸コンテンツリストに追加
            for (int i = 0; i < _iList.Count; i++)
            {
                RegisteredContent info = _iList[i] as RegisteredContent;

                if (TimelineContentsInfo_List.Count() + 1  > TIMELINE_CONTENTS_MAX)
                {
                    _errorContentList.Add(info);
                }
                else
                {
                    TimelineContentsInfo_List.Add(new TimelineContent(info.Media));
                    ++_successContentsCount;
                }
            }

            if (_errorContentList.Count > 0)
            {
                ShowMaxPlaylistContentsCountErrorDialog(_errorContentList);
            }

            if (_successContentsCount == 0)
            {
                return false;
            }

            // 編集状態を「編集中」に設定
            EditState = PlaylistState.editPlaylist;

            return true;
        }

        /// <summary>
        /// Explorer.exeから直接ファイルをDnDしてきたのを追加する。
        /// </summary>
        /// <param name="_fileList">DnDして受け取ったファイルのリスト</param>
        /// <returns>コンテンツリストの変換に成功した場合はTrue</returns>
        public bool AddContentsFromExplorer(List<string> _fileList)
        {
            // The same flow as AddUnregisteredContentsList, but for dropped paths, which first
            // have to be turned into UnregisteredContent objects.
            if (_fileList == null || _fileList.Count == 0)
            {
                App.ShowWarningBox("PLAYLIST_COMMON_ERROR_MESSAGE_BODY_CONTENTS_NON_SELECTED", "PLAYLIST_ADD_CONTENTS_ERROR_MESSAGE_CAPTION");
                return false;
            }

            if (ProjectData.PlaylistInfo_List.Count == 0)
            {
                PlaylistNewButtonClicked();
            }

            int num = 0;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                //問題点を記録するリスト
                var errorContentsInfoList = new List<ErrorContentsInfo>();

                //登録動画に追加
                num = AddContentsFromExplorerCore(_fileList, errorContentsInfoList);

                if (errorContentsInfoList.Count > 0)
                {
                    //他所でModalDialogを開いた時に続いて表示されるように、BeginInvokeを使用
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ShowPlaylistAddContentsErrorDialog(errorContentsInfoList);
                    }));
                }

            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            if (num == 0)
            {
                return false;
            }
            EditState = PlaylistState.editPlaylist;

            return true;

        }

        /// <summary>
        /// Each dropped path is handled on its own. An unsupported extension gives a format error
        /// entry. A failed thumbnail or an exception gives a file-access entry. Everything else
        /// goes through the same AddUnregisteredContent checks as folder picks.
        /// </summary>
        private int AddContentsFromExplorerCore(List<string> _fileList, List<ErrorContentsInfo> _errorContentsInfoList)
        {
            int _successContentsCount = 0;


            foreach (var _file in _fileList)
            {
                // 拡張子チェック　非対応は除去
                if (ContentsFileFormatCheck.CheckSupportFileExtension(_file) == true)
                {
                    try
                    {
                        // ファイルのメディア種別
                        // データの初期化
                        var _contentsInfo = new UnregisteredContent(ContentsFileFormatCheck.GetMediaTypeOfFile(_file), _file);

                        if (_contentsInfo.Media.CreateThumbnailImage() == false)
                        {
                            var _errorContentInfo = new ErrorContentsInfo(Path.GetFileName(_file), ErrorContentsInfo.ErrorType.FileAccessError);
                            _errorContentInfo.SetFileAccessError();
                            _errorContentsInfoList.Add(_errorContentInfo);
                            continue;
                        }

                        var errorType = ErrorContentsInfo.ErrorType.None;
                        if (AddUnregisteredContent(_contentsInfo, out errorType))
                        {
                            ++_successContentsCount;

                        }
                        else
                        {
                            ErrorContentsInfo _errorContentsInfo = CreateErrorContentsInfo(_contentsInfo, errorType);
                            _errorContentsInfoList.Add(_errorContentsInfo);
                        }

                    }
                    catch (Exception)
                    {
                        var _errorContentInfo = new ErrorContentsInfo(Path.GetFileName(_file), ErrorContentsInfo.ErrorType.FileAccessError);
                        _errorContentInfo.SetFileAccessError();
                        _errorContentsInfoList.Add(_errorContentInfo);
                    }
                }
                else
                {
                    //_fileが対応する画像・動画形式にあたらなかったらエラーリストに記録
                    var _errorContentInfo = new ErrorContentsInfo(Path.GetFileName(_file), ErrorContentsInfo.ErrorType.ContentsFormatError);
                    _errorContentInfo.SetNoPictureAndMovieFormatErrorInfo(_file);
                    _errorContentsInfoList.Add(_errorContentInfo);
                }



            }



            return _successContentsCount;
        }

        /// <summary>
        /// コンテンツリストから検索等で選択されているIListのコンテンツ情報を、時間軸表示コンテンツリストの指定された位置へ挿入
        /// </summary>
        /// <param name="_idxInsert">コンテンツ挿入位置</param>
        /// <param name="_iList">コンテンツリスト選択リスト</param>
        /// <returns>1つでも挿入できた場合　Trueを返す。</returns>
        public bool InsertContentsList(int _idxInsert, IList _iList)
        {
            // Items are first appended to the end, then the collection is rebuilt so the new block
            // sits at _idxInsert. Example: timeline [A, B, C], index 1, adding X and Y gives [A,
            // B, C, X, Y], rebuilt as A + X, Y + B, C = [A, X, Y, B, C]. _idxInsert must point at
            // an existing item; appending after the last item is left to AddContentsList.
            int _orgTimelineNum = TimelineContentsInfo_List.Count();

            if (_idxInsert < 0 || _orgTimelineNum <= _idxInsert)
            {
                return false;
            }

            if (_iList[0] is UnregisteredContent)
            {
                return InsertUnregisteredContentsList(_idxInsert, _orgTimelineNum, _iList);
            }

            List<RegisteredContent> _errorContentList = new List<RegisteredContent>();
            int _successContentsCount = 0;

            // 指定されたコンテンツ情報を、時間軸コンテンツリストに追加
            for (int i = 0; i < _iList.Count; i++)
            {
                RegisteredContent info = _iList[i] as RegisteredContent;

                if (TimelineContentsInfo_List.Count() + 1 > TIMELINE_CONTENTS_MAX)
                {
                    _errorContentList.Add(info);
                }
                else
                {
                    TimelineContentsInfo_List.Add(new TimelineContent(info.Media));
                    ++_successContentsCount;
                }
            }

            if (_successContentsCount > 0)
            {
                // 挿入対象部分を終端に移動
                List<TimelineContent> _tempList = TimelineContentsInfo_List.ToList();

                // Clearing and re-adding raises collection-change events for each step, so the
                // duration is recalculated along the way. The reset event for the list box is not
                // raised here.
                TimelineContentsInfo_List.Clear();

                if (_idxInsert > 0)
                {
                    TimelineContentsInfo_List.AddRange(_tempList.GetRange(0, _idxInsert));
                }

                TimelineContentsInfo_List.AddRange(_tempList.GetRange(_orgTimelineNum, _tempList.Count - _orgTimelineNum));
                TimelineContentsInfo_List.AddRange(_tempList.GetRange(_idxInsert, _orgTimelineNum - _idxInsert));
            }

            if (_errorContentList.Count > 0)
            {
                ShowMaxPlaylistContentsCountErrorDialog(_errorContentList);
            }

            if (_successContentsCount == 0)
            {
                return false;
            }

            // 編集状態を「編集中」に設定
            EditState = PlaylistState.editPlaylist;

            return true;
        }

        /// <summary>
        /// Explorer.exeから直接ファイルをDnDしてきたのを挿入する。
        /// </summary>
        /// <param name="_idxInsert">コンテンツ挿入位置</param>
        /// <param name="_fileList">DnDして受け取ったファイルのリスト</param>
        /// <returns>コンテンツリストの変換に成功した場合はTrue</returns>
        public bool InsertContentsFromExplorer(int _idxInsert, List<string> _fileList)
        {
            // The range check comes before the empty check, so an invalid position returns false
            // without any warning.
            int _orgTimelineNum = this.TimelineContentsInfo_List.Count();

            if (_idxInsert < 0 || _orgTimelineNum <= _idxInsert)
            {
                return false;
            }
            if (_fileList == null || _fileList.Count == 0)
            {
                App.ShowWarningBox("PLAYLIST_COMMON_ERROR_MESSAGE_BODY_CONTENTS_NON_SELECTED", "PLAYLIST_ADD_CONTENTS_ERROR_MESSAGE_CAPTION");
                return false;
            }

            int num = 0;


            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                //問題点を記録するリスト
                var errorContentsInfoList = new List<ErrorContentsInfo>();

                //登録動画に追加
                num = InsertContentsFromExplorerCore(_fileList, _idxInsert, _orgTimelineNum, errorContentsInfoList);

                if (errorContentsInfoList.Count > 0)
                {
                    //他所でModalDialogを開いた時に続いて表示されるように、BeginInvokeを使用
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ShowPlaylistAddContentsErrorDialog(errorContentsInfoList);
                    }));
                }

            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            if (num == 0)
            {
                return false;
            }
            EditState = PlaylistState.editPlaylist;

            return true;
        }

        /// <summary>
        /// Uses the same append-then-rotate steps as InsertContentsList. _orgTimelineNum must be
        /// the count from before the append, because it marks where the new block starts.
        /// </summary>
        private int InsertContentsFromExplorerCore(List<string> _fileList, int _idxInsert, int _orgTimelineNum, List<ErrorContentsInfo> _errorContentsInfoList)
        {
            //末尾に追加した後、挿入位置へ移動する
            int _successContentsCount = AddContentsFromExplorerCore(_fileList, _errorContentsInfoList);

            if (_successContentsCount > 0)
            {
                // 挿入対象部分を終端に移動
                List<TimelineContent> _tempList = TimelineContentsInfo_List.ToList();

                TimelineContentsInfo_List.Clear();

                if (_idxInsert > 0)
                {
                    TimelineContentsInfo_List.AddRange(_tempList.GetRange(0, _idxInsert));
                }

                TimelineContentsInfo_List.AddRange(_tempList.GetRange(_orgTimelineNum, _tempList.Count - _orgTimelineNum));
                TimelineContentsInfo_List.AddRange(_tempList.GetRange(_idxInsert, _orgTimelineNum - _idxInsert));
            }

            return _successContentsCount;
        }

        /// <summary>
        /// Reached from InsertContentsList with the count measured before any change, which the
        /// rotation in the core method relies on.
        /// </summary>
        private bool InsertUnregisteredContentsList(int _idxInsert, int _orgTimelineNum, IList _iList)
        {
            if (_iList == null || _iList.Count == 0)
            {
                App.ShowWarningBox("PLAYLIST_COMMON_ERROR_MESSAGE_BODY_CONTENTS_NON_SELECTED", "PLAYLIST_ADD_CONTENTS_ERROR_MESSAGE_CAPTION");
                return false;
            }
            var selectedList = new List<UnregisteredContent>();

            foreach (UnregisteredContent info in _iList)
            {
                if (info.IsMedia)
                {
                    selectedList.Add(info);
                }
            }
            if (selectedList.Count == 0)
            {
                App.ShowWarningBox("PLAYLIST_COMMON_ERROR_MESSAGE_BODY_CONTENTS_NON_SELECTED", "PLAYLIST_ADD_CONTENTS_ERROR_MESSAGE_CAPTION");
                return false;
            }

            int num = 0;


            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                //問題点を記録するリスト
                var errorContentsInfoList = new List<ErrorContentsInfo>();

                num = InsertUnregisteredContentsListCore(_idxInsert, _orgTimelineNum, selectedList, errorContentsInfoList);

                if (errorContentsInfoList.Count > 0)
                {
                    ShowPlaylistAddContentsErrorDialog(errorContentsInfoList);
                }

            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            if (num == 0)
            {
                return false;
            }

            EditState = PlaylistState.editPlaylist;

            return true;
        }



        /// <summary>
        /// Delegates the checks and the appending to AddUnregisteredContentsListCore, then moves
        /// only the successfully added block to _idxInsert.
        /// </summary>
        private int InsertUnregisteredContentsListCore(int _idxInsert, int _orgTimelineNum, List<UnregisteredContent> _list, List<ErrorContentsInfo> _errorContentsInfoList)
        {
            //末尾に追加した後、挿入位置へ移動する
            int _successContentsCount = AddUnregisteredContentsListCore(_list, _errorContentsInfoList);

            if (_successContentsCount > 0)
            {
                // 挿入対象部分を終端に移動
                List<TimelineContent> _tempList = TimelineContentsInfo_List.ToList();

                TimelineContentsInfo_List.Clear();

                if (_idxInsert > 0)
                {
                    TimelineContentsInfo_List.AddRange(_tempList.GetRange(0, _idxInsert));
                }

                TimelineContentsInfo_List.AddRange(_tempList.GetRange(_orgTimelineNum, _tempList.Count - _orgTimelineNum));
                TimelineContentsInfo_List.AddRange(_tempList.GetRange(_idxInsert, _orgTimelineNum - _idxInsert));
            }

            return _successContentsCount;
        }

        /// <summary>
        /// 時間軸表示コンテンツリストのコンテンツ情報を移動
        /// </summary>
        /// <param name="_oldIndex">元の挿入位置</param>
        /// <param name="_newIndex">新規の挿入位置</param>
        public void MoveTimelineContentsInfo(int _oldIndex, int _newIndex)
        {
            // A drag reorder marks the playlist as edited; Move keeps the items, so the total
            // duration does not change.
            TimelineContentsInfo_List.Move(_oldIndex, _newIndex);
            EditState = PlaylistState.editPlaylist;
        }

        /// <summary>
        /// コンテンツ登録エラー画面を表示
        /// </summary>
        /// <param name="_errorContentsInfoList">エラー情報のリスト</param>
        private void ShowPlaylistAddContentsErrorDialog(List<ErrorContentsInfo> _errorContentsInfoList)
        {
            // The dialog is modal through the injected service. LoadDefaultErrorContent runs after
            // every entry has been added.
            ViewModel.PlaylistAddContentsErrorDialogViewModel dialogVM = new ViewModel.PlaylistAddContentsErrorDialogViewModel();

            foreach (var errorContentInfo in _errorContentsInfoList)
            {
                dialogVM.AddErrorContentToList(errorContentInfo);
            }

            dialogVM.LoadDefaultErrorContent();

            dlgAddContentsError.ShowDialog(dialogVM);
        }

        /// <summary>
        /// Every registered content turned away by the timeline limit becomes one entry with the
        /// same error type.
        /// </summary>
        private void ShowMaxPlaylistContentsCountErrorDialog(List<RegisteredContent> _errorContentList)
        {
            ViewModel.PlaylistAddContentsErrorDialogViewModel dialogVM = new ViewModel.PlaylistAddContentsErrorDialogViewModel();

            foreach (var errorContent in _errorContentList)
            {
                ErrorContentsInfo errorContentInfo = new ErrorContentsInfo(errorContent.FileName, ErrorContentsInfo.ErrorType.MaxPlaylistContentsCount);
                errorContentInfo.SetMaxPlaylistContentsCountError();
                dialogVM.AddErrorContentToList(errorContentInfo);
            }

            dialogVM.LoadDefaultErrorContent();

            dlgAddContentsError.ShowDialog(dialogVM);
        }

        // コンテンツ登録エラー表示している場合Trueを返す
        public bool IsShowPlaylistAddContentsErrorDialog()
        {
            // Looks for an open error window among the application's windows.
            var win = Application.Current.Windows.OfType<View.PlaylistAddContentsErrorDialog>().FirstOrDefault();
            if (win == null)
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// UnregisteredContentをErrorContentsInfoに変換
        /// </summary>
        /// <param name="_errorContent">エラー情報があるコンテンツ情報</param>
        /// <param name="_errorType">エラー種別</param>
        private ErrorContentsInfo CreateErrorContentsInfo(UnregisteredContent _errorContent, ErrorContentsInfo.ErrorType _errorType)
        {
            // Fills the type-specific detail of the entry. For a format error the same check is
            // run again to obtain the stream details; ErrorType None adds no detail.
            string _contentsPath = _errorContent.Media.ContentPath;
            ErrorContentsInfo _errorContentInfo = new ErrorContentsInfo(_errorContent.FileName, _errorType);

            switch (_errorType)
            {
                case ErrorContentsInfo.ErrorType.ContentsFormatError:
                    SetFormatErrorInfo(_errorContentInfo, _errorContent, _contentsPath);
                    break;

                case ErrorContentsInfo.ErrorType.MaxConvertContentsCount:
                    _errorContentInfo.SetMaxConvertContentsCountError();
                    break;

                case ErrorContentsInfo.ErrorType.MaxPlaylistContentsCount:
                    _errorContentInfo.SetMaxPlaylistContentsCountError();
                    break;

                case ErrorContentsInfo.ErrorType.FileAccessError:
                    _errorContentInfo.SetFileAccessError();
                    break;

                case ErrorContentsInfo.ErrorType.NoEnoughDiskSpaceError:
                    _errorContentInfo.SetNoEnoughDiskSpaceError();
                    break;

                case ErrorContentsInfo.ErrorType.NoExistFileError:
                    _errorContentInfo.SetNoExistFileError();
                    break;
            }

            return _errorContentInfo;
        }

        /// <summary>
        /// Repeats the check that failed in AddUnregisteredContent, choosing the converter's check
        /// or the direct format check by NeedConvert, and stores its stream description as the
        /// detail.
        /// </summary>
        private void SetFormatErrorInfo(ErrorContentsInfo _errorContentInfo, UnregisteredContent _errorContent, string _contentsPath)
        {
            if (_errorContent.NeedConvert == true)
            {
                ConvertFileFormatCheck availableFiles = new ConvertFileFormatCheck();
                if (availableFiles.CheckFormat(_contentsPath) == false)
                {
                    string errorDetail = availableFiles.GetAVStreamInfoString(_contentsPath);
                    _errorContentInfo.SetPictureAndMovieFormatErrorInfo(_errorContent.MediaType, errorDetail);
                }
            }
            else
            {
                ContentsFileFormatCheck.ErrorItemIndex errorIndex = ContentsFileFormatCheck.CheckFormat(_errorContent.MediaType, _contentsPath);
                if (errorIndex != ContentsFileFormatCheck.ErrorItemIndex.noError)
                {
                    string errorDetail = ContentsFileFormatCheck.GetAVStreamInfoString(_errorContent.MediaType, _contentsPath, errorIndex);
                    _errorContentInfo.SetPictureAndMovieFormatErrorInfo(_errorContent.MediaType, errorDetail);
                }
            }

        }

        /// <summary>
        /// 登録済みコンテンツリストのコンテンツ削除を行う
        /// </summary>
        /// <param name="param"></param>
        private void DeleteContentsButtonClicked(object param)
        {
            // Deletion is refused when any selected item is used by a saved playlist
            // (UsedTimelineFlag) or appears on the current unsaved timeline. Selected items still
            // converting are stopped in the progress dialog first. MediaList is saved once after
            // all removals, and the first exception stops the loop and is reported.
            const string title = "PLAYLIST_DELETE_IMPORTED_CONTENTS_ERROR_MESSAGE_CAPTION";

            IList selectedList = param as IList;
            if (selectedList == null || selectedList.Count == 0)
            {
                App.ShowWarningBox("PLAYLIST_COMMON_ERROR_MESSAGE_BODY_CONTENTS_NON_SELECTED", title);
                return;
            }

            foreach (RegisteredContent item in selectedList)
            {
                if (item.UsedTimelineFlag == true)
                {
                    App.ShowWarningBox("PLAYLIST_DELETE_IMPORTED_CONTENTS_ERROR_MESSAGE_BODY_USED_CONTENTS", title);
                    return;
                }
                //追加した時点でもプレイリストに含まれているファイルは削除できない
                else if (TimelineContentsInfo_List.Any(x => x.MediaID == item.MediaID) == true)
                {
                    App.ShowWarningBox("PLAYLIST_DELETE_IMPORTED_CONTENTS_ERROR_MESSAGE_BODY_USED_CONTENTS", title);
                    return;
                }
            }

            if (App.ShowQuestionBox("PLAYLIST_DELETE_IMPORTED_CONTENTS_QUESTION_MESSAGE_BODY", "PLAYLIST_DELETE_IMPORTED_CONTENTS_QUESTION_MESSAGE_CAPTION")
                != MessageBoxResult.OK)
            {
                return;
            }

            ProjectData.SetEditState();

            try
            {
                // The selection is copied first because the IList comes from the view and can
                // change while items leave ImportedContentsInfo_List.
                List<RegisteredContent> removeItemList = new List<RegisteredContent>(selectedList.Count);
                foreach (RegisteredContent item in selectedList)
                {
                    removeItemList.Add(item);
                }

                foreach (RegisteredContent item in removeItemList)
                {
                    if (item.IsConverting == true)
                    {
                        DeleteConvertingContentEntry(item);
                    }

                    item.Media.DeleteFile(ProjectData);

                    ProjectData.MediaList.RemoveAll(x => x.MediaID == item.MediaID);
                    ImportedContentsInfo_List.Remove(item);
                }
                ProjectData.SaveMedialist();
            }
            catch (Exception _e)
            {
                App.LogException(_e);
                App.ShowErrorBox("COMMON_ERROR_MESSAGE_BODY_FILE_ACCESS", title);
            }
        }

        #region 時間軸コマンド関連

        /// <summary>
        /// プレイリスト設定 ボタンを押した場合の処理
        /// </summary>
        private void TimelineSettingButtonClicked()
        {
            // VMを作って登録対象動画数を入れて動的リソース
            PlaylistSettingDialogViewModel dialogVM = new PlaylistSettingDialogViewModel(ProjectData, CurrentResolution);

            // 動的リソースのVMに値を反映
            dialogVM.SetPlaylistInfo(currentPlaylistInfo);

            // 動的リソースのVMからビューを呼び出しbool値を取得：Cancelならやめる
            if (dlgPlaylistSetting.ShowDialog(dialogVM) == false)
            {
                return;
            }

            // UpdatePictureDuration is called on TimelineContent itself, so it applies to all
            // items. Each item's duration text and the total are then refreshed. A confirmed
            // dialog marks the playlist as edited even if nothing changed.
            int preInterval = currentPlaylistInfo.Interval;
            dialogVM.UpdatePlaylistSetting(currentPlaylistInfo);

            if (currentPlaylistInfo.Interval != preInterval)
            {
                if (TimelineContentsInfo_List.Count > 0)
                {
                    TimelineContent.UpdatePictureDuration(currentPlaylistInfo.Interval);
                    foreach (TimelineContent item in TimelineContentsInfo_List)
                    {
                        item.UpdateDurationText();
                    }

                    UpdateTotalDuration();
                }
            }

            EditState = PlaylistState.editPlaylist;
        }

        /// <summary>
        /// プレイリスト保存 ボタンを押した場合の処理
        /// </summary>
        private async void TimelineSaveButtonClicked()
        {
            // The result is ignored because AutoSaveAsync shows its own warnings and errors.
            await AutoSaveAsync(true);
        }

        // プレイリスト自動保存
        // 成功：True 失敗：False
        public async Task<bool> AutoSaveAsync(bool isTimedShowing)
        {
            // No loaded playlist, or an idle one, counts as already saved. An invalid name returns
            // false after a warning. Saving runs on a worker thread, and the await returns to the
            // calling context for UpdateAfterSavePlaylist. On error the waiting ring is closed
            // before the message box is shown, and closed again in finally.
            if (PlaylistInfo_LoadedIndex == -1 || EditState == PlaylistState.idl)
            {
                return true;
            }
            if (CheckPlaylistValid() == false)
            {
                return false;
            }

            try
            {
                App.ShowWaitingRing(App.LoadString("COMMON_AUTO_EDIT_REGISTRATION_IN_PROGRESS"), isTimedShowing);

                await Task.Run(() =>
                {
                    SavePlaylistCore();
                });

                UpdateAfterSavePlaylist();
            }
            catch (Exception _e)
            {
                App.CloseWaitingRing();
                // I/O and XML errors get the file-access message; any other exception gets the
                // general registration message.
                if (_e is IOException || _e is BaseXml.BaseXmlException)
                {
                    App.ShowErrorBox("COMMON_ERROR_MESSAGE_BODY_FILE_ACCESS", "PLAYLIST_REGISTER_ERROR_MESSAGE_CAPTION");
                }
                else
                {
                    App.ShowErrorBox("PLAYLIST_REGISTER_ERROR_MESSAGE_BODY", "PLAYLIST_REGISTER_ERROR_MESSAGE_CAPTION");
                }
                return false;
            }
            finally
            {
                App.CloseWaitingRing();
            }

            return true;
        }

        /// <summary>
        /// The name check copies a valid name into currentPlaylistInfo. UpdateRemoconNo then
        /// changes RemoconNo values in memory before SavePlaylistCore starts, including those of
        /// other playlists.
        /// </summary>
        private bool CheckPlaylistValid()
        {
            const string _title = "PLAYLIST_REGISTER_ERROR_MESSAGE_CAPTION";

            String idMessage = "";
            // プレイリスト名チェック
            if (CheckPlaylistName(ref idMessage) == false)
            {
                App.ShowWarningBox(idMessage, _title);
                TimelinePlaylistName_IsFocused = true;
                return false;
            }


            // リモコンナンバー更新
            UpdateRemoconNo();
            return true;
        }

        /// <summary>
        /// プレイリスト名取得及びチェック
        /// </summary>
        /// <param name="idMessage">エラーメッセージID</param>
        /// <returns>プレイリスト名チェック結果 　エラーなし:True　エラーあり:False</returns>
        private bool CheckPlaylistName(ref string idMessage)
        {
            // プレイリスト名が入力されていない場合
            string _newPlaylistName = TimelinePlaylistName;

            // Whitespace-only names count as empty. The length and invalid-character checks are
            // delegated to FilePathUtil.
            if (_newPlaylistName.Trim() == "")
            {
                idMessage = "PLAYLIST_REGISTER_ERROR_MESSAGE_BODY_PLYALIST_NAME_EMPTY";
                return false;
            }

            // プレイリスト名の文字数が半角64文字を超えている場合
            if (FilePathUtil.CheckPlaylistNameLength(_newPlaylistName) == false)
            {
                idMessage = "PLAYLIST_REGISTER_ERROR_MESSAGE_BODY_PLYALIST_NAME_OVER_LENGTH";
                return false;
            }

            // プレイリスト名禁則文字を含んでいる場合
            if (FilePathUtil.CheckNameStringInvalidChars(_newPlaylistName) == false)
            {
                idMessage = "PLAYLIST_REGISTER_ERROR_MESSAGE_BODY_PLYALIST_NAME_INVALID_CHARACTER";
                return false;
            }

            currentPlaylistInfo.PlaylistName = _newPlaylistName;
            return true;
        }

        /// <summary>
        /// 編集中プレイリストのリモコンナンバー更新
        /// </summary>
        private void UpdateRemoconNo()
        {
            // An empty selection becomes -1. A chosen number is taken away from any other playlist
            // that had it: if B holds 3 and the current playlist picks "3", B becomes -1. The
            // current entry is recognized by PlaylistID because the working copy shares it.
            currentPlaylistInfo.RemoconNo = -1;
            if (String.IsNullOrWhiteSpace(TimelineRemoteShortcut_SelectedItem) == false)
            {
                currentPlaylistInfo.RemoconNo = int.Parse(TimelineRemoteShortcut_SelectedItem);

                // 同じリモコンナンバーが他にあればクリア
                foreach (var _playlistInfo in ProjectData.PlaylistInfo_List.Where(x => x.RemoconNo == currentPlaylistInfo.RemoconNo))
                {
                    if (_playlistInfo.PlaylistID != currentPlaylistInfo.PlaylistID)
                    {
                        _playlistInfo.RemoconNo = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread after a successful save; used flags are recomputed, editing ends
        /// and the project is marked as changed.
        /// </summary>
        private void UpdateAfterSavePlaylist()
        {
            //登録済みコンテンツの使用フラグを更新
            UpdateImportedContentsInfoUsedTimelineFlag();

            EditState = PlaylistState.idl;
            ProjectData.SetEditState();
        }


        /// <summary>
        /// Progress is reported in permille: 0 to 970 while temporary media become registered, 980
        /// after MediaList is saved, and 990 after the playlists are saved. This order matters,
        /// because ConvertTemporaryToRegistered replaces temporary timeline items with registered
        /// ones before their IDs and the first item's thumbnail are read below.
        /// </summary>
        private void SavePlaylistCore()
        {
            ConvertTemporaryToRegistered(0, 970);

            ProjectData.SaveMedialist();
            tmpMediaList.Clear();
            App.UpdateWatingRingProgress(980);

            //時間軸表示コンテンツリストの内容を currentPlaylistInfo に反映する
            if (TimelineContentsInfo_List.Count > 0)
            {
                currentPlaylistInfo.MediaIdList = TimelineContentsInfo_List.Select(x => x.MediaID).ToList();
                // The first item's thumbnail becomes the playlist thumbnail through _registered.
                // This relies on every temporary item having been replaced by a registered one
                // above.
                currentPlaylistInfo.ThumbnailPath = this.TimelineContentsInfo_List[0]._registered.Info.RelativeThumbnailPath;
            }
            else
            {
                currentPlaylistInfo.MediaIdList.Clear();
                currentPlaylistInfo.ThumbnailPath = "";
            }


            ProjectData.SavePlaylistId(currentPlaylistInfo);
            // The working copy is copied into the stored entry at the loaded index only after its
            // ID list has been saved.
            ProjectData.PlaylistInfo_List[PlaylistInfo_LoadedIndex].CopyFrom(currentPlaylistInfo);

            ProjectData.SavePlaylistsAndRemocon();
            App.UpdateWatingRingProgress(990);

        }

        /// <summary>
        /// 一時コンテンツを登録コンテンツに変更、一時コンテンツは削除する
        /// </summary>
        private void ConvertTemporaryToRegistered(int startPermille, int endPermille)
        {
            // Turns each pending temporary media into a registered one. If an existing registered
            // media with an original path matches it (CheckSameContent at the current quality),
            // the temporary ID is mapped to that media and no copy is made. Otherwise a new
            // RegisteredMedia is created: pictures are saved as a project image, and other media
            // are queued for copying unless they are still converting.
            List<RegisteredMedia> _contentList = new List<RegisteredMedia>(ProjectData.MediaList);
            List<RegisteredMedia> _originalContentList = ProjectData.MediaList.Where(x => x.OriginalContentPath != null).ToList();
            List<RegisteredMedia> _addList = new List<RegisteredMedia>();
            List<KeyValuePair<int, RegisteredMedia>> _margeList = new List<KeyValuePair<int, RegisteredMedia>>();

            tmpMediaList.ForEach(x => x.UpdateFilePropertiesForPreRegistration());

            //進捗計算用の変数
            long difPermille = endPermille - startPermille - 1;
            // A total of 0 is raised to 1 so the progress division cannot divide by zero. Example
            // over 0 to 970 (range 969): with files of 100 MB and 300 MB, finishing the first
            // reports 100 × 969 / 400 + 0 = 242.
            long totalLength = tmpMediaList.Sum(x => x.CopyLength);
            if (totalLength == 0)
            {
                totalLength = 1;
            }
            long copyLength = 0;

            try
            {
                List<CopyFileItem> copyList = new List<CopyFileItem>();
                foreach (TemporaryMedia might_temp in tmpMediaList)
                {
                    // Only registered media that still have an original path can match, as
                    // filtered above.
                    RegisteredMedia media = _originalContentList.FirstOrDefault(
                        x => x.CheckSameContent(might_temp, CurrentConvertQuality));

                    if (media != null)
                    {
                        _margeList.Add(new KeyValuePair<int, RegisteredMedia>(might_temp.MediaID, media));
                        copyLength += might_temp.CopyLength;
                        App.UpdateWatingRingProgress((int)(copyLength * difPermille / totalLength + startPermille));
                        continue;
                    }

                    //メディア情報を新規登録する
                    RegisteredMedia _mediaInfo = new RegisteredMedia(ProjectData, _contentList, might_temp, CurrentConvertQuality);
                    // Each new media is added to the working list, so later ones created in this
                    // loop can see it.
                    _contentList.Add(_mediaInfo);
                    _addList.Add(_mediaInfo);

                    switch (_mediaInfo.MediaType)
                    {
                        case MediaInfo.Category.Picture:
                            // A picture is written as a project image with 1920 and 1200 as its
                            // size arguments, instead of being copied byte for byte.
                            ThumbnailCreator.SaveContentImage(
                                _mediaInfo.OriginalContentPath, _mediaInfo.GetFilePathName(ProjectData), 1920, 1200);
                            copyLength += might_temp.CopyLength;
                            App.UpdateWatingRingProgress((int)(copyLength * difPermille / totalLength + startPermille));
                            break;

                        //変換途中のメディアはファイルコピーも発生しない
                        default:
                            if (_mediaInfo.IsConverting == false)
                            {
                                _mediaInfo.AddCopyFileItemFromOriginalFileToTempProjectFolder(copyList, ProjectData);
                            }
                            break;
                    }
                }
                if (copyList.Count > 0)
                {
                    FileCopyUtil copyUtil = new FileCopyUtil();
                    // The progress during the bulk copy adds the bytes already counted to the
                    // copier's running CopiedLength.
                    copyUtil.ProgressChanged += (_o, _e) =>
                    {
                        App.UpdateWatingRingProgress((int)((copyLength + copyUtil.CopiedLength) * difPermille / totalLength + startPermille));
                    };
                    copyUtil.Copy(copyList, false);
                }
            }
            catch
            {
                // On any failure the files of media created in this call are deleted and the
                // exception is rethrown. MediaList has not been changed yet at this point, because
                // the new media are added only afterwards.
                _addList.ForEach(x => x.DeleteFile(ProjectData));
                throw;
            }
            // Clearing here is what allows SavePlaylistCore to clear the list again without
            // effect.
            tmpMediaList.Clear();

            if (_margeList.Count > 0)
            {
                Application.Current.Dispatcher.InvokeFunc(() =>
                {
                    foreach (KeyValuePair<int, RegisteredMedia> item in _margeList)
                    {
                        // The existing content is looked up first in the imported list, then in
                        // loaded_queue. If the background load has not reached it yet, a content
                        // is created and queued so that the loader's merge reuses the same object.
                        RegisteredContent content = ImportedContentsInfo_List.FirstOrDefault(x => x.MediaID == item.Value.MediaID)
                            ?? loaded_queue.FirstOrDefault(x => x.MediaID == item.Value.MediaID);
                        if (content == null)
                        {
                            item.Value.LoadThumbnailImage(ProjectData);
                            content = new RegisteredContent(item.Value);
                            loaded_queue.Enqueue(content);
                        }

                        // Every timeline item that still shows the temporary ID is replaced by the
                        // existing media, so the saved ID list refers to the registered ID.
                        for (int i = 0; i < TimelineContentsInfo_List.Count; i++)
                        {
                            if (TimelineContentsInfo_List[i].MediaID == item.Key)
                            {
                                TimelineContentsInfo_List[i] = new TimelineContent(content.Media);
                            }
                        }
                    }
                });
            }

            if (_addList.Count > 0)
            {
                // The new media join MediaList on the worker thread. Their list entries and
                // timeline replacements are made on the UI thread.
                ProjectData.MediaList.AddRange(_addList);

                Application.Current.Dispatcher.InvokeFunc(() =>
                {
                    var contentList = _addList.ConvertAll(x => new RegisteredContent(x));
                    ImportedContentsInfo_List.AddRange(contentList);
                    foreach (var item in contentList)
                    {
                        // A media registered while still needing conversion starts converting
                        // here, which also sets ProjectData.State to Convert.
                        if (item.IsConverting)
                        {
                            StartConvertingContent(item.Media);
                        }

                        for (int i = 0; i < TimelineContentsInfo_List.Count; i++)
                        {
                            if (TimelineContentsInfo_List[i].MediaID == item.MediaID)
                            {
                                TimelineContentsInfo_List[i] = new TimelineContent(item.Media);
                            }
                        }
                    }

                });
            }

            App.UpdateWatingRingProgress(endPermille);
        }

        /// <summary>
        /// 編集破棄 ボタンを押した場合の処理
        /// </summary>
        private void TimelineCancelButtonClicked()
        {
            // 選択されているプレイリストがない場合
            if (currentPlaylistInfo == null)
            {
                return;
            }

            if (App.ShowQuestionBox("COMMON_EDIT_CLEAR_QUESTION_MESSAGE_BODY", "COMMON_EDIT_CLEAR_QUESTION_MESSAGE_CAPTION") != MessageBoxResult.OK)
            {
                return;
            }

            CancelEdit();
        }

        /// <summary>
        /// 現在のプレイリスト情報の編集を破棄
        /// </summary>
        public void CancelEdit()
        {
            // 一時登録メディアを削除
            tmpMediaList.Clear();

            // Pending temporary media are always dropped. A new playlist is removed entirely; an
            // existing one reloads from its stored entry, which discards all changes made to the
            // working copy. Callers of this public method do not go through the confirmation box.
            if (EditState == PlaylistState.newPlaylist)
            {
                // ビューに表示している情報を削除
                DeletePlaylist();
            }
            else
            {
                EditState = PlaylistState.idl;

                // プレイリスト情報を再読み込み
                SetCurrentPlaylistInfo(PlaylistInfo_LoadedIndex);
            }
        }

        /// <summary>
        /// 時間軸表示コンテンツリストから削除ボタンで、指定されたコンテンツ情報を削除
        /// </summary>
        private void TimelineDeleteButtonClicked()
        {
            // The temporary media is dropped only when no other timeline item still uses it,
            // because the same path shares one TemporaryMedia.
            int _idx = TimelineContentsInfo_SelectedIndex;
            if (_idx == -1)
            {
                App.ShowWarningBox("PLAYLIST_DELETE_TIMELINE_CONTENTS_ERROR_MESSAGE_BODY_NON_SELECTED", "PLAYLIST_DELETE_TIMELINE_CONTENTS_ERROR_MESSAGE_CAPTION");
                return;
            }

            TimelineContent _content = TimelineContentsInfo_List[_idx];
            TimelineContentsInfo_List.RemoveAt(_idx);

            if (_content.IsTemporary == true && TimelineContentsInfo_List.Any(x => x.MediaID == _content.MediaID) == false)
            {
                tmpMediaList.Remove(_content._temporary);
            }

            EditState = PlaylistState.editPlaylist;
        }

        /// <summary>
        /// プレイリスト情報を移動する
        /// </summary>
        /// <param name="_oldIndex">アイテムを挿入される前の位置のインデックス。</param>
        /// <param name="_newIndex">新しい項目を挿入した結果、アイテムが配置されるインデックス。</param>
        public async Task MovePlaylistInfo(int _oldIndex, int _newIndex)
        {
            // The autosave runs before the move, so the loaded playlist is saved at its old
            // position. After the move both the loaded and the selected index are set to
            // _newIndex, and numbering is refreshed through the collection's change handler.
            if (_oldIndex == _newIndex)
            {
                return;
            }

            if ((_oldIndex < 0) || (ProjectData.PlaylistInfo_List.Count() < _oldIndex))
            {
                return;
            }

            if ((_newIndex < 0) || (ProjectData.PlaylistInfo_List.Count() < _newIndex))
            {
                return;
            }

            try
            {
                // 編集中の場合は自動保存
                if (await AutoSaveAsync(true) == false)
                {
                    return;
                }

                ProjectData.PlaylistInfo_List.Move(_oldIndex, _newIndex);

                PlaylistInfo_LoadedIndex = _newIndex;
                PlaylistInfo_SelectedIndex = _newIndex;

                ProjectData.SavePlaylistsAndRemocon();
                ProjectData.SetEditState();

            }
            catch (Exception _e)
            {
                App.LogException(_e);
                App.ShowErrorBox("PLAYLIST_REGISTER_ERROR_MESSAGE_BODY", "PLAYLIST_REGISTER_ERROR_MESSAGE_CAPTION");
            }
        }

        /// <summary>
        /// 時間軸表示コンテンツリストに指定したプレイリスト情報のコンテンツ情報を設定
        /// </summary>
        /// <param name="index"></param>
        private void SetCurrentPlaylistInfo(int index)
        {
            // The view is told to reset first, then the timeline and the pending temporary media
            // are cleared. The loaded index stays at -1 while the name and shortcut are filled in,
            // so their setters do not mark the playlist as edited; the real index is set at the
            // end.
            TimelineListBoxResetEvent?.Invoke(this, EventArgs.Empty);

            TimelineContentsInfo_List.Clear();
            tmpMediaList.Clear();

            //使用プレイリストは一旦リセット
            PlaylistInfo_LoadedIndex = -1;

            if (index == -1)
            {
                currentPlaylistInfo = null;

                TimelinePlaylistName = "";

                TimelineRemoteShortcut_SelectedItem = "";
            }
            else
            {
                currentPlaylistInfo = new PlaylistInfo(ProjectData.PlaylistInfo_List[index]);

                // The picture duration is set from this playlist's interval before its items are
                // built, so their durations are computed with it.
                TimelineContent.UpdatePictureDuration(currentPlaylistInfo.Interval);
                SetTimelineContentsList(currentPlaylistInfo.MediaIdList);

                TimelinePlaylistName = currentPlaylistInfo.PlaylistName;

                // A RemoconNo of -1 is shown as the empty choice; any other number is shown as its
                // digit text.
                if (currentPlaylistInfo.RemoconNo == -1)
                {
                    TimelineRemoteShortcut_SelectedItem = "";
                }
                else
                {
                    TimelineRemoteShortcut_SelectedItem = currentPlaylistInfo.RemoconNo.ToString();
                }
            }
            PlaylistInfo_LoadedIndex = index;
        }

        /// <summary>
        /// 時間軸表示コンテンツリストに指定したコンテンツ情報を設定
        /// </summary>
        /// <param name="_mediaIdList">コンテンツ情報</param>
        private void SetTimelineContentsList(List<int> _mediaIdList)
        {
            // Each ID is resolved in this order: the imported list, then loaded_queue, then
            // MediaList. A media taken from MediaList gets its thumbnail loaded and is queued, so
            // the background loader reuses that object instead of creating a second one.
            foreach (var _mediaId in _mediaIdList)
            {
                RegisteredContent mediaInfo = ImportedContentsInfo_List.FirstOrDefault(x => x.MediaID == _mediaId);
                if (mediaInfo == null)
                {
                    mediaInfo = loaded_queue.FirstOrDefault(x => x.MediaID == _mediaId);
                }

                if (mediaInfo == null)
                {
                    RegisteredMedia mediaFromMasterList =
                        ProjectData.MediaList.FirstOrDefault(x => x.MediaID == _mediaId);
                    mediaFromMasterList.LoadThumbnailImage(ProjectData);
                    mediaInfo = new RegisteredContent(mediaFromMasterList);

                    loaded_queue.Enqueue(mediaInfo);
                }

                TimelineContentsInfo_List.Add(new TimelineContent(mediaInfo.Media));
            }
        }

        private void UpdateImportedContentsInfoUsedTimelineFlag()
        {
            // Recomputes every imported item's used flag against all saved playlists; it is called
            // after saves, deletions and split insertions.
            foreach (var item in ImportedContentsInfo_List)
            {
                item.UpdateUsedTimelineFlag(IsUsedMedia_inPlaylists(item.MediaID));
            }
        }
        #endregion


        #region スレッド関連


        /// <summary>
        /// バックグラウンド動作中のタスク数を取得
        /// </summary>
        /// <returns>バックグラウンド動作中のタスク数</returns>
        private int ThreadCount()
        {
            // Counts the imported-list loader and the two folder listers that are still busy, so
            // at most 3.
            int num = 0;

            // 登録済みコンテンツ取込BW
            if (importedContentsInfoListLoadBackgroundWorker != null && importedContentsInfoListLoadBackgroundWorker.IsBusy == true)
            {
                ++num;
            }
            if (_videoContents.IsBackgroudWorking == true)
            {
                ++num;
            }
            if (_pictureContents.IsBackgroudWorking == true)
            {
                ++num;
            }

            return num;
        }

        /// <summary>
        /// バックグラウンド動作を全て停止
        /// </summary>
        /// <returns>バックグラウンド動作中のタスク数</returns>
        private int StopThread()
        {
            // Returns how many tasks were running and have been asked to cancel. Their completions
            // arrive later through the worker events.
            int num = 0;

            // 登録済みコンテンツ取込BW
            if (importedContentsInfoListLoadBackgroundWorker != null && importedContentsInfoListLoadBackgroundWorker.IsBusy == true)
            {
                ++num;
                importedContentsInfoListLoadBackgroundWorker.CancelAsync();
            }

            if (_videoContents.IsBackgroudWorking == true)
            {
                ++num;
                _videoContents.CancelAsync();
            }

            if (_pictureContents.IsBackgroudWorking == true)
            {
                ++num;
                _pictureContents.CancelAsync();
            }

            return num;
        }

        /// <summary>
        /// バックグラウンド動作を全て停止し、編集画面を抜ける。
        /// キャンセルされなかった処理が残っていた場合は、完了時点で離脱。
        /// </summary>
        public void StopThreadTransitionPageTop()
        {
            // The flag is set before cancelling, so completions that fire afterwards see it. When
            // nothing was running, editing ends immediately.
            this.transitionPageTop_Flag = true;

            if (StopThread() == 0)
            {
                QuitEditEvent?.Invoke(this, EventArgs.Empty);
                this.transitionPageTop_Flag = false;
            }
        }

        #endregion

        #region Preview関連

        private async void PreviewButtonClicked()
        {
            // The preview needs a saved playlist, so the autosave runs first. It is refused while
            // any media still converts, and the warning is shown through the progress dialog; when
            // that dialog is not open, the method returns without a message.
            if (TimelineContentsInfo_List.Count == 0)
            {
                return;
            }

            // 編集中の場合は自動保存
            if (await AutoSaveAsync(true) == false)
            {
                return;
            }

            // 変換中ならプレビューしない
            if (ProjectData.MediaList.Any(x => x.IsConverting == true) == true)
            {
                var vm = App.GetConvertProgressDialog()?.DataContext as ParallelConvertProgressDialogViewModel;
                vm?.ShowModalDialog(() =>
                {
                    App.ShowWarningBox("PLAYLIST_PREVIEW_CONVERTING_WARNING_MESSAGE", "PLAYLIST_PREVIEW");
                });

                return;
            }

            // VMを作って再生
            PreviewViewModel dialogVM = new PreviewViewModel(ProjectData, CurrentResolution, currentPlaylistInfo, TimelineContentsInfo_List);

            // 前回のボリューム値を反映
            AppConfigData pcfg = AppConfigDataManager.GetInstance().configData;
            // The volume is stored as an integer percentage: 75 becomes 0.75 here. It is written
            // back as (int)(Volume × 100), which truncates, so 0.756 is saved as 75.
            dialogVM.Volume = (double)pcfg.previewVolume / 100.0;

            // 動的リソースのVMからビューを呼び出す
            dlgPreview.ShowDialog(dialogVM);

            int preInterval = currentPlaylistInfo.Interval;

            // プレビュー画面で変更された設定をcurrentPlaylistInfoに反映する
            if (dialogVM.UpdatePlaylistSetting(currentPlaylistInfo) == true)
            {
                // A true result means the preview changed the settings. Durations are refreshed
                // only if the interval changed, but the playlist is marked as edited either way.
                if (currentPlaylistInfo.Interval != preInterval)
                {
                    TimelineContent.UpdatePictureDuration(currentPlaylistInfo.Interval);

                    foreach (TimelineContent content in TimelineContentsInfo_List)
                    {
                        content.UpdateDurationText();
                    }

                    UpdateTotalDuration();
                }

                EditState = PlaylistState.editPlaylist;
            }

            // ボリューム値を記憶しておく
            pcfg.previewVolume = (int)(dialogVM.Volume * 100.0);
        }

        #endregion
    }
}
