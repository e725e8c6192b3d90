namespace ContentsManagementApp.Model
{
    /// <summary>
    /// 既存のプレイリストに関することにアクセスできる操作をまとめる
    /// </summary>
    public interface IQueryPlaylist
    {
        /// <summary>
        /// プレイリストFolderにプレイリストがひとつも存在しない時trueを返す
        /// </summary>
        /// <returns>trueかfalse</returns>
        bool IsEmpty();

        /// <summary>
        /// 引数と一致するプレイリストIDを持つプレイリスト名を返す
        /// </summary>
        /// <param name="playlistId">プレイリストのuid</param>
        /// <returns>uidに対応するプレイリスト名を返す</returns>
        string GetPlaylistName(int playlistId);

        /// <summary>
        /// このプロジェクト内に存在するすべてのプレイリスト名とID情報のペアを返す（プレイリスト名と一覧取得用）
        /// </summary>
        /// <returns>プレイリスト名とID情報の配列</returns>
        PlaylistNameAndID[] GetPlaylistNameList();
    }
}
