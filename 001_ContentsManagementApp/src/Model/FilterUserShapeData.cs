/*
 * Keeps, for each custom filter ID from 1 to CustomFilterMax, the names of the binary and
 * thumbnail files a user shape needs in the USER_SHAPE folder and its THUMBNAIL subfolder, and
 * uses those tables to check, list, copy, delete, load and rebuild a filter's files.
 * CreateFileTable must run after ProjectorResolution.CreateTable and before any member here reads
 * the tables. A filter counts as complete only when exactly one Custom{ID}org.* original exists
 * and every binary and thumbnail for every resolution exists. The upload and copy lists skip
 * incomplete filters, and UpdateFilter rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// ユーザーシェイプに保存されているファイルと同階層にあるファイル情報のテーブル
    /// </summary>
    public static class FilterUserShapeData
    {
        /// <summary>
        /// Folder names joined below the projector folder: binaries and originals live in
        /// USER_SHAPE, and PNG thumbnails live in USER_SHAPE\THUMBNAIL.
        /// </summary>
        const string FOLDER_NAME_USER_SHAPE = "USER_SHAPE";
        const string FOLDER_NAME_THUMBNAIL = "THUMBNAIL";

        /// <summary>
        /// This is the highest custom filter ID. IDs run from 1 to this value, so both tables get
        /// CustomFilterMax + 1 slots and slot 0 stays null.
        /// </summary>
        public const int CustomFilterMax = 4;

        /// <summary>
        /// Indexed by custom ID. Each row holds one binary file name per ProjectorResolution.Table
        /// entry, in table order.
        /// </summary>
        static string[][] BinFileTable;
        /// <summary>
        /// Indexed by custom ID. Each row holds four PNG names (A to D) per resolution, so its
        /// length is four times the table length.
        /// </summary>
        static string[][] ThumbnailFileTable;

        /// <summary>
        /// Reads ProjectorResolution.Table and Default, so it fails if
        /// ProjectorResolution.CreateTable has not run. The default resolution gets bare names and
        /// every other resolution a _WxH suffix. For example, with the four-entry table and Default
        /// 1280x800, ID 2 gets Custom2_1024x768.bin, Custom2.bin, Custom2_1920x1080.bin and
        /// Custom2_1920x1200.bin, plus sixteen thumbnail names such as Custom2A.png and
        /// Custom2A_1024x768.png.
        /// </summary>
        public static void CreateFileTable()
        {
            int resolutionCount = ProjectorResolution.Table.Length;
            BinFileTable = new string[CustomFilterMax + 1][];
            ThumbnailFileTable = new string[CustomFilterMax + 1][];
            for (int i = 1; i <= CustomFilterMax; ++i)
            {
                string[] bins = new string[resolutionCount];
                string[] icons = new string[resolutionCount * 4];
                // Write position in icons. It advances by four per resolution and ends at
                // resolutionCount * 4.
                int iconsIndex = 0;
                for (int j = 0; j < resolutionCount; ++j)
                {
                    ProjectorResolution r = ProjectorResolution.Table[j];
                    if (r == ProjectorResolution.Default)
                    {
                        bins[j] = string.Format("Custom{0}.bin", i);
                        icons[iconsIndex++] = string.Format("Custom{0}A.png", i);
                        icons[iconsIndex++] = string.Format("Custom{0}B.png", i);
                        icons[iconsIndex++] = string.Format("Custom{0}C.png", i);
                        icons[iconsIndex++] = string.Format("Custom{0}D.png", i);
                    }
                    else
                    {
                        bins[j] = string.Format("Custom{0}_{1}.bin", i, r.ElementName);
                        icons[iconsIndex++] = string.Format("Custom{0}A_{1}.png", i,r.ElementName);
                        icons[iconsIndex++] = string.Format("Custom{0}B_{1}.png", i,r.ElementName);
                        icons[iconsIndex++] = string.Format("Custom{0}C_{1}.png", i,r.ElementName);
                        icons[iconsIndex++] = string.Format("Custom{0}D_{1}.png", i,r.ElementName);
                    }
                }
                BinFileTable[i] = bins;
                ThumbnailFileTable[i] = icons;
            }
        }

        /// <summary>
        /// Builds the USER_SHAPE\THUMBNAIL path under the projector folder and passes the whole
        /// nested path to FileSystemUtil.CreateFolder.
        /// </summary>
        public static void CreateFolder(string projectorFolder)
        {
            FileSystemUtil.CreateFolder(Path.Combine(projectorFolder, FOLDER_NAME_USER_SHAPE, FOLDER_NAME_THUMBNAIL));
        }

        /// <summary>
        /// Fills two caller-owned lists with full source paths. Nothing is added unless the
        /// UserShape XML file and the thumbnail folder both exist. The XML path then goes first in
        /// the filter list. Each complete filter, in ascending ID order, adds its original image
        /// and binaries to that list and its thumbnails to the thumbnail list. A filter with any
        /// file missing adds nothing to either list.
        /// </summary>
        public static void CreateUploadCustomFilterPathList(List<string> _filterDataPathList, List<string> _thumbnailDataPathList, string _srcProjectorFolder)
        {
            string usFolder = Path.Combine(_srcProjectorFolder, FOLDER_NAME_USER_SHAPE);
            string thumbnailFolder = Path.Combine(usFolder, FOLDER_NAME_THUMBNAIL);
            UserShapeXml uxml = new UserShapeXml(_srcProjectorFolder);
            // The thumbnail folder check also proves that USER_SHAPE exists.
            // FindFilterOriginalImageFile needs this because Directory.GetFiles throws on a
            // missing folder.
            if (File.Exists(uxml.GetFullPathName(-1)) && Directory.Exists(thumbnailFolder))
            {
                _filterDataPathList.Add(uxml.GetFullPathName(-1));
                for (int i = 1; i <= CustomFilterMax; ++i)
                {
                    string path = FindFilterOriginalImageFile(_srcProjectorFolder, i);
                    if (!string.IsNullOrEmpty(path) &&
                        CheckAllFilesExist(usFolder, BinFileTable[i]) && 
                        CheckAllFilesExist(thumbnailFolder, ThumbnailFileTable[i]))
                    {
                        //バイナリは解像度ごとに保存されている。
                        _filterDataPathList.Add(path);
                        AddFileList(_filterDataPathList, usFolder, BinFileTable[i]);

                        //サムネイルは全ファイルが存在すること
                        AddFileList(_thumbnailDataPathList, thumbnailFolder, ThumbnailFileTable[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true for an empty list, and returns false at the first name not found under
        /// folder.
        /// </summary>
        private static bool CheckAllFilesExist(string folder, string[] fileList)
        {
            //全ファイルが存在するチェック
            foreach (string file in fileList)
            {
                if (!File.Exists(Path.Combine(folder, file)))
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Adds one copy item per name, pairing the same file name in the source and destination
        /// folders.
        /// </summary>
        private static void AddFileList(List<Model.CopyFileItem> list, string srcFolder, string dstFolder, string[] fileList)
        {
            foreach (string file in fileList)
            {
                list.Add(new Model.CopyFileItem(
                    Path.Combine(srcFolder, file),
                    Path.Combine(dstFolder, file)));
            }
        }

        /// <summary>
        /// Adds the full source path of each name, in fileList order.
        /// </summary>
        private static void AddFileList(List<string> list, string srcFolder, string[] fileList)
        {
            foreach (string file in fileList)
            {
                list.Add(Path.Combine(srcFolder, file));
            }
        }

        /// <summary>
        /// Queues copies of every complete filter: the original, then its binaries, then its
        /// thumbnails, each to the same relative place under the destination. Unlike the upload
        /// list, it does not need the XML file. It adds nothing when the source THUMBNAIL folder is
        /// missing.
        /// </summary>
        public static void AddCopyFileItem(List<Model.CopyFileItem> list, string srcProjectorFolder, string dstProjectorFolder)
        {
            string usFolder = Path.Combine(srcProjectorFolder, FOLDER_NAME_USER_SHAPE);
            string thumbnailFolder = Path.Combine(usFolder, FOLDER_NAME_THUMBNAIL);
            string dstUsFolder = Path.Combine(dstProjectorFolder, FOLDER_NAME_USER_SHAPE);
            string dstThumbnailFolder = Path.Combine(dstUsFolder, FOLDER_NAME_THUMBNAIL);
            if (Directory.Exists(thumbnailFolder))
            {
                for (int i = 1; i <= FilterUserShapeData.CustomFilterMax; ++i)
                {
                    string path = FindFilterOriginalImageFile(srcProjectorFolder, i);
                    if (!string.IsNullOrEmpty(path) &&
                        CheckAllFilesExist(usFolder, BinFileTable[i]) &&
                        CheckAllFilesExist(thumbnailFolder, ThumbnailFileTable[i]))
                    {
                        // FindFilterOriginalImageFile returns a path inside USER_SHAPE, so only
                        // its file name is needed to pair the source and destination.
                        string orgFileName = Path.GetFileName(path);
                        list.Add(new Model.CopyFileItem(Path.Combine(usFolder, orgFileName), Path.Combine(dstUsFolder, orgFileName)));
                        AddFileList(list, usFolder, dstUsFolder, BinFileTable[i]);
                        AddFileList(list, thumbnailFolder, dstThumbnailFolder, ThumbnailFileTable[i]);
                    }
                }
            }
        }

        /// <summary>ユーザーシェイプ関連のファイルを削除する</summary>
        public static void DeleteFilterFiles(string projectorFolder, CustomFilter filter)
        {
            // The original is deleted through its stored path, and only when one is set. This
            // method does not clear OriginalFilePath.
            if (null != filter.OriginalFilePath)
            {
                FileSystemUtil.SafeDeleteFile(filter.OriginalFilePath, true);
            }
            string usFolder = Path.Combine(projectorFolder, FOLDER_NAME_USER_SHAPE);
            // Wildcards cover every resolution variant: ID 1 removes Custom1.bin and
            // Custom1_1920x1080.bin alike, without reading the tables.
            FileSystemUtil.SafeDeleteFiles(usFolder, string.Format("Custom{0}*.bin", filter.CustomID));
            FileSystemUtil.SafeDeleteFiles(Path.Combine(usFolder,FOLDER_NAME_THUMBNAIL), string.Format("Custom{0}*.png", filter.CustomID));
        }
        /// <summary>
        /// Returns without deleting while filter.ExistsInMivolixProjector is true. Otherwise the
        /// Custom{ID}*.* pattern removes the Custom{ID}org original along with every binary in
        /// USER_SHAPE, and then the thumbnails are removed.
        /// </summary>
        public static void DeleteFilterFilesInMivolixProjectorFolder(string mivolixProjectorFolder, CustomFilter filter)
        {
            if (filter.ExistsInMivolixProjector)
            {
                return;
            }
            string usFolder = Path.Combine(mivolixProjectorFolder, FOLDER_NAME_USER_SHAPE);
            FileSystemUtil.SafeDeleteFiles(usFolder, string.Format("Custom{0}*.*", filter.CustomID));
            FileSystemUtil.SafeDeleteFiles(Path.Combine(usFolder,FOLDER_NAME_THUMBNAIL), string.Format("Custom{0}*.png", filter.CustomID));
        }
        /// <summary>
        /// Queues copies for a registered filter only, taking the source folder from the directory
        /// of OriginalFilePath. It checks no file for existence. It indexes the tables by CustomID,
        /// so the ID must lie between 1 and CustomFilterMax.
        /// </summary>
        public static void AddCopyFileItem(List<Model.CopyFileItem> list, CustomFilter srcFilter, string dstProjectorFolder)
        {
            if (!srcFilter.IsRegistered)
            {
                return;
            }

            string dstUsFolder = Path.Combine(dstProjectorFolder, FOLDER_NAME_USER_SHAPE);
            string srcUsFolder = Path.GetDirectoryName(srcFilter.OriginalFilePath);
            string orgFileName = Path.GetFileName(srcFilter.OriginalFilePath);
            list.Add(new Model.CopyFileItem(srcUsFolder,
                                            dstUsFolder,
                                            orgFileName));
            AddFileList(list, srcUsFolder, dstUsFolder, BinFileTable[srcFilter.CustomID]);
            string srcThumbnailFolder = Path.Combine(srcUsFolder, FOLDER_NAME_THUMBNAIL);
            string dstThumbnailFolder = Path.Combine(dstUsFolder, FOLDER_NAME_THUMBNAIL);
            AddFileList(list, srcThumbnailFolder, dstThumbnailFolder, ThumbnailFileTable[srcFilter.CustomID]);
        }

        /// <summary>
        /// Points OriginalFilePath at the same file name under the destination USER_SHAPE folder
        /// and sets the flag. No file is copied here, and a filter without an original is left
        /// unchanged.
        /// </summary>
        public static void ChangeProjectOfOriginalFilePath(CustomFilter filter, string dstMivolixProjectorFolder)
        {
            if (null != filter.OriginalFilePath)
            { 
                filter.OriginalFilePath = Path.Combine(dstMivolixProjectorFolder,
                                                        FOLDER_NAME_USER_SHAPE,
                                                        Path.GetFileName(filter.OriginalFilePath));
                filter.ExistsInMivolixProjector = true;
            }
        }

        /// <summary>
        /// Copies contentPath into USER_SHAPE as Custom{ID}org plus the source extension and makes
        /// that copy the filter's original. For example, ID 3 and logo.PNG give
        /// USER_SHAPE\Custom3org.PNG. A missing source throws before anything changes.
        /// </summary>
        public static void ImportOrignalFile(string projectorFolder, CustomFilter filter, string contentPath)
        {
            if (!File.Exists(contentPath))
            {
                throw new FileNotFoundException(contentPath);
            }
            string usFolder = Path.Combine(projectorFolder, FOLDER_NAME_USER_SHAPE);
            FileSystemUtil.CreateFolder(usFolder);
            if (null != filter.OriginalFilePath)
            {
                // When the flag is set, the previous original is not deleted. Only the flag is
                // cleared before the new copy is made.
                if (filter.ExistsInMivolixProjector)
                {
                    filter.ExistsInMivolixProjector = false;
                }
                else
                {
                    // The comparison ignores case, so paths that differ only in letter case count
                    // as the file already set.
                    if (0 == string.Compare(filter.OriginalFilePath, contentPath, true))//大文字小文字を区別しない
                    {
                        // 同じファイルならばバイナリ化せず、そのまま使用する
                        return;
                    }

                    // Removing the old original means that if it was this folder's Custom{ID}org
                    // file with another extension, FindFilterOriginalImageFile still finds exactly
                    // one match.
                    FileSystemUtil.SafeDeleteFile(filter.OriginalFilePath, true);
                }
                // The path is cleared before copying, so a File.Copy that throws leaves the filter
                // with no original rather than a stale path.
                filter.OriginalFilePath = null;
            }

            string ext = Path.GetExtension(contentPath);
            string dest = Path.Combine(usFolder,string.Format("Custom{0}org{1}", filter.CustomID, ext));

            // 先にcontentsPatchからプロジェクターフォルダにコピー
            System.IO.File.Copy(contentPath, dest, true);
            // 書き込み属性を外す
            System.IO.FileAttributes attr = File.GetAttributes(dest);
            // File.Copy keeps the source's read-only attribute. Clearing it lets a later
            // overwriting File.Copy or a delete of this file succeed.
            if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                attr &=  ~FileAttributes.ReadOnly;
                File.SetAttributes(dest, attr);
            }
            filter.OriginalFilePath = dest;

        }
        /// <summary>
        /// Builds the same binary name that CreateFileTable uses for the resolution, as a full path
        /// under USER_SHAPE.
        /// </summary>
        public static string GetBinaryFileName(string projectorFolder, int customIndex, ProjectorResolution resolution)
        {
            if (resolution == ProjectorResolution.Default)
            {
                return Path.Combine(projectorFolder, FOLDER_NAME_USER_SHAPE, string.Format("Custom{0}.bin", customIndex));
            }
            else
            {
                return Path.Combine(projectorFolder, FOLDER_NAME_USER_SHAPE, string.Format("Custom{0}_{1}.bin", customIndex, resolution.ElementName));
            }
        }

        /// <summary>ユーザーシェイプフォルダからフィルター原本を取得する</summary>
        public static string FindFilterOriginalImageFile(string projectorFolder, int customIndex)
        {
            // Directory.GetFiles throws when USER_SHAPE is missing. Zero matches, or more than one
            // (such as Custom1org.png beside Custom1org.jpg), yield null.
            string[] files = Directory.GetFiles(Path.Combine(projectorFolder, FOLDER_NAME_USER_SHAPE), string.Format("Custom{0}org.*", customIndex));
            if(files.Length != 1)
            {
                return null;
            }
            return files[0];
        }

        /// <summary>
        /// Requires every binary and thumbnail for every resolution to exist, yet imports only the
        /// default resolution's binary and its A to D thumbnails. The filter fields are assigned
        /// only after Import returns. Any exception is swallowed and reported as false.
        /// </summary>
        public static bool LoadFilter(string mivolixProjectorFolder, CustomFilter filter, string orgFilePath)
        {
            //ファイルの有無を確認の上、フィルターを取得
            string usFolder = Path.Combine(mivolixProjectorFolder, FOLDER_NAME_USER_SHAPE);
            int idx = filter.CustomID;
            if (!CheckAllFilesExist(usFolder, BinFileTable[idx]))
            {
                return false;
            }
            string thumbnailFolder = Path.Combine(usFolder, FOLDER_NAME_THUMBNAIL);
            if (!CheckAllFilesExist(thumbnailFolder, ThumbnailFileTable[idx]))
            {
                return false;
            }
            try
            {
                ProjectorResolution r = ProjectorResolution.Default;

                FilterImageCreator img = new FilterImageCreator();
                img.Import(GetBinaryFileName(mivolixProjectorFolder, idx, r),
                           r,
                           Path.Combine(thumbnailFolder, string.Format("Custom{0}A.png", idx)),
                           Path.Combine(thumbnailFolder, string.Format("Custom{0}B.png", idx)),
                           Path.Combine(thumbnailFolder, string.Format("Custom{0}C.png", idx)),
                           Path.Combine(thumbnailFolder, string.Format("Custom{0}D.png", idx)));
                filter.OriginalFilePath = orgFilePath;
                filter.SetImages(img);
                filter.ExistsInMivolixProjector = true;
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Leaves the filter alone when USER_SHAPE is missing, when no unique original exists, or
        /// when every table file exists. Otherwise it deletes the filter's binaries and thumbnails
        /// and regenerates them from the original, using the filter's AutoLevel.
        /// </summary>
        public static void UpdateFilter(string mivolixProjectorFolder, CustomFilter filter)
        {
            int idx = filter.CustomID;
            if (!Directory.Exists(Path.Combine(mivolixProjectorFolder, FOLDER_NAME_USER_SHAPE)))
            {
                return;
            }
            string orgFile = FindFilterOriginalImageFile(mivolixProjectorFolder, idx);
            if (string.IsNullOrEmpty(orgFile))
            {
                return;
            }
            string usFolder = Path.Combine(mivolixProjectorFolder, FOLDER_NAME_USER_SHAPE);
            string thumbnailFolder = Path.Combine(usFolder, FOLDER_NAME_THUMBNAIL);
            if (CheckAllFilesExist(usFolder, BinFileTable[idx]) &&
                CheckAllFilesExist(thumbnailFolder, ThumbnailFileTable[idx]))
            {
                return;//全ファイル存在していればOK
            }

            // 一から作り直し
            filter.OriginalFilePath = null;
            // OriginalFilePath was cleared just above, so this call keeps the original image that
            // OpenCustomFilter reads next.
            DeleteFilterFiles(mivolixProjectorFolder, filter);
            FilterImageCreator img = new FilterImageCreator();

            // 原本ファイルからフィルターを作成し、保存する。
            img.OpenCustomFilter(orgFile, filter.AutoLevel);
            img.Export(mivolixProjectorFolder, filter);
        }

        /// <summary>
        /// Writes a single PNG frame. FileMode.Create replaces any existing file of that name.
        /// </summary>
        static void SavePNG(string filePath, BitmapSource img)
        {
            using (System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
            {
                PngBitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(img));
                enc.Save(fs);
            }
        }

        /// <summary>ユーザーシェイプフォルダにサムネイルを保存する</summary>
        public static void SaveThumbnails(string projectorFolder, int customId, ProjectorResolution resolution, BitmapSource bmpA, BitmapSource bmpB, BitmapSource bmpC, BitmapSource bmpD)
        {
            // The folder is created first because FileStream cannot create it. The four names
            // match the ThumbnailFileTable entries for this resolution, so LoadFilter and the
            // completeness checks find the files.
            string thumbnailFolder = Path.Combine(projectorFolder, FOLDER_NAME_USER_SHAPE, FOLDER_NAME_THUMBNAIL);
            FileSystemUtil.CreateFolder(thumbnailFolder);
            // image作成
            if (resolution == ProjectorResolution.Default)
            {
                SavePNG(Path.Combine(thumbnailFolder, string.Format("Custom{0}A.png", customId)), bmpA);
                SavePNG(Path.Combine(thumbnailFolder, string.Format("Custom{0}B.png", customId)), bmpB);
                SavePNG(Path.Combine(thumbnailFolder, string.Format("Custom{0}C.png", customId)), bmpC);
                SavePNG(Path.Combine(thumbnailFolder, string.Format("Custom{0}D.png", customId)), bmpD);
            }
            else
            {
                SavePNG(Path.Combine(thumbnailFolder, string.Format("Custom{0}A_{1}.png", customId, resolution.ElementName)), bmpA);
                SavePNG(Path.Combine(thumbnailFolder, string.Format("Custom{0}B_{1}.png", customId, resolution.ElementName)), bmpB);
                SavePNG(Path.Combine(thumbnailFolder, string.Format("Custom{0}C_{1}.png", customId, resolution.ElementName)), bmpC);
                SavePNG(Path.Combine(thumbnailFolder, string.Format("Custom{0}D_{1}.png", customId, resolution.ElementName)), bmpD);
            }
        }
    }
}
