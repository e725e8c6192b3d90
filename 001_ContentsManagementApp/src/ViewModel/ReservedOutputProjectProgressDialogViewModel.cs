/*
 * Drives a progress dialog that either copies a project folder to one destination or uploads it to
 * a list of network projectors, with one grid row per destination. The caller first fills the rows
 * with SetOutputDestinationInfo or SetOutputProjectorInfo. It then starts ControlOutputProject,
 * which copies and uses only the first row, or ControlUploadProject, which uploads to each row in
 * turn. The outputProjectState field links the running work and the close button. A click while
 * running only requests cancellation, and the work reads the state afterwards to choose between
 * success, cancel and failure. The constructor flag decides which worker receives that cancel
 * request.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ContentsManagementApp.View;
using ContentsManagementApp.Model;

namespace ContentsManagementApp.ViewModel
{
    class ReservedOutputProjectProgressDialogViewModel : DialogViewModelBase
    {
        #region プロパティ

        public ICommand CloseButtonClickCommand { get; private set; }
        public DelegateCommand<object> ResultButtonClickCommand { get; private set; }

        /// <summary>
        /// Shared by the close button and the running work. It is stopped before the work starts
        /// and running while it runs. It becomes cancel after a cancel request or any failure, and
        /// finished only after full success.
        /// </summary>
        private OutputProjectState outputProjectState;
        private ObservableCollection<OutputDestinationInfo> outputProjectInfo_List;
        private OutputDestinationInfo outputProjectInfo_SelectedItem;
        private int dataGridMaxHeight;
        private string processStatusText;
        private string closeButtonText;
        private bool isUploadProjector;
        /// <summary>
        /// Maps each row made by SetOutputProjectorInfo to its projector. ControlUploadProject
        /// looks up every row here, so a row added by SetOutputDestinationInfo would make the
        /// Dictionary indexer throw KeyNotFoundException during an upload.
        /// </summary>
        private Dictionary<OutputDestinationInfo, NetworkProjectorInfo> uploadProjectorDictionary;
        /// <summary>
        /// Used only by ConnectProjector to ask the user for a projector password after a failed
        /// connection.
        /// </summary>
        private IDialogService dlgAuthentication;

        public ObservableCollection<OutputDestinationInfo> OutputProjectInfo_List
        {
            get => this.outputProjectInfo_List;
            set => this.SetProperty(ref this.outputProjectInfo_List, value);
        }

        public OutputDestinationInfo OutputProjectInfo_SelectedItem
        {
            get => this.outputProjectInfo_SelectedItem;
            set => this.SetProperty(ref this.outputProjectInfo_SelectedItem, value);
        }

        public int DataGridMaxHeight
        {
            get => this.dataGridMaxHeight;
            set => this.SetProperty(ref this.dataGridMaxHeight, value);
        }

        public string ProcessStatusText
        {
            get => this.processStatusText;
            set => this.SetProperty(ref this.processStatusText, value);
        }

        public string CloseButtonText
        {
            get => this.closeButtonText;
            set => this.SetProperty(ref this.closeButtonText, value);
        }

        public enum OutputProjectState
        {
            stopped,
            running,
            cancel,
            finished
        }

        #endregion

        #region 初期化

        private ProjectCopyUtil copyUtil = new ProjectCopyUtil();
        private ProjectorConectionManager projectorConectionManager = new ProjectorConectionManager();
        
        /// <summary>
        /// _isUploadProjector decides whether a later cancel goes to projectorConectionManager or
        /// to copyUtil. The dialog starts in the stopped state with a Cancel label and a grid
        /// height limit of 430.
        /// </summary>
        public ReservedOutputProjectProgressDialogViewModel(string _projectName, bool _isUploadProjector ,IDialogService _dlgAuthentication)
        {
            dlgAuthentication = _dlgAuthentication;
            isUploadProjector = _isUploadProjector;

            //閉じるボタン押下時のイベントハンドラをバインド
            this.CloseButtonClickCommand = new DelegateCommand(CloseButtonClicked);

            //結果ボタン押下時のイベントハンドラをバインド
            this.ResultButtonClickCommand = new DelegateCommand<object>(ResultButtonClicked);

            //プロジェクトフォルダ内のフォルダ名・サイズ・処理速度を保持
            this.OutputProjectInfo_List = new ObservableCollection<OutputDestinationInfo>();
            //アップロード先プロジェクターを保持
            this.uploadProjectorDictionary = new Dictionary<OutputDestinationInfo, NetworkProjectorInfo>();

            this.ProcessStatusText = App.LoadString("PARALLEL_CONVERT_WAIT_MESSAGE_BODY");
            this.CloseButtonText = App.LoadString("COMMON_BUTTON_CANCEL");
            this.outputProjectState = OutputProjectState.stopped;
            this.DataGridMaxHeight = 430;
        }

        #endregion

        #region メソッド

        /// <summary>
        /// Marks every row Failed with the same message shown as the status text. It changes
        /// neither outputProjectState nor the button label.
        /// </summary>
        public void SetErrorStatusForAllDestination(string idMessage)
        {
            this.ProcessStatusText = App.LoadString(idMessage);
            foreach (var projectInfo in OutputProjectInfo_List)
            {
                projectInfo.Result = OutputResult.Failed;
                projectInfo.ErrorDescription = App.LoadString(idMessage);
            }
        }

        //閉じるボタンが押された時：「キャンセル」を「閉じる」に変更する
        public void SetCloseButtonText()
        {
            this.CloseButtonText = App.LoadString("COMMON_BUTTON_CLOSE");
        }

        //ボタンをクリックした時
        private void CloseButtonClicked()
        {
            // The same button acts by state. Before start it cancels and closes with false. While
            // running it only requests cancel and leaves the dialog open until the work relabels
            // the button. After a cancel or failure it closes with false, and after success it
            // closes with true.
            switch (this.outputProjectState)
            {
                case OutputProjectState.stopped:
                    //出力前：ボタンをキャンセルにした場合、進捗画面も同時に閉じる
                    CancelOutputProcess();
                    // CancelOutputProcess has already moved the state to cancel here, so work
                    // started after this point would see a cancelled state.
                    this.CloseDialog(false);
                    break;

                case OutputProjectState.running:
                    //出力中：キャンセルされた場合、進捗画面から出力キャンセルの意思表示
                    CancelOutputProcess();
                    break;

                case OutputProjectState.cancel:
                    //キャンセル後：ボタンが閉じるになった場合、プログレスバーと出力キャンセルメッセージ
                    this.CloseDialog(false);
                    break;

                case OutputProjectState.finished:
                    //出力後：ボタンが閉じるになった場合、プログレスバーと出力完了メッセージ
                    this.CloseDialog(true);
                    break;
            }
        }

        //結果がエラーのボタンをクリックした時
        private void ResultButtonClicked(object item)
        {
            // Anything that is not a row is ignored, and rows whose result is neither Cancel nor
            // Failed show nothing.
            if (!(item is OutputDestinationInfo)) { return; }

            var projectInfo = item as OutputDestinationInfo;

            //出力ステータスがキャンセルだった場合
            if (projectInfo.Result == OutputResult.Cancel)
            {
                //「処理をキャンセルしました」というメッセージボックスを表示
                App.ShowErrorBox("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_CANCEL", "OUTPUT_PROJECT_DIALOG_OUTPUT_ERROR_MESSAGE_CAPTION", "");
            }
            //エラーだった場合
            else if (projectInfo.Result == OutputResult.Failed)
            {
                //エラーメッセージボックスを表示
                string caption = App.LoadString("OUTPUT_PROJECT_DIALOG_OUTPUT_ERROR_MESSAGE_CAPTION");
                // ErrorDescription was filled by SetErrorResultToOutputDestinationInfo,
                // SetErrorStatusForAllDestination or the authentication failure path.
                App.ShowMessageBox(projectInfo.ErrorDescription, caption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                return;
            }
        }

        //プロジェクト書き出しをキャンセルする
        public void CancelOutputProcess()
        {
            //途中cancelはスキップ
            if (this.outputProjectState == OutputProjectState.cancel || this.outputProjectState == OutputProjectState.finished) { return; }
            // The state is set before the cancel request is sent, so when the awaited copy or
            // upload returns, the Control methods read cancel and report the row as cancelled
            // rather than successful.
            this.outputProjectState = OutputProjectState.cancel;

            // Only one worker is told to cancel, chosen by the flag given to the constructor.
            if (isUploadProjector)
            {
                //出力中にキャンセルした場合はprojectorConectionManagerに対してもキャンセルする
                projectorConectionManager.CancelUploadAsync();
            }
            else
            {
                //出力中にキャンセルした場合はcopyUtilに対してもキャンセルする
                copyUtil.CancelAsync();
            }
        }

        //ダイアログのデータグリッドにアウトプット先の情報を追加する
        public void SetOutputDestinationInfo(string outputDestination)
        {
            // ControlOutputProject reads only the first row, so a second destination added here is
            // shown but never copied to.
            var projectInfo = new OutputDestinationInfo(outputDestination);
            OutputProjectInfo_List.Add(projectInfo);
        }

        public void SetOutputProjectorInfo(List<NetworkProjectorInfo> reservedUploadProjectorList)
        {
            foreach (var curProjector in reservedUploadProjectorList)
            {
                // Each projector gets its own new row named after ProjectorName, and that same row
                // object is the dictionary key used later to find the projector.
                OutputDestinationInfo info = new OutputDestinationInfo(curProjector.ProjectorName);
                this.OutputProjectInfo_List.Add(info);
                uploadProjectorDictionary.Add(info, curProjector);
            }
        }

        //プロジェクト書き出し開始
        public async void ControlOutputProject(string srcProjRootFolder, ProjectFolderManager dstProject)
        {
            // At least one row must exist before this runs. The first row's OutputDestination is
            // the target root folder.
            var destinationInfo = OutputProjectInfo_List[0];
            string dstProjRootFolder = destinationInfo.OutputDestination;

            //プロジェクト内フォルダをコピー
            this.outputProjectState = OutputProjectState.running;
            this.ProcessStatusText = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_RUNNING");
            destinationInfo.ProgressValue = 0;

            try
            {
                copyUtil.Initialize();
                // Progress arrives in permille and the row shows percent, so 450 permille is shown
                // as 45. The handler is added on each call of this method.
                copyUtil.ProgressChanged += (_s, _o) =>
                {
                    destinationInfo.ProgressValue = copyUtil.ProgressPermille / 10;
                };
                // The copy runs on a pool thread so the dialog stays responsive. The await resumes
                // on the WPF dispatcher context, so the state checks and property updates below
                // run on the UI thread.
                await Task.Run(() =>
                {
                    this.copyUtil.OutputProject(srcProjRootFolder, dstProjRootFolder);
                });

                //正常終了
                if (outputProjectState == OutputProjectState.running)
                {
                    // The state is still running only if no cancel arrived during the copy, so
                    // this is the only path that can end in finished and make a later close return
                    // true.
                    this.outputProjectState = OutputProjectState.finished;
                    destinationInfo.Result = OutputResult.Success;
                    destinationInfo.ProgressValue = 100;
                    this.ProcessStatusText = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_COMPLETION");
                    this.CloseButtonText = App.LoadString("COMMON_BUTTON_CLOSE");
                }
                else
                {
                    // The copy returned after a cancel request. The state stays cancel, so the
                    // next close click closes with false.
                    destinationInfo.Result = OutputResult.Cancel;
                    this.ProcessStatusText = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_CANCEL");
                    this.CloseButtonText = App.LoadString("COMMON_BUTTON_CLOSE");
                }
            }
            catch (System.Exception ex)
            {
                //エラー終了
                App.LogException(ex);
                // The failed row gets a message matched to the exception type. The state becomes
                // cancel so a later close returns false.
                SetErrorResultToOutputDestinationInfo(destinationInfo, ex);
                this.outputProjectState = OutputProjectState.cancel;
                destinationInfo.Result = OutputResult.Failed;
                this.ProcessStatusText = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_ERROR");
                this.CloseButtonText = App.LoadString("COMMON_BUTTON_CLOSE");

                //出力先ディレクトリにすでに存在しているプロジェクトには手を加えていないのでコピー中のプロジェクトを削除（プロジェクトフォルダごと）
                FileSystemUtil.SafeDeleteFolder(dstProject.MivolixProjectorFolder);
                // The partly copied projector folder is deleted above, and this AutoStartSfc built
                // on the destination root removes its XML.
                AutoStartSfc autoStartSfc = new AutoStartSfc(dstProjRootFolder);
                autoStartSfc.RemoveXml(-1);
            }
            finally
            {
                // Runs on success, cancel and failure alike, so the destination's temp folder
                // never outlives the copy.
                dstProject.DeleteTempFolder();
            }
        }

        //プロジェクトアップロード開始
        public async void ControlUploadProject(string srcProjRootFolder)
        {
            this.ProcessStatusText = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_RUNNING");
            this.CloseButtonText = App.LoadString("COMMON_BUTTON_CANCEL");

            var result = OutputResult.Success;
            // The placeholder gives the progress handler a target before the first row is reached.
            // Because the lambda captures the variable itself, reassigning it in the loop sends
            // progress to the row being uploaded.
            var curDestinationInfo = new OutputDestinationInfo();

            projectorConectionManager.ProgressChanged += (_s, _o) =>
            {
                curDestinationInfo.ProgressValue = projectorConectionManager.ProgressPermille / 10;
            };

            foreach (var outputDestinationInfo in OutputProjectInfo_List)
            {
                // The state is reset to running for each projector, so a failure on an earlier
                // projector, which leaves the state at cancel, does not stop the later ones. Only
                // a real cancel breaks the loop.
                this.outputProjectState = OutputProjectState.running;
                curDestinationInfo = outputDestinationInfo;
                NetworkProjectorInfo uploadProjector = uploadProjectorDictionary[outputDestinationInfo];

                var configDataManager = AppConfigDataManager.GetInstance();

                try
                {
                    // If loading saved credentials throws, the password is cleared and the upload
                    // goes on with whatever user name was loaded.
                    configDataManager.LoadUploadProjectorAnthenticationInfo(uploadProjector);
                }
                catch (Exception ex)
                {
                    App.LogException(ex);
                    uploadProjector.Password = "";
                }

                //パスワードが保存されていなかったらデフォルトパスワードを設定
                if (string.IsNullOrEmpty(uploadProjector.UserName) && string.IsNullOrEmpty(uploadProjector.Password))
                {
                    // The built-in credentials apply only when both the user name and the password
                    // are empty. If just one is set, the pair is left as it is.
                    uploadProjector.UserName = "EPSONWEB";
                    uploadProjector.Password = "admin";
                }

                try
                {
                    // False means the user closed the password dialog. The row fails with the
                    // authentication message and the loop goes on to the next projector.
                    if (await ConnectProjector(uploadProjector) == false)
                    {
                        outputDestinationInfo.ErrorDescription = App.LoadString("OUTPUT_NETWORK_PROJECTOR_AUTHENTICATION_DIALOG_ERROR");
                        outputDestinationInfo.Result = OutputResult.Failed;
                        this.outputProjectState = OutputProjectState.cancel;
                        result = OutputResult.Failed;
                        continue;
                    }
                    // Credentials are saved and exported only after a connection succeeds, so a
                    // password typed by the user is stored only if it worked.
                    configDataManager.SaveUploadProjectorAuthenticationInfo(uploadProjector);
                    configDataManager.Export();

                    // Availability is checked before upload initialisation and the upload itself.
                    // If this throws, the catch below turns the exception into a row message.
                    await projectorConectionManager.CheckUploadAvailability(srcProjRootFolder, uploadProjector);

                    projectorConectionManager.UploadInitialize();

                    await projectorConectionManager.UploadProject(uploadProjector, srcProjRootFolder);

                    //キャンセルされた場合
                    if (this.outputProjectState == OutputProjectState.cancel)
                    {
                        // A cancel state after the upload returns means CancelOutputProcess ran
                        // during it. This row and every later row not yet Success or Failed become
                        // Cancel, and no further projector is tried.
                        outputDestinationInfo.Result = OutputResult.Cancel;
                        result = OutputResult.Cancel;
                        SetCancelResultToAllUploadDestination();
                        break;
                    }
                    //正常終了
                    else if (this.outputProjectState == OutputProjectState.running)
                    {
                        outputDestinationInfo.Result = OutputResult.Success;
                        outputDestinationInfo.ProgressValue = 100;
                    }
                }
                catch (System.Exception ex)
                {
                    App.LogException(ex);
                    // A TaskCanceledException is treated as the user's cancel request, with the
                    // same handling as the cancel branch above.
                    if (ex is System.Threading.Tasks.TaskCanceledException)
                    {
                        //TaskCanceledExceptionが発生した場合はキャンセルされている
                        outputDestinationInfo.Result = OutputResult.Cancel;
                        result = OutputResult.Cancel;
                        SetCancelResultToAllUploadDestination();
                        break;
                    }

                    // Any other failure marks only this row and lets the loop continue with the
                    // next projector.
                    SetErrorResultToOutputDestinationInfo(outputDestinationInfo, ex);
                    outputDestinationInfo.Result = OutputResult.Failed;
                    this.outputProjectState = OutputProjectState.cancel;
                    result = OutputResult.Failed;
                }
            }

            // The result holds the last non-success outcome. For rows [failed, succeeded] it is
            // Failed, and for rows [failed, cancelled] it is Cancel.
            if (result == OutputResult.Success)
            {
                this.ProcessStatusText = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_COMPLETION");
                this.CloseButtonText = App.LoadString("COMMON_BUTTON_CLOSE");
            }
            else if (result == OutputResult.Cancel)
            {
                this.ProcessStatusText = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_CANCEL");
                this.CloseButtonText = App.LoadString("COMMON_BUTTON_CLOSE");
            }
            else
            {
                this.ProcessStatusText = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_ERROR");
                this.CloseButtonText = App.LoadString("COMMON_BUTTON_CLOSE");
            }

            // Finished is set last only when every upload succeeded, so a close click after this
            // point closes the dialog with true only on success and with false otherwise.
            this.outputProjectState = result == OutputResult.Success ? OutputProjectState.finished : OutputProjectState.cancel;
        }

        /// <summary>
        /// A failed connection opens the password dialog. Accepting retries with the new password
        /// through recursion, so the user can try again until a connect succeeds or the dialog is
        /// closed. Exceptions from the connection attempt are passed to the caller's catch.
        /// </summary>
        private async Task<bool> ConnectProjector(NetworkProjectorInfo uploadProjector)
        {
            if (await projectorConectionManager.ConnectionProjector(uploadProjector) == false)
            {
                NetworkProjectorAuthenticationDialogViewModel viewModel = new NetworkProjectorAuthenticationDialogViewModel(uploadProjector.ProjectorName);

                if (dlgAuthentication.ShowDialog(viewModel))
                {
                    uploadProjector.Password = viewModel.NetworkProjectorPassword;
                }
                else
                {
                    return false;
                }

                return await ConnectProjector(uploadProjector);
            }

            return true;
        }

        /// <summary>
        /// Rows that already ended in Success or Failed keep their result. Every other row,
        /// including the current one and those not yet started, becomes Cancel.
        /// </summary>
        private void SetCancelResultToAllUploadDestination()
        {
            foreach (var curProject in OutputProjectInfo_List)
            {
                if (curProject.Result == OutputResult.Success || curProject.Result == OutputResult.Failed) { continue; }
                curProject.Result = OutputResult.Cancel;
            }
        }

        /// <summary>
        /// Picks a message key from the exception type and its status. Authentication, power-off,
        /// write-protect and free-space cases get their own text, and any other exception gets the
        /// generic error text.
        /// </summary>
        private void SetErrorResultToOutputDestinationInfo(OutputDestinationInfo outputDestinationInfo, System.Exception ex)
        {
            if (ex is ProjectorConectionManager.ProjectorConnectionException)
            {
                var connectionException = ex as ProjectorConectionManager.ProjectorConnectionException;
                if (connectionException.connectionExceptionStatus == ProjectorConectionManager.ConnectionExceptionStatus.AuthenticationError)
                {
                    outputDestinationInfo.ErrorDescription = App.LoadString("OUTPUT_NETWORK_PROJECTOR_AUTHENTICATION_DIALOG_ERROR");
                }
                else if(connectionException.connectionExceptionStatus == ProjectorConectionManager.ConnectionExceptionStatus.PowerOFF)
                {
                    outputDestinationInfo.ErrorDescription = App.LoadString("OUTPUT_NETWORK_PROJECTOR_POWEROFF_ERROR_MESSAGE");
                }
                else
                {
                    outputDestinationInfo.ErrorDescription = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_ERROR");
                }
            }
            else if (ex is ProjectorConectionManager.ProjectorUploadException)
            {
                var uploadeException = ex as ProjectorConectionManager.ProjectorUploadException;
                if (uploadeException.uploadExceptionStatus == ProjectorConectionManager.UploadExceptionStatus.ExternalStorageError)
                {
                    outputDestinationInfo.ErrorDescription = App.LoadString("OUTPUT_NETWORK_PROJECTOR_WRITEPROTECT_ERROR_MESSAGE");
                }
                else if (uploadeException.uploadExceptionStatus == ProjectorConectionManager.UploadExceptionStatus.InsufficientMemoryError)
                {
                    outputDestinationInfo.ErrorDescription = App.LoadString("COMMON_ERROR_MESSAGE_FREE_SPACE");
                }
                else
                {
                    outputDestinationInfo.ErrorDescription = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_ERROR");
                }
            }
            else
            {
                outputDestinationInfo.ErrorDescription = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_ERROR");
            }
        }

        #endregion

    }
}
