/*
 * Runs the project edit screen. It loads a project into the playlist, effect-filter and time-table
 * tab view models, tracks which tab is loaded, and handles the back, save, copy (save-as) and
 * output/upload commands. Before a save, copy, output or tab switch, the loaded tab is auto-saved
 * through AutoSaveAsync, and a failure stops the action. When the playlist's project data is in
 * the Convert state, save, copy and output are recorded as reservation flags and handed to the
 * convert progress dialog, which later calls back ExecuteReservedProcess or
 * ReservedProcessExecuteError. Closing a progress dialog clears those flags, and cancelling the
 * edit deletes temp folders.
 */
using ContentsManagementApp.Model;
using ContentsManagementApp.View;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;

namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// Shares the ProjectDataManager singleton with the tabs; most public members are bound from
    /// the edit screen view.
    /// </summary>
    class EditScreenViewModel : BindableBase
    {
        /// <summary>
        /// Raised after the playlist tab's own quit request, once the playlist list and the project
        /// data have been cleared.
        /// </summary>
        public event EventHandler QuitEditEvent;

        public ICommand BackButtonClickCommand { get; set; }
        public ICommand OutputProjectButtonClickCommand { get; set; }
        public ICommand CopyProjectButtonClickCommand { get; set; }
        public ICommand SaveProjectButtonClickCommand { get; set; }
        /// <summary>
        /// Runs TabSelectionChanged, which compares the bound Tab_SelectIndex with tab_LoadedIndex.
        /// </summary>
        public ICommand TabSelectionChangedCommand { get; private set; }

        private bool driveIsRemovable;
        /// <summary>
        /// Set in LoadProjectData from the drive type of the project root; it stays false when the
        /// drive cannot be queried.
        /// </summary>
        public bool DriveIsRemovable { get => driveIsRemovable; set => SetProperty(ref driveIsRemovable, value); }

        public PlaylistTabItemViewModel PlaylistTabItemViewModel { get; private set; }
        public EffectFilterTabItemViewModel EffectFilterTabItemViewModel { get; private set; }
        public TimeTableTabItemViewModel TimeTableTabItemViewModel { get; private set; }

        /// <summary>
        /// Tab whose edits are live: 0 playlist, 1 effect filter, 2 time table. It starts at -1, so
        /// before LoadProjectData both AutoSaveAsync (returns true) and IsTabEditting (returns
        /// false) fall to their default branches.
        /// </summary>
        private int tab_LoadedIndex = -1;

        private int tab_SelectIndex;
        public int Tab_SelectIndex { get => tab_SelectIndex; set => SetProperty(ref tab_SelectIndex, value); }

        /// <summary>
        /// For indices 0 to 2, TabSelectionChanged sets exactly one of these three to true.
        /// </summary>
        private bool playlistTabItem_IsSelected;
        private bool effectFilterTabItem_IsSelected;
        private bool timeTableTabItem_IsSelected;

        public bool PlaylistTabItem_IsSelected { get => playlistTabItem_IsSelected; set => SetProperty(ref playlistTabItem_IsSelected, value); }
        public bool EffectFilterTabItem_IsSelected { get => effectFilterTabItem_IsSelected; set => SetProperty(ref effectFilterTabItem_IsSelected, value); }
        public bool TimeTableTabItem_IsSelected { get => timeTableTabItem_IsSelected; set => SetProperty(ref timeTableTabItem_IsSelected, value); }

        private ProjectDataManager projectData;
        public ProjectDataManager ProjectData { get => projectData; set => SetProperty(ref projectData, value); }

        /// <summary>
        /// Reservation flags, set when a save, copy or output is requested while conversion runs.
        /// ExecuteReservedProcess checks them in the order save, save-as, output, and
        /// CancelReservation clears all three.
        /// </summary>
        private bool IsSaveReservation = false;
        private bool IsSaveAsReservation = false;
        /// <summary>
        /// Projectors picked in the output dialog. The list is refilled each time that dialog is
        /// confirmed, so a reserved upload still has it after the dialog's view model is gone.
        /// </summary>
        private List<NetworkProjectorInfo> reservedUploadProjectorList = new List<NetworkProjectorInfo>();
        private bool IsOutputReservation = false;
        /// <summary>
        /// True when the last confirmed output dialog chose projector upload rather than folder
        /// output; it picks the branch in both immediate and reserved output.
        /// </summary>
        private bool IsUploadProjector = false;
        /// <summary>
        /// Destination held for a reserved save-as or folder output. CancelReservation deletes its
        /// temp folder unless a reserved execute method has already taken it and set this to null.
        /// </summary>
        private ProjectFolderManager DstProjectForReservation = null;
        /// <summary>
        /// Created in ShowOutputProjectProgressDialog and set to null when that dialog closes;
        /// reserved output and upload do nothing while it is null.
        /// </summary>
        private ReservedOutputProjectProgressDialogViewModel ReservedOutputProgressVM = null;

        /// <summary>
        /// Injected dialog services; each one creates and shows the dialog kind its name refers to.
        /// </summary>
        private IDialogService dlgCopyProject = null;
        private IDialogService dlgOutputProject = null;
        private IDialogService dlgOutputProgress = null;

        private bool isNewProject;
        /// <summary>
        /// While true, CancelEdit deletes the project root, SaveAs deletes the old root after
        /// copying, and ExportConfigData records the root's parent folder. Save and SaveAsync reset
        /// it to false.
        /// </summary>
        public bool IsNewProject { get => isNewProject; set => SetProperty(ref isNewProject, value); }

        public EditScreenViewModel(
            PlaylistTabItemViewModel _playlistViewModel,
            EffectFilterTabItemViewModel _filterViewModel,
            TimeTableTabItemViewModel _timeTableViewModel,
            IDialogService _dlgCopyProject,
            IDialogService _dlgOutputProject,
            IDialogService _dlgOutputProgress
        )
        {
            // The tab view models receive this same instance again through Init in
            // LoadProjectData.
            ProjectData = ProjectDataManager.GetInstance();

            IsUploadProjector = false;

            this.PlaylistTabItemViewModel = _playlistViewModel;
            this.EffectFilterTabItemViewModel = _filterViewModel;
            this.TimeTableTabItemViewModel = _timeTableViewModel;
            this.dlgCopyProject = _dlgCopyProject;
            this.dlgOutputProject = _dlgOutputProject;
            this.dlgOutputProgress = _dlgOutputProgress;

            this.BackButtonClickCommand = new DelegateCommand(BackButtonClicked);
            this.OutputProjectButtonClickCommand = new DelegateCommand(OutputProjectButtonClicked);
            this.CopyProjectButtonClickCommand = new DelegateCommand(CopyProjectButtonClicked);
            this.SaveProjectButtonClickCommand = new DelegateCommand(SaveProjectButtonClicked);
            this.TabSelectionChangedCommand = new DelegateCommand(TabSelectionChanged);

            // Clears the list and the project before forwarding the playlist's quit request with
            // its original sender and arguments, so listeners here leave an emptied editor.
            this.PlaylistTabItemViewModel.QuitEditEvent += (_o, _e) =>
            {
                this.PlaylistTabItemViewModel.ClearList();
                ProjectData.ClearProject();
                QuitEditEvent?.Invoke(_o, _e);
            };

            // Edits in the filter or time-table tab mark the project as edited. That later makes
            // CloseProjectData and output ask the user before going on.
            this.EffectFilterTabItemViewModel.ModifiedEvent += OnModelModified;
            this.TimeTableTabItemViewModel.ModifiedEvent += OnModelModified;
        }

        private void BackButtonClicked()
        {
            this.CloseProjectData();
        }

        /// <summary>
        /// Returns false only when the user declines the discard question. Otherwise it discards
        /// tab edits and temp data, resets the state to NoEdit, exports the config, closes the
        /// playlist's formats dialog and stops its page-top thread, so callers can use the result
        /// to stop the screen from closing.
        /// </summary>
        public bool CloseProjectData()
        {
            // The user is asked only when the loaded tab has unsaved edits or the project state is
            // not NoEdit.
            if (IsTabEditting || ProjectData.State != ProjectDataManager.ProjectState.NoEdit)
            {
                MessageBoxResult result = App.ShowQuestionBox(
                    "COMMON_EDIT_CLEAR_QUESTION_MESSAGE_BODY",
                    "COMMON_EDIT_CLEAR_QUESTION_MESSAGE_CAPTION"
                );

                if (result != MessageBoxResult.OK)
                { return false; }
            }

            // Edits and temp folders are discarded first, and only then is the state reset and the
            // config written.
            this.CancelEdit();
            ProjectData.State = ProjectDataManager.ProjectState.NoEdit;
            this.ExportConfigData(ProjectData.ProjRootFolder);
            this.PlaylistTabItemViewModel.CloseAvailableContentsFormatsDialog();
            this.PlaylistTabItemViewModel.StopThreadTransitionPageTop();

            return true;
        }

        private async void OutputProjectButtonClicked()
        {
            string errMsg = "";

            // The name check supplies errMsg, which is shown as the warning body.
            if (!CreateProjectManager.ProjectNameCheck(ProjectData.ProjectName, out errMsg))
            {
                App.ShowWarningBox(errMsg, "EDIT_SAVE_ERROR_MESSAGE_CAPTION");

                return;
            }

            // With unsaved changes the user must agree to save before output; any answer other
            // than OK ends here.
            if (IsTabEditting || ProjectData.State != ProjectDataManager.ProjectState.NoEdit)
            {
                if (App.ShowQuestionBox("EDIT_OUTPUT_SAVE_QUESTION_MESSAGE_BODY", "COMMON_EDIT_SAVE_QUESTION_MESSAGE_CAPTION")
                        != MessageBoxResult.OK)
                { return; }
            }

            ProjectFolderManager dstProject = null;

            var dlgOutputProjectVM = new OutputProjectDialogViewModel(ProjectData.ProjectName, ProjectData.ProjRootFolder, null,
                                                                      dlgOutputProject.CreateDialog<OutputProjectToNetworkPJDialog>(), null);

            // Cancelling the output dialog ends the command. On OK the projector list is copied
            // into the field that a later reserved upload reads.
            if (dlgOutputProject.ShowDialog(dlgOutputProjectVM))
            {
                reservedUploadProjectorList.Clear();
                reservedUploadProjectorList.AddRange(dlgOutputProjectVM.UploadProjector_List);
            }
            else
            {
                return;
            }

            this.IsUploadProjector = dlgOutputProjectVM.IsUploadProjector;

            // For folder output the dialog supplies the destination. For upload, dstProject stays
            // null, and the finally block then has nothing to delete.
            if (!this.IsUploadProjector)
            {
                dstProject = dlgOutputProjectVM.OutputProjectFolder;
            }

            try
            {
                // Auto-save runs inside the try block, so the destination's temp folder is still
                // deleted when it fails.
                if (!await AutoSaveAsync())
                { return; }

                // While conversion runs, output is reserved. The destination moves into
                // DstProjectForReservation, and the local is set to null so the finally block
                // leaves its temp folder for the reserved output.
                if (this.PlaylistTabItemViewModel.ProjectData.State == ProjectDataManager.ProjectState.Convert)
                {
                    SetOutputReservation(dstProject);
                    dstProject = null;

                    ShowOutputProjectProgressDialog(ProjectData.ProjectName);

                    return;
                }

                // Unsaved project data is saved before output; a failed save shows a warning and
                // stops, and the finally block removes the temp folder.
                if (ProjectData.State != ProjectDataManager.ProjectState.NoEdit)
                {
                    if (!await SaveAsync())
                    {
                        App.ShowWarningBox(
                            "EDIT_SAVE_ERROR_MESSAGE_BODY",
                            "EDIT_SAVE_ERROR_MESSAGE_CAPTION"
                        );

                        return;
                    }
                }

                // The immediate output uses its own progress view model, not
                // ReservedOutputProgressVM, so ReservedOutputProgressDialog_CloseDialog is not
                // involved.
                var outputViewModel = new ReservedOutputProjectProgressDialogViewModel(ProjectData.ProjectName, this.IsUploadProjector,
                                                                                       dlgOutputProgress.CreateDialog<NetworkProjectorAuthenticationDialog>());

                if (this.IsUploadProjector)
                {
                    outputViewModel.SetOutputProjectorInfo(this.reservedUploadProjectorList);
                    outputViewModel.ControlUploadProject(ProjectData.ProjRootFolder);
                }
                else
                {
                    outputViewModel.SetOutputDestinationInfo(dstProject.ProjRootFolder);
                    outputViewModel.ControlOutputProject(ProjectData.ProjRootFolder, dstProject);
                }

                // After this call returns, the finally block deletes the destination's temp
                // folder.
                dlgOutputProgress.ShowDialog(outputViewModel);
            }
            finally
            {
                if (dstProject != null)
                {
                    dstProject.DeleteTempFolder();
                }
            }
        }

        /// <summary>
        /// Copies the project to a new folder chosen in a dialog. It either saves there at once or
        /// reserves the save-as while conversion runs.
        /// </summary>
        private async void CopyProjectButtonClicked()
        {
            string errMsg = "";

            if (!CreateProjectManager.ProjectNameCheck(ProjectData.ProjectName, out errMsg))
            {
                App.ShowWarningBox(errMsg, "EDIT_SAVE_ERROR_MESSAGE_CAPTION");

                return;
            }

            var dlgCopyProjectVM = new CopyProjectDialogViewModel(ProjectData.ProjectName,
                                                                  this.dlgCopyProject.CreateOpenFolderDialog());

            if (!this.dlgCopyProject.ShowDialog(dlgCopyProjectVM))
            {
                return;
            }

            // 「保存先」「プロジェクト名」「.tmp」のフォルダを作成
            var dstProject = new ProjectFolderManager(dlgCopyProjectVM.ProjectName,
                                                      Path.Combine(dlgCopyProjectVM.SaveFolderPath, dlgCopyProjectVM.ProjectName));

            // The locked temp folder is created before anything is saved. If that fails, the error
            // is logged, a warning is shown, and nothing is written.
            try
            {
                dstProject.CreateLockedTempFolder();
            }
            catch (Exception exc)
            {
                App.LogException(exc);

                App.ShowWarningBox(
                    "EDIT_SAVE_ERROR_MESSAGE_BODY",
                    "EDIT_SAVE_ERROR_MESSAGE_CAPTION"
                );

                return;
            }

            // 保存確認ダイアログ表示まで待機させるために先に実施しておく
            if (!await AutoSaveAsync())
            {
                // A failed auto-save leaves nothing behind: the temp folder just created is
                // removed.
                dstProject.DeleteTempFolder();

                return;
            }

            // During conversion the destination is kept in the reservation. Cancelling the save
            // progress dialog then removes both its temp folder and its root through
            // CancelReservation.
            if (this.PlaylistTabItemViewModel.ProjectData.State == ProjectDataManager.ProjectState.Convert)
            {
                SetSaveAsReservation(dstProject);
                ShowSaveProjectProgressDialog();

                return;
            }

            // SaveAs itself removes the destination on failure, so this branch only reports the
            // result.
            if (await SaveAs(dstProject))
            {
                App.ShowInformationBox(
                    "PARALLEL_CONVERT_PROJECT_SAVE_MESSAGE_BODY",
                    "CONVERT_PROGRESS_DIALOG_RESULT_LIST_HEADER_RESULT"
                );
            }
            else
            {
                App.ShowWarningBox(
                    "EDIT_SAVE_ERROR_MESSAGE_BODY",
                    "EDIT_SAVE_ERROR_MESSAGE_CAPTION"
                );
            }
        }

        /// <summary>
        /// Copies the project to dstProject by running ProjectData.SaveAs on a worker thread with
        /// the current resolution, and pauses imported-contents loading meanwhile. On failure it
        /// logs the error, deletes the destination's temp folder and root, and returns false.
        /// ReservedSaveAs and the copy button both use it.
        /// </summary>
        public async Task<bool> SaveAs(ProjectFolderManager dstProject)
        {
            try
            {
                // Captured before the save so that the old root can still be deleted for a new
                // project, whatever ProjectData.ProjRootFolder reads afterwards.
                var srcProjRootFolder = ProjectData.ProjRootFolder;

                App.ShowWaitingRing(App.LoadString("COMMON_SAVE_IN_PROGRESS"), false);
                this.PlaylistTabItemViewModel.StopLoadingImportedContentsList();

                await Task.Run(() =>
                {
                    ProjectData.SaveAs(dstProject, this.ResolutionSelectedItem);
                });

                if (this.IsNewProject)
                {
                    FileSystemUtil.SafeDeleteFolder(srcProjRootFolder);
                }

                // The flag is forced to true only around ExportConfigData so that it records the
                // destination's parent, e.g. root D:\Copies\ProjB stores D:\Copies as the
                // new-project folder.
                this.IsNewProject = true;
                this.ExportConfigData(ProjectData.ProjRootFolder);
                this.IsNewProject = false;
            }
            catch (Exception e)
            {
                App.CloseWaitingRing();
                App.LogException(e);

                dstProject.DeleteTempFolder();
                FileSystemUtil.SafeDeleteFolder(dstProject.ProjRootFolder);

                return false;
            }
            finally
            {
                App.CloseWaitingRing();
                this.PlaylistTabItemViewModel.StartLoadingImportedContentsList();
            }

            return true;
        }

        /// <summary>
        /// Checks the name and auto-saves the tab. It then reserves the save while conversion runs,
        /// or else saves at once and reports the result.
        /// </summary>
        private async void SaveProjectButtonClicked()
        {
            string errMsg = "";
            if (!CreateProjectManager.ProjectNameCheck(ProjectData.ProjectName, out errMsg))
            {
                App.ShowWarningBox(errMsg, "EDIT_SAVE_ERROR_MESSAGE_CAPTION");

                return;
            }

            if (!await AutoSaveAsync())
            {
                return;
            }

            if (this.PlaylistTabItemViewModel.ProjectData.State == ProjectDataManager.ProjectState.Convert)
            {
                SetSaveReservation();
                ShowSaveProjectProgressDialog();
            }
            else if (await SaveAsync())
            {
                App.ShowInformationBox(
                    "PARALLEL_CONVERT_PROJECT_SAVE_MESSAGE_BODY",
                    "CONVERT_PROGRESS_DIALOG_RESULT_LIST_HEADER_RESULT"
                );
            }
            else
            {
                App.ShowWarningBox(
                    "EDIT_SAVE_ERROR_MESSAGE_BODY",
                    "EDIT_SAVE_ERROR_MESSAGE_CAPTION"
                );
            }
        }

        /// <summary>
        /// Synchronous save used by reserved output and upload. It shows a wait cursor instead of
        /// the waiting ring and runs on the calling thread; on failure it logs and returns false,
        /// and the cursor and content loading are restored either way.
        /// </summary>
        public bool Save()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                PlaylistTabItemViewModel.StopLoadingImportedContentsList();

                ProjectData.Save(this.ResolutionSelectedItem);
                this.ExportConfigData(ProjectData.ProjRootFolder);
                this.IsNewProject = false;
            }
            catch (Exception e)
            {
                App.LogException(e);
                return false;
            }
            finally
            {
                Mouse.OverrideCursor = null;
                PlaylistTabItemViewModel.StartLoadingImportedContentsList();
            }

            return true;
        }

        /// <summary>
        /// Only ProjectData.Save runs off the UI thread. The config export and the IsNewProject
        /// reset happen only when it succeeds; the ring is closed and loading resumed in every
        /// case.
        /// </summary>
        public async Task<bool> SaveAsync()
        {
            try
            {
                App.ShowWaitingRing(App.LoadString("COMMON_SAVE_IN_PROGRESS"), false);
                PlaylistTabItemViewModel.StopLoadingImportedContentsList();

                await Task.Run(() =>
                {
                    ProjectData.Save(this.ResolutionSelectedItem);
                });

                this.ExportConfigData(ProjectData.ProjRootFolder);
                this.IsNewProject = false;
            }
            catch (Exception exc)
            {
                App.LogException(exc);
                return false;
            }
            finally
            {
                App.CloseWaitingRing();
                PlaylistTabItemViewModel.StartLoadingImportedContentsList();
            }

            return true;
        }

        /// <summary>
        /// A plain save has no destination, so any destination held from an earlier reservation is
        /// dropped without deleting its temp folder.
        /// </summary>
        private void SetSaveReservation()
        {
            this.IsSaveReservation = true;
            this.DstProjectForReservation = null;

            SetReservationToConvertDialog();
        }

        /// <summary>
        /// 別名保存予約情報を設定
        /// </summary>
        /// <param name="dstProject">保存先プロジェクト</param>
        private void SetSaveAsReservation(ProjectFolderManager dstProject)
        {
            this.IsSaveAsReservation = true;
            this.DstProjectForReservation = dstProject;

            SetReservationToConvertDialog();
        }

        /// <summary>
        /// 出力予約情報を設定
        /// </summary>
        /// <param name="dstProject">出力先プロジェクト</param>
        private void SetOutputReservation(ProjectFolderManager dstProject)
        {
            // For upload, no destination is stored, and DstProjectForReservation keeps its
            // previous value.
            this.IsOutputReservation = true;

            if (!this.IsUploadProjector)
            {
                this.DstProjectForReservation = dstProject;
            }

            SetReservationToConvertDialog();
        }

        /// <summary>
        /// 変換進捗ダイアログに予約状況を設定する
        /// </summary>
        private void SetReservationToConvertDialog()
        {
            // If no convert dialog exists, or its DataContext is of another type, the flags stay
            // set but nothing is registered to run them.
            var dlg = App.GetConvertProgressDialog();
            if (dlg == null)
            {
                return;
            }

            ParallelConvertProgressDialogViewModel vm = dlg.DataContext as ParallelConvertProgressDialogViewModel;
            if (vm == null)
            {
                return;
            }

            // Gives the convert dialog this instance so that it can call ExecuteReservedProcess or
            // ReservedProcessExecuteError.
            vm.UpdateReservation(true);
            vm.SetEditScreenViewModelInstance(this);
        }

        /// <summary>
        /// 変換進捗ダイアログの予約状況を解除する
        /// </summary>
        private void CancelReservation()
        {
            // A held destination loses its temp folder. For a save-as its whole root is deleted
            // too, since it was made only for the copy; for output only the temp folder goes.
            if (this.DstProjectForReservation != null)
            {
                this.DstProjectForReservation.DeleteTempFolder();

                if (this.IsSaveAsReservation)
                {
                    FileSystemUtil.SafeDeleteFolder(this.DstProjectForReservation.ProjRootFolder);
                }

                this.DstProjectForReservation = null;
            }

            // The flags are cleared even when no convert dialog is found to notify.
            this.IsSaveReservation = false;
            this.IsSaveAsReservation = false;
            this.IsOutputReservation = false;

            var dlg = App.GetConvertProgressDialog();
            if (dlg == null)
            {
                return;
            }

            ParallelConvertProgressDialogViewModel vm = dlg.DataContext as ParallelConvertProgressDialogViewModel;
            if (vm == null)
            {
                return;
            }

            vm.UpdateReservation(false);
        }

        /// <summary>
        /// Called back by the convert dialog. It runs at most one reserved action, with save ahead
        /// of save-as ahead of output. It does not clear the flags itself: closing the save or
        /// output progress dialog does that through CancelReservation.
        /// </summary>
        public async Task ExecuteReservedProcess(ParallelConvertProgressDialogViewModel _vm)
        {
            if (this.IsSaveReservation)
            {
                await ExecuteReservedSave(_vm);
            }
            else if (this.IsSaveAsReservation)
            {
                await ExecuteReservedSaveAs(_vm);
            }
            else if (this.IsOutputReservation)
            {
                if (this.IsUploadProjector)
                {
                    // Upload and output run synchronously and are not awaited.
                    ExecuteReservedUpload(_vm);
                }
                else
                {
                    ExecuteReservedOutput(_vm);
                }
            }
        }

        /// <summary>
        /// The save progress dialog is closed first, which also clears the reservation; the save
        /// result is then shown through the convert dialog.
        /// </summary>
        private async Task ExecuteReservedSave(ParallelConvertProgressDialogViewModel _vm)
        {
            CloseSaveProgressDialog();

            if (await SaveAsync())
            {
                _vm.ShowModalDialog(() =>
                {
                    App.ShowInformationBox("CONVERT_PROGRESS_DIALOG_STATUS_COMPLETED",
                                           "CONVERT_PROGRESS_DIALOG_RESULT_LIST_HEADER_RESULT",
                                           App.LoadString("PARALLEL_CONVERT_PROJECT_SAVE_MESSAGE_BODY"));
                });
            }
            else
            {
                _vm.ShowModalDialog(() =>
                {
                    App.ShowWarningBox(
                        "EDIT_SAVE_ERROR_MESSAGE_BODY",
                        "EDIT_SAVE_ERROR_MESSAGE_CAPTION"
                    );
                });
            }
        }

        private async Task ExecuteReservedSaveAs(ParallelConvertProgressDialogViewModel _vm)
        {
            // The destination is taken and the field set to null before CloseSaveProgressDialog,
            // so CancelReservation does not delete the folders SaveAs is about to write.
            var dstProject = this.DstProjectForReservation;
            this.DstProjectForReservation = null;

            CloseSaveProgressDialog();

            if (await SaveAs(dstProject))
            {
                _vm.ShowModalDialog(() =>
                {
                    App.ShowInformationBox("CONVERT_PROGRESS_DIALOG_STATUS_COMPLETED",
                                           "CONVERT_PROGRESS_DIALOG_RESULT_LIST_HEADER_RESULT",
                                           App.LoadString("PARALLEL_CONVERT_PROJECT_SAVE_MESSAGE_BODY"));
                });
            }
            else
            {
                _vm.ShowModalDialog(() =>
                {
                    App.ShowWarningBox(
                        "EDIT_SAVE_ERROR_MESSAGE_BODY",
                        "EDIT_SAVE_ERROR_MESSAGE_CAPTION"
                    );
                });
            }
        }

        private void ExecuteReservedOutput(ParallelConvertProgressDialogViewModel _vm)
        {
            // The destination is taken for the same reason. If the output dialog has already
            // closed, only its temp folder is removed and nothing is output.
            var dstProject = this.DstProjectForReservation;
            this.DstProjectForReservation = null;

            if (this.ReservedOutputProgressVM == null)
            {
                dstProject.DeleteTempFolder();

                return;
            }

            // Unsaved data is saved synchronously. On failure the temp folder is deleted, a
            // warning is shown over the convert dialog, and the output dialog marks every
            // destination as an error with a close button.
            if (ProjectData.State != ProjectDataManager.ProjectState.NoEdit)
            {
                if (!this.Save())
                {
                    dstProject.DeleteTempFolder();

                    _vm.ShowModalDialog(() =>
                    {
                        App.ShowWarningBox(
                            "EDIT_SAVE_ERROR_MESSAGE_BODY",
                            "EDIT_SAVE_ERROR_MESSAGE_CAPTION"
                        );
                    });

                    this.ReservedOutputProgressVM.CancelOutputProcess();
                    this.ReservedOutputProgressVM.SetErrorStatusForAllDestination("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_ERROR");
                    this.ReservedOutputProgressVM.SetCloseButtonText();

                    return;
                }
            }

            // Starts the output from the saved project root into the taken destination.
            this.ReservedOutputProgressVM.ControlOutputProject(ProjectData.ProjRootFolder, dstProject);
        }

        /// <summary>
        /// Same as ExecuteReservedOutput but with no destination folder: it uploads the root to the
        /// projectors stored in reservedUploadProjectorList.
        /// </summary>
        private void ExecuteReservedUpload(ParallelConvertProgressDialogViewModel _vm)
        {
            if (this.ReservedOutputProgressVM == null)
            {
                return;
            }

            if (ProjectData.State != ProjectDataManager.ProjectState.NoEdit)
            {
                if (!this.Save())
                {
                    _vm.ShowModalDialog(() =>
                    {
                        App.ShowWarningBox(
                            "EDIT_SAVE_ERROR_MESSAGE_BODY",
                            "EDIT_SAVE_ERROR_MESSAGE_CAPTION"
                        );
                    });

                    this.ReservedOutputProgressVM.CancelOutputProcess();
                    this.ReservedOutputProgressVM.SetErrorStatusForAllDestination("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_ERROR");
                    this.ReservedOutputProgressVM.SetCloseButtonText();

                    return;
                }
            }

            this.ReservedOutputProgressVM.ControlUploadProject(ProjectData.ProjRootFolder);
        }

        /// <summary>
        /// For a save reservation, closing the save dialog clears the reservation and deletes a
        /// save-as destination before the error is shown. For an output reservation, the output
        /// dialog is only set to error; the reservation is cleared when that dialog closes.
        /// </summary>
        public void ReservedProcessExecuteError(ParallelConvertProgressDialogViewModel _vm)
        {
            if (this.IsSaveReservation || this.IsSaveAsReservation)
            {
                CloseSaveProgressDialog();

                _vm.ShowModalDialog(() =>
                {
                    App.ShowErrorBox(
                        "PARALLEL_CONVERT_PROJECT_SAVE_ERROR_MESSAGE_BODY",
                        "EDIT_SAVE_ERROR_MESSAGE_CAPTION"
                    );
                });

                return;
            }

            if (this.IsOutputReservation)
            {
                if (this.ReservedOutputProgressVM != null)
                {
                    this.ReservedOutputProgressVM.CancelOutputProcess();
                    this.ReservedOutputProgressVM.SetErrorStatusForAllDestination("PARALLEL_CONVERT_PROJECT_OUTPUT_ERROR_MESSAGE_BODY");
                    this.ReservedOutputProgressVM.SetCloseButtonText();
                }

                return;
            }
        }

        /// <summary>
        /// A switch auto-saves the tab being left. If that fails, the selection is put back, and if
        /// the command fires again the indices match and nothing happens.
        /// </summary>
        private async void TabSelectionChanged()
        {
            if (this.tab_LoadedIndex != this.Tab_SelectIndex)
            {
                this.PlaylistTabItemViewModel.CloseAvailableContentsFormatsDialog();

                if (!await AutoSaveAsync())
                {
                    this.Tab_SelectIndex = this.tab_LoadedIndex;
                    return;
                }

                this.tab_LoadedIndex = this.Tab_SelectIndex;

                switch (this.tab_LoadedIndex)
                {
                    case 0:
                        this.PlaylistTabItem_IsSelected = true;
                        this.EffectFilterTabItem_IsSelected = false;
                        this.TimeTableTabItem_IsSelected = false;
                        break;

                    case 1:
                        this.PlaylistTabItem_IsSelected = false;
                        this.EffectFilterTabItem_IsSelected = true;
                        this.TimeTableTabItem_IsSelected = false;
                        break;

                    case 2:
                        this.PlaylistTabItem_IsSelected = false;
                        this.EffectFilterTabItem_IsSelected = false;
                        this.TimeTableTabItem_IsSelected = true;
                        // Only the time-table tab is refreshed when it is entered.
                        this.TimeTableTabItemViewModel.Refresh();
                        break;
                }
            }
        }

        /// <summary>
        /// Writes app config. newProjectFolder is set only for a new project, to the root's parent,
        /// e.g. C:\Work\ProjA gives C:\Work. The recent-folder list and the playlist's contents tab
        /// index are updated on every call before the export.
        /// </summary>
        private void ExportConfigData(string projRootFolder)
        {
            AppConfigDataManager configMgr = AppConfigDataManager.GetInstance();
            if (this.IsNewProject)
            {
                configMgr.configData.newProjectFolder = System.IO.Path.GetDirectoryName(projRootFolder);
            }
            configMgr.RecentFolderListUpdate(projRootFolder);
            configMgr.configData.playlistContentsTab = this.PlaylistTabItemViewModel.ContentsTab_SelectedIndex;
            configMgr.Export();
        }

        /// <summary>
        /// Discards the playlist and filter edits after closing the convert progress dialog, then
        /// deletes the temp folder, and the root for a new project. Errors from the deletions are
        /// logged and swallowed; errors from the earlier calls propagate.
        /// </summary>
        private void CancelEdit()
        {
            this.PlaylistTabItemViewModel.CloseConvertProgressDialog();

            this.PlaylistTabItemViewModel.CancelEdit();
            this.EffectFilterTabItemViewModel.CancelEdit();

            try
            {
                ProjectData.DeleteTempFolder();

                if (this.IsNewProject)
                {
                    FileSystemUtil.SafeDeleteFolder(ProjectData.ProjRootFolder);
                }
            }
            catch (Exception e)
            {
                App.LogException(e);
            }
        }

        /// <summary>
        /// Saves the tab that is being left, chosen by tab_LoadedIndex. The playlist saves
        /// asynchronously with true; the filter saves synchronously; the time table and index -1
        /// need nothing and return true.
        /// </summary>
        private async Task<bool> AutoSaveAsync()
        {
            switch (tab_LoadedIndex)
            {
                case 0:
                    return await this.PlaylistTabItemViewModel.AutoSaveAsync(true);

                case 1:
                    return this.EffectFilterTabItemViewModel.Save();

                default:
                    return true;
            }
        }

        /// <summary>
        /// The time table always reports false here; its changes reach the project state through
        /// ModifiedEvent instead.
        /// </summary>
        private bool IsTabEditting
        {
            get
            {
                switch (this.tab_LoadedIndex)
                {
                    case 0:
                        return this.PlaylistTabItemViewModel.IsEdit;

                    case 1:
                        return this.EffectFilterTabItemViewModel.IsEdit;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Shared handler for tab ModifiedEvents and resolution changes.
        /// </summary>
        private void OnModelModified(object _sender, EventArgs _e)
        {
            ProjectData.SetEditState();
        }

        public ProjectorResolution[] ResolutionTable
        {
            get => ProjectorResolution.Table;
        }

        /// <summary>
        /// Backed by the playlist view model's CurrentResolution, passed by ref. The project is
        /// marked as edited only when the new value differs from ProjectData.Resolution, so
        /// LoadProjectData can assign the loaded resolution without marking an edit.
        /// </summary>
        public ProjectorResolution ResolutionSelectedItem
        {
            get { return this.PlaylistTabItemViewModel.CurrentResolution; }
            set 
            {
                if (SetProperty(ref this.PlaylistTabItemViewModel.CurrentResolution, value))
                {
                    if(ProjectData.Resolution != value)
                    {
                        OnModelModified(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Loads a project in a fixed order: playlist init, new-project flag, drive check, project
        /// data, resolution, tab inits, then tab 0. An exception from ProjectData.Load propagates
        /// without cleanup; failures in the tab inits cancel the edit and are rethrown.
        /// </summary>
        public void LoadProjectData(string projRootFolder, ProjectInfo info, bool isNewProject)
        {
            this.PlaylistTabItemViewModel.Init();

            this.IsNewProject = isNewProject;

            try
            {
                // Any failure to query the drive, such as a root that DriveInfo does not accept,
                // is caught and treated as not removable.
                var srcDriveInfo = new DriveInfo(Path.GetPathRoot(projRootFolder));

                if (srcDriveInfo.DriveType == DriveType.Removable)
                {
                    this.DriveIsRemovable = true;
                }
                else
                {
                    this.DriveIsRemovable = false;
                }
            }
            catch
            {
                this.DriveIsRemovable = false;
            }

            ProjectData.Load(projRootFolder, info, isNewProject);
            this.ResolutionSelectedItem = ProjectData.Resolution;
            try
            {
                this.PlaylistTabItemViewModel.LoadProjectData();
                this.EffectFilterTabItemViewModel.Init(ProjectData.CustomFilter_List, ProjectData);
                this.TimeTableTabItemViewModel.Init(ProjectData.ScheduleList, ProjectData.GroupList, ProjectData);

                // Both indices are set together so that tab_LoadedIndex leaves -1 and the next
                // TabSelectionChanged sees no change.
                tab_LoadedIndex = 0;
                Tab_SelectIndex = 0;
            }
            catch
            {
                CancelEdit();
                throw;
            }
        }

        /// <summary>
        /// A cancel in the pseudo-modal save progress dialog closes it and clears the reservation
        /// through CloseSaveProgressDialog.
        /// </summary>
        private void ShowSaveProjectProgressDialog()
        {
            var vm = new SaveProjectProgressDialogViewModel();
            vm.Cancelled += SaveProjectProgressDialog_Cancelled;

            App.ShowPseudoModalDialog(new SaveProjectProgressDialog { DataContext = vm });
        }

        private void SaveProjectProgressDialog_Cancelled(object _sender, EventArgs _e)
        {
            CloseSaveProgressDialog();
        }

        /// <summary>
        /// Closing the save dialog always clears the reservation too; both the cancel handler and
        /// the reserved save paths go through here.
        /// </summary>
        private void CloseSaveProgressDialog()
        {
            App.ClosePseudoModalDialog();
            CancelReservation();
        }

        /// <summary>
        /// The view model is stored for the reserved output. Folder output shows
        /// DstProjectForReservation's root, which SetOutputReservation set just before.
        /// </summary>
        private void ShowOutputProjectProgressDialog(string projName)
        {
            this.ReservedOutputProgressVM = new ReservedOutputProjectProgressDialogViewModel(projName, IsUploadProjector,
                                                                                             dlgOutputProgress.CreateDialog<NetworkProjectorAuthenticationDialog>());
            this.ReservedOutputProgressVM.CloseEvent += ReservedOutputProgressDialog_CloseDialog;

            if (this.IsUploadProjector)
            {
                this.ReservedOutputProgressVM.SetOutputProjectorInfo(this.reservedUploadProjectorList);
            }
            else
            {
                this.ReservedOutputProgressVM.SetOutputDestinationInfo(this.DstProjectForReservation.ProjRootFolder);
            }

            App.ShowPseudoModalDialog(new ReservedOutputProjectProgressDialog { DataContext = this.ReservedOutputProgressVM });
        }

        /// <summary>
        /// Clears the reservation, deleting a destination's temp folder if one is still held, and
        /// drops the view model so a later reserved output does nothing.
        /// </summary>
        private void ReservedOutputProgressDialog_CloseDialog(object _sender, DialogResultEventArgs _e)
        {
            App.ClosePseudoModalDialog();
            CancelReservation();

            this.ReservedOutputProgressVM = null;
        }
    }
}
