/*
 * Backs the dialog that lists files rejected when adding to a playlist. Callers add
 * ErrorContentsInfo entries with AddErrorContentToList and then call LoadDefaultErrorContent to
 * show the first one. A list selection change runs the command, which copies the selected entry's
 * texts into this view model's bound properties. LoadedIndex records which entry is currently
 * shown, so a selection event for that same entry causes no reload. Closing empties the list and
 * closes the dialog through the base class.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// プレイリスト追加コンテンツエラー登録ダイアログビューモデル
    /// </summary>
    public class PlaylistAddContentsErrorDialogViewModel : DialogViewModelBase
    {
        /// <summary>
        /// エラー登録コンテンツ一覧コマンド
        /// </summary>
        public ICommand ErrorContentsListSelectionChangedCommand { get; set; }

        /// <summary>
        /// 閉じるボタンクリックコマンド
        /// </summary>
        public ICommand CloseButtonClickedCommand { get; set; }


        /// <summary>
        /// コマンドの登録
        /// </summary>
        private void SetCommands()
        {
            //イベントへのコマンド　一覧選択変更
            this.ErrorContentsListSelectionChangedCommand = new DelegateCommand(ErrorContentsListSelectionChanged);

            // Both commands take no parameter; the handler reads the current selection from
            // ErrorContentsInfo_SelectedIndex instead.
            this.CloseButtonClickedCommand = new DelegateCommand(CloseButtonClicked);

        }

        #region データソース
        /// <summary>
        /// エラー登録コンテンツ情報リストコレクション
        /// </summary>
        private ObservableCollection<ErrorContentsInfo> errorContentsInfo_List = new ObservableCollection<ErrorContentsInfo>();
        /// <summary>
        /// Replacing the whole collection notifies bindings, while Add and Clear are reported by
        /// the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<ErrorContentsInfo> ErrorContentsInfo_List
        {
            get => errorContentsInfo_List;
            set
            {
                SetProperty(ref errorContentsInfo_List, value);
            }
        }

        /// <summary>
        /// エラー登録コンテンツ情報選択インデックス
        /// </summary>
        private int errorContentsInfo_SelectedIndex = -1;
        /// <summary>
        /// A value of -1 means no selection; this value is bound two-way with the list's selection
        /// through SetProperty.
        /// </summary>
        public int ErrorContentsInfo_SelectedIndex
        {
            get => errorContentsInfo_SelectedIndex;
            set
            {
                SetProperty(ref errorContentsInfo_SelectedIndex, value);
            }
        }

        /// <summary>
        /// エラー登録コンテンツ情報読込済みインデックス
        /// </summary>
        private int errorContentsInfo_LoadedIndex = -1;
        /// <summary>
        /// This index is internal bookkeeping and raises no change notification. A value of -1
        /// means no entry's texts are loaded.
        /// </summary>
        public int ErrorContentsInfo_LoadedIndex
        {
            get => errorContentsInfo_LoadedIndex;
            set
            {
                if (errorContentsInfo_LoadedIndex != value)
                {
                    errorContentsInfo_LoadedIndex = value;
                }
            }
        }

        /// <summary>
        /// エラー内容テキスト
        /// </summary>
        private string _errorDetailsText;
        public string ErrorDetailsText
        {
            get
            {
                return _errorDetailsText;
            }
            set
            {
                SetProperty(ref _errorDetailsText, value);
            }
        }

        /// <summary>
        /// 対象ファイル再生可否表示する
        /// </summary>
        private bool _isShowFormatErrorText = false;
        public bool IsShowFormatErrorText
        {
            get
            {
                return _isShowFormatErrorText;
            }
            set
            {
                SetProperty(ref _isShowFormatErrorText, value);
            }
        }

        /// <summary>
        /// 対象ファイル情報Expander拡張するか
        /// </summary>
        private bool _isExpandInputFileInformation = false;
        public bool IsExpandInputFileInformation
        {
            get
            {
                return _isExpandInputFileInformation;
            }
            set
            {
                SetProperty(ref _isExpandInputFileInformation, value);
            }
        }

        /// <summary>
        /// Input file infomationテキスト
        /// </summary>
        private string _inputFileInfoText;
        public string InputFileInfoText
        {
            get
            {
                return _inputFileInfoText;
            }
            set
            {
                SetProperty(ref _inputFileInfoText, value);
            }
        }

        /// <summary>
        /// Available file formatテキスト
        /// </summary>
        private string _availableFormatText;
        public string AvailableFormatText
        {
            get
            {
                return _availableFormatText;
            }
            set
            {
                SetProperty(ref _availableFormatText, value);
            }
        }
        #endregion

        #region 初期化

        public PlaylistAddContentsErrorDialogViewModel()
        {
            SetCommands();
        }

        #endregion

        #region エラーコンテンツリスト

        /// <summary>
        /// エラー登録コンテンツ情報一覧変更イベント
        /// </summary>
        private void ErrorContentsListSelectionChanged()
        {
            // エラー内容の表示を登録選択ファイルへ変更
            if (ErrorContentsInfo_SelectedIndex != ErrorContentsInfo_LoadedIndex)
            {
                // The entry is reloaded only when the selection differs from what is loaded. For
                // example, with 2 selected and 2 loaded, nothing happens.
                SetSelectionErrorContentInfo(ErrorContentsInfo_SelectedIndex);
            }
        }

        #endregion

        #region コントロールイベント

        /// <summary>
        /// 閉じるボタンクリックイベント
        /// </summary>
        public void CloseButtonClicked()
        {
            //エラー一覧のクリア
            ErrorContentsInfo_List.Clear();

            // The list is emptied before closing, so the entries do not remain in this instance
            // afterwards.
            CloseDialog(true);
        }

        #endregion

        #region メソッド

        /// <summary>
        /// エラー登録コンテンツ情報の追加
        /// </summary>
        /// <param name="_errorContentsInfo">エラー登録コンテンツ情報</param>

        public void AddErrorContentToList(ErrorContentsInfo _errorContentsInfo)
        {
            // Adding an entry does not update the detail area; LoadDefaultErrorContent must be
            // called after all entries are added.
            this.ErrorContentsInfo_List.Add(_errorContentsInfo);
        }
        
        /// <summary>
        /// 選択エラー登録コンテンツ情報の設定
        /// </summary>
        /// <param name="_index">エラー登録コンテンツ情報の選択位置</param>
        private void SetSelectionErrorContentInfo( int _index)
        {

            //エラー内容の読込を再度行うように設定
            ErrorContentsInfo_LoadedIndex = -1;

            //対象ファイル再生可否表示を非表示
            IsShowFormatErrorText = false;
            
            //対象ファイル情報Expanderの拡張を解除
            IsExpandInputFileInformation = false;

            // For -1, the detail text is cleared. InputFileInfoText and AvailableFormatText keep
            // their previous values, but IsShowFormatErrorText is false.
            if (_index == -1)
            {
                ErrorDetailsText = "";
                //対象ファイル再生可否表示を非表示
                IsShowFormatErrorText = false;
                //対象ファイル情報Expanderの拡張を解除
                IsExpandInputFileInformation = false;

                return;
            }

            // The index must be within the list; a value other than -1 that is out of range throws
            // from the collection indexer.
            ErrorContentsInfo _targetErrorContentInfo = ErrorContentsInfo_List[_index];

            ErrorDetailsText = _targetErrorContentInfo.ErrorDetailsText;

            //対象ファイル再生可否表示するエラーを場合処理
            if (_targetErrorContentInfo.ContentErrorType == ErrorContentsInfo.ErrorType.ContentsFormatError)
            {
                //対象ファイル再生可否表示を表示
                IsShowFormatErrorText = true;
                //対象ファイル情報Expanderを拡張する
                IsExpandInputFileInformation = true;

                // File-info and format texts are copied only for format errors. For any other
                // type, they keep what an earlier entry left, with the display flag off.
                InputFileInfoText = _targetErrorContentInfo.InputFileInfoText;
                AvailableFormatText = _targetErrorContentInfo.AvailableFormatText;

            }
            //エラー内容の読込完了
            ErrorContentsInfo_LoadedIndex = _index;

        }

        /// <summary>
        /// エラー登録コンテンツ情報の設定
        /// </summary>
        public void LoadDefaultErrorContent()
        {
            // The selection is applied before SelectedIndex is set, so LoadedIndex already equals
            // the new index. A selection event raised by that assignment therefore does not reload
            // the same entry.
            if (ErrorContentsInfo_List.Count > 0)
            {
                SetSelectionErrorContentInfo(0);
                ErrorContentsInfo_SelectedIndex = 0;
            }
            else
            {
                SetSelectionErrorContentInfo(-1);
                ErrorContentsInfo_SelectedIndex = -1;
            }
        }
        #endregion
    }
}
