namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// FormatCheckResultDialogのデザイン用のViewModelを定義します。
    /// </summary>
    //============================================================================
    public class DesignFormatCheckResultDialogViewModel
    // [概要]
    //   フォーマットチェック結果ダイアログのデザイン用ViewModel
    //============================================================================
    {
        /// <summary>
        /// 詳細見出しテキスト
        /// </summary>
        public string DetailHeadingText { get; set; }

        /// <summary>
        /// 入力ファイル情報テキスト
        /// </summary>
        public string InputFileInfoText { get; set; }
    }
}
