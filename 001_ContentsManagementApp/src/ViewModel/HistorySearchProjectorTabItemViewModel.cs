/*
 * Keeps the list of previously used network projectors shown on a history tab, along with each
 * entry's state. Auto-search results update each entry's upload status and whether it can be
 * selected, and selection changes from elsewhere are copied onto matching entries. Deleting an
 * entry removes it from the list and from the recent projector list in AppConfigDataManager, which
 * is then exported. Entries are matched by projector name and IP address, except in
 * SearchSelectedProjector when the tab was built with false, where the name alone decides.
 */
using ContentsManagementApp.Model;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ContentsManagementApp.ViewModel
{
    public class HistorySearchProjectorTabItemViewModel : BindableBase
    {
        /// <summary>
        /// Raised by UpdateProjectorList with a new NetworkProjectorInfo constructed from the given
        /// one, so handlers do not receive the caller's instance.
        /// </summary>
        public delegate void ChangeProjectorListEventHandler(NetworkProjectorInfo selectedProjectorInfo);
        public event ChangeProjectorListEventHandler ChangeProjectorListEvent;

        //プロジェクター機種ステータスVisibilityプロパティ
        private Visibility pjStatusVisibility;
        public Visibility PjStatusVisibility
        {
            get { return pjStatusVisibility; }
            set { this.SetProperty(ref this.pjStatusVisibility, value); }
        }

        /// <summary>
        /// Set once in the constructor. True matches selections by name and IP; false matches by
        /// name only.
        /// </summary>
        private bool IsSearchUploadProjector;

        private ObservableCollection<NetworkProjectorInfo> historySearchProjector_List = new ObservableCollection<NetworkProjectorInfo>();
        public ObservableCollection<NetworkProjectorInfo> HistorySearchProjector_List
        {
            get { return this.historySearchProjector_List; }
            set { this.SetProperty(ref this.historySearchProjector_List, value); }
        }

        private NetworkProjectorInfo historySearchProjector_SelectedItem;
        public NetworkProjectorInfo HistorySearchProjector_SelectedItem
        {
            get { return this.historySearchProjector_SelectedItem; }
            set { this.SetProperty(ref this.historySearchProjector_SelectedItem, value); }
        }
        public ICommand RecentProjectDeleteCommand { get; private set; }

        public HistorySearchProjectorTabItemViewModel( bool _isSearchUploadProjector)
        {
            this.RecentProjectDeleteCommand = new DelegateCommand(RecentProjectDelete);
            PjStatusVisibility = Visibility.Visible;
            IsSearchUploadProjector = _isSearchUploadProjector;

            // 検索結果アイテムリストを初期化
            ClearHistoryProjectorList();
        }

        /// <summary>
        /// A projector that is currently selected cannot be removed: a warning is shown and nothing
        /// changes.
        /// </summary>
        private void RecentProjectDelete()
        {
            NetworkProjectorInfo _selectedProjector = HistorySearchProjector_SelectedItem;
            if (_selectedProjector.IsSelected)
            {
                App.ShowWarningBox("RECENT_PROJECTOR_DELETE_ERROR_MESSAGE", "RECENT_PROJECTOR_DELETE_ERROR_CAPTION", "");
                return;
            }

            HistorySearchProjector_List.Remove(_selectedProjector);

            // The config entry is found by name and IP rather than by reference. Only the first
            // match is removed before the whole config is written out with Export.
            AppConfigDataManager _configData = AppConfigDataManager.GetInstance();
            NetworkProjectorInfo _deleteProjector = _configData.configData.recentNetworkProjectorList
                .Where(projector => projector.ProjectorName == _selectedProjector.ProjectorName
                && projector.IpAddress == _selectedProjector.IpAddress)
                .FirstOrDefault();
            _configData.configData.recentNetworkProjectorList.Remove(_deleteProjector);
            _configData.Export();
        }

        public void ClearHistoryProjectorList()
        {
            this.HistorySearchProjector_List.Clear();
        }
        
        public void UpdateProjectorList(NetworkProjectorInfo _selectedProjectorInfo)
        {
            ChangeProjectorListEvent?.Invoke(new NetworkProjectorInfo(_selectedProjectorInfo));
        }

        /// <summary>
        /// Every entry matching the given projector takes its IsSelected value. With name-only
        /// matching this can update several entries that share a name.
        /// </summary>
        public void UpdateSelectedProjectorFromHistoryTab(NetworkProjectorInfo _updateProjector)
        {
            var _searchResult = this.SearchSelectedProjector(_updateProjector);
            // No matching entry means nothing to update.
            if (_searchResult == null || _searchResult.Count() == 0)
            {
                return;
            }

            foreach(var _projector in _searchResult)
            {
                if (_projector.IsSelected != _updateProjector.IsSelected)
                {
                    //「通信中です」のトーストは出さない
                    _projector.IsSelected = _updateProjector.IsSelected;
                    continue;
                }
            }
        }

        public void UpdateHistoryListFromAutoSearch(List<NetworkProjectorInfo> _searchProjectorList)
        {
            // With an empty search result, every history entry is marked NotConfirmation and made
            // unselectable.
            if (_searchProjectorList.Count == 0)
            {
                foreach (NetworkProjectorInfo _projector in this.HistorySearchProjector_List)
                {
                    _projector.UploadStatus = NetworkProjectorInfo.ProjectorUploadStatus.NotConfirmation;
                    _projector.IsSelectEnable = false;
                }
                return;
            }

            // History entries absent from a non-empty result keep their previous status and
            // selectability. Results that are not in the history are skipped.
            foreach (NetworkProjectorInfo _searchProjector in _searchProjectorList)
            {
                NetworkProjectorInfo _projector = this.HistorySearchProjector_List
                    .Where(projector => projector.ProjectorName == _searchProjector.ProjectorName && projector.IpAddress == _searchProjector.IpAddress)
                    .FirstOrDefault();

                if (_projector == null)
                {
                    continue;
                }

                // A found projector that lacks signage support or has signage mode off becomes
                // NoUploadable and unselectable. Only one with both becomes Uploadable and
                // selectable.
                if (!_searchProjector.IsSignageSupported || !_searchProjector.IsSignageModeOn)
                {
                    _projector.UploadStatus = NetworkProjectorInfo.ProjectorUploadStatus.NoUploadable;
                    _projector.IsSelectEnable = false;
                    continue;
                }

                _projector.UploadStatus = NetworkProjectorInfo.ProjectorUploadStatus.Uploadable;
                _projector.IsSelectEnable = true;
            }
        }

        /// <summary>
        /// Returns a new list of matching entries, possibly empty. The flag from the constructor
        /// picks the match rule.
        /// </summary>
        private List<NetworkProjectorInfo> SearchSelectedProjector(NetworkProjectorInfo _selectedProjector)
        {
            if (IsSearchUploadProjector)
            {
                return HistorySearchProjector_List
                .Where(projector => projector.ProjectorName == _selectedProjector.ProjectorName && projector.IpAddress == _selectedProjector.IpAddress)
                .ToList();
            }
            return HistorySearchProjector_List
                .Where(projector => projector.ProjectorName == _selectedProjector.ProjectorName)
                .ToList();
        }
    }
}
