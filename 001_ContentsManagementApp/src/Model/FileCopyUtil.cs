/*
 * Copies a list of CopyFileItem entries through a shared 1 MiB buffer, reporting progress and
 * stopping when another thread calls CancelAsync. Progress is measured in the items' declared
 * Length values, not in bytes read. CopyFile scales each file's bytes onto its item's Length, and
 * skipped items add their whole Length, so the total reaches the sum of all Lengths. When every
 * Length is 0, progress counts items instead. ProgressChanged fires on the thread running Copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// ファイルリストのコピー（進捗通知、別スレッドからのキャンセル付き）
    /// </summary>
    public class FileCopyUtil
    {
        private const int BUFFER_SIZE = 1024 * 1024;

        /// <summary>
        /// Volatile, so the copying thread sees a flag that CancelAsync sets from another thread.
        /// </summary>
        private volatile bool isCancel;
        private long totalLength;
        private int copiedCount;
        private int totalCount;

        /// <summary>
        /// コピー済みのサイズ（各項目の Length で数える）
        /// </summary>
        public long CopiedLength { get; private set; }

        /// <summary>
        /// 進捗 0～1
        /// </summary>
        public double Progress
        {
            get
            {
                // Lengths 100 and 300 give 0.25 after the first file; three items of length 0 give
                // 1/3 after the first.
                if (totalLength > 0)
                {
                    return (double)CopiedLength / totalLength;
                }
                return totalCount > 0 ? (double)copiedCount / totalCount : 0.0;
            }
        }

        /// <summary>
        /// 進捗が変わったとき（大きなファイルのコピー中にも）
        /// </summary>
        public event EventHandler ProgressChanged;

        /// <summary>
        /// コピーを中断する（別スレッドから呼ばれる）
        /// </summary>
        public void CancelAsync()
        {
            isCancel = true;
        }

        /// <summary>
        /// リストのファイルをコピーする。コピー元がないものは飛ばす。キャンセルされたら例外なしで戻る
        /// </summary>
        /// <param name="overwrite">false ならコピー先にあるファイルは飛ばす</param>
        public void Copy(List<CopyFileItem> list, bool overwrite = true)
        {
            // The counters are reset at the start of each call.
            totalLength = list.Sum(x => x.Length);
            totalCount = list.Count;
            copiedCount = 0;
            CopiedLength = 0;
            var buffer = new byte[BUFFER_SIZE];

            foreach (CopyFileItem item in list)
            {
                if (isCancel)
                {
                    return;
                }
                // A missing source, or an existing destination when overwrite is false, is skipped
                // but still counted as done.
                if (File.Exists(item.SrcPath) && (overwrite || !File.Exists(item.DstPath)))
                {
                    // False means the copy was cancelled mid-file; the partly written destination
                    // stays as it is and no further events are raised.
                    if (!CopyFile(item, buffer))
                    {
                        return;
                    }
                }
                else
                {
                    CopiedLength += item.Length;
                }
                copiedCount++;
                ProgressChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool CopyFile(CopyFileItem item, byte[] buffer)
        {
            // Creates the destination folder tree if it is missing.
            Directory.CreateDirectory(Path.GetDirectoryName(item.DstPath));
            if (File.Exists(item.DstPath))
            {
                // Attributes are reset to Normal so that FileMode.Create can overwrite a read-only
                // destination.
                File.SetAttributes(item.DstPath, FileAttributes.Normal);
            }
            long start = CopiedLength;
            using (var src = new FileStream(item.SrcPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var dst = new FileStream(item.DstPath, FileMode.Create, FileAccess.Write))
            {
                long size = src.Length;
                long done = 0;
                int read;
                while ((read = src.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (isCancel)
                    {
                        return false;
                    }
                    dst.Write(buffer, 0, read);
                    done += read;
                    // The last chunk raises no event here, because Copy raises one after the file
                    // completes.
                    if (done < size)
                    {
                        // Bytes read are scaled onto the item's Length: a 4 MiB file with Length
                        // 1000 reports start+250 after the first 1 MiB chunk, while a Length of 0
                        // leaves CopiedLength at start.
                        CopiedLength = start + (long)((double)done / size * item.Length);
                        ProgressChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            // On success, CopiedLength lands exactly on start plus Length, removing the rounding
            // from the scaled steps.
            CopiedLength = start + item.Length;
            return true;
        }
    }
}
