/*
 * Static helpers wrap System.IO for making folders, saving XML, deleting, moving, measuring sizes
 * and checking free space. The delete helpers clear file attributes before deleting so that
 * read-only files can be removed. SafeDeleteFiles and SafeDeleteFolder swallow every failure, and
 * SafeDeleteFile does so only when asked. MoveFile is built from CreateFolder and SafeDeleteFile.
 * Both free-space checks share GetFreeSpace, which reduces any path to the root of its drive.
 * CreateFolder lets exceptions through, while CreateDirectory turns the listed I/O errors into -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// ファイル・フォルダ操作の共通処理
    /// </summary>
    public static class FileSystemUtil
    {
        /// <summary>
        /// フォルダを作成する（既にあれば何もしない）
        /// </summary>
        public static void CreateFolder(string folder)
        {
            // Every missing parent folder is created too, and an existing folder is left as it is;
            // errors such as an invalid path go to the caller.
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// フォルダを作成する
        /// </summary>
        /// <returns>成功なら 0、失敗なら -1</returns>
        public static int CreateDirectory(string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);
                return 0;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                // ArgumentNullException derives from ArgumentException, so a null folder also
                // gives -1; exception types not listed still propagate.
                return -1;
            }
        }

        /// <summary>
        /// XML を保存する（フォルダがなければ作る）
        /// </summary>
        public static void SaveXml(string path, XElement root)
        {
            // The parent folder is made first because XDocument.Save does not create missing
            // folders.
            CreateFolder(Path.GetDirectoryName(path));
            // Any existing file at path is overwritten; the declaration has no standalone
            // attribute.
            new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(path);
        }

        /// <summary>
        /// ファイルがあれば削除する
        /// </summary>
        /// <param name="throwOnError">削除に失敗したとき例外を投げるなら true</param>
        public static void SafeDeleteFile(string path, bool throwOnError)
        {
            // When throwOnError is false, any exception from the attribute change or the delete is
            // swallowed, so the call can return with the file still present. When it is true, the
            // exception reaches the caller.
            try
            {
                if (File.Exists(path))
                {
                    // Clearing attributes first lets a read-only file be deleted; File.Delete
                    // throws UnauthorizedAccessException on one.
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
            }
            catch (Exception) when (!throwOnError)
            {
            }
        }

        /// <summary>
        /// フォルダ内でパターンに合うファイルを削除する（失敗は無視）
        /// </summary>
        public static void SafeDeleteFiles(string folder, string pattern)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            // Only the top folder is searched, so files in subfolders are kept. Each file is
            // deleted on its own, so one failure does not stop the rest.
            foreach (string file in Directory.GetFiles(folder, pattern))
            {
                SafeDeleteFile(file, false);
            }
        }

        /// <summary>
        /// フォルダを中身ごと削除する（例外を投げない）
        /// </summary>
        public static void SafeDeleteFolder(string folder)
        {
            try
            {
                if (Directory.Exists(folder))
                {
                    // Attributes are reset on files at every depth because a recursive
                    // Directory.Delete fails on a read-only file. Any failure, even after part of
                    // the tree is gone, is swallowed.
                    foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                    }
                    Directory.Delete(folder, true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// ファイルを移動する（移動先フォルダがなければ作り、overwrite ならあるファイルは置き換える）
        /// </summary>
        public static void MoveFile(string srcPath, string dstPath, bool overwrite)
        {
            CreateFolder(Path.GetDirectoryName(dstPath));
            if (overwrite)
            {
                // throwOnError is true, so a destination that cannot be removed stops the move
                // with that exception. Without overwrite, an existing destination makes File.Move
                // throw IOException.
                SafeDeleteFile(dstPath, true);
            }
            File.Move(srcPath, dstPath);
        }

        /// <summary>
        /// ファイルサイズ（ファイルがなければ 0）
        /// </summary>
        public static long GetFileLength(string path)
        {
            var info = new FileInfo(path);
            // FileInfo can be built for a missing file, but its Length would throw
            // FileNotFoundException, hence the Exists check.
            return info.Exists ? info.Length : 0;
        }

        /// <summary>
        /// フォルダ以下の全ファイルの合計サイズ
        /// </summary>
        public static long GetDirectorySize(DirectoryInfo dir)
        {
            // Files in all subfolders are counted, and an empty tree sums to 0.
            return dir.GetFiles("*", SearchOption.AllDirectories).Sum(x => x.Length);
        }

        /// <summary>
        /// 準備のできたリムーバブルドライブのルート一覧
        /// </summary>
        public static List<string> GetRemovableDriveList()
        {
            // A removable drive with no medium reports IsReady false and is left out.
            return DriveInfo.GetDrives()
                .Where(x => x.DriveType == DriveType.Removable && x.IsReady)
                .Select(x => x.RootDirectory.FullName)
                .ToList();
        }

        /// <summary>
        /// 書き込んだ後も最低限の空き容量が残るかを調べる
        /// </summary>
        /// <param name="path">書き込み先（ドライブ内のパス）</param>
        /// <param name="requiredSize">書き込むサイズ</param>
        /// <param name="minimumFreeSize">残すべき空き容量</param>
        public static bool CheckFreeSpaceOfMinimum(string path, long requiredSize, long minimumFreeSize)
        {
            // Example: 10 GB free, 3 GB to write and 5 GB minimum gives 7 >= 5, so true; writing 6
            // GB gives 4 >= 5, so false.
            return GetFreeSpace(path) - requiredSize >= minimumFreeSize;
        }

        /// <summary>
        /// 出力先のドライブに新しいプロジェクトが入るかを調べる（上書きされる既存プロジェクトの分は空くものとする）
        /// </summary>
        public static bool CheckFreeSpaceOfOutput(string drive, long oldProjectSize, long newProjectSize)
        {
            // Example: 1 GB free, an old project of 2 GB and a new one of 2.5 GB give 1 + 2 = 3 >=
            // 2.5, so true. No extra margin is kept here.
            return GetFreeSpace(drive) + oldProjectSize >= newProjectSize;
        }

        private static long GetFreeSpace(string path)
        {
            // GetFullPath resolves a relative path against the current folder, and GetPathRoot
            // cuts it down to the drive root (a path under D:\ gives D:\), which is the form
            // DriveInfo takes.
            return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace;
        }
    }
}
