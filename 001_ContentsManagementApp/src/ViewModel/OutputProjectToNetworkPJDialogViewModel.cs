/*
 * Drives a dialog that picks network projectors and sends a project folder to them. Three tabs
 * feed one destination list, UploadProjector_List, which is capped at 16 entries: automatic
 * discovery (tab 0), recent projectors from the app config (tab 1), and lookup by a typed IP
 * address (tab 2). The recent projectors are checked for reachability one address at a time. All
 * searches go through one ProjectorConectionManager, whose found and finished events fill the
 * shared SearchProjectorList, and tab_LoadedIndex decides which tab receives the finished results.
 * Init must be called after construction to start the first automatic search, and
 * UnloadOutputProjectToNetworkPJDialog stops any running search before releasing the manager.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ContentsManagementApp.Model;
using ContentsManagementApp.View;
using Prism.Commands;

#endregion

namespace ContentsManagementApp.ViewModel
{
    internal class OutputProjectToNetworkPJDialogViewModel : DialogViewModelBase
    {
        #region Constants

        /// <summary>
        /// Upper bound on UploadProjector_List; AddProjectorToList refuses the entry that would
        /// push the count past it.
        /// </summary>
        private const int OUTPUT_CLIENT_MAX_NUM = 16;

        #endregion

        #region Field

        /// <summary>
        /// Single search engine shared by all three tabs. Before starting over or closing, callers
        /// stop the current search and poll SearchState until it leaves running.
        /// </summary>
        private ProjectorConectionManager ProjectorConnectionManager;

        /// <summary>
        /// When null, OutputProjectButtonClicked skips the project update step and goes straight to
        /// recording history and uploading.
        /// </summary>
        private ProjectInfo updateProjectInfo;

        private string srcProjRootFolder;

        /// <summary>
        /// When null, output closes the dialog with true after saving history, without opening the
        /// progress and authentication dialog.
        /// </summary>
        private IDialogService dlgOutputProgress;

        /// <summary>
        /// Holds the results of the current search only. It is cleared before every search start
        /// and on tab change, filled by PjSearchResult, and read by PjSearchEnd or
        /// UpdateHistoryProjectorStatus once the search is over.
        /// </summary>
        private List<NetworkProjectorInfo> SearchProjectorList = new List<NetworkProjectorInfo>();

        #endregion

        #region Property
        public ICommand OutputProjectButtonClickCommand { get; private set; }

        public ICommand CancelButtonClickCommand { get; private set; }

        public ICommand TabSelectionChangedCommand { get; private set; }

        public AutoSearchProjectorTabItemViewModel AutoSearchProjectorTabItemViewModel { get; private set; }

        public HistorySearchProjectorTabItemViewModel HistorySearchProjectorTabItemViewModel { get; private set; }

        public IpSearchProjectorTabItemViewModel IpSearchProjectorTabItemViewModel { get; private set; }

        /// <summary>
        /// Index of the tab whose search results are currently routed; -1 until Init sets it to 0.
        /// It follows Tab_SelectIndex only after TabSelectionChanged has stopped and waited out the
        /// old search.
        /// </summary>
        private int tab_LoadedIndex = -1;

        private int tab_SelectIndex;

        public int Tab_SelectIndex
        {
            get => tab_SelectIndex;
            set => SetProperty(ref tab_SelectIndex, value);
        }

        private bool autoSearchTabItem_IsSelected;

        public bool AutoSearchTabItem_IsSelected
        {
            get => autoSearchTabItem_IsSelected;
            set => SetProperty(ref autoSearchTabItem_IsSelected, value);
        }

        private bool historyTabItem_IsSelected;

        public bool HistoryTabItem_IsSelected
        {
            get => historyTabItem_IsSelected;
            set => SetProperty(ref historyTabItem_IsSelected, value);
        }

        private bool ipSearchTabItem_IsSelected;

        public bool IpSearchTabItem_IsSelected
        {
            get => ipSearchTabItem_IsSelected;
            set => SetProperty(ref ipSearchTabItem_IsSelected, value);
        }

        /// <summary>
        /// Projectors chosen as upload targets. Within this class, entries are added and removed
        /// through AddProjectorToList and DeleteProjectorFromList, which keep it within the maximum
        /// and free of name-and-address duplicates.
        /// </summary>
        private ObservableCollection<NetworkProjectorInfo> uploadProjector_List =
                new ObservableCollection<NetworkProjectorInfo>();

        public ObservableCollection<NetworkProjectorInfo> UploadProjector_List
        {
            get => uploadProjector_List;
            set => SetProperty(ref uploadProjector_List, value);
        }

        private NetworkProjectorInfo uploadProjectorList_SelectedItem;

        public NetworkProjectorInfo UploadProjectorList_SelectedItem
        {
            get => uploadProjectorList_SelectedItem;
            set => SetProperty(ref uploadProjectorList_SelectedItem, value);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Wires the commands, subscribes to the manager's found and finished events before
        /// PjSearchInitialize, and builds the three tab view models. Only the automatic tab raises
        /// re-search requests and only the IP tab raises search and add requests; toggles from the
        /// automatic and history tabs both land in ChangeProjectorList.
        /// </summary>
        public OutputProjectToNetworkPJDialogViewModel(string _srcProjRootFolder, ProjectInfo _updateInfo, IDialogService _dlgOutputProgress)
        {
            //  コマンド設定
            OutputProjectButtonClickCommand = new DelegateCommand(OutputProjectButtonClicked);
            CancelButtonClickCommand = new DelegateCommand(CancelButtonClicked);
            TabSelectionChangedCommand = new DelegateCommand(TabSelectionChanged);

            //  データ設定
            srcProjRootFolder = _srcProjRootFolder;
            dlgOutputProgress = _dlgOutputProgress;
            updateProjectInfo = _updateInfo;

            //  プロジェクター接続マネージャーの初期化
            ProjectorConnectionManager = new ProjectorConectionManager();
            ProjectorConnectionManager.PjSearchInfoEvent += PjSearchResult;
            ProjectorConnectionManager.PjSearchEndEvent += PjSearchEnd;
            ProjectorConnectionManager.PjSearchInitialize();

            // タブアイテム初期化
            AutoSearchProjectorTabItemViewModel = new AutoSearchProjectorTabItemViewModel(true);
            AutoSearchProjectorTabItemViewModel.ResearchProjectorEvent += ResearchProjector;
            AutoSearchProjectorTabItemViewModel.ChangeProjectorListEvent += ChangeProjectorList;
            AutoSearchProjectorTabItemViewModel.PjStatusVisibility = Visibility.Visible;

            HistorySearchProjectorTabItemViewModel = new HistorySearchProjectorTabItemViewModel(true);

            HistorySearchProjectorTabItemViewModel.ChangeProjectorListEvent += ChangeProjectorList;
            HistorySearchProjectorTabItemViewModel.PjStatusVisibility = Visibility.Visible;

            IpSearchProjectorTabItemViewModel = new IpSearchProjectorTabItemViewModel(true);
            IpSearchProjectorTabItemViewModel.IpPjSearchEvent += SearchProjectorForIp;
            IpSearchProjectorTabItemViewModel.AddProjectorIpTabEvent += AddProjectorFromIpSearch;
            IpSearchProjectorTabItemViewModel.PjStatusTextVisibility = Visibility.Visible;

            // 履歴リスト作成(接続確認用)
            var configData = AppConfigDataManager.GetInstance().configData;
            // Recent projectors from the config are reset to unselected, not selectable and
            // NotConfirmation, so the history tab shows them as unconfirmed until
            // UpdateHistoryProjectorStatus checks each one. Entries with a null or empty address
            // are left out, since that check searches by IP.
            foreach (NetworkProjectorInfo projectorInfo in configData.recentNetworkProjectorList)
            {
                projectorInfo.IsSelected = false;
                projectorInfo.IsSelectEnable = false;
                projectorInfo.UploadStatus =
                    NetworkProjectorInfo.ProjectorUploadStatus.NotConfirmation;

                if (String.IsNullOrEmpty(projectorInfo.IpAddress) == false)
                {
                    HistorySearchProjectorTabItemViewModel.HistorySearchProjector_List.Add(projectorInfo);
                }
            }
        }

        /// <summary>
        /// A running search is asked to stop and then polled every 100 ms without blocking the UI
        /// thread until SearchState leaves running. Only then is the manager uninitialized and both
        /// result lists emptied, so uninitializing never overlaps a search this method saw running.
        /// </summary>
        public async Task UnloadOutputProjectToNetworkPJDialog()
        {
            // 検索中の場合
            if (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.running)
            {
                // 検索終了
                StopPjSearch();
                //　インターバルなどあるから固まらないよう待ってる
                while (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.running)
                {
                    await Task.Delay(100);
                }
            }

            // プロジェクター接続マネージャー後処理
            ProjectorConnectionManager.PjSearchUnInitialize();

            // 検索プロジェクターリストクリア
            SearchProjectorList.Clear();

            HistorySearchProjectorTabItemViewModel.ClearHistoryProjectorList();
        }

        /// <summary>
        /// Selects the automatic tab and starts the first discovery; setting tab_LoadedIndex to 0
        /// first makes PjSearchEnd route that search's results to the automatic tab.
        /// </summary>
        public void Init()
        {
            tab_LoadedIndex = 0;
            Tab_SelectIndex = 0;
            AutoSearchTabItem_IsSelected = true;
            HistoryTabItem_IsSelected = false;
            IpSearchTabItem_IsSelected = false;

            SearchProjectorForAuto();
        }
        #endregion

        #region ProjectorSearch

        /// <summary>
        /// プロジェクター検索停止
        /// </summary>
        private void StopPjSearch()
        {
            // Only requests the stop; every caller in this class then waits on SearchState itself.
            ProjectorConnectionManager.StopPjSearch();
        }

        /// <summary>
        /// 接続プロジェクター検索(IPアドレス指定)
        /// </summary>
        private void SearchProjectorForIp(string ipAddress)
        {
            // プロジェクター検索結果用リストクリア
            SearchProjectorList.Clear();

            // プロジェクター検索(IPアドレス指定)
            ProjectorConnectionManager.StartPjManualSearch(ipAddress);

            // IPアドレス指定の検索ボタンを無効化
            IpSearchProjectorTabItemViewModel.UpdateSearchButtonState(false);
        }

        /// <summary>
        /// 接続プロジェクター検索(自動検索)
        /// </summary>
        private void SearchProjectorForAuto()
        {
            // プロジェクター検索結果用リストクリア
            SearchProjectorList.Clear();

            // プロジェクター検索開始
            ProjectorConnectionManager.StartAutoSearch();

            // 再検索ボタンを無効化
            AutoSearchProjectorTabItemViewModel.UpdateResearchButtonState(false);
        }

        /// <summary>
        /// 接続確認対象リストのプロジェクター情報を更新する
        /// </summary>
        private async void UpdateHistoryProjectorStatus()
        {
            // 更新対象のプロジェクターがない場合は終了
            if (HistorySearchProjectorTabItemViewModel.HistorySearchProjector_List.Any(projector =>
                projector.UploadStatus == NetworkProjectorInfo.ProjectorUploadStatus.NotConfirmation) == false)
            {
                // Nothing to do when every history entry already has a status other than
                // NotConfirmation, for example after an earlier visit to this tab checked them
                // all.
                return;
            }

            // The targets are copied to a separate list before looping. Each is searched by its IP
            // through SearchProjectorForIp, one after another, because the shared manager serves
            // one search at a time; that call also disables the IP tab's search button.
            List<NetworkProjectorInfo> searchTargetList = HistorySearchProjectorTabItemViewModel.HistorySearchProjector_List.Where(projector =>
                projector.UploadStatus == NetworkProjectorInfo.ProjectorUploadStatus.NotConfirmation).ToList();

            foreach (NetworkProjectorInfo targetProjector in searchTargetList)
            {
                // プロジェクター検索開始
                SearchProjectorForIp(targetProjector.IpAddress);

                // 検索終了を待つ
                while (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.running)
                {
                    // Polls every 100 ms until this target's search is no longer running.
                    await Task.Delay(100);
                }

                // タブが変更通知・接続確認ボタン押下が来た場合は終了
                if (tab_LoadedIndex != 1 || ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.cancel)
                {
                    // Ends the whole confirmation when the user has left the history tab or the
                    // search was cancelled. Remaining targets keep NotConfirmation, so the next
                    // visit to the tab checks them again.
                    return;
                }

                // 検索結果が0件の場合は「見つからない」を設定
                if (SearchProjectorList.Count == 0)
                {
                    // No answer from the address marks the entry NotFound and keeps its toggle
                    // disabled.
                    targetProjector.UploadStatus = NetworkProjectorInfo.ProjectorUploadStatus.NotFound;
                    targetProjector.IsSelectEnable = false;
                    continue;
                }

                // Only the first result is compared. A projector answering under a different name,
                // or reporting a different address than the stored one, counts as NotFound.
                NetworkProjectorInfo searchResult = SearchProjectorList[0];

                // 検索できたプロジェクターの名前とIPアドレスが登録情報と異なる場合は「見つからない」を設定
                if (searchResult.ProjectorName != targetProjector.ProjectorName ||
                    searchResult.IpAddress != targetProjector.IpAddress)
                {
                    targetProjector.UploadStatus = NetworkProjectorInfo.ProjectorUploadStatus.NotFound;
                    targetProjector.IsSelectEnable = false;
                    continue;
                }

                // サイネージ機能の場合は転送可能
                if (searchResult.IsSignageSupported && searchResult.IsSignageModeOn)
                {
                    // Uploadable needs both signage support and signage mode switched on; this is
                    // the only case that enables the entry's toggle.
                    targetProjector.UploadStatus = NetworkProjectorInfo.ProjectorUploadStatus.Uploadable;
                    targetProjector.IsSelectEnable = true;
                    continue;
                }
                // サイネージ機能でない場合は転送不可
                else
                {
                    // A matching projector without signage support, or with signage mode off, is
                    // reported as NoUploadable.
                    targetProjector.UploadStatus = NetworkProjectorInfo.ProjectorUploadStatus.NoUploadable;
                    targetProjector.IsSelectEnable = false;
                    continue;
                }
            }
        }

        /// <summary>
        /// プロジェクター再検索(自動検索)
        /// </summary>
        private void ResearchProjector(object sender, EventArgs e)
        {
            // Raised by the automatic tab's re-search button. It clears the previous results and
            // disables the button until PjSearchEnd re-enables it.
            SearchProjectorForAuto();
        }

        /// <summary>
        /// プロジェクター検索結果リスト
        /// 
        /// プロジェクター見つけたたびに来る
        /// </summary>
        /// <param name="_foundPjInfo">プロジェクター情報</param>
        private void PjSearchResult(NetworkProjectorInfo _foundPjInfo)
        {
            // Called once per found projector during a search. Replies repeating a name and
            // address already in the list are ignored, so the list holds one entry per
            // name-and-address pair.
            if (SearchProjectorList.Any(projector =>
                projector.ProjectorName == _foundPjInfo.ProjectorName && projector.IpAddress == _foundPjInfo.IpAddress) == false)
            {
                SearchProjectorList.Add(_foundPjInfo);
            }
        }

        /// <summary>
        /// プロジェクター検索終了
        /// </summary>
        private void PjSearchEnd(CEconSearchMgr._e_EconSearchRet _searchRet)
        {
            // プロジェクター検索キャンセル特有の処理
            if (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.cancel)
            {
                // プロジェクター検索結果を登録したリストをクリアする
                SearchProjectorList.Clear();

                // A cancelled search discards whatever it found and updates no tab.
                return;
            }

            // 検索が正常に終了しなかったらエラー通知
            if (_searchRet != CEconSearchMgr._e_EconSearchRet._e_EconSearchRetSuccess)
            {
                // On failure the user is warned, and the search button of the automatic or IP tab
                // is re-enabled, depending on which tab is loaded; the history tab has no button
                // to restore.
                App.ShowWarningBox("SEARCH_NETWORK_PROJECTOR_ERROR_MESSAGE", "COMMON_ERROR_CAPTION");
                if (tab_LoadedIndex == 0)
                {
                    AutoSearchProjectorTabItemViewModel.UpdateResearchButtonState(true);
                }
                else if (tab_LoadedIndex == 2)
                {
                    IpSearchProjectorTabItemViewModel.UpdateSearchButtonState(true);
                }
                return;
            }

            // Successful results go to the tab recorded in tab_LoadedIndex.
            switch (tab_LoadedIndex)
            {
                // Automatic results are passed to the automatic tab together with the current
                // upload list, and are also passed to the history tab's list.
                case 0: // プロジェクター自動検索タブ
                    AutoSearchProjectorTabItemViewModel.UpdateSearchResult(UploadProjector_List, SearchProjectorList);
                    HistorySearchProjectorTabItemViewModel.UpdateHistoryListFromAutoSearch(SearchProjectorList);
                    AutoSearchProjectorTabItemViewModel.UpdateResearchButtonState(true);
                    break;

                // The history tab reads SearchProjectorList itself in UpdateHistoryProjectorStatus
                // after polling SearchState, so nothing is pushed here.
                case 1: // プロジェクター履歴タブ
                    break;

                case 2: // IPアドレスを指定して検索タブ
                    IpSearchProjectorTabItemViewModel.UpdateSearchResult(SearchProjectorList);
                    IpSearchProjectorTabItemViewModel.UpdateSearchButtonState(true);
                    break;
            }
        }

        /// <summary>
        /// IPアドレス指定で検索成功したプロジェクター追加
        /// </summary>
        private void AddProjectorFromIpSearch(object sender, EventArgs e)
        {
            // Reads the projector the IP tab kept from its search; when it is null an error is
            // shown and nothing is added.
            NetworkProjectorInfo searchResult = IpSearchProjectorTabItemViewModel.IpSearchedProjector;

            if (searchResult == null)
            {
                App.ShowErrorBox("SEARCH_NETWORK_PROJECTOR_DIALOG_ERROR_MESSAGE", "COMMON_ERROR_CAPTION");
                return;
            }

            // リストに追加と共に検索結果のトグルスイッチをオンにする
            searchResult.IsSelected = true;
            // The entry is marked selected first, so the two tab sync calls below show it as
            // switched on.
            AddProjectorToList(searchResult);

            // 履歴リストと検索タブのリスト情報を更新する
            AutoSearchProjectorTabItemViewModel.UpdateSelectedProjectorFromAutoSearchTab(searchResult);
            HistorySearchProjectorTabItemViewModel.UpdateSelectedProjectorFromHistoryTab(searchResult);
        }

        #endregion

        #region TreeViewProjectorID
        /// <summary>
        /// プロジェクターリストのトグルスイッチオンオフでプロジェクターを追加削除する
        /// </summary>
        /// <param name="_selectedProjector"></param>
        private void ChangeProjectorList(NetworkProjectorInfo _selectedProjector)
        {
            // Handles a toggle from the automatic or history tab: switching on adds the projector,
            // switching off removes it. If the add is refused by the limit or as a duplicate, the
            // toggle is turned back off before the tabs are synced, so both tabs match the upload
            // list.
            if (_selectedProjector.IsSelected == true)
            {
                // リストに追加失敗時はトグルスイッチをオフにする
                if (AddProjectorToList(_selectedProjector) == false)
                {
                    _selectedProjector.IsSelected = false;
                }
            }
            else
            {
                DeleteProjectorFromList(_selectedProjector);
            }

            // 履歴リストと検索タブのリスト情報を更新する
            AutoSearchProjectorTabItemViewModel.UpdateSelectedProjectorFromAutoSearchTab(_selectedProjector);
            HistorySearchProjectorTabItemViewModel.UpdateSelectedProjectorFromHistoryTab(_selectedProjector);
        }

        /// <summary>
        /// プロジェクター追加
        /// </summary>
        private bool AddProjectorToList(NetworkProjectorInfo _addProjector)
        {
            // プロジェクター数が上限を超える場合は追加失敗
            if (UploadProjector_List.Count + 1 > OUTPUT_CLIENT_MAX_NUM)
            {
                // Checked before adding: with 16 entries present, 16 + 1 = 17 exceeds the limit
                // and the warning is shown; with 15 entries, the 16th is accepted.
                App.ShowWarningBox("PROJECTOR_CANNOT_ADDTOLIST_ERROR_MESSAGE", "PROJECTOR_CANNOT_ADDTOLIST_ERROR_CAPTION");
                return false;
            }

            // 追加済みのプロジェクターが登録される場合は追加失敗
            if (UploadProjector_List.Any(projector => projector.ProjectorName == _addProjector.ProjectorName && projector.IpAddress == _addProjector.IpAddress))
            {
                // A projector counts as already listed when both its name and IP address match an
                // existing entry.
                App.ShowWarningBox("SYNC_SETTING_DIALOG_REGISTER_ERROR_MESSAGE_BODY_DUPLICATION", "PROJECTOR_CANNOT_ADDTOLIST_ERROR_CAPTION");
                return false;
            }

            UploadProjector_List.Add(_addProjector);
            return true;
        }

        /// <summary>
        /// プロジェクター削除  
        /// </summary>
        private void DeleteProjectorFromList(NetworkProjectorInfo _deleteProjector)
        {
            // 削除対象のプロジェクターを特定する
            NetworkProjectorInfo findProjector = UploadProjector_List.Where(projector =>
                projector.ProjectorName == _deleteProjector.ProjectorName).FirstOrDefault();

            // The match uses the name alone, unlike the name-and-address check when adding, and
            // takes the first entry with that name; with no match the list is unchanged.
            if (findProjector == null)
            {
                return;
            }

            // The listed entry, which may be a different object from the one passed in, is
            // switched off before it is removed.
            findProjector.IsSelected = false;
            UploadProjector_List.Remove(findProjector);
        }

        #endregion TreeViewProjectorID

        #region Command

        /// <summary>
        /// 出力ボタンクリック・送る相手がいない場合は何もしない
        /// </summary>
        public async void OutputProjectButtonClicked()
        {
            // With no targets the click does nothing and the dialog stays open.
            if (UploadProjector_List == null || UploadProjector_List.Count == 0)
            {
                return;
            }

            // 検索中の場合
            if (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.running)
            {
                // 検索終了
                StopPjSearch();
                //　インターバルなどあるから固まらないよう待ってる
                while (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.running)
                {
                    // Any running search is stopped and waited out, polling every 500 ms, before
                    // files are touched or history is saved.
                    await Task.Delay(500);
                }
            }

            // 更新するプロジェクト情報があれば、プロジェクトの更新を実施する
            if (updateProjectInfo != null)
            {
                // The project under srcProjRootFolder is updated with updateProjectInfo under a
                // wait cursor. Any exception is logged, reported as a file access error, and ends
                // the click with the dialog still open; finally restores the cursor on both paths.
                try
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    ProjectDataManager.UpdateProject(srcProjRootFolder, updateProjectInfo);
                }
                // 出力先ディレクトリ・ファイルアクセスエラー
                catch (Exception e)
                {
                    App.LogException(e);
                    App.ShowErrorBox("COMMON_ERROR_MESSAGE_BODY_FILE_ACCESS", "OUTPUT_PROJECT_DIALOG_OUTPUT_ERROR_MESSAGE_CAPTION");
                    return;
                }
                finally
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }

            // プロジェクター履歴リストにある記録を更新する
            var configData = AppConfigDataManager.GetInstance();
            // Every upload target is recorded in the config's recent projector list as the latest
            // selection; the constructor builds the history tab from that list.
            foreach (NetworkProjectorInfo projectorInfo in UploadProjector_List)    // 各プロジェクター情報を最終選択状態にして履歴リストを更新する
            {
                configData.RecentProjectorListUpdate(projectorInfo, true);
                // Export runs inside the loop, so the config is written once per target.
                configData.Export();
            }

            // 進捗ダイアログがなければダイアログを閉じる
            if (dlgOutputProgress == null)
            {
                // Without a progress dialog service the dialog closes with true here, and this
                // class starts no upload.
                CloseDialog(true);
                return;
            }

            // プロジェクター認証開始
            var outputProgressDialogViewMdel = new OutputProjectProgressDialogViewModel(dlgOutputProgress.CreateDialog<NetworkProjectorAuthenticationDialog>());
            // The progress view model gets a new list made by ToList, so later edits to
            // UploadProjector_List do not change its targets. It starts the upload from
            // srcProjRootFolder before the dialog is shown.
            outputProgressDialogViewMdel.SetOutputProjectorInfo(UploadProjector_List.ToList());
            outputProgressDialogViewMdel.ControlUploadProject(srcProjRootFolder);
            // This dialog closes with whatever result the progress dialog returns.
            CloseDialog(dlgOutputProgress.ShowDialog(outputProgressDialogViewMdel));
        }

        /// <summary>
        /// キャンセルボタンクリック時処理
        /// </summary>
        public async void CancelButtonClicked()
        {
            // Teardown is awaited first, so the dialog closes with false only after any running
            // search has stopped.
            await UnloadOutputProjectToNetworkPJDialog();

            CloseDialog(false);
        }

        /// <summary>
        /// リストから削除ボタンクリック時処理
        /// </summary>
        public void DeleteButtonClicked()
        {
            // Removal from the upload list panel: the selected entry is switched off, both tabs
            // are synced to show it unselected, and then it is removed from UploadProjector_List.
            UploadProjectorList_SelectedItem.IsSelected = false;
            AutoSearchProjectorTabItemViewModel.UpdateSelectedProjectorFromAutoSearchTab(UploadProjectorList_SelectedItem);
            HistorySearchProjectorTabItemViewModel.UpdateSelectedProjectorFromHistoryTab(UploadProjectorList_SelectedItem);
            DeleteProjectorFromList(UploadProjectorList_SelectedItem);
        }

        /// <summary>
        /// タブ選択変更時処理
        /// </summary>
        private async void TabSelectionChanged()
        {
            // Runs only when the chosen tab differs from the one whose results are being routed;
            // reselecting the same tab does nothing.
            if (tab_LoadedIndex != Tab_SelectIndex)
            {

                // 検索中の場合
                if (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.running)
                {
                    // 検索終了
                    StopPjSearch();
                    //　インターバルなどあるから固まらないよう待ってる
                    while (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.running)
                    {
                        // The old tab's search is waited out before tab_LoadedIndex changes, so
                        // its end event is still handled while the old tab is loaded.
                        await Task.Delay(100);
                    }
                }

                // プロジェクター検索結果用リストクリア
                SearchProjectorList.Clear();

                // From here on, PjSearchEnd routes finished searches to the newly chosen tab. Any
                // value other than 1 also makes a running UpdateHistoryProjectorStatus stop after
                // its current search.
                tab_LoadedIndex = Tab_SelectIndex;
                // Each case sets exactly one of the three IsSelected flags to true, matching the
                // index. Switching to the automatic or IP tab only re-enables that tab's button
                // and starts no search.
                switch (tab_LoadedIndex)
                {
                    case 0: // 自動検索
                        AutoSearchTabItem_IsSelected = true;
                        HistoryTabItem_IsSelected = false;
                        IpSearchTabItem_IsSelected = false;
                        AutoSearchProjectorTabItemViewModel.UpdateResearchButtonState(true);
                        break;

                    case 1: // 履歴から選択
                        AutoSearchTabItem_IsSelected = false;
                        HistoryTabItem_IsSelected = true;
                        IpSearchTabItem_IsSelected = false;
                        // Starts confirmation of unchecked history entries without awaiting it.
                        // The method runs its searches on its own and returns when all are
                        // checked, the tab changes, or a search is cancelled.
                        UpdateHistoryProjectorStatus();
                        break;

                    case 2: // IPアドレスで指定
                        AutoSearchTabItem_IsSelected = false;
                        HistoryTabItem_IsSelected = false;
                        IpSearchTabItem_IsSelected = true;
                        IpSearchProjectorTabItemViewModel.UpdateSearchButtonState(true);
                        break;
                }
            }
        }

        #endregion Command

        public bool IsProjectorSearching()
        {
            // Returns true only while the manager's state is running; any other state counts as
            // not searching.
            if (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.running)
            {
                return true;
            }
            return false;
        }
    }
}
