/*
 * Adds a bulk append for observable collections and a helper that runs an action synchronously on
 * a dispatcher's thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// 拡張メソッド
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// 複数の要素を末尾に追加する
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // Each item goes through Add, so one change notification is raised per item.
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// UI スレッドで処理を同期実行する（UI スレッドからならそのまま実行）
        /// </summary>
        public static void InvokeFunc(this Dispatcher dispatcher, Action action)
        {
            // On the dispatcher's own thread the action runs inline; from any other thread, Invoke
            // blocks the caller until the UI thread has run it.
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action, DispatcherPriority.Normal);
            }
        }
    }
}
