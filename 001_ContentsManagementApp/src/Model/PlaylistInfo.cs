/*
 * Holds one playlist's settings and its ordered list of media IDs, and extends Prism's
 * BindableBase so that No, PlaylistName and RemoconNo notify bound views when they change. The
 * default constructor fills editor defaults. The copy constructor runs those defaults first and
 * then CopyFrom, which clones the ID list and filter so the copy can be edited on its own.
 * UpdateTotalTime recomputes the total play time from the registered media list.
 */
using System.Collections.Generic;
using ContentsManagementApp.ViewModel;

using App = ContentsManagementApp.App;
using Prism.Mvvm;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// プレイリスト情報クラス
    /// </summary>
    public class PlaylistInfo : BindableBase
    {
        /// <summary>
        /// 存在しないメディアIDが使用された場合の例外
        /// </summary>
        public class IllegalMediaIdUsed : System.Exception
        {
            /// <summary>
            /// The message embeds both the playlist ID and the missing media ID.
            /// </summary>
            public IllegalMediaIdUsed(int _playlistID, int _mediaId) : base(string.Format("存在しないMediaIdの使用(PlaylistId:{0}, MediaId:{1})", _playlistID, _mediaId)) { }
        }

        #region メンバ変数
        /// <summary>
        /// The backing fields let SetProperty compare old and new values and raise PropertyChanged
        /// only when the value really changes.
        /// </summary>
        private int no;
        /// <summary>
        /// プレイリストの表示順No
        /// </summary>
        public int No
        {
            get { return no; }
            set { SetProperty(ref no, value); }
        }
        
        private string playlistName;
        /// <summary>
        /// プレイリストの名前
        /// </summary>
        public string PlaylistName
        {
            get { return playlistName; }
            set { SetProperty(ref playlistName, value); }
        }
        
        /// <summary>
        /// -1 is the unassigned value set by the default constructor.
        /// </summary>
        private int remoconNo;
        /// <summary>
        /// プレイリストのリモコン割り当て番号
        /// -1の場合は未割り当て
        /// </summary>
        public int RemoconNo
        {
            get { return remoconNo; }
            set { SetProperty(ref remoconNo, value); }
        }
        
        /// <summary>
        /// プレイリストごとに割り当てられた内部ID。
        /// 順必ずしも連続した番号ではない。
        /// </summary>
        public int PlaylistID { get; set; }
        
        /// <summary>
        /// プレイリストの再生にかかると思われる所要時間
        /// </summary>
        public int TotalTime { get; private set; }
        
        /// <summary>
        /// プレイリストを編集する際に表示するサムネイルのファイルパス
        /// プロジェクトディレクトリからの相対パス。
        /// </summary>
        public string ThumbnailPath { get; set; }

        /// <summary>
        /// プレイリストに登録したメディアのIDリスト
        /// </summary>
        public List<int> MediaIdList { get; set; }
        /// <summary>
        /// スライドショーのインターバル
        /// </summary>
        public int Interval { get; set; }
        /// <summary>
        /// スライドショーの効果
        /// </summary>
        public int Effect { get; set; }
        
        /// <summary>
        /// リピート設定
        /// </summary>
        public bool IsLoop { get; set; }

        /// <summary>
        /// 区間エフェクト「アリ」を有効にする
        /// </summary>
        public bool IsDoFilter { get; set; }

        /// <summary>
        /// エフェクト情報
        /// </summary>
        public PlaylistFilter Filter { get; set; }

        #endregion

        /// <summary>
        /// デフォルトコンストラクター
        /// </summary>
        public PlaylistInfo()
        {
            // These are the values a new playlist starts with; PlaylistName comes from a localized
            // string resource.
            No = 0;
            PlaylistName = App.LoadString("PLAYLIST_DEFAULT_PLAYLIST_NAME");
            RemoconNo = -1;
            PlaylistID = 0;
            TotalTime = 0;
            ThumbnailPath = "";
            MediaIdList = new List<int>();
            // The slide interval is added once for each picture in UpdateTotalTime.
            Interval = 10;
            Effect = 1;
            IsLoop = true;
            IsDoFilter = true;
            // Each new playlist gets its own filter, so no two instances share one.
            Filter = new PlaylistFilter();
        }

        /// <summary>
        /// コピーコンストラクター
        /// </summary>
        /// <param name="_src">実体コピー元</param>
        public PlaylistInfo(PlaylistInfo _src) : this()
        {            
            // The defaults from this() are overwritten at once, but they still run, including the
            // resource lookup.
            CopyFrom(_src);
        }
       
        #region メソッド
        /// <summary>
        /// クラスの実体をコピーする
        /// </summary>
        /// <param name="_srcPlaylistInfo">コピー元</param>
        public void CopyFrom(PlaylistInfo _srcPlaylistInfo)
        {
            // Going through the setters raises change notifications for No, PlaylistName and
            // RemoconNo on the target.
            No = _srcPlaylistInfo.No;
            PlaylistName = _srcPlaylistInfo.PlaylistName;
            RemoconNo = _srcPlaylistInfo.RemoconNo;
            PlaylistID = _srcPlaylistInfo.PlaylistID;
            // TotalTime is copied, not recomputed, so it is only as current as the source.
            TotalTime = _srcPlaylistInfo.TotalTime;
            ThumbnailPath = _srcPlaylistInfo.ThumbnailPath;
            // A new list is made so edits to one playlist's IDs do not change the other's.
            MediaIdList = new List<int>(_srcPlaylistInfo.MediaIdList);
            Interval = _srcPlaylistInfo.Interval;
            Effect = _srcPlaylistInfo.Effect;
            IsLoop = _srcPlaylistInfo.IsLoop;
            IsDoFilter = _srcPlaylistInfo.IsDoFilter;
            // The filter is copied through PlaylistFilter's copy constructor, not shared by
            // reference.
            Filter = new PlaylistFilter(_srcPlaylistInfo.Filter);
        }

        /// <summary>
        /// 所要時間を更新する
        /// </summary>
        /// <param name="mediaList">登録されているメディアリスト情報</param>
        public void UpdateTotalTime(List<RegisteredMedia> mediaList)
        {
            // The sum starts again from zero each time, so it reflects only the current ID list.
            TotalTime = 0;
            // Duplicate IDs are counted once per occurrence; for example Interval 10 with two
            // pictures and one 35-second movie gives 10 + 10 + 35 = 55.
            foreach (int id in MediaIdList)
            {
                
                RegisteredMedia media = mediaList.Find( x => x.MediaID==id );
                if ( media == null )
                {
                    // Throwing here leaves TotalTime holding the partial sum built so far.
                    throw new IllegalMediaIdUsed(PlaylistID, id);
                }
                // Pictures add the slide interval; all other types, folders included, add their
                // stored PlayTime.
                if (media.MediaType == MediaInfo.Category.Picture)
                {
                    TotalTime += Interval;                                              //スライドショーのインターバル
                }
                else
                {
                    TotalTime += media.Info.PlayTime;
                }
            }
        }
        #endregion    
    }
}
