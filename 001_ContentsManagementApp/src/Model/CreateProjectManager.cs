/*
 * Supplies the start folder and default name for a new project and validates the folder, the name
 * and the combined path. Each check returns false with a string resource key in idMessage, or true
 * with an empty key, so the caller can pass the key on to App's message boxes. The checks build on
 * FilePathUtil for characters, dots and length.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// プロジェクト作成時の保存先・プロジェクト名の決定と検査
    /// </summary>
    public static class CreateProjectManager
    {
        /// <summary>
        /// 前回プロジェクトを作成したフォルダ（なければドキュメントフォルダ）
        /// </summary>
        public static string LoadDefaultProjectFolderPath()
        {
            // The saved folder is used only while it still exists; otherwise the Documents folder
            // is returned.
            string folder = AppConfigDataManager.GetInstance().configData.newProjectFolder;
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                return folder;
            }
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        /// <summary>
        /// 既定のプロジェクト名：保存先に無ければ baseName、あれば baseName の後ろに次の番号を付ける
        /// </summary>
        public static string GetDefaultProjectName(string folder, string baseName)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return baseName;
            }
            // Matches entries named baseName followed only by digits, ignoring case; with baseName
            // "Project" and entries "Project", "project3" and "Project2a", the matches give 0 and
            // 3, so the result is "Project4".
            var pattern = new Regex("^" + Regex.Escape(baseName) + "([0-9]*)$", RegexOptions.IgnoreCase);
            var numbers = Directory.GetFileSystemEntries(folder)
                .Select(x => pattern.Match(Path.GetFileName(x)))
                .Where(m => m.Success)
                .Select(m => int.TryParse(m.Groups[1].Value, out int n) ? n : 0)
                .ToList();
            // With no match, baseName itself is still free and is returned unchanged.
            if (numbers.Count == 0)
            {
                return baseName;
            }
            // A lone baseName counts as 0 and alone yields baseName1; a digit run too long for int
            // also counts as 0.
            return baseName + (numbers.Max() + 1);
        }

        /// <summary>
        /// 既定のプロジェクト名（baseName か baseName＋番号）か
        /// </summary>
        public static bool IsDefaultProjectName(string name, string baseName)
        {
            // Unlike GetDefaultProjectName, this match is case-sensitive; null is treated as an
            // empty name.
            return Regex.IsMatch(name ?? "", "^" + Regex.Escape(baseName) + "[0-9]*$");
        }

        /// <summary>
        /// 保存先フォルダの検査
        /// </summary>
        public static bool SaveFolderPathCheck(string folder, out string idMessage)
        {
            // An empty value, bad characters and a missing folder all report the same
            // folder-not-found key.
            if (string.IsNullOrEmpty(folder) || !FilePathUtil.CheckPathStringInvalidChars(folder) || !Directory.Exists(folder))
            {
                idMessage = "COMMON_ERROR_MESSAGE_TARGET_FOLDER_NOT_FOUND";
                return false;
            }
            idMessage = "";
            return true;
        }

        /// <summary>
        /// プロジェクト名の検査
        /// </summary>
        public static bool ProjectNameCheck(string name, out string idMessage)
        {
            // Trimming dots changes the name only if it starts or ends with '.', so ".proj" and
            // "proj." are rejected while "my.proj" passes.
            if (string.IsNullOrWhiteSpace(name) || !FilePathUtil.CheckNameStringInvalidChars(name)
                || FilePathUtil.RenameStringDotCharsHeadAndTail(name) != name)
            {
                idMessage = "CREATE_PROJECT_ERROR_MESSAGE_BODY_NAME_INVALID";
                return false;
            }
            idMessage = "";
            return true;
        }

        /// <summary>
        /// 保存先とプロジェクト名から作るパスの検査（長さ、既存のフォルダ）
        /// </summary>
        public static bool ProjectPathCheck(string folder, string name, out string idMessage)
        {
            string path = Path.Combine(folder, name);
            // The combined path is held to the folder limit, so it must be shorter than 248
            // characters.
            if (!FilePathUtil.CheckFilePathLength(path))
            {
                idMessage = "CREATE_PROJECT_ERROR_MESSAGE_BODY_PATH_OVER_LENGTH";
                return false;
            }
            // An existing file with the project's name blocks creation, just as an existing folder
            // does.
            if (Directory.Exists(path) || File.Exists(path))
            {
                idMessage = "CREATE_PROJECT_ERROR_MESSAGE_BODY_PROJECT_EXISTS";
                return false;
            }
            idMessage = "";
            return true;
        }

        /// <summary>
        /// フォルダ選択ダイアログ（OK なら selectedPath を選んだフォルダにする）
        /// </summary>
        public static void FolderPathDialog(ref string selectedPath)
        {
            var dlg = new OpenFolderDialogService();
            // On cancel, selectedPath keeps the value passed in.
            if (dlg.ShowDialog(selectedPath))
            {
                selectedPath = dlg.SelectedFolder;
            }
        }
    }
}
