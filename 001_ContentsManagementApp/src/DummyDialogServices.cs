/*
 * These classes implement the same dialog interfaces as the real services but never open a window.
 * Every ShowDialog variant reports success immediately, and creating a dialog or folder picker
 * yields another object of this kind. The folder picker reports the default folder it was given as
 * the selection.
 */
using System.Windows;
using ContentsManagementApp.View;
using ContentsManagementApp.ViewModel;

namespace ContentsManagementApp
{
    //---------------------------------------------------------------------------
    public class DummyCreateDialogService : ICreateDialogService
    // [概要]
    //   ダイアログ作成クラスのダミークラス
    //---------------------------------------------------------------------------
    {
        //----------------------------------------------------------------------------
        public DummyCreateDialogService()
        //----------------------------------------------------------------------------
        {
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
            // Every dialog type maps to the same kind of object; the type parameter only has to
            // meet the Window constraint, and no window is ever created.
            return new DummyDialogService();
        }
    }
    //---------------------------------------------------------------------------
    public class DummyDialogService : IDialogService, ICreateDialogService
    // [概要]
    //   ダイアログサービスクラスのダミークラス
    //---------------------------------------------------------------------------
    {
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
            // Always true, as if OK were pressed; the view model is never touched, so its
            // CloseEvent is never raised.
            return true;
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
            // Also always true; no dialog count is changed.
            return true;
        }
        //-------------------------------------------------------------------
        public IOpenFolderDialogService CreateOpenFolderDialog()
        //-------------------------------------------------------------------
        {
            // Returns a folder picker that needs no UI.
            return new DummyOpenFolderDialogService();
        }
        //-------------------------------------------------------------------
        public IDialogService CreateDialog<SubDialogType>() where SubDialogType:Window, new()
        // [概要]
        //   ダイアログを新規作成する
        // [引数]
        //   なし
        // [戻り値]
        //   生成されたダイアログへの ポインタ
        //----------------------------------------------------------------------------
        {
            // Nested requests return a fresh object of this class, so a chain of sub-dialogs stays
            // free of windows at any depth.
            return new DummyDialogService();
        }
    }
    //============================================================================
    public class DummyOpenFolderDialogService : IOpenFolderDialogService
    // [概要]
    //   フォルダ参照ダイアログ サービスクラスのダミークラス
    //============================================================================
    {
        /// <summary>
        /// Holds whatever was passed to the last ShowDialog call.
        /// </summary>
        string _folder;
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
            // The default folder is taken as the selection without any check, so a null, empty or
            // non-existent path comes back unchanged from SelectedFolder.
            _folder = defFolder;
            return true;
        }

        //-------------------------------------------------------------------
        public bool ShowDialogNotBlockingConversion(DialogViewModelBase vm)
        // [概要]
        //   ダイアログを作成して表示する
        // [引数]
        //   vm .. View Model
        // [戻り値]
        //   常に true
        //-------------------------------------------------------------------
        {
            // Always true, and the view model is not used.
            return true;
        }

        //------------------------------------------------------------------------
        public string SelectedFolder
        // [概要]
        //   ダイアログで選択したフォルダを返す
        //------------------------------------------------------------------------
        {
            get
            {
                // Null until ShowDialog has been called.
                return _folder;
            }
        }
    }

}
