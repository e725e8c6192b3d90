/*
 * Backs the open-project page by filling an observable list of RecentProjectInfo rows from one of
 * two sources, chosen by SourceListBox_SelectedIndex: 1 reads removable drives that hold a
 * project, and any other value reads the recent-folder list in the shared AppConfigDataManager
 * config. Picking a row, or a folder in the folder dialog, runs OpenProject. OpenProject checks
 * the folder, imports the ProjectInfo, may ask for a resolution through the injected dialog
 * service, and then raises OpenProjectEvent. When a deletable row fails to open, it is removed
 * from both the list and the saved config. After a list is loaded or a row is deleted, the two
 * Visibility properties are recomputed so that either the list or the NoProjectText message shows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using Prism.Commands;
using Prism.Mvvm;
using ContentsManagementApp.Model;
using System.IO;

namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// Every bindable property goes through Prism's SetProperty, so the view is notified only when
    /// a value actually changes.
    /// </summary>
    class OpenProjectPageViewModel : BindableBase
    {
        /// <summary>
        /// Used only by OpenProject, to ask for a projector resolution when an imported project
        /// needs one.
        /// </summary>
        private View.IDialogService _dlgUpdateProject;
        private ObservableCollection<RecentProjectInfo> recentProjectInfo_List;
        private Visibility recentProject_Visibility;
        private string noProjectText;
        private Visibility noRecentProjectText_Visibility;
        private object selectedListItem;
        /// <summary>
        /// The value 1 selects removable media and any other value selects the recent list;
        /// SelectSource and OnDeviceChanged branch on it.
        /// </summary>
        private int sourceListBox_SelectedIndex;

        public delegate void OpenProjectEventHandler(string projRootFolder, ProjectInfo proj);

        /// <summary>
        /// Raised by OpenProject only after a project passes every check; TopScreenViewModel
        /// re-raises it under its own event.
        /// </summary>
        public event OpenProjectEventHandler OpenProjectEvent = null;

        public ICommand ReferenceButtonCommand { get; private set; }

        public ICommand SelectRecentProjectCommand { get; private set; }

        public ICommand RecentProjectDeleteCommand { get; private set; }

        public ObservableCollection<RecentProjectInfo> RecentProjectInfo_List
        {
            get { return this.recentProjectInfo_List; }
            set { SetProperty(ref this.recentProjectInfo_List, value); }
        }

        public Visibility RecentProject_Visibility
        {
            get { return recentProject_Visibility; }
            set { SetProperty(ref recentProject_Visibility, value); }
        }

        public string NoProjectText
        {
            get { return noProjectText; }
            set { SetProperty(ref noProjectText, value); }
        }

        public Visibility NoRecentProjectText_Visibility
        {
            get { return noRecentProjectText_Visibility; }
            set { SetProperty(ref noRecentProjectText_Visibility, value); }
        }

        public object SelectedListItem
        {
            get { return selectedListItem; }
            set { SetProperty(ref selectedListItem, value); }
        }

        public DelegateCommand<object> SelectionChangedCommand { get; private set; }

        public int SourceListBox_SelectedIndex
        {
            get { return sourceListBox_SelectedIndex; }
            set { SetProperty(ref sourceListBox_SelectedIndex, value); }
        }

        public OpenProjectPageViewModel(View.IDialogService dlgUpdateProject)
        {
            this.ReferenceButtonCommand = new DelegateCommand(() =>
            {
                this.ReferenceButtonClick();
            });

            this.RecentProjectDeleteCommand = new DelegateCommand(() =>
            {
                this.RecentProjectDelete();
            });

            // The command parameter is the bound row, which SelectRecentProject casts to
            // RecentProjectInfo.
            this.SelectRecentProjectCommand = new DelegateCommand<object>((_selectedInfo) => { this.SelectRecentProject(_selectedInfo); });

            // The parameter is ignored; SelectSource reads SourceListBox_SelectedIndex instead.
            this.SelectionChangedCommand = new DelegateCommand<object>((obj) => { this.SelectSource(obj); });

            this._dlgUpdateProject = dlgUpdateProject;

            this.RecentProjectInfo_List = new ObservableCollection<RecentProjectInfo>();
            // This sets the backing field directly, so no change notification is raised;
            // ShowRecentProject then assigns the localized text through the property.
            this.noProjectText = "";
            this.ShowRecentProject();

        }

        public void ReferenceButtonClick()
        {
            CommonOpenFileDialog dlg = new CommonOpenFileDialog();
            dlg.IsFolderPicker = true;
            dlg.Title = App.LoadString("COMMON_SELECT_FOLDER_DIALOG_TITLE");
            try
            {
                // The App dialog counter stays raised for as long as the modal folder picker is
                // open, and the finally block lowers it even if ShowDialog throws.
                App.IncDialogCount();
                // Cancelling or closing the picker returns without opening anything.
                if (dlg.ShowDialog() != CommonFileDialogResult.Ok)
                    return;
            }
            finally
            {
                App.DecDialogCount();
            }
            // The chosen folder goes through the same checks as a recent row, but a failure here
            // removes nothing from the config.
            OpenProject(dlg.FileName);
        }

        public void RecentProjectDelete()
        {
            // The delete command acts on the row bound to SelectedListItem, not on a command
            // parameter.
            RecentProjectInfo info = SelectedListItem as RecentProjectInfo;
            DeleteRecentProjectList(info);
        }

        /// <summary>
        /// 最近開いたプロジェクトのリストを表示する
        /// </summary>
        public void ShowRecentProject()
        {
            // Resets the source selector to the recent list, so later SelectSource and
            // OnDeviceChanged calls take the recent branch.
            this.SourceListBox_SelectedIndex = 0;
            
            this.RecentProjectInfo_List.Clear();

            AppConfigDataManager configData = AppConfigDataManager.GetInstance();
            // The loop iterates a copy of the config list. Each RecentProjectInfo(folder)
            // constructor catches its own errors, so a missing folder becomes an error row rather
            // than an exception.
            List<string> recentFoldersCopy = configData.configData.recentFolders.ToList();
            foreach (string folder in recentFoldersCopy)
            {
                RecentProjectInfo info = new RecentProjectInfo(folder);
                this.RecentProjectInfo_List.Add(info);
            }

            NoProjectText = App.LoadString("COMMON_NO_RECENT_PROJECT");
            this.UpdateProjectListVisibility();
        }

        /// <summary>
        /// リムーバブルディスク内のプロジェクトを表示する
        /// </summary>
        public void ShowRemovableProject()
        {
            RecentProjectInfo_List.Clear();

            // Each removable drive is probed. A drive without a project file is skipped, and an
            // exception while probing or importing silently drops that drive.
            foreach (string folder in FileSystemUtil.GetRemovableDriveList())
            {
                try
                {
                    AutoStartSfc controller = new AutoStartSfc(folder);

                    if (controller.IsFileExist())
                    {
                        // The parameterless constructor leaves CanDelete false, so removable rows
                        // show no delete menu and are never pruned from the config when they fail
                        // to open.
                        RecentProjectInfo info = new RecentProjectInfo();

                        info.ProjectPath = folder;
                        ProjectInfo projInfo = controller.Import();
                        info.ProjectName = projInfo.ProjectName;
                        info.FolderImage = projInfo.MovieType.FolderImage;
                        // When the folder is a removable drive root, IsRemovableRoot is true and
                        // GetModifiedString returns an empty string.
                        info.Modified = RecentProjectInfo.GetModifiedString(folder);

                        RecentProjectInfo_List.Add(info);
                    }
                }
                catch (Exception)
                {
                    // 返されたドライブリストが不正な場合は何もしない
                }
            }

            NoProjectText = App.LoadString("COMMON_NO_REMOVABLE_MEDIA_PROJECT");
            UpdateProjectListVisibility();
        }

        public void OnDeviceChanged()
        {
            // The previous override cursor is saved so the finally block can restore it even if
            // the refresh throws.
            System.Windows.Input.Cursor oldCursor = System.Windows.Input.Mouse.OverrideCursor;
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                if (SourceListBox_SelectedIndex == 1)
                {
                    ShowRemovableProject();
                }
                else
                {
                    // On the recent source, rows whose path is exactly a drive root are rebuilt
                    // through the folder constructor so they reflect the device now present or
                    // absent, and other rows are kept as they are. For example, a row for E:\ is
                    // re-imported, while C:\Projects\A is kept unchanged.
                    List<RecentProjectInfo> items = RecentProjectInfo_List.ToList();
                    RecentProjectInfo_List.Clear();
                    foreach (RecentProjectInfo item in items)
                    {
                        if (item.IsRemoveable())
                        {
                            RecentProjectInfo_List.Add(new RecentProjectInfo(item.ProjectPath));
                        }
                        else
                        {
                            RecentProjectInfo_List.Add(item);
                        }
                    }
                }
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = oldCursor;
            }
        }

        private void UpdateProjectListVisibility()
        {
            // An empty list hides the list and shows the NoProjectText message; otherwise the
            // reverse.
            if (this.RecentProjectInfo_List.Count() == 0)
            {
                this.RecentProject_Visibility = Visibility.Hidden;
                this.NoRecentProjectText_Visibility = Visibility.Visible;
            }
            else
            {
                this.RecentProject_Visibility = Visibility.Visible;
                this.NoRecentProjectText_Visibility = Visibility.Hidden;
            }
        }

        public void SelectRecentProject(object _selectedInfo)
        {
            RecentProjectInfo info = (RecentProjectInfo)_selectedInfo;
            // Only deletable rows, which come from config folders, are pruned when OpenProject
            // returns false. Cancelling the resolution dialog returns true, so it never prunes.
            if (!OpenProject(info.ProjectPath) && info.CanDelete)
            {
                DeleteRecentProjectList(info);
            }
        }

        /// <summary>
        /// プロジェクトを開く
        /// </summary>
        /// <returns>失敗なら false</returns>
        public bool OpenProject(string projRootFolder)
        {
            // Both the projector subfolder and the project file must exist before an import is
            // tried; otherwise a not-found warning is shown and false is returned.
            string projectorFolder = ProjectFolderManager.GetProjectorFolder(projRootFolder);
            AutoStartSfc controller = new AutoStartSfc(projRootFolder);
            if (Directory.Exists(projectorFolder) != true ||
                controller.IsFileExist() != true)
            {
                App.ShowWarningBox("COMMON_PROJECT_OPEN_ERROR_MESSAGE_BODY_TARGET_PROJECT_NOT_FOUND", "COMMON_PROJECT_OPEN_ERROR_MESSAGE_CAPTION");
                return false;
            }
            try
            {
                // Any exception from the import onward, including one thrown by an
                // OpenProjectEvent handler, is logged and reported as not-found with false.
                ProjectInfo proj = controller.Import();

                // A project with an unsupported version is rejected with a message formatted with
                // a fixed version string.
                if (proj.IsSupportedVersion != true)
                {
                    App.ShowMessageBox(String.Format(App.LoadString("COMMON_PROJECT_OPEN_ERROR_MESSAGE_BODY_TARGET_PROJECT_VERSION_ERROR"), "1.20")
                        , App.LoadString("COMMON_PROJECT_OPEN_ERROR_MESSAGE_CAPTION")
                        , MessageBoxButton.OK
                        , MessageBoxImage.Exclamation);
                    return false;
                }
                // Only AVI-only projects skip the Windows 7 check; for any other movie format,
                // OpenProject refuses to open the project under that check.
                if (proj.MovieType.FormatID != AcceptableMovieFormat.AVI_only)
                {
                    // WIN7でH.264を利用したコンテンツを開くとアプリの起動に失敗するためチェックを行う
                    if (App.CheckOpenApplicationWithWindows7() == true) {
                        App.ShowWarningBox("COMMON_WIN7_H264_NOT_SUPPORT", "COMMON_PROJECT_OPEN_ERROR_MESSAGE_CAPTION");
                        return false;
                    }
                }

                // The project name is passed through FilePathUtil.RenameStringDotCharsHeadAndTail
                // before any event handler sees it.
                proj.ProjectName = FilePathUtil.RenameStringDotCharsHeadAndTail(proj.ProjectName);

                if (proj.NeedInquiryResolution == true)
                {
                    // The dialog starts on ProjectorResolution.Default. If it returns false, the
                    // open is abandoned but true is returned, so the caller keeps the row.
                    UpdateProjectDialogViewMode dlg_vm = new UpdateProjectDialogViewMode(ProjectorResolution.Default);
                    if (_dlgUpdateProject.ShowDialog(dlg_vm) == false)
                    {
                        // メイン画面に戻ります。
                        return true;
                    }
                    proj.Resolution = dlg_vm.ResolutionSelectedItem;
                }

                // With no subscriber the open still counts as a success.
                this.OpenProjectEvent?.Invoke(projRootFolder, proj);
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                App.ShowWarningBox("COMMON_PROJECT_OPEN_ERROR_MESSAGE_BODY_TARGET_PROJECT_NOT_FOUND", "COMMON_PROJECT_OPEN_ERROR_MESSAGE_CAPTION");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 最近開いたプロジェクトのリストから対象を削除する
        /// </summary>
        /// <param name="_info">削除対象</param>
        private void DeleteRecentProjectList(RecentProjectInfo _info)
        {
            // The row is removed from the view and then from the config's recent list by path, and
            // Export saves the config so the removal persists.
            this.RecentProjectInfo_List.Remove(_info);
            AppConfigDataManager configData = AppConfigDataManager.GetInstance();
            configData.configData.recentFolders.Remove(_info.ProjectPath);
            configData.Export();

            this.UpdateProjectListVisibility();
        }

        /// <summary>
        /// Reached through SelectionChangedCommand; reloads the list for whichever source the index
        /// now names.
        /// </summary>
        private void SelectSource(object _obj)
        {
            if (SourceListBox_SelectedIndex == 1)
            {
                ShowRemovableProject();
            }
            else
            {
                ShowRecentProject();
            }
        }
    }
}
