/*
 * Backs the page that lists recently used projects and opens the export dialog for a project
 * chosen from that list or picked with a folder browser. ShowOutputProject imports the project and
 * checks its version, the movie format on Windows 7 and whether a resolution must be asked for. It
 * then locks a temporary folder in the source and shows the export dialog later on the UI thread,
 * removing that folder once the dialog closes. A false result makes a recent-list entry be dropped
 * from both the page and the saved configuration. Visibility flags switch between the list and a
 * "no projects" text as the list becomes empty or not.
 */
using ContentsManagementApp.Common;
using ContentsManagementApp.Model;
using ContentsManagementApp.View;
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
    /// <summary>
    /// Output project information dialog
    /// </summary>
    class OutputProjectPageViewModel : BindableBase
    {
        /// <summary>
        /// Mirrors the configuration's recentFolders in their stored order, each path wrapped in a
        /// RecentProjectInfo.
        /// </summary>
        private ObservableCollection<RecentProjectInfo> recentProjectInfo_List;

        private Visibility recentProject_Visibility;
        private Visibility noRecentProjectText_Visibility;

        public ICommand BrowseButtonClickCommand { get; set; }
        public ICommand SelectRecentProjectCommand { get; set; }

        /// <summary>
        /// recent project list
        /// </summary>
        public ObservableCollection<RecentProjectInfo> RecentProjectInfo_List
        {
            get { return recentProjectInfo_List; }
            set { SetProperty(ref recentProjectInfo_List, value); }
        }
        /// <summary>
        /// Recent project list Visible/Hidden
        /// </summary>
        public Visibility RecentProject_Visibility
        {
            get { return recentProject_Visibility; }
            set { SetProperty(ref recentProject_Visibility, value); }
        }

        /// <summary>
        /// 'no projects' Visible/Hidden
        /// </summary>
        public Visibility NoRecentProjectText_Visibility
        {
            get { return noRecentProjectText_Visibility; }
            set { SetProperty(ref noRecentProjectText_Visibility, value); }
        }

        /// <summary>
        /// Used both to show the export dialog and to create its two child dialogs.
        /// </summary>
        private IDialogService _dlgOutputProject;
        private IDialogService _dlgUpdateProject;

        public OutputProjectPageViewModel(IDialogService dlgOutputProject, IDialogService dlgUpdateProject)
        {
            _dlgOutputProject = dlgOutputProject;
            _dlgUpdateProject = dlgUpdateProject;

            
            BrowseButtonClickCommand = new DelegateCommand(BrowseButtonClicked);
            SelectRecentProjectCommand = new DelegateCommand<object>(SelectRecentProject);

            RecentProjectInfo_List = new ObservableCollection<RecentProjectInfo>();

            ShowRecentProject();
        }
        /// <summary>
        /// Browse button click event processing
        /// </summary>
        public void BrowseButtonClicked()
        {
            // A cancelled folder pick returns with nothing changed; Browse ignores
            // ShowOutputProject's result, so no list entry is touched.
            var dialog = new OpenFolderDialogService(null);
            if (!dialog.ShowDialog(null))
            {
                return;//nothing done because the user canceled selecting a folder
            }
            ShowOutputProject(dialog.SelectedFolder);
        }

        public void SelectRecentProject(object _selectedInfo)
        {
            // The command parameter is expected to be a RecentProjectInfo; anything else makes the
            // cast throw.
            var info = (RecentProjectInfo)_selectedInfo;
            // A false result means the entry cannot be exported, so it is removed from the recent
            // list.
            if (!ShowOutputProject(info.ProjectPath))
            {
                DeleteRecentProjectList(info);
            }
        }
        /// <summary>
        /// Project export dialog display process
        /// </summary>
        /// <param name="_projectPath">Project root folder</param>
        /// <returns></returns>
        private bool ShowOutputProject(string _projectPath)
        {
            ProjectFolderManager _srcProject = null;
            ProjectInfo updateInfo = null;
            bool _isPermissionToProjectFolder = false;

            try
            {
                var _autoSfc = new AutoStartSfc(_projectPath);
                updateInfo = _autoSfc.Import();
                // Set only after Import succeeds, so the catch below can tell an unreadable
                // project (false, entry dropped) from a later failure (true, entry kept).
                _isPermissionToProjectFolder = true;

                if (!updateInfo.IsSupportedVersion)
                {
                    string _message = String.Format(App.LoadString("COMMON_PROJECT_OPEN_ERROR_MESSAGE_BODY_TARGET_PROJECT_VERSION_ERROR"), "1.20");
                    App.ShowMessageBox(_message, App.LoadString("OUTPUT_PROJECT_DIALOG_OUTPUT_ERROR_MESSAGE_CAPTION"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                
                if ((updateInfo.MovieType.FormatID != AcceptableMovieFormat.AVI_only) && (App.CheckOpenApplicationWithWindows7()))
                {
                    App.ShowWarningBox("COMMON_WIN7_H264_NOT_SUPPORT", "OUTPUT_PROJECT_DIALOG_OUTPUT_ERROR_MESSAGE_CAPTION", "");
                    return false;
                }

                if (updateInfo.NeedInquiryResolution)
                {
                    UpdateProjectDialogViewMode vm = new UpdateProjectDialogViewMode(ProjectorResolution.Default);
                    // Cancelling the resolution prompt ends without export but still returns true,
                    // so the recent entry is kept.
                    if (this._dlgUpdateProject.ShowDialog(vm) == false)
                    {
                        return true;
                    }
                    updateInfo.Resolution = vm.ResolutionSelectedItem;
                }
                _srcProject = new ProjectFolderManager(updateInfo.ProjectName, _projectPath);
                // Paired with DeleteTempFolder in the dispatched action below, which runs only if
                // nothing above threw.
                _srcProject.CreateLockedTempFolder();//Prevent deletion of project files
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                App.ShowWarningBox("COMMON_PROJECT_OPEN_ERROR_MESSAGE_BODY_TARGET_PROJECT_NOT_FOUND", "OUTPUT_PROJECT_DIALOG_OUTPUT_ERROR_MESSAGE_CAPTION", "");
                return _isPermissionToProjectFolder;
            }

            OutputProjectDialogViewModel _vm = new OutputProjectDialogViewModel(
                updateInfo.ProjectName,
                _projectPath,
                updateInfo,
                _dlgOutputProject.CreateDialog<OutputProjectToNetworkPJDialog>(),
                _dlgOutputProject.CreateDialog<OutputProjectProgressDialog>());

            // BeginInvoke queues the dialog on the UI thread, so this method returns true before
            // the export dialog is shown or closed; the source temporary folder is removed only
            // when that dialog ends, even if it throws.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    this._dlgOutputProject.ShowDialog(_vm);
                }
                finally
                {
                    _srcProject.DeleteTempFolder();
                }
            }));

            return true;
        }


        /// <summary>
        /// Recent project display process
        /// </summary>
        public void ShowRecentProject()
        {
            // Rebuilt from the saved configuration each time, so entries removed elsewhere do not
            // linger.
            RecentProjectInfo_List.Clear();

            var _recentDataList = AppConfigDataManager.GetInstance().configData.recentFolders;
            foreach (var tmpPath in _recentDataList)
            {
                var _info = new RecentProjectInfo(tmpPath);
                RecentProjectInfo_List.Add(_info);
            }
            UpdateProjectListVisibility();
        }
        /// <summary>
        /// recent project list visibility update
        /// </summary>
        private void UpdateProjectListVisibility()
        {
            // An empty list hides the list and shows the "no projects" text; any entry does the
            // reverse.
            if (RecentProjectInfo_List.Count() == 0)
            {
                RecentProject_Visibility = Visibility.Hidden;
                NoRecentProjectText_Visibility = Visibility.Visible;
            }
            else
            {
                RecentProject_Visibility = Visibility.Visible;
                NoRecentProjectText_Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Deletion of recently used projects
        /// </summary>
        /// <param name="_info"></param>
        private void DeleteRecentProjectList(RecentProjectInfo _info)
        {
            // Removed from both the page and the configuration, and Export saves the change, so
            // the entry stays gone after a restart.
            RecentProjectInfo_List.Remove(_info);

            var _configManager = AppConfigDataManager.GetInstance();
            _configManager.configData.recentFolders.Remove(_info.ProjectPath);
            _configManager.Export();

            UpdateProjectListVisibility();
        }


        public delegate void RefreshEventHandler(NavigationPanel _navi_panel);

        /// <summary>
        /// Entries whose IsRemoveable() is true are rebuilt from their path so they reflect the
        /// current device state; other entries are reused as they are.
        /// </summary>
        public void OnDeviceChanged()
        {
            // The earlier cursor is restored in finally instead of null, so an override already in
            // place is kept.
            var _old = Mouse.OverrideCursor;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // A copy is taken first because the live collection is cleared before it is
                // rebuilt.
                var _oldList = RecentProjectInfo_List.ToList();

                // The list's length does not change here, so the visibility flags need no update.
                RecentProjectInfo_List.Clear();
                foreach (var _info in _oldList)
                {
                    if (_info.IsRemoveable())
                    {
                        RecentProjectInfo_List.Add(new RecentProjectInfo(_info.ProjectPath));
                    }
                    else
                    {
                        RecentProjectInfo_List.Add(_info);
                    }
                }
            }
            finally
            {
                Mouse.OverrideCursor = _old;
            }
        }
    }
}
