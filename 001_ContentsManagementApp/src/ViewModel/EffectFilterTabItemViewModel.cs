/*
 * Drives the effect filter tab: it lists the preset filters followed by the project's custom
 * filters, shows the selected filter, and lets the user attach an image to a custom filter,
 * preview the generated masks, then save, cancel or unregister it. InitFilterPanel copies a filter
 * into the bound properties and records it in effectFilter_LoadedIndex. UpdateCustomFilterImage
 * fills the shared FilterImageCreator and sets IsEdit. Save writes through the IEffectFilter
 * project and raises ModifiedEvent. Init must be called before use, because it supplies the
 * project and builds the list. A selection change first tries to save the pending edit and moves
 * the selection back when that fails.
 */
using ContentsManagementApp.Model;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ContentsManagementApp.ViewModel
{
    public class EffectFilterTabItemViewModel : BindableBase
    {
        /// <summary>
        /// フィルタ選択変更コマンド
        /// </summary>
        public DelegateCommand SelectionChangedCommand { get; private set; }

        /// <summary>
        /// ユーザーシェイプ画像の追加コマンド
        /// </summary>
        public DelegateCommand BrowseButtonClickCommand { get; private set; }

        /// <summary>
        /// ユーザーシェイプり画像の登録解除コマンド
        /// </summary>
        public DelegateCommand InitButtonClickCommand { get; private set; }

        /// <summary>
        /// ユーザーシェイプ画像の変更の保存コマンド
        /// </summary>
        public DelegateCommand SaveButtonClickCommand { get; private set; }

        /// <summary>
        /// ユーザーシェイプ画像の変更の破棄コマンド
        /// </summary>
        public DelegateCommand CancelButtonClickCommand { get; private set; }

        #region 各サブページに影響を及ぼすイベント関係
        /// <summary>
        /// データ変更イベント
        /// </summary>
        public event EventHandler ModifiedEvent;
        #endregion

        #region データバインド用プロパティ

        /// <summary>
        /// フィルタリスト
        /// </summary>
        private ObservableCollection<FilterBase> effectFilter_List;
        /// <summary>
        /// フィルタリスト
        /// </summary>
        public ObservableCollection<FilterBase> EffectFilter_List
        {
            get { return effectFilter_List; }
            set { SetProperty(ref effectFilter_List, value); }
        }

        /// <summary>
        /// 選択中のフィルタ
        /// </summary>
        private int effectFilter_SelectedIndex;
        /// <summary>
        /// 選択中のフィルタ
        /// </summary>
        public int EffectFilter_SelectedIndex
        {
            get { return this.effectFilter_SelectedIndex; }
            set { SetProperty(ref effectFilter_SelectedIndex, value); }
        }

        /// <summary>
        /// フィルタ名
        /// </summary>
        private string filterName;
        /// <summary>
        /// フィルタ名
        /// </summary>
        public string FilterName
        {
            get { return this.filterName; }
            set { this.SetProperty(ref this.filterName, value); }
        }

        /// <summary>
        /// フィルタの説明文
        /// </summary>
        private string filterDescription;
        /// <summary>
        /// フィルタの説明文
        /// </summary>
        public string FilterDescription
        {
            get { return this.filterDescription; }
            set { this.SetProperty(ref this.filterDescription, value); }
        }

        /// <summary>
        /// ユーザーフィルタの設定パネル表示非表示
        /// </summary>
        private Visibility customFilter_Visibility;
        /// <summary>
        /// ユーザーフィルタの設定パネル表示非表示
        /// </summary>
        public Visibility CustomFilter_Visibility
        {
            get { return this.customFilter_Visibility; }
            set { this.SetProperty(ref this.customFilter_Visibility, value); }
        }

        /// <summary>
        /// ファイルパス選択
        /// </summary>
        private string selectedImagePath;
        /// <summary>
        /// ファイルパス選択
        /// </summary>
        public string SelectedImagePath
        {
            get { return this.selectedImagePath; }
            set { SetProperty(ref selectedImagePath, value); }
        }

        /// <summary>
        /// 自動レベル補正フラグ
        /// </summary>
        private bool autoLevel_IsChecked;
        /// <summary>
        /// 自動レベル補正フラグ
        /// </summary>
        public bool AutoLevel_IsChecked
        {
            get { return this.autoLevel_IsChecked; }
            set
            {
                // Regenerates the preview only when the value really changed and the custom filter
                // panel is visible. UpdateCustomFilterImage also returns early while
                // effectFilter_LoadedIndex is -1, and that keeps this setter from rebuilding
                // images while InitFilterPanel or the constructor assigns the flag.
                if (SetProperty(ref this.autoLevel_IsChecked, value) && this.CustomFilter_Visibility == Visibility.Visible)
                {
                    UpdateCustomFilterImage();
                }
            }
        }

        /// <summary>
        /// ユーザーフィルタの登録解除ボタン活性状態
        /// </summary>
        private bool initButton_IsEnabled;
        /// <summary>
        /// ユーザーフィルタの登録解除ボタン活性状態
        /// </summary>
        public bool InitButton_IsEnabled
        {
            get { return this.initButton_IsEnabled; }
            set { this.SetProperty(ref this.initButton_IsEnabled, value); }
        }

        /// <summary>
        /// ユーザーフィルタの選択変更フラグ
        /// </summary>
        private bool isEdit;
        /// <summary>
        /// ユーザーフィルタの選択変更フラグ
        /// </summary>
        public bool IsEdit
        {
            // True only after UpdateCustomFilterImage has put fresh images into
            // filterImageCreator. Save uses it to decide whether anything must be written.
            // InitFilterPanel, Save and CancelEdit reset it to false.
            get { return this.isEdit; }
            set { this.SetProperty(ref this.isEdit, value); }
        }

        /// <summary>
        /// 元画像
        /// </summary>
        private BitmapImage filterSourceImage;
        /// <summary>
        /// 元画像
        /// </summary>
        public BitmapImage FilterSourceImage
        {
            get { return this.filterSourceImage; }
            set { this.SetProperty(ref this.filterSourceImage, value); }
        }

        /// <summary>
        /// 背景画像
        /// </summary>
        public BitmapImage BackgroundImage { get; private set; }

        /// <summary>
        /// マスク黒画像
        /// </summary>
        private BitmapImage maskedBlackImage;
        /// <summary>
        /// マスク黒画像
        /// </summary>
        public BitmapImage MaskedBlackImage
        {
            get { return this.maskedBlackImage; }
            set { this.SetProperty(ref this.maskedBlackImage, value); }
        }

        /// <summary>
        /// 反転マスク黒画像
        /// </summary>
        private BitmapImage reverseMaskedBlackImage;
        /// <summary>
        /// 反転マスク黒画像
        /// </summary>
        public BitmapImage ReverseMaskedBlackImage
        {
            get { return this.reverseMaskedBlackImage; }
            set { this.SetProperty(ref this.reverseMaskedBlackImage, value); }
        }

        /// <summary>
        /// マスク白画像
        /// </summary>
        private BitmapImage maskedWhiteImage;
        /// <summary>
        /// マスク白画像
        /// </summary>
        public BitmapImage MaskedWhiteImage
        {
            get { return this.maskedWhiteImage; }
            set { this.SetProperty(ref this.maskedWhiteImage, value); }
        }

        /// <summary>
        /// 反転マスク白画像
        /// </summary>
        private BitmapImage reverseMaskedWhiteImage;
        /// <summary>
        /// 反転マスク白画像
        /// </summary>
        public BitmapImage ReverseMaskedWhiteImage
        {
            get { return this.reverseMaskedWhiteImage; }
            set { this.SetProperty(ref this.reverseMaskedWhiteImage, value); }
        }
        #endregion

        #region データバインドしないプロパティ・フィールド

        /// <summary>
        /// 前回のフィルタ選択インデックス
        /// </summary>
        private int effectFilter_LoadedIndex;

        /// <summary>
        /// 編集中プロジェクト
        /// </summary>
        private IEffectFilter iProject;

        /// <summary>
        /// ユーザーシェイプ（フィルタ）画像作成オブジェクト
        /// </summary>
        private FilterImageCreator filterImageCreator;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EffectFilterTabItemViewModel()
        {
            // ボタンイベントコマンドの初期化
            this.BrowseButtonClickCommand = new DelegateCommand(BrowseButtonClicked);
            // Each button command maps to one private handler. SelectionChangedCommand is expected
            // to run after the view has already changed EffectFilter_SelectedIndex.
            this.InitButtonClickCommand = new DelegateCommand(InitButtonClicked);
            this.SaveButtonClickCommand = new DelegateCommand(SaveButtonClicked);
            this.CancelButtonClickCommand = new DelegateCommand(CancelButtonClicked);
            this.SelectionChangedCommand = new DelegateCommand(SelectionChanged);

            // フィルタリストのを初期化
            this.EffectFilter_List = new ObservableCollection<FilterBase>();
            // -1 means nothing is selected or loaded. SelectionChanged compares these two indexes,
            // so both start equal.
            this.EffectFilter_SelectedIndex = -1;
            // Leaving the loaded index at -1 matters for the AutoLevel_IsChecked assignment below.
            // customFilter_Visibility still holds Visible, which is the zero value of the enum, so
            // the setter calls UpdateCustomFilterImage. That call returns at once because no
            // filter is loaded.
            this.effectFilter_LoadedIndex = -1;

            // ユーザーシェイプ生成クラスのインスタンスを作成
            filterImageCreator = new FilterImageCreator();

            // 背景画像の読み込み
            this.BackgroundImage = App.LoadBitmapImage("pack://application:,,,/Image/Filter/sample.png");

            //自動レベル補正にチェックを入れる
            AutoLevel_IsChecked = true;
        }

        /// <summary>
        /// モードに応じて初期化
        /// EffectFilterTabItemViewModelを使用する前に必ず呼び出す必要がある。
        /// </summary>
        /// <param name="customFilterList">カスタムフィルタリスト</param>
        /// <param name="iEffectFilter">編集中プロジェクト</param>
        public void Init(List<CustomFilter> customFilterList, IEffectFilter iEffectFilter)
        {
            // Must be set before any save, unregister or file import, since those all go through
            // iProject.
            this.iProject = iEffectFilter;

            // フィルタリストの生成はここで実施
            this.EffectFilter_SelectedIndex = -1;
            // The selected index is cleared before the list is emptied, so the binding is not left
            // selecting an item that is being removed.
            this.EffectFilter_List.Clear();
            // Presets come first and custom filters after them. For example, with three presets
            // and two custom filters, the first custom filter sits at index 3.
            this.EffectFilter_List.AddRange(ProjectDataManager.PresetFilter_List);
            this.EffectFilter_List.AddRange(customFilterList);

            // プリセットを指定して選択パネルを初期化
            InitFilterPanel(0);
            // The panel is loaded before the index is set. If this change then reaches
            // SelectionChanged, the selected and loaded indexes are both 0 and no save is
            // attempted.
            this.EffectFilter_SelectedIndex = 0;
        }

        /// <summary>
        /// ファイルブラウズボタンクリックイベント
        /// </summary>
        private void BrowseButtonClicked()
        {
            // ファイル選択ダイアログ
            CustomFilterOpenDialog dialog = new CustomFilterOpenDialog();
            // Starts in the folder last used for custom filter images, falling back as
            // GetCustomFilterFolder decides.
            dialog.InitialDirectory = this.GetCustomFilterFolder();

            try {
                // The dialog counter is raised before the modal dialog and lowered in the finally
                // block, so it is restored on cancel and on an exception alike.
                App.IncDialogCount();
                var ret = dialog.ShowDialog();
                // A cancelled dialog leaves the remembered folder, the pending path and the
                // preview untouched.
                if (!ret) {
                    return;
                }
            } finally {
                App.DecDialogCount();
            }

            // 最後の選択格納
            AppConfigDataManager instance = AppConfigDataManager.GetInstance();
            // The folder is stored and exported before the format check, so even a rejected file
            // changes the next dialog's starting folder.
            instance.configData.customFilterFolder = Path.GetDirectoryName(dialog.FileName);
            instance.Export();

            // Unsupported formats are rejected before SelectedImagePath changes, so an image
            // picked earlier stays pending.
            if (!FilterImageCreator.CheckFormat(dialog.FileName))
            {
                App.ShowWarningBox("EFFECT_FILTER_IMAGE_ADD_ERROR_MESSAGE_BODY_UNSUPPORTED", "EFFECT_FILTER_IMAGE_ADD_ERROR_MESSAGE_CAPTION");
                return;
            }
            
            // ファイルを選択したら、ファイルパスを保持
            SelectedImagePath = dialog.FileName;

            // ユーザーフィルタの生成
            try {
                // Builds the preview from the newly picked path. If that throws, the path is
                // cleared so the file is not kept as the pending image.
                UpdateCustomFilterImage();
            } catch (Exception e) {
                App.LogException(e);
                App.ShowWarningBox("EFFECT_FILTER_IMAGE_ADD_ERROR_MESSAGE_BODY_UNSUPPORTED", "EFFECT_FILTER_IMAGE_ADD_ERROR_MESSAGE_CAPTION");
                SelectedImagePath = "";
            }
        }

        /// <summary>
        /// カスタムフィルターに最初にカレントディレクトリを行うパスの取得
        /// </summary>
        private string GetCustomFilterFolder()
        {
            string currentDir = "";

            currentDir = AppConfigDataManager.GetInstance().configData.customFilterFolder;
            // A null, empty or missing configured folder falls back to the usershape_sample folder
            // beside the executing assembly. If that folder is also absent, the empty string is
            // returned.
            if (currentDir == null || currentDir == "" || !Directory.Exists(currentDir)) {
                currentDir = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName, "usershape_sample");
                // サンプルのユーザシェイプフォルダが無ければ、空文字を渡す
                if (!Directory.Exists(currentDir)) {
                    currentDir = "";
                }
            }

            return currentDir;
        }

        /// <summary>
        /// リストの期初化ボタンクリックイベント
        /// </summary>
        private void InitButtonClicked()
        {
            // Acts on the filter currently loaded in the panel, not on the list selection. Preset
            // filters are ignored.
            CustomFilter customFilter = EffectFilter_List[effectFilter_LoadedIndex] as CustomFilter;
            if (customFilter == null)
            {
                return;
            }

            // 初期化の場合は確認
            string caption = App.LoadString("EFFECT_FILTER_INIT_QUESTION_MESSAGE_CAPTION");
            string body = "";

            // When a playlist of the project uses this filter's ShapeID, an extra warning line is
            // placed in front of the normal confirmation text.
            if (iProject.IsUsedPlaylist(customFilter.ShapeID))
            {
                body = App.LoadString("EFFECT_FILTER_INIT_QUESTION_MESSAGE_BODY_USED_FILTER") + "\r\n";
            }

            body += App.LoadString("EFFECT_FILTER_INIT_QUESTION_MESSAGE_BODY");
            // Cancel is the default button, and any result other than OK leaves the filter
            // unchanged.
            MessageBoxResult result = App.ShowMessageBox(body, caption, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
            if (result != MessageBoxResult.OK)
            {
                return;
            }

            // 機器との同期を取得していない場合は、ファイルを削除する
            if (!customFilter.ExistsInMivolixProjector)
            {
                // Files in the temporary projector folder are deleted here only when
                // ExistsInMivolixProjector is false.
                FilterUserShapeData.DeleteFilterFiles(iProject.GetTempProjectorFolder(), customFilter);
            }

            // フィルタデータを消去して、データ保存
            customFilter.Clear();
            // The filter is cleared, the filter list is persisted, and only then is ModifiedEvent
            // raised, so listeners see the saved state. The panel is reloaded afterwards to show
            // the cleared filter.
            iProject.SaveFilter();
            ModifiedEvent?.Invoke(this, EventArgs.Empty);

            // 再表示
            InitFilterPanel(effectFilter_LoadedIndex);
        }

        /// <summary>
        /// リストの保存ボタンクリックイベント
        /// </summary>
        private void SaveButtonClicked()
        {
            // 保存して選択パネルを初期化
            Save();
            // The panel is reloaded whatever Save returns. This clears SelectedImagePath and
            // IsEdit and shows the stored images again.
            InitFilterPanel(effectFilter_LoadedIndex);
        }

        /// <summary>
        /// リストのキャンセルボタンクリックイベント
        /// </summary>
        private void CancelButtonClicked()
        {
            // 変更取り消しの確認
            if (App.ShowQuestionBox("COMMON_EDIT_CLEAR_QUESTION_MESSAGE_BODY", "COMMON_EDIT_CLEAR_QUESTION_MESSAGE_CAPTION") != MessageBoxResult.OK)
            {
                // Without an OK the pending edit stays. With OK, reloading the panel from the
                // stored filter discards the preview, the picked path and IsEdit.
                return;
            }

            // 選択パネルを初期化
            InitFilterPanel(effectFilter_LoadedIndex);
        }


        /// <summary>
        /// フィルタ選択変更イベント
        /// </summary>
        private void SelectionChanged()
        {

            // Runs only when the list selection differs from the loaded filter, for example
            // selected 4 while 2 is loaded. The pending edit on 2 is saved first. On failure the
            // selection is set back to 2 so the unsaved edit stays on screen, and a repeated call
            // then finds equal indexes and does nothing.
            if (EffectFilter_SelectedIndex != effectFilter_LoadedIndex)
            {
                // 保存ができれば選択パネルを初期化して再描画
                if (Save() == false)
                {
                    EffectFilter_SelectedIndex = effectFilter_LoadedIndex;
                    return;
                }

                // 選択パネルを初期化
                InitFilterPanel(this.EffectFilter_SelectedIndex);
            }
        }

        /// <summary>
        /// 選択パネルの初期化
        /// </summary>
        /// <param name="index">対象フィルタのインデックス</param>
        private void InitFilterPanel(int index)
        {
            // Nothing counts as loaded while the properties are filled. This keeps the
            // AutoLevel_IsChecked setter from regenerating images for the previous filter. The
            // index is recorded only at the end.
            effectFilter_LoadedIndex = -1;
            
            // A negative index returns with no filter loaded and the previously shown values left
            // in place.
            if (index < 0)
            {
                return;
            }

            // フィルタの型に応じて項目を切り替え
            FilterBase filter = EffectFilter_List[index];
            this.FilterName = filter.FilterName;

            if (filter is PresetFilter)
            {
                //プリセットフィルタの場合
                this.FilterDescription = App.LoadString("EFFECT_FILTER_PRESET_DESCRIPTION");
                // Preset filters hide the custom panel, so InitButton_IsEnabled and
                // AutoLevel_IsChecked keep whatever they held before.
                this.CustomFilter_Visibility = Visibility.Hidden;
            }
            else
            {
                //カスタムフィルタの場合
                CustomFilter customFilter = (CustomFilter)filter;
                this.FilterDescription = App.LoadString("EFFECT_FILTER_CUSTOM_DESCRIPTION");
                this.CustomFilter_Visibility = Visibility.Visible;
                // The unregister button is enabled only when the custom filter has a registered
                // image.
                this.InitButton_IsEnabled = customFilter.IsRegistered;
                this.AutoLevel_IsChecked = customFilter.AutoLevel;
            }

            // 画像の表示
            this.FilterSourceImage = filter.SourceImage;
            // Any mask the filter lacks falls back to the sample background image loaded in the
            // constructor.
            this.MaskedBlackImage = filter.VignetteImage                ?? BackgroundImage;
            this.ReverseMaskedBlackImage = filter.ReverseVignetteImage  ?? BackgroundImage;
            this.MaskedWhiteImage = filter.HighlightImage               ?? BackgroundImage;
            this.ReverseMaskedWhiteImage = filter.ReverseHighlightImage ?? BackgroundImage;

            // 選択変更をクリアして再度フィルタを設定
            this.SelectedImagePath = "";
            // The pending image path and the edit flag are dropped here, which is how Cancel, Save
            // and unregister end with a clean panel.
            this.IsEdit = false;
            effectFilter_LoadedIndex = index;

        }

        /// <summary>
        /// ユーザーフィルタ画像の作成
        /// </summary>
        private void UpdateCustomFilterImage()
        {
            // Does nothing until InitFilterPanel has recorded a loaded filter.
            if (effectFilter_LoadedIndex < 0)
            {
                return;
            }

            // Preset filters have no user image to build.
            CustomFilter customFilter = EffectFilter_List[effectFilter_LoadedIndex] as CustomFilter;
            if (customFilter == null)
            {
                return;
            }
            
            // A newly picked file takes priority. Otherwise a registered filter is rebuilt from
            // its stored original, so toggling auto level refreshes the preview. An unregistered
            // filter with no picked file leaves the display as it is.
            if (!string.IsNullOrWhiteSpace(this.SelectedImagePath))
            {
                //新規作成の場合にファイルを読み込み
                filterImageCreator.OpenCustomFilter(this.SelectedImagePath, this.AutoLevel_IsChecked);
            }
            else
            {
                if (customFilter.IsRegistered) 
                {
                    //自動レベル補正のチェック切り替えで、マスターファイルパスから生成
                    filterImageCreator.OpenCustomFilter(customFilter.OriginalFilePath, this.AutoLevel_IsChecked);
                }
                else
                { 
                    //ファイルがないので作成しない
                    return;              
                }
            }

            // 生成した画像で表示を更新
            this.FilterSourceImage = filterImageCreator.ResizeImage;
            // filterImageCreator now holds the images that Save will export, and IsEdit marks them
            // as pending.
            this.MaskedBlackImage = filterImageCreator.VignetteImage;
            this.ReverseMaskedBlackImage = filterImageCreator.ReverseVignetteImage;
            this.MaskedWhiteImage = filterImageCreator.HighlightImage;
            this.ReverseMaskedWhiteImage = filterImageCreator.ReverseHighlightImage;
            this.IsEdit = true;
        }

        /// <summary>
        /// 変更を保存
        /// </summary>
        public bool Save()
        {
            // 変更がなければ処理終了
            if (!this.IsEdit)
            {
                // With nothing pending there is nothing to write, and true lets the caller go on,
                // for example SelectionChanged moving to another filter.
                return true;
            }

            // Uses the loaded filter, which is the one the pending images were built for. A preset
            // only has its flag cleared.
            CustomFilter customFilter = EffectFilter_List[effectFilter_LoadedIndex] as CustomFilter;
            if (customFilter == null)
            {
                //変更を反映
                this.IsEdit = false;
                return true;
            }

            // 自動補正フラグと画像の選択をしていなければ処理終了
            if (customFilter.AutoLevel == this.AutoLevel_IsChecked && string.IsNullOrWhiteSpace(this.SelectedImagePath))
            {
                //変更を反映
                this.IsEdit = false;
                return true;
            }

            // Both values are kept so the catch block can undo them. AutoLevel is changed on the
            // filter before any file work, and SelectedImagePath is cleared once its file has been
            // imported.
            bool previousAutoLevel = customFilter.AutoLevel;
            string previousImagePath = this.SelectedImagePath;

            Mouse.OverrideCursor = Cursors.Wait;
            // Inside the try, a newly picked file is imported as the original. If no file was
            // picked and ExistsInMivolixProjector is true, the filter's own original path is
            // imported again. Then the images held by filterImageCreator are exported, the filter
            // list is saved and ModifiedEvent is raised.
            try {
                // オートレベル補正フラグを保存
                customFilter.AutoLevel = this.AutoLevel_IsChecked;

                // ファイル画像の登録
                if (!string.IsNullOrWhiteSpace(this.SelectedImagePath))
                {
                    //新規にファイルを指定している場合は、ファイル画像のコピー登録
                    FilterUserShapeData.ImportOrignalFile(this.iProject.GetTempProjectorFolder(), customFilter, this.SelectedImagePath);
                    // Clearing the path right after a successful import keeps a later Save from
                    // importing the same file again. The catch restores it if a later step throws.
                    this.SelectedImagePath = "";
                }
                else if (customFilter.ExistsInMivolixProjector)
                {
                    //機器から同期をとったユーザーフィルタの変更の場合
                    FilterUserShapeData.ImportOrignalFile(this.iProject.GetTempProjectorFolder(), customFilter, customFilter.OriginalFilePath);
                }

                // 画像データを作成
                filterImageCreator.Export(this.iProject.GetTempProjectorFolder(), customFilter);

                // 保存して終了
                this.iProject.SaveFilter();

                //変更を保存
                this.IsEdit = false;
            
                // データ変更イベント発生
                this.ModifiedEvent?.Invoke(this, EventArgs.Empty);
            } catch (Exception e) {
                // Rolls back the in-memory changes and reports a file access error. Returning
                // false lets SelectionChanged keep the selection on this filter.
                customFilter.AutoLevel = previousAutoLevel;
                this.SelectedImagePath = previousImagePath;
                App.LogException(e);
                App.ShowErrorBox("COMMON_ERROR_MESSAGE_BODY_FILE_ACCESS", "COMMON_ERROR_CAPTION");
                return false;
            } finally {
                Mouse.OverrideCursor = null;
            }

            return true;
        }

        /// <summary>
        /// ユーザーシェイプ作成使用フラグの破棄
        /// </summary>
        public void CancelEdit()
        {
            //変更を破棄
            this.IsEdit = false;
        }

    }
}
