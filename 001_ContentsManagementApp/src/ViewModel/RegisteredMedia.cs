/*
 * Follows one registered media item through its life: entries loaded from the project file,
 * entries built from temporary media (converted, or taken as is for divided movies), the move out
 * of the temp folder, copying to another projector folder, and deletion. Info holds the relative
 * paths, and GetProjectorFolder picks the base folder from InTempFolder, so every path helper
 * follows that flag. A pending rename is held in _orgRelativeFilePath. Until UpdateFilename runs,
 * the file on disk keeps that older name while Info already carries the new one, and the path,
 * copy and delete code reads the older name first. Sizes from a thumbnail loader or a finished
 * conversion feed the copy items.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

using ContentsManagementApp.Model;

namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// A registered media item has one content file, or two when an mp4 copy is kept next to the
    /// avi, plus a thumbnail. While InTempFolder is true these files live in TempProjectorFolder;
    /// MoveFileToMivolixProjectorFolder moves them to MivolixProjectorFolder.
    /// </summary>
    public class RegisteredMedia : MediaViewModel
    {
        #region プロパティ

        public MediaInfo Info { get; private set; }     // 情報.
        public int MediaID { get { return Info.MediaID; } }
        public int PlayTime { get { return Info.PlayTime; } }

        /// <summary>
        /// True once a thumbnail image has been set, for example by Update.
        /// </summary>
        public bool IsLoaded
        {
            get { return ThumbnailImage != null; }
        }

        public bool IsConverting { get; private set; }      // 変換中フラグ.
        public string OriginalContentPath { get; private set; } // 変換対象のファイル名が入る.
        public bool InTempFolder { get; private set; }  // 一時ファイルかフラグ.

        /// <summary>
        /// Primary file name; CompareTime reads it without a null check, so it must be set before
        /// that call.
        /// </summary>
        private TimebaseFilename _timeFilename1 { get; set; }   // 新規作成ファイル名のTimebase情報.
        /// <summary>
        /// Kept only when the source needed conversion; CheckSameContent compares it with a
        /// requested quality.
        /// </summary>
        private int ConvertQuality;     // 画質情報.
        private long ConvertedLength;   // 変換後のサイズ.

        /// <summary>
        /// Non-null only when a second file name exists: the mp4 copy made in MP4_AVI mode, or a
        /// parsed RelativeFilePath2 when loading.
        /// </summary>
        private TimebaseFilename _timeFilename2 { get; set; }   // 同一映像の2つ目の新規作成ファイル名のTimebase情報.
        private long FileLength2;       // 2つ目のファイルのサイズ.

        /// <summary>
        /// Size given for the primary file in every copy item built here. Example: FileLength 5000
        /// with ConvertedLength 0 gives 5000; after a conversion measured at 3000 it gives 3000.
        /// </summary>
        private long TransferLength     // 転送サイズ.
        {
            // 変換後サイズがある場合は、変換後のサイズを優先する.
            get { return (ConvertedLength > 0) ? ConvertedLength : FileLength; }
        }

        /// <summary>
        /// Name the primary file still has on disk while Info.RelativeFilePath already holds its
        /// new time-based name; null when no rename is pending.
        /// </summary>
        private string _orgRelativeFilePath;    // ユーザ変更後のファイル名.

        #endregion プロパティ


        #region メソッド

        /// <summary>
        /// Wraps an entry read from the project file with no temp, conversion or rename state;
        /// SetRegisterdMediaList then fills in the parsed file names.
        /// </summary>
        public RegisteredMedia(MediaInfo _info) : base(_info.MediaType, _info.OrgFileName)
        {
            Info = _info;
            IsConverting = false;
            OriginalContentPath = null;
            InTempFolder = false;
            _timeFilename1 = null;
            ConvertQuality = 0;
            ConvertedLength = 0;
            FileLength2 = 0;
            _timeFilename2 = null;
            _orgRelativeFilePath = null;
        }

        /// <summary>
        /// 更新日時を比較.
        /// </summary>
        public bool CompareTime(System.DateTime time, int usec)
        {
            // True when either the primary name or, if present, the second name matches the given
            // time and microseconds.
            bool bComp = _timeFilename1.Compare(time, usec);
            if ((_timeFilename2 != null) && _timeFilename2.Compare(time, usec))
            {
                bComp = true;
            }

            return bComp;
        }

        /// <summary>
        /// 登録済みのメディア一覧を設定.
        /// </summary>
        /// <param name="proj">プロジェクト情報.</param>
        /// <param name="xmlList">Projectファイルから読み込んだメディア一覧.</param>
        /// <remarks>UI非同期.</remarks>
        public static bool SetRegisterdMediaList(ProjectDataManager proj, List<MediaInfo> xmlList)
        {
            // Becomes true if any entry's relative path was rewritten, which tells the caller that
            // the project data changed.
            bool bRet = false;

            foreach (MediaInfo info in xmlList)
            {
                RegisteredMedia media = new RegisteredMedia(info);

                // 更新日時情報を設定.
                // 時刻情報なしのファイルの場合は変更を行う.
                media._timeFilename1 = TimebaseFilename.Parse(info.RelativeFilePath);
                // Parse gives null for a name without time information; such an entry gets a fresh
                // time-based name.
                if (media._timeFilename1 == null)
                {
                    try
                    {
                        // Saved before rewriting so the file can still be found, and later
                        // renamed, under the name it has on disk.
                        media._orgRelativeFilePath = info.RelativeFilePath;
                        media._timeFilename1 = TimebaseFilename.Create(proj.MediaList, System.DateTime.Now, Path.GetExtension(info.RelativeFilePath), null);
                        // Info is the same object as info, so media.Info also sees the new path.
                        info.RelativeFilePath = PlaylistContentsData.CreateContentRelativePath(info.MediaType, media._timeFilename1.FileName);

                        bRet = true;
                    }
                    catch (Exception)
                    {
                        // ファイル名を作成できない場合は、このメディアを登録しない.
                        continue;
                    }
                }
                // Only the primary name is regenerated; the second path is parsed as it stands and
                // may give null.
                media._timeFilename2 = TimebaseFilename.Parse(info.RelativeFilePath2);

                // Entries are added one at a time, so names created for later entries are made
                // while earlier entries are already in proj.MediaList.
                proj.MediaList.Add(media);
            }

            return bRet;
        }

        /// <summary>
        /// サムネイルローダーを作成.
        /// </summary>
        public ThumbnailLoader CreateLoader()
        {
            // Passes the on-disk name while a rename is pending, so the loader reads the file that
            // actually exists.
            return new ThumbnailLoader(MediaID, MediaType,
                _orgRelativeFilePath ?? Info.RelativeFilePath, Info.RelativeThumbnailPath, Info.RelativeFilePath2);
        }

        /// <summary>
        /// サムネイル画像とファイル情報を設定.
        /// </summary>
        public void Update(ThumbnailLoader loader)
        {
            // Copies the loader's file data. ViewImage must be non-null here because its pixel
            // size is read next.
            UpdateTime = loader.UpdateTime;
            FileLength = loader.FileLength;
            FileLength2 = loader.FileLength2;
            ThumbnailImage = loader.ThumbnailImage;
            ViewImage = loader.ViewImage;

            // ビュー画像のサイズを取得して保存しておく.
            System.Drawing.Size size = ThumbnailCreator.GetViewSize(ViewImage.PixelWidth, ViewImage.PixelHeight,
                ThumbnailCreator.THUMBNAIL_VIEW_WIDTH, ThumbnailCreator.THUMBNAIL_VIEW_HEIGHT);
            // Width and height returned by ThumbnailCreator.GetViewSize for the image's pixel size
            // and the thumbnail view bounds.
            ViewWidth = size.Width;
            ViewHeight = size.Height;
        }

        #region (1) 一時フォルダ内のファイルを登録済みファイルとしてロード

        /// <summary>
        /// サムネイル画像ファイルをロード.
        /// </summary>
        public void LoadThumbnailImage(ProjectDataManager proj)
        {
            ThumbnailLoader loader = CreateLoader();
            // Both file properties and the thumbnail are read from MivolixProjectorFolder,
            // whatever InTempFolder says.
            loader.LoadFileProperties(proj.MivolixProjectorFolder);
            loader.OpenThumbnailImage(proj.MivolixProjectorFolder);

            Update(loader);
        }

        #endregion (1) 一時フォルダ内のファイルを登録済みファイルとしてロード

        #region (2) 登録済みメディアの作成

        /// <summary>
        /// 一時ファイルから情報を作成.
        /// </summary>
        /// <param name="src">作成元の情報.</param>
        /// <remarks>UI非同期スレッドから呼び出し可.</remarks>
        public RegisteredMedia(ProjectDataManager proj, List<RegisteredMedia> mediaList, TemporaryMedia src, int convertQuality)
            : base(src)
        {
            // 更新日時情報を設定.
            string orgFileName = null;
            // Both names start unset. The format switch may fill one or both, and a primary name
            // left null falls through to the default below.
            _timeFilename1 = null;
            _timeFilename2 = null;
            // The project's movie format matters only for movies whose source has an mp4 extension
            // and can be converted to mp4; everything else takes the default below.
            switch(proj.MovieType.FormatID)
            {
                case AcceptableMovieFormat.MP4_AVI:
                    // 変換する動画が元ファイルがmp4で、mp4変換可能な場合, ２つのファイルを作成する.
                    if ((src.MediaType == MediaInfo.Category.Movie) &&
                        (ContentsFileFormatCheck.CheckMP4Extension(src.ContentPath) && src.CanConvertMP4))
                    {
                        // The avi is the primary file. The mp4 name is created with the avi's name
                        // passed in, as the second file of the same movie.
                        _timeFilename1 = TimebaseFilename.Create(mediaList, System.DateTime.Now, ".avi", null);
                        _timeFilename2 = TimebaseFilename.Create(mediaList, System.DateTime.Now, ".mp4", _timeFilename1);
                        orgFileName = Path.GetFileNameWithoutExtension(src.ContentPath) + ".mp4";
                    }
                    break;
                // Here the movie is kept as a single mp4, so there is no second file.
                case AcceptableMovieFormat.MP4_only:
                    if ((src.MediaType == MediaInfo.Category.Movie) &&
                        (ContentsFileFormatCheck.CheckMP4Extension(src.ContentPath) && src.CanConvertMP4))
                    {
                        _timeFilename1 = TimebaseFilename.Create(mediaList, System.DateTime.Now, ".mp4", null);
                        orgFileName = Path.GetFileNameWithoutExtension(src.ContentPath) + ".mp4";
                    }
                    break;
            }

            if (_timeFilename1 == null)
            {
                // Pictures are stored as jpg and all other media as avi. For example, photo.png
                // gets the FileName photo.jpg, and clip.mov gets clip.avi.
                string ext = src.MediaType == MediaInfo.Category.Picture ? ".jpg" : ".avi";
                _timeFilename1 = TimebaseFilename.Create(mediaList, System.DateTime.Now, ext, null);
                orgFileName = Path.GetFileNameWithoutExtension(src.ContentPath) + ext;
            }

            // データ情報作成.
            string relativePath = PlaylistContentsData.CreateContentRelativePath(src.MediaType, _timeFilename1.FileName);

            string relativePath2 = null;

            if (_timeFilename2 != null)
            {
                relativePath2 = PlaylistContentsData.CreateContentRelativePath(src.MediaType, _timeFilename2.FileName);
            }

            // サムネイル画像のパスを作成.
            string thumbnailPath = PlaylistContentsData.CreateThubmailRelativePath(src.MediaType, src.MediaID);
            // Info must exist and InTempFolder must be set before SaveThumbnailImage runs, because
            // the thumbnail path is built from both. With the flag set, the thumbnail is written
            // to TempProjectorFolder.
            Info = new MediaInfo(src.MediaType, src.MediaID, relativePath, thumbnailPath, src.PlayTime, orgFileName, relativePath2);

            // 初期化.
            InTempFolder = true;
            // Kept for AddCopyFileItemFromOriginalFileToTempProjectFolder and CheckSameContent,
            // which read from and compare with the user's source file.
            OriginalContentPath = src.ContentPath;
            FileName = orgFileName;
            // Conversion state comes from the source; UpdateConvertComplate clears it once the
            // converted files are measured.
            IsConverting = src.NeedConvert;
            // The quality is stored only for media that will be converted; CheckSameContent
            // compares it only when the new source needs conversion.
            ConvertQuality = src.NeedConvert ? convertQuality : 0;
            ConvertedLength = 0;
            FileLength2 = 0;
            _orgRelativeFilePath = null;

            // サムネイル画像の保存.
            SaveThumbnailImage(proj);
        }

        /// <summary>
        /// 一時ファイル情報を元に登録済みファイルとして作成.
        /// </summary>
        private RegisteredMedia(ProjectDataManager proj, List<RegisteredMedia> mediaList, TemporaryMedia src, string orgFileName)
            : base(src)
        {
            // Keeps the source's own extension, because this path takes the file as it is, without
            // conversion.
            string ext = Path.GetExtension(src.ContentPath);

            // 更新日時情報を新規に作成.
            _timeFilename1 = TimebaseFilename.Create(mediaList, System.DateTime.Now, ext, null);
            // A divided file is always stored as a single file.
            _timeFilename2 = null;

            // データ情報作成.
            string relativePath = PlaylistContentsData.CreateContentRelativePath(src.MediaType, _timeFilename1.FileName);

            // サムネイル画像のパスを作成.
            string thumbnailPath = PlaylistContentsData.CreateThubmailRelativePath(src.MediaType, src.MediaID);
            // No second path is stored, and the orgFileName given by the caller becomes the
            // display name.
            Info = new MediaInfo(src.MediaType, src.MediaID, relativePath, thumbnailPath, src.PlayTime, orgFileName, null);

            // 一時ファイルからコピーしたことをマーク.
            InTempFolder = true;
            OriginalContentPath = src.ContentPath;
            FileName = orgFileName;
            IsConverting = false;
            ConvertQuality = 0;
            ConvertedLength = 0;
            FileLength2 = 0;
            _orgRelativeFilePath = null;

            // サムネイル画像の保存.
            SaveThumbnailImage(proj);
        }

        /// <summary>
        /// 動画分割で作成されたファイルから登録済みファイルとして作成.
        /// </summary>
        public static RegisteredMedia CreateDividedMediaInfo(ProjectDataManager proj, List<RegisteredMedia> mediaList, int mediaId, string contentPath, string orgFileName)
        {
            // ファイルをメディアとして認識.
            UnregisteredMedia unknown = new UnregisteredMedia(contentPath, orgFileName);
            // A file that cannot produce a thumbnail is rejected with FileFormatException before
            // any name is created or any file is moved.
            if (!unknown.CreateThumbnailImage())
                throw new FileFormatException(new Uri(contentPath));

            // 一時ファイルデータを作成.
            TemporaryMedia temp = new TemporaryMedia(mediaId, unknown);

            // 登録済みファイルデータを作成.
            RegisteredMedia media = new RegisteredMedia(proj, mediaList, temp, orgFileName);

            // ファイルを一時ファイル名から登録済みファイル名に変更.
            File.Move(contentPath, media.GetFilePathName(proj));

            // The file now sits in TempProjectorFolder under the new name, because the constructor
            // set InTempFolder and left no rename pending.
            return media;
        }

        #endregion (2) 登録済みメディアの作成

        #region (3) 変換中ファイルのステータス取得

        /// <summary>
        /// ファイル変換完了.
        /// </summary>
        public void UpdateConvertComplate(ProjectDataManager _proj)
        {
            // Sizes are read from TempProjectorFolder, so this expects the media not yet to have
            // been moved out of it.
            IsConverting = false;

            // 変換後のサイズを取得.
            ConvertedLength = FileSystemUtil.GetFileLength(Path.Combine(_proj.TempProjectorFolder, Info.RelativeFilePath));
            // The second file's size is read only when a second path exists; it sizes that file's
            // copy item.
            if (!string.IsNullOrEmpty(Info.RelativeFilePath2))
            {
                FileLength2 = FileSystemUtil.GetFileLength(Path.Combine(_proj.TempProjectorFolder, Info.RelativeFilePath2));
            }
        }

        /// <summary>
        /// 入力ファイルと自身を同一ファイルかどうかを判定.
        /// </summary>
        public bool CheckSameContent(TemporaryMedia _src, int convertQuality)
        {
            // A different quality counts only when the new source needs conversion; otherwise the
            // stored quality is ignored.
            if (_src.NeedConvert && (ConvertQuality != convertQuality))
                return false;

            // Requires the same size, the same update time and the same source path, compared
            // ignoring case. For example, C:\A\x.mp4 and c:\a\X.MP4 match.
            return (FileLength == _src.FileLength
                && UpdateTime == _src.UpdateTime
                && string.Compare(OriginalContentPath, _src.ContentPath, true) == 0);
        }

        /// <summary>
        /// データが保存されているフォルダを取得.
        /// </summary>
        public string GetProjectorFolder(ProjectDataManager _proj)
        {
            // Every path helper below goes through this, so their results change when InTempFolder
            // is cleared.
            return InTempFolder ? _proj.TempProjectorFolder : _proj.MivolixProjectorFolder;
        }

        /// <summary>
        /// データのフルパスファイル名を取得.
        /// </summary>
        public string GetFilePathName(ProjectDataManager _proj)
        {
            // Uses the pending on-disk name if there is one, else the name in Info.
            return Path.Combine(GetProjectorFolder(_proj), _orgRelativeFilePath ?? Info.RelativeFilePath);
        }

        /// <summary>
        /// 画像表示データファイルのフルパスファイル名を取得.
        /// </summary>
        public string GetPreviewContentPathName(ProjectDataManager _proj)
        {
            // When a second file exists (the mp4 copy), previews use it; otherwise they use the
            // primary file.
            return string.IsNullOrEmpty(Info.RelativeFilePath2) ? GetFilePathName(_proj) : Path.Combine(GetProjectorFolder(_proj), Info.RelativeFilePath2);
        }

        /// <summary>
        /// サムネイルデータファイルのフルパスファイル名を取得.
        /// </summary>
        public string GetThumbnailPathName(ProjectDataManager _proj)
        {
            // The thumbnail is kept in the same base folder as the content.
            return Path.Combine(GetProjectorFolder(_proj), Info.RelativeThumbnailPath);
        }

        #endregion (3) 変換中ファイルのステータス取得

        #region サムネイル画像の保存

        /// <summary>
        /// サムネイル画像を保存.
        /// </summary>
        /// <param name="_proj">保存先のプロジェクト情報.</param>
        private void SaveThumbnailImage(ProjectDataManager _proj)
        {
            // Encodes ThumbnailImage as a JPEG and overwrites any file already at the path.
            string path = GetThumbnailPathName(_proj);
            try
            {
                System.Windows.Media.Imaging.JpegBitmapEncoder encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(ThumbnailImage));
                using (FileStream stream = new FileStream(path, FileMode.Create))
                    encoder.Save(stream);
            }
            catch
            {
                // On any failure the partial file is removed and the exception is passed on, so no
                // broken thumbnail is left behind.
                FileSystemUtil.SafeDeleteFile(path, true);
                throw;
            }
        }

        #endregion サムネイル画像の保存

        #region 一時ファイルの移動

        /// <summary>
        /// プロジェクト内からコピー元となるファイル情報を追加.
        /// </summary>
        public void AddCopyFileItemFromOriginalFileToTempProjectFolder(List<CopyFileItem> list, ProjectDataManager _proj)
        {
            // Copies only the primary file from the user's source path into the temp folder, sized
            // by TransferLength; the constructors have already written the thumbnail there.
            list.Add(new CopyFileItem(OriginalContentPath, Path.Combine(_proj.TempProjectorFolder, Info.RelativeFilePath), TransferLength));
        }

        /// <summary>
        /// ファイルを一時フォルダからEpsonPJ_projフォルダへ移動.
        /// </summary>
        /// <param name="_proj">プロジェクト情報.</param>
        /// <returns>移動したらtrue、一時ファイルでなければfalse.</returns>
        public bool MoveFileToMivolixProjectorFolder(ProjectDataManager _proj)
        {
            // Returns false and moves nothing when the files are already outside the temp folder.
            if (!InTempFolder)
                return false;

            // The flag is cleared only after MoveFile returns, so if MoveFile throws, the media is
            // still treated as being in the temp folder.
            Info.MoveFile(_proj.TempProjectorFolder, _proj.MivolixProjectorFolder);
            InTempFolder = false;

            return true;
        }

        /// <summary>
        /// 変更後のファイル名で MediaInfo をリネーム.
        /// </summary>
        public void UpdateFilename(ProjectDataManager _proj)
        {
            // The rename is done in MivolixProjectorFolder, so call this only after the files are
            // there.
            if (_orgRelativeFilePath != null)
            {
                // Renames the file from its old on-disk name to Info's name inside the
                // non-temporary projector folder.
                Info.RenameContentFilename(_proj.MivolixProjectorFolder, _orgRelativeFilePath);
                // Cleared so that later path helpers use Info.RelativeFilePath; a second call then
                // does nothing.
                _orgRelativeFilePath = null;
            }
        }

        #endregion 一時ファイルの移動

        #region データの転送

        /// <summary>
        /// Builds up to three copy items: the primary file, an optional second file, and the
        /// thumbnail.
        /// </summary>
        private void AddCopyFileItem(List<CopyFileItem> list, string _srcProjectorFolder, string _dstProjectorFolder)
        {
            // Reads the pending on-disk name if any but always writes under Info's name, so the
            // copy also completes the rename at the target.
            list.Add(new CopyFileItem(Path.Combine(_srcProjectorFolder, _orgRelativeFilePath ?? Info.RelativeFilePath), Path.Combine(_dstProjectorFolder, Info.RelativeFilePath), TransferLength));
            // The second file is sized by FileLength2, which stays 0 until a loader or a finished
            // conversion sets it.
            if (!string.IsNullOrEmpty(Info.RelativeFilePath2))
            {
                list.Add(new CopyFileItem(Path.Combine(_srcProjectorFolder, Info.RelativeFilePath2), Path.Combine(_dstProjectorFolder, Info.RelativeFilePath2), FileLength2));
            }
            // The thumbnail item is created without a size.
            list.Add(new CopyFileItem(Path.Combine(_srcProjectorFolder, Info.RelativeThumbnailPath), Path.Combine(_dstProjectorFolder, Info.RelativeThumbnailPath)));
        }

        /// <summary>
        /// 転送元となるデータフォルダ内から対象ファイル情報を追加.
        /// </summary>
        /// <param name="list">追加先の情報.</param>
        /// <param name="srcProject">転送元のプロジェクト情報.</param>
        public void AddCopyFileItemToTargetProjectorFolder(List<CopyFileItem> list, ProjectDataManager srcProject, string dstProjectorFolder)
        {
            // The source folder is chosen by InTempFolder; the caller gives the target folder.
            if (InTempFolder)
            {
                AddCopyFileItem(list, srcProject.TempProjectorFolder, dstProjectorFolder);
                return;
            }

            AddCopyFileItem(list, srcProject.MivolixProjectorFolder, dstProjectorFolder);
        }

        #endregion データの転送

        #region ファイルの削除

        /// <summary>
        /// 登録済みのファイルが未登録のものに置き換わった際、仮データのTempフラグＯＦＦのため、フラグを強制OFFする.
        /// </summary>
        public void ForcedClearInTempFolderFlag()
        {
            // Also drops any pending rename, so from then on paths use Info.RelativeFilePath in
            // the non-temporary folder.
            InTempFolder = false;
            _orgRelativeFilePath = null;
        }

        /// <summary>
        /// ファイルを削除.
        /// </summary>
        /// <param name="_proj">プロジェクト情報.</param>
        public void DeleteFile(ProjectDataManager _proj)
        {
            // Temp files are deleted at once; files in the non-temporary folder are only queued in
            // DeletedMediaList.
            if (InTempFolder)
            {
                Info.DeleteFile(_proj.TempProjectorFolder);
            }
            else
            {
                // ファイル名の変更情報があれば、その情報で削除を行う.
                MediaInfo orgInfo = Info;
                // With a rename pending, the queued entry points at the old on-disk name, which is
                // the file that exists. Its play time and display name are left empty.
                if (_orgRelativeFilePath != null)
                {
                    orgInfo = new MediaInfo(orgInfo.MediaType, orgInfo.MediaID,
                        _orgRelativeFilePath ?? orgInfo.RelativeFilePath, orgInfo.RelativeThumbnailPath, 0, null, orgInfo.RelativeFilePath2);
                }

                _proj.DeletedMediaList.Add(orgInfo);
            }
        }

        #endregion ファイルの削除

        #endregion メソッド
    }
}
