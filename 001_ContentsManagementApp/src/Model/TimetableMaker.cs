/*
 * Keeps the timetable in memory. ScheduleInfoList maps year-month keys (year * 100 + month) to
 * lists of DayScheduleInfo, each holding one day's lock flag and its EventInfo entries. Each
 * EventInfo stores start and end as minutes since 0:00 plus a playlist ID. Edits go through
 * ScheduleInfoList, which creates a month list on demand and removes it once it empties;
 * DayScheduleInfo.DeleteEvent calls back into the owning list to drop an emptied day. A one-entry
 * cache of the last month found is shared by the lookups and must be cleared whenever a month list
 * leaves scheduleList. TimeTableUtil supplies the date comparison and minute arithmetic.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// タイムテーブルを扱うユーティリティ
    /// </summary>
    public static class TimeTableUtil
    {
        /// <summary>
        /// 指定した年月日スケジュール情報でソートを行うリストの比較結果を返す
        /// </summary>
        /// <param name="lhs">日付情報</param>
        /// <param name="rhs">日付情報</param>
        /// <returns>年月日が同じ場合0、lhs が rhs より前の場合は負の数、lhs が rhs より後の場合は正の数</returns>
        public static int CompareDay(DateTime lhs, DateTime rhs)
        {
            int result;

            // Compares year, then month, then day, and ignores the time of day. Two times on the
            // same day give 0, and an earlier month gives a negative value even when its day
            // number is larger.
            result = lhs.Year - rhs.Year;
            if (result != 0) { return result; }

            result = lhs.Month - rhs.Month;
            if (result != 0) { return result; }

            return lhs.Day - rhs.Day;
        }


        /// <summary>
        /// 二つの日付情報が同じ日かを比較する
        /// </summary>
        /// <param name="lhs">日付情報</param>
        /// <param name="rhs">日付情報</param>
        /// <returns>二つの日付が同じ日付ならtrue、異なる場合はfalse</returns>
        public static bool IsSameDay(DateTime lhs, DateTime rhs)
        {
            return CompareDay(lhs, rhs) == 0;
        }


        /// <summary>
        /// 妥当な日付かを検査
        /// </summary>
        /// <param name="strYear">年の文字列</param>
        /// <param name="strMonth">月の文字列</param>
        /// <param name="strDay">日の文字列</param>
        /// <param name="validPeriodStart">開始日時</param>
        /// <param name="validPeriodEnd">終了日時</param>
        /// <returns>妥当な日付ならtrue、無効な日付ならfalse</returns>
        public static bool CheckValidDate(string strYear, string strMonth, string strDay,
            DateTime validPeriodStart, DateTime validPeriodEnd)
        {
            // 数字への変換に失敗した場合は無効
            int year = 0;
            int month = 0;
            int day = 0;
            // Any part that is not an integer, including null or empty text, makes the date
            // invalid.
            if (!int.TryParse(strYear, out year))
            {
                return false;
            }
            if (!int.TryParse(strMonth, out month))
            {
                return false;
            }
            if (!int.TryParse(strDay, out day))
            {
                return false;
            }

            // 整数値変換した結果、年月日が範囲外なら無効
            if (year < 2000 || year > 2100 || month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(year, month))
            {
                // The day bound uses the real month length, so day 30 in month 2 is rejected here,
                // before the DateTime constructor below could throw for it.
                return false;
            }

            // 妥当な日付かを検査
            var dateTime = new DateTime(year, month, day);
            // Both ends are inclusive. dateTime is at 0:00, so a start bound later in its own day
            // excludes that day, while an end bound at 0:00 still includes its day.
            return (validPeriodStart <= dateTime) && (dateTime <= validPeriodEnd);
        }


        /// <summary>
        /// 指定した「時」「分」から時刻情報を作る
        /// </summary>
        /// <param name="_hour">時</param>
        /// <param name="_min">分</param>
        /// <returns>0:00を0分とカウントする、時刻情報</returns>
        public static int CalcHourMinTime(int _hour, int _min)
        {
            // Minutes since 0:00, e.g. 9 and 30 give 570, and 24 and 0 give 1440.
            return _hour * 60 + _min;
        }


        /// <summary>
        /// 時刻情報から「時」を抜き出す
        /// </summary>
        /// <param name="_hourMinTime">取り出したい時刻情報</param>
        /// <returns>時</returns>
        public static int GetHour(int _hourMinTime)
        {
            // 570 / 60 gives 9.
            return _hourMinTime / 60;
        }


        /// <summary>
        /// 時刻情報から「分」を抜き出す
        /// </summary>
        /// <param name="_hourMinTime">取り出したい時刻情報</param>
        /// <returns>分</returns>
        public static int GetMin(int _hourMinTime)
        {
            // 570 % 60 gives 30.
            return _hourMinTime % 60;
        }


        /// <summary>
        /// 「時」「分」の文字列表現から時刻情報を作る
        /// </summary>
        /// <param name="_strHour">時</param>
        /// <param name="_strMin">分</param>
        /// <returns>範囲外の値の場合は-1を、そうでなければ時刻情報</returns>
        public static int GetHourMinTime(string _strHour, string _strMin)
        {
            int hour = 0;
            if (!int.TryParse(_strHour, out hour))
            {
                // -1 marks failure because no valid result is negative.
                return -1;
            }
            int min = 0;
            if (!int.TryParse(_strMin, out min))
            {
                return -1;
            }

            if (hour < 0 || 24 < hour)
            {
                return -1;
            }
            if (min < 0 || 59 < min)
            {
                return -1;
            }
            // 24:00 is allowed as an end-of-day time, but any later minute is not, so "24" with
            // "30" returns -1.
            if (hour == 24 && min != 0)
            {
                return -1;
            }

            return CalcHourMinTime(hour, min);
        }
    }



    /// <summary>
    /// 月単位のスケジュール情報リスト（ある日の情報群）
    /// </summary>
    public class ScheduleInfoList
    {
        // 期待される最大の表示期間の経過月数
        private const int TARGET_PERIOD_MAX_RANGE = 120;

        // スケジュール情報リスト
        private SortedList<int, List<DayScheduleInfo>> scheduleList;


        /// <summary>
        /// 開始日を得る
        /// </summary>
        public DateTime PeriodStartDate { get; private set; }


        /// <summary>
        /// 終了日を得る
        /// </summary>
        public DateTime PeriodEndDate { get; private set; }


        /// <summary>
        /// 含まれる月数を得る
        /// </summary>
        public int Count { get => scheduleList.Count; }


        /// <summary>
        /// foreachで使用可能にする
        /// </summary>
        /// <returns></returns>
        public IEnumerator<KeyValuePair<int, List<DayScheduleInfo>>> GetEnumerator()
        {
            // foreach accepts this method by pattern without IEnumerable. Pairs come in ascending
            // key order, which is chronological, and scheduleList must not change while this is
            // being enumerated.
            foreach (KeyValuePair<int, List<DayScheduleInfo>> kvp in scheduleList)
            {
                yield return kvp;
            }
        }


        /// <summary>
        /// スケジュール情報リストのコンストラクタ
        /// </summary>
        public ScheduleInfoList()
        {
            // 表示期間の開始日（開始月の1日）と終了日（終了月の末日）を求める
            DateTime _monthStartDate = DateTime.Today.AddMonths(-TARGET_PERIOD_MAX_RANGE);
            // The start is day 1 of the month 120 months before today, at 0:00.
            PeriodStartDate = new DateTime(_monthStartDate.Year, _monthStartDate.Month, 1);
            DateTime _monthEndDate = DateTime.Today.AddMonths(TARGET_PERIOD_MAX_RANGE);
            // The end is the last day of the month 120 months after today, at 0:00, e.g. day 30
            // when that month has 30 days.
            PeriodEndDate = new DateTime(_monthEndDate.Year, _monthEndDate.Month, DateTime.DaysInMonth(_monthEndDate.Year, _monthEndDate.Month));

            scheduleList = new SortedList<int, List<DayScheduleInfo>>();

            // キャッシュをクリア
            ClearCache();
        }


        /// <summary>
        /// キャッシュをクリア
        /// </summary>
        private void ClearCache()
        {
            // -1 can never equal a key, since valid keys are positive, so the next Get always
            // misses.
            prevYearMonth = -1;
            prevSchedule = null;
        }


        /// <summary>
        /// リストをクリア
        /// </summary>
        public void Clear()
        {
            // リストをクリア
            scheduleList.Clear();

            // キャッシュをクリア
            ClearCache();
        }


        /// <summary>
        /// 指定した年月のスケジュールを取り出し
        /// あればキャッシュする
        /// </summary>
        /// <param name="yearMonth">年月</param>
        /// <returns>見つかればリスト、見つからなければnull</returns>
        private List<DayScheduleInfo> Get(int yearMonth)
        {
            // キャッシュチェック
            if (yearMonth == prevYearMonth)
            {
                // A hit returns the very list held in scheduleList, so changes made through it
                // change the schedule directly.
                return prevSchedule;
            }

            // 検索
            List<DayScheduleInfo> info = null;
            scheduleList.TryGetValue(yearMonth, out info);
            // Only hits are cached; a missing month is searched again every time and is never
            // stored as null.
            if (info != null)
            {
                prevYearMonth = yearMonth;
                prevSchedule = info;
            }
            return info;
        }


        /// <summary>
        /// 指定した年月のスケジュールを取り出し、なければ追加して返す
        /// </summary>
        /// <param name="yearMonth">年月</param>
        /// <returns>見つからなければ新規に追加して返す</returns>
        private List<DayScheduleInfo> Create(int yearMonth)
        {
            // 検索
            List<DayScheduleInfo> info = Get(yearMonth);
            if (info == null)
            {
                // 見つからなければ、新規に登録して返す
                info = new List<DayScheduleInfo>(16);
                // A new month starts empty with room for 16 days and is not cached here; the next
                // Get for it caches it.
                scheduleList.Add(yearMonth, info);
            }
            return info;
        }


        /// <summary>
        /// 指定した日付のスケジュール情報を取り出す
        /// </summary>
        /// <param name="date">表示している日付と時刻</param>
        /// <returns>指定した日付のスケジュール情報。無いならnull</returns>
        public DayScheduleInfo Get(DateTime date)
        {
            // 基本的に透過的ラップ
            return Get(MonthEventXml.CalcYearMonth(date.Year, date.Month))?.Find(x => x.Day == date.Day);
        }


        /// <summary>
        /// 指定した年月のスケジュールリストを追加
        /// </summary>
        /// <param name="yearMonth">年月</param>
        /// <param name="info">追加したいリスト</param>
        public void AddMonthList(int yearMonth, List<DayScheduleInfo> info)
        {
            // The indexer replaces an existing month or inserts a new one. The caller's list is
            // stored by reference, not copied.
            scheduleList[yearMonth] = info;

            // キャッシュは差し替えておく
            if (prevYearMonth == yearMonth) { prevSchedule = info; }
        }


        /// <summary>
        /// 指定した年月日のスケジュールを更新
        /// </summary>
        /// <param name="date">指定したい年月日</param>
        /// <param name="info">設定したいスケジュールの情報</param>
        public void Set(DateTime date, DayScheduleInfo info)
        {
            // コピーを作って登録
            DayScheduleInfo copy = new DayScheduleInfo(date.Day, info);

            // The copy takes the target Day, IsLocked false, and a new event list holding the same
            // EventInfo objects. The entry is replaced in place or appended, so the month list is
            // not kept sorted by day; MonthEventXml.Export sorts it before writing.
            List<DayScheduleInfo> monthSchedule = Create(MonthEventXml.CalcYearMonth(date.Year, date.Month));
            int index = monthSchedule.FindIndex(x => x.Day == date.Day);
            if (index >= 0)
            {
                // 上書き
                monthSchedule[index] = copy;
            }
            else
            {
                // 追加
                monthSchedule.Add(copy);
            }
        }


        /// <summary>
        /// 指定した年月日のスケジュールを削除
        /// </summary>
        /// <param name="date">スケジュールを探したい年月日</param>
        public void Delete(DateTime date)
        {
            // キャッシュしていたら、まず先でキャッシュを消去
            int yearMonth = MonthEventXml.CalcYearMonth(date.Year, date.Month);
            if (yearMonth == prevYearMonth)
            {
                ClearCache();
            }

            // 該当月を検索
            List<DayScheduleInfo> monthSchedule = Get(yearMonth);
            if (monthSchedule != null)
            {
                // 見つけた月から該当の日を消し去る
                monthSchedule.RemoveAll(x => x.Day == date.Day);
                // The Get above re-cached this month, so removing it from scheduleList also clears
                // the cache; otherwise later Gets would return the detached list.
                if (monthSchedule.Count == 0) { scheduleList.Remove(yearMonth); ClearCache(); }    // 消去の結果、空になったのなら、月ごと消す
            }
        }


        /// <summary>
        /// 指定した年月日のスケジュールにイベントを追加する
        /// </summary>
        /// <param name="date">イベントを加えたい年月日</param>
        /// <param name="info">追加したいスケジュールイベント情報</param>
        public void AddEvent(DateTime date, EventInfo info)
        {
            // 指定日の年月を取り出し、今月分のスケジュールを取得
            List<DayScheduleInfo> monthSchedule = Create(MonthEventXml.CalcYearMonth(date.Year, date.Month));

            // 今日の予定を検索
            DayScheduleInfo dayInfo = monthSchedule.Find(x => x.Day == date.Day);
            // A missing day entry is created unlocked; together with Create, this lets an event be
            // added to any date.
            if (dayInfo == null)
            {
                // 見つからないなら新規に作る
                dayInfo = new DayScheduleInfo(date.Day);
                monthSchedule.Add(dayInfo);
            }

            // スケジュールに追加
            dayInfo.AddEvent(info);
        }


        /// <summary>
        /// 指定した年月日のスケジュールイベント情報を修正する
        /// </summary>
        /// <param name="date">修正したい年月日</param>
        /// <param name="orgInfo">元のスケジュールイベント情報</param>
        /// <param name="newInfo">新しいスケジュールイベント情報</param>
        public void ModifyEvent(DateTime date, EventInfo orgInfo, EventInfo newInfo)
        {
            // Does nothing when the date has no entry.
            Get(date)?.ModifyEvent(orgInfo, newInfo);
        }


        /// <summary>
        /// スケジュールイベント情報の削除
        /// </summary>
        /// <param name="date">削除したい年月日</param>
        /// <param name="info">削除したいスケジュールイベント情報</param>
        public void DeleteEvent(DateTime date, EventInfo info)
        {   // 削除したい年月日を示すスケジュールがあるなら
            // Passes this list so the day can remove itself once its last event is gone.
            Get(date)?.DeleteEvent(this, date, info);
        }


        /// <summary>
        /// 指定したプレイリストが月間スケジュールで使われているか
        /// </summary>
        /// <param name="playlistId">プレイリストID</param>
        /// <returns>使われていたら真</returns>
        public bool IsUsedPlaylist(int playlistId)
        {
            // Scans every month and day and is true as soon as any event uses the ID.
            return scheduleList.Any(x => x.Value.Any(y => y.IsUsedPlaylist(playlistId)));
        }


        /// <summary>
        /// ロックされたスケジュールを含んでいるかチェック
        /// </summary>
        /// <param name="startDate">コピー先の開始日</param>
        /// <param name="endDate">コピー先の終了日</param>
        /// <returns>ロックがあるならtrue、ロックがないならfalse</returns>
        public bool CheckLocked(DateTime startDate, DateTime endDate)
        {
            // Year-month keys compare in calendar order, e.g. 203012 < 203101, and the range
            // checks below rely on that.
            int yearMonthStart = MonthEventXml.CalcYearMonth(startDate.Year, startDate.Month);
            int yearMonthEnd = MonthEventXml.CalcYearMonth(endDate.Year, endDate.Month);

            // 1か月の範囲内のセットなら
            if (yearMonthStart == yearMonthEnd)
            {
                // 指定期間内のデータを取り出す
                List<DayScheduleInfo> targetOfMonth = Get(yearMonthStart);
                if (targetOfMonth == null)
                {
                    return false;
                }

                // ロック状態が一つでもあればtrueを返す
                return targetOfMonth.Any(x => x.IsLocked && (startDate.Day <= x.Day) && (x.Day <= endDate.Day));
            }

            // 1か月の範囲を跨いだ設定なら、まずは開始月をチェック
            List<DayScheduleInfo> startMonthData = Get(yearMonthStart);
            // Across months, the start month is checked from startDate.Day on, the end month up to
            // endDate.Day, and each stored month strictly between in full. E.g. from day 25 of
            // 203011 to day 3 of 203101, that means days 25 and later of 203011, all of 203012,
            // and days 1 to 3 of 203101.
            if (startMonthData != null && startMonthData.Any(x => x.IsLocked && (x.Day >= startDate.Day)))
            {
                return true;
            }

            // 終了月をチェック
            List<DayScheduleInfo> endMonthData = Get(yearMonthEnd);
            if (endMonthData != null && endMonthData.Any(x => x.IsLocked && (x.Day <= endDate.Day)))
            {
                return true;
            }

            // 中間の月をチェック
            return scheduleList.Any(x => (yearMonthStart < x.Key) && (x.Key < yearMonthEnd)
                && x.Value.Any(y => y.IsLocked));
        }


        /// <summary>
        /// 指定した月の指定した範囲内を削除する
        /// </summary>
        /// <param name="yearMonth">削除したい年月</param>
        /// <param name="dayStart">削除開始日</param>
        /// <param name="dayEnd">削除終了日</param>
        private void DeletePeriod(int yearMonth, int dayStart, int dayEnd)
        {
            // 該当の月を検索
            List<DayScheduleInfo> monthSchedule = Get(yearMonth);
            // Both day bounds are inclusive, and an end of 31 covers the rest of any month.
            if (monthSchedule != null)
            {
                // 指定期間内のデータを消し去る
                monthSchedule.RemoveAll(x => (dayStart <= x.Day) && (x.Day <= dayEnd));

                // もし、消した結果、1件もデータがなくなったのなら、この月のデータは消してよい
                if (monthSchedule.Count == 0) { scheduleList.Remove(yearMonth); ClearCache(); }
            }
        }


        /// <summary>
        /// 指定期間とデータを削除する
        /// </summary>
        /// <param name="startDate">削除開始月</param>
        /// <param name="endDate">削除終了月</param>
        public void Delete(DateTime startDate, DateTime endDate)
        {
            // For a range across months, the start month is cleared from startDate.Day to 31 and
            // the end month from day 1 to endDate.Day. Months strictly between are removed whole;
            // their keys are copied to a list first, because removing from a SortedList while
            // enumerating it throws.
            int yearMonthStart = MonthEventXml.CalcYearMonth(startDate.Year, startDate.Month);
            int yearMonthEnd = MonthEventXml.CalcYearMonth(endDate.Year, endDate.Month);

            // 削除範囲の月をキャッシュしていたら、キャッシュを消去
            if (yearMonthStart <= prevYearMonth && prevYearMonth <= yearMonthEnd)
            {
                // The cache is dropped when the cached month lies in the range, since any of those
                // months may be taken out of scheduleList below.
                ClearCache();
            }

            // 1か月の範囲内のセットなら
            if (yearMonthStart == yearMonthEnd)
            {
                // 削除
                DeletePeriod(yearMonthStart, startDate.Day, endDate.Day);
                return;
            }

            // 月の範囲を跨いだ設定なら、まずは開始月の末日まで消す
            DeletePeriod(yearMonthStart, startDate.Day, 31);

            // 終了月の1日から終了日まで消す
            DeletePeriod(yearMonthEnd, 1, endDate.Day);

            // 中間データを消す
            scheduleList
                .Where(x => yearMonthStart < x.Key && x.Key < yearMonthEnd)     // 対象の月に絞って
                .Select(x => x.Key)                                             // 年月整数値を抽出
                .ToList()                                                       // 一旦リスト化
                .ForEach(x => scheduleList.Remove(x));                          // 絞り込んだ年月整数値の情報を除去
        }


        /// <summary>
        /// 週単位でスケジュールをコピー
        /// </summary>
        /// <param name="startDate">コピー先の開始日</param>
        /// <param name="endDate">コピー先の終了日</param>
        /// <param name="weekCopyFlag">曜日単位コピー有効フラグ</param>
        /// <param name="srcWeekSchedule">デフォルトの週間スケジュール</param>
        public void CopyScheduleByWeekly(DateTime startDate, DateTime endDate, bool[] weekCopyFlag,
            DayScheduleInfo[] srcWeekSchedule)
        {
            // 同じ月なら
            if (startDate.Year == endDate.Year && startDate.Month == endDate.Month)
            {
                // Within one month, only days startDate.Day to endDate.Day are touched.
                WeeklyCopyImpl(startDate.Year, startDate.Month, startDate.Day, endDate.Day, weekCopyFlag, srcWeekSchedule);
                return;
            }

            // 月の範囲を跨いだ設定なら、まずは開始月の末日までコピー
            WeeklyCopyImpl(startDate.Year, startDate.Month, startDate.Day, 31, weekCopyFlag, srcWeekSchedule);   // 内部で月末日に丸められる

            // 終了月の1日から終了日までコピー
            WeeklyCopyImpl(endDate.Year, endDate.Month, 1, endDate.Day, weekCopyFlag, srcWeekSchedule);

            // 中間日をコピー
            DateTime _endDate = new DateTime(endDate.Year, endDate.Month, 1);
            // Middle months run from day 1 of the month after startDate up to, but not including,
            // day 1 of endDate's month, so the two partial months are not filled twice. With a
            // start in 203011 and an end in 203102, months 203012 and 203101 are filled whole.
            DateTime _startDate = new DateTime(startDate.Year, startDate.Month, 1).AddMonths(1);
            for (DateTime date = _startDate; date < _endDate; date = date.AddMonths(1))
            {
                WeeklyCopyImpl(date.Year, date.Month, 1, 31, weekCopyFlag, srcWeekSchedule);    // 内部で月末日に丸められる
            }
        }


        /// <summary>
        /// 指定した年月日の指定した範囲内のスケジュールに、指定した週間スケジュールをコピーする
        /// </summary>
        /// <param name="year">指定したい年</param>
        /// <param name="month">指定したい月</param>
        /// <param name="dayStart">指定開始日</param>
        /// <param name="dayEnd">指定終了日</param>
        /// <param name="weekCopyFlag">曜日単位コピー有効フラグ</param>
        /// <param name="srcWeekSchedule">コピーしたい週間スケジュール</param>
        private void WeeklyCopyImpl(int year, int month, int dayStart, int dayEnd, bool[] weekCopyFlag,
            DayScheduleInfo[] srcWeekSchedule)
        {
            // Callers pass 31 to mean "to month end", and it is clamped here to the real length,
            // e.g. 30 for month 4.
            int lastDayOfMonth = DateTime.DaysInMonth(year, month);
            if (dayEnd > lastDayOfMonth)
            {
                dayEnd = lastDayOfMonth;
            }
            // dayStart must be a real day of the month, or the DateTime constructor throws.
            DateTime date = new DateTime(year, month, dayStart);
            // DayOfWeek counts Sunday as 0 through Saturday as 6. This is the index into
            // weekCopyFlag and srcWeekSchedule, so both need seven entries. The Create below adds
            // the month even if no day ends up copied.
            int week = (int)date.DayOfWeek;

            // 指定月の取り出し。ないなら追加する
            List<DayScheduleInfo> monthSchedule = Create(MonthEventXml.CalcYearMonth(year, month));

            // 指定されたコピー先へスケジュールをコピー
            for (int day = dayStart; day <= dayEnd; day++)
            {
                // Advances the weekday once per day and wraps, so a range starting on a Saturday
                // gives 6, then 0, 1 and so on.
                int dayOfWeek = week % 7;
                week++;

                // 有効じゃない場合は何もしない
                if (!weekCopyFlag[dayOfWeek])
                {
                    continue;
                }

                // 更新したい日のスケジュールを見つける
                int index = monthSchedule.FindIndex(x => x.Day == day);
                // 更新したい day のスケジュール情報があって、そしてロックされていたら
                if (index >= 0 && monthSchedule[index].IsLocked)
                {   // ロック状態なので、次の要素をチェックする
                    // Locked days are never overwritten or removed by a weekly copy.
                    continue;
                }

                // ロックされていないスケジュールを更新する

                // 曜日に対応したスケジュールがあるなら
                if (srcWeekSchedule[dayOfWeek] != null)
                {
                    // 週間スケジュールから月間スケジュールを複製
                    DayScheduleInfo dayInfoWithCopy = new DayScheduleInfo(day, srcWeekSchedule[dayOfWeek]);

                    // index が 0 以上なら「その日のスケジュール情報」が存在しているのでおきかえ、なければ追加
                    if (index >= 0)
                    {
                        // The copy carries the weekday template's events under this day number and
                        // starts unlocked.
                        monthSchedule[index] = dayInfoWithCopy;
                    }
                    else
                    {
                        monthSchedule.Add(dayInfoWithCopy);
                    }
                }

                // index が 0 以上なら「その日のスケジュール情報」が存在しているのでデフォルトに合わせて削除
                else if (index >= 0)
                {
                    // A flagged weekday with no template removes that day's existing unlocked
                    // entry.
                    monthSchedule.RemoveAt(index);
                }
            }
        }


        /// <summary>
        /// キャッシュ変数：前回取得したスケジュール
        /// </summary>
        List<DayScheduleInfo> prevSchedule;


        /// <summary>
        /// キャッシュ変数：前回取得したスケジュールの年月を象徴する数字
        /// </summary>
        private int prevYearMonth;
    }



    /// <summary>
    /// ある日のスケジュール情報
    /// </summary>
    public class DayScheduleInfo : IComparable<DayScheduleInfo>
    {
        /// <summary>
        /// 日を取得するプロパティ
        /// </summary>
        public int Day { get; private set; }

        /// <summary>
        /// ロック状態かどうかを取得、設定するプロパティ
        /// </summary>
        public bool IsLocked { get; set; }


        /// <summary>
        /// スケジュールイベント情報
        /// </summary>
        private List<EventInfo> eventList { get; set; }


        /// <summary>
        /// 要素数を返す
        /// </summary>
        public int Count { get => eventList.Count; }


        /// <summary>
        /// 指定したインデックスの「スケジュールイベント情報」を返す
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public EventInfo this[int index]
        {
            get
            {
                // Indexes the event list in its stored order; an index out of range throws from
                // List.
                return eventList[index];
            }
        }


        /// <summary>
        /// ある日のスケジュール情報のコンストラクタ
        /// </summary>
        /// <param name="day">日付の日</param>
        public DayScheduleInfo(int day)
        {
            Day = day;
            IsLocked = false;     // 初期値はアンロック
            eventList = new List<EventInfo>(8);
        }


        /// <summary>
        /// ある日のスケジュール情報のコンストラクタ
        /// </summary>
        /// <param name="day">日付の日</param>
        /// <param name="src">複製したいある日のスケジュール情報</param>
        public DayScheduleInfo(int day, DayScheduleInfo src)
        {
            Day = day;
            IsLocked = false;     // 初期値はアンロック
            // A new list holding the same EventInfo objects, so later adds or removals on either
            // list leave the other unchanged. The source's lock state is not carried over.
            eventList = new List<EventInfo>(src.eventList);
        }


        /// <summary>
        /// リストの要素を順番に返す機構（ループ内では要素を変更してはいけない）
        /// </summary>
        public IEnumerator<EventInfo> GetEnumerator()
        {
            // Iteration by index rereads Count on each step, so removing entries during a loop
            // skips items instead of throwing.
            for (int i = 0; i < eventList.Count; i++)
            {
                yield return eventList[i];
            }
        }


        /// <summary>
        /// プレイリストが使われているかを検索
        /// </summary>
        /// <param name="playlistId">プレイリストID</param>
        public bool IsUsedPlaylist(int playlistId)
        {
            return eventList.Any(x => x.PlaylistId == playlistId);
        }


        /// <summary>
        /// 指定した開始時刻と終了時刻が重なるスケジュールがあるかを検査
        /// </summary>
        /// <param name="startTime">重なりを検査したい開始時刻</param>
        /// <param name="endTime">重なりを検査したい終了時刻</param>
        /// <param name="exceptEvent">検査しないイベント</param>
        /// <returns>重なるスケジュールがあればtrue、なければfalse</returns>
        public bool IsOverlaped(int startTime, int endTime, EventInfo exceptEvent = null)
        {
            // exceptEvent is compared by reference, so it must be the same instance stored in the
            // list. Touching ends do not count as overlap: an event from 600 to 660 does not
            // overlap 660 to 720.
            return eventList.Any(x => (x != exceptEvent) && x.IsOverlaped(startTime, endTime));
        }


        /// <summary>
        /// 指定した時刻の時から重なるスケジュールの個数を数える
        /// </summary>
        /// <param name="hour">検査したい時</param>
        /// <param name="exceptEvent">検査しないイベント</param>
        /// <returns>重なるスケジュールの個数</returns>
        public int CountHourEvents(int hour, EventInfo exceptEvent = null)
        {
            // Checks the window from hour:00 up to the next hour. For hour 9 that is 540 to 600,
            // so an event from 570 to 630 counts and one from 600 to 660 does not.
            int startTime = TimeTableUtil.CalcHourMinTime(hour, 0);
            int endTime = TimeTableUtil.CalcHourMinTime(hour + 1, 0);
            return eventList.Count(x => (x != exceptEvent) && x.IsOverlaped(startTime, endTime));
        }


        /// <summary>
        /// 指定した「スケジュールイベント情報」を追加
        /// </summary>
        /// <param name="info">追加したい「スケジュールイベント情報」</param>
        public void AddEvent(EventInfo info)
        {
            // 追加
            eventList.Add(info);

            // 更新したので、ソートを実施
            eventList.Sort();
        }


        /// <summary>
        /// 指定した「スケジュールイベント情報」を修正、開始時刻を参照して検索を行う
        /// </summary>
        /// <param name="orgInfo">更新したい元の「スケジュールイベント情報」</param>
        /// <param name="newInfo">更新したいスケジュールの情報</param>
        public void ModifyEvent(EventInfo orgInfo, EventInfo newInfo)
        {
            // 修正したい開始時刻を参照して、該当の「スケジュールイベント情報」を検索
            int index = eventList.FindIndex(x => (x.StartHourMin == orgInfo.StartHourMin));
            // Matches by start time only, so orgInfo may be a different object with the same
            // start. The first match is replaced, then the list is re-sorted.
            eventList[index] = newInfo; // index は必ず見つかる前提

            // 修正したので、ソートを実施
            eventList.Sort();
        }


        /// <summary>
        /// 指定した「スケジュールイベント情報」を削除
        /// </summary>
        /// <param name="sender">あったら消去したいスケジュール情報を含んでいるオブジェクト</param>
        /// <param name="date">消したい年月日</param>
        /// <param name="info">削除したい「スケジュールイベント情報」</param>
        public void DeleteEvent(ScheduleInfoList sender, DateTime date, EventInfo info)
        {
            // ユーザが選択したスケジュールを削除する
            eventList.RemoveAll(x => x.StartHourMin == info.StartHourMin);

            // 今日のスケジュールが空ならいっそう「その日のスケジュール」を削除する
            if (eventList.Count == 0)
            {
                // Removes this day's entry from its month, and the month itself if it empties,
                // through the owning list; sender must be the list that holds this day.
                sender.Delete(date);
            }
        }


        /// <summary>
        /// 指定した年月日スケジュール情報でソートを行うリストの比較結果を返す
        /// </summary>
        /// <param name="rhs">比較するオブジェクト</param>
        /// <returns>日が同じ場合0、自身が rhs より前の場合は負の数、後の場合は正の数</returns>
        public int CompareTo(DayScheduleInfo rhs)
        {
            // List.Sort in MonthEventXml.Export uses this to order days ascending; day 3 against
            // day 10 gives -7.
            return Day - rhs.Day;
        }


        /// <summary>
        /// プレイリストの使用状況を更新する
        /// </summary>
        /// <param name="usedFlag">プレイリストが使用しているかを記録するフラグ群</param>
        public void UpdateUsedPlaylistFlag(bool[] usedFlag)
        {
            // Only sets flags and never clears them, so one array can gather several days. Each
            // PlaylistId must lie between 1 and usedFlag.Length.
            for (int i = 0; i < eventList.Count; i++)
            {
                // 使用中にする
                usedFlag[eventList[i].PlaylistId - 1] = true;
            }
        }
    }



    /// <summary>
    /// タイムテーブル表示用のイベント情報
    /// </summary>
    public class EventInfo : IComparable<EventInfo>
    {
        /// <summary>
        /// 開始時刻（ミニッツ表記）。0:00を0分としてカウント
        /// </summary>
        public int StartHourMin { get; private set; }


        /// <summary>
        /// 開始時刻（時）
        /// </summary>
        public int StartHour { get => TimeTableUtil.GetHour(StartHourMin); }


        /// <summary>
        /// 開始時刻（分）
        /// </summary>
        public int StartMinute { get => TimeTableUtil.GetMin(StartHourMin); }


        /// <summary>
        /// 開始時刻の文字列
        /// </summary>
        public string StartTimeStr { get => string.Format("{0:D2}:{1:D2}", StartHour, StartMinute); }


        /// <summary>
        /// 終了時刻（ミニッツ表記）。0:00を0分としてカウント
        /// </summary>
        public int EndHourMin { get; private set; }


        /// <summary>
        /// 終了時刻（時）
        /// </summary>
        public int EndHour { get => TimeTableUtil.GetHour(EndHourMin); }


        /// <summary>
        /// 終了時刻（分）
        /// </summary>
        public int EndMinute { get => TimeTableUtil.GetMin(EndHourMin); }


        /// <summary>
        /// 終了時刻の文字列
        /// </summary>
        public string EndTimeStr { get => string.Format("{0:D2}:{1:D2}", EndHour, EndMinute); }


        /// <summary>
        /// プレイリストID
        /// </summary>
        public int PlaylistId { get; private set; }


        /// <summary>
        /// 指定した開始時刻と終了時刻、プレイリストID の「スケジュールイベント情報」を作るコンストラクタ
        /// </summary>
        /// <param name="startHourMin">開始時刻</param>
        /// <param name="endHourMin">終了時刻</param>
        /// <param name="playlistId">プレイリストID</param>
        public EventInfo(int startHourMin, int endHourMin, int playlistId)
        {
            // Values are stored as given. The five-argument constructor below converts hour and
            // minute pairs first, e.g. 9, 30, 10, 0 gives start 570 and end 600.
            StartHourMin = startHourMin;
            EndHourMin = endHourMin;
            PlaylistId = playlistId;
        }


        /// <summary>
        /// 指定した開始時刻と終了時刻、プレイリストID の「スケジュールイベント情報」を作るコンストラクタ
        /// </summary>
        /// <param name="startHour">開始の時</param>
        /// <param name="startMinute">開始の分</param>
        /// <param name="endHour">終了の時</param>
        /// <param name="endMinute">終了の分</param>
        /// <param name="playlistId">プレイリストID</param>
        public EventInfo(int startHour, int startMinute, int endHour, int endMinute, int playlistId)
            : this(TimeTableUtil.CalcHourMinTime(startHour, startMinute),
                   TimeTableUtil.CalcHourMinTime(endHour, endMinute), playlistId)
        {
        }


        /// <summary>
        /// 指定した開始時刻と終了時刻が重なるスケジュールがあるかを検査
        /// </summary>
        /// <param name="startHourMin">重なりを検査したい開始時刻</param>
        /// <param name="endHourMin">重なりを検査したい終了時刻</param>
        /// <returns>重なるスケジュールがあればtrue、なければfalse</returns>
        public bool IsOverlaped(int startHourMin, int endHourMin)
        {
            // 不等号はどちらもきつめ、ちょうど終了時刻、開始時刻の部分を重なりと判断しない
            return (StartHourMin < endHourMin) && (startHourMin < EndHourMin);
        }


        /// <summary>
        /// 開始時刻を参照して、比較する
        /// </summary>
        /// <param name="rhs">比較するオブジェクト</param>
        /// <returns>前なら負の値、後なら正の値、同じなら0</returns>
        public int CompareTo(EventInfo rhs)
        {
            // Orders by start time for List.Sort in AddEvent and ModifyEvent; 570 against 600
            // gives -30.
            return StartHourMin - rhs.StartHourMin;
        }
    }
}
