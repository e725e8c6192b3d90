/*
 * Holds one registered media item (picture, movie or folder): its ID, type, paths relative to a
 * project folder, original upload name and play time. Besides the main file, an item may have a
 * thumbnail and an optional second file produced by conversion. MoveFile and DeleteFile apply the
 * same operation to all of these paths. RenameContentFilename moves the file from an old relative
 * path to the current RelativeFilePath, so callers update that property before calling it.
 */
using System;
using System.IO;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// メディア情報クラス
    /// </summary>
    public class MediaInfo
    {
        #region Category
        
        /// <summary>
        /// メディアの分類
        /// </summary>
        public enum Category
        {
            /// <summary>
            /// Enum names double as the type strings: ConvertCategory parses them
            /// case-insensitively (for example "movie" gives Movie, an unmatched string throws),
            /// and PjMediaInfo sends ToString() of this value.
            /// </summary>
            Picture,
            Movie,
            Folder
        }

        #endregion

        #region メンバ変数

        /// <summary>
        /// 登録されているメディアを識別するID
        /// </summary>
        public int MediaID { get; private set; }

        /// <summary>
        /// メディアの分類
        /// </summary>
        public Category MediaType { get; private set; }
        
        /// <summary>
        /// メディアが保存されているプロジェクトディレクトリからの相対パス
        /// </summary>
        public string RelativeFilePath { get; set; }

    
        /// <summary>
        /// 変換後または変更後のメディアが保存されているプロジェクトディレクトリからの相対パス
        /// </summary>
        public string RelativeFilePath2 { get; private set; }

        /// <summary>
        /// サムネイルのファイルパス
        /// プロジェクトディレクトリからの相対パス。
        /// </summary>
        public string RelativeThumbnailPath { get; private set; }

        /// <summary>
        /// アップロードしたファイルの元のアップロード時のファイル名
        /// </summary>
        public string OrgFileName { get; private set; }
        
        /// <summary>
        /// Movieの場合の単位秒あたりの再生時間
        /// </summary>
        public int PlayTime { get; private set; }
        #endregion

        #region メソッド
        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="mediaType">メディアの分類</param>
        /// <param name="mediaId">登録メディアを識別するID</param>
        /// <param name="relativeFilePath">元ファイルのファイルパス</param>
        /// <param name="rerativeThumbnailPath">サムネイルのファイルパス</param>
        /// <param name="playTime">単位秒あたりの再生時間(Movieの場合のみ)</param>
        /// <param name="orgFileName">元ファイルのファイル名</param>
        /// <param name="relativeFilePath2">変換後または変更後のメディアのファイルパス</param>
        public MediaInfo(Category mediaType, int mediaId, string relativeFilePath, string rerativeThumbnailPath, int playTime, string orgFileName, string relativeFilePath2)
        {
            // Only RelativeFilePath keeps a public setter; the other values are fixed once the
            // constructor runs.
            MediaType = mediaType;
            MediaID = mediaId;
            RelativeFilePath = relativeFilePath;
            RelativeFilePath2 = relativeFilePath2;
            RelativeThumbnailPath = rerativeThumbnailPath;
            PlayTime = playTime;
            // A null, empty or whitespace-only original name falls back to the file name of the
            // relative path; for example "media/a.png" gives "a.png".
            if (String.IsNullOrWhiteSpace(orgFileName))
            {
                // Path.GetFileName throws if relativeFilePath contains invalid path characters.
                OrgFileName = Path.GetFileName(relativeFilePath);
            }
            else
            {
                OrgFileName = orgFileName;
            }
        }

        /// <summary>
        /// 分類識別文字列を分類識別IDに変換
        /// </summary>
        /// <param name="value">識別文字列(image/movie/folder)</param>
        /// <returns>分類識別ID</returns>
        static public Category ConvertCategory(string value) => (Category)Enum.Parse(typeof(Category), value, true);

        /// <summary>
        /// プロジェクトフォルダ間でファイルを移動する
        /// </summary>
        /// <param name="srcProjectorFolder">移動元プロジェクトフォルダ</param>
        /// <param name="dstProjectorFolder">移動先プロジェクトフォルダ</param>
        public void MoveFile(string srcProjectorFolder, string dstProjectorFolder)
        {
            //元ファイル
            FileSystemUtil.MoveFile(
                Path.Combine(srcProjectorFolder, RelativeFilePath),
                Path.Combine(dstProjectorFolder, RelativeFilePath),
                true);
            //サムネイル
            FileSystemUtil.MoveFile(
                Path.Combine(srcProjectorFolder, RelativeThumbnailPath),
                Path.Combine(dstProjectorFolder, RelativeThumbnailPath),
                true);
            // The second file is optional, so it is moved only when its path is set; the main file
            // and thumbnail are always moved, and the final true argument is passed on every move.
            if (!string.IsNullOrEmpty(RelativeFilePath2))
            {
                //拡張子変換等を行った場合のファイル
                FileSystemUtil.MoveFile(
                    Path.Combine(srcProjectorFolder, RelativeFilePath2),
                    Path.Combine(dstProjectorFolder, RelativeFilePath2),
                    true);
            }
        }

        /// <summary>
        /// ファイル名リネーム
        /// 外部で改名されたファイル名やフォルダ名を保存
        /// </summary>
        /// <param name="projectorFolder"></param>
        /// <param name="orgRelativeFilePath"></param>
        public void RenameContentFilename(string projectorFolder,string orgRelativeFilePath)
        {
            // The move goes from orgRelativeFilePath to the current RelativeFilePath, so that
            // property must already hold the new name when this is called.
            FileSystemUtil.MoveFile(
                    Path.Combine(projectorFolder, orgRelativeFilePath),
                    Path.Combine(projectorFolder, RelativeFilePath),
                    true);
        }

        /// <summary>
        /// 登録情報からプロジェクトフォルダ上のファイルを削除する
        /// </summary>
        /// <param name="_projectorFolder">プロジェクトフォルダ</param>
        public void DeleteFile(string _projectorFolder)
        {
            //元ファイル
            FileSystemUtil.SafeDeleteFile(
                Path.Combine(_projectorFolder, RelativeFilePath), true);
            
            //サムネイル
            FileSystemUtil.SafeDeleteFile(
                Path.Combine(_projectorFolder, RelativeThumbnailPath), true);

            //拡張子変換等を行った場合のファイル
            if (!string.IsNullOrEmpty(RelativeFilePath2))
            {
                // Deletion follows the same rule as MoveFile: the main file and thumbnail always,
                // the converted file only when its path is non-empty.
                FileSystemUtil.SafeDeleteFile(
                Path.Combine(_projectorFolder, RelativeFilePath2), true);
            }
        }
        #endregion
    }
}
