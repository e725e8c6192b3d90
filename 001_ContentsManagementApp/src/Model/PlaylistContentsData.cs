/*
 * Works out where projector photos, videos and their thumbnails live under a projector folder, and
 * which of those files to copy between two such folders. Relative paths are built with forward
 * slashes under MEDIA/PICTURE or MEDIA/MOVIE, while full paths come from Path.Combine. Copy
 * planning reads the source media list through MedialistXml and appends CopyFileItem entries to a
 * list the caller owns. GetSameContentFileList compares the source and destination media lists by
 * media ID and reports the destination files that already match. The class is static and keeps no
 * state beyond its folder-name constants.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// プロジェクターの写真・動画ファイルを管理するクラス
    /// </summary>
    public static class PlaylistContentsData
    {
        /// <summary>
        /// 写真・動画のコンテンツ格納フォルダ名
        /// </summary>
        private const string FOLDER_NAME_MEDIA = "MEDIA";

        /// <summary>
        /// フォト格納フォルダ名
        /// </summary>
        private const string FOLDER_NAME_PICTURE = "PICTURE";

        /// <summary>
        /// 動画格納フォルダ名
        /// </summary>
        private const string FOLDER_NAME_MOVIE = "MOVIE";

        /// <summary>
        /// サムネイル格納フォルダ名
        /// </summary>
        private const string FOLDER_NAME_THUMBNAIL = "THUMBNAIL";

        /// <summary>
        /// Only the two THUMBNAIL leaf paths are passed to CreateFolder.
        /// </summary>
        public static void CreateContentsFolder(string projectorFolder)
        {
            //■MIVOLIX_PROJECTOR\MEDIA\PICTURE\THUMBNAIL
            //　MIVOLIX_PROJECTOR\MEDIA\MOVIE\THUMBNAIL
            string pictureFolder = Path.Combine(projectorFolder, FOLDER_NAME_MEDIA, FOLDER_NAME_PICTURE, FOLDER_NAME_THUMBNAIL);
            string movieFolder = Path.Combine(projectorFolder, FOLDER_NAME_MEDIA, FOLDER_NAME_MOVIE, FOLDER_NAME_THUMBNAIL);
            FileSystemUtil.CreateFolder(pictureFolder);
            FileSystemUtil.CreateFolder(movieFolder);
        }

        /// <summary>
        /// 動画コンテンツのフォルダ名を取得する
        /// </summary>
        /// <param name="projectorFolder">プロジェクトのルートフォルダ</param>
        /// <returns>動画コンテンツのフォルダ名が戻ります。</returns>
        public static string GetMovieContentsFolder(string projectorFolder)
        {
            // Returns a full path with platform separators, unlike the relative paths built below
            // with forward slashes; the folder is neither created nor checked.
            return Path.Combine(projectorFolder, FOLDER_NAME_MEDIA, FOLDER_NAME_MOVIE);
        }

        /// <summary>
        /// Appends copy jobs for every media entry in the source folder's media list. The list is
        /// only added to and never cleared, so entries from earlier calls stay. With overwrite
        /// false, a main or right-eye file already present at the destination is left out. Each
        /// item's size is read from the source file.
        /// </summary>
        public static void AddCopyFileItem(List<CopyFileItem> list, string srcProjectorFolder, string dstProjectorFolder, bool overwrite)
        {
            // コンテンツファイルのコピー情報を追加する
            MedialistXml srcData = new MedialistXml(srcProjectorFolder);
            foreach(MediaInfo media in srcData.Import()) {
                // Source and destination share the same relative path, so the copy keeps the
                // folder layout; for example, MEDIA/MOVIE/a.mp4 lands at that same relative spot
                // under the destination projector folder.
                string srcPath = Path.Combine(srcProjectorFolder, media.RelativeFilePath);
                string dstPath = Path.Combine(dstProjectorFolder, media.RelativeFilePath);
                if(overwrite || !File.Exists(dstPath)) {
                    list.Add(new CopyFileItem(srcPath, dstPath, FileSystemUtil.GetFileLength(srcPath)));
                }

                // 3D動画の右画像ファイル
                if(!string.IsNullOrEmpty(media.RelativeFilePath2)) {
                    // srcPath and dstPath are reused for the right-eye file, which gets the same
                    // overwrite check as the main file.
                    srcPath = Path.Combine(srcProjectorFolder, media.RelativeFilePath2);
                    dstPath = Path.Combine(dstProjectorFolder, media.RelativeFilePath2);
                    if(overwrite || !File.Exists(dstPath)) {
                        list.Add(new CopyFileItem(srcPath, dstPath, FileSystemUtil.GetFileLength(srcPath)));
                    }
                }

                // サムネイル ファイルは差分更新判定なく必ずコピー
                list.Add(new CopyFileItem(srcProjectorFolder, dstProjectorFolder, media.RelativeThumbnailPath));
            }
        }

        /// <summary>
        /// 同一ファイル(メディアID、相対パスが同一)の
        /// ファイル名一覧を取得する。
        /// </summary>
        /// <param name="srcProjectorFolder">コピー元Projectフォルダ</param>
        /// <param name="dstProjectorFolder">コピー先Projectフォルダ</param>
        /// <returns>同一ファイル一覧</returns>
        public static List<string> GetSameContentFileList(string srcProjectorFolder, string dstProjectorFolder)
        {
            // Collects paths only for media whose ID is in both lists and whose main relative path
            // matches ignoring case; each early return gives an empty list.
            List<string> sameFilePaths = new List<string>();

            // コピー元とコピー先の情報ファイルを読み込む
            MedialistXml xmlSrcData = new MedialistXml(srcProjectorFolder);
            // The source list is read outside the try block, so a failure there reaches the
            // caller, whereas a failing destination read below just means no matches.
            List<MediaInfo> listSrc = xmlSrcData.Import();
            MedialistXml xmlDstData = new MedialistXml(dstProjectorFolder);

            // コピー先のファイルが存在しない場合は同一ファイルは無し
            if(xmlDstData.IsFileExist(-1) == false) {
                return sameFilePaths;
            }

            // エラーが発生した場合は同一ファイルは無し
            List<MediaInfo> listDst = null;
            try {
                listDst = xmlDstData.Import();
            } catch(Exception) {
                return sameFilePaths;
            }

            // どちらかの情報ファイルに情報が書かれていない場合は同一ファイルは無しとする
            if(listSrc.Count == 0 || listDst.Count == 0) {
                return sameFilePaths;
            }

            // リストをメディアID順でソートして線形マージで比較を行う
            listSrc.Sort((x, y) => { return (x.MediaID - y.MediaID); });
            listDst.Sort((x, y) => { return (x.MediaID - y.MediaID); });

            // 同一ファイル(相対パスが同一)を抽出する
            int srcCount = listSrc.Count;
            int dstCount = listDst.Count;
            int srcIndex = 0;
            int dstIndex = 0;
            // Two-pointer merge over the lists in ascending ID order: the side with the smaller ID
            // moves on, and a match moves both. For example, source IDs 1, 3, 5 and destination
            // IDs 3, 4, 5 step as 1<3 (source on), 3=3 (compare, both on), 5>4 (destination on),
            // 5=5 (compare), so IDs 3 and 5 are checked.
            while(srcIndex < srcCount && dstIndex < dstCount) {
                int idDiff = listSrc[srcIndex].MediaID - listDst[dstIndex].MediaID;
                if(idDiff == 0) {
                    MediaInfo src = listSrc[srcIndex];
                    MediaInfo dst = listDst[dstIndex];
                    if(string.Compare(src.RelativeFilePath, dst.RelativeFilePath, true) == 0) {
                        string path = Path.Combine(dstProjectorFolder, dst.RelativeFilePath);
                        // The path is turned into lowercase with backslashes, so callers can
                        // compare it against paths built another way. For example,
                        // "C:\P\MIVOLIX_PROJECTOR\MEDIA/MOVIE/a.MP4" becomes
                        // "c:\p\mivolix_projector\media\movie\a.mp4".
                        sameFilePaths.Add(path.Replace('/', '\\').ToLower());

                        // 3D動画の右画像ファイル
                        if(src.RelativeFilePath2 != null && dst.RelativeFilePath2 != null &&
                            string.Compare(src.RelativeFilePath2, dst.RelativeFilePath2, true) == 0) {
                            // The right-eye path is added only when both sides have one, the two
                            // match ignoring case, and the main paths matched too.
                            path = Path.Combine(dstProjectorFolder, dst.RelativeFilePath2);
                            sameFilePaths.Add(path.Replace('/', '\\').ToLower());
                        }
                    }
                    srcIndex++;
                    dstIndex++;
                } else if(idDiff < 0) {
                    srcIndex++;
                } else {
                    dstIndex++;
                }
            }
            return sameFilePaths;
        }

        /// <summary>
        /// メディアの相対パスを生成する
        /// </summary>
        /// <param name="category">メディア種別</param>
        /// <param name="fileName">ファイル名</param>
        /// <returns>メディアの相対パスが戻ります。</returns>
        public static string CreateContentRelativePath(MediaInfo.Category category, string fileName)
        {
            // Every category other than Picture goes to the MOVIE folder.
            string categoryName = (category == MediaInfo.Category.Picture) ? FOLDER_NAME_PICTURE : FOLDER_NAME_MOVIE;
            // Uses forward slashes. For example, Picture and "a.jpg" give "MEDIA/PICTURE/a.jpg".
            return $"{FOLDER_NAME_MEDIA}/{categoryName}/{fileName}";
        }

        /// <summary>
        /// サムネイルの相対パスを生成する
        /// </summary>
        /// <param name="category">メディア種別</param>
        /// <param name="mediaId">メディアID</param>
        /// <returns>サムネイルの相対パスが戻ります。</returns>
        public static string CreateThubmailRelativePath(MediaInfo.Category category, int mediaId)
        {
            string categoryName = (category == MediaInfo.Category.Picture) ? FOLDER_NAME_PICTURE : FOLDER_NAME_MOVIE;
            // Non-Picture categories go to MOVIE, as in the path builder above; for example, a
            // non-Picture category with ID 12 gives MEDIA/MOVIE/THUMBNAIL/12.jpg.
            return $"{FOLDER_NAME_MEDIA}/{categoryName}/{FOLDER_NAME_THUMBNAIL}/{mediaId}.jpg";
        }
    }
}
