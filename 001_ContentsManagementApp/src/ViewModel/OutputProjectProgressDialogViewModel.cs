/*
 * Drives the progress dialog that writes a project either to one folder or to network projectors,
 * with one row per destination. The caller first adds rows with SetOutputDestinationInfo or
 * SetOutputProjectorInfo, then starts ControlOutputProject or ControlUploadProject. Whether an
 * authentication dialog service was supplied decides which cancellation CloseButtonClicked
 * triggers. outputProjectState is shared between the Close button and the running work: Close
 * during running only requests cancellation, and the work checks the state afterwards to decide
 * between success and cancel. Rows update the view through notification, and failed rows get their
 * message from SetErrorResultToOutputDestinationInfo.
 */
using ContentsManagementApp.Model;
using ContentsManagementApp.View;
using Microsoft.WindowsAPICodePack.Dialogs;
using Prism.Commands;
using Prism.Mvvm;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading.Tasks;
using static ContentsManagementApp.Model.ProjectorConectionManager;


namespace ContentsManagementApp.ViewModel
{
    public class OutputProjectProgressDialogViewModel : DialogViewModelBase
    {

        /// <summary>
        /// running means Close requests cancellation, cancel means Close closes with false, and
        /// finished means Close closes with true. The field's default is running, so a Close
        /// pressed before any work starts also counts as a cancel request.
        /// </summary>
        public enum OutputProjectState
        {
            running,
            cancel,
            finished,
        };

        #region ICommand一覧
        /// <summary>閉じるボタンにバインドするコマンド</summary>
        public ICommand CloseButtonClickCommand
        {
            get;
            private set;
        }

        /// <summary>結果ボタンにバインドするコマンド</summary>
        public DelegateCommand<object> ResultButtonClickCommand
        {
            get;
            private set;
        }
        #endregion

        #region プロパティ一覧

        /// <summary>出力処理の状態</summary>
        private OutputProjectState outputProjectState;

        /// <summary>出力先情報(出力先毎にプログレスバーの数値と結果を管理する)</summary>
        private ObservableCollection<OutputDestinationInfo> outputProjectInfo_List;
        /// <summary>
        /// Rows in display order. ControlOutputProject processes only index 0, while
        /// ControlUploadProject walks every row in order.
        /// </summary>
        public ObservableCollection<OutputDestinationInfo> OutputProjectInfo_List
        {
            get
            {
                return outputProjectInfo_List;
            }
            set
            {
                this.SetProperty(ref this.outputProjectInfo_List, value);
            }
        }

        /// <summary>出力プログレスバーで選択しているアイテム</summary>
        private OutputDestinationInfo outputProjectInfo_SelectedItem;
        public OutputDestinationInfo OutputProjectInfo_SelectedItem
        {
            get
            {
                return outputProjectInfo_SelectedItem;
            }
            set
            {
                this.SetProperty(ref this.outputProjectInfo_SelectedItem, value);
            }
        }

        /// <summary>出力プログレスバーの最大高さ</summary>
        private int dataGridMaxHeight;
        public int DataGridMaxHeight
        {
            get
            {
                return dataGridMaxHeight;
            }
            set
            {
                this.SetProperty(ref this.dataGridMaxHeight, value);
            }
        }

        /// <summary>出力ステート</summary>
        private string processStatusText;
        public string ProcessStatusText
        {
            get
            {
                return processStatusText;
            }
            set
            {
                this.SetProperty(ref this.processStatusText, value);
            }
        }

        /// <summary>出力Close button text</summary>
        private string closeButtonText;
        public string CloseButtonText
        {
            get
            {
                return closeButtonText;
            }
            set
            {
                this.SetProperty(ref this.closeButtonText, value);
            }
        }
        #endregion

        #region プロパティ以外
        /// <summary>出力オブジェクト</summary>
        private ProjectCopyUtil copyUtil = new ProjectCopyUtil();

        /// <summary>Projectorオブジェクト</summary>
        private ProjectorConectionManager projectorConectionManager = new ProjectorConectionManager();

        /// <summary>プロジェクタ認証ダイアログ</summary>
        private IDialogService dlgAuthentication;

