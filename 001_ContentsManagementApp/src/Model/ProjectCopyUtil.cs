/*
 * Copies a project from one root folder to another, reporting progress in permille through an
 * event. Before copying, it deletes destination files that are not in the list of files whose
 * content is already the same in both projects. If that pruning throws, it removes the whole
 * destination project folder instead. It then copies the scenario files first and the filter and
 * playlist material files after them, each group sorted by source path. A cancel flag is checked
 * between stages and inside the delete walk, so a cancelled run can leave the destination only
 * partly pruned or copied.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentsManagementApp.Model
{
    public class ProjectCopyUtil
    {
        FileCopyUtil copyUtil = new FileCopyUtil();

        /// <summary>
        /// Progress runs from 0 to 1000. The setter raises `ProgressChanged` only when the value
        /// actually changes.
        /// </summary>
        int _progressPermille;
        public int ProgressPermille {
            get {
                return _progressPermille;
            }
            set {
                if (_progressPermille != value) {
                    _progressPermille = value;
                    ProgressChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ProgressChanged;

        bool isCancel { get; set; }

        /// <summary>
        /// Call this before each run: once `CancelAsync` has set the cancel flag, nothing else
        /// clears it, and every later run would stop at its first check.
        /// </summary>
        public void Initialize()
        {
            this.isCancel = false;
            this.ProgressPermille = 0;
        }

        public void CancelAsync()
        {
            // Setting the flag stops the stages between steps, and forwarding the call stops a
            // copy that is already running.
            this.isCancel = true;
            copyUtil.CancelAsync();
        }

        public void OutputProject(string srcProjRootFolder, string dstProjRootFolder)
        {
            var sfcMgr = new AutoStartSfc(dstProjRootFolder);
            sfcMgr.RemoveXml(-1);

            var srcProjFolder = ProjectFolderManager.GetProjectorFolder(srcProjRootFolder);
            var dstProjFolder = ProjectFolderManager.GetProjectorFolder(dstProjRootFolder);
            // Files whose content is already the same in both projects are kept at the destination
            // so that they are not copied again.
            var listSame = PlaylistContentsData.GetSameContentFileList(srcProjFolder, dstProjFolder);
            if (this.isCancel)
            {
                return;
            }
            this.ProgressPermille = 20;

            // コンバート先にあるファイルのうちコピー予定リストに無いものは削除する。
            // （同じファイルはコピーしないので、最後のフォルダ削除で大元から消えちゃう）
            // ※目的のファイルも一部混ざってるっぽい
            if (!this.DeleteFilesWithoutFileList(dstProjFolder, listSame))
            {
                // If pruning throws, the destination project folder is removed, and the folders
                // are created again just below.
                FileSystemUtil.SafeDeleteFolder(dstProjFolder);
            }
            this.ProgressPermille = 40;

            // 先に出力先フォルダを作っておく
            ProjectFolderManager.CreateProjectFolders(dstProjFolder);
            if (this.isCancel)
            {
                return;
            }

            // コピーファイルリストはいろんなファイルの集合だよ
            var listFile = new List<CopyFileItem>();

            // シナリオ分だけ先に入れておくと
            ProjectXml.AddCopyFileItem(listFile, srcProjFolder, dstProjFolder);

            // とりあえずファイル検索はシナリオ情報だけだからソート入れとく
            listFile.Sort((CopyFileItem x, CopyFileItem y) => { return string.Compare(x.SrcPath, y.SrcPath); });

            // 次はいろんなところに紛れてる素材たちだよ。プレイリストはこの後だからここではなく！
            var listSubFile = new List<CopyFileItem>();

            // プレイリストのシェイプが参照しているフィルターの全体ファイルを集める
            FilterUserShapeData.AddCopyFileItem(listSubFile, srcProjFolder, dstProjFolder);

            // プレイリストのシェイプで参照してるスクリプト以外のコンテンツから集める
            PlaylistContentsData.AddCopyFileItem(listSubFile, srcProjFolder, dstProjFolder, false);

            // まず単体でソートしとく
            listSubFile.Sort((CopyFileItem x, CopyFileItem y) => { return string.Compare(x.SrcPath, y.SrcPath); });

            // ソートした状態でリストに付け足し
            listFile.AddRange(listSubFile);

            if (this.isCancel)
            {
                return;
            }

            this.ProgressPermille = 50;

            // 最後にコピー
            this.copyUtil.ProgressChanged += (_o, _e) => {
                // The copy fills the remaining 950 permille after the first 50; a copy progress of
                // 0.5 gives 0.5 × 950 + 50 = 525.
                this.ProgressPermille = (int)(this.copyUtil.Progress * 950.0) + 50;
            };
            this.copyUtil.Copy(listFile, true);

            if (this.isCancel)
            {
                return;
            }

            var autoMgr = new AutoStartSfc(srcProjRootFolder);
            // The auto-start data is copied only after the file copy was not cancelled.
            autoMgr.CopyXml(dstProjRootFolder, -1);
        }

        /// <summary>
        /// 指定したリスト以外の物は削除する（同一ファイルの存在は想定しない）
        /// リストのファイルと親フォルダが一致するフォルダに含まれるファイル以外は消す
        /// リストのファイルと親フォルダに含まれないフォルダに含まれるファイルは全て消す（ファイルとして残っていても、なんなら再帰的に削除）
        /// </summary>
        /// <returns>削除処理成功。キャンセルされてもtrue</returns>
        bool DeleteFilesWithoutFileList(string targetFolder, IReadOnlyCollection<string> listFile)
        {
            try
            {
                // A copy is taken because `DeleteFilesImpl` removes matched entries from the list
                // it is given.
                var listFileCopy = new List<string>(listFile);
                var listContainFolder = new List<string>();
                foreach (var path in listFileCopy)
                {
                    // The list of distinct parent folders decides which folders are pruned file by
                    // file and which are emptied completely.
                    var folderName = Path.GetDirectoryName(path);
                    if (!listContainFolder.Contains(folderName))
                    {
                        listContainFolder.Add(folderName);
                    }
                }
                // For list {`d:\p\a\x.png`}: in `d:\p\a`, `x.png` is kept and other files are
                // deleted; in `d:\p` and `d:\p\b`, every file is deleted.
                this.DeleteFilesImpl(targetFolder, listContainFolder, listFileCopy);
            }
            catch
            {
                return false;
            }

            // キャンセルしてもtrue
            return true;
        }

        /// <summary>
        /// 削除実体
        /// </summary>
        void DeleteFilesImpl(string targetFolder, List<string> listFolder, List<string> listFile)
        {
            // Paths are compared after `ToLower` with exact string equality, so list entries match
            // only if they are already in that lowercase form.
            var folder = targetFolder.ToLower();
            if (listFolder.Contains(folder))
            {
                // ファイル一覧にあるフォルダなら中のファイル削除
                foreach (var f in Directory.GetFiles(targetFolder))
                {
                    var file = f.ToLower();
                    // 一致するものがあったら削除リストから消す、一致するものなければ削除
                    if (listFile.RemoveAll(x => x == file) < 1)
                    {
                        File.Delete(f);
                    }
                    if (this.isCancel)
                    {
                        return;
                    }
                }
            }
            else
            {
                // 削除対象フォルダにあるファイルは削除する
                foreach (var f in Directory.GetFiles(targetFolder))
                {
                    File.Delete(f);
                    if (this.isCancel)
                    {
                        return;
                    }
                }
            }

            // Subfolders are walked in every case, but folders themselves are never deleted here,
            // only their files.
            foreach (var f in Directory.GetDirectories(targetFolder))
            {
                this.DeleteFilesImpl(f, listFolder, listFile);
                if (this.isCancel)
                {
                    return;
                }
            }
        }
    }
}
