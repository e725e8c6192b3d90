using ContentsManagementApp.Model;
using System;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// 編成表タブのデザイン用ビューモデル。
    /// </summary>
    public class DesignTimeTableTabItemViewModel
    {
        /// <summary>
        /// 1日スケジュール画面のタイトル文字列 (翻訳反映先)
        /// </summary>
        public string OneDayScheduleView_Title { get; set; }

        /// <summary>
        /// カレンダーで選択中の日付
        /// </summary>
        public DateTime SelectedDate { get; set; }

        /// <summary>
        /// 期間削除で使用する期間 開始日
        /// </summary>
        public DateTime PeriodStartDate { get; set; }

        /// <summary>
        /// 期間削除で使用する期間 終了日
        /// </summary>
        public DateTime PeriodEndDate { get; set; }

    }
}
