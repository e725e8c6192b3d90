/*
 * Drives the dialog that exports an opened project, either by copying it to a removable drive or
 * by handing it to a follow-up dialog that picks network projectors for upload. Two mutually
 * exclusive mode flags set the export button's text and whether it is enabled, and the drive
 * selection also enables or disables that button. A device-change handler refreshes the drive
 * list, leaving out the source project's own drive. On export, drive mode checks free space, asks
 * before overwriting, writes pending project updates into the source, and locks a temporary folder
 * on the destination. It then either closes at once or runs the progress dialog and removes that
 * folder afterwards.
 */
using ContentsManagementApp.Model;
using ContentsManagementApp.View;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ContentsManagementApp.ViewModel
{
    class OutputProjectDialogViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Project file export dialog
        /// </summary>

        #region Properties for binding
        //Export button
        public ICommand OutputButtonClickCommand { get; set; }
        //Cancel button
        public DelegateCommand CancelButtonClickCommand { get; private set; }

        //Project root folder of contents data output source
        public string SrcProjRootFolder { get; private set; }
        //Project name to create in output destination
        public string ProjectName { get; private set; }


        //Export button text
        private string exportButtonText;
        /// <summary>
        /// Raises change notification so the bound button label follows the chosen export mode.
        /// </summary>
        public string ExportButtonText
        {
            get { return exportButtonText; }
            set
            {
                SetProperty(ref exportButtonText, value);
            }
        }

        //Selected output destination
        private string outputDrive;
        public string OutputDrive_SelectedItem
        {
            get { return outputDrive; }
            // Any non-empty drive enables the export button, whichever mode is checked; clearing
            // the selection disables it.
            set
            {
                SetProperty(ref outputDrive, value);
                if ((value == null) || (value == ""))
                {
                    OutputButton_IsEnabled = false;
                }
                else
                {
                    OutputButton_IsEnabled = true;
                }
            }
        }
        //Output destination list
        private ObservableCollection<string> outputDrive_List;
        public ObservableCollection<string> OutputDrive_List
        {
            get { return outputDrive_List; }
            set { SetProperty(ref outputDrive_List, value); }
        }

        //By folderExportbutton
        private bool exportDrive_IsChecked;
        /// <summary>
        /// Only setting this to true acts: it switches the label to the output text and enables the
        /// button just when a drive is selected, so a mode change never enables export without a
        /// destination.
        /// </summary>
        public bool ExportDrive_IsChecked
        {
            get { return exportDrive_IsChecked; }
            set
            {
                SetProperty(ref exportDrive_IsChecked, value);
                if (exportDrive_IsChecked)
                {
                    ExportButtonText = App.LoadString("COMMON_BUTTON_OUTPUT");
                    if (string.IsNullOrEmpty(OutputDrive_SelectedItem))
                    {
                        OutputButton_IsEnabled = false;
                    }
                    else
                    {
                        OutputButton_IsEnabled = true;
                    }
                }
            }
        }
        //Upload by ProjectorExportbutton
        private bool exportNetworkProjector_IsChecked;
        /// <summary>
        /// Checking network mode always enables the button, because the destination is picked in
        /// the follow-up dialog, not in the drive list.
        /// </summary>
        public bool ExportNetworkProjector_IsChecked
        {
            get { return exportNetworkProjector_IsChecked; }
            set
            {
                SetProperty(ref exportNetworkProjector_IsChecked, value);
                if (ExportNetworkProjector_IsChecked)
                {
                    ExportButtonText = App.LoadString("OUTPUT_PROJECT_DIALOG_NEXT_BUTTON_TEXT");
                    OutputButton_IsEnabled = true;
                }
            }
        }

        //Output destination list
        private bool outputDriveList_IsEnabled;
        /// <summary>
        /// Disabled when no removable drive other than the source's is available, so the user
        /// cannot open an empty list.
        /// </summary>
        public bool OutputDriveList_IsEnabled
        {
            get { return outputDriveList_IsEnabled; }
            set { SetProperty(ref outputDriveList_IsEnabled, value); }
        }

        //Export button
        private bool outputButton_IsEnabled;
        public bool OutputButton_IsEnabled
        {
            get { return outputButton_IsEnabled; }
            set { SetProperty(ref outputButton_IsEnabled, value); }
        }
        #endregion

        //Project root folder of export destination
        public ProjectFolderManager OutputProjectFolder { get; private set; }

        /// <summary>
        /// Tells the caller which mode produced a true dialog result; it is set when export starts,
        /// before the outcome is known.
        /// </summary>
        public bool IsUploadProjector { get; private set; }

        /// <summary>
        /// Filled only when the network dialog returns true, with the projectors chosen there.
        /// </summary>
        public List<NetworkProjectorInfo> UploadProjector_List { get; private set; }

        #region Private variable for process
        /// <summary>
        /// Pending project changes; when not null they are written into the source project before a
        /// drive export.
        /// </summary>
        private ProjectInfo _updateProjectInfo;
        private IDialogService _dlgOutputProgress;
        private IDialogService _dlgOutputProjectToNetwork;
        #endregion

        /// <summary>
        /// Either dialog service may be null; a null progress dialog makes drive export close right
        /// after preparing the destination.
        /// </summary>
        public OutputProjectDialogViewModel(string projectName, string srcProjRootFolder, ProjectInfo updateInfo, IDialogService dlgOutputProjectToNetwork, IDialogService dlgOutputProgress)
        {
            this.ProjectName = projectName;
            this.SrcProjRootFolder = srcProjRootFolder;
            this._updateProjectInfo = updateInfo;
            this._dlgOutputProgress = dlgOutputProgress;
            this._dlgOutputProjectToNetwork = dlgOutputProjectToNetwork;

            // Stays null until a drive export has locked a destination folder.
            OutputProjectFolder = null;
            IsUploadProjector = false;

            //By folderExport
            ExportDrive_IsChecked = true;
            //Upload by ProjectorExport
            ExportNetworkProjector_IsChecked = false;



            // The mode flags are set above before any drive is listed, so the button starts
            // disabled with the output label.
            OutputButtonClickCommand = new DelegateCommand(OutputButtonClicked);
            CancelButtonClickCommand = new DelegateCommand(CancelButtonClicked);

            // The list must exist before SetOutputDriveList, which clears and refills it.
            OutputDrive_List = new ObservableCollection<string>();

            UploadProjector_List = new List<NetworkProjectorInfo>();

            SetOutputDriveList();
        }

        /// <summary>
        /// Rebuilds the removable drive list and, where it can, keeps the user's earlier choice.
        /// </summary>
        private void SetOutputDriveList()
        {
            // Remembered before Clear so the same drive can be reselected if it is still attached
            // after the refresh.
            var _oldOutputDrive_SelectedItem = OutputDrive_SelectedItem;

            OutputDrive_List.Clear();
            // The comparison ignores case, so a drive string equal to SrcProjRootFolder apart from
            // letter case is still left out and a project is never exported onto its own source
            // drive.
            OutputDrive_List.AddRange(FileSystemUtil.GetRemovableDriveList().Where(x => string.Compare(x, SrcProjRootFolder, true) != 0));

            // If the old drive has gone, the selection is not reassigned here.
            if (OutputDrive_List.Where(x => x == _oldOutputDrive_SelectedItem).Count() > 0)
            {
                OutputDrive_SelectedItem = _oldOutputDrive_SelectedItem;
            }
            if (0 < OutputDrive_List.Count())
            {
                OutputDriveList_IsEnabled = true;
            }
            else
            {
                OutputDriveList_IsEnabled = false;
            }

        }

        /// <summary>
        /// Signature matches an EventHandler, so it can be subscribed directly to a device-change
        /// event.
        /// </summary>
        public void DeviceChanged(object _sender, EventArgs _e)
        {
            SetOutputDriveList();
        }

        /// <summary>
        /// Cancel button click event processing
        /// </summary>
        public void CancelButtonClicked()
        {
            this.CloseDialog(false);
        }

        /// <summary>
        /// Export button click event processing
        /// </summary>
        public void OutputButtonClicked()
        {
            // Drive mode exports here; otherwise the network dialog runs, and this dialog closes
            // only if that dialog returns true, so a cancel there leaves this one open.
            if (ExportDrive_IsChecked == true)
            {
                IsUploadProjector = false;
                ExportProjectToDrive();
            }
            else
            {
                IsUploadProjector = true;
                var ViewModel = new OutputProjectToNetworkPJDialogViewModel(SrcProjRootFolder, _updateProjectInfo, _dlgOutputProgress);
                // Init must run before the dialog is shown.
                ViewModel.Init();
                if (this._dlgOutputProjectToNetwork.ShowDialog(ViewModel))
                {
                    // With a progress dialog, true means the upload succeeded; without one, the
                    // caller uploads to the copied projector list.
                    this.UploadProjector_List.AddRange(ViewModel.UploadProjector_List);
                    this.CloseDialog(true);
                }
            }
        }

        /// <summary>
        /// By folderExportTo
        /// </summary>
        private void ExportProjectToDrive()
        {
            // Resource key, not display text; every warning below shows it as the caption.
            string _errorMessageCaption = "OUTPUT_PROJECT_DIALOG_OUTPUT_ERROR_MESSAGE_CAPTION";


            //Free space check
            try
            {
                // Both the existing project's size on the destination and the new project's size
                // are passed, so the free-space check can account for the space the replaced
                // project frees.
                var _oldProjectDataSize = ProjectFolderManager.GetExistingProjectSize(OutputDrive_SelectedItem);
                var _newProjectDataSize = ProjectFolderManager.GetNewProjectSize(SrcProjRootFolder);
                if (!FileSystemUtil.CheckFreeSpaceOfOutput(OutputDrive_SelectedItem, _oldProjectDataSize, _newProjectDataSize))
                {
                    App.ShowWarningBox("COMMON_ERROR_MESSAGE_FREE_SPACE", _errorMessageCaption, OutputDrive_SelectedItem);
                    return;
                }
            }
            catch (Exception ex)
            {
                // A failure while measuring sizes is logged and reported as a free-space problem,
                // and export stops.
                App.LogException(ex);
                App.ShowWarningBox("COMMON_ERROR_MESSAGE_FREE_SPACE", _errorMessageCaption, OutputDrive_SelectedItem);
                return;
            }

            // A false result means the user declined to overwrite; the dialog stays open for
            // another choice.
            if (!OutputPathCheck(OutputDrive_SelectedItem))
            {
                return;
            }

            if (_updateProjectInfo != null)
            {
                try
                {
                    // The wait cursor is cleared in finally, so a failed update does not leave it
                    // showing.
                    Mouse.OverrideCursor = Cursors.Wait;
                    ProjectDataManager.UpdateProject(SrcProjRootFolder, this._updateProjectInfo);
                }
                catch (Exception ex)
                {
                    App.LogException(ex);
                    // Export stops if the source cannot be updated, so an outdated project is
                    // never copied.
                    App.ShowErrorBox("COMMON_ERROR_MESSAGE_BODY_FILE_ACCESS", _errorMessageCaption, "");
                    return;
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }

            try
            {
                // Reset to null on failure, so callers never see a manager whose temporary folder
                // was not created.
                OutputProjectFolder = new ProjectFolderManager(this.ProjectName, OutputDrive_SelectedItem);
                OutputProjectFolder.CreateLockedTempFolder();
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                App.ShowWarningBox("COMMON_PROJECT_EXPORT_ERROR_MESSAGE_BODY_CAN_NOT_EXPORT", _errorMessageCaption, "");
                OutputProjectFolder = null;
                return;
            }

            OutputProjectProgressDialogViewModel _vm = null;
            // Without a progress dialog, this dialog closes with true and OutputProjectFolder,
            // with its locked temporary folder, stays set for the caller to use.
            if (_dlgOutputProgress == null)
            {
                //Project name update processing is completed
                CloseDialog(true);
            }
            else
            {
                // The view model is told the destination drive and the source folder before it is
                // shown.
                _vm = new OutputProjectProgressDialogViewModel(null);
                _vm.SetOutputDestinationInfo(OutputDrive_SelectedItem);
                _vm.ControlOutputProject(SrcProjRootFolder);

                try
                {
                    // The progress dialog's result becomes this dialog's result.
                    this.CloseDialog(_dlgOutputProgress.ShowDialog(_vm));
                }
                finally
                {
                    // Runs even if the progress dialog throws, so the destination's temporary
                    // folder is removed and the manager is cleared.
                    OutputProjectFolder.DeleteTempFolder();
                    OutputProjectFolder = null;
                }
            }            
        }

        /// <summary>
        /// Confirmation of project export
        /// </summary>
        /// <param name="dstProjRootFolder"></param>
        /// <returns></returns>
        private bool OutputPathCheck(string dstProjRootFolder)
        {
            //Does the project folder exist?
            if (System.IO.Directory.Exists(ProjectFolderManager.GetProjectorFolder(dstProjRootFolder)))
            {
                // Returns true to go on with export and false to stop: true when no project folder
                // exists at the destination, when building the message fails, or when the user
                // confirms with OK.
                string _message;
                try
                {
                    // The message gives the existing-project text, the destination path and the
                    // existing project's name, each on its own line.
                    _message = App.LoadString("OUTPUT_PROJECT_DIALOG_DELETE_EXISTING_PROJECT_QUESTION_MESSAGE_BODY_EXISTING");
                    _message += "\n";
                    _message += dstProjRootFolder;
                    _message += "\n";
                    _message += App.LoadString("COMMON_PROJECT_NAME");
                    _message += ":";
                    _message += AutoStartSfc.LoadProjectName(dstProjRootFolder);
                }
                catch (Exception)
                {
                    //In the case of XML parsing error, overwriting confirmation is not performed
                    return true;
                }

                // Cancel is passed as the default result, so dismissing the box without a choice
                // falls through to false.
                var _caption = App.LoadString("OUTPUT_PROJECT_DIALOG_DELETE_EXISTING_PROJECT_QUESTION_MESSAGE_CAPTION");
                //When there are existing projects in the output destination
                //Project deletion question dialog display
                var _result = App.ShowMessageBox(_message, _caption, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                if (_result == MessageBoxResult.OK)
                {
                    //Continue output process
                    return true;
                }
                //Suspend processing of output
                //The export project dialog remains displayed
                return false;
            }
            // No project folder at the destination, so there is nothing to overwrite.
            return true;
        }
    }
}
