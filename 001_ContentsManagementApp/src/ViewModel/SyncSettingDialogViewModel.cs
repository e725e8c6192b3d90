/*
 * Lets the user build the list of projector names, at most 16, that take part in sync, starting
 * from the names passed in and filling in IP addresses from the recent-projector history. Four
 * tabs add or remove entries: auto search, history, IP search and typed name. Each one routes its
 * change through ChangeProjectorList or AddProjectorToList, then refreshes the auto and history
 * tabs so their selection marks match. A ProjectorConectionManager search pushes each hit to
 * PjSearchResult, which collects it in SearchProjectorList, and then calls PjSearchEnd, which
 * hands the results to whichever tab tab_LoadedIndex names. Any running search is stopped and
 * polled until it leaves the running state before a tab switch, Entry or unload. Entry then writes
 * ResultList and the recent list to the config, and Init must be called after construction to
 * start the first auto search.
 */
using ContentsManagementApp.Model;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace ContentsManagementApp.ViewModel
{
    public class SyncSettingDialogViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Cap on SyncProjectorInfo_List, checked only when adding; with 16 entries present, adding
        /// a 17th gives 16 + 1 &gt; 16 and is refused. The constructor does not apply it to the
        /// incoming names, and it also sets ResultList's initial capacity.
        /// </summary>
        private const int SYNC_CLIENT_MAX_NUM = 16;
        /// <summary>
        /// Index of the tab whose search results PjSearchEnd should deliver to. It stays -1 until
        /// Init, so an end notification before then falls to the default case. TabSelectionChanged
        /// compares it with Tab_SelectIndex to ignore repeated notices for the same tab.
        /// </summary>
        private int tab_LoadedIndex = -1;
        /// <summary>
        /// Bound tab index: 0 auto search, 1 history, 2 IP search, 3 name input, matching the
        /// switch in TabSelectionChanged.
        /// </summary>
        private int tab_SelectIndex;
        /// <summary>
        /// After Init or a tab switch, exactly one of these four flags is true, mirroring
        /// tab_LoadedIndex.
        /// </summary>
        private bool autoSearchTabItem_IsSelected = false;
        private bool historyTabItem_IsSelected = false;
        private bool ipSearchTabItem_IsSelected = false;
        private bool inputProjectorNameTabItem_IsSelected = false;
        /// <summary>
        /// Registered sync projectors in display order; AddProjectorToList keeps names unique
        /// (exact, untrimmed comparison), and Entry turns this list into ResultList.
        /// </summary>
        private ObservableCollection<NetworkProjectorInfo> syncProjectorInfo_List = new ObservableCollection<NetworkProjectorInfo>();
        private NetworkProjectorInfo syncProjectorInfoList_SelectedItem = null;

        /// <summary>
        /// Hits from the current search run, deduplicated by name plus IP; cleared when a search
        /// starts, on a tab switch and on unload.
        /// </summary>
        private List<NetworkProjectorInfo> SearchProjectorList = new List<NetworkProjectorInfo>();
        /// <summary>
        /// Created once in the constructor; its search events drive PjSearchResult and PjSearchEnd.
        /// </summary>
        private ProjectorConectionManager ProjectorConnectionManager = null;

        public ICommand EntryButtonClickCommand { get; private set; }
        public ICommand CancelButtonClickCommand { get; private set; }
        public ICommand TabSelectionChangedCommand { get; private set; }

        /// <summary>
        /// Each tab view model is created and wired to this class's handlers in the constructor;
        /// the auto and history tabs must be refreshed after every list change so their check marks
        /// stay in step.
        /// </summary>
        public AutoSearchProjectorTabItemViewModel AutoSearchProjectorTabItemViewModel { get; private set; }
        public HistorySearchProjectorTabItemViewModel HistorySearchProjectorTabItemViewModel { get; private set; }
        public IpSearchProjectorTabItemViewModel IpSearchProjectorTabItemViewModel { get; private set; }
        public InputSyncProjectorNameTabItemViewModel InputSyncProjectorNameTabItemViewModel { get; private set; }

        public int Tab_SelectIndex
        {
            get { return tab_SelectIndex; }
            set { SetProperty(ref tab_SelectIndex, value); }
        }

        public bool AutoSearchTabItem_IsSelected
        {
            get { return autoSearchTabItem_IsSelected; }
            set { SetProperty(ref autoSearchTabItem_IsSelected, value); }
        }

        public bool HistoryTabItem_IsSelected
        {
            get { return historyTabItem_IsSelected; }
            set { SetProperty(ref historyTabItem_IsSelected, value); }
        }

        public bool IpSearchTabItem_IsSelected
        {
            get { return ipSearchTabItem_IsSelected; }
            set { SetProperty(ref ipSearchTabItem_IsSelected, value); }
        }

        public bool InputProjectorNameTabItem_IsSelected
        {
            get { return inputProjectorNameTabItem_IsSelected; }
            set { SetProperty(ref inputProjectorNameTabItem_IsSelected, value); }
        }

        public ObservableCollection<NetworkProjectorInfo> SyncProjectorInfo_List
        {
            get { return syncProjectorInfo_List; }
            set { SetProperty(ref syncProjectorInfo_List, value); }
        }

        public NetworkProjectorInfo SyncProjectorInfoList_SelectedItem
        {
            get { return syncProjectorInfoList_SelectedItem; }
            set { SetProperty(ref syncProjectorInfoList_SelectedItem, value); }
        }

        /// <summary>
        /// Null until Entry runs; then holds the trimmed names of SyncProjectorInfo_List in list
        /// order.
        /// </summary>
        public List<string> ResultList { get; private set; }

        /// <summary>
        /// The handlers are subscribed before PjSearchInitialize so that no search event is missed.
        /// No search starts here; Init starts the first one.
        /// </summary>
        public SyncSettingDialogViewModel(List<string> _groupList)
        {
            ProjectorConnectionManager = new ProjectorConectionManager();
            ProjectorConnectionManager.PjSearchInfoEvent += PjSearchResult;
            ProjectorConnectionManager.PjSearchEndEvent += PjSearchEnd;

            ProjectorConnectionManager.PjSearchInitialize();

            AutoSearchProjectorTabItemViewModel = new AutoSearchProjectorTabItemViewModel(false);
            AutoSearchProjectorTabItemViewModel.ChangeProjectorListEvent += UpdateProjectorListFromAutoSearchTab;
            AutoSearchProjectorTabItemViewModel.ResearchProjectorEvent += ResearchProjector;
            AutoSearchProjectorTabItemViewModel.PjStatusVisibility = Visibility.Collapsed;
            
            HistorySearchProjectorTabItemViewModel = new HistorySearchProjectorTabItemViewModel(false);
            HistorySearchProjectorTabItemViewModel.ChangeProjectorListEvent += UpdateProjectorListFromHistoryTab;
            HistorySearchProjectorTabItemViewModel.PjStatusVisibility = Visibility.Collapsed;
            
            IpSearchProjectorTabItemViewModel = new IpSearchProjectorTabItemViewModel(false);
            IpSearchProjectorTabItemViewModel.IpPjSearchEvent += SearchProjectorForIp;
            IpSearchProjectorTabItemViewModel.AddProjectorIpTabEvent += AddProjectorFromIpSearchTab;
            IpSearchProjectorTabItemViewModel.PjStatusTextVisibility = Visibility.Collapsed;
            
            InputSyncProjectorNameTabItemViewModel = new InputSyncProjectorNameTabItemViewModel();
            InputSyncProjectorNameTabItemViewModel.AddProjectorEvent += AddProjectorFromProjectorNameTab;

            EntryButtonClickCommand = new DelegateCommand(EntryButtonClicked);
            CancelButtonClickCommand = new DelegateCommand(CanceledButtonClicked);
            TabSelectionChangedCommand = new DelegateCommand(TabSelectionChanged);

            // The recent entries are the same objects that go into the history tab, so the
            // IsSelected and IsSelectEnable values set below show up there.
            var _recentProjectorList = AppConfigDataManager.GetInstance().configData.recentNetworkProjectorList;
            SyncProjectorInfo_List.Clear();
            foreach (var _registerProjectorName in _groupList)
            {
                var _syncProjectorInfo = new NetworkProjectorInfo(_registerProjectorName, "");
                var _sameProjectorInfo = _recentProjectorList.Where(projector => projector.ProjectorName == _registerProjectorName && !string.IsNullOrEmpty(projector.IpAddress))
                    .FirstOrDefault();
                if (_sameProjectorInfo != null)
                {
                    _syncProjectorInfo.IpAddress = _sameProjectorInfo.IpAddress;
                }
                SyncProjectorInfo_List.Add(_syncProjectorInfo);
            }
            // Every recent entry becomes selectable, and its IsSelected is reset to whether its
            // name is in the sync list, so checks left over from an earlier dialog are cleared.
            foreach (var _networkProjector in _recentProjectorList)
            {
                _networkProjector.IsSelectEnable = true;
                if (SyncProjectorInfo_List.Any(projector => projector.ProjectorName == _networkProjector.ProjectorName))
                {
                    _networkProjector.IsSelected = true;
                }
                else
                {
                    _networkProjector.IsSelected = false;
                }
            }
            HistorySearchProjectorTabItemViewModel.HistorySearchProjector_List.AddRange(_recentProjectorList);
        }

        /// <summary>
        /// Polls every 100 ms with no timeout until the search leaves the running state, and only
        /// then uninitializes the manager. Without the wait, the manager would be torn down while a
        /// search could still report.
        /// </summary>
        public async Task UnloadSyncSettingDialog()
        {
            if (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.running)
            {
                StopPjSearch();
                while (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.running)
                {
                    await Task.Delay(100);
                }
            }
            ProjectorConnectionManager.PjSearchUnInitialize();
            SearchProjectorList.Clear();
            HistorySearchProjectorTabItemViewModel.ClearHistoryProjectorList();
        }

        /// <summary>
        /// Tab 0 is marked loaded before the search starts, so PjSearchEnd sends this first auto
        /// search's results to the auto tab.
        /// </summary>
        public void Init()
        {
            tab_LoadedIndex = 0;
            Tab_SelectIndex = 0;
            AutoSearchTabItem_IsSelected = true;
            HistoryTabItem_IsSelected = false;
            IpSearchTabItem_IsSelected = false;
            InputProjectorNameTabItem_IsSelected = false;

            SearchProjectorForAuto();
        }

        private void StopPjSearch()
        {
            ProjectorConnectionManager.StopPjSearch();
        }

        /// <summary>
        /// The search button stays disabled until PjSearchEnd re-enables it, on success or on
        /// failure.
        /// </summary>
        private void SearchProjectorForIp(string ipAddress)
        {
            SearchProjectorList.Clear();
            ProjectorConnectionManager.StartPjManualSearch(ipAddress);
            IpSearchProjectorTabItemViewModel.UpdateSearchButtonState(false);
        }

        /// <summary>
        /// Clears the previous run's hits first, so the end handler sees only this run's results;
        /// the research button stays off until PjSearchEnd.
        /// </summary>
        private void SearchProjectorForAuto()
        {
            SearchProjectorList.Clear();
            ProjectorConnectionManager.StartAutoSearch();
            AutoSearchProjectorTabItemViewModel.UpdateResearchButtonState(false);
        }

        private void ResearchProjector(object sender, EventArgs e)
        {
            SearchProjectorForAuto();
        }

        /// <summary>
        /// Hits are deduplicated by name and IP together, so one name found at two addresses is
        /// kept twice; every hit is made selectable first.
        /// </summary>
        private void PjSearchResult(NetworkProjectorInfo _foundPjInfo)
        {
            _foundPjInfo.IsSelectEnable = true;
            if (!SearchProjectorList.Any(projector => projector.ProjectorName == _foundPjInfo.ProjectorName && projector.IpAddress == _foundPjInfo.IpAddress))
            {
                SearchProjectorList.Add(_foundPjInfo);
            }
        }

        /// <summary>
        /// In the cancel state nothing is updated, not even the buttons; TabSelectionChanged
        /// re-enables them itself after stopping a search. On a failed search a warning is shown
        /// and only the button of tab 0 or tab 2 is re-enabled. On success, tabs 1 and 3 ignore the
        /// result.
        /// </summary>
        private void PjSearchEnd(CEconSearchMgr._e_EconSearchRet _searchRet)
        {
            if (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.cancel)
            {
                return;
            }
            if (_searchRet != CEconSearchMgr._e_EconSearchRet._e_EconSearchRetSuccess)
            {
                App.ShowWarningBox("SEARCH_NETWORK_PROJECTOR_ERROR_MESSAGE", "SEARCH_PROJECTOR_ERROR_DIALOG_CAPTION");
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

            switch (tab_LoadedIndex)
            {
                case 0:
                    // The auto tab receives both the current sync list and the hits, then sync
                    // entries that lack an IP may take one from the hits.
                    AutoSearchProjectorTabItemViewModel.UpdateSearchResult(SyncProjectorInfo_List, SearchProjectorList);
                    if (SearchProjectorList.Count > 0)
                    {
                        UpdateSyncProjectorListData();
                    }
                    AutoSearchProjectorTabItemViewModel.UpdateResearchButtonState(true);
                    break;

                case 1:
                    break;

                case 2:
                    IpSearchProjectorTabItemViewModel.UpdateSearchResult(SearchProjectorList);
                    IpSearchProjectorTabItemViewModel.UpdateSearchButtonState(true);
                    break;

                case 3:
                    break;

                default:
                    break;

            }
        }

        private void UpdateSyncProjectorListData()
        {
            var _syncProjectList = SyncProjectorInfo_List.Where(projector => string.IsNullOrEmpty(projector.IpAddress)).ToList();
            if (_syncProjectList != null)
            {
                foreach (var _syncProjector in _syncProjectList)
                {
                    if (!HistorySearchProjectorTabItemViewModel.HistorySearchProjector_List.Any(projector => projector.ProjectorName == _syncProjector.ProjectorName))
                    {
                        var _sameNameProjector = SearchProjectorList.Where(projector => projector.ProjectorName == _syncProjector.ProjectorName).FirstOrDefault();
                        if (_sameNameProjector != null)
                        {
                            _syncProjector.IpAddress = _sameNameProjector.IpAddress;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The tab has already toggled IsSelected before this event; ChangeProjectorList may set it
        /// back to false when the add is refused. Both tabs are refreshed afterwards so they show
        /// the final state.
        /// </summary>
        private void UpdateProjectorListFromAutoSearchTab(NetworkProjectorInfo _selectedProjector)
        {
            ChangeProjectorList(_selectedProjector);
            AutoSearchProjectorTabItemViewModel.UpdateSelectedProjectorFromAutoSearchTab(_selectedProjector);
            HistorySearchProjectorTabItemViewModel.UpdateSelectedProjectorFromHistoryTab(_selectedProjector);
        }

        private void UpdateProjectorListFromHistoryTab(NetworkProjectorInfo _selectedProjector)
        {
            ChangeProjectorList(_selectedProjector);
            AutoSearchProjectorTabItemViewModel.UpdateSelectedProjectorFromAutoSearchTab(_selectedProjector);
            HistorySearchProjectorTabItemViewModel.UpdateSelectedProjectorFromHistoryTab(_selectedProjector);
        }

        /// <summary>
        /// Uses the projector kept by the IP tab from its last search; without one, an error is
        /// shown and nothing changes. The result of AddProjectorToList is not checked, and both
        /// tabs are refreshed either way.
        /// </summary>
        private void AddProjectorFromIpSearchTab(object sender, EventArgs e)
        {
            var _addProjector = IpSearchProjectorTabItemViewModel.IpSearchedProjector;
            if (_addProjector == null)
            {
                App.ShowErrorBox("SEARCH_NETWORK_PROJECTOR_DIALOG_ERROR_MESSAGE", "COMMON_ERROR_CAPTION");
                return;
            }
            _addProjector.IsSelected = true;
            AddProjectorToList(_addProjector);
            HistorySearchProjectorTabItemViewModel.UpdateSelectedProjectorFromHistoryTab(_addProjector);
            AutoSearchProjectorTabItemViewModel.UpdateSelectedProjectorFromAutoSearchTab(_addProjector);
        }

        /// <summary>
        /// The typed name gets an empty IP. At Entry it is saved to the recent list as is, unless a
        /// searched or history projector has the same name, in which case those entries are saved
        /// instead.
        /// </summary>
        private void AddProjectorFromProjectorNameTab(string _projectorName)
        {
            var _addProjector = new NetworkProjectorInfo(_projectorName, "");
            _addProjector.IsSelected = true;
            AddProjectorToList(_addProjector);
            HistorySearchProjectorTabItemViewModel.UpdateSelectedProjectorFromHistoryTab(_addProjector);
            AutoSearchProjectorTabItemViewModel.UpdateSelectedProjectorFromAutoSearchTab(_addProjector);
        }

        /// <summary>
        /// The capacity check comes before the duplicate check, so with 16 entries a duplicate name
        /// gets the capacity warning. Returns false after showing a warning, and callers use that
        /// to undo a selection.
        /// </summary>
        private bool AddProjectorToList(NetworkProjectorInfo _addProjector)
        {
            if ((SyncProjectorInfo_List.Count + 1) > SYNC_CLIENT_MAX_NUM)
            {
                App.ShowWarningBox("PROJECTOR_CANNOT_ADDTOLIST_ERROR_MESSAGE", "PROJECTOR_CANNOT_ADDTOLIST_ERROR_CAPTION");
                return false;
            }
            if (SyncProjectorInfo_List.Any(projector => projector.ProjectorName == _addProjector.ProjectorName))
            {
                App.ShowWarningBox("SYNC_SETTING_DIALOG_REGISTER_ERROR_MESSAGE_BODY_DUPLICATION", "SYNC_SETTING_DIALOG_REGISTER_ERROR_MESSAGE_CAPTION");
                return false;
            }
            SyncProjectorInfo_List.Add(_addProjector);
            return true;
        }

        /// <summary>
        /// Matches by name, not by object, so the entry in the list may be a different instance
        /// from the argument. That entry is unchecked and removed, and an unknown name does
        /// nothing.
        /// </summary>
        private void DeleteProjectorFromList(NetworkProjectorInfo _deleteProjector)
        {
            var _deletedProjector = SyncProjectorInfo_List.Where(projector => projector.ProjectorName == _deleteProjector.ProjectorName).FirstOrDefault();
            if (_deletedProjector == null)
            {
                return;
            }
            _deletedProjector.IsSelected = false;
            SyncProjectorInfo_List.Remove(_deletedProjector);
        }

        /// <summary>
        /// Reads the selection state the tab has just set: selected means add, cleared means
        /// remove. When the add is refused, the flag is set back to false so the tab check does not
        /// suggest membership.
        /// </summary>
        private void ChangeProjectorList(NetworkProjectorInfo _selectedProjector)
        {
            if (_selectedProjector.IsSelected)
            {
                if (!AddProjectorToList(_selectedProjector))
                {
                    _selectedProjector.IsSelected = false;
                    return;
                }
            }
            else
            {
                DeleteProjectorFromList(_selectedProjector);
            }
        }

        /// <summary>
        /// Search is stopped and awaited before the result list is built, so the search threads
        /// cannot add to SearchProjectorList while the recent list is gathered. This waits with no
        /// timeout, so it only ends once the state leaves running.
        /// </summary>
        private async void EntryButtonClicked()
        {
            if (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.running)
            {
                StopPjSearch();
                while (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.running)
                {
                    await Task.Delay(500);
                }
            }

            ResultList = new List<string>(SYNC_CLIENT_MAX_NUM);
            var _outputRecentProjectorList = new List<NetworkProjectorInfo>();
            foreach (var _syncProjector in SyncProjectorInfo_List)
            {
                var _syncProjectorName = _syncProjector.ProjectorName.Trim();
                ResultList.Add(_syncProjectorName);

                if (!string.IsNullOrEmpty(_syncProjector.IpAddress))
                {
                    AddOutputRecentProjector(_outputRecentProjectorList, _syncProjector);
                }
                else
                {
                    if (!CheckExistSameNameProjector(_syncProjector))
                    {
                        _outputRecentProjectorList.Add(_syncProjector);
                        continue;
                    }
                }
                // The lookups here use the trimmed name, while CheckExistSameNameProjector
                // compares the untrimmed one.
                AddSameNameProjectorToRecentList(_outputRecentProjectorList, _syncProjectorName);
            }

            // Each collected entry goes to the config's recent list, and the config is exported
            // once before the dialog closes with true; this path does not call
            // UnloadSyncSettingDialog.
            var _configDataManager = AppConfigDataManager.GetInstance();
            foreach (var _projector in _outputRecentProjectorList)
            {
                _configDataManager.RecentProjectorListUpdate(_projector, false);
            }

            _configDataManager.Export();

            CloseDialog(true);
        }

        /// <summary>
        /// Skips the entry when one with the same name and IP is already in the output list.
        /// </summary>
        private void AddOutputRecentProjector(List<NetworkProjectorInfo> _outputRecentProjectorList, NetworkProjectorInfo _syncProjector)
        {
            if (!_outputRecentProjectorList.Any(projector => projector.ProjectorName == _syncProjector.ProjectorName && projector.IpAddress == _syncProjector.IpAddress))
            {
                _outputRecentProjectorList.Add(_syncProjector);
            }
        }

        /// <summary>
        /// Applies the same name-plus-IP deduplication to each item of a found list, keeping the
        /// first occurrence.
        /// </summary>
        private void AddOutputRecentProjectorList(List<NetworkProjectorInfo> _outputRecentProjectorList, List<NetworkProjectorInfo> _sameNameProjectorList)
        {
            foreach (var _sameNameProjector in _sameNameProjectorList)
            {
                if (!_outputRecentProjectorList.Any(projector => projector.ProjectorName == _sameNameProjector.ProjectorName && projector.IpAddress == _sameNameProjector.IpAddress))
                {
                    _outputRecentProjectorList.Add(_sameNameProjector);
                }
            }
        }

        /// <summary>
        /// Sources are read in the order auto results, then history, then the IP tab's projector,
        /// so an entry seen in an earlier source wins over an equal one seen later.
        /// </summary>
        private void AddSameNameProjectorToRecentList(List<NetworkProjectorInfo> _outputRecentProjectorList, string _syncProjectorName)
        {
            var _sameNameAutoSearchProjectorList = AutoSearchProjectorTabItemViewModel.AutoSearchProjector_List.Where(projector => projector.ProjectorName == _syncProjectorName).ToList();
            if (_sameNameAutoSearchProjectorList != null && _sameNameAutoSearchProjectorList.Count > 0)
            {
                AddOutputRecentProjectorList(_outputRecentProjectorList, _sameNameAutoSearchProjectorList);
            }

            var _sameNameHistorySearchProjectorList = HistorySearchProjectorTabItemViewModel.HistorySearchProjector_List.Where(projector => projector.ProjectorName == _syncProjectorName).ToList();
            if (_sameNameHistorySearchProjectorList != null && _sameNameHistorySearchProjectorList.Count > 0)
            {
                AddOutputRecentProjectorList(_outputRecentProjectorList, _sameNameHistorySearchProjectorList);
            }

            var _sameNameIpSearchProjector = IpSearchProjectorTabItemViewModel.IpSearchedProjector;
            if (_sameNameIpSearchProjector != null && _sameNameIpSearchProjector.ProjectorName == _syncProjectorName &&
                !_outputRecentProjectorList.Any(projector => projector.ProjectorName == _sameNameIpSearchProjector.ProjectorName && projector.IpAddress == _sameNameIpSearchProjector.IpAddress))
            {
                _outputRecentProjectorList.Add(_sameNameIpSearchProjector);
            }
        }

        /// <summary>
        /// Returns true as soon as any source has the name, checking the auto results, then the IP
        /// tab's projector, then history; null lists or a null projector count as no match.
        /// </summary>
        private bool CheckExistSameNameProjector(NetworkProjectorInfo _checkProjector)
        {
            var _autoSearchProjectorList = AutoSearchProjectorTabItemViewModel.AutoSearchProjector_List;
            if (_autoSearchProjectorList != null && _autoSearchProjectorList.Any(projector => projector.ProjectorName == _checkProjector.ProjectorName))
            {
                return true;
            }

            var _ipSearchProjector = IpSearchProjectorTabItemViewModel.IpSearchedProjector;
            if (_ipSearchProjector != null && _ipSearchProjector.ProjectorName == _checkProjector.ProjectorName)
            {
                return true;
            }

            var _historySearchProjectorList = HistorySearchProjectorTabItemViewModel.HistorySearchProjector_List;
            if (_historySearchProjectorList != null && _historySearchProjectorList.Any(projector => projector.ProjectorName == _checkProjector.ProjectorName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The search is stopped and the manager released before the dialog closes with false; the
        /// config is not written and ResultList is left as it was.
        /// </summary>
        private async void CanceledButtonClicked()
        {
            await UnloadSyncSettingDialog();
            CloseDialog(false);
        }

        /// <summary>
        /// SyncProjectorInfoList_SelectedItem is used without a null check, so an item must be
        /// selected. It is unchecked before the tabs refresh so that they show it as unselected,
        /// and only then removed.
        /// </summary>
        public void DeleteButtonClicked()
        {
            SyncProjectorInfoList_SelectedItem.IsSelected = false;
            AutoSearchProjectorTabItemViewModel.UpdateSelectedProjectorFromAutoSearchTab(SyncProjectorInfoList_SelectedItem);
            HistorySearchProjectorTabItemViewModel.UpdateSelectedProjectorFromHistoryTab(SyncProjectorInfoList_SelectedItem);
            DeleteProjectorFromList(SyncProjectorInfoList_SelectedItem);
        }

        /// <summary>
        /// Runs only when the bound index differs from the loaded one. A running search is stopped
        /// and polled every 100 ms before the old results are cleared, so late hits from the old
        /// search do not mix into the new tab.
        /// </summary>
        private async void TabSelectionChanged()
        {
            if (tab_LoadedIndex != Tab_SelectIndex)
            {
                if (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.running)
                {
                    StopPjSearch();
                    while (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.running)
                    {
                        await Task.Delay(100);
                    }
                }
                SearchProjectorList.Clear();
                // Set only after the wait, so an end notification delivered while stopping is
                // still judged against the previous tab.
                tab_LoadedIndex = Tab_SelectIndex;
                switch (tab_LoadedIndex)
                {
                    case 0: //自動検索
                        AutoSearchTabItem_IsSelected = true;
                        HistoryTabItem_IsSelected = false;
                        IpSearchTabItem_IsSelected = false;
                        InputProjectorNameTabItem_IsSelected = false;
                        // Switching to auto search does not start a new search; it re-enables the
                        // research button, because PjSearchEnd does nothing when the stopped
                        // search ends in the cancel state.
                        AutoSearchProjectorTabItemViewModel.UpdateResearchButtonState(true);
                        break;

                    case 1: //履歴から選択
                        AutoSearchTabItem_IsSelected = false;
                        HistoryTabItem_IsSelected = true;
                        IpSearchTabItem_IsSelected = false;
                        InputProjectorNameTabItem_IsSelected = false;
                        break;

                    case 2: //IPアドレスによる検索
                        AutoSearchTabItem_IsSelected = false;
                        HistoryTabItem_IsSelected = false;
                        IpSearchTabItem_IsSelected = true;
                        InputProjectorNameTabItem_IsSelected = false;
                        IpSearchProjectorTabItemViewModel.UpdateSearchButtonState(true);
                        break;

                    case 3: //投映機名称から直接入力
                        AutoSearchTabItem_IsSelected = false;
                        HistoryTabItem_IsSelected = false;
                        IpSearchTabItem_IsSelected = false;
                        InputProjectorNameTabItem_IsSelected = true;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// True only in the running state; any other state, including cancel, counts as not
        /// searching.
        /// </summary>
        public bool IsProjectorSearching() 
        {
            if (ProjectorConnectionManager.SearchState == ProjectorConectionManager.SearchProjectorState.running)
            {
                return true;
            }
            return false;
        }

    }
}