        /// <summary>アップロードプロジェクトならプロジェクタ認証ダイアログあり</summary>
        private bool isUploadProjector
        {
            // The mode comes from the constructor argument: a null dialog service means folder
            // output, and any other value means projector upload.
            get
            {
                return this.dlgAuthentication == null ? false : true;
            }
        }
        /// <summary> アップロード時に 出力先プロジェクタを紐づける際の辞書 </summary>
        private Dictionary<OutputDestinationInfo, NetworkProjectorInfo> uploadProjectorDictionary =
            new Dictionary<OutputDestinationInfo, NetworkProjectorInfo>();

        #endregion
        /// <summary>
        /// Pass null for folder output. Pass a dialog service to turn on upload mode and the
        /// password re-prompt in ConnectProjector.
        /// </summary>
        public OutputProjectProgressDialogViewModel(IDialogService _dlgAuthentication)
        {
            this.dlgAuthentication = _dlgAuthentication;

            //メソッドをバインド
            this.CloseButtonClickCommand = new DelegateCommand(this.CloseButtonClicked);
            this.ResultButtonClickCommand = new DelegateCommand<object>(this.ResultButtonClicked);

            this.OutputProjectInfo_List = new ObservableCollection<OutputDestinationInfo>();
            this.ProcessStatusText = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_RUNNING");
            this.CloseButtonText = App.LoadString("COMMON_BUTTON_CANCEL");
            this.DataGridMaxHeight = 430;
        }

        /// <summary>
        ///  閉じるボタン押下時処理
        /// </summary>
        public void CloseButtonClicked()
        {
            // The same button first cancels, then closes. For example, during a copy the first
            // press sets cancel, and once the copy returns with the row marked Cancel, a second
            // press closes the dialog with false.
            switch (this.outputProjectState)
            {

                case OutputProjectState.running:
                    // This only flags the request. The running task sees the flag after the worker
                    // returns, or through a TaskCanceledException during upload.
                    this.outputProjectState = OutputProjectState.cancel;
                    if (this.isUploadProjector)
                    {
                        this.projectorConectionManager.CancelUploadAsync();
                    }
                    else
                    {
                        this.copyUtil.CancelAsync();
                    }
                    break;

                case OutputProjectState.cancel:
                    this.CloseDialog(false);
                    break;

                case OutputProjectState.finished:
                    this.CloseDialog(true);
                    break;
            }
        }

        /// <summary>
        ///  結果ボタン押下時処理
        /// </summary>
        /// <param name="item"></param>
        public void ResultButtonClicked(object item)
        {
            // item is the row passed as the command parameter. Anything that is not an
            // OutputDestinationInfo is ignored.
            OutputDestinationInfo outputDestinationInfo = item as OutputDestinationInfo;
            if (outputDestinationInfo is null)
            {
                return;
            }

            // Only Cancel and Failed rows show a message. Success and None rows do nothing.
            if (outputDestinationInfo.Result == OutputResult.Cancel)
            {
                App.ShowErrorBox("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_CANCEL","OUTPUT_PROJECT_DIALOG_OUTPUT_ERROR_MESSAGE_CAPTION","");
            }
            else if(outputDestinationInfo.Result == OutputResult.Failed)
            {
                string caption = App.LoadString("OUTPUT_PROJECT_DIALOG_OUTPUT_ERROR_MESSAGE_CAPTION");
                App.ShowMessageBox(outputDestinationInfo.ErrorDescription, caption, MessageBoxButton.OK,MessageBoxImage.Hand);
            }
        }

        public void SetOutputDestinationInfo(string outputDestination)
        {
            OutputDestinationInfo destinationInfo =
                   new OutputDestinationInfo(outputDestination);
            this.OutputProjectInfo_List.Add(destinationInfo);
        }

        /// <summary>
        /// Every row created here is also mapped to its projector. ControlUploadProject looks each
        /// row up in this map, so upload expects all rows to come from this method.
        /// </summary>
        public void SetOutputProjectorInfo(List<NetworkProjectorInfo> uploadProjectorList)
        {
            foreach (NetworkProjectorInfo projector in uploadProjectorList)
            {
                OutputDestinationInfo destinationInfo = new OutputDestinationInfo(projector.ProjectorName);
                this.OutputProjectInfo_List.Add(destinationInfo);
                this.uploadProjectorDictionary.Add(destinationInfo,projector);
            }
        }

