/*
 * Starts the application behind a splash screen and gives every screen shared helpers: string
 * lookup from the application resources, message boxes, logging, modal and pseudo-modal dialogs, a
 * waiting-ring overlay, OS version and DPI checks, and image loading. The message-box wrappers
 * resolve keys through LoadString and all end in ShowMessageBox. The pseudo-modal dialog, the
 * showing waiting ring and a ring still waiting out its minimum time each disable the main window,
 * and UpdateMainWindowEnabled turns it back on only when all three are empty. dialogCount is
 * shared with worker threads through Interlocked and Volatile, so IsBusy can be read from any
 * thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ContentsManagementApp.Model;
using ContentsManagementApp.View;

namespace ContentsManagementApp
{
    /// <summary>
    /// アプリケーションの開始処理と、各画面から使う共通機能（文字列、メッセージボックス、ログなど）
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// ログ書き込みの排他用
        /// </summary>
        private static readonly object logLock = new object();

        /// <summary>
        /// 表示中のモーダルダイアログ数
        /// </summary>
        private static int dialogCount = 0;

        /// <summary>
        /// 起動処理：文字列は App.xaml で読み込み済み
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The splash is shown before the tables are built, so something is on screen during
            // the startup work.
            var splash = new ContentsManagementSplashScreen();
            // The version label resource is a format string whose placeholder receives the
            // executing assembly's version.
            splash.splashScreen_VersionLabel.Content = string.Format(LoadString("APP_VERSION_LABEL"), Assembly.GetExecutingAssembly().GetName().Version);
            splash.splashScreen_InitializingLabel.Content = LoadString("APP_INITIALIZING");
            splash.splashScreen_CopyrightLabel.Content = LoadString("APP_COPYRIGHT");
            splash.Show();

            // 各画面が使う表を作る
            ProjectorResolution.CreateTable();
            FilterUserShapeData.CreateFileTable();
            AcceptableMovieInfo.CreateTable();

            // MainWindow は自身を Application.MainWindow にする
            new MainWindow().Show();
            // The splash closes only after the main window is shown, so a window stays open
            // throughout the switch.
            splash.Close();
        }

        /// <summary>
        /// 文字列リソースを取得する
        /// </summary>
        public static string LoadString(string key)
        {
            // Returns the key itself when there is no application, no resource with that key, or a
            // resource that is not a string; a missing key "FOO" comes back as "FOO", so a missing
            // entry shows its key instead of failing.
            return Current?.TryFindResource(key) as string ?? key;
        }

        /// <summary>
        /// 文字列IDからメッセージ本文を作る。param は改行して付ける
        /// </summary>
        private static string MakeMessage(string msgKey, string param)
        {
            string text = LoadString(msgKey);
            // A null or empty param leaves only the resolved text; otherwise the param follows on
            // a new line, e.g. text "Cannot open" with param "a.mp4" gives two lines.
            if (string.IsNullOrEmpty(param))
            {
                return text;
            }
            return text + Environment.NewLine + param;
        }

        private static MessageBoxResult ShowBox(string msgKey, string captionKey, string param, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            // A null captionKey gives an empty caption instead of a looked-up one.
            return ShowMessageBox(MakeMessage(msgKey, param), captionKey == null ? string.Empty : LoadString(captionKey), button, image, defaultResult);
        }

        /// <summary>
        /// Of the four wrappers, only this one lets the caption key be omitted, which leaves the
        /// caption empty.
        /// </summary>
        public static MessageBoxResult ShowWarningBox(string msgKey, string captionKey = null, string param = "")
        {
            return ShowBox(msgKey, captionKey, param, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static MessageBoxResult ShowErrorBox(string msgKey, string captionKey, string param = "")
        {
            return ShowBox(msgKey, captionKey, param, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static MessageBoxResult ShowInformationBox(string msgKey, string captionKey, string param = "")
        {
            return ShowBox(msgKey, captionKey, param, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static MessageBoxResult ShowQuestionBox(string msgKey, string captionKey, string param = "")
        {
            // OK and Cancel are offered with Cancel as the default result, so callers should treat
            // any result other than OK as a refusal.
            return ShowBox(msgKey, captionKey, param, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
        }

        /// <summary>
        /// 解決済みの文字列でメッセージボックスを表示する（メインウィンドウがあればそれをオーナーにする）
        /// </summary>
        public static MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            Window owner = Current?.MainWindow;
            // The main window becomes the owner only once it is visible; before that, for example
            // during startup, the box is shown without an owner.
            if (owner != null && owner.IsVisible)
            {
                return MessageBox.Show(owner, text, caption, button, image, defaultResult);
            }
            return MessageBox.Show(text, caption, button, image, defaultResult);
        }

        /// <summary>
        /// 例外をログファイルに記録する（ワーカースレッドからも呼ばれる）
        /// </summary>
        public static void LogException(Exception ex)
        {
            // I/O and access errors while writing are swallowed, so a logging failure never
            // replaces the problem being logged; any other exception still propagates.
            try
            {
                // The lock stops appends from several threads from interleaving in the shared log
                // file in the temp folder.
                lock (logLock)
                {
                    // Each entry is a local timestamp followed by the exception's full ToString
                    // text, which includes its stack trace.
                    File.AppendAllText(Path.Combine(Path.GetTempPath(), "ContentsManagementApp.log"),
                        DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss ") + ex + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// ガベージコレクションを実行する
        /// </summary>
        public static void RunGC()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The second collection reclaims objects whose finalizers have just run in
            // WaitForPendingFinalizers.
            GC.Collect();
        }

        /// <summary>
        /// モーダルダイアログ表示中は true（並行変換はその間待つ）
        /// </summary>
        public static bool IsBusy
        {
            // The volatile read pairs with the Interlocked updates, so a worker thread sees the
            // current count without locking.
            get { return Volatile.Read(ref dialogCount) > 0; }
        }

        /// <summary>
        /// Each increment must be matched by DecDialogCount, or IsBusy stays true; ShowDialog pairs
        /// the two with try/finally.
        /// </summary>
        public static void IncDialogCount()
        {
            Interlocked.Increment(ref dialogCount);
        }

        public static void DecDialogCount()
        {
            Interlocked.Decrement(ref dialogCount);
        }

        /// <summary>
        /// 擬似モーダルで表示中のダイアログ
        /// </summary>
        private static Window pseudoModalDialog;

        /// <summary>
        /// メインウィンドウを無効にしてダイアログをモードレス表示する（同時に一つだけ）
        /// </summary>
        public static void ShowPseudoModalDialog(Window dialog)
        {
            // Closing any earlier dialog first keeps at most one pseudo-modal dialog;
            // Current.MainWindow must already exist.
            ClosePseudoModalDialog();
            pseudoModalDialog = dialog;
            dialog.Owner = Current.MainWindow;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Only the main window is disabled, so the modeless dialog stays usable while the rest
            // of the UI is blocked.
            Current.MainWindow.IsEnabled = false;
            dialog.Show();
        }

        /// <summary>
        /// 擬似モーダルのダイアログを閉じ、メインウィンドウを有効に戻す
        /// </summary>
        public static void ClosePseudoModalDialog()
        {
            if (pseudoModalDialog == null)
            {
                return;
            }
            Window dialog = pseudoModalDialog;
            // The field is cleared before UpdateMainWindowEnabled so the check sees no dialog, and
            // the main window is enabled again before the dialog is closed.
            pseudoModalDialog = null;
            UpdateMainWindowEnabled();
            dialog.Close();
        }

        /// <summary>
        /// 擬似モーダルのダイアログも待機リングも無いときだけメインウィンドウを有効にする
        /// </summary>
        private static void UpdateMainWindowEnabled()
        {
            // Each of the three windows keeps the main window disabled on its own; for example, a
            // ring still waiting out its minimum time keeps it disabled after a pseudo-modal
            // dialog closes.
            Current.MainWindow.IsEnabled = pseudoModalDialog == null && waitingRingWindow == null && closingWaitingRingWindow == null;
        }

        /// <summary>
        /// メインウィンドウをオーナーにしてモーダルダイアログを表示する
        /// </summary>
        public static bool? ShowDialog(Window dlg, object vm)
        {
            // ShowDialog blocks until the dialog closes; the count raised around it keeps IsBusy
            // true for that whole time, and finally lowers it even if the dialog throws.
            dlg.DataContext = vm;
            dlg.Owner = Current.MainWindow;
            IncDialogCount();
            try
            {
                return dlg.ShowDialog();
            }
            finally
            {
                DecDialogCount();
            }
        }

        /// <summary>
        /// ドラッグ＆ドロップを開始する（ドロップかキャンセルで戻る）
        /// </summary>
        public static DragDropEffects DoDragDrop(DependencyObject source, object data, DragDropEffects effects)
        {
            // Blocks the caller until the drop completes or is cancelled, then returns the effect
            // the drop target chose.
            return DragDrop.DoDragDrop(source, data, effects);
        }

        /// <summary>
        /// 表示中の並行変換進捗ダイアログ（無ければ null）
        /// </summary>
        public static ParallelConvertProgressDialog GetConvertProgressDialog()
        {
            // Searches the application's open windows and returns the first of that type; null
            // when there is none or no application.
            return Current?.Windows.OfType<ParallelConvertProgressDialog>().FirstOrDefault();
        }

        /// <summary>
        /// 処理中表示（待機リング）のウィンドウ（表示中、最短表示時間を待って閉じる途中）
        /// </summary>
        private static Window waitingRingWindow;
        /// <summary>
        /// Holds a ring that CloseWaitingRing has already detached but whose timer has not yet
        /// closed it.
        /// </summary>
        private static Window closingWaitingRingWindow;
        /// <summary>
        /// The shown time and the timed flag belong to the current ring; CloseWaitingRing reads
        /// them to work out the remaining minimum time.
        /// </summary>
        private static DateTime waitingRingShownTime;
        private static bool waitingRingTimedShowing;

        /// <summary>
        /// 時間指定表示のとき、待機リングを表示しておく最短時間
        /// </summary>
        private static readonly TimeSpan WAITING_RING_MIN_SHOWING = TimeSpan.FromSeconds(1);

        /// <summary>
        /// メインウィンドウの上に待機リングを表示する（モードレス、表示中はメインウィンドウを操作できない）
        /// </summary>
        /// <param name="isTimedShowing">true なら処理がすぐ終わっても最短時間は表示する</param>
        public static void ShowWaitingRing(string text, bool isTimedShowing)
        {
            // A still-closing ring and a showing ring are both closed first, so a new ring never
            // stacks on an old one, and a pending timer later finds its window already closed.
            CloseWaitingRingWindow(closingWaitingRingWindow);
            CloseWaitingRingWindow(waitingRingWindow);
            Window owner = Current.MainWindow;
            waitingRingWindow = new Window
            {
                Content = new WaitingRing { Text = text, Width = 200, Height = 200, IsActive = true },
                Owner = owner,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            waitingRingShownTime = DateTime.Now;
            waitingRingTimedShowing = isTimedShowing;
            // Disabling the owner makes the modeless ring act as a blocker; CloseWaitingRingWindow
            // re-enables it through UpdateMainWindowEnabled.
            owner.IsEnabled = false;
            waitingRingWindow.Show();
        }

        /// <summary>
        /// 待機リングの進捗（0～1000）を更新する（ワーカースレッドからも呼ばれる）
        /// </summary>
        public static void UpdateWatingRingProgress(int permille)
        {
            // BeginInvoke queues the update on the UI thread without waiting, so the caller may be
            // a worker thread; if no ring is showing when the update runs, nothing changes.
            Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (waitingRingWindow?.Content is WaitingRing ring)
                {
                    // Integer division turns permille into a whole percent: 1000 gives 100, 999
                    // gives 99 and 5 gives 0.
                    ring.ProgressPercent = permille / 10;
                }
            }));
        }

        /// <summary>
        /// 待機リングを閉じる（続けて呼ばれても2回目は何もしない）
        /// </summary>
        public static void CloseWaitingRing()
        {
            Window window = waitingRingWindow;
            if (window == null)
            {
                return;
            }
            // Clearing the field before closing means a later ShowWaitingRing no longer treats
            // this ring as the current one.
            waitingRingWindow = null;
            // Remaining minimum time: a timed ring closed 0.3 seconds after it appeared gets a
            // 0.7-second timer, while one closed after 1.5 seconds gives a negative rest and
            // closes at once.
            TimeSpan rest = WAITING_RING_MIN_SHOWING - (DateTime.Now - waitingRingShownTime);
            if (waitingRingTimedShowing && rest > TimeSpan.Zero)
            {
                closingWaitingRingWindow = window;
                var timer = new DispatcherTimer { Interval = rest };
                // The timer stops itself on its first tick, so it fires only once.
                timer.Tick += (s, e) => { timer.Stop(); CloseWaitingRingWindow(window); };
                timer.Start();
            }
            else
            {
                CloseWaitingRingWindow(window);
            }
        }

        /// <summary>
        /// 待機リングのウィンドウを閉じ、メインウィンドウの有効・無効を戻す（閉じたものは何もしない）
        /// </summary>
        private static void CloseWaitingRingWindow(Window window)
        {
            // A window that is already closed, for instance by ShowWaitingRing before the timer
            // fired, is no longer visible and is skipped.
            if (window == null || !window.IsVisible)
            {
                return;
            }
            // The closing slot is cleared before UpdateMainWindowEnabled, so the check can enable
            // the main window again.
            if (window == closingWaitingRingWindow)
            {
                closingWaitingRingWindow = null;
            }
            ((WaitingRing)window.Content).IsActive = false;
            UpdateMainWindowEnabled();
            window.Close();
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public ushort wServicePackMajor;
            public ushort wServicePackMinor;
            public ushort wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        [DllImport("ntdll.dll", CharSet = CharSet.Unicode)]
        private static extern int RtlGetVersion(ref OSVERSIONINFOEX versionInfo);

        /// <summary>
        /// 実際の OS バージョン（manifest に左右されない RtlGetVersion）
        /// </summary>
        private static Version GetOSVersion()
        {
            // RtlGetVersion requires the size field to be filled in before the call.
            var info = new OSVERSIONINFOEX { dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX)) };
            // A return of 0 means success; any other value falls back to Environment.OSVersion.
            if (RtlGetVersion(ref info) == 0)
            {
                return new Version(info.dwMajorVersion, info.dwMinorVersion);
            }
            return Environment.OSVersion.Version;
        }

        /// <summary>
        /// Windows 7 (6.1) で動作しているか
        /// </summary>
        public static bool CheckOpenApplicationWithWindows7()
        {
            Version v = GetOSVersion();
            // Only 6.1 matches; 6.2 or 10.0, for example, return false.
            return v.Major == 6 && v.Minor == 1;
        }

        /// <summary>
        /// Windows 10 以降で動作しているか
        /// </summary>
        public static bool CheckOpenApplicationWithWindows10()
        {
            // Only the major number is checked, so any version from 10.0 upward returns true.
            return GetOSVersion().Major >= 10;
        }

        /// <summary>
        /// 論理単位あたりのデバイスピクセル数（X, Y）
        /// </summary>
        public static Point DpiFactor
        {
            get
            {
                // Without a main window, or before it has a presentation source, the factor falls
                // back to 1.0 in both directions.
                var source = Current?.MainWindow == null ? null : PresentationSource.FromVisual(Current.MainWindow);
                if (source?.CompositionTarget == null)
                {
                    return new Point(1.0, 1.0);
                }
                Matrix m = source.CompositionTarget.TransformToDevice;
                // The scale entries of the device transform are the factors, e.g. 1.5 at 144 DPI,
                // where one logical unit covers 1.5 pixels.
                return new Point(m.M11, m.M22);
            }
        }

        /// <summary>
        /// pack URI の画像を読み込み、フリーズした BitmapImage を返す
        /// </summary>
        public static BitmapImage LoadBitmapImage(string packUri)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(packUri, UriKind.Absolute);
            // OnLoad decodes the whole image during EndInit, so the bitmap no longer needs its
            // source afterwards.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            // Freezing makes the bitmap read-only and usable from threads other than the one that
            // created it.
            image.Freeze();
            return image;
        }
    }
}
