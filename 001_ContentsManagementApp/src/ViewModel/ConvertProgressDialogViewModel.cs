/*
 * Drives a dialog that converts a list of video files one after another into AVI files in
 * SaveFolderPath, tracking each file's progress and outcome in ConvertInfo rows. One button
 * command walks a state machine: from stopped it starts the loop, while running it requests a
 * stop, and once finished it raises ConvertClosed. The loop awaits each conversion on a worker
 * thread through RunAsync, while a 500 ms dispatcher timer polls the same converter for position
 * and duration and writes a percentage into the row held in convertInfoTemp. Output is first
 * written under a temporary extension and renamed to the final extension only after success;
 * failed or cancelled temporaries are deleted.
 */
using ContentsManagementApp.Model;
using ContentsManagementApp.View;
using MJpegConverterCLNs;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ContentsManagementApp.ViewModel
{
    public class ConvertProgressDialogViewModel : BindableBase
    {
        private ObservableCollection<ConvertInfo> convertInfo_List;
        private string procButtonText;
        private string processStatusText;
        private ConvertInfo convertInfo_SelectedItem;
        private int windowHeight;
        /// <summary>
        /// Single converter instance shared by the worker-thread conversion, the timer's progress
        /// polling and the stop request.
        /// </summary>
        private MJpegConverterCL converter;

        public event EventHandler ConvertClosed;

        public event EventHandler SuccessConvertFileDelete;

        /// <summary>
        /// Only stopped, running and finished are ever assigned; ControlProc acts on those three
        /// and does nothing in the other two.
        /// </summary>
        private enum PlaybackState
        {
            running,
            paused,
            stopped,
            closed,
            finished
        }

        /// <summary>
        /// Starts as stopped; once finished it is never reset, so a dialog instance converts its
        /// list once and the next button click closes it.
        /// </summary>
        private PlaybackState playbackState;
        /// <summary>
        /// Set by a cancel click while running, checked when each awaited conversion returns to
        /// tell a cancel from a failure, and cleared in the finally block.
        /// </summary>
        private bool stopRequest;
        /// <summary>
        /// The row the timer writes progress into; it is assigned before each conversion is
        /// awaited, and ticks run on the dispatcher thread only while the loop is suspended at that
        /// await, so they see the current file.
        /// </summary>
        private ConvertInfo convertInfoTemp;

        /// <summary>
        /// ControlProcButton Clickコマンド
        /// </summary>
        public DelegateCommand ControlProcButtonClickCommand{ get; private set; }

        /// <summary>
        /// SysCloseButton Clickコマンド
        /// </summary>
        public DelegateCommand SysCloseButtonClickCommand{ get; private set; }

        /// <summary>
        /// ResultButton Clickコマンド
        /// </summary>
        public DelegateCommand ResultButtonClickCommand{ get; private set; }

        /// <summary>
        /// FolderOpenText MouseLeftButtonDownコマンド
        /// </summary>
        public DelegateCommand FolderOpenTextMouseLeftButtonDownCommand{ get; private set; }

        /// <summary>
        /// 変換ファイル情報リスト
        /// </summary>
        public ObservableCollection<ConvertInfo> ConvertInfo_List
        {
            get { return convertInfo_List; }
            set { SetProperty(ref convertInfo_List, value); }
        }

        /// <summary>
        /// 制御ボタン表示
        /// </summary>
        public string ProcButtonText
        {
            get { return procButtonText; }
            set { SetProperty(ref procButtonText, value); }
        }

        /// <summary>
        /// 処理状態テキスト
        /// </summary>
        public string ProcessStatusText
        {
            get { return processStatusText; }
            set { SetProperty(ref processStatusText, value); }
        }

        /// <summary>
        /// 変換ファイル情報リスト選択データ
        /// </summary>
        public ConvertInfo ConvertInfo_SelectedItem
        {
            get { return convertInfo_SelectedItem; }
            set { SetProperty(ref convertInfo_SelectedItem, value); }
        }

        /// <summary>
        /// ウィンドウの高さ
        /// </summary>
        public int WindowHeight
        {
            get { return windowHeight; }
            set { SetProperty(ref windowHeight, value); }
        }

        /// <summary>
        /// 保存フォルダパス
        /// </summary>
        public string SaveFolderPath { get; set; }

        /// <summary>
        /// 品質 0～100
        /// </summary>
        public int Quality { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConvertProgressDialogViewModel()
        {
            ControlProcButtonClickCommand = new DelegateCommand(ControlProcButtonClicked);
            ResultButtonClickCommand = new DelegateCommand(ResultButtonClicked);
            SysCloseButtonClickCommand = new DelegateCommand(SysCloseButtonClicked);
            FolderOpenTextMouseLeftButtonDownCommand = new DelegateCommand(FolderOpenTextMouseLeftButtonDown);

            ConvertInfo_List = new ObservableCollection<ConvertInfo>();
            converter = new MJpegConverterCL();
            ProcButtonText = "";
            ProcessStatusText = "";
            this.playbackState = PlaybackState.stopped;
            this.stopRequest = false;
        }

        /// <summary>
        /// 変換ファイル情報を設定する
        /// </summary>
        /// <param name="_path">変換ファイルパス</param>
        public void SetConvertInfo(string _path)
        {
            // Rows are converted in the order they are added; each starts with Result 0 and empty
            // error text, so it must be called before ControlProc starts.
            var convInfo = new ConvertInfo();
            convInfo.FilePath = _path;
            convInfo.Result = 0;
            convInfo.ErrorDescription = String.Empty;
            ConvertInfo_List.Add(convInfo);
        }

        /// <summary>
        /// 制御ボタンクリック処理
        /// </summary>
        public void ControlProcButtonClicked()
        {
            ControlProc();
        }

        /// <summary>
        /// 結果ボタンクリック処理
        /// </summary>
        public void ResultButtonClicked()
        {
            // Requires a selected row; the text shown is that row's ErrorDescription, which stays
            // empty unless its conversion failed.
            ShowMessage(ConvertInfo_SelectedItem.ErrorDescription);
        }

        /// <summary>
        /// システムクローズボタンクリック処理
        /// </summary>
        public void SysCloseButtonClicked()
        {
            // Raises SuccessConvertFileDelete whatever the current state; the event is invoked
            // directly, so a handler must be attached or the call throws.
            SuccessConvertFileDelete(this, EventArgs.Empty);
        }

        /// <summary>
        /// FolderOpenText MouseLeftButtonDown処理
        /// </summary>
        public void FolderOpenTextMouseLeftButtonDown()
        {
            OpenExplorer(SaveFolderPath);
        }

        /// <summary>
        /// エクスプローラー画面を起動する
        /// </summary>
        /// <param name="_targetFolder">対象フォルダパス</param>
        /// <returns>
        /// 0  : 正常
        /// -1 : 対象フォルダパス異常
        /// -2 : OS接続エラー
        /// </returns>
        /// 
        private int OpenExplorer(string _targetFolder)
        {
            // Returns -1 without launching anything for a null, empty or nonexistent folder, and
            // -2 if starting the explorer process throws; the caller here ignores the code.
            try
            {
                if (_targetFolder == null || _targetFolder == "")
                {
                    return -1;
                }
                if (Directory.Exists(_targetFolder) == false)
                {
                    return -1;
                }
                System.Diagnostics.Process.Start("EXPLORER.EXE", _targetFolder);
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// 制御処理
        /// </summary>
        public async void ControlProc()
        {
            // Stopped is the only state that starts work; the loop runs on the UI thread and
            // yields at each await, so a click during a conversion re-enters this method and lands
            // in the running branch.
            if (this.playbackState == PlaybackState.stopped)
            {
                string tmpPath = "";
                try
                {
                    this.playbackState = PlaybackState.running;
                    ProcButtonText = App.LoadString("COMMON_BUTTON_CANCEL");
                    ProcessStatusText = App.LoadString("CONVERT_PROGRESS_DIALOG_STATUS_PROCESSING");

                    convertInfoTemp = null;

                    // Ends as 0 if nothing went wrong, 2 if any file failed, and 1 on cancel; a
                    // cancel overrides earlier failures because it is assigned last and the loop
                    // then breaks.
                    int _result = 0;
                    // Polls converter progress every half second for the whole loop.
                    DispatcherTimer _timer = new DispatcherTimer();
                    _timer.Tick += OnTick_FormsTimer;
                    _timer.Interval = TimeSpan.FromMilliseconds(500);
                    _timer.Start();

                    foreach (ConvertInfo _info in ConvertInfo_List)
                    {
                        ScrollListToConvertFile(_info);

                        convertInfoTemp = _info;

                        // 入力ファイル
                        string inputPath = _info.FilePath;
                        // 出力ファイル
                        string outputPath = GetOutputPath(SaveFolderPath, Path.GetFileName(_info.FilePath));
                        string outputFileNameWithoutExtension = Path.GetFileNameWithoutExtension(outputPath);
                        string extension = Path.GetExtension(outputPath);
                        // For an input clip.mp4 when clip.avi already exists, outputPath is
                        // SaveFolderPath\clip(1).avi and the temporary file is clip(1) plus the
                        // temporary extension returned for .avi, in the same folder.
                        string tmpExtension = ContentsFileFormatCheck.GetConvertedTmpExtension(extension);
                        // 一時ファイル
                        tmpPath = Path.Combine(SaveFolderPath, outputFileNameWithoutExtension + tmpExtension);

                        // A temporary path that is too long marks the row failed and skips
                        // conversion; nothing has been written yet, so nothing is deleted.
                        if (!FilePathUtil.CheckConvertOutputFilePathLength(tmpPath))
                        {
                            _info.Result = 2;
                            _info.ErrorDescription = App.LoadString("CONVERT_START_ERROR_MESSAGE_BODY_OUTPUT_PATH_OVER_LENGTH");
                            _result = 2;

                            continue;
                        }

                        // 変換処理
                        int _code = await RunAsync(inputPath, tmpPath, Quality, ContentsFileFormatCheck.ConvertMaxWidth_AVI, ContentsFileFormatCheck.ConvertMaxHeight_AVI);
                        // A nonzero code counts as failure only when no stop was requested; after
                        // a cancel the code is ignored and the branch below breaks out instead.
                        if (_code != 0 && stopRequest == false)
                        {
                            _info.Result = 2;
                            _info.ErrorDescription = GetErrorMessage(_code);
                            _result = 2;
                            // 一時ファイル削除
                            DeleteOutputFile(tmpPath);

                            continue;
                        }
                        else
                        {
                            if (stopRequest == true)
                            {
                                // 中止の場合、一時ファイル削除後ループを脱出
                                _result = 1;
                                // 一時ファイル削除
                                DeleteOutputFile(tmpPath);

                                break;
                            }
                            // Success is recorded before the renaming below; a missing save folder
                            // then overwrites it with failure.
                            _info.Result = 1;
                        }

                        #region 変換成功後の処理

                        // 一時ファイル名検索フィルター
                        string searchFileName = outputFileNameWithoutExtension + "_*" + tmpExtension;

                        // If the save folder no longer exists, the row is marked failed and its
                        // temporary output is deleted before moving to the next file.
                        if (!Directory.Exists(SaveFolderPath))
                        {
                            _info.Result = 2;
                            _info.ErrorDescription = GetErrorMessage(_code);
                            _result = 2;
                            // 一時ファイル削除
                            DeleteOutputFile(tmpPath);

                            continue;
                        }

                        // 出力したファイルパスのファイル検索
                        string[] outputTmpPaths = Directory.GetFiles(SaveFolderPath, searchFileName);
                        int outputFileCount = outputTmpPaths.Count();

                        // Parts named outputFileNameWithoutExtension_N with the temporary
                        // extension mean the output was written as several files; finding any of
                        // them switches to per-part renaming instead of moving the single
                        // temporary file.
                        if (outputFileCount > 0)
                        {
                            // 複数ファイルまたは1ファイルのみ
                            Array.Sort(outputTmpPaths);
                            foreach (string tmpOutputFilePath in outputTmpPaths)
                            {
                                // Each part keeps its base name and only swaps the temporary
                                // extension for the final one, so a part clip_2 becomes clip_2.avi
                                // in the save folder; File.Move throws if that name already
                                // exists, which ends the run in the catch below.
                                string oringinalFilePath = string.Format("{0}\\{1}{2}", SaveFolderPath, System.IO.Path.GetFileNameWithoutExtension(tmpOutputFilePath), extension);
                                File.Move(tmpOutputFilePath, oringinalFilePath);
                            }
                            // The row shows the first part in string sort order, where clip_10
                            // sorts before clip_2, plus the total number of parts.
                            _info.OutputFileName = string.Format("{0}{1}", Path.GetFileNameWithoutExtension(outputTmpPaths[0]), extension);
                            _info.OutputTotalFilesText = string.Format(App.LoadString("CONVERT_PROGRESS_DIALOG_TOTAL_FILES"), outputFileCount);
                        }
                        else
                        {
                            // 1ファイルのみ
                            File.Move(tmpPath, outputPath);
                            // With no parts found, the single temporary file has just been renamed
                            // to outputPath, so the row lists that name and no total.
                            _info.OutputFileName = Path.GetFileName(outputPath);
                            _info.OutputTotalFilesText = "";
                        }

                        ScrollListToConvertFile(_info);

                        #endregion
                        // 進捗状況表示にする
                        convertInfoTemp.ProgressValue = 100;
                    }
                    // タイマー停止
                    _timer.Stop();
                    if (_result == 0)
                    {
                        ProcessStatusText = App.LoadString("CONVERT_PROGRESS_DIALOG_STATUS_COMPLETED");
                    }
                    else if (_result == 1)
                    {
                        ProcessStatusText = App.LoadString("CONVERT_PROGRESS_DIALOG_STATUS_CANCEL");
                    }
                    else
                    {
                        ProcessStatusText = App.LoadString("CONVERT_PROGRESS_DIALOG_STATUS_ERROR");
                    }
                }
                catch (Exception)
                {
                    // Any exception, such as a failed rename or directory read, ends the whole
                    // run; only the temporary output of the file in progress is removed, and rows
                    // not yet reached keep Result 0.
                    ProcessStatusText = App.LoadString("CONVERT_PROGRESS_DIALOG_STATUS_ERROR");
                    DeleteOutputFile(tmpPath);
                }
                finally
                {
                    // Runs after success, cancel or error, switching the button to Close and the
                    // state to finished so the next click raises ConvertClosed.
                    ProcButtonText = App.LoadString("COMMON_BUTTON_CLOSE");
                    this.playbackState = PlaybackState.finished;
                    this.stopRequest = false;
                }
            }
            else if (this.playbackState == PlaybackState.running)
            {
                // 処理中断要求
                stopRequest = true;
                // Asks the converter to stop; when the awaited conversion returns, the loop sees
                // stopRequest, deletes the partial output and breaks.
                converter.MJ_Stop();

            }
            else if (this.playbackState == PlaybackState.finished)
            {
                // 変換画面を閉じるイベント
                ConvertClosed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// エラー説明文を取得
        /// </summary>
        /// <param name="_errCode"></param>
        /// <returns></returns>
        public string GetErrorMessage(int _errCode)
        {
            string msg;
            // Casts the converter's return code to its error enum; only the chunk-size and
            // disk-space errors get their own text, and every other value, including unknown ones,
            // gets the default message.
            switch ((MJpegConverterCL.eMJError)_errCode)
            {
                case MJpegConverterCL.eMJError.MJERR_CHUNK_SIZE_ERR:
                    //"ビデオファイルのサイズが大きすぎて変換に失敗しました。Low以下の画質で変換してください。"
                    msg = App.LoadString("CONVERT_PROGRESS_DIALOG_CONVERT_ERROR_MESSAGE_BODY_CHUNKSIZE_OVER");
                    break;
                case MJpegConverterCL.eMJError.MJERR_DISK_SPECE_ERR:
                    //変換先に十分な空き容量がありません。保存容量不足
                    msg = App.LoadString("COMMON_ERROR_MESSAGE_FREE_SPACE");
                    break;
                default:
                    //"動画の変換処理でエラーが発生しました。"
                    msg = App.LoadString("CONVERT_PROGRESS_DIALOG_CONVERT_ERROR_MESSAGE_BODY_DEFAULT");
                    break;
            }
            return msg;
        }

        /// <summary>
        /// タイマーイベント
        /// </summary>
        /// <param name="_sender"></param>
        /// <param name="_e"></param>
        public void OnTick_FormsTimer(object _sender, EventArgs _e)
        {
            // Runs on the dispatcher thread every 500 ms and has no effect unless the loop is
            // running.
            if (this.playbackState == PlaybackState.running)
            {
                // ライブラリから総データサイズ取得 Maxの値として使用する
                long duration;
                converter.MJ_GetDuration(out duration);

                // ライブラリから現在変換しているデータの先頭からのサイズを取得 Valueの値に使用する
                long pos;
                converter.MJ_GetCurrentPosition(out pos);

                if (duration > 0)
                {
                    convertInfoTemp.ProgressMin = 0;
                    convertInfoTemp.ProgressMax = 100;
                    // Truncated percentage: pos 3000 of duration 8000 gives 37.5, stored as 37; a
                    // duration of zero or less leaves the bar untouched.
                    int value = (int)(((double)pos / (double)duration) * 100);
                    convertInfoTemp.ProgressValue = value;
                }
            }
        }

        /// <summary>
        /// 出力ファイルを削除する
        /// </summary>
        /// <param name="_outputPath">出力先パス</param>
        /// <returns>
        /// 0  : 正常
        /// -1 : 出力先パス異常
        /// -2 : OS接続エラー
        /// </returns>
        /// 
        private int DeleteOutputFile(string _outputPath)
        {
            if (_outputPath == null || _outputPath == "")
            {
                return -1;
            }

            int _num = 1;
            try
            {
                // If the exact path exists, only that file is deleted; otherwise parts named
                // name_1, name_2 and so on with the same extension are deleted in order until the
                // first number with no file.
                if (File.Exists(_outputPath))
                {
                    FileSystemUtil.SafeDeleteFile(_outputPath, false);
                }
                else
                {
                    string _dirName = Path.GetDirectoryName(_outputPath);
                    string _fileName = Path.GetFileNameWithoutExtension(_outputPath);
                    string _ext = Path.GetExtension(_outputPath);
                    string _outPutFileName;
                    while (true)
                    {
                        _outPutFileName = string.Format("{0}_{1}{2}", Path.Combine(_dirName, _fileName), _num, _ext);
                        if (!File.Exists(_outPutFileName))
                        {
                            break;
                        }
                        FileSystemUtil.SafeDeleteFile(_outPutFileName, false);
                        _num++;
                    }
                }
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// 変換処理(非同期処理)
        /// </summary>
        /// <param name="_input"></param>
        /// <param name="_output"></param>
        /// <param name="_quality"></param>
        /// <param name="_maxOutWidth"></param>
        /// <param name="_maxOutHeight"></param>
        /// <returns></returns>
        private async Task<int> RunAsync(string _input, string _output, int _quality, int _maxOutWidth, int _maxOutHeight)
        {
            // Runs the blocking MJ_Convert on a thread-pool thread so the UI thread stays free for
            // timer ticks and the cancel click; the await resumes on the UI thread.
            int ret = await Task
                .Run(() =>
                {
                    // 変換処理
                    return converter.MJ_Convert(_input, _output, _quality, _maxOutWidth, _maxOutHeight);
                });
            return ret;
        }

        /// <summary>
        /// メッセージ表示処理
        /// </summary>
        private void ShowMessage(string _errMsg)
        {
            // エラー詳細
            string _caption = App.LoadString("CONVERT_PROGRESS_DIALOG_ERROR_DETAIL_MESSAGE_CAPTION");
            App.ShowMessageBox(_errMsg, _caption, MessageBoxButton.OK, MessageBoxImage.None);
        }

        /// <summary>
        /// 出力先ファイルパスを取得
        /// </summary>
        /// <param name="_folderPath">保存先フォルダ</param>
        /// <param name="_inputFileName">入力ファイル名</param>
        /// <returns>出力先ファイルパス</returns>
        private string GetOutputPath(string _folderPath, string _inputFileName)
        {
            // Tries name.avi, then name(1).avi, name(2).avi and so on, taking the first candidate
            // where neither that file nor any name_*.avi part exists; the extension is always .avi
            // whatever the input's, and Directory.GetFiles throws if the folder is missing.
            int num = 0;
            string outputName;
            string outputPath;
            while (true)
            {
                outputName = Path.GetFileNameWithoutExtension(_inputFileName);
                if (num != 0)
                {
                    outputName = $"{outputName}({num})";
                }
                outputPath = string.Format("{0}\\{1}.avi", _folderPath, outputName);
                if (!File.Exists(outputPath))
                {
                    // マルチファイルを考慮する
                    string splitPartPattern = string.Format("{0}_*.avi", outputName);
                    int fileCount = Directory.GetFiles(_folderPath, splitPartPattern).Count();
                    if (fileCount == 0)
                    {
                        break;
                    }
                }
                num++;
            }
            return outputPath;
        }

        /// <summary>
        /// 変換対象のファイルまでリストをスクロールさせる
        /// </summary>
        /// <param name="_info">変換対象のファイル情報</param>
        private void ScrollListToConvertFile(ConvertInfo _info)
        {
            // Finds the open dialog window by type; if none is found, no scrolling happens.
            ConvertProgressDialog progressDialog = Application.Current.Windows.OfType<ConvertProgressDialog>().FirstOrDefault();
            if (progressDialog == null)
            {
                // 未取得の時は失敗する
                return;
            }

            //取得できた場合、対象ファイル位置までスクロールさせる
            // 前回変換リストの件数に依存しないよう変換リストの件数で比較する
            if (ConvertInfo_List.Count > 10)
            {
                // Scrolling is only requested when the list holds more than ten rows.
                progressDialog.convertProgressDialog_CovertInfoListDataGrid.ScrollIntoView(_info);
            }
        }
    }
}
