/*
 * Wraps picture, video, transition and start players as items placed on one playlist timeline,
 * each with its own start offset and length for the seek bar. The base class forwards preload,
 * start, pause, frame display, release and animation calls to the player that each subclass
 * creates in its constructor, so `_player` must be set before any of these members is used.
 * Positions are absolute playlist milliseconds built from `SeekOffset` plus the player's own
 * position. The indirect items hand another item's player to the player they create, so the two
 * items share that player.
 */
using ContentsManagementApp.ViewModel;
using System.Windows.Media.Imaging;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// プレビュープレイヤーベースクラス
    /// </summary>
    public abstract class PreviewItemBase
    {
        /// <summary>
        /// Length in the same units as `SeekDuration`, used as the fixed duration of every
        /// `TransitionItem`.
        /// </summary>
        protected const int TRANSITION_DURATION = 1000;

        /// <summary>
        /// プレイヤー(サブクラスでnewしますよ！)
        /// </summary>
        protected internal PlayerBase _player { get; set; }

        /// <summary>
        /// サブクラス用コンストラクタ
        /// </summary>
        /// <param name="thumb"></param>
        protected PreviewItemBase(BitmapSource thumb)
        {
            // The offset starts at 0; the code that builds the playlist is expected to set it to
            // the item's absolute start.
            this.SeekOffset = 0;
            this.Thumbnail = thumb;
        }

        /// <summary>
        /// 長さ。シークバーの長さになるので終了位置を示す実装がサブクラスに必要。
        /// </summary>
        public abstract int SeekDuration { get; }

        /// <summary>
        /// 描画開始位置。プレイリスト全体の中でプレイヤーが描画を担当する開始位置。
        /// </summary>
        public int SeekOffset { get; set; }

        /// <summary>
        /// 描画終了位置。プレイリスト全体の中でプレイヤーが描画を担当する終了位置。
        /// サブクラスは必要があれば独自実装してよい。
        /// </summary>
        public virtual int SeekEndTime => this.SeekOffset + SeekDuration;

        /// <summary>
        /// サムネイル。シークバーのマーカーダルマにサムネイル画像が考えられるので
        /// </summary>
        public BitmapSource Thumbnail { get; private set; }

        /// <summary>
        /// 描画現在位置。プレイリスト上の絶対値で示す。
        /// </summary>
        public virtual int SeekPosition
        {
            get
            {
                // An ended player reports the item's end, whatever position the player still
                // holds.
                if (this._player.IsEnd)
                {
                    return this.SeekEndTime;
                }

                var targetPos = this._player.Position;
                // The player position is clamped to the item's length before the offset is added:
                // offset 5000 and length 3000 give 6200 for position 1200, and 8000 for position
                // 4000.
                return (this.SeekOffset + ((targetPos < this.SeekDuration) ? targetPos : this.SeekDuration));
            }
        }

        /// <summary>
        /// エラー設定があるか？
        /// </summary>
        public bool IsError => this._player.IsError;

        /// <summary>
        /// 読込済みか？
        /// </summary>
        public bool IsLoaded => this._player.IsLoaded;

        /// <summary>
        /// プレビュー画像などの事前読込
        /// </summary>
        /// <param name="positionMs"></param>
        public void Preload(int positionMs)
        {
            this._player.Preload(positionMs);
        }

        /// <summary>
        /// プレビューもろもろの解放（サブクラス独自の処理用）
        /// </summary>
        public void Release()
        {
            this._player.Release();
        }

        /// <summary>
        /// 開始
        /// </summary>
        /// <param name="_vm"></param>
        public void Start(PreviewViewModel _vm)
        {
            this._player.Start(_vm);
        }

        /// <summary>
        /// 一時停止
        /// </summary>
        /// <param name="_vm"></param>
        public void Pause(PreviewViewModel _vm)
        {
            this._player.Pause(_vm);
        }

        /// <summary>
        /// 現在のタイムシークの状態でフレーム表示だけさせる
        /// </summary>
        /// <param name="_vm"></param>
        public void ShowFrame(PreviewViewModel _vm)
        {
            this._player.ShowFrame(_vm);
        }

        /// <summary>
        /// 中身はサブクラスのオーバーライドに任せてあるが、Endチェックは実装しているのだ！
        /// </summary>
        /// <returns>終わったらtrue、終わってないならfalse</returns>
        public bool Animate(PreviewViewModel _vm)
        {
            // Animating stops once the player has ended, and the return value tells the caller
            // whether to move on to the next item.
            if (!this._player.IsEnd)
            {
                this._player.Animate(_vm);
            }
            return this._player.IsEnd;
        }

        /// <summary>
        /// デバッグ用
        /// </summary>
        /// <param name="_vm"></param>
        public void DebugMsg(PreviewViewModel _vm)
        {
            // Unlike the other forwarders, this one does nothing when no player has been assigned.
            this._player?.DebugMsg(_vm);
        }
    }

    public class PictureItem : PreviewItemBase
    {
        public PictureItem(string fname, BitmapSource thumb) : base(thumb)
        {
            // Its length is the fixed `PicturePlayer.Duration`, so every picture takes the same
            // span on the seek bar.
            this._player = new PicturePlayer(fname);
        }

        public override int SeekDuration
        {
            get
            {
                return PicturePlayer.Duration;
            }
        }
    }

    public class VideoItem : PreviewItemBase
    {
        int _duration;

        public void ShowLastFrame(PreviewViewModel _vm)
        {
            // The cast holds because the constructor always creates a `VideoPlayer`, unless
            // `_player` is replaced later.
            var player = (VideoPlayer)_player;
            player.ShowLastFrame(_vm);
        }

        public VideoItem(string fname, int duration, BitmapSource thumb) : base(thumb)
        {
            // The duration is passed in by the caller rather than read from the file, and it
            // becomes the seek bar length.
            this._duration = duration;
            this._player = new VideoPlayer(fname);
        }

        public override int SeekDuration
        {
            get
            {
                return _duration;
            }
        }
    }

    /// <summary>
    /// 自分で再生せず、他の要素の再生を呼び出すインターフェイスを持ったプレイヤーだよん。
    /// </summary>
    public abstract class IndirectItem : PreviewItemBase
    {
        /// <summary>
        /// 呼び出し先のプレイヤー
        /// </summary>
        public PreviewItemBase TargetItem { get; private set; }

        /// <summary>
        /// Indirect items have no thumbnail of their own.
        /// </summary>
        public IndirectItem(PreviewItemBase target) : base(null)
        {
            this.TargetItem = target;
        }
    }

    public class TransitionItem : IndirectItem
    {
        public TransitionItem(PictureItem next) : base(next)
        {
            // The offset is copied once, so setting the target picture's `SeekOffset` after this
            // constructor does not move the transition.
            this.SeekOffset = next.SeekOffset;
            // The transition player drives the next picture's own player, so both items share one
            // player instance.
            this._player = new TransitionPlayer((next._player as PicturePlayer));
        }

        public override int SeekDuration
        {
            get
            {
                return PreviewItemBase.TRANSITION_DURATION;
            }
        }

        /// <summary>
        /// 全体の中でのEnd位置（Transitionではそんなの関係ない）
        /// </summary>
        public override int SeekEndTime => this.SeekOffset;

        /// <summary>
        /// 全体の中でのPosition位置（Transitionではそんなの関係ない）
        /// </summary>
        public override int SeekPosition => this.SeekOffset;
    }

    public class StartItem : IndirectItem
    {
        public StartItem(PreviewViewModel _vm, PreviewItemBase target) : base(target)
        {
            // It reuses the target's player, and with a length of 0 it adds no span to the
            // timeline.
            this._player = new StartPlayer(_vm, target._player);
        }

        public override int SeekDuration
        {
            get
            {
                return 0;
            }
        }
    }
}
