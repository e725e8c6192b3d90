/*
 * Lists the contents of a chosen video folder and a chosen picture folder for picking media.
 * ContentsListInfo holds one folder's listing, its sort order and a BackgroundWorker; its two
 * subclasses bind it to the outer view model's folder path, config entry, media type and reset
 * event. A listing adds visible subfolders first, then matching files in the chosen order, in
 * timed batches through the dispatcher, and it stops at 1000 entries and then shows a warning once
 * the UI is idle. A request made while a listing runs cancels it and sets a reload flag, so the
 * completion handler starts a fresh listing; folder changes pass existence and ACL read checks
 * first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.WindowsAPICodePack.Dialogs;

using ContentsManagementApp.Model;
using System.Windows;

namespace ContentsManagementApp.ViewModel
{
    public partial class PlaylistTabItemViewModel : Prism.Mvvm.BindableBase
    {

        /// <summary>
        /// Base class for one folder listing; the subclasses supply the media type, the folder path
        /// property, the config export and the reset event.
        /// </summary>
        private abstract class ContentsListInfo
        {
            /// <summary>
            /// The maximum number of listed entries. The batching condition also uses it as a time
            /// limit in milliseconds.
            /// </summary>
            private const int MaxListItem = 1000;

            /// <summary>
            /// These are fields rather than properties so that the outer view model can pass them
            /// by ref to SetProperty.
            /// </summary>
            public ObservableCollection<UnregisteredContent> ContentsInfo_List;
            public ContentsSortOrder ContentsOrder;
            public bool ListIsVisible;

            /// <summary>
            /// The outer view model, through which the subclasses reach the folder paths and
            /// events.
            /// </summary>
            protected PlaylistTabItemViewModel _viewModel;

            /// <summary>
            /// The worker of the current listing. A new worker is created for each listing, so this
            /// always refers to the latest one.
            /// </summary>
            private BackgroundWorker _backgroundWorker;
            /// <summary>
            /// Set once a listing is cut off at MaxListItem; cleared when a new listing starts.
            /// </summary>
            public bool IsOverItemsLimit { get; private set; }

            /// <summary>
            /// Set when a reload is requested while a listing is running. The completion handler
            /// then starts a new listing instead of reporting completion.
            /// </summary>
            private bool _reload_Flag { get; set; }
            /// <summary>
            /// Marks that the limit warning is waiting for an idle moment to be shown.
            /// </summary>
            private bool _needLimitDialog;

            /// <summary>
            /// Entries from the previous listing. An entry whose file name and update time are
            /// unchanged is reused without creating its thumbnail again.
            /// </summary>
            private List<UnregisteredContent> _cache;

            public abstract MediaInfo.Category MediaType { get; }
            public abstract string FolderPath { get; set; }

            /// <summary>
            /// True while the current listing's worker is running; ThreadCount and StopThread read
            /// it.
            /// </summary>
            public bool IsBackgroudWorking
            {
                get
                {
                    return (_backgroundWorker != null) && (_backgroundWorker.IsBusy == true);
                }
            }

            protected ContentsListInfo(PlaylistTabItemViewModel _vm)
            {
                _viewModel = _vm;
                ContentsInfo_List = new ObservableCollection<UnregisteredContent>();
                ContentsOrder = ContentsSortOrder.UpdateTime_DESC;
                _backgroundWorker = null;
                _reload_Flag = false;
                IsOverItemsLimit = false;
                _needLimitDialog = false;
                _cache = new List<UnregisteredContent>();
            }

            /// <summary>
            /// Clears a pending reload, and arms the limit warning again if the last listing was
            /// cut off.
            /// </summary>
            public void Initialize()
            {
                _reload_Flag = false;
                if (IsOverItemsLimit)
                {
                    ShowLimitDialog();
                }
            }

            public void CancelAsync()
            {
                _backgroundWorker?.CancelAsync();
            }

            protected abstract void ExportConfigDataFolderPath();
            protected abstract void InvokeContentsListBoxResetEvent();

            /// <summary>
            /// Runs on every idle moment of the UI thread. It waits until the list is visible, the
            /// app is not busy and the main window is not minimized, then shows the warning once
            /// and unsubscribes. While no warning is pending it stays subscribed but does nothing.
            /// </summary>
            private void OnIdle(object _s, EventArgs _e)
            {
                if ((ListIsVisible == false) || (App.IsBusy == true) || (Application.Current.MainWindow.WindowState == WindowState.Minimized))
                {
                    return;
                }

                if (_needLimitDialog == true)
                {
                    _needLimitDialog = false;
                    System.Windows.Interop.ComponentDispatcher.ThreadIdle -= OnIdle;
                    Application.Current.MainWindow.Activate();
                    App.ShowWarningBox("PLAYLIST_CONTENTS_DISPLAY_WARNNING_MESSAGE_BODY");
                }
            }
            /// <summary>
            /// The pending flag prevents a second subscription, so the warning is shown only once
            /// per listing.
            /// </summary>
            public void ShowLimitDialog()
            {
                if (_needLimitDialog == true)
                {
                    return;
                }

                _needLimitDialog = true;
                System.Windows.Interop.ComponentDispatcher.ThreadIdle += OnIdle;
            }

            /// <summary>
            /// With useCache the current entries are kept for reuse, as a re-sort does; otherwise
            /// every thumbnail is created again. A running listing is cancelled and marked for
            /// reload, so the completion handler restarts it. While a reload is pending, further
            /// requests are absorbed.
            /// </summary>
            public void UpdateContentsList(bool useCache)
            {
                _cache.Clear();
                if (useCache == true)
                {
                    _cache.AddRange(ContentsInfo_List);
                }

                if ((_backgroundWorker != null) && (_backgroundWorker.IsBusy == true))
                {
                    _reload_Flag = true;
                    _backgroundWorker.CancelAsync();
                    return;
                }

                if (_reload_Flag == true)
                {
                    return;
                }

                LoadContentsList();
            }

            /// <summary>
            /// The list is emptied before anything else. A missing folder clears the path, saves it
            /// to the config and leaves the list empty. Otherwise a new worker starts and the
            /// folder path is saved.
            /// </summary>
            private void LoadContentsList()
            {
                InvokeContentsListBoxResetEvent();
                ContentsInfo_List.Clear();
                IsOverItemsLimit = false;
                _needLimitDialog = false;

                if (Directory.Exists(FolderPath) == false)
                {
                    FolderPath = "";
                    ExportConfigDataFolderPath();
                    return;
                }

                var bw = new BackgroundWorker();
                bw.WorkerSupportsCancellation = true;
                bw.DoWork += BackgroundWorker_DoWork;
                bw.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
                _backgroundWorker = bw;

                _backgroundWorker.RunWorkerAsync(null);
                ExportConfigDataFolderPath();

                return;
            }

            /// <summary>
            /// Lists repeatedly for as long as the listing reports that it must restart, which
            /// happens when the sort order changes and more than MaxListItem entries would result.
            /// Before each restart the shown entries move to the cache and the list is cleared on
            /// the UI thread. Exceptions are logged and end the listing.
            /// </summary>
            private void BackgroundWorker_DoWork(object _sender, DoWorkEventArgs _e)
            {
                try
                {
                    while (ContentsInfoListBackgroundWorker(_e))
                    {
                        App.Current.Dispatcher.Invoke(() =>
                        {
                            _cache.Clear();
                            _cache.AddRange(ContentsInfo_List);
                            InvokeContentsListBoxResetEvent();
                            ContentsInfo_List.Clear();
                        });
                    }
                }
                catch (Exception _ex)
                {
                    App.LogException(_ex);
                }

                App.RunGC();
            }
            /// <summary>
            /// Returns true only to request a restart under a new sort order; every other ending,
            /// including cancellation, returns false.
            /// </summary>
            private bool ContentsInfoListBackgroundWorker(DoWorkEventArgs _e)
            {
                // The folder and the order are read once, so a change during the listing is
                // handled by comparing against this value.
                string folder = FolderPath;
                var order = ContentsOrder;
                List<UnregisteredContent> queue = new List<UnregisteredContent>();
                int num = 0;
                int tickCount = Environment.TickCount;

                // Subfolders come first and unsorted; hidden and system folders, and folders whose
                // attributes cannot be read, are skipped.
                foreach (string directory in Directory.EnumerateDirectories(folder))
                {
                    if (_backgroundWorker.CancellationPending == true)
                    {
                        _e.Cancel = true;
                        return false;
                    }

                    try
                    {
                        DirectoryInfo di = new DirectoryInfo(directory);
                        if ((di.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                        {
                            queue.Add(new UnregisteredContent(directory));
                            ++num;
                        }
                    }
                    catch (Exception) { }

                    int diff = Environment.TickCount - tickCount;
                    // A batch is flushed after 500 ms while at most 100 entries have been listed,
                    // and after 1000 ms in any case. For example, at 150 entries only the 1000 ms
                    // limit applies, so large folders update less often.
                    if ((((num <= PlaylistTabItemViewModel.TIMELINE_CONTENTS_MAX) && (diff > 500)) || (diff > MaxListItem)))
                    {
                        App.Current.Dispatcher.Invoke(
                            () =>
                            {
                                AddContents(queue);
                            });

                        // Once AddContents has cut the list off at the limit, listing stops.
                        if (IsOverItemsLimit == true)
                        {
                            return false;
                        }

                        queue.Clear();
                        tickCount = Environment.TickCount;
                    }
                }

                // Files are filtered by extension for this media type, and hidden or system files
                // are skipped.
                string[] files = Directory.GetFiles(folder);
                if (files.Length > 0)
                {
                    List<UnregisteredContent> list = new List<UnregisteredContent>();
                    foreach (string file in files)
                    {
                        if (_backgroundWorker.CancellationPending == true)
                        {
                            _e.Cancel = true;
                            return false;
                        }

                        if (ContentsFileFormatCheck.CheckExtension(MediaType, file))
                        {
                            try
                            {
                                if ((File.GetAttributes(file) & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                                {
                                    list.Add(new UnregisteredContent(MediaType, file));
                                }
                            }
                            catch (Exception) { }
                        }
                    }

                    // The list is sorted and then reversed so that taking from the end yields
                    // entries in sorted order while each removal stays cheap.
                    list = PlaylistTabItemViewModel.SortContentsList(list, order);
                    list.Reverse();

                    while (list.Count > 0)
                    {
                        if (_backgroundWorker.CancellationPending == true)
                        {
                            _e.Cancel = true;
                            return false;
                        }

                        // When the order changed during listing, the remaining files are re-sorted
                        // under the new order. If the shown entries plus the remaining files
                        // exceed the limit, for example 900 + 200 > 1000, the listing restarts
                        // instead, so that the cut-off follows the new order.
                        var _tempOrder = ContentsOrder;
                        if (_tempOrder != order)
                        {
                            if (num + list.Count > MaxListItem)
                            {
                                return true;
                            }

                            list = PlaylistTabItemViewModel.SortContentsList(list, _tempOrder);
                            list.Reverse();
                            order = _tempOrder;
                        }

                        UnregisteredContent info = list.Last();
                        list.RemoveAt(list.Count - 1);

                        // The cache is matched by file name with string.Compare. A matched entry
                        // is removed from the cache whether or not it is reused.
                        var cash = _cache.FirstOrDefault(x => string.Compare(x.FileName, info.FileName) == 0);
                        if (cash != null)
                        {
                            _cache.Remove(cash);
                        }


                        // A cached entry is reused only if its update time is unchanged. Otherwise
                        // a thumbnail is created, and a file whose thumbnail fails is left out of
                        // the list.
                        if ((cash != null) && (info.UpdateTime == cash.UpdateTime))
                        {
                            info = cash;
                        }
                        else if (!info.Media.CreateThumbnailImage())
                        {
                            continue;
                        }

                        queue.Add(info);
                        ++num;

                        int diff = Environment.TickCount - tickCount;
                        if ((((num <= PlaylistTabItemViewModel.TIMELINE_CONTENTS_MAX) && (diff > 500)) || (diff > MaxListItem)))
                        {
                            App.Current.Dispatcher.Invoke(
                                () =>
                                {
                                    AddContents(queue);
                                });

                            if (IsOverItemsLimit == true)
                            {
                                return false;
                            }

                            queue.Clear();
                            tickCount = Environment.TickCount;
                        }
                    }
                }

                // The remaining batch is flushed before the normal end of the listing.
                if (queue.Count() > 0)
                {
                    App.Current.Dispatcher.Invoke(
                        () =>
                        {
                            AddContents(queue);
                        });
                }

                return false;
            }

            /// <summary>
            /// Fills the list up to MaxListItem and drops the rest of the batch. Example: with 950
            /// shown, a batch of 80 adds 50 and marks the listing as cut off. It runs on the UI
            /// thread through Dispatcher.Invoke.
            /// </summary>
            private void AddContents(List<UnregisteredContent> list)
            {
                if (ContentsInfo_List.Count + list.Count > MaxListItem)
                {
                    IsOverItemsLimit = true;
                    int num = MaxListItem - ContentsInfo_List.Count;
                    if (num > 0)
                    {
                        ContentsInfo_List.AddRange(list.GetRange(0, num));
                    }
                }
                else
                {
                    ContentsInfo_List.AddRange(list);
                }

                if (IsOverItemsLimit == true)
                {
                    ShowLimitDialog();
                }
            }
            /// <summary>
            /// A cancellation without a pending reload, such as one from StopThread, clears the
            /// folder path; the reload flag is what distinguishes a restart.
            /// </summary>
            public void BackgroundWorker_RunWorkerCompleted(object _sender, RunWorkerCompletedEventArgs _e)
            {
                if (_e.Cancelled == true)
                {
                    Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fffffff") + " RunWorkerCompleted [Cancelled]");
                    if (_reload_Flag == false)
                    {
                        FolderPath = "";                        //監視フォルダアクセス権限がなくなっている可能性がある為、監視フォルダの指定を解除する
                    }
                }
                else if (_e.Error != null)
                {
                    Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fffffff") + " RunWorkerCompleted [Error]" + _e.Error.Message);
                }
                else
                {
                    Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fffffff") + " RunWorkerCompleted [OK]");
                }

                ContentsInfoListCompleted();
            }
            /// <summary>
            /// A pending reload starts a new listing here; otherwise the outer view model is told
            /// that this listing ended.
            /// </summary>
            private void ContentsInfoListCompleted()
            {
                if (_reload_Flag == true)
                {
                    _reload_Flag = false;
                    LoadContentsList();
                }
                else
                {
                    _viewModel.BackgroundWorkerCompleted();
                }
            }
        }

        /// <summary>
        /// The video listing: it lists Movie files and stores its folder under the video config
        /// entry.
        /// </summary>
        private class VideoContentsListInfo : ContentsListInfo
        {
            public override MediaInfo.Category MediaType => MediaInfo.Category.Movie;

            public override string FolderPath
            {
                get
                {
                    return _viewModel.VideoFolderPath;
                }
                set
                {
                    _viewModel.VideoFolderPath = value;
                }
            }

            public bool LoadedMP4RegistrationFlag { get; set; }
            public VideoContentsListInfo(PlaylistTabItemViewModel _vm) : base(_vm)
            {
                LoadedMP4RegistrationFlag = false;
            }

            /// <summary>
            /// Lists the folder again without the cache, and only when the MP4 registration setting
            /// differs from the one used for the current list.
            /// </summary>
            public void CheckAndReload(bool isMP4Registration)
            {
                if (isMP4Registration == LoadedMP4RegistrationFlag)
                {
                    return;
                }

                LoadedMP4RegistrationFlag = isMP4Registration;
                UpdateContentsList(false);
            }

            /// <summary>
            /// Saves the current video folder to the config file right away.
            /// </summary>
            protected override void ExportConfigDataFolderPath()
            {
                var cfg = AppConfigDataManager.GetInstance();
                cfg.configData.contentsVideoFolder = _viewModel.VideoFolderPath;
                cfg.Export();
            }

            protected override void InvokeContentsListBoxResetEvent()
            {
                _viewModel.InvokeVideoContentsListBoxResetEvent();
            }
        }

        /// <summary>
        /// The picture listing: it lists Picture files and stores its folder under the picture
        /// config entry.
        /// </summary>
        private class PictureContentsListInfo : ContentsListInfo
        {
            public override MediaInfo.Category MediaType => MediaInfo.Category.Picture;

            public override string FolderPath
            {
                get
                {
                    return _viewModel.PictureFolderPath;
                }
                set
                {
                    _viewModel.PictureFolderPath = value;
                }
            }

            public PictureContentsListInfo(PlaylistTabItemViewModel _vm) : base(_vm)
            {
            }

            protected override void ExportConfigDataFolderPath()
            {
                var cfg = AppConfigDataManager.GetInstance();
                cfg.configData.contentsPictureFolder = _viewModel.PictureFolderPath;
                cfg.Export();
            }

            protected override void InvokeContentsListBoxResetEvent()
            {
                _viewModel.InvokePictureContentsListBoxResetEvent();
            }
        }

        /// <summary>
        /// Created in the constructor; their folder paths, lists, orders and visibility are exposed
        /// through the properties below.
        /// </summary>
        private VideoContentsListInfo _videoContents;
        private PictureContentsListInfo _pictureContents;

        // ビデオフォルダパス
        private string videoFolderPath;
        public string VideoFolderPath
        {
            get { return videoFolderPath; }
            set { SetProperty(ref videoFolderPath, value); }
        }

        // ビデオフォルダ内のコンテンツファイルリスト
        public ObservableCollection<UnregisteredContent> VideoContentsInfo_List
        {
            get { return _videoContents.ContentsInfo_List; }
            // SetProperty writes through a ref to the helper's field and raises the change
            // notification on this view model.
            set { SetProperty(ref _videoContents.ContentsInfo_List, value); }
        }

        // 写真フォルダパス
        private string pictureFolderPath;
        public string PictureFolderPath
        {
            get { return pictureFolderPath; }
            set { SetProperty(ref pictureFolderPath, value); }
        }

        // 写真フォルダ内のコンテンツファイルリスト
        public ObservableCollection<UnregisteredContent> PictureContentsInfo_List
        {
            get { return _pictureContents.ContentsInfo_List; }
            set { SetProperty(ref _pictureContents.ContentsInfo_List, value); }
        }

        // 動画リストの並び順情報
        public ContentsSortOrder VideoContentsOrder
        {
            get { return _videoContents.ContentsOrder; }
            set { SetProperty(ref _videoContents.ContentsOrder, value); }
        }

        // 写真リストの並び順情報
        public ContentsSortOrder PictureContentsOrder
        {
            get { return _pictureContents.ContentsOrder; }
            set { SetProperty(ref _pictureContents.ContentsOrder, value); }
        }

        // 動画コンテンツファイルリスト表示フラグ
        public bool VideoListIsVisible
        {
            // No notification is raised; the value only gates when the limit warning may appear.
            get { return _videoContents.ListIsVisible; }
            set { _videoContents.ListIsVisible = value; }
        }

        // 写真コンテンツファイルリスト表示フラグ
        public bool PictureListIsVisible
        {
            get { return _pictureContents.ListIsVisible; }
            set { _pictureContents.ListIsVisible = value; }
        }

        // ビデオフォルダパス入力可能フラグ
        private bool isVideoPathTextEdit;
        public bool IsVideoPathTextEdit
        {
            get { return isVideoPathTextEdit; }
            set { SetProperty(ref isVideoPathTextEdit, value); }
        }

        // 写真フォルダパス入力可能フラグ
        private bool isPicturePathTextEdit;
        public bool IsPicturePathTextEdit
        {
            get { return isPicturePathTextEdit; }
            set { SetProperty(ref isPicturePathTextEdit, value); }
        }


        /// <summary>
        /// A blank or missing configured folder falls back to the user's Videos folder.
        /// </summary>
        private void InitVideoContentsTab(string _videoFolderPath)
        {
            if ((string.IsNullOrWhiteSpace(_videoFolderPath) == true) || (Directory.Exists(_videoFolderPath) == false))
            {
                _videoFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            }
            ChangeVideoContentsFolder(_videoFolderPath);
        }

        private void InitPictureContentsTab(string _pictureFolderPath)
        {
            if ((string.IsNullOrWhiteSpace(_pictureFolderPath) == true) || (Directory.Exists(_pictureFolderPath) == false))
            {
                _pictureFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
            ChangePictureContentsFolder(_pictureFolderPath);
        }

        /// <summary>
        /// Returns false as soon as any rule that covers ReadData denies access. Otherwise it
        /// returns true only if at least one rule that covers ReadData allows it. Both explicit and
        /// inherited rules count, for any account. Errors while reading the ACL count as no access.
        /// </summary>
        private static bool CheckFolderAccessable(string folder)
        {
            bool retval = false;
            
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(folder);
                // Access Control List (ACL)を取得
                AuthorizationRuleCollection rules = dirInfo.GetAccessControl().GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));
                
                foreach (FileSystemAccessRule rule in rules)
                {
                    //アクセス権が定義されているかチェック
                    if ((rule.FileSystemRights & FileSystemRights.ReadData) == FileSystemRights.ReadData)
                    {
                        //拒否権のユーザーは強制失効
                        if (rule.AccessControlType == AccessControlType.Deny)
                        {
                            return false;
                        }

                        if (rule.AccessControlType == AccessControlType.Allow)
                        {
                            retval = true; //許可にチェックを入れた状態を維持し戻り値を更新する
                        }
                    }

                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
            {
                //エラーが出たので失格
                return false;
            }

            return retval;
        }

        //コンテンツファイルを格納されているフォルダの変更
        private void ChangeVideoContentsFolder(string folder)
        {
            // Choosing the folder already shown only resets the list box, without listing again. A
            // new folder is checked for existence and read access, with a message for each
            // failure, and then listed without the cache.
            if (folder == this.VideoFolderPath)
            {
                InvokeVideoContentsListBoxResetEvent();
                return;
            }

            if (Directory.Exists(folder) == false)
            {
                App.ShowMessageBox(App.LoadString("PLAYLIST_MOVE_FOLDER_NOT_EXIST_ERROR_MESSAGE_BODY"),
                    App.LoadString("COMMON_ERROR_CAPTION"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (CheckFolderAccessable(folder) == false)
            {
                App.ShowMessageBox(string.Format(App.LoadString("PLAYLIST_MOVE_FOLDER_ERROR_MESSAGE_DENY_ACCESS"), folder),
                    App.LoadString("COMMON_ERROR_CAPTION"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            VideoFolderPath = folder;
            _videoContents.UpdateContentsList(false);
        }

        private void ChangePictureContentsFolder(string folder)
        {
            if(folder == this.PictureFolderPath)
            {
                InvokePictureContentsListBoxResetEvent();
                return;
            }

            if (Directory.Exists(folder) == false)
            {
                App.ShowMessageBox(App.LoadString("PLAYLIST_MOVE_FOLDER_NOT_EXIST_ERROR_MESSAGE_BODY"),
                    App.LoadString("COMMON_ERROR_CAPTION"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (CheckFolderAccessable(folder) == false)
            {
                App.ShowMessageBox(string.Format(App.LoadString("PLAYLIST_MOVE_FOLDER_ERROR_MESSAGE_DENY_ACCESS"),folder),
                    App.LoadString("COMMON_ERROR_CAPTION"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            PictureFolderPath = folder;
            _pictureContents.UpdateContentsList(false);
        }

        public void InvokeVideoContentsListBoxResetEvent()
        {
            VideoListBoxResetEvent?.Invoke(this, EventArgs.Empty);
        }

        public void InvokePictureContentsListBoxResetEvent()
        {
            PictureListBoxResetEvent?.Invoke(this, EventArgs.Empty);
        }

        
        /// <summary>
        /// BackgroundWorkCompleted (繰り返し用のイベント受付窓口をプロパティ経由でアクセス)
        /// </summary>
        public void BackgroundWorkerCompleted()
        {
            // Called when a folder listing ends; the page is left only when the leave flag is set
            // and no background task is still busy.
            if(transitionPageTop_Flag == true && ThreadCount() == 0)
            {
                QuitEditEvent?.Invoke(this, EventArgs.Empty);
                transitionPageTop_Flag = false;
            }
        }
        /// <summary>
        /// ビデオフォルダー選択ボタンを押した場合の処理
        /// </summary>
        private void VideoBrowseButtonClicked()
        {
            // The dialog opens at the current folder. The dialog count is raised for the dialog's
            // lifetime and lowered again in finally.
            var dialog = new Model.CustomFolderDialog();
            dialog.InitialDirectory = VideoFolderPath;
            try
            {
                App.IncDialogCount();
                if (dialog.ShowDialog(Model.MediaInfo.Category.Movie) == true)
                {
                    ChangeVideoContentsFolder(dialog.FileName);
                }
            }
            finally
            {
                App.DecDialogCount();
            }
        }

        /// <summary>
        /// 動画 再読み込みボタン、検索ボタンを押した場合の処理:
        /// 動画フォルダパスがテキストボックス入力可能な場合は検索ボタン処理 それ以外は再読み込みボタン処理
        /// </summary>
        private void VideoReloadAndSearchButtonClicked(TextBox _videoPathTextBox)
        {
            // In edit mode the button acts as search on the typed path; otherwise it lists the
            // current folder again without the cache.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                if (IsVideoPathTextEdit == true)
                {
                    ChangeVideoFolder(_videoPathTextBox);
                }
                else
                {
                    _videoContents.UpdateContentsList(false);
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// テキストボックスでエンターキーを押した場合の処理
        /// </summary>
        public void VideoFolderPathEnterKeyPushed(TextBox _videoPathTextBox)
        {
            // When the box is not in edit mode, Enter only clears focus.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                if (IsVideoPathTextEdit == false)
                {
                    Keyboard.ClearFocus();
                    return;
                }

                ChangeVideoFolder(_videoPathTextBox);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        // ビデオフォルダ変更
        private void ChangeVideoFolder(TextBox _videoPathTextBox)
        {
            // Relative paths are resolved by Path.GetFullPath against the process's current
            // directory, and the box is rewritten with the full path. Edit mode ends even if
            // ChangeVideoContentsFolder refused the folder.
            string folder = _videoPathTextBox.Text; ;

            // パス存在チェック
            if (Directory.Exists(folder) == false)
            {
                App.ShowWarningBox("PLAYLIST_MOVE_FOLDER_PATH_ERROR_MESSAGE_BODY");
                return;
            }

            // フルパス取得
            folder = Path.GetFullPath(folder);

            // フルパスで上書き
            _videoPathTextBox.Text = folder;

            ChangeVideoContentsFolder(folder);
            Keyboard.ClearFocus();
            IsVideoPathTextEdit = false;
        }

        /// <summary>
        /// テキストボックスでエンターキーを押した場合の処理
        /// </summary>
        public void PictureFolderPathEnterKeyPushed(TextBox _picturePathTextBox)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                if (IsPicturePathTextEdit == false)
                {
                    Keyboard.ClearFocus();
                    return;
                }

                ChangePictureFolder(_picturePathTextBox);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        // 画像フォルダ変更
        private void ChangePictureFolder(TextBox _picturePathTextBox)
        {
            string folder = _picturePathTextBox.Text;

            // パス存在チェック
            if (Directory.Exists(folder) == false)
            {
                App.ShowWarningBox("PLAYLIST_MOVE_FOLDER_PATH_ERROR_MESSAGE_BODY");
                return;
            }

            // フルパス取得
            folder = Path.GetFullPath(folder);

            // フルパスで上書き
            _picturePathTextBox.Text = folder;

            ChangePictureContentsFolder(folder);

            Keyboard.ClearFocus();
            IsPicturePathTextEdit = false;
        }

        /// <summary>
        /// 画像 フォルダー選択ボタンを押した場合の処理
        /// </summary>
        private void PictureBrowseButtonClicked()
        {
            try
            {
                App.IncDialogCount();
                Model.CustomFolderDialog dialog = new Model.CustomFolderDialog();
                dialog.InitialDirectory = PictureFolderPath;
                if (dialog.ShowDialog(Model.MediaInfo.Category.Picture) == true)
                {
                    ChangePictureContentsFolder(dialog.FileName);
                }
            }
            finally
            {
                App.DecDialogCount();
            }
        }

        /// <summary>
        /// 画像 再読み込みボタン、検索ボタンを押した場合の処理:
        /// 画像フォルダパスがテキストボックス入力可能な場合は検索ボタン処理 それ以外は再読み込みボタン処理
        /// </summary>
        private void PictureReloadAndSearchButtonClicked(TextBox _picturePathTextBox)
        {

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                if (IsPicturePathTextEdit == true)
                {
                    ChangePictureFolder(_picturePathTextBox);
                }
                else
                {
                    _pictureContents.UpdateContentsList(false);
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        public void CloseAvailableContentsFormatsDialog()
        {
            // Closes the formats window if one is open; used when the contents tab changes.
            var win = Application.Current.Windows.OfType<View.AvailableContentsFormatDialog>().FirstOrDefault();
            win?.Close();
        }

        private void ShowAvailableContentsFormatsDialog(string _availableContentsFormatText)
        {
            ViewModel.AvailableContentsFormatDialogViewModel _vm = new ViewModel.AvailableContentsFormatDialogViewModel();
            _vm.AvailableContentsFormatText = _availableContentsFormatText;

            // Only one formats window exists at a time. If one is already open it is activated and
            // keeps its text, and the new view model is discarded.
            var win = Application.Current.Windows.OfType<View.AvailableContentsFormatDialog>().FirstOrDefault();
            if (win == null)
            {
                View.AvailableContentsFormatDialog availableContentsFormatDialog = new View.AvailableContentsFormatDialog();
                availableContentsFormatDialog.DataContext = _vm;
                availableContentsFormatDialog.Owner = Application.Current.MainWindow;
                availableContentsFormatDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                availableContentsFormatDialog.Show();
            }
            else
            {
                win.Activate();
            }
        }

        /// <summary>
        /// 動画で使用可能なコンテンツファイルフォーマット表示ボタンを押した場合の処理
        /// </summary>
        private void AvailableVideoFormatsClicked()
        {
            string _availableContentsFormatText = ContentsFileFormatCheck.CreateAvailableVideoFormatText();
            ShowAvailableContentsFormatsDialog(_availableContentsFormatText);
        }

        /// <summary>
        /// 画像で使用可能なコンテンツファイルフォーマット表示ボタンを押した場合の処理
        /// </summary>
        private void AvailablePictureFormatsClicked()
        {
            string _availableContentsFormatText = ContentsFileFormatCheck.CreateAvailablePictureFormatText();
            ShowAvailableContentsFormatsDialog(_availableContentsFormatText);
        }

        /// <summary>
        /// コンテンツリストの項目でダブルクリックを行った場合の処理
        /// 動画フォルダ：フォルダ移動
        /// 画像フォルダ：フォルダ移動
        /// ファイルの場合は何もしない
        /// </summary>
        public void OnContentItemDoubleClick(UnregisteredContent info)
        {
            // Only folder entries react. The list that contains the entry decides whether the
            // video or the picture folder changes.
            if (info == null)
            {
                return;
            }

            if (info.IsMedia == true)
            {
                return;
            }

            if (VideoContentsInfo_List.Contains(info) == true)
            {
                // 動画フォルダ：フォルダ移動
                ChangeVideoContentsFolder(info.Media.ContentPath);
                return;
            }

            if (PictureContentsInfo_List.Contains(info) == true)
            {
                // 画像フォルダ：フォルダ移動
                ChangePictureContentsFolder(info.Media.ContentPath);
                return;
            }
        }

        /// <summary>
        /// 動画フォルダを親フォルダに移動
        /// </summary>
        private void VideoParentButtonClicked()
        {
            // At a drive root Path.GetDirectoryName returns null, Directory.Exists then returns
            // false, and nothing changes.
            if (VideoFolderPath != null && Directory.Exists(VideoFolderPath))
            {
                string folder = Path.GetDirectoryName(VideoFolderPath);
                if (Directory.Exists(folder) == true)
                {
                    ChangeVideoContentsFolder(folder);
                }
            }
        }

        /// <summary>
        /// 画像フォルダを親フォルダに移動
        /// </summary>
        private void PictureParentButtonClicked()
        {
            if (PictureFolderPath != null && Directory.Exists(PictureFolderPath))
            {
                string folder = Path.GetDirectoryName(PictureFolderPath);
                if (Directory.Exists(folder) == true)
                {
                    ChangePictureContentsFolder(folder);
                }
            }
        }



        /// <summary>
        /// Sorting by IsMedia puts folders before files. Any order value not listed falls back to
        /// newest first, then name descending.
        /// </summary>
        private static List<UnregisteredContent> SortContentsList(List<UnregisteredContent> list, ContentsSortOrder order)
        {
            switch (order)
            {
                case ContentsSortOrder.UpdateTime:
                    return list.OrderBy(x => x.IsMedia).ThenBy(x => x.UpdateTime).ThenBy(x => x.FileName).ToList();

                default:
                case ContentsSortOrder.UpdateTime_DESC:
                    return list.OrderBy(x => x.IsMedia).ThenByDescending(x => x.UpdateTime).ThenByDescending(x => x.FileName).ToList();

                case ContentsSortOrder.Name:
                    return list.OrderBy(x => x.IsMedia).ThenBy(x => x.FileName).ToList();

                case ContentsSortOrder.Name_DESC:
                    return list.OrderBy(x => x.IsMedia).ThenByDescending(x => x.FileName).ToList();
            }
        }

        /// <summary>
        /// 動画コンテンツのソート順変更
        /// </summary>
        /// <param name="order">ソート順</param>
        /// <returns>変更あり:True なし:False</returns>
        public bool SetVideoContentsOrder(ContentsSortOrder order)
        {
            // Only a listing that was cut off is rebuilt, reusing thumbnails through the cache,
            // because which entries fit under the limit depends on the order. A listing still
            // running picks up the new order through ContentsOrder.
            if (VideoContentsOrder == order) return false;

            VideoContentsOrder = order;

            if (_videoContents.IsOverItemsLimit == true)
            {
                _videoContents.UpdateContentsList(true);
            }

            return true;
        }

        /// <summary>
        /// 画像コンテンツのソート順変更
        /// </summary>
        /// <param name="order">ソート順</param>
        /// <returns>変更あり:True なし:False</returns>
        public bool SetPictureContentsOrder(ContentsSortOrder order)
        {
            if (PictureContentsOrder == order) return false;

            PictureContentsOrder = order;

            if (_pictureContents.IsOverItemsLimit == true)
            {
                _pictureContents.UpdateContentsList(true);
            }

            return true;

        }
    }
}
