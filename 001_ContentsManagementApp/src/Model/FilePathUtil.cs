/*
 * Static checks and one cleanup used when validating folder paths, project and playlist names, and
 * output file paths; each check returns true when the value is acceptable. Length limits count
 * UTF-16 characters, except CheckMaxLength, which counts bytes in a named encoding, and
 * CheckPlaylistNameLength, which counts half-width characters as 1 and all others as 2.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// パス・名前の検査（true なら OK）
    /// </summary>
    public static class FilePathUtil
    {
        // Windows のパス長の上限（フォルダは 248 文字未満、ファイルは 260 文字未満）
        private const int MAX_FOLDER_PATH = 248;
        private const int MAX_FILE_PATH = 260;

        // 半角換算の最大文字数
        private const int MAX_PLAYLIST_NAME = 64;

        // ファイル名に使えない文字
        private static readonly char[] invalidNameChars = "\\/:*?\"<>|".ToCharArray();

        /// <summary>
        /// 指定した文字コードでのバイト数が上限以下か
        /// </summary>
        public static bool CheckMaxLength(string value, string encodingName, int maxBytes)
        {
            // A null value counts as zero bytes; an unknown encoding name makes GetEncoding throw.
            return Encoding.GetEncoding(encodingName).GetByteCount(value ?? "") <= maxBytes;
        }

        /// <summary>
        /// フォルダパスの長さ
        /// </summary>
        public static bool CheckFilePathLength(string folder)
        {
            // Strictly fewer than 248 characters: 247 passes and 248 fails.
            return folder.Length < MAX_FOLDER_PATH;
        }

        /// <summary>
        /// パスに使えない文字が含まれていないか（ドライブの : は除く）
        /// </summary>
        public static bool CheckPathStringInvalidChars(string path)
        {
            // A ':' as the second character is taken as a drive prefix and skipped, so "C:\data"
            // passes while "C:\a:b" fails on its second colon.
            string rest = (path.Length >= 2 && path[1] == ':') ? path.Substring(2) : path;
            return rest.IndexOfAny(Path.GetInvalidPathChars()) < 0
                && rest.IndexOfAny(new[] { ':', '*', '?', '"', '<', '>', '|' }) < 0;
        }

        /// <summary>
        /// 変換出力ファイルのパスの長さ
        /// </summary>
        public static bool CheckConvertOutputFilePathLength(string filePath)
        {
            // Strictly fewer than 260 characters: 259 passes and 260 fails.
            return filePath.Length < MAX_FILE_PATH;
        }

        /// <summary>
        /// プレイリスト名が半角64文字以内か（全角は2文字と数える）
        /// </summary>
        public static bool CheckPlaylistNameLength(string name)
        {
            // Characters up to '~' and half-width katakana count 1 and everything else counts 2;
            // 32 full-width characters make 64 and pass, while 33 make 66 and fail.
            return name.Sum(c => (c <= '\u007e' || (c >= '\uff61' && c <= '\uff9f')) ? 1 : 2) <= MAX_PLAYLIST_NAME;
        }

        /// <summary>
        /// 名前に使えない文字が含まれていないか
        /// </summary>
        public static bool CheckNameStringInvalidChars(string name)
        {
            // Control characters such as tab or newline are rejected as well.
            return name.IndexOfAny(invalidNameChars) < 0 && !name.Any(char.IsControl);
        }

        /// <summary>
        /// 先頭と末尾のドットを取り除く（Windows はフォルダ名末尾のドットを保てない）
        /// </summary>
        public static string RenameStringDotCharsHeadAndTail(string name)
        {
            // Only leading and trailing dots are removed: "..a.b.." becomes "a.b" and "..."
            // becomes empty.
            return name.Trim('.');
        }
    }
}
