/*
 * View model for a tab that lists projectors found by a network search. The re-search button
 * clears the list and raises ResearchProjectorEvent; the host does the searching and passes the
 * hits, together with the already registered projectors, back through UpdateSearchResult. In
 * upload mode, chosen in the constructor, a hit can be selected only if it supports signage with
 * signage mode on, and it is preselected when a registered projector has the same name and IP
 * address; in sync mode every hit can be selected and a name match is enough. Selection changes
 * made in the registration tab come back through UpdateSelectedProjectorFromAutoSearchTab, matched
 * by the same rule. A small dialog view model also loads its title from a localized resource.
 */
using ContentsManagementApp.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;

namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// プロジェクタ自動検索タブ用ViewModel
    /// </summary>
    public class AutoSearchProjectorTabItemViewModel : BindableBase
    {
        /// <summary>
        /// Handlers receive the single projector whose selection changed; the event is raised only
        /// through UpdateProjectorList.
        /// </summary>
        public delegate void ChangeProjectorListEventHandler(NetworkProjectorInfo selectedProjectorInfo);

        #region Event
        public event EventHandler ResearchProjectorEvent;
        public event ChangeProjectorListEventHandler ChangeProjectorListEvent;
        #endregion

        #region Command
        public ICommand ResearchButtonCommand { get; private set; }
        #endregion

        #region プロパティ

        private Visibility pjStatusVisibility;
        public Visibility PjStatusVisibility
        {
            get { return this.pjStatusVisibility; }
            set { SetProperty(ref this.pjStatusVisibility, value); }
        }

        private ObservableCollection<NetworkProjectorInfo> autoSearchProjector_List = new ObservableCollection<NetworkProjectorInfo>();
        public ObservableCollection<NetworkProjectorInfo> AutoSearchProjector_List
        {
            get { return this.autoSearchProjector_List; }
            set { SetProperty(ref this.autoSearchProjector_List, value); }
        }

        private NetworkProjectorInfo autoSearchprojector_SelectedItem;
        public NetworkProjectorInfo AutoSearchProjector_SelectedItem
        {
            get { return this.autoSearchprojector_SelectedItem; }
            set { SetProperty(ref this.autoSearchprojector_SelectedItem, value); }
        }

        private bool isEnableResearchButton;
        public bool IsEnableResearchButton
        {
            get { return isEnableResearchButton; }
            set { SetProperty(ref this.isEnableResearchButton, value); }
        }

        /// <summary>ｱｯﾌﾟﾛｰﾄﾞ先のﾌﾟﾛｼﾞｪｸﾀ検索かどうか</summary>
        private bool IsSearchUploadProjector;
        #endregion


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AutoSearchProjectorTabItemViewModel(bool _isSearchUploadProjector)
        {
            this.PjStatusVisibility = Visibility.Visible;
            // Fixes the mode for this instance's lifetime; it decides both the selectability rule
            // and whether matching uses the IP address as well as the name.
            this.IsSearchUploadProjector = _isSearchUploadProjector;
            // ﾌﾟﾛｼﾞｪｸﾀﾘｽﾄ初期化
            this.AutoSearchProjector_List.Clear();

            // Command登録
            this.ResearchButtonCommand = new DelegateCommand(this.ResearchButtonClicked);
        }

        /// <summary>
        /// Changes the property only on an actual difference, so bound controls receive a
        /// notification only when the enabled state flips.
        /// </summary>
        public void UpdateResearchButtonState(bool _isEnable)
        {
            if (this.IsEnableResearchButton != _isEnable)
            {
                this.IsEnableResearchButton = _isEnable;
            }
        }

        /// <summary>
        /// 検索処理成功時の処理
        /// </summary>
        public void UpdateSearchResult(ObservableCollection<NetworkProjectorInfo> _projectorList, List<NetworkProjectorInfo> _searchProjectorList)
        {
            // With no hits an error box is shown and nothing is appended, so after a re-search the
            // list stays empty.
            if (_searchProjectorList.Count == 0)
            {
                App.ShowErrorBox("SEARCH_NETWORK_PROJECTOR_DIALOG_ERROR_MESSAGE", "COMMON_ERROR_CAPTION", string.Empty);
                return;
            }

            foreach (var searchProjector in _searchProjectorList)
            {
                // ｱｯﾌﾟﾛｰﾄﾞ先のﾌﾟﾛｼﾞｪｸﾀ検索の時
                if (IsSearchUploadProjector)
                {
                    // ｱｯﾌﾟﾛｰﾄﾞ不可
                    if ((!searchProjector.IsSignageSupported) || (!searchProjector.IsSignageModeOn))
                    {
                        // Hits that cannot receive uploads are shown with NoUploadable status and
                        // cannot be selected.
                        searchProjector.UploadStatus = NetworkProjectorInfo.ProjectorUploadStatus.NoUploadable;
                        searchProjector.IsSelectEnable = false;
                    }
                    // ｱｯﾌﾟﾛｰﾄﾞ可
                    else
                    {
                        searchProjector.UploadStatus = NetworkProjectorInfo.ProjectorUploadStatus.Uploadable;
                        searchProjector.IsSelectEnable = true;
                    }

                    // IPアドレスとプロジェクタ名が異なる場合も同期対象に表示されているとアップロードに失敗するので、一致するプロジェクタのみ選択状態にする
                    ChangeUploadProjectorSelect(_projectorList, searchProjector);
                }
                // 同期対象の時
                else
                {
                    // In sync mode every hit can be selected, whatever its signage flags say.
                    searchProjector.IsSelectEnable = true;
                    ChangeSyncProjectorSelect(_projectorList, searchProjector);
                }
            }
            // The hits are appended, not swapped in, so the list must be cleared first, as
            // ResearchButtonClicked does, or a repeated search adds the same projectors twice.
            this.AutoSearchProjector_List.AddRange(_searchProjectorList);
        }

        /// <summary>
        /// Lets the host forward a single selection change to whoever handles
        /// ChangeProjectorListEvent.
        /// </summary>
        public void UpdateProjectorList(NetworkProjectorInfo _selectedProjectorInfo)
        {
            this.ChangeProjectorListEvent?.Invoke(_selectedProjectorInfo);
        }

        /// <summary>
        /// プロジェクタ登録タブでの選択変更が自動検索結果リストにも反映されるように選択したプロジェクタを更新
        /// </summary>
        /// <param name="_updateProjector">更新対象プロジェクタ</param>
        public void UpdateSelectedProjectorFromAutoSearchTab(NetworkProjectorInfo _updateProjector)
        {
            // Several hits can share a name, or a name and an IP address, so every match is
            // updated, not just the first.
            var selectedProjector = SearchSelectedProjector(_updateProjector);
            if (selectedProjector == null || selectedProjector.Count() == 0)
            {
                return;
            }
            foreach (var projector in selectedProjector)
            {
                // Only mismatched items are written, so unchanged projectors raise no change
                // notification.
                if (projector.IsSelected != _updateProjector.IsSelected)
                {
                    projector.IsSelected = _updateProjector.IsSelected;
                }
            }
        }

        #region Button Command
        /// <summary>
        /// 再検索ボタン
        /// </summary>
        private void ResearchButtonClicked()
        {
            // ﾌﾟﾛｼﾞｪｸﾀﾘｽﾄ初期化
            this.AutoSearchProjector_List.Clear();

            // The list is emptied before the event is raised, so the user sees a blank list while
            // the host searches.
            this.ResearchProjectorEvent?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// 同期対象ﾌﾟﾛｼﾞｪｸﾀの選択状態を変更
        /// </summary>
        /// <param name="_projectorList"></param>
        /// <param name="_searchProjector"></param>
        private void ChangeSyncProjectorSelect(ObservableCollection<NetworkProjectorInfo> _projectorList, NetworkProjectorInfo _searchProjector)
        {
            // 自動接続検索結果と同期対象ﾌﾟﾛｼﾞｪｸﾀ一覧を比較して、選択状態にする
            if (_projectorList.Any(projector => projector.ProjectorName == _searchProjector.ProjectorName))
            {
                // Matching here uses the name only: a registered projector with the same name but
                // a different IP address still preselects the hit.
                _searchProjector.IsSelected = true;
            }
            else
            {
                _searchProjector.IsSelected = false;
            }
        }

        /// <summary>
        /// ｱｯﾌﾟﾛｰﾄﾞ対象ﾌﾟﾛｼﾞｪｸﾀの選択状態を変更
        /// </summary>
        /// <param name="_projectorList"></param>
        /// <param name="_searchProjector"></param>
        private void ChangeUploadProjectorSelect(ObservableCollection<NetworkProjectorInfo> _projectorList, NetworkProjectorInfo _searchProjector)
        {
            // 自動接続検索結果とｱｯﾌﾟﾛｰﾄﾞ対象ﾌﾟﾛｼﾞｪｸﾀ一覧を比較して、選択状態にする
            if (_projectorList.Any(projector => (projector.ProjectorName == _searchProjector.ProjectorName) && (projector.IpAddress == _searchProjector.IpAddress)))
            {
                // Both the name and the IP address must match a registered entry; a name match
                // with another IP address leaves the hit unselected.
                _searchProjector.IsSelected = true;
            }
            else
            {
                _searchProjector.IsSelected = false;
            }
        }

        /// <summary>
        /// 指定したプロジェクタが自動接続検索結果に存在するか確認
        /// 存在した場合は該当するプロジェクタのListを返し、存在しなかった場合は空のListを返します。
        /// </summary>
        /// <param name="_selectedProjector">選択したプロジェクタ情報</param>
        private List<NetworkProjectorInfo> SearchSelectedProjector(NetworkProjectorInfo _selectedProjector)
        {
            // 自動接続検索結果から_selectedProjectorと同じプロジェクタ情報のリストを取得
            // ｱｯﾌﾟﾛｰﾄﾞ対象の場合
            if (IsSearchUploadProjector)
            {
                // Returns a new list, empty when nothing matches, so callers can iterate it
                // directly; the filter uses the same match rule as ChangeUploadProjectorSelect.
                return AutoSearchProjector_List
                        .Where(projector => (projector.ProjectorName == _selectedProjector.ProjectorName) && (projector.IpAddress == _selectedProjector.IpAddress))
                        .ToList();
            }
            // 同期対象の場合
            else
            {
                // Name-only matching, the same rule as ChangeSyncProjectorSelect.
                return AutoSearchProjector_List
                        .Where(projector => projector.ProjectorName == _selectedProjector.ProjectorName)
                        .ToList();
            }
        }
    }

    /// <summary>
    /// Holds the title and body text of a dialog that lists content formats; only the title is set
    /// here, and the body text is left for the code that creates the dialog.
    /// </summary>
    class AvailableContentsFormatDialogViewModel : BindableBase
    {
        #region Properties
        private string dialogTitle;
        public string DialogTitle
        {
            get { return this.dialogTitle; }
            set { SetProperty(ref this.dialogTitle, value); }
        }

        private string availableContentsFormatText;
        public string AvailableContentsFormatText
        {
            get { return this.availableContentsFormatText; }
            set { this.SetProperty(ref this.availableContentsFormatText, value); }
        }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AvailableContentsFormatDialogViewModel()
        {
            // ﾀﾞｲｱﾛｸﾞｶﾞﾀｲﾄﾙの設定
            DialogTitle = App.LoadString("FORMAT_CHECK_RESULT_DIALOG_IMPORT_FORMAT_DETAIL");
        }
    }
}
