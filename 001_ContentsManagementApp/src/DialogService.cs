/*
 * Shows WPF windows as modal dialogs bound to view models, plus a folder picker, and keeps an
 * owner chain between nested dialogs. CreateDialogService hands out a TopDialogService tied to a
 * fixed owner window. That service, and each SubDialogService spawned from it, creates a fresh
 * window for every show and runs it through DialogServiceBase.ShowDialogImpl, which lets the view
 * model's CloseEvent close the window. While a dialog is open, its window is held in _dialog, so
 * sub-dialogs and folder pickers created from that service take it as their owner at show time.
 * Around each modal show, App's dialog count is raised and then lowered again.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using ContentsManagementApp.View;
using ContentsManagementApp.ViewModel;

namespace ContentsManagementApp
{
    //============================================================================
    public class CreateDialogService : ICreateDialogService
    // [概要]
    //   新規ダイアログ作成クラス
    // [説明]
    //============================================================================
    {
        // [概要]
        //   デフォルトコンストラクタ
        // [引数]
        //   owner .. ダイアログ オーナー (null の場合、トップ ダイアログ)
        // [戻り値]
        //   なし
        Window _owner;
        //----------------------------------------------------------------------------
        public CreateDialogService(Window owner = null)
        //----------------------------------------------------------------------------
        {
            // The stored owner is passed unchanged to every TopDialogService this factory creates;
            // null gives dialogs with no owner window.
            _owner = owner;
        }
        //----------------------------------------------------------------------------
        public IDialogService CreateDialog<DialogType>() where DialogType:Window, new()
        // [概要]
        //   ダイアログを新規作成する
        // [引数]
        //   なし
        // [戻り値]
        //   生成されたダイアログへの ポインタ
        //----------------------------------------------------------------------------
        {
            // A new service is returned on every call, so each dialog gets its own service
            // instance and its own _dialog slot.
            return new TopDialogService<DialogType>(_owner);
        }
    }

    //============================================================================
    public class DialogServiceBase
    // [概要]
    //   ダイアログ クラスの基底クラス
    // [説明]
    //============================================================================
    {
        // [概要]
        //   現在ダイアログ
        // [説明]
        //   名前からすると _dialog の定義が適当だと思うが変更すると多くの修正が
        //   必要になるため、そのまま使用している。
        public Window _dialog { get;  private set; } = null;
        //----------------------------------------------------------------------------
        protected bool ShowDialogImpl(Window dlg, Window owner, DialogViewModelBase vm, bool blockParallelConversion)
        // [概要]
        //   ダイアログ作成して表示する
        // [引数]
        //   dlg                 .. ダイアログ
        //   owner               .. ダイアログのownerプロパティに設定する値
        //   vm                  .. View Model
        //   blockParallelConversion .. 並行変換をブロックするか？
        // [戻り値]
        //   現在のダイアログの閉じ方(OKボタン or NGボタン)
        //----------------------------------------------------------------------------
        {
            // _dialog holds the window only for the length of the modal loop; services created
            // from this one read it to find their owner while the dialog is open.
            _dialog = dlg;
            // メインウインドウをダイアログのオーナーに設定
            _dialog.Owner = owner;
            // オーナーウインドウの中央に表示するように設定
            _dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            //VMをDataCOntextに設定
            _dialog.DataContext = vm;
            // ダイアログを閉じるイベント
            EventHandler<DialogResultEventArgs> event_handler = (_s, _e)=>{
                // The view model closes the dialog by raising CloseEvent; the Result it carries
                // becomes DialogResult and therefore the value that ShowDialog returns below.
                _dialog.DialogResult = _e.Result;
                _dialog.Close();
            };

            // ViewModelのDialogResultイベントを購読
            vm.CloseEvent += event_handler;
            Cursor cur = null;
            // The count is raised only when blocking is requested, and the finally block checks
            // the same flag before lowering it, so the counter stays balanced even if showing the
            // window throws.
            if (blockParallelConversion)
            {
                App.IncDialogCount();
            }
            bool result = false;
            try
            {
                // Any override cursor the caller set, such as a busy cursor, is saved and cleared
                // so the modal dialog shows the normal arrow; ShowDialog's nullable result turns
                // into false when no DialogResult was set, for example when the window is closed
                // from its title bar.
                cur = Mouse.OverrideCursor;
                Mouse.OverrideCursor = null;
                // 「通常の矢印」を表示し、modal表示
                result = _dialog.ShowDialog().GetValueOrDefault();
            }
            finally
            {
                // Unsubscribing here means a view model reused for another dialog no longer
                // reaches this handler and does not try to close this window again.
                vm.CloseEvent -= event_handler;
                // The cursor is restored only if one had been set; when none was, the override was
                // already null and there is nothing to put back.
                if (cur != null)
                {
                    Mouse.OverrideCursor = cur;
                }
                if (blockParallelConversion)
                {
                    App.DecDialogCount();
                }
                // Clearing _dialog marks the service as having no open window, so an owner read
                // from it afterwards is null.
                _dialog = null;
            }
            return result;
        }
    }
    //============================================================================
    public class TopDialogService<DialogViewType> : DialogServiceBase, IDialogService, ICreateDialogService where DialogViewType:Window, new()
    // [概要]
    //   ダイアログ サービス class (トップ ダイアログ)
    // [説明]
    //============================================================================
    {
        /// <summary>
        /// Owner of every window this service shows; it may be null, which gives an unowned
        /// top-level dialog.
        /// </summary>
        Window _owner{ get; set; }

        //-------------------------------------------------------------------
        public TopDialogService(Window owner = null)
        // [概要]
        //   コンストラクタ
        // [引数]
        //   owner .. ダイアログ オーナー (null の場合、トップ ダイアログ)
        //-------------------------------------------------------------------
        {
            _owner = owner;
        }
        //-------------------------------------------------------------------
        public bool ShowDialog(DialogViewModelBase vm)
        // [概要]
        //   ダイアログを作成して表示する
        // [引数]
        //   vm .. View Model
        // [戻り値]
        //   現在のダイアログの閉じ方(OKボタン or NGボタン)
        //-------------------------------------------------------------------
        {
            // Each call creates a new window instance, because a closed WPF window cannot be shown
            // again; passing true counts this dialog in App's dialog count.
            return ShowDialogImpl(new DialogViewType(), _owner, vm, true);
        }
        //-------------------------------------------------------------------
        public bool ShowDialogNotBlockingConversion(DialogViewModelBase vm)
        // [概要]
        //   ダイアログを作成して表示する
        // [説明]
        //   ダイアログの表示中でも並行変換を妨げない
        // [引数]
        //   vm .. View Model
        // [戻り値]
        //   現在のダイアログの閉じ方(OKボタン or NGボタン)
        //-------------------------------------------------------------------
        {
            // Identical to ShowDialog except that it passes false, so App's dialog count is left
            // unchanged while this dialog is open.
            return ShowDialogImpl(new DialogViewType(), _owner, vm, false);
        }
        //-------------------------------------------------------------------
        public IOpenFolderDialogService CreateOpenFolderDialog()
        //-------------------------------------------------------------------
        {
            // The service itself is handed over, not a window, so the folder picker looks up
            // whichever window is open at the moment it is shown.
            return new OpenFolderDialogService(this);
        }
        //-------------------------------------------------------------------
        public IDialogService CreateDialog<SubDialogViewType>() where SubDialogViewType:Window, new()
        // [概要]
        //   ダイアログを新規作成する
        // [引数]
        //   なし
        // [戻り値]
        //   生成されたダイアログへの ポインタ
        //----------------------------------------------------------------------------
        {
            // The sub-dialog keeps a reference to this service and takes this service's open
            // window as its owner, so a sub-dialog shown from inside this dialog's modal loop
            // stays on top of it.
            return new SubDialogService<SubDialogViewType>(this);
        }
    }
    //============================================================================
    public class SubDialogService<DialogViewType> : DialogServiceBase, IDialogService, ICreateDialogService where DialogViewType:Window, new()
    // [概要]
    //   ダイアログサービスクラス (サブ ダイアログ)
    // [説明]
    //============================================================================
    {
        /// <summary>
        /// Parent service whose open window (_dialog) becomes the owner at show time; services can
        /// nest to any depth this way.
        /// </summary>
        DialogServiceBase _owner{ get; set; }

        //-------------------------------------------------------------------
        public SubDialogService(DialogServiceBase owner = null)
        // [概要]
        //   コンストラクタ
        // [引数]
        //   owner .. ダイアログ オーナー (null の場合、トップ ダイアログ)
        //-------------------------------------------------------------------
        {
            _owner = owner;
        }
        //-------------------------------------------------------------------
        public bool ShowDialog(DialogViewModelBase vm)
        // [概要]
        //   ダイアログを作成して表示する
        // [引数]
        //   vm .. View Model
        // [戻り値]
        //   現在のダイアログの閉じ方(OKボタン or NGボタン)
        //-------------------------------------------------------------------
        {
            // The owner is read from the parent's _dialog at the moment of showing, so it is the
            // parent window only while the parent is itself open, and null otherwise.
            return ShowDialogImpl(new DialogViewType(), _owner._dialog, vm, true);
        }
        //-------------------------------------------------------------------
        public bool ShowDialogNotBlockingConversion(DialogViewModelBase vm)
        // [概要]
        //   ダイアログを作成して表示する
        // [説明]
        //   ダイアログの表示中でも並行変換を妨げない
        // [引数]
        //   vm .. View Model
        // [戻り値]
        //   現在のダイアログの閉じ方(OKボタン or NGボタン)
        //-------------------------------------------------------------------
        {
            // Differs from ShowDialog only in that it does not raise App's dialog count.
            return ShowDialogImpl(new DialogViewType(), _owner._dialog, vm, false);
        }
        //-------------------------------------------------------------------
        public IOpenFolderDialogService CreateOpenFolderDialog()
        //-------------------------------------------------------------------
        {
            // Like the top-level service, it passes itself, so the picker is owned by this
            // sub-dialog's window while that window is open.
            return new OpenFolderDialogService(this);
        }
        //-------------------------------------------------------------------
        public IDialogService CreateDialog<SubDialogViewType>() where SubDialogViewType:Window, new()
        // [概要]
        //   ダイアログを新規作成する
        // [引数]
        //   なし
        // [戻り値]
        //   生成されたダイアログへの ポインタ
        //----------------------------------------------------------------------------
        {
            // Nesting continues: the new sub-dialog's owner is this sub-dialog's open window.
            return new SubDialogService<SubDialogViewType>(this);
        }
    }
    //============================================================================
    public class OpenFolderDialogService : IOpenFolderDialogService
    // [概要]
    //   フォルダ参照ダイアログ サービスクラス
    // [説明]
    //============================================================================
    {
        /// <summary>
        /// Service whose open window owns the picker; a null service, or one with no open window,
        /// gives an unowned picker.
        /// </summary>
        DialogServiceBase _owner;
        /// <summary>
        /// Last chosen folder path; it is null until a selection is confirmed and is reset on every
        /// show.
        /// </summary>
        string _folder;

        //-------------------------------------------------------------------
        public OpenFolderDialogService(DialogServiceBase owner = null)
        // [概要]
        //   コンストラクタ
        // [引数]
        //   owner .. ダイアログ オーナー (null の場合、トップ ダイアログ)
        //-------------------------------------------------------------------
        {
            _owner = owner;
        }
        //-------------------------------------------------------------------
        public bool ShowDialog(string defFolder)
        // [概要]
        //   ダイアログを表示
        // [引数]
        //   defFolder   .. デフォルト フォルダ
        // [戻り値]
        //   OK : true
        //   NG : false
        //-------------------------------------------------------------------
        {
            // Uses the Windows API Code Pack common file dialog, switched to folder-picking mode
            // below, with a localized title.
            CommonOpenFileDialog dlg = new CommonOpenFileDialog();
            // フォルダ選択モードに設定
            dlg.IsFolderPicker = true;
            // タイトル
            dlg.Title = App.LoadString("COMMON_SELECT_FOLDER_DIALOG_TITLE");
            // 初期表示フォルダの指定
            if (!string.IsNullOrEmpty(defFolder) && System.IO.Directory.Exists(defFolder))
            {
                // The default folder is used only when it is non-empty and exists on disk; a path
                // to a deleted folder, for example, falls back to null and leaves the start
                // location to the dialog.
                dlg.InitialDirectory = defFolder;
            }
            else
            {
                dlg.InitialDirectory = null;
            }

            // Reset before showing so that a cancelled dialog leaves SelectedFolder null rather
            // than holding the previous choice.
            _folder = null;
            // The folder picker always raises App's dialog count; the decrement sits in finally,
            // so the early return on cancel still lowers it.
            App.IncDialogCount();
            try
            {
                int result = 0;
                if (_owner == null || _owner._dialog == null)
                {
                    // With no open owner window, the picker is shown unowned.
                    result = (int)dlg.ShowDialog();
                }
                else
                {
                    // メインウインドウをダイアログのオーナーに設定
                    result = (int)dlg.ShowDialog(_owner._dialog);
                }
                // Any result other than Ok, including Cancel, returns false and stores no folder.
                if (result != (int)CommonFileDialogResult.Ok)
                {
                    return false;
                }
            }
            finally
            {
                App.DecDialogCount();
            }
            // In folder-picker mode, FileName holds the path of the chosen folder; it is read only
            // after the dialog has succeeded.
            _folder = dlg.FileName;
            return true;
        }
        //-------------------------------------------------------------------
        public string SelectedFolder
        // [概要]
        //   ダイアログで選択したフォルダを返す
        //-------------------------------------------------------------------
        {
            get
            {
                // Null before the first ShowDialog and after a cancelled one.
                return _folder;
            }
        }
    }
}
