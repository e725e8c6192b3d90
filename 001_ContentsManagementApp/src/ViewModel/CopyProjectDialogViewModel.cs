/*
 * Backs a dialog that collects a save folder and a project name for copying a project. The folder
 * comes from the default loaded by CreateProjectManager, from the folder picker service, or from
 * typing. Whenever the folder really changes, a project name that is still a default one is
 * regenerated for the new folder, while a name the user chose is left alone.
 * focusInputSaveFolderPath holds the folder text from when the box gained focus, so that losing
 * focus can tell whether it changed. Create runs three checks in order and closes with true only
 * when all pass; Cancel closes with false.
 */
using ContentsManagementApp.Model;
using ContentsManagementApp.View;
using Prism.Commands;
using System;
using System.IO;

namespace ContentsManagementApp.ViewModel
{
    internal class CopyProjectDialogViewModel : DialogViewModelBase
    {
        /// <summary>
        /// The name passed in by the caller. It is kept to recognise whether ProjectName is still a
        /// generated default and to build new defaults from it.
        /// </summary>
        private string defaultProjectName;
        private IOpenFolderDialogService dlgOpenFolder;

        /// <summary>
        /// Snapshot taken in SaveFolderPath_GotKeyboardFocus and compared when focus leaves the
        /// box.
        /// </summary>
        private string focusInputSaveFolderPath;

        /* EventHandler */
        public DelegateCommand BrowseButtonClickCommand { get; private set; }
        public DelegateCommand CreateButtonClickCommand { get; private set; }
        public DelegateCommand CancelButtonClickCommand { get; private set; }
        public DelegateCommand SaveFolderPath_TextBox_PreviewLostKeyboardFocus { get; private set; }
        public DelegateCommand SaveFolderPath_TextBox_GotKeyboardFocus { get; private set; }

        private string projectName;
        public string ProjectName
        {
            get { return projectName; }
            set { this.SetProperty(ref projectName, value); }
        }

        private string saveFolderPath;
        public string SaveFolderPath
        {
            get { return saveFolderPath; }
            set
            {
                // A value that CheckMaxLength rejects is dropped without a change notification, so
                // the property keeps the previous path.
                if (FilePathUtil.CheckMaxLength(value, "UTF-8", 255))
                {
                    SetProperty(ref saveFolderPath, value);
                }
            }
        }
        
        /// <summary>
        /// Set to true by CreateButtonClicked to move focus to the name field after a name or path
        /// check fails.
        /// </summary>
        private bool projectName_IsFocused;
        public bool ProjectName_IsFocused
        {
            get { return projectName_IsFocused; }
            set { this.SetProperty(ref projectName_IsFocused, value); }
        }

        /// <summary>
        /// Set to true by CreateButtonClicked to move focus to the folder field after the folder
        /// check fails.
        /// </summary>
        private bool savedFolderPath_IsFocused;
        public bool SavedFolderPath_IsFocused
        {
            get { return savedFolderPath_IsFocused; }
            set { this.SetProperty(ref savedFolderPath_IsFocused, value); }
        }


        public CopyProjectDialogViewModel(string _projectName, IOpenFolderDialogService _dlgOpenFolder)
        {
            dlgOpenFolder = _dlgOpenFolder;

            BrowseButtonClickCommand = new DelegateCommand(BrowseButtonClicked);
            CreateButtonClickCommand = new DelegateCommand(CreateButtonClicked);
            CancelButtonClickCommand = new DelegateCommand(CancelButtonClicked);
            SaveFolderPath_TextBox_PreviewLostKeyboardFocus = new DelegateCommand(SaveFolderPath_PreviewLostKeyboardFocus);
            SaveFolderPath_TextBox_GotKeyboardFocus = new DelegateCommand(SaveFolderPath_GotKeyboardFocus);


            this.defaultProjectName = _projectName;
            // The folder is loaded before the name because GetDefaultProjectName uses the folder
            // to produce the default.
            SaveFolderPath = CreateProjectManager.LoadDefaultProjectFolderPath();
            ProjectName = CreateProjectManager.GetDefaultProjectName(SaveFolderPath, _projectName); 
        }

        public void BrowseButtonClicked()
        {
            // The picker opens at the current folder. A cancelled picker leaves both folder and
            // name as they were.
            if (!dlgOpenFolder.ShowDialog(this.SaveFolderPath))
            {
                return;
            }

            // Compared before the assignment, which would make the two values equal.
            bool isChanged = this.SaveFolderPath != dlgOpenFolder.SelectedFolder;

            this.SaveFolderPath = dlgOpenFolder.SelectedFolder;

            // フォルダを変えたらデフォルトプロジェクト名を再検索する必要があるため、分岐させ再検索し直す
            // プロジェクト名に任意の名前、またはデフォルト以外の名前を入れていた場合は処理を変えない
            if (isChanged &&
                CreateProjectManager.IsDefaultProjectName(this.ProjectName, this.defaultProjectName))
            {
                this.ProjectName = CreateProjectManager.GetDefaultProjectName(this.SaveFolderPath, this.defaultProjectName);
            }
        }

        /// <summary>
        /// Regenerates the default name for a typed folder only when three things hold: the text
        /// differs from its value when focus was gained, it names an existing directory, and the
        /// current name is still a default. A typed path that does not exist leaves the name
        /// unchanged.
        /// </summary>
        public void SaveFolderPath_PreviewLostKeyboardFocus()
        {
            // 以前入力されていたフォルダパスと同じであったら処理を行わない
            if (focusInputSaveFolderPath == SaveFolderPath)
            {
                return;
            }

            // 入力されたフォルダパスが実在していたら、必要に応じてデフォルトプロジェクト名を再検索し変更する
            // プロジェクト名に任意の名前、またはデフォルト以外の名前を入れていた場合は処理を変えない
            if (!Directory.Exists(SaveFolderPath))
            {
                return;
            }

            if (CreateProjectManager.IsDefaultProjectName(this.ProjectName, this.defaultProjectName))
            {
                this.ProjectName = CreateProjectManager.GetDefaultProjectName(this.SaveFolderPath, this.defaultProjectName);
            }
        }

        public void SaveFolderPath_GotKeyboardFocus()
        {
            focusInputSaveFolderPath = SaveFolderPath;
        }

        private void CancelButtonClicked()
        {
            // ダイアログを閉じる
            CloseDialog(false);
        }

        /// <summary>
        /// The checks run folder, then name, then folder and name combined. The first failure shows
        /// its message, moves focus to the folder field (first check) or the name field (other
        /// two), and keeps the dialog open.
        /// </summary>
        public void CreateButtonClicked()
        {
            string errorCaption = "COPY_PROJECT_ERROR_MESSAGE_CAPTION";
            string errorMessage = "";

            if(!CreateProjectManager.SaveFolderPathCheck(this.SaveFolderPath, out errorMessage))
            {
                App.ShowWarningBox(errorMessage, errorCaption, "");
                this.SavedFolderPath_IsFocused = true;
                return;
            }

            if (!CreateProjectManager.ProjectNameCheck(this.ProjectName, out errorMessage))
            {
                App.ShowWarningBox(errorMessage, errorCaption, "");
                this.ProjectName_IsFocused = true;
                return;
            }

            if (!CreateProjectManager.ProjectPathCheck(this.SaveFolderPath, this.ProjectName, out errorMessage))
            {
                App.ShowWarningBox(errorMessage, errorCaption, "");
                this.ProjectName_IsFocused = true;
                return;
            }
            
            //ダイアログを閉じる
            CloseDialog(true);
        }
    }
}
