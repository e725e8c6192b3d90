using ContentsManagementApp.Model;
using Prism.Commands;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// 繰り返しコピーイベントダイアログのデザイン用ビューモデル。
    /// </summary>
    public class DesignRepeatCopyEventsDialogViewModel
    {
        /// <summary>
        /// Daily 用文字列
        /// </summary>
        public string DateDaily { get; set; }

        /// <summary>
        /// Weekly 用文字列
        /// </summary>
        public string DateWeekly { get; set; }
    }
}
