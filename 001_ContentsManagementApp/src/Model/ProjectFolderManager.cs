/*
 * Manages one project's folders. Setting the root folder derives the projector folder and a
 * temporary projector folder beside it, and the instance methods then use those paths.
 * CreateLockedTempFolder makes the temporary folder hidden and rebuilds its subfolders through
 * CreateProjectFolders. It also keeps a lock file open there until DeleteTempFolder or the next
 * CreateLockedTempFolder call closes it. The static size methods add up the bytes in the projector
 * folder, an AutoStartSfc file and, for an existing project, the temporary folder. ProjRootFolder
 * must be set, through the property or the two-argument constructor, before the temporary-folder
 * methods are called.
 */
using System;
using System.IO;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// プロジェクトフォルダを管理するクラス
    /// </summary>
    public class ProjectFolderManager
    {
        /// <summary>
        /// プロジェクトのフォルダ名
        /// </summary>
        private const string FOLDER_NAME_MIVOLIX_PROJECTOR = "MIVOLIX_PROJECTOR";

        /// <summary>
        /// プロジェクト作成のためのテンポラリープロジェクトのフォルダ名
        /// </summary>
        private const string FOLDER_NAME_MIVOLIX_PROJECTOR_TEMP = ".MIVOLIX_PROJECTOR";

        /// <summary>
        /// ロック用のファイル名
        /// </summary>
        private const string FILE_NAME_MIVOLIX_PROJECTOR_LOCK = ".lock";

        /// <summary>
        /// プロジェクトのルートフォルダ
        /// </summary>
        private string _projRootFolder = null;

        /// <summary>
        /// ロック用のファイル
        /// </summary>
        private FileStream _lockedFile = null; 

        /// <summary>
        /// プロジェクトルートから「MIVOLIX_PROJECTOR」フォルダのフルパス文字列を取得する
        /// </summary>
        /// <param name="projRootFolder">プロジェクトルートフォルダのフルパス文字列</param>
        /// <returns>「MIVOLIX_PROJECTOR」フォルダのフルパス文字列が返ります。</returns>
        public static string GetProjectorFolder(string projRootFolder)
        {
            return Path.Combine(projRootFolder, ProjectFolderManager.FOLDER_NAME_MIVOLIX_PROJECTOR);
        }

        /// <summary>
        /// プロジェクトルートから一時フォルダのフルパス文字列を取得する
        /// </summary>
        /// <param name="projRootFolder">プロジェクトルートフォルダのフルパス文字列</param>
        /// <returns>一時フォルダのフルパス文字列が返ります。</returns>
        public static string GetTempProjectorFolder(string projRootFolder)
        {
            return Path.Combine(projRootFolder, ProjectFolderManager.FOLDER_NAME_MIVOLIX_PROJECTOR_TEMP);
        }

        /// <summary>
        /// プロジェクトのルートフォルダ
        /// ※値を設定するとプロジェクトフォルダと一時フォルダのパスが連動して各プロパティに反映される
        /// </summary>
        public string ProjRootFolder
        {
            get { return _projRootFolder; }
            set
            {
                this._projRootFolder = value;
                // Both derived paths are recomputed on every set, so they always follow the
                // current root and need no separate update.
                this.MivolixProjectorFolder = GetProjectorFolder(value);
                this.TempProjectorFolder = GetTempProjectorFolder(value);
            }
        }

        /// <summary>
        /// プロジェクトのフォルダ
        /// </summary>
        public string MivolixProjectorFolder
        {
            get;
            private set;
        }

        /// <summary>
        /// テンポラリープロジェクトのフォルダ
        /// </summary>
        public string TempProjectorFolder
        {
            get;
            private set;
        }

        /// <summary>
        /// プロジェクト名
        /// </summary>
        public string OriginalProjectName
        {
            get;
            private set;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProjectFolderManager()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="projectName">プロジェクト名</param>
        /// <param name="projRootFolder">プロジェクトルートフォルダのフルパス文字列</param>
        public ProjectFolderManager(string projectName, string projRootFolder)
        {
            // Setting ProjRootFolder last fills MivolixProjectorFolder and TempProjectorFolder
            // too. The parameterless constructor leaves all of them null.
            this.OriginalProjectName = projectName;
            this.ProjRootFolder = projRootFolder;
        }

        /// <summary>
        /// プロジェクトのディレクトリ構成を構築する
        /// </summary>
        /// <param name="projectorFolder">プロジェクトフォルダのフルパス文字列</param>
        public static void CreateProjectFolders(string projectorFolder)
        {
            // グループ情報ディレクトリ
            new GroupXml(projectorFolder).CreateFolder();

            // カレンダー情報ディレクトリ
            new CalendarListsXml(projectorFolder).CreateFolder();

            // プレイリストの情報ディレクトリ
            new PlaylistsXml(projectorFolder).CreateFolder();

            // フィルター情報ディレクトリ
            new FilterXml(projectorFolder).CreateFolder();

            // 写真・動画のコンテンツフォルダ
            PlaylistContentsData.CreateContentsFolder(projectorFolder);

            // ユーザー画像データのフォルダ
            FilterUserShapeData.CreateFolder(projectorFolder);

        }

        /// <summary>
        /// 編集用のテンポラリディレクトリをロック付きで作成する
        /// </summary>
        public void CreateLockedTempFolder()
        {
            // Any earlier lock is released first, so a repeat call starts with no open handle.
            if(_lockedFile != null) {
                _lockedFile.Close();
                _lockedFile = null;
            }
            // Recorded before CreateDirectory so that the failure path deletes the temporary
            // folder only when this call created it, leaving a pre-existing one in place.
            bool existTempFolder = Directory.Exists(TempProjectorFolder);
            try {
                // 編集用のテンポラリプロジェクトフォルダを作成して隠し属性付与
                DirectoryInfo dirInfo = Directory.CreateDirectory(TempProjectorFolder);
                // プロジェクトフォルダを開いている排他制御用のファイル
                string filePath = Path.Combine(TempProjectorFolder, FILE_NAME_MIVOLIX_PROJECTOR_LOCK);
                // FileShare.None keeps the lock file exclusive while this handle is open, so a
                // second opener fails with an IOException, which reaches the catch below and is
                // rethrown. Because the lock is taken before the subfolders are wiped, a folder
                // already locked by another holder is left untouched.
                _lockedFile = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                if((dirInfo.Attributes & FileAttributes.Hidden) == 0) {
                    dirInfo.Attributes |= FileAttributes.Hidden;
                }
                // Only subfolders are deleted; files directly in the temporary folder, including
                // the lock file, stay, and CreateProjectFolders then rebuilds the required
                // folders.
                foreach(DirectoryInfo d in dirInfo.GetDirectories()) {
                    d.Delete(true);
                }

                // 編集用テンポラリフォルダ内にファイル更新情報用の必須フォルダを作成する
                ProjectFolderManager.CreateProjectFolders(TempProjectorFolder);
            } catch(Exception) {
                // On any failure the lock is released and the exception rethrown unchanged, so the
                // caller sees the original error and no handle stays open.
                if(_lockedFile != null) {
                    _lockedFile.Close();
                    _lockedFile = null;
                }
                // テンポラリに製作時に作成したフォルダを削除する
                if(!existTempFolder) {
                    FileSystemUtil.SafeDeleteFolder(TempProjectorFolder);
                }
                throw;
            }
        }

        /// <summary>
        /// 一時編集ディレクトリを削除する
        /// </summary>
        public void DeleteTempFolder()
        {
            try {
                // The lock handle is closed before deleting, since the open, unshared lock file
                // inside would otherwise keep the delete from succeeding. Every error, including a
                // missing folder, is swallowed, so this method never throws.
                if(_lockedFile != null) {
                    _lockedFile.Close();
                    _lockedFile = null;
                }
                Directory.Delete(TempProjectorFolder, true);
            } catch {
            }
        }

        /// <summary>
        /// 既存プロジェクトに必要なサイズ取得
        /// </summary>
        /// <param name="projRootFolder">プロジェクトルートフォルダのフルパス文字列</param>
        /// <returns>必要な領域のサイズ（バイト）が返ります。</returns>
        public static long GetExistingProjectSize(string projRootFolder)
        {
            // 新規プロジェクトとしてのサイズ
            long projSize = GetNewProjectSize(projRootFolder);
            // 一時フォルダのサイズ
            long tempSize = 0;
            // The temporary folder counts only if it exists; a missing one adds 0. For example, a
            // 500-byte projector folder, a 20-byte AutoStartSfc file and a 100-byte temporary
            // folder give 620.
            DirectoryInfo tempInfo = new DirectoryInfo(GetTempProjectorFolder(projRootFolder));
            if(tempInfo.Exists) {
                tempSize = FileSystemUtil.GetDirectorySize(tempInfo);
            }
            return projSize + tempSize;
        }
        
        /// <summary>
        /// 新規プロジェクトに必要なサイズを取得
        /// </summary>
        /// <param name="projRootFolder">プロジェクトルートフォルダのフルパス文字列</param>
        /// <returns>必要な領域のサイズ（バイト）が返ります。</returns>
        public static long GetNewProjectSize(string projRootFolder)
        {
            // Wi-fi接続設定ファイルのサイズ
            long tempSize = 0;
            // プロジェクトフォルダのサイズ
            long projSize = 0;
            // A missing projector folder or AutoStartSfc file counts as 0, so a root with neither
            // returns 0.
            DirectoryInfo projectorInfo = new DirectoryInfo(GetProjectorFolder(projRootFolder));
            if(projectorInfo.Exists) {
                projSize = FileSystemUtil.GetDirectorySize(projectorInfo);
            }

            // Wi-fi接続設定ファイルのコピーのためのサイズ
            AutoStartSfc autoStartSfc = new AutoStartSfc(projRootFolder);
            // The file measured is the path AutoStartSfc gives for -1, and its length is added to
            // the folder size.
            FileInfo fileInfo = new FileInfo(autoStartSfc.GetFullPathName(-1));
            if(fileInfo.Exists) {
                tempSize = fileInfo.Length;
            }
            
            return projSize + tempSize;
        }
    }
}
