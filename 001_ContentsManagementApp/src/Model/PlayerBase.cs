/*
 * Drives a preview sequence of still images, videos, crossfade transitions and start waits through
 * one abstract interface that the caller polls. Each player is prepared with Preload and then
 * Start. The caller then calls Animate repeatedly with a PreviewViewModel whose CurrentTime is a
 * millisecond clock, and a player reports completion through IsEnd and failure through IsError.
 * Pause stores the elapsed time in Position so a later Start resumes from it. Players push their
 * output into the view model (CurImage, CurVideo, NextImage, TransitionRate); TransitionPlayer
 * takes its target image from a PicturePlayer, and StartPlayer polls another player's IsLoaded and
 * IsError before letting the sequence go on.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ContentsManagementApp.ViewModel;

namespace ContentsManagementApp.Model
{
    // 画像・動画プレーヤー
    public abstract class PlayerBase
    {
        public bool IsError { get; protected set; } = false;    // 読込やデコードの失敗を判定
        public bool IsEnd { get; protected set; } = false;      // 終端かの判定
        /// <summary>
        /// Elapsed milliseconds within the content; Preload sets it as the resume point and
        /// Pause/Animate update it from the view model clock.
        /// </summary>
        public int Position { get; protected set; } = 0;        // 読込位置
        public abstract bool IsLoaded { get; }      // 読込済かの判定
        public abstract void Preload(int positionMs);   // 読込
        public abstract void Release();                 // 解放
        public abstract void Start(PreviewViewModel _vm);    // 開始
        public abstract void Pause(PreviewViewModel _vm);    // 一時停止
        public abstract void Animate(PreviewViewModel _vm);  // プレビュー動作中

        protected string contentPath;   // コンテンツのファイル名

        /// <summary>
        /// TransitionPlayer and StartPlayer pass null here because they never open a file.
        /// </summary>
        protected PlayerBase(string _fname)
        {
            contentPath = _fname;
        }

        // 静止時のフレーム表示
        public virtual void ShowFrame(PreviewViewModel _vm)
        {
        }

        // for Debugging
        public virtual void DebugMsg(PreviewViewModel _vm)
        {
        }
    }

    //======================================================
    /// <summary>
    /// 画像プレーヤー
    /// </summary>
    public class PicturePlayer : PlayerBase
    {
        /// <summary>
        /// Static, so changing it alters how long every still image stays on screen.
        /// </summary>
        public static int Duration { get; set; } = 5000;   // プレビューする長さ (ms)
        public static String DurationString
        {
            // Integer division drops the fraction: 5000 gives "5", 2500 gives "2".
            get { return (Duration / 1000).ToString(); }
        }

        /// <summary>
        /// Becomes true only once the queued load has finished on the dispatcher; a failed load
        /// leaves it false and sets IsError.
        /// </summary>
        public override bool IsLoaded // 未読込・読込中・読込済の3状態判定
        {
            get { return (loadedImage != null);}
        }

        public PicturePlayer(String fname) : base(fname)
        {
            // One cached delegate, so each Preload queues the same PreloadTask callback.
            preloadAction = () => PreloadTask();
        }

        private ImageBrush loadedImage;
        private int startTime;

        // 画像ロード(2段階)
        public override void Preload(int positionMs)
        {
            // A previous failure is cleared so a retry can succeed.
            IsError = false;
            Position = positionMs;
            // An already decoded brush is reused, so a repeated Preload only moves the position;
            // otherwise decoding is queued at Background priority on the UI dispatcher.
            if (loadedImage == null)
            {
                // 非同期に読込
                Application.Current.Dispatcher.BeginInvoke(preloadAction, System.Windows.Threading.DispatcherPriority.Background);
            }
        }
        private Action preloadAction;

        // 非同期読込タスク
        private void PreloadTask()
        {
            try
            {
                // OnLoad caching decodes the whole file during EndInit, so the using block can
                // close the stream afterwards, and Freeze makes the bitmap usable across threads.
                BitmapImage image = new BitmapImage();
                using (FileStream fs = File.OpenRead(contentPath))
                {
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = fs;
                    image.EndInit();
                    image.Freeze();
                }
                ImageBrush imageR = new ImageBrush(image);
                imageR.Stretch = Stretch.Uniform;
                // Assigned only once the brush is complete, which is what turns IsLoaded true.
                loadedImage = imageR;
            }
            catch
            {
                // Open or decode exceptions are swallowed; callers see them only through IsError,
                // which Start checks and StartPlayer uses to stop waiting.
                IsError = true;
                loadedImage = null;
            }
        }

        // 解放
        public override void Release()
        {
            // Dropping the brush makes IsLoaded false, so the next Preload decodes the file again.
            loadedImage = null;
        }

        // 再生開始
        public override void Start(PreviewViewModel _vm)
        {
            // After a failed load nothing is shown and IsEnd stays as it was.
            if (IsError)
            {
                return;
            }
            // Backdating the start keeps elapsed time continuous: at CurrentTime 12000 with
            // Position 1500, startTime is 10500, and Animate at 14000 gives Position 3500.
            startTime = _vm.CurrentTime - Position;
            IsEnd = false;
            _vm.CurImage = loadedImage;
            // Resetting the rate to 0 undoes the 1 left behind by a finished TransitionPlayer.
            _vm.TransitionRate = 0;
        }

        // 一時停止
        public override void Pause(PreviewViewModel _vm)
        {
            Position = _vm.CurrentTime - startTime;
        }

        // 描画中
        public override void Animate(PreviewViewModel _vm)
        {
            Position = _vm.CurrentTime - startTime;
            // Clamped so a late poll never reports more than the full display time.
            if (Position >= Duration)
            {
                Position = Duration;
                IsEnd = true;
            }
        }

        // 静止時のフレーム表示
        public override void ShowFrame(PreviewViewModel _vm)
        {
            _vm.CurImage = loadedImage;
            _vm.TransitionRate = 0;
        }

        /// <summary>
        /// Returns null while not loaded or after Release; TransitionPlayer uses the result as
        /// NextImage.
        /// </summary>
        public ImageBrush GetBrush(PreviewViewModel _vm)
        {
            // 最終フレーム
            return loadedImage;
        }
    }

    //======================================================
    /// <summary>
    /// 動画プレーヤー
    /// </summary>
    public class VideoPlayer : PlayerBase
    {
        private MediaPlayer player;
        private bool _isLoaded = false;
        /// <summary>
        /// Set by the MediaEnded handler; Animate turns it into IsEnd on the polling path.
        /// </summary>
        private bool _isInternalEnd = false;   // 内部進行停止中
        public override bool IsLoaded // 未読込・読込中・読込済の3状態判定
        {
            get {
                // Both checks are needed: Release nulls the player without clearing _isLoaded, and
                // a fresh Preload clears _isLoaded until MediaOpened fires.
                return (player != null && _isLoaded);
            }
        }

        public VideoPlayer(String fname) : base(fname)
        {
        }

        // 動画ロード
        public override void Preload(int positionMs)
        {
            Position = positionMs;
            // An existing player that has not failed only seeks; otherwise a new MediaPlayer is
            // created, which is also how a failed one is retried.
            if (player != null && !IsError)
            {
                // position変更
                if (positionMs > 0)
                {
                    player.Position = TimeSpan.FromMilliseconds(positionMs);
                }
                else
                {
                    player.Position = TimeSpan.Zero;
                }
                IsEnd = false;
                _isInternalEnd = false;
            }
            else
            {
                IsError = false;
                IsEnd = false;
                _isInternalEnd = false;
                _isLoaded = false;
                    
                try
                {
                    player = new MediaPlayer();
                    player.ScrubbingEnabled = true; // シークを軽くする
                    player.IsMuted = true;  // 初回はmuteを設定
                    player.MediaOpened += OnLoaded;
                    player.MediaEnded += OnPlayEnded;
                    player.MediaFailed += OnError;
                    // Opening completes later; the immediate Pause keeps the media from running
                    // before Start, and OnLoaded marks the player loaded.
                    player.Open(new Uri(contentPath));
                    player.Pause();
                    if (positionMs > 0)
                    {
                        // This seek can be issued before the media has opened, which is why
                        // OnLoaded applies Position again.
                        player.Position = TimeSpan.FromMilliseconds(positionMs);
                    }
                }
                catch
                {
                    // Only exceptions thrown during this call land here; failures reported later
                    // arrive through OnError.
                    IsError = true;
                    player = null;
                }
            }
        }

        // 解放
        public override void Release()
        {
            if (player != null)
            {
                // Handlers are detached before Close so the released player raises no more events
                // into this object.
                player.MediaOpened -= OnLoaded;
                player.MediaEnded -= OnPlayEnded;
                player.MediaFailed -= OnError;
                player.Close();
                player = null;
            }
        }

        /// <summary>
        /// 動画ロード完了を受けて設定する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, EventArgs e)
        {
            // 動画ロード完了を受けて再度position設定
            if (Position != player.Position.TotalMilliseconds)
            {
                // Uses Position as it stands at load time, so a Preload that changed it meanwhile
                // is honoured.
                player.Position = TimeSpan.FromMilliseconds(Position);
            }
            _isLoaded = true;
        }

        /// <summary>
        /// 再生終了を受けてPause
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPlayEnded(object sender, EventArgs e)
        {
            // 再生終了 (内部で進行を止める)
            _isInternalEnd = true;
            // Pausing rather than closing keeps the final frame in the player for ShowLastFrame.
            player.Pause();
        }
        /// <summary>
        /// MediaFailed handler; StartPlayer watches IsError and ends its wait once this fires.
        /// </summary>
        public void OnError(object sender, EventArgs e)
        {
            // 再生失敗
            IsError = true;
        }

        // 再生開始
        public override void Start(PreviewViewModel _vm)
        {
            // ShowFrame hands the player to the view model first, so frames appear as soon as Play
            // starts.
            ShowFrame(_vm);
            player.Volume = _vm.Volume;
            player.IsMuted = false;
            IsEnd = false;
            _isInternalEnd = false;
            player.Play();  // 動画のプロパティProgressiveDownload = falseにして、Start -> Pause -> Start ができるようにしている
        }

        // 一時停止
        public override void Pause(PreviewViewModel _vm)
        {
            player.IsMuted = true;  // Audio Bufferによる遅延防止
            player.Pause();
        }

        /// <summary>
        /// 動画再生フレーム送り
        /// </summary>
        public override void Animate(PreviewViewModel _vm)
        {
            // Position follows the player's own clock rather than CurrentTime, so media stalls
            // show up in it.
            Position = (int)player.Position.TotalMilliseconds;
            if (_isInternalEnd)
            {
                IsEnd = true;    // 止まっていたら終端
                // Copies the final frame to a still image so it stays visible after playback
                // stops.
                ShowLastFrame(_vm);
            }
        }

        public void ShowLastFrame(PreviewViewModel _vm)
        {
            //=== 俺定番の縦長矩形表示
            DrawingBrush db = new DrawingBrush(new VideoDrawing
            {
                Player = player,
                Rect = new Rect(0, 0, player.NaturalVideoWidth, player.NaturalVideoHeight),
            });
            db.Stretch = Stretch.Uniform;
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen()) {
                Rect rect = new Rect(0, 0, player.NaturalVideoWidth, player.NaturalVideoHeight);
                // The black fill goes under the video because Render draws over whatever the
                // reused bitmap already holds.
                dc.DrawRectangle(Brushes.Black, null, rect); // 黒で塗りつぶす
                dc.DrawRectangle(db, null, rect);
            }

            RenderTargetBitmap rtb = _vm.VideoImageForRendering;
            // The view model's shared bitmap is reused unless the video is larger in either
            // dimension; a 1920x1080 video with a 1280x720 bitmap gets a new 1920x1080 one.
            if (player.NaturalVideoWidth > rtb.PixelWidth || player.NaturalVideoHeight > rtb.PixelHeight)
            {
                rtb = new RenderTargetBitmap(player.NaturalVideoWidth, player.NaturalVideoHeight, 96, 96, PixelFormats.Pbgra32);
            }
            rtb.Render(drawingVisual);
            // Cropping to the video size drops the unused area when the shared bitmap is larger
            // than the video.
            CroppedBitmap cb = new CroppedBitmap(rtb, new Int32Rect(0, 0, player.NaturalVideoWidth, player.NaturalVideoHeight));
            ImageBrush image = new ImageBrush(cb);
            image.Stretch = Stretch.Uniform;
            _vm.CurImage = image;
        }

        // 静止時のフレーム表示
        public override void ShowFrame(PreviewViewModel _vm)
        {
            // Shows the live player, sized to the video's natural dimensions.
            _vm.CurVideo = player;
            _vm.VideoRect = new Rect(0, 0, player.NaturalVideoWidth, player.NaturalVideoHeight);
        }
    }
    //============================================
    /// <summary>
    /// シーングラフの切替（画像遷移）
    /// </summary>
    public class TransitionPlayer : PlayerBase
    {
        /// <summary>
        /// Fixed crossfade length in milliseconds.
        /// </summary>
        public const int Duration = 1000;   // 描画時間

        private PicturePlayer nextPlayer; // 遷移先
        private int startTime;

        public override bool IsLoaded // 判定不要
        {
            get { return true; }
        }

        /// <summary>
        /// A transition has no file of its own; its target image comes from the given
        /// PicturePlayer.
        /// </summary>
        public TransitionPlayer(PicturePlayer next) : base(null)
        {
            nextPlayer = next;
        }

        // 読込(なし)
        public override void Preload(int positionMs)
        {
            Position = positionMs; // 再描画時の終了判断に使う
        }

        // 解放(なし)
        public override void Release()
        {
        }

         // 再生開始
        public override void Start(PreviewViewModel _vm)
        {
            if (Position == 0)
            {
                _vm.TransitionRate = 0; // これが無いとX5_のシーングラフが更新されない
            }
            // The target must already be loaded by its PicturePlayer, otherwise GetBrush yields
            // null.
            _vm.NextImage = nextPlayer.GetBrush(_vm);
            // Same backdating as PicturePlayer, so a paused transition resumes where it stopped.
            startTime = _vm.CurrentTime - Position;
            IsEnd = false;
        }

        // 一時停止
        public override void Pause(PreviewViewModel _vm)
        {
            Position = _vm.CurrentTime - startTime;
        }

        // 描画中
        public override void Animate(PreviewViewModel _vm)
        {
            Position = _vm.CurrentTime - startTime;
            if (Position < Duration)
            {
                // Integer steps before the final division: Position 475 gives 475*256/950 = 128,
                // rate 0.5; Position 950 gives 256, rate 1.0.
                _vm.TransitionRate = Position * 256 / 950 / 256d; // X5用の補正
            }
            else
            {
                IsEnd = true;
                _vm.TransitionRate = 1;
                // Position returns to 0 so the next Start counts as a fresh transition and resets
                // the rate.
                Position = 0;
            }
        }
    }
    //==========================================
    /// <summary>
    /// 次のコンテンツを開始する前のダミーウェイト（表示は前のコンテンツのまま）
    /// </summary>
    public class StartPlayer : PlayerBase
    {
        public override bool IsLoaded // 判定不要
        {
            get { return true; }
        }

        /// <summary>
        /// The target is only observed here, never started or released.
        /// </summary>
        private PlayerBase _target;
        private int _startTime;
        private int _vidSeekTimeout;

        public StartPlayer(PreviewViewModel _vm, PlayerBase target) : base(null)
        {
            _target = target;
            _startTime = _vm.CurrentTime;
        }

        // 読込(なし)
        public override void Preload(int positionMs)
        {
        }

        // 解放(なし)
        public override void Release()
        {
        }

        /// <summary>
        /// Start and Pause do nothing; the wait is driven entirely by Animate while the previous
        /// content stays on screen.
        /// </summary>
        public override void Start(PreviewViewModel _vm)
        {
        }

        public override void Pause(PreviewViewModel _vm)
        {
        }

        public override void Animate(PreviewViewModel _vm)
        {
            // A failed target ends the wait at once so the sequence is not blocked.
            if (_target.IsError)
            {
                IsEnd = true;
                return;
            }
            if (_target.IsLoaded)
            {
                if (_target is VideoPlayer)
                {
                    // ビデオの再生を１フレーム進めてから終了する。
                    int now = _vm.CurrentTime;
                    // 0 means the wait has not begun; the first loaded poll arms a 200 ms
                    // deadline, so at CurrentTime 3000 the wait ends on the first poll after 3200.
                    if (_vidSeekTimeout == 0)
                    {
                    _vidSeekTimeout = now + 200;
                    }
                    else if (_vidSeekTimeout < now)
                    {
                        IsEnd = true;
                    }
                }
                else
                {
                    IsEnd = true;
                }
            }
        }
    }
}
