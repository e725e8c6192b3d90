/*
 * Backs the new project page. It proposes a save folder and a default project name and offers the
 * projector resolutions. On create, it validates the inputs, makes the project folder and raises
 * CreateProjectEvent with the full project path and a new ProjectInfo. The default name is derived
 * from the folder. When the folder changes, by browsing or by editing the text box, a name that
 * still looks like a default one is regenerated for the new folder, and a name the user typed is
 * kept. A validation failure sets the focus flag of the field at fault and shows a warning with
 * the resource key the check returned.
 */
using ContentsManagementApp.Model;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.IO;

namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// 新規プロジェクト作成画面のデータコンテクスト
    /// </summary>
    class NewProjectPageViewModel : BindableBase
    {
        /// <summary>
        /// プロジェクト作成イベントハンドラ定義
        /// </summary>
        /// 
        /// <param name="projRootFolder">プロジェクトルートフォルダパス</param>
        /// <param name="proj">プロジェクト情報</param>
        public delegate void CreateProjectEventHandler(string projRootFolder, ProjectInfo proj);

        /// <summary>
        /// プロジェクト作成イベント
        /// </summary>
        public event CreateProjectEventHandler CreateProjectEvent;

        /// <summary>
        /// 作成ボタンのクリックイベント用のコマンド
        /// </summary>
        public DelegateCommand CreateButtonClickCommand { get; private set; }

        /// <summary>
        /// 参照ボタンのクリックイベント用のコマンド
        /// </summary>
        public DelegateCommand BrowseButtonClickCommand { get; private set; }

        /// <summary>
        /// 保存先PATHを選択時にフォーカスが外れた直後に呼ばれる用のコマンド
        /// </summary>
        public DelegateCommand SaveFolderPath_TextBox_PreviewLostKeyboardFocus { get; private set; }

        /// <summary>
        /// 保存先PATHを選択時にフォーカスを当てた直後に呼ばれる用のコマンド
        /// </summary>
        public DelegateCommand SaveFolderPath_TextBox_GotKeyboardFocus { get; private set; }

        /// <summary>
        /// プロジェクト名の入力バインディング先
        ///</summary>
        private string projectName;
        /// <summary>
        /// プロジェクト名の入力バインディング先
        ///</summary>
        public string ProjectName
        {
            get { return projectName; }
            set { SetProperty(ref projectName, value); }
        }

        /// <summary>
        /// フォルダパスの入力バインディング先
        ///</summary>
        private string saveFolderPath;
        /// <summary>
        /// フォルダパスの入力バインディング先
        ///</summary>
        public string SaveFolderPath
        {
            get { return saveFolderPath; }
            set
            {
                // Values rejected by FilePathUtil.CheckMaxLength, called with UTF-8 and 255, are
                // dropped with no change notification, so the property keeps its previous value.
                if (FilePathUtil.CheckMaxLength(value, "UTF-8", 255)) {
                    SetProperty(ref saveFolderPath, value);
                }
            }
        }

        /// <summary>
        /// プロジェクト名の枠のフォーカス状態の入力バインディング先
        ///</summary>
        private bool projectName_IsFocused;
        /// <summary>
        /// プロジェクト名の枠のフォーカス状態の入力バインディング先
        ///</summary>
        public bool ProjectName_IsFocused
        {
            get { return projectName_IsFocused; }
            set { SetProperty(ref projectName_IsFocused, value); }
        }

        /// <summary>
        /// フォルダパスの枠のフォーカス状態のインプット
        ///</summary>
        private bool saveFolderPath_IsFocused;
        /// <summary>
        /// フォルダパスの枠のフォーカス状態のインプット
        ///</summary>
        public bool SaveFolderPath_IsFocused
        {
            get { return saveFolderPath_IsFocused; }
            set { SetProperty(ref saveFolderPath_IsFocused, value); }
        }

        /// <summary>
        /// 解像度の配列の入力バインディング先
        ///</summary>
        public ProjectorResolution[] ResolutionTable { get { return ProjectorResolution.Table; } }

        /// <summary>
        /// 解像度の選択バインディング先
        /// </summary>
        private ProjectorResolution _resolutionSelectedItem;
        /// <summary>
        /// 解像度の選択バインディング先
        /// </summary>
        public ProjectorResolution ResolutionSelectedItem
        {
            get {
                return _resolutionSelectedItem;
            }
            set { SetProperty(ref _resolutionSelectedItem, value); }
        }

        /// <summary>
        /// 最後にフォーカスが当たった入力した文字を記憶する変数
        /// </summary>
        private String focusInputSaveFolderPath;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NewProjectPageViewModel()
        {
            CreateButtonClickCommand = new DelegateCommand(CreateButtonClicked);
            BrowseButtonClickCommand = new DelegateCommand(BrowseButtonClicked);
            SaveFolderPath_TextBox_PreviewLostKeyboardFocus = new DelegateCommand(SaveFolderPath_PreviewLostKeyboardFocus);
            SaveFolderPath_TextBox_GotKeyboardFocus = new DelegateCommand(SaveFolderPath_GotKeyboardFocus);

            // The page starts filled with the configured default folder, a name derived from it
            // and the last used resolution.
            LoadDefaultProject();
        }

        /// <summary>
        /// デフォルトのプロジェクト情報を読み込み
        /// </summary>
        public void LoadDefaultProject()
        {
            // The folder is loaded first because the default project name is computed from that
            // folder.
            this.SaveFolderPath = CreateProjectManager.LoadDefaultProjectFolderPath();
            string defaultProjectName = App.LoadString("NEW_PROJECT_DEFAULT_PROJECT_NAME");
            this.ProjectName = CreateProjectManager.GetDefaultProjectName(this.SaveFolderPath, defaultProjectName);
            
            // 最後に選択した解像度を選択状態にする
            AppConfigData configData = AppConfigDataManager.GetInstance().configData;
            // Restores the resolution stored in config by the last successful CreateButtonClicked.
            this.ResolutionSelectedItem = ProjectorResolution.ParseXML(configData.projectorResolution);
        }

        /// <summary>
        /// 作成ボタンのクリックイベント
        /// </summary>
        public void CreateButtonClicked()
        {
            string messageKey = ""; // 表示するメッセージのリソースキー

            // 次画面へ遷移する
            if (!CreateProject(out messageKey))
            {
                // CreateProject has already set the focus flag of the failing field, so only the
                // message is shown here, and the config and the event are skipped.
                App.ShowWarningBox(messageKey, "CREATE_PROJECT_ERROR_MESSAGE_CAPTION");
                return;
            }

            AppConfigData configData = AppConfigDataManager.GetInstance().configData;

            // 最後に選択した解像度を保存する
            ProjectorResolution selectedResolution = ResolutionSelectedItem;
            // The resolution is written to the shared config data only after the checks and the
            // folder creation have succeeded.
            configData.projectorResolution = selectedResolution.ElementName;

            // プロジェクト情報の作成
            ProjectInfo projInfo = new ProjectInfo();
            // The project type comes from config. The event carries SaveFolderPath joined with
            // ProjectName, which is the folder CreateProject has just created.
            projInfo.Version = ProjectInfo.CurrentVersion;              // プロジェクト情報のバージョン
            projInfo.ProjectName = this.ProjectName;                    // プロジェクト名
            projInfo.Resolution = ResolutionSelectedItem;              // 解像度
            // プロジェクトの種別
            projInfo.MovieType = AcceptableMovieInfo.GetInstance(configData.projectType);

            // プロジェクト作成イベント発生
            this.CreateProjectEvent?.Invoke(Path.Combine(this.SaveFolderPath, this.ProjectName), projInfo);
        }

        /// <summary>
        /// 新規プロジェクトを作成する
        /// </summary>
        /// 
        /// <param name="idMessage">メッセージダイアログに渡す文言のリソースID文字列格納先</param>
        bool CreateProject(out string idMessage)
        {
            // プロジェクト作成
            try {
                // 作成先フォルダの存在チェックを行い、存在しなければisFocusを設定して
                // 無効な入力であることをフォーカスでお知らせする
                if (!CreateProjectManager.SaveFolderPathCheck(this.SaveFolderPath, out idMessage))
                {
                    // The checks run in a fixed order, folder first, then name, then the combined
                    // path, and stop at the first failure. Each check leaves its resource key in
                    // idMessage, and this one flags the folder box.
                    this.SaveFolderPath_IsFocused = true;
                    return false;
                }
                // プロジェクト名に禁止文字列が入っていないかの
                // チェックを行い問題があれば警告ダイアログを表示
                if (!CreateProjectManager.ProjectNameCheck(this.ProjectName, out idMessage))
                {
                    this.ProjectName_IsFocused = true;
                    return false;
                }
                // 入力されたプロジェクト名でパスの作成を行い、
                // 結果が繋がらないパスなどで正常にパスの作成が出来なければ
                // 警告ダイアログを表示
                if (!CreateProjectManager.ProjectPathCheck(
                            this.SaveFolderPath, this.ProjectName, out idMessage))
                {
                    // A failure of the combined path is shown on the name field, because the
                    // folder alone has already passed its check.
                    this.ProjectName_IsFocused = true;
                    return false;
                }
                // プロジェクト保存ディレクトリの作成
                FileSystemUtil.CreateFolder(Path.Combine(this.SaveFolderPath, this.ProjectName));
            } catch (Exception e) {
                // Any exception, including one from creating the folder, is logged and mapped to
                // the generic create-error key.
                App.LogException(e);
                idMessage = "COMMON_PROJECT_CREATE_ERROR_MESSAGE_BODY";
                return false;
            }

            return true;
        }

        /// <summary>
        /// 参照ボタンのクリックイベント
        /// </summary>
        public void BrowseButtonClicked()
        {
            bool isUpdatedDirectory = false;

            // 参照画面の作成
            string selectedPath = SaveFolderPath;
            // The dialog helper may replace selectedPath through the ref parameter. Comparing it
            // with the old value records whether the folder changed.
            CreateProjectManager.FolderPathDialog(ref selectedPath);
            if (SaveFolderPath != selectedPath) {
                isUpdatedDirectory = true;
            }
            SaveFolderPath = selectedPath;

            // 保存先フォルダが変わり、プロジェクト名がデフォルト作成できるものだった場合は
            // 保存先に置いて一番後ろにあるプロジェクト名の後ろに数字をつける
            if (isUpdatedDirectory) {
                // Only a changed folder triggers renaming, and only a name that still counts as a
                // default name is recomputed for the new folder. A name the user typed is left
                // alone.
                string defaultProjectName = App.LoadString("NEW_PROJECT_DEFAULT_PROJECT_NAME");
                if (CreateProjectManager.IsDefaultProjectName(ProjectName, defaultProjectName)) {
                    this.ProjectName = CreateProjectManager.GetDefaultProjectName(SaveFolderPath, defaultProjectName);
                }
            }
        }

        /// <summary>
        /// 保存先パスTextBox(SaveFolderPath_TextBox)のプロパティ 
        /// </summary>
        public void SaveFolderPath_PreviewLostKeyboardFocus()
        {
            //フォーカス時から保存先のパスが変わっていない場合は処理しない
            if (focusInputSaveFolderPath == SaveFolderPath)
            {
                // focusInputSaveFolderPath holds the value captured when the box got focus, so
                // leaving the box without editing does nothing.
                return;
            }

            // 保存先用のパスが正しいかどうかを確認
            if (!Directory.Exists(SaveFolderPath))
            {
                // A typed path that is not an existing folder leaves the project name unchanged.
                return;
            }

            // 保存先が変わった場合プロジェクト名がデフォルトであった場合には
            // 保存先から作成可能になっているプロジェクト名を作成して反映する
            string defaultProjectName = App.LoadString("NEW_PROJECT_DEFAULT_PROJECT_NAME");
            // Same rule as in BrowseButtonClicked: a default-style name follows the folder, and a
            // custom name is kept.
            if (CreateProjectManager.IsDefaultProjectName(ProjectName, defaultProjectName))
            {
                this.ProjectName = CreateProjectManager.GetDefaultProjectName(SaveFolderPath, defaultProjectName);
            }
        }

        /// <summary>
        /// 保存先パスTextBox(SaveFolderPath_TextBox)のプロパティ
        /// </summary>
        public void SaveFolderPath_GotKeyboardFocus()
        {
            //保存先のパスを記憶する
            focusInputSaveFolderPath = SaveFolderPath;
        }
    }
}