        /// <summary>
        /// 出力プロジェクトのコントローラ
        /// </summary>
        public async void ControlOutputProject(string srcProjRootFolder)
        {
            //注記： destinationInfoは、BindableBaseを継承しているため、プロパティバインドによって自動的に画面に反映される( view一覧からデータ化けの原因)           
            OutputDestinationInfo outputDestinationInfo = this.OutputProjectInfo_List[0];
            // Needs at least one row. Only the first row's destination is written to.
            string dstProjRootFolder = outputDestinationInfo.OutputDestination;

            this.outputProjectState = OutputProjectState.running;
            outputDestinationInfo.ProgressValue = 0;
            try
            {
                this.copyUtil.Initialize();
                // Turns per-mille progress into the percent shown in the row, so 500 becomes 50.
                this.copyUtil.ProgressChanged += (_s, _o) =>
                {
                    outputDestinationInfo.ProgressValue =
                    this.copyUtil.ProgressPermille / 10;
                };
                // The copy runs on a worker thread so the UI keeps responding. Execution resumes
                // here only when the copy has returned or thrown.
                await Task.Run(() =>
                {
                    
                    this.copyUtil.OutputProject(srcProjRootFolder, dstProjRootFolder);
                });
                // Still running means Close was not pressed during the copy. Otherwise
                // CloseButtonClicked already set cancel, the row becomes Cancel, and the state
                // stays cancel so the next Close returns false.
                if (this.outputProjectState == OutputProjectState.running)
                {
                    this.outputProjectState = OutputProjectState.finished;
                    outputDestinationInfo.Result = OutputResult.Success;
                    outputDestinationInfo.ProgressValue = 100.0;
                    this.ProcessStatusText = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_COMPLETION");
                    this.CloseButtonText = App.LoadString("COMMON_BUTTON_CLOSE");
                }
                else
                {
                    outputDestinationInfo.Result = OutputResult.Cancel;
                    this.ProcessStatusText = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_CANCEL");
                    this.CloseButtonText = App.LoadString("COMMON_BUTTON_CLOSE");
                }
            }
            catch (Exception ex)
            {
                // エラー報告:雛型記述変更（ログ関数名）
                App.LogException(ex);

                SetErrorResultToOutputDestinationInfo(outputDestinationInfo, ex);

                // Setting cancel makes the next Close close the dialog with false.
                this.outputProjectState = OutputProjectState.cancel;
                outputDestinationInfo.Result = OutputResult.Failed;
                this.ProcessStatusText = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_ERROR");
                this.CloseButtonText = App.LoadString("COMMON_BUTTON_CLOSE");

                // 中途フォルダの削除
                // 540クラスは作ったファイルを消す
                var projectorFolder = ProjectFolderManager.GetProjectorFolder(dstProjRootFolder);
                // The projector folder under the destination is removed, and so is the XML that
                // AutoStartSfc handles for it.
                FileSystemUtil.SafeDeleteFolder(projectorFolder);
                // 520クラスのXMLは消すだけ
                AutoStartSfc autoStartSfc = new AutoStartSfc(dstProjRootFolder);
                autoStartSfc.RemoveXml(-1);
            }
        }

