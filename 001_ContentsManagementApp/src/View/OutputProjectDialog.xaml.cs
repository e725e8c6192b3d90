/*
 * Code-behind for an export dialog and two reusable UI helpers. OutputProjectDialog hooks its own
 * window procedure once loaded and registers for shell media insert/remove notifications; both
 * that notification and WM_DEVICECHANGE raise a private event wired to the view model's
 * DeviceChanged, so the view model learns when drives appear or vanish. On each render it also
 * makes its two caption labels equally wide. WaitingRing draws twelve dots on a canvas whenever
 * the canvas is resized and rebuilds a repeating storyboard that moves a fading bright spot around
 * the ring while IsActive is true. WindowCloseShortcutBehavior attaches Ctrl+W as a Close command
 * to any window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls;
using ContentsManagementApp.ViewModel;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace ContentsManagementApp.View
{

    /// <summary>
    /// OuputProjectDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class OutputProjectDialog : Window
    {
        #region DllImport
        /// <summary>
        /// Imported by ordinal 2 of shell32 rather than by name; returns a registration id, or zero
        /// if registration fails.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "#2", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint SHChangeNotifyRegister(
          IntPtr hWnd,
          SHCNF fSources,
          SHCNE fEvents,
          uint wMsg,
          int cEntries,
          ref SHChangeNotifyEntry pFsne);
        #endregion

        #region Enum
        private enum WM : uint
        {
            WM_DEVICECHANGE = 0x0219,
            /// <summary>
            /// Passed as the wMsg argument of SHChangeNotifyRegister, so the shell delivers its
            /// media notifications to this window under this message number, which WndProc then
            /// matches.
            /// </summary>
            WM_SHNOTIFY = 0x0401,
        }

        private enum SHCNF : int
        {
            SHCNF_IDLIST = 0x0000,
            SHCNF_PATHA = 0x0001,
            SHCNF_PRINTERA = 0x0002,
            SHCNF_DWORD = 0x0003,
            SHCNF_PATHW = 0x0005,
            SHCNF_PRINTERW = 0x0006,
            SHCNF_TYPE = 0x00FF,
            SHCNF_FLUSH = 0x1000,
            SHCNF_FLUSHNOWAIT = 0x2000,
        }

        private enum SHCNE : uint
        {
            SHCNE_MEDIAINSERTED = 0x00000020,
            SHCNE_MEDIAREMOVED = 0x00000040,
        }
        #endregion

        #region Struct
        /// <summary>
        /// Sequential layout so the two fields line up with the native entry the shell reads;
        /// Recursively is marshalled as a 4-byte Win32 BOOL.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHChangeNotifyEntry
        {
            public IntPtr pIdl;
            [MarshalAs(UnmanagedType.Bool)]
            public bool Recursively;
        }
        #endregion

        #region Event
        /// <summary>
        /// Raised from WndProc on the UI thread; its only subscriber is added in the Loaded
        /// handler, so messages arriving before Loaded invoke nothing.
        /// </summary>
        private event EventHandler DeviceChangeEvent;
        #endregion

        public OutputProjectDialog()
        {
            InitializeComponent();

            // Done in Loaded rather than in the constructor because WindowInteropHelper.Handle
            // stays zero until the window's HWND exists, and both the hook and the shell
            // registration need that handle.
            this.Loaded += (o, e) =>
            {
                // デバイス変更イベント登録
                var vm = this.DataContext as OutputProjectDialogViewModel;
                // The DataContext must already be an OutputProjectDialogViewModel when Loaded
                // fires; the subscription is added before the window check below, so it happens
                // even if that check returns early.
                DeviceChangeEvent += new EventHandler(vm.DeviceChanged);

                var window = o as Window;
                if (window == null) return;

                var helper = new WindowInteropHelper(window);
                var source = HwndSource.FromHwnd(helper.Handle);
                // Adds WndProc ahead of WPF's own message handling for this window, which is how
                // WM_DEVICECHANGE and the shell's message reach this class.
                source.AddHook(new HwndSourceHook(WndProc));

                var notifyEntry = new SHChangeNotifyEntry();
                notifyEntry.pIdl = IntPtr.Zero;
                notifyEntry.Recursively = true;
                // One entry, with a null item id and recursive watching, asks the shell to send
                // WM_SHNOTIFY for media inserted and removed events; the returned id is kept only
                // in this local.
                var Id = SHChangeNotifyRegister(
                    helper.Handle,
                    SHCNF.SHCNF_TYPE,
                    SHCNE.SHCNE_MEDIAINSERTED | SHCNE.SHCNE_MEDIAREMOVED,
                    (uint)WM.WM_SHNOTIFY,
                    1,
                    ref notifyEntry);
            };
        }

        /// <summary>
        /// Runs SetControl before the base render, so the label widths are equalised each time WPF
        /// renders this window.
        /// </summary>
        protected override void OnRender(DrawingContext _drawingContext)
        {
            SetControl();
            base.OnRender(_drawingContext);
        }

        /// <summary>
        /// Gives the narrower label the wider label's ActualWidth; for example, a name label 120
        /// wide and a drive label 80 wide set the drive label's Width to 120. When the widths are
        /// equal, the else branch assigns the same value back.
        /// </summary>
        public void SetControl()
        {
            // プロジェクト名、エクスポート先ドライブのコントロールの大きさを調整
            if (this.outputProjectDialog_CommonProjectNameLabel.ActualWidth > this.outputProjectDialog_ExportDriveLabel.ActualWidth)
            {
                this.outputProjectDialog_ExportDriveLabel.Width = this.outputProjectDialog_CommonProjectNameLabel.ActualWidth;
            }
            else
            {
                this.outputProjectDialog_CommonProjectNameLabel.Width = this.outputProjectDialog_ExportDriveLabel.ActualWidth;
            }
        }

        /// <summary>
        /// メッセージ受信時の処理
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only these two messages matter; any other message falls through untouched.
            switch ((WM)msg)
            {
                // デバイス変更通知メッセージ
                case WM.WM_DEVICECHANGE:
                // UsB機器変更通知メッセージ
                case WM.WM_SHNOTIFY:
                    // Both cases raise the same event with empty arguments, so the view model
                    // cannot tell which kind of change occurred and must re-read the drive state
                    // itself.
                    this.DeviceChangeEvent?.Invoke(this, System.EventArgs.Empty);
                    break;
            }
            // handled is never set and zero is returned, so WPF and the default window procedure
            // still process every message, including the two above.
            return IntPtr.Zero;
        }
    }

    /// <summary>
    /// 待機中を示すリング表示
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506")]
    public partial class WaitingRing : UserControl
    {
        /// <summary>
        /// 12 dots in the ring, of which the first 6 in the opacity table are visible, and one full
        /// rotation lasts 1.5 seconds.
        /// </summary>
        private const int _numDot = 12;
        private const int _numDisp = 6;
        private const double _duration = 1.5;

        /// <summary>プログレスリングのアニメーション</summary>
        private Storyboard _anime;
        /// <summary>各ドットの透過度</summary>
        private double[] _opacity;

        /// <summary>
        /// The change callbacks forward old and new values to the instance methods below, which
        /// copy them into the plain fields that the animation code reads.
        /// </summary>
        private static readonly DependencyProperty _isActiveProperty = DependencyProperty.Register(nameof(IsActive),
            typeof(bool), typeof(WaitingRing), new UIPropertyMetadata(default(bool),
                (o, e) => (o as WaitingRing)?.OnActiveChanged((bool)e.OldValue, (bool)e.NewValue)));

        private static readonly DependencyProperty _textProperty = DependencyProperty.Register(nameof(Text),
            typeof(string), typeof(WaitingRing), new UIPropertyMetadata(null,
                (o, e) => (o as WaitingRing)?.OnTextChanged((string)e.OldValue, (string)e.NewValue)));

        private static readonly DependencyProperty _progressPercentProperty = DependencyProperty.Register(nameof(ProgressPercent),
            typeof(int), typeof(WaitingRing), new UIPropertyMetadata(0,
                (o, e) => (o as WaitingRing)?.OnProgressPercentChanged((int)e.OldValue, (int)e.NewValue)));

        /// <summary>
        /// Each field starts at the default registered in its property's metadata, so the field and
        /// the dependency property agree before any change callback runs.
        /// </summary>
        private bool _isActive = (bool)_isActiveProperty.DefaultMetadata.DefaultValue;
        private string _text = (string)_textProperty.DefaultMetadata.DefaultValue;
        private int _progressPercent = (int)_progressPercentProperty.DefaultMetadata.DefaultValue;
        private Brush _brush = Brushes.DeepSkyBlue; // XAMLからのバインド未対応

        public bool IsActive
        {
            get { return (bool)GetValue(_isActiveProperty); }
            set { SetValue(_isActiveProperty, value); }
        }
        public string Text
        {
            get { return (string)GetValue(_textProperty); }
            set { SetValue(_textProperty, value); }
        }
        public int ProgressPercent
        {
            get { return (int)GetValue(_progressPercentProperty); }
            set { SetValue(_progressPercentProperty, value); }
        }

        public WaitingRing()
        {
            InitializeComponent();
            // 各ドットの透過度設定
            _opacity = new double[_numDot];
            for (var i = 0; i < _numDisp; i++)
            {
                // With 6 visible dots this yields 1.0, 0.833, 0.667, 0.5, 0.333 and 0.167 for
                // indices 0 to 5, a fading tail behind the brightest dot.
                _opacity[i] = 1.0 - (double)i / _numDisp;
            }
            for (var i = _numDisp; i < _numDot; i++)
            {
                _opacity[i] = 0.0;
            }
        }
        protected void OnActiveChanged(bool oldValue, bool newValue)
        {
            // Returns early on an unchanged value; otherwise the field is updated first so that
            // UpdateAnimation, if it runs later, starts or skips the storyboard correctly.
            if (oldValue == newValue)
            {
                return;
            }
            _isActive = newValue;
            if (_isActive)
            {
                // _anime stays null until the canvas has been sized once; in that case nothing
                // starts here, and UpdateAnimation starts the storyboard when it is built, because
                // _isActive is already true.
                _anime?.Begin();
            }
            else
            {
                _anime?.Stop();
            }
        }
        protected void OnTextChanged(string oldValue, string newValue)
        {
            if (oldValue == newValue)
            {
                return;
            }
            _text = newValue;
        }
        protected void OnProgressPercentChanged(int oldValue, int newValue)
        {
            if (oldValue == newValue)
            {
                return;
            }
            _progressPercent = newValue;
        }
        private void waitingRing_canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var canvasWidth = e.NewSize.Width;
            var canvasHeight = e.NewSize.Height;
            var size = Math.Min(canvasWidth, canvasHeight);
            // 360/12 degrees in radians, about 0.5236; for a 100 by 100 canvas the dot radius is
            // about 5.24 and the ring radius about 44.76, so the dots stay inside the smaller of
            // the two canvas dimensions.
            var interval = 360.0 / _numDot * Math.PI / 180.0; // ドット数等分
            var dotR = size * interval / 10;   // ドットの半径
            var ringR = size / 2 - dotR;       // リングの半径
            var x0 = canvasWidth / 2;          // リングの中心Ｘ座標
            var y0 = canvasHeight / 2;         // リングの中心Ｙ座標

            // ドットを追加（等間隔配置）
            waitingRing_canvas.Children.Clear();
            for (var n = 0; n < _numDot; n++)
            {
                // n = 0 puts the dot straight above the centre, and rising n moves it left first
                // (n = 1 gives x0 − ringR·0.5), so dot indices rise counterclockwise on screen.
                var x = x0 - ringR * Math.Sin((double)n * interval); // 左から時計回りに
                var y = y0 - ringR * Math.Cos((double)n * interval);
                var ellipse = new Ellipse()
                {
                    Width = dotR * 2,
                    Height = dotR * 2,
                    Fill = _brush,
                    Stroke = _brush, // アンチエイリアスでナナメ辺が滲まないように
                };
                Canvas.SetLeft(ellipse, x - dotR);
                Canvas.SetTop(ellipse, y - dotR);
                waitingRing_canvas.Children.Add(ellipse);
            }

            // The old dots were cleared and new ones added, so the storyboard must be rebuilt to
            // target the new ellipses.
            UpdateAnimation();
        }

        private void UpdateAnimation()
        {
            if (_isActive)
            {
                // Stops the running storyboard before replacing it, because the old one still
                // animates ellipses that have just been removed.
                _anime?.Stop();
            }
            _anime = new Storyboard(); // 毎回作り直し
            var i = 0; // ドット番号
            foreach (var obj in waitingRing_canvas.Children)
            {
                // Only Shape children are counted, so i matches the index n used when the dots
                // were added.
                var ellipse = obj as Shape;
                if (ellipse == null) continue;
                var opacity = _opacity[i % _numDot];
                // This is the dot's opacity before the first key frame of each cycle, so every
                // cycle begins with the pattern from the opacity table.
                ellipse.Opacity = opacity;

                var opacityAnime = new DoubleAnimationUsingKeyFrames();
                opacityAnime.Duration = new Duration(TimeSpan.FromSeconds(_duration));
                for (var j = 1; j < _numDot; j++) // 現在の透過度（ellipse.Opacity）は省いてドラム缶方式
                {
                    var nextOpacity = _opacity[(i + j) % _numDot]; // 次の「透過度は」
                    if (nextOpacity != opacity) // 0.0と0.0など同じ透過度が続く場合はパス
                    {
                        // At time j/12 of the cycle, dot i takes the opacity of table slot (i+j)
                        // mod 12. The brightest dot therefore steps to the next lower index every
                        // 0.125 s, for example 0, 11, 10 and so on, which is clockwise on screen.
                        // Dot 0 gets frames only for j = 1 to 6, because the zeros that follow
                        // repeat.
                        opacityAnime.KeyFrames.Add(new DiscreteDoubleKeyFrame(nextOpacity, KeyTime.FromPercent((double)j / _numDot)));
                        opacity = nextOpacity;
                    }
                }
                Storyboard.SetTarget(opacityAnime, ellipse);
                Storyboard.SetTargetProperty(opacityAnime, new PropertyPath("Opacity"));
                _anime.Children.Add(opacityAnime);

                ++i;
            }
            _anime.AutoReverse = false;
            // Runs forever without reversing; visibility and stopping are controlled only through
            // IsActive.
            _anime.RepeatBehavior = RepeatBehavior.Forever;
            if (_isActive)
            {
                _anime.Begin();
            }
        }
    }

    /// <summary>
    /// Ctrl+Wでウィンドウを閉じることができる機能
    /// </summary>
    public class WindowCloseShortcutBehavior
        : Microsoft.Xaml.Behaviors.Behavior<Window>
    {
        /// <summary>
        /// Registers a command binding that actually closes the window, then a key binding that
        /// sends ApplicationCommands.Close on Ctrl+W; without the command binding the gesture would
        /// find no handler on this window.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            var commandBinding = new CommandBinding(ApplicationCommands.Close,
                                                    CloseCommandExecuted,
                                                    CloseCommandCanExecute);
            this.AssociatedObject.CommandBindings.Add(commandBinding);

            var keyBinding = new KeyBinding(ApplicationCommands.Close,
                                            new KeyGesture(Key.W, ModifierKeys.Control));
            this.AssociatedObject.InputBindings.Add(keyBinding);
        }

        private void CloseCommandExecuted(object _target, ExecutedRoutedEventArgs _e)
        {
            this.AssociatedObject.Close();
            // Marking the event handled stops the Close command from routing on to other handlers.
            _e.Handled = true;
        }

        private void CloseCommandCanExecute(object _sender, CanExecuteRoutedEventArgs _e)
        {
            // The command is always allowed, so Ctrl+W closes the window whatever state it is in.
            _e.CanExecute = true;
            _e.Handled = true;
        }
    }
}
