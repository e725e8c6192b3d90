/*
 * Hosts the top and edit pages in one frame and switches between them. The constructor imports the
 * app config, builds the screen view models with their dialogs, assigns the two pages' data
 * contexts and wires their events. Creating or opening a project loads it and shows the edit page,
 * and quitting the edit screen returns to the top page. Navigation only works once FrameLoad has
 * supplied the frame's NavigationService, and FrameUnload drops it again. Flow direction changes
 * from the top screen are applied to this view model and to both pages.
 */
using ContentsManagementApp.Model;
using ContentsManagementApp.View;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace ContentsManagementApp.ViewModel
{
    public class MainViewModel : BindableBase
    {
        /// <summary>
        /// ナビゲーションページの参照番号
        /// </summary>
        private enum NavigationPage
        {
            /// <summary>
            /// These values index pageList, so their order must match the order of the pages in
            /// that list.
            /// </summary>
            top = 0,
            edit,
        }
        /// <summary>
        /// 各ページの参照リスト
        /// </summary>
        private List<Page> pageList = new List<Page>() {
            new TopScreen(),
            new EditScreen()
        };

        #region バインディングで使用するコマンド
        /// <summary>
        /// フレーム読込時のコマンド
        /// </summary>
        public System.Windows.Input.ICommand FrameLoad { get; set; }

        /// <summary>
        /// フレーム解放時のコマンド
        /// </summary>
        public System.Windows.Input.ICommand FrameUnload { get; set; }

        /// <summary>
        /// バックスペース入力時のコマンド
        /// </summary>
        public System.Windows.Input.ICommand BackspaceKeyCommand { get; set; }
        #endregion

        #region プロパティ

        /// <summary>
        /// 表示方向決めバインディング用
        /// </summary>
        private FlowDirection determineFlowDirection;
        /// <summary>
        /// 表示方向決めバインディング用
        /// </summary>
        public FlowDirection DetermineFlowDirection
        {
            get { return determineFlowDirection; }
            set { SetProperty(ref determineFlowDirection, value); }
        }

        // 画面のデータコンテキスト
        private TopScreenViewModel TopScreenViewModel { get; set; }
        private EditScreenViewModel EditScreenViewModel { get; set; }
        #endregion

        /// <summary>
        /// フレーム格納用
        /// </summary>
        private NavigationService navigationService;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dlgCreator">各種画面ダイアログ生成オブジェクト</param>
        public MainViewModel(ICreateDialogService dlgCreator)
        {
            // コマンドのバインディング
            FrameLoad = new DelegateCommand<Frame>(FrameLoaded);
            FrameUnload = new DelegateCommand<Frame>(FrameUnloaded);
            BackspaceKeyCommand = new DelegateCommand(BackspaceKeyInput);

            // 設定ファイルを使って初期化
            LoadConfigFile();

            // 各画面のデータコンテキストを生成
            this.TopScreenViewModel = new TopScreenViewModel(dlgCreator);
            // The playlist, effect filter and time table tab view models are built here and handed
            // to the edit screen. Only their dialogs come from dlgCreator.
            PlaylistTabItemViewModel playlistVM =
                new PlaylistTabItemViewModel(
                    dlgCreator.CreateDialog<PlaylistSettingDialog>(),
                    dlgCreator.CreateDialog<ParallelConvertSettingDialog>(),
                    dlgCreator.CreateDialog<PlaylistAddContentsErrorDialog>(),
                    dlgCreator.CreateDialog<PreviewDialog>());
            EffectFilterTabItemViewModel effectFilterVM = new EffectFilterTabItemViewModel();
            TimeTableTabItemViewModel timeTableVM =
                new TimeTableTabItemViewModel(
                    dlgCreator.CreateDialog<NewEventDialog>(),
                    dlgCreator.CreateDialog<CopyEventDialog>(),
                    dlgCreator.CreateDialog<RepeatCopyEventsDialog>(),
                    dlgCreator.CreateDialog<DeletePeriodDialog>(),
                    dlgCreator.CreateDialog<SyncSettingDialog>());
            this.EditScreenViewModel =
                new EditScreenViewModel(
                    playlistVM, effectFilterVM, timeTableVM,
                    dlgCreator.CreateDialog<CopyProjectDialog>(),
                    dlgCreator.CreateDialog<OutputProjectDialog>(),
                    dlgCreator.CreateDialog<ReservedOutputProjectProgressDialog>());

            // 画面間に必要なデータをコンテキストに格納
            pageList[(int)NavigationPage.top].DataContext = this.TopScreenViewModel;
            // Each page keeps its data context for the life of this object, so returning to a page
            // reuses the same view model.
            pageList[(int)NavigationPage.edit].DataContext = this.EditScreenViewModel;

            // 表示方向を更新する処理を追加
            this.TopScreenViewModel.ChangeFlowDirectionEvent += delegate (FlowDirection _flowValue)
            {
                // The new direction is applied to the bound property and to each page, including
                // the page not currently shown.
                DetermineFlowDirection = _flowValue;

                foreach (var _page in pageList)
                {
                    _page.FlowDirection = _flowValue;
                }
            };

            // プロジェクト作成イベントのハンドラを追加
            this.TopScreenViewModel.CreateProjectEvent += delegate (string projRootFolder, ProjectInfo info)
            {
                // Creating and opening a project both go through OpenProject; only the
                // isNewProject flag differs.
                OpenProject(projRootFolder, info, true);
            };

            // プロジェクトを開くイベントのハンドラを追加
            this.TopScreenViewModel.OpenProjectEvent += delegate (string projRootFolder, ProjectInfo info)
            {
                OpenProject(projRootFolder, info, false);
            };

            // トップページに戻るイベントのハンドラを追加（未保存の場合の確認などが出る）
            this.EditScreenViewModel.QuitEditEvent += delegate (object _o, EventArgs _e)
            {
                TransitionTopPage();
            };
        }

        /// <summary>
        /// 設定ファイルの初期化
        /// </summary>
        private void LoadConfigFile()
        {
            // The config file sits in a fixed subfolder of the user's roaming ApplicationData
            // folder.
            string configPath = Path.Combine(
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "MIVOLIX Projector",
                        "Mivolix Projector Content Manager Ver.1"),
                    "Mivolix Projector Content Manager.conf");

            // The path must be set on the singleton before Import reads it. This runs in the
            // constructor before any screen view model is built.
            AppConfigDataManager instance = AppConfigDataManager.GetInstance();
            instance.configPath = configPath;
            instance.Import();
        }

        /// <summary>
        /// フレーム読み込みイベント
        /// </summary>
        /// <param name="_frame">フレーム</param>
        private void FrameLoaded(Frame _frame)
        {
            // ナビゲーションサービスが初期化されていなければ
            // フレーム情報をナビゲーションサービスに設定
            if (navigationService == null)
            {
                // Only the first load after construction or after an unload captures the frame and
                // shows the top page. Later loads keep the current page.
                navigationService = _frame.NavigationService;

                // トップのページを表示
                TransitionTopPage();
            }
        }

        /// <summary>
        /// フレーム解放イベント
        /// </summary>
        /// <param name="_frame">フレーム</param>
        private void FrameUnloaded(Frame _frame)
        {
            // ナビゲーションサービスのページ情報を消去
            if (navigationService != null)
            {
                // Clearing the service lets the next FrameLoad capture the frame again and return
                // to the top page. Until then, CheckProjectClose reports true and
                // BackspaceKeyInput does nothing.
                navigationService = null;
            }
        }

        /// <summary>
        /// BackSpaceボタン押下イベント
        /// </summary>
        private void BackspaceKeyInput()
        {
            // Backspace acts only while the edit page is shown, and the result of CloseProjectData
            // is not used here.
            if (navigationService != null
                && navigationService.Content == pageList[(int)NavigationPage.edit])
            {
                // 編集画面からトップ画面へ戻る
                EditScreenViewModel.CloseProjectData();
            }
        }

        /// <summary>
        /// プロジェクトの編集画面からの終了処理
        /// モードレスダイアログでプロジェクトを開こうとしたときに確認する
        /// </summary>
        public bool CheckProjectClose()
        {
            // True means the caller may go on: either there is no frame or the top page is
            // showing. On the edit page the answer comes from CloseProjectData.
            if (navigationService == null) {
                return true;
            }
            if (navigationService.Content == pageList[(int)NavigationPage.edit]) {
                return EditScreenViewModel.CloseProjectData();
            }
            return true;
        }

        /// <summary>
        /// トップページへ画面遷移
        /// </summary>
        private void TransitionTopPage()
        {
            // Display info is refreshed before navigating, so the top page shows current data.
            // navigationService must already be set by FrameLoaded. The garbage collection is
            // queued at ApplicationIdle, so it runs after the dispatcher has finished the
            // navigation work.
            TopScreenViewModel.UpdateDisplayInfo();
            navigationService.Navigate(pageList[(int)NavigationPage.top]);

            // トップページに戻ったときに ガベージコレクションを実行する
            App.Current.Dispatcher.BeginInvoke(new Action(() => App.RunGC()), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// プロジェクトを開く
        /// </summary>
        /// <param name="projRootFolder">プロジェクトのルートフォルダ</param>
        /// <param name="info">プロジェクト情報</param>
        /// <param name="isNewProject">新規にプロジェクトを作成するならtrue</param>
        private void OpenProject(string projRootFolder, ProjectInfo info, bool isNewProject)
        {
            // Data is loaded before navigating, so a failed load keeps the current page and shows
            // a warning. The wait cursor is cleared in the finally block on both paths.
            try {
                // wait 状態にする
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // プロジェクトデータを読み込んで編集画面を表示させる
                EditScreenViewModel.LoadProjectData(projRootFolder, info, isNewProject);
                navigationService.Navigate(pageList[(int)NavigationPage.edit]);
            } catch (Exception e) {
                App.LogException(e);
                App.ShowWarningBox("COMMON_PROJECT_OPEN_ERROR_MESSAGE_BODY_TARGET_PROJECT_NOT_FOUND", "COMMON_PROJECT_OPEN_ERROR_MESSAGE_CAPTION");
                return;
            } finally {
                // wait 状態を戻す
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// 機器の状態が更新されたことを窓口クラスに通知する
        /// </summary>
        public void OnDeviceChanged()
        {
            // The null-conditional call skips the forward when TopScreenViewModel is not set.
            TopScreenViewModel?.OnDeviceChanged();
        }
    }
}
