/*
 * Lets the user type a projector address in four separate fields, raises IpPjSearchEvent with the
 * dotted address, and turns the search result it is handed back into a projector name, a status
 * text and the enabled state of the Add button. SearchButtonClicked clears the previous result
 * before it raises the event. UpdateSearchResult accepts the matching list, and AddButtonClicked
 * then raises AddProjectorIpTabEvent so the host can pick up IpSearchedProjector. The upload flag
 * given to the constructor decides whether playback support and playback mode must be checked
 * before Add is enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using ContentsManagementApp.Model;
using ContentsManagementApp.View;
using Prism.Commands;
using Prism.Mvvm;


namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// メインウィンドウのIPアドレス検索TabItem用ViewModel
    /// </summary>
    public class IpSearchProjectorTabItemViewModel : BindableBase
    {
        /// <summary>
        /// SearchButtonClicked raises this with the four fields joined by dots. The handler does
        /// the actual search, and UpdateSearchResult is where this view model takes in a result
        /// list.
        /// </summary>
        public delegate void IpPjSearchEventHandler(string ipAddress);
        /// <summary>
        /// AddButtonClicked raises this with this view model as sender. Handlers can read
        /// IpSearchedProjector to get the projector that was found.
        /// </summary>
        public event EventHandler AddProjectorIpTabEvent;
        public event IpPjSearchEventHandler IpPjSearchEvent;

        /// <summary>検索ボタンにバインドするコマンド</summary>
        public ICommand SearchButtonClickCommand { get; private set; }
        /// <summary>追加ボタンにバインドするコマンド</summary>
        public ICommand AddButtonClickCommand { get; private set; }
        /// <summary>追加ボタンの有効or無効</summary>
        private bool addButtonIsEnabled;
        /// <summary>
        /// Only UpdateSearchResult turns this on, after a projector was found and, in upload mode,
        /// after it passed both playback checks. A new search or an empty result turns it off
        /// again.
        /// </summary>
        public bool AddButtonIsEnabled
        {
            get { return addButtonIsEnabled; }
            set { this.SetProperty(ref this.addButtonIsEnabled, value); }
        }

        /// <summary>検索ボタンの有効or無効</summary>
        private bool searchButtonIsEnable;
        /// <summary>
        /// Starts disabled and is changed only through UpdateSearchButtonState.
        /// </summary>
        public bool SearchButtonIsEnable
        {
            get { return searchButtonIsEnable; }
            set { this.SetProperty(ref this.searchButtonIsEnable, value); }
        }

        /// <summary>プロジェクタ状態の表示or非表示</summary>
        private Visibility pjStatusTextVisibility;
        public Visibility PjStatusTextVisibility
        {
            get { return pjStatusTextVisibility; }
            set { this.SetProperty(ref this.pjStatusTextVisibility, value); }
        }

        /// <summary> 入力されるIPアドレス 左欄 の値</summary>
        private string ipAddressLeft;
        /// <summary>
        /// The four fields are joined in the order Left, MiddleLeft, MiddleRight, Right. For
        /// example, A, B, C and D become "A.B.C.D".
        /// </summary>
        public string IpAddressLeft
        {
            get { return ipAddressLeft; }
            set { this.SetProperty(ref this.ipAddressLeft, value); }
        }

        /// <summary> 入力されるIPアドレス 中央左欄 の値</summary>
        private string ipAddressMiddleLeft;
        public string IpAddressMiddleLeft
        {
            get { return ipAddressMiddleLeft; }
            set { this.SetProperty(ref this.ipAddressMiddleLeft, value); }
        }

        /// <summary> 入力されるIPアドレス 中央右欄 の値</summary>
        private string ipAddressMiddleRight;
        public string IpAddressMiddleRight
        {
            get { return ipAddressMiddleRight; }
            set { this.SetProperty(ref this.ipAddressMiddleRight, value); }
        }

        /// <summary> 入力されるIPアドレス 右欄 の値</summary>
        private string ipAddressRight;
        public string IpAddressRight
        {
            get { return ipAddressRight; }
            set { this.SetProperty(ref this.ipAddressRight, value); }
        }

        /// <summary> 入力されるプロジェクタ名称 </summary>
        private string projectorName;
        public string ProjectorName
        {
            get { return projectorName; }
            set { this.SetProperty(ref this.projectorName, value); }
        }

        /// <summary> 入力されるプロジェクタ状態</summary>
        private string projectorStatus;
        public string ProjectorStatus
        {
            get { return projectorStatus; }
            set { this.SetProperty(ref this.projectorStatus, value); }
        }

        /// <summary> プロジェクタ検索状態</summary>
        public NetworkProjectorInfo IpSearchedProjector { get; private set; }


        /// <summary>
        /// Fixed at construction. True adds the playback support and playback mode checks in
        /// UpdateSearchResult. False enables Add for any projector that is found.
        /// </summary>
        private bool IsSearchUploadProjector;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IpSearchProjectorTabItemViewModel(bool _isSearchUploadProjector)
        {
            this.PjStatusTextVisibility = System.Windows.Visibility.Visible;
            this.IsSearchUploadProjector = _isSearchUploadProjector;

            this.AddButtonIsEnabled = false;
            this.SearchButtonIsEnable = false;

            //メソッドをバインド
            this.SearchButtonClickCommand = new DelegateCommand(this.SearchButtonClicked);
            this.AddButtonClickCommand = new DelegateCommand(this.AddButtonClicked);
        }

        /// <summary>
        /// Uses only the first entry of the list and ignores any others. In transfer mode the
        /// status text is not set here, so it keeps the null value that SearchButtonClicked left.
        /// </summary>
        public void UpdateSearchResult(List<NetworkProjectorInfo> _searchProjectorList)
        {
            //プロジェクタが見つからない場合はエラー表示して終了
            if (_searchProjectorList.Count == 0) {
                // The error text goes into the name field. IpSearchedProjector is not touched, so
                // it keeps whatever the last search left, which is null after SearchButtonClicked.
                this.ProjectorName = App.LoadString("SEARCH_NETWORK_PROJECTOR_DIALOG_ERROR_MESSAGE");
                this.ProjectorStatus = "-";
                this.AddButtonIsEnabled = false;
                return;
            }
            //プロジェクタが見つかった場合は、検索状態に保持
            this.IpSearchedProjector = new NetworkProjectorInfo(_searchProjectorList[0]);
            //プロジェクタ名を表示
            this.ProjectorName = this.IpSearchedProjector.ProjectorName;
            //プロジェクタ状態を表示 アップロード、転送設定それぞれで処理を変更
            if (this.IsSearchUploadProjector)
            {
                // The checks run in order: missing playback support first, then playback mode off.
                // Each shows the "cannot upload" text with the reason in parentheses on the next
                // line, and leaves Add disabled.
                if (!this.IpSearchedProjector.IsSignageSupported)
                {
                    //プロジェクタがプレイバック機能.非対応の場合は警告メッセージを表示して終了
                    string cannotUploadString = App.LoadString("SEARCH_NETWORK_PROJECTOR_DIALOG_STATUS_CANNOT_UPLOAD");
                    string notSupportedPlaybackErrorString = App.LoadString("SEARCH_NETWORK_PROJECTOR_DIALOG_PLAYBACK_NOT_SUPPORTED_ERROR");
                    this.ProjectorStatus = cannotUploadString + Environment.NewLine + "(" + notSupportedPlaybackErrorString + ")";
                    this.AddButtonIsEnabled = false;
                    return;
                }
                else
                {
                    if (!this.IpSearchedProjector.IsSignageModeOn)
                    {
                        //プロジェクタがプレイバック再生モードがオフの場合は警告メッセージを表示して終了
                        string cannotUploadString = App.LoadString("SEARCH_NETWORK_PROJECTOR_DIALOG_STATUS_CANNOT_UPLOAD");
                        string reproductionModeOffErrorString = App.LoadString("SEARCH_NETWORK_PROJECTOR_DIALOG_PLAYBACK_OFF_ERROR");
                        this.ProjectorStatus = cannotUploadString + Environment.NewLine + "(" + reproductionModeOffErrorString + ")";
                        this.AddButtonIsEnabled = false;
                        return;
                    }
                    else
                    {
                        //アップロード可能状態
                        this.ProjectorStatus = App.LoadString("SEARCH_NETWORK_PROJECTOR_DIALOG_STATUS_CAN_UPLOAD");
                        this.AddButtonIsEnabled = true;

                    }
                }
            }
            else
            {
                //転送の場合はプレイバック機能.非対応でもOK
                this.AddButtonIsEnabled = true;
            }
        }

        /// <summary>
        /// 検索ボタン押下時処理
        /// </summary>
        private void SearchButtonClicked()
        {
            // A search needs all four fields to be non-empty. Otherwise nothing is reset and no
            // event is raised. Only emptiness is checked, and the text is joined exactly as it was
            // typed.
            if (string.IsNullOrEmpty(this.IpAddressLeft) ||
                string.IsNullOrEmpty(this.IpAddressMiddleLeft) ||
                string.IsNullOrEmpty(this.IpAddressMiddleRight) ||
                string.IsNullOrEmpty(this.IpAddressRight)) {
                return;
            }
            // The previous result is cleared before the event is raised, so Add cannot act on the
            // projector from an earlier search.
            this.IpSearchedProjector = null;
            this.ProjectorName = null;
            this.ProjectorStatus = null;
            this.AddButtonIsEnabled = false;

            //入力されたIPアドレスからNetworkSearchで検索する
            string ipAddress =
                this.IpAddressLeft + "." +
                this.IpAddressMiddleLeft + "." +
                this.IpAddressMiddleRight + "." +
                this.IpAddressRight;
            // With no subscriber, the only effect of the click is the reset above.
            IpPjSearchEvent?.Invoke(ipAddress);

        }

        /// <summary>
        /// 追加ボタン押下
        /// </summary>
        private void AddButtonClicked()
        {
            this.AddProjectorIpTabEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns early when the requested state matches the current one, so a button that is
        /// already enabled is not checked against the fields again. Enabling also needs
        /// CheckIpAddressText. For example, requesting true while one field is empty sets the
        /// button to false.
        /// </summary>
        public void UpdateSearchButtonState(bool _isEnable)
        {

            if (this.SearchButtonIsEnable == _isEnable)
            {
                return;
            }

            if (_isEnable && this.CheckIpAddressText()) {
                this.SearchButtonIsEnable = true;
            }
            else
            {
                this.SearchButtonIsEnable = false;
            }
        }

        /// <summary>
        /// True only when none of the four fields is null or empty. This is the same test that
        /// SearchButtonClicked applies.
        /// </summary>
        public bool CheckIpAddressText()
        {
            if (string.IsNullOrEmpty(this.IpAddressLeft) ||
                string.IsNullOrEmpty(this.IpAddressMiddleLeft) ||
                string.IsNullOrEmpty(this.IpAddressMiddleRight) ||
                string.IsNullOrEmpty(this.IpAddressRight))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lets the host read the mode that was chosen at construction.
        /// </summary>
        public bool IsIpSearchForUpload()
        {
            return this.IsSearchUploadProjector;
        }
    }
}