        /// <summary>
        /// オブジェクトプロジェクトのコントローラ
        /// </summary>
        /// <param name="srcProjRootFolder"></param>
        public async void ControlUploadProject(string srcProjRootFolder)
        {

            // Resets the texts, because the dialog's status and button are shared by every row of
            // the upload.
            this.ProcessStatusText = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_RUNNING");
            this.CloseButtonText = App.LoadString("COMMON_BUTTON_CANCEL");

            // Summarises all rows. It starts at Success, becomes Failed on any failure, and
            // becomes Cancel on cancellation, and a later successful row never sets it back. For
            // example, with three projectors where the second fails, the third still uploads but
            // the final status shows the error text.
            OutputResult innerResult = OutputResult.Success;
            //アップロード時の処理・・・その他処理とは異なり、出力先一つずつ処理を回したいので、forと
            OutputDestinationInfo curDestinationInfo = new OutputDestinationInfo();
            // The handler captures the variable and not a row, so reassigning it for each row
            // sends progress to the current row. The empty placeholder gives it a target before
            // the loop starts.
            this.projectorConectionManager.ProgressChanged += (_s, _o) =>
            {
                curDestinationInfo.ProgressValue = this.projectorConectionManager.ProgressPermille / 10;
            };
            foreach (OutputDestinationInfo outputDestinationInfo in this.OutputProjectInfo_List)
            {

                // The state is reset for each row, so the cancel state left by a failed earlier
                // row does not stop the rows after it.
                this.outputProjectState = OutputProjectState.running;
                curDestinationInfo = outputDestinationInfo;

                NetworkProjectorInfo uploadProjector = this.uploadProjectorDictionary[outputDestinationInfo];

                AppConfigDataManager _configDataManager = AppConfigDataManager.GetInstance();
                // A load failure is logged and the password cleared, and the upload continues with
                // whatever user name is left.
                try
                {
                    //アップロード先のプロジェクタIDの認証情報をコンフィグファイルから取得
                    _configDataManager.LoadUploadProjectorAnthenticationInfo(uploadProjector);
                }
                catch(Exception ex)
                {
                    // エラー報告:雛型記述変更（ログ関数名）
                    App.LogException(ex);
                    uploadProjector.Password = "";
                }
                
                // Fixed default credentials are used only when both the user name and the password
                // are empty.
                if(string.IsNullOrEmpty(uploadProjector.UserName) && string.IsNullOrEmpty(uploadProjector.Password) )
                {
                    uploadProjector.UserName = "EPSONWEB"; //固定値
                    uploadProjector.Password = "admin"; //固定値
                }

                try
                {
                    // False means the user dismissed the password prompt. The row fails and the
                    // loop moves on to the next projector.
                    if (!await this.ConnectProjector(uploadProjector))
                    {
                        // エラーはダイアログでユーザーが停止　出力先のプロジェクタを見つけられない等の場合、エラー処理後メインに戻る
                        outputDestinationInfo.ErrorDescription = App.LoadString("OUTPUT_NETWORK_PROJECTOR_AUTHENTICATION_DIALOG_ERROR");
                        outputDestinationInfo.Result = OutputResult.Failed;
                        this.outputProjectState = OutputProjectState.cancel;
                        innerResult = OutputResult.Failed;
                        continue;
                    }

                    // 認証OKだったのでコンフィグファイルにパスワード情報を入れる(成功時、認証タイムアウト時)
                    _configDataManager.SaveUploadProjectorAuthenticationInfo(uploadProjector);
                    // The credentials that just connected, including a password typed into the
                    // prompt, are saved and written out before the upload starts.
                    _configDataManager.Export();

                    //プロジェクタをアップロードできるか確認
                    await this.projectorConectionManager.CheckUploadAvailability(srcProjRootFolder, uploadProjector);

                    // Any exception from the availability check, the initialization or the upload
                    // lands in the catch below.
                    this.projectorConectionManager.UploadInitialize();
                    //アップロード
                    await this.projectorConectionManager.UploadProject(uploadProjector, srcProjRootFolder);

                    // キャンセル時用
                    if (this.outputProjectState == OutputProjectState.cancel)
                    {
                        // Close was pressed and the upload returned without throwing. This row and
                        // every row not yet finished become Cancel, and the remaining projectors
                        // are skipped.
                        outputDestinationInfo.Result = OutputResult.Cancel;
                        innerResult = OutputResult.Cancel;
                        this.SetCancelResultToAllUploadDestination();
                        break;
                    }
                    
                    if (this.outputProjectState == OutputProjectState.running)
                    {
                        outputDestinationInfo.Result = OutputResult.Success;
                        outputDestinationInfo.ProgressValue = 100.0;
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // エラー報告:雛型記述変更（ログ関数名）
                    App.LogException(ex);

                    // Cancellation that surfaces as an exception ends the loop in the same way as
                    // the state check above. Other exceptions fail only this row, and the loop
                    // continues.
                    if (ex is TaskCanceledException)
                    {
                        // キャンセルは他プロジェクタ設定も一括変更
                        outputDestinationInfo.Result = OutputResult.Cancel;
                        innerResult = OutputResult.Cancel;
                        this.SetCancelResultToAllUploadDestination();
                        break;
                    }

                    //エラー情報登録
                    this.SetErrorResultToOutputDestinationInfo(outputDestinationInfo, ex);
                    outputDestinationInfo.Result = OutputResult.Failed;
                    // This cancel lasts only until the next row resets the state to running.
                    this.outputProjectState = OutputProjectState.cancel;
                    innerResult = OutputResult.Failed;
                }
            }

            //全ての出力先が完了した結果、どう扱うか
            if (innerResult == OutputResult.Success)
            {
                this.ProcessStatusText = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_COMPLETION");
                this.CloseButtonText = App.LoadString("COMMON_BUTTON_CLOSE");
            }
            else if (innerResult == OutputResult.Cancel)
            {
                this.ProcessStatusText = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_CANCEL");
                this.CloseButtonText = App.LoadString("COMMON_BUTTON_CLOSE");
            }
            else
            {
                this.ProcessStatusText = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_ERROR");
                this.CloseButtonText = App.LoadString("COMMON_BUTTON_CLOSE");
            }
            // Set whatever the outcome, so after an upload Close always closes the dialog with
            // true.
            this.outputProjectState = OutputProjectState.finished;
        }


        /// <summary>
        /// プロジェクタ接続
        /// 認証失敗時は認証ダイアログを利用可能
        /// </summary>
        /// <param name="uploadProjector"></param>
        /// <returns></returns>
        private async Task<bool> ConnectProjector(NetworkProjectorInfo uploadProjector)
        {
            // Retries through recursion. Each failed connect shows the password prompt and tries
            // again with the new password, until a connect succeeds or the prompt is cancelled.
            // Only the password is replaced, and exceptions from the connect are not caught here,
            // so they reach the caller's catch.
            if (!await this.projectorConectionManager.ConnectionProjector(uploadProjector))
            {
                //認証ダイアログの表示
                // 例えばIPアドレス指定エラーはこちらを通る
                NetworkProjectorAuthenticationDialogViewModel authenticationVM =
                    new NetworkProjectorAuthenticationDialogViewModel(uploadProjector.ProjectorName);

                // Relies on dlgAuthentication being set, which holds whenever ControlUploadProject
                // is used in upload mode.
                if (this.dlgAuthentication.ShowDialog(authenticationVM))
                {

                    uploadProjector.Password = authenticationVM.NetworkProjectorPassword;
                }
                else
                {
                    // 再認証はしない
                    return false;
                }
                // 次の認証(新しい認証）を試す→成功したら上でループを抜ける →エラーが起こったら、例外になるので、out処理に飛ぶ
                return await ConnectProjector(uploadProjector);
                
            }
            // 認証成功
            return true;
        }

        /// <summary>
        /// Targets that already succeeded or failed keep their result.
        /// </summary>
        private void SetCancelResultToAllUploadDestination()
        {
            // Rows still at None, meaning not yet reached, and the current row end up as Cancel.
            foreach(OutputDestinationInfo outputDestinationInfo in this.OutputProjectInfo_List)
            {
                if (outputDestinationInfo.Result == OutputResult.Success || outputDestinationInfo.Result == OutputResult.Failed) { continue; }
                outputDestinationInfo.Result = OutputResult.Cancel;
            }
        }
        private void SetErrorResultToOutputDestinationInfo(OutputDestinationInfo outputDestinationInfo, Exception ex)
        {

            // Known connection and upload statuses map to specific messages, and any other status
            // or exception type gets the generic error text. For example, an upload exception with
            // InsufficientMemoryError shows the free-space message.
            if (ex is ProjectorConectionManager.ProjectorConnectionException)
            {
                switch ((ex as ProjectorConectionManager.ProjectorConnectionException).connectionExceptionStatus)
                {
                    case ConnectionExceptionStatus.AuthenticationError:
                        outputDestinationInfo.ErrorDescription = App.LoadString("OUTPUT_NETWORK_PROJECTOR_AUTHENTICATION_DIALOG_ERROR");
                        break;
                    case ConnectionExceptionStatus.PowerOFF:
                        outputDestinationInfo.ErrorDescription = App.LoadString("OUTPUT_NETWORK_PROJECTOR_POWEROFF_ERROR_MESSAGE");
                        break;
                    default:
                        outputDestinationInfo.ErrorDescription = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_ERROR");
                        break;
                }
                return;
            }

            if (ex is ProjectorConectionManager.ProjectorUploadException)
            {
                switch ((ex as ProjectorConectionManager.ProjectorUploadException).uploadExceptionStatus)
                {
                    case UploadExceptionStatus.ExternalStorageError:
                        outputDestinationInfo.ErrorDescription = App.LoadString("OUTPUT_NETWORK_PROJECTOR_WRITEPROTECT_ERROR_MESSAGE");
                        break;
                    case UploadExceptionStatus.InsufficientMemoryError:
                        outputDestinationInfo.ErrorDescription = App.LoadString("COMMON_ERROR_MESSAGE_FREE_SPACE");
                        break;
                    default:
                        outputDestinationInfo.ErrorDescription = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_ERROR");
                        break;
                }
                return;
            }

            outputDestinationInfo.ErrorDescription = App.LoadString("OUTPUT_PROJECT_PROGRESS_DIALOG_STATE_ERROR");

        }

    }

}
