/*
 * Manages the video conversion page. Source files come from a file dialog or from drag and drop,
 * and each must pass ConvertFileFormatCheck before it joins ConvertSourceFile_List, up to 20
 * entries; rejected files open a dialog that shows their stream details. The user also picks an
 * output folder and one of three quality levels. On Start, the inputs are validated, the input and
 * output folders are saved to the app config, and a progress dialog view model receives every
 * path, the folder and the quality value. When that view model reports success, matching entries
 * are removed by index, so both lists must stay in the same order. Drop is turned off on the list
 * while each modal action runs, and the path column width follows the item count.
 */
using ContentsManagementApp.Model;
using ContentsManagementApp.View;
using Microsoft.WindowsAPICodePack.Dialogs;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace ContentsManagementApp.ViewModel
{
    /**
    * 動画変換機能のViewModelクラス
    */
    public class ConvertPageViewModel : BindableBase
    {
        #region 変数_定数
        /// <summary>
        /// These three quality labels are read from string resources once, when the type is
        /// initialised, and reused by every instance.
        /// </summary>
        private static readonly string STANDARD_QUALITY = App.LoadString("CONVERT_QUALITY_STANDARD");
        private static readonly string LOW_IMAGE_QUALITY = App.LoadString("CONVERT_QUALITY_LOW");
        private static readonly string HIGH_IMAGE_QUALITY = App.LoadString("CONVERT_QUALITY_HIGH");
        private ObservableCollection<FileInfo> convertSourceFile_List;
        private string[] quality_List;
        private int quality_SelectedIndex;
        private string saveFolderPath;
        private bool saveFolderPath_IsFocused;
        private int filePathTextBlockWidth;
        private int convertSourceFileList_SelectedIndex;
        private bool convertSourceFileList_AllowDrop;

        /// <summary>
        /// CONVERT_QUALITY_ITEM and CONVERT_QUALITY are matched by index, and Quality_SelectedIndex
        /// picks from both: 0 gives the high label and 90, 1 gives standard and 80, 2 gives low and
        /// 60.
        /// </summary>
        private readonly string[] CONVERT_QUALITY_ITEM = { HIGH_IMAGE_QUALITY, STANDARD_QUALITY, LOW_IMAGE_QUALITY };
        private readonly int[] CONVERT_QUALITY = { 90, 80, 60 };
        /// <summary>
        /// The limit is checked by the dialog and drop paths before each add, not inside AddFile
        /// itself.
        /// </summary>
        private readonly int MAX_CONVERT_COUNT = 20;
        /// <summary>
        /// DEFAULT_PATH is the user's My Videos folder, used as the fallback for both the input and
        /// output folders.
        /// </summary>
        private readonly string DEFAULT_PATH = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

        /// <summary>
        /// The same checker is used to accept files in AddFile and to describe rejected ones in
        /// ShowFormatCheckResultDialog.
        /// </summary>
        private ConvertFileFormatCheck formatCheck = new ConvertFileFormatCheck();
        #endregion

        #region プロパティ定義
        public DelegateCommand BrowseButtonClickCommand { get; private set; }
        public DelegateCommand StartButtonClickCommand { get; private set; }
        public DelegateCommand DeleteItemButtonClickCommand { get; private set; }
        public DelegateCommand ListMouseLeftButtonDownCommand { get; private set; }
        public DelegateCommand AvailableConvertFormatsCommand { get; private set; }
        
        public ObservableCollection<FileInfo> ConvertSourceFile_List
        {
            get => convertSourceFile_List;
            set => SetProperty(ref convertSourceFile_List, value);
        }
        public string[] Quality_List
        {
            get => quality_List;
            set => SetProperty(ref quality_List, value);
        }
        public int Quality_SelectedIndex
        {
            get => quality_SelectedIndex;
            set => SetProperty(ref quality_SelectedIndex, value);
        }
        public string SaveFolderPath
        {
            get => saveFolderPath;
            set
            {
                // A value that fails the 255-limit check with "UTF-8" is dropped without notice:
                // the old path stays, and no change notification is raised.
                if(!FilePathUtil.CheckMaxLength(value, "UTF-8", 255))
                {
                    return;
                }
                SetProperty(ref saveFolderPath, value);
            }
        }
        public bool SaveFolderPath_IsFocused
        {
            get => saveFolderPath_IsFocused;
            set => SetProperty(ref saveFolderPath_IsFocused, value);
        }
        /// <summary>
        /// InputFolderPath raises no change notification. It only sets where the file dialog opens
        /// and is written to the config on Start.
        /// </summary>
        public string InputFolderPath { get; set; }
        public int FilePathTextBlockWidth
        {
            get => filePathTextBlockWidth;
            set => SetProperty(ref filePathTextBlockWidth, value);
        }
        public int ConvertSourceFileList_SelectedIndex
        {
            get => convertSourceFileList_SelectedIndex;
            set => SetProperty(ref convertSourceFileList_SelectedIndex, value);
        }
        public bool ConvertSourceFileList_AllowDrop
        {
            get => convertSourceFileList_AllowDrop;
            set => SetProperty(ref convertSourceFileList_AllowDrop, value);
        }

        /// <summary>
        /// 進捗ダイアログ
        /// </summary>
        public ConvertProgressDialog convertProgressDialog { get; set; }

        /// <summary>
        /// 進捗ダイアログのView Model
        /// </summary>
        public ConvertProgressDialogViewModel convertProgressDialogViewModel { get; set; }
        #endregion

        /** 
        * コンストラクタ
        */
        public ConvertPageViewModel()
        {
            BrowseButtonClickCommand = new DelegateCommand(BrowseButtonClicked);
            StartButtonClickCommand = new DelegateCommand(StartButtonClicked);
            ListMouseLeftButtonDownCommand = new DelegateCommand(ListMouseLeftButtonDown);
            DeleteItemButtonClickCommand = new DelegateCommand(DeleteItemButtonClicked);
            AvailableConvertFormatsCommand = new DelegateCommand(ShowAvailableConvertFormatDialog);
            ConvertSourceFile_List = new ObservableCollection<FileInfo>();
            Quality_List = CONVERT_QUALITY_ITEM;
            Quality_SelectedIndex = 1;
            // The output path must be loaded before DeleteAviTempFile runs, because that method
            // scans SaveFolderPath. If the path were still null, it would return -1 and delete
            // nothing.
            LoadDefaultOutputPath();
            LoadDefaultInputPath();

            // 念のためavitmpファイルの削除
            DeleteAviTempFile();

            // ListBoxの横幅を設定
            FilePathTextBlockWidth = 450;
            ConvertSourceFileList_AllowDrop = true;
        }

        /// <summary>
        /// This is called after every add or remove. With 11 items the width is 435, and with 10 or
        /// fewer it is 450.
        /// </summary>
        private void SetFilePathTextBlockWidth()
        {
            if (ConvertSourceFile_List.Count > 10)
                FilePathTextBlockWidth = 435;
            else
                FilePathTextBlockWidth = 450;
        }



        #region パス読み込み＆で読み込みダイアログ表示

        public void LoadDefaultOutputPath()
        {
            string path = AppConfigDataManager.GetInstance().configData.convertOutputFolder;
            // A null or empty config value falls back to My Videos. If the chosen folder does not
            // exist, the path becomes empty, and CheckParam later rejects an empty path.
            if ((path == null) || (path == ""))
            {
                path = DEFAULT_PATH;
            }
            if (!Directory.Exists(path))
            {
                path = "";
            }

            SaveFolderPath = path;
        }

        public void LoadDefaultInputPath()
        {
            string path = AppConfigDataManager.GetInstance().configData.convertInputFolder;
            // Unlike the output path, the input path falls back to DEFAULT_PATH without checking
            // that this folder exists.
            if ((path == null) || (path == "") || (!Directory.Exists(path)))
            {
                path = DEFAULT_PATH;
            }
            
            InputFolderPath = path;
        }

        /**
         * ファイルリストにマウスを合わせたイベント
         * ファイルリストをクリックした場合にファイル選択ダイアログを開く
         */
        public void ListMouseLeftButtonDown()
        {
            // Drops are refused while the file dialog is open, and allowed again once the call
            // returns.
            ConvertSourceFileList_AllowDrop = false;

            // ファイル選択ダイアログのオープン
            ShowAddFileDialog();

            ConvertSourceFileList_AllowDrop = true;
        }

        /**
         * 変換元ファイルの追加
         */
        public void ShowAddFileDialog()
        {
            // Only one file is picked per dialog, so checking the count before opening it keeps
            // the list at or below 20.
            if (ConvertSourceFile_List.Count() >= MAX_CONVERT_COUNT)
            {
                App.ShowWarningBox("CONVERT_ADD_FILE_ERROR_MESSAGE_BODY_OVER_COUNT",
                                        "CONVERT_ADD_FILE_ERROR_MESSAGE_CAPTION");
                return;
            }
            var dialog = new System.Windows.Forms.OpenFileDialog()
            {
              InitialDirectory = InputFolderPath
            };
            try
            {
              // The finally block also runs on the cancel return inside try, so every increment of
              // the dialog count is matched by a decrement.
              App.IncDialogCount();
              if (System.Windows.Forms.DialogResult.OK != dialog.ShowDialog())
              {
                  return;
              }
            }
            finally
            {
              App.DecDialogCount();
            }
            

            // A missing file is ignored silently, with no warning or check dialog.
            if (dialog.FileName == null || !File.Exists(dialog.FileName))
            {
                return;
            }

            // The folder is remembered before the format check, so the next dialog opens there
            // even if this file is rejected.
            InputFolderPath = System.IO.Path.GetDirectoryName(dialog.FileName);

            if (!AddFile(dialog.FileName))
            {
                ShowFormatCheckResultDialog(dialog.FileName);
            }
        }

        /**
        * ファイルパスの追加
        */
        public bool AddFile(string _filePath)
        {
            // AddFile returns false only when the format check fails. The same path can appear
            // more than once, because nothing compares it with the existing entries.
            if (!formatCheck.CheckFormat(_filePath))
            {
                return false;
            }

            var item = new FileInfo();
            item.FilePath = _filePath;
            ConvertSourceFile_List.Add(item);

            // ListBoxのサイズを設定
            SetFilePathTextBlockWidth();

            return true;
        }

        /**
        * ListBoxにファイルをドロップした際のイベント
        */
        public void ListBox_Drop(string[] _files)
        {
            // A null array is ignored. The count is checked before each file. For example, with 18
            // entries and 5 valid files dropped, two are added, then the warning is shown once and
            // the loop stops. Rejected files do not count toward the limit, and each one opens its
            // own modal dialog. Paths that are not existing files, such as folders, are skipped.
            if (_files != null)
            {
                foreach (var file in _files)
                {
                    if (ConvertSourceFile_List.Count() >= MAX_CONVERT_COUNT)
                    {
                        App.ShowWarningBox("CONVERT_ADD_FILE_ERROR_MESSAGE_BODY_OVER_COUNT",
                                                "CONVERT_ADD_FILE_ERROR_MESSAGE_CAPTION");
                        break;
                    }

                    if ((file == null) || (!File.Exists(file)))
                    {
                        continue;
                    }

                    if (!AddFile(file))
                    {
                        ShowFormatCheckResultDialog(file);
                    }
                }
            }
        }
        

        /**
          * Browseボタンをクリック
          */
        public void BrowseButtonClicked()
        {
            ConvertSourceFileList_AllowDrop = false;

            // 出力先閲覧ダイアログのオープン
            ShowOutputPathBrowseDialog();

            ConvertSourceFileList_AllowDrop = true;
        }

        /**
        * 出力先閲覧ダイアログのオープン
        */
        public void ShowOutputPathBrowseDialog()
        {
            // The folder picker opens at the current output path.
            var dialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true,
                Title = App.LoadString("COMMON_SELECT_FOLDER_DIALOG_TITLE"),
                InitialDirectory = SaveFolderPath
            };

            try
            {
              App.IncDialogCount();
              if (CommonFileDialogResult.Ok != dialog.ShowDialog())
              {
                  return;
              }
            }
            finally
            {
              App.DecDialogCount();
            }

            // The chosen folder goes through the SaveFolderPath setter, so a path over the length
            // limit leaves the previous value in place.
            SaveFolderPath = dialog.FileName;
        }
        #endregion



        #region 変換開始＆確認メッセージボックス表示

        /**
         * Startボタンがクリックされた場合の処理
         */
        public void StartButtonClicked()
        {
            ConvertSourceFileList_AllowDrop = false;

            StartConvert();

            ConvertSourceFileList_AllowDrop = true;
        }

        /**
         * 変換開始操作メイン
         */
        public void StartConvert()
        {
            // パラメータチェック
            string idMessage = "";
            // On failure, CheckParam fills idMessage with a resource key, which the warning box
            // shows.
            if (!CheckParam(ref idMessage))
            {
                App.ShowWarningBox(idMessage,
                                        "CONVERT_START_ERROR_MESSAGE_CAPTION");
                return;
            }

            // The folders are saved to the config only after validation passes, and before the
            // progress dialog opens.
            var appConfigDataMgr = AppConfigDataManager.GetInstance();
            appConfigDataMgr.configData.convertOutputFolder = SaveFolderPath;
            appConfigDataMgr.configData.convertInputFolder = InputFolderPath;
            appConfigDataMgr.Export();

            // 変換進捗ダイアログ表示
            ShowConvertProgressDialog();
        }

        /**
        * 変換開始パラメータチェック
        */
        private bool CheckParam(ref string idMessage)
        {
            // 入力ファイルチェック
            if (ConvertSourceFile_List.Count == 0)
            {
                // The checks run in a fixed order: files present, path empty, length, invalid
                // characters, folder exists, free space. The first failure decides the message.
                idMessage = "CONVERT_START_ERROR_MESSAGE_BODY_NO_FILE";
                return false;
            }

            // 出力先フォルダチェック
            if (SaveFolderPath == "")
            {
                // Each of the four output path failures also sets SaveFolderPath_IsFocused, which
                // moves the focus to the path box through binding.
                idMessage = "CONVERT_START_ERROR_MESSAGE_BODY_OUTPUT_PATH_EMPTY";

                // フォーカスを入力フォームに移動（フォーカスの移動は、非同期処理中に処理が行われたり、他のXAMLで移動処理を行っている場合、あえてbindingを使用）
                SaveFolderPath_IsFocused = true;

                return false;
            }
            else if (!FilePathUtil.CheckFilePathLength(SaveFolderPath))
            {
                idMessage = "CONVERT_START_ERROR_MESSAGE_BODY_OUTPUT_PATH_OVER_LENGTH";

                // フォーカスを入力フォームに移動（フォーカスの移動は、非同期処理中に処理が行われたり、他のXAMLで移動処理を行っている場合、あえてbindingを使用）
                SaveFolderPath_IsFocused = true;

                return false;
            }
            else if (!FilePathUtil.CheckPathStringInvalidChars(SaveFolderPath))
            {
                idMessage = "CONVERT_START_ERROR_MESSAGE_BODY_OUTPUT_PATH_INVALID_CHARACTER";

                // フォーカスを入力フォームに移動（フォーカスの移動は、非同期処理中に処理が行われたり、他のXAMLで移動処理を行っている場合、あえてbindingを使用）
                SaveFolderPath_IsFocused = true;

                return false;
            }
            else if (!Directory.Exists(SaveFolderPath))
            {
                idMessage = "CONVERT_START_ERROR_MESSAGE_BODY_OUTPUT_PATH_NO_PATH";

                // フォーカスを入力フォームに移動（フォーカスの移動は、非同期処理中に処理が行われたり、他のXAMLで移動処理を行っている場合、あえてbindingを使用）
                SaveFolderPath_IsFocused = true;

                return false;
            }

			// 保存先の空き容量チェック
			if (!FileSystemUtil.CheckFreeSpaceOfMinimum(SaveFolderPath, 0L, 2147483648L))
			{
				// The minimum free space passed is 2147483648 bytes, which is 2^31 bytes, or 2
				// GiB.
				idMessage = "COMMON_ERROR_MESSAGE_FREE_SPACE";
				return false;
			}

			return true;
        }

        /**
        * 形式チェック結果のダイアログを表示
        */
        public void ShowFormatCheckResultDialog(string _filePath)
        {
            // The view model gets this page, a heading and the checker's stream description for
            // the rejected file.
            var contextStringProvider = new FormatCheckResultDialogViewModel(this);

            // 「変換形式」が見出し
            contextStringProvider.DetailHeadingText = App.LoadString("FORMAT_CHECK_RESULT_DIALOG_CONVERT_FORMAT_DETAIL");

            // 入力ファイル情報を取得
            contextStringProvider.InputFileInfoText = formatCheck.GetAVStreamInfoString(_filePath);

            var dialog = new FormatCheckResultDialog()
            {
                Title = Path.GetFileName(_filePath)
            };

            // 「利用可能な形式」ダイアログが表示されていない時のみ、2重で表示しないようにしてあげる
            bool flag = FindAvailableConvertFormatDialog() == null;
            // The flag is read before the modal dialog opens. If no format list window was open at
            // that point, any such window opened while the check dialog was showing is closed
            // afterwards. A window that was already open is left alone.
            App.ShowDialog(dialog, contextStringProvider);
            if (flag == true)
            {
                // 【形式チェック】ダイアログにて「利用可能な形式を確認」ボタンが押された場合、遷移する
                CloseAvailableConvertFormatDialog();
            }
        }

        /**
        * 進捗ダイアログの表示
        */
        public void ShowConvertProgressDialog()
        {
            // A new dialog and view model are created on every Start, and the close and delete
            // handlers are attached to that new view model.
            convertProgressDialog = new ConvertProgressDialog();

            // ダイアログのViewModelを作成
            convertProgressDialogViewModel = new ConvertProgressDialogViewModel();

            // ダイアログの完了イベント
            convertProgressDialogViewModel.ConvertClosed += m_ConvertProgressDialogViewModel_Closed;

            // 変換が成功したファイルのリストを削除
            convertProgressDialogViewModel.SuccessConvertFileDelete += m_ConvertProgressDialogViewModel_Delete;

            // 進捗ダイアログ表示
            foreach (var item in new ObservableCollection<FileInfo>(ConvertSourceFile_List))
            {
                // The loop runs over a copy of the list, in list order. DeleteSuccessConvertItem
                // relies on the progress list having this same order.
                convertProgressDialogViewModel.SetConvertInfo(item.FilePath);
            }

            convertProgressDialogViewModel.SaveFolderPath = SaveFolderPath;
            // The selected index turns into the number sent to the converter, for example index 1
            // gives 80.
            convertProgressDialogViewModel.Quality = CONVERT_QUALITY[Quality_SelectedIndex];
            // ControlProc is called before the dialog opens modally.
            convertProgressDialogViewModel.ControlProc();
            App.ShowDialog(convertProgressDialog, convertProgressDialogViewModel);

        }

        /**
         * 進捗ダイアログの完了イベント
         */
        void m_ConvertProgressDialogViewModel_Closed(object _sender, EventArgs _e)
        {
            // 進捗ダイアログを閉じる
            CloseConvertProgressDialog();
        }

        /**
         * 変換が成功したファイルのリストを削除
         */
        void m_ConvertProgressDialogViewModel_Delete(object _sender, EventArgs _e)
        {
            // 変換が成功したファイルのリストを削除
            DeleteSuccessConvertItem();

            // ListBoxの横幅を設定
            SetFilePathTextBlockWidth();
        }

        /**
         * 進捗ダイアログを閉じる
         */
        public void CloseConvertProgressDialog()
        {
            // This relies on ShowConvertProgressDialog having set convertProgressDialog first.
            convertProgressDialog.Close();
        }

        /**
        *  変換が成功したファイルのリストを削除
        */
        int DeleteSuccessConvertItem()
        {
            try
            {
                // Going backwards keeps the indexes of entries not yet visited valid. For example,
                // with results [1, 0, 1], index 2 is removed and then index 0, which leaves only
                // the middle file. The index from ConvertInfo_List is used directly on
                // ConvertSourceFile_List. Any exception gives -1, and the caller ignores the
                // return value.
                for (int i = convertProgressDialogViewModel.ConvertInfo_List.Count() - 1; 0 <= i; i--)
                {
                    if (convertProgressDialogViewModel.ConvertInfo_List.ElementAt(i).Result == 1)
                    {
                        // 変換元ファイルリストから削除
                        ConvertSourceFile_List.RemoveAt(i);
                    }
                }
            }
            catch
            {
                return -1;  // 例外が発生
            }

            return 0;
        }

        /**
         * 「選択したファイルをリストから削除」ボタンをクリック
         */
        public void DeleteItemButtonClicked()
        {
            // An index of -1 means nothing is selected, and an index past the end is ignored.
            if ((ConvertSourceFileList_SelectedIndex == -1) || (ConvertSourceFileList_SelectedIndex >= ConvertSourceFile_List.Count()))
            {
                return;
            }

            ConvertSourceFile_List.RemoveAt(ConvertSourceFileList_SelectedIndex);

            // ListBoxのサイズを設定
            SetFilePathTextBlockWidth();
        }

        /**
         * avitmpファイルの削除
         * 
         * @retval int エラー : マイナスの数字 通常 : 0
         */
        private int DeleteAviTempFile()
        {
            // Returns -1 when the output folder is unset or missing, -2 when listing or deleting
            // throws, and 0 otherwise. The constructor ignores the result.
            if ((SaveFolderPath == null) || (SaveFolderPath == "") || (!Directory.Exists(SaveFolderPath)))
            {
                // パスの指定なし
                return -1;
            }

            try
            {
                // *.avitmpで指定された拡張子のファイルをすべて削除
                string mask_file_name = "*.avitmp";

                // 指定されたディレクトリ中のすべて指定されたファイルを取得
                string[] tmp_files = Directory.GetFiles(
                    SaveFolderPath,
                    mask_file_name);

                foreach (string tmp_file in tmp_files)
                {
                    FileSystemUtil.SafeDeleteFile(tmp_file, false);
                }
            }
            catch
            {
                // エラー発生
                return -2;
            }

            return 0;
        }
        #endregion


        #region 利用可能な形式の表示＆非表示

        /**
         * 「利用可能な形式」ダイアログを探して返す
         *
         * @return 「利用可能な形式」ダイアログを表示していた場合はそのダイアログ、表示していない場合はNULL
         */
        AvailableContentsFormatDialog FindAvailableConvertFormatDialog()
        {
            // Every open window of the application is searched. The first format list window is
            // returned, or null if none is open.
            return Application.Current.Windows.OfType<AvailableContentsFormatDialog>().FirstOrDefault();
        }

        /**
         * 「利用可能な形式」ダイアログの表示
         */
        public void ShowAvailableConvertFormatDialog()
        {
            // Only one format list window is kept: an existing one is brought to the front. A new
            // one is shown modelessly, owned by the main window and centred on it.
            AvailableContentsFormatDialog dialog = FindAvailableConvertFormatDialog();
            if (dialog == null)
            {
                AvailableContentsFormatDialogViewModel viewModel = new AvailableContentsFormatDialogViewModel();
                viewModel.DialogTitle = App.LoadString("FORMAT_CHECK_RESULT_DIALOG_CONVERT_FORMAT_DETAIL");
                viewModel.AvailableContentsFormatText = ContentsFileFormatCheck.CreateConvertVideoFormatText();

                new AvailableContentsFormatDialog()
                {
                    DataContext = viewModel,
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                }
                .Show();
            }
            else
            {
                dialog.Activate();
            }
        }

        /**
         * 「利用可能な形式」ダイアログが表示されていたら閉じる
         */
        public void CloseAvailableConvertFormatDialog()
        {
            AvailableContentsFormatDialog dialog = FindAvailableConvertFormatDialog();
            if (dialog != null)
            {
                dialog.Close();
            }
        }
        #endregion
    }

    /**
     * 変換元ファイル情報クラス
     */
    public class FileInfo : BindableBase
    {
        /// <summary>
        /// Inside this namespace, this class is used in place of System.IO.FileInfo. It holds only
        /// the path and raises change notification when the path is set.
        /// </summary>
        private string filePath;
        public string FilePath
        {
            get => filePath;
            set => SetProperty(ref filePath, value);
        }

        public FileInfo()
        {
        }
    }
}
