/*
 * Holds one source/destination pair for FileCopyUtil, with an optional size that weights copy
 * progress. The two-path constructors leave Length at 0. The folder form combines the same
 * relative path under both folders: "C:\src", "D:\dst" and "m\a.mp4" give "C:\src\m\a.mp4" and
 * "D:\dst\m\a.mp4".
 */
using System.IO;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// コピーするファイル１つ分の情報（作成時にファイルには触れない）
    /// </summary>
    public class CopyFileItem
    {
        /// <summary>
        /// コピー元のパス
        /// </summary>
        public string SrcPath { get; private set; }

        /// <summary>
        /// コピー先のパス
        /// </summary>
        public string DstPath { get; private set; }

        /// <summary>
        /// 進捗計算に使うファイルサイズ（不明なら 0）
        /// </summary>
        public long Length { get; private set; }

        public CopyFileItem(string srcPath, string dstPath) : this(srcPath, dstPath, 0)
        {
        }

        public CopyFileItem(string srcPath, string dstPath, long length)
        {
            SrcPath = srcPath;
            DstPath = dstPath;
            Length = length;
        }

        /// <summary>
        /// フォルダからの相対パスで指定する
        /// </summary>
        public CopyFileItem(string srcFolder, string dstFolder, string relativePath)
            : this(Path.Combine(srcFolder, relativePath), Path.Combine(dstFolder, relativePath))
        {
        }
    }
}
