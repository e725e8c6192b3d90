/*
 * Extends the WPF Calendar with a schedule object and two command properties that a view model can
 * bind. A double-click on anything whose DataContext is a DateTime, as inside a day button, runs
 * DayButtonDoubleClick. The lock button in the day-button style reaches OnLockClicked through a
 * visual-tree search and runs LockButtonClick with that day's date. A preview handler swallows
 * repeated clicks on a date that is not the selected one, so the selection is not toggled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// スケジュールカレンダークラス
    /// </summary>
    public class CmaCalendar : Calendar
    {
        /// <summary>
        /// Schedules依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty _schedulesProperty;

        /// <summary>
        /// LockButtonClick依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty _lockButtonClickProperty;

        /// <summary>
        /// DayButtonDoubleClick依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty _dayButtonDoubleClick;

        /// <summary>
        /// 使用スケジュールの取得/設定
        /// </summary>
        public object Schedules
        {
            get
            {
                // Registered as object with no metadata, so any value is accepted and the default
                // is null.
                return this.GetValue(_schedulesProperty);
            }

            set
            {
                this.SetValue(_schedulesProperty, value);
            }
        }

        /// <summary>
        /// ロックボタンのクリック時に実行コマンドの取得/設定
        /// </summary>
        public ICommand LockButtonClick
        {
            get
            {
                // Registration with typeof(ICommand) makes SetValue reject other types, so this
                // cast only sees an ICommand or null.
                return (ICommand)this.GetValue(_lockButtonClickProperty);
            }

            set
            {
                this.SetValue(_lockButtonClickProperty, value);
            }
        }

        /// <summary>
        /// 日付ボタンのダブルクリック時に実行コマンドの取得/設定
        /// </summary>
        public ICommand DayButtonDoubleClick
        {
            get
            {
                return (ICommand)this.GetValue(_dayButtonDoubleClick);
            }

            set
            {
                this.SetValue(_dayButtonDoubleClick, value);
            }
        }

        /// <summary>
        /// 静的変数初期化 処理
        /// </summary>
        static CmaCalendar()
        {
            // 使用スケジュールの依存関係プロパティを宣言
            _schedulesProperty = DependencyProperty.Register(
                   "Schedules",
                   typeof(object),
                   typeof(CmaCalendar));

            // ロックボタンのクリック時に実行コマンドの依存関係プロパティを宣言
            _lockButtonClickProperty = DependencyProperty.Register(
                   "LockButtonClick",
                   typeof(ICommand),
                   typeof(CmaCalendar));

            // ボタンのダブルクリック時に実行コマンドの依存関係プロパティを宣言
            _dayButtonDoubleClick = DependencyProperty.Register(
                   "DayButtonDoubleClick",
                   typeof(ICommand),
                   typeof(CmaCalendar));

            // テンプレート上書き
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CmaCalendar), new FrameworkPropertyMetadata(typeof(CmaCalendar)));
        }

        /// <summary>
        /// デフォルトスケジュール
        /// </summary>
        private object _schedules =
            _schedulesProperty.DefaultMetadata.DefaultValue;

        /// <summary>
        /// スケジュールカレンダークラスのコンストラクタ
        /// </summary>
        public CmaCalendar()
        {
            // These become local values. A local value outranks style setters, and a binding set
            // in XAML afterwards replaces it.
            this.SetValue(_schedulesProperty, null);
            this.SetValue(_lockButtonClickProperty, null);
            this.SetValue(_dayButtonDoubleClick, null);
        }

        /// <summary>
        /// ダブルクリック ハンドラ
        /// </summary>
        /// <param name="_e">イベントデータ</param>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs _e)
        {
            // The command runs with a null parameter, so the clicked date is not passed on; only
            // the DataContext check ties it to a day.
            base.OnMouseDoubleClick(_e);
            
            // 日付ボタンが選択された場合
            if ((_e.OriginalSource as FrameworkElement).DataContext is DateTime) 
            {
                // ボタンのダブルクリック時に実行されるコマンドを実行
                DayButtonDoubleClick?.Execute(null);
            }
        }

        /// <summary>
        /// 左クリックボタンが押された際のイベント
        /// ※ロックが選択された場合、選択状態で2回クリックすると選択状態が解除されるのでプレビューイベントで選択状態を解除
        /// </summary>
        /// <param name="_e">イベントデータ</param>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs _e)
        {
            base.OnPreviewMouseDown(_e);
            FrameworkElement fe = _e.OriginalSource as FrameworkElement;
            // ClickCount exceeds 1 only for the second and later presses of a quick sequence, so
            // single clicks reach the calendar unchanged.
            if (fe.DataContext is DateTime && _e.ClickCount > 1)
            {
                // SelectedDate may be null when no date is selected.
                DateTime? selected = this.SelectedDate;
                DateTime clickedDate = (DateTime)fe.DataContext;
                // Example: a lock click on the 7th leaves the 5th selected, so the rapid second
                // press on the 7th compares the 5th against the 7th and is marked handled. With no
                // selection, the lifted comparison of null against a date is also unequal.
                if (selected != clickedDate) 
                {
                    _e.Handled = true;
                }
            }
        }
        
        /// <summary>
        /// ロックボタンクリック ハンドラ
        /// </summary>
        /// <param name="date">スケジュール日付</param>
        public void OnLockClicked(DateTime date)
        {
            // ロックボタンのクリック時に実行されるコマンド実行
            LockButtonClick?.Execute(date);
        }
    }

}
