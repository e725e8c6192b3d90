/*
 * Produces thumbnails and resized copies of picture and movie content with WPF imaging. For
 * pictures, OpenImageFile decodes the file from an in-memory copy, GetOrientation reads the EXIF
 * orientation of JPEG files, and the frame then passes through CreateResizedImage,
 * AdjustOrientation and CreateImageWithWhiteBackground in that order; SaveContentImage runs the
 * same chain with larger bounds and writes a JPEG. Movie thumbnails come from the Windows shell
 * and are returned both resized and with bands added by CreateThumbnailWithBand. CalcResize
 * supplies every target size, and the band brush is shared through a static field built on first
 * use.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Trace = System.Diagnostics.Trace;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// 画像・動画コンテンツのサムネイル画像作成に関する処理クラス
    /// </summary>
    public class ThumbnailCreator
    {
        #region 定数変数
        /// <summary>
        /// Bounding box for generated thumbnails; CalcResize keeps the aspect ratio, so only a
        /// square source fills both sides.
        /// </summary>
        private const int THUMBNAIL_WIDTH = 256;
        private const int THUMBNAIL_HEIGHT = 256;
        /// <summary>
        /// サムネイル表示の枠の横サイズ(96dpi時)
        /// </summary>
        public const int THUMBNAIL_VIEW_WIDTH = 120;
        /// <summary>
        /// サムネイル表示の枠の縦サイズ(96dpi時)
        /// </summary>
        public const int THUMBNAIL_VIEW_HEIGHT = 80;

        /// <summary>
        /// Built by the first CreateThumbnailWithBand call and frozen so every later call can share
        /// it; its scale is fixed by the DPI factor at that first call.
        /// </summary>
        static ImageBrush MovieBandBrush;

        #endregion

        /// <summary>
        /// フォルダによって読み込みが遅いため
        /// サムネイル画像を開くメソッドを分けました。
        /// </summary>
        public static BitmapSource OpenThumbnailImageFile(string _filePath)
        {
            BitmapImage frame = new BitmapImage();

            // サムネイル画像ファイルから作成する。
            try
            {
                using (FileStream ims = File.OpenRead(_filePath))
                {
                    frame.BeginInit();
                    // OnLoad makes EndInit decode the whole image at once, so the result stays
                    // usable after the using block closes the stream; any failure, including a
                    // missing file, returns null.
                    frame.CacheOption = BitmapCacheOption.OnLoad;
                    frame.StreamSource = ims;
                    frame.EndInit();
                    ims.Close();
                }
            }
            catch
            {
                return null;
            }

            return frame;
        }

        /// <summary>
        /// Fileからストリーム経由でbitmapFrameを取得
        /// </summary>
        public static BitmapFrame OpenImageFile(string _filePath)
        {
            try
            {
                // The file is read fully into a MemoryStream before decoding, so the decoder does
                // not hold the file open; any exception is traced with the path and gives null.
                return (BitmapFrame)BitmapFrame.Create(new MemoryStream(File.ReadAllBytes(_filePath))).Clone();
            }
            catch(Exception ex)
            {
                Trace.WriteLine("OpenImageFile( " + _filePath + " )" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// BitmapFrame.Create.MetaData → 方向をプロパティから取得
        /// </summary>
        public static short GetOrientation(BitmapFrame _bitmapFrame)
        {
            // Returns 0 for a null frame, missing metadata or an absent tag; AdjustOrientation
            // treats 0 as no rotation.
            if (_bitmapFrame == null)
            {
                return 0;
            }

            BitmapMetadata metadata = _bitmapFrame.Metadata as BitmapMetadata;
            if (metadata == null)
            {
                return 0;
            }


            //向きを取得
            string query = "/app1/{ushort=0}/{ushort=274}";
            // The query addresses the EXIF Orientation tag (274) in the first IFD of the APP1
            // block.
            if (!metadata.ContainsQuery(query))
            {
                return 0;
            }

            return Convert.ToInt16(metadata.GetQuery(query));
        }

        /// <summary>
        /// 画像コンテンツのBitmapSourceを作成する。
        /// </summary>
        /// <param name="filePath">元画像ファイルのパス</param>
        /// <returns>作成したサムネイル画像</returns>
        public static BitmapSource CreatePictureThumbnail(string filePath)
        {
            int size = 0;
            var bitmap = CreatePictureThumbnailImpl(filePath, out size);
            // imageSize estimates decoded memory at 4 bytes per pixel, so a 4000 x 3000 JPEG gives
            // 48,000,000, above the 33,554,432-byte (32 MiB) limit, and App.RunGC runs; non-JPEG
            // files report 0 and never trigger it.
            if (size > 33554432)
            {
                App.RunGC();
            }
            return bitmap;
        }

        /// <summary>
        /// 画像ファイルのサムネイル画像を作成して返す。
        /// </summary>
        /// <param name="filePath">元画像ファイルのパス</param>
        /// <param name="imageSize">元画像のメモリサイズ（jpeg以外は0）</param>
        /// <returns>作成したサムネイル画像（失敗時はnull）</returns>
        private static BitmapSource CreatePictureThumbnailImpl(string filePath, out int imageSize)
        {
            BitmapSource thumbnail = null;

            // jpegの画像の場合インフォメーションから向きを確認する。
            short orientation = 0;
            BitmapFrame bitmapFrame = OpenImageFile(filePath);

            thumbnail = bitmapFrame;
            // Orientation and imageSize are taken only for files that pass CheckJpegExtension;
            // other formats keep orientation 0 and are not rotated.
            if (bitmapFrame != null && ContentsFileFormatCheck.CheckJpegExtension(filePath))
            {
                orientation = GetOrientation(bitmapFrame);
                imageSize = bitmapFrame.PixelWidth * bitmapFrame.PixelHeight * 4;
            }
            else
            {
                // jpeg以外では無視する
                imageSize = 0;
            }


            if (thumbnail != null)
            {
                int target_width = THUMBNAIL_WIDTH;
                int target_height = THUMBNAIL_HEIGHT;
                if (orientation == 6 || orientation == 8)
                {
                    target_width = THUMBNAIL_WIDTH;
                    target_height = THUMBNAIL_HEIGHT;
                }

                // Resizing happens before rotation, so a quarter turn swaps the output sides: a
                // 4000 x 3000 frame with orientation 6 becomes 256 x 192, then 192 x 256 after
                // rotating 90 degrees.
                thumbnail = CreateResizedImage(thumbnail, target_width, target_height);
                thumbnail = AdjustOrientation(thumbnail, orientation);
                thumbnail = CreateImageWithWhiteBackground(thumbnail);
            }

            return thumbnail;
        }

        /// <summary>
        /// 動画のサムネイルを作成します。
        ///  ショートカットの動画ファイルてもサムネイルができるのを確認済み。
        /// </summary>
        /// <param name="_filePath">元動画ファイルのパス</param>
        /// <returns>作成したサムネイル画像</returns>
        public static BitmapSource[] CreateMovieThumbnail(string _filePath)
        {
            BitmapSource movieThumbnail = null;

            // The shell object is disposed after its thumbnail is read; a null thumbnail returns
            // null instead of an array.
            using (Microsoft.WindowsAPICodePack.Shell.ShellFile so = Microsoft.WindowsAPICodePack.Shell.ShellFile.FromFilePath(_filePath))
            {
                //メディア再生可能ファイル以外
                movieThumbnail = so.Thumbnail.BitmapSource;
                if (movieThumbnail == null)
                {
                    return null;
                }
            }

            // Index 0 is the plain resized thumbnail and index 1 the banded one; either can be
            // null if its rendering throws.
            return new[]
            {
                // (1)サイズ調整したサムネイル
                // (2)サイズ調整したサムネイルの左右に動画区別用の帯を付加
                CreateResizedImage(movieThumbnail, THUMBNAIL_WIDTH, THUMBNAIL_HEIGHT),
                CreateThumbnailWithBand(movieThumbnail)
            };
        }

        #region バンドなし動画用
        public static BitmapSource CreateResizedImage(BitmapSource _source, int _target_width, int _target_height)
        {
            if (_source == null)
            {
                return null;
            }

            try
            {
                // The source is drawn into a rectangle of the computed size with high-quality
                // scaling and rendered into a bitmap of that pixel size; any exception gives null.
                var resize = CalcResize(_source.PixelWidth, _source.PixelHeight, _target_width, _target_height);
                var width = resize.Width;
                var height = resize.Height;

                var drawingGroup = new DrawingGroup();
                RenderOptions.SetBitmapScalingMode(drawingGroup, BitmapScalingMode.HighQuality);
                drawingGroup.Children.Add(new ImageDrawing(_source, new Rect(0, 0, width, height)));

                // フレームワークがいろんな座標系を持ってるのでリサイズごまかす処理走らす
                var drawingVisual = new DrawingVisual();
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    drawingContext.DrawDrawing(drawingGroup);
                }

                // At 96 dpi one device-independent unit is one pixel, so the bitmap's pixel size
                // equals the drawn rectangle.
                var bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
                bmp.Render(drawingVisual);

                return bmp;
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region 写真
        /// 写真サムネイルの背景を白で塗る
        private static BitmapSource CreateImageWithWhiteBackground(BitmapSource _source)
        {
            var width = _source.PixelWidth;
            var height = _source.PixelHeight;

            var drawingGroup = new DrawingGroup();
            RenderOptions.SetBitmapScalingMode(drawingGroup, BitmapScalingMode.HighQuality);
            // A white rectangle under the image fills transparent areas; the output keeps the
            // source's pixel size, and the source must be non-null.
            drawingGroup.Children.Add(new GeometryDrawing(Brushes.White, null, new RectangleGeometry(new Rect(0, 0, width, height))));
            drawingGroup.Children.Add(new ImageDrawing(_source, new Rect(0, 0, width, height)));

            // フレームワークがいろんな座標系を持ってるのでリサイズ回転を不要にごまかす処理走らす
            var drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawDrawing(drawingGroup);
            }

            var bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
            bmp.Render(drawingVisual);

            return bmp;
        }
        #endregion


        /// <summary>
        /// サムネイル表示枠に収まるサイズを計算する。
        /// </summary>
        /// <param name="_width">元のサイズ（横）</param>
        /// <param name="_height">元のサイズ（縦）</param>
        /// <param name="_target_width">変更後の最大サイズ（横）</param>
        /// <param name="_target_height">変更後の最大サイズ（縦）</param>
        /// <returns>変更後のサイズ</returns>
        public static System.Drawing.Size GetViewSize(int _width, int _height, int _target_width = ThumbnailCreator.THUMBNAIL_VIEW_WIDTH, int _target_height = ThumbnailCreator.THUMBNAIL_VIEW_HEIGHT)
        {

            return CalcResize(_width, _height, _target_width, _target_height);
        }

        /// <summary>
        /// リサイズした画像の横・縦幅を計算する処理を切り出した
        /// </summary>
        /// <param name="_width">元のサイズ（横）</param>
        /// <param name="_height">元のサイズ（縦）</param>
        /// <param name="_target_width">変更後の最大サイズ（横）</param>
        /// <param name="_target_height">変更後の最大サイズ（縦）</param>
        /// <returns>変更後のサイズ</returns>
        private static System.Drawing.Size CalcResize(int _width, int _height, int _target_width, int _target_height)
        {
            // Fits the width first and falls back to the height when that is too tall. For 1920 x
            // 1080 into 120 x 80, the ratio is 0.0625, the height 67.5 rounds to even as 68, and
            // the width is 120. For 600 x 800, the height 160 exceeds 80, so a ratio of 0.1 gives
            // 60 x 80.
            try
            {
                // resize
                double ratio = (double)_target_width / (double)_width;
                int height = (int)Math.Round((double)_height * ratio);
                if (height > _target_height)
                {
                    // heightの方がたかい
                    ratio = (double)_target_height / (double)_height;
                    height = (int)Math.Round((double)_height * ratio);
                }
                int width = (int)Math.Round((double)_width * ratio);
                // A very thin source can round a side to 0; it is raised to 1, and any exception
                // yields 0 x 0.
                if (width == 0)
                {
                    width = 1;
                }

                if (height == 0)
                {
                    height = 1;
                }

                return new System.Drawing.Size(width, height);
            }
            catch
            {
                return new System.Drawing.Size(0, 0);
            }
        }

        #region 動画用
        /** @brief サムネイルの左右に動画区別用の帯を付加する処理
         *  @params _source 元画像
         *  
         *  1.サムネ枠の比率に合わせたサイズを求める
         *  2.帯を加えたキャンバス幅を最大幅以内で求める
         *  3.サムネイルを中央に置き、左右に帯を描く
         */
        public static BitmapSource CreateThumbnailWithBand(BitmapSource _source)
        {
            // WPFのDPI
            Point factor = App.DpiFactor;

            // サムネ枠の比率に揃える
            System.Drawing.Size size = GetViewSize(_source.PixelWidth, _source.PixelHeight);
            // View sizes are defined at 96 dpi, so they are multiplied by App.DpiFactor to give
            // the pixel size of the rendered bitmap.
            double width = size.Width * factor.X;
            double height = size.Height * factor.Y;

            if(MovieBandBrush == null)
            {
                // 引き伸ばしに使用する帯を生成し、DPIに合わせておく
                Uri uri = new Uri("pack://application:,,,/Image/動画区別用帯10x9.png");
                BitmapImage bi = new BitmapImage(uri);
                bi.Freeze();
                MovieBandBrush = new ImageBrush(bi);
                MovieBandBrush.TileMode = TileMode.Tile;
                MovieBandBrush.Viewport = new Rect(0, 0, bi.PixelWidth, bi.PixelHeight);
                MovieBandBrush.ViewportUnits = BrushMappingMode.Absolute;
                MovieBandBrush.Transform = new ScaleTransform(factor.X, factor.Y);
                MovieBandBrush.Freeze();
            }

            // 左右に帯を追加しても最大サイズを越さない動画サムネイルサイズを求める
            double movieThumbnailBandWidth = MovieBandBrush.Viewport.Width * factor.X;
            double thumbnailWidth = width + (movieThumbnailBandWidth * 2);
            double maxWidth = THUMBNAIL_VIEW_WIDTH * factor.X;
            if (thumbnailWidth > maxWidth)
                thumbnailWidth = maxWidth;

            try
            {
                // 帯を延長したサムネイルキャンバス
                int thumbnailWidthInt = (int)Math.Ceiling(thumbnailWidth);
                int heightInt = (int)Math.Ceiling(height);
                DrawingGroup group = new DrawingGroup();
                RenderOptions.SetBitmapScalingMode(group, BitmapScalingMode.HighQuality);

                // 最大サイズ、白地のみ描くキャンバスにしてビットマップレイヤーの足場にする
                group.Children.Add(new GeometryDrawing(
                    Brushes.WhiteSmoke, null, new RectangleGeometry(
                        new Rect(0, 0, thumbnailWidthInt, heightInt))));

                // サムネイルを配置
                int x1 = (int)((thumbnailWidth - width) / 2);
                // x1 centres the image horizontally; when the cap applies and the image is as wide
                // as the canvas, x1 is 0.
                group.Children.Add(new ImageDrawing(_source, new Rect(x1, 0, width, height)));

                // 左側の帯
                group.Children.Add(new GeometryDrawing(
                    MovieBandBrush, null, new RectangleGeometry(
                        new Rect(0, 0, movieThumbnailBandWidth, height))));

                // 右側の帯
                int x2 = (int)(thumbnailWidth - movieThumbnailBandWidth);
                // The shared brush is frozen, so a clone is needed to set a transform; translating
                // by x2 starts the tile pattern at the right band's left edge, just as the left
                // band's tiles start at 0.
                var brush2 = MovieBandBrush.Clone();
                brush2.Transform = new MatrixTransform(factor.X, 0, 0, factor.Y, x2, 0);
                group.Children.Add(new GeometryDrawing(
                    brush2, null, new RectangleGeometry(
                        new Rect(x2, 0, movieThumbnailBandWidth, height))));

                // レイヤーを全て重ねる
                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    drawingContext.DrawDrawing(group);
                }

                // ビットマップレイヤーを作成
                RenderTargetBitmap bitmapVisual = new RenderTargetBitmap(thumbnailWidthInt, heightInt, 96, 96, PixelFormats.Default);
                // Both sizes were rounded up with Ceiling, so the bitmap covers the fractional
                // drawing.
                bitmapVisual.Render(drawingVisual);
                return bitmapVisual;
            }
            catch
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// 画像の縦横方向を調整したものを出力する
        /// </summary>
        /// <param name="_source">元画像</param>
        /// <param name="_orientation">Exifの向き情報</param>
        /// <returns>回転した画像</returns>
        public static BitmapSource AdjustOrientation(BitmapSource _source, short _orientation)
        {
            if (_source == null)
            {
                return null;
            }

            int angle = 0;
            // EXIF values 3, 6 and 8 map to 180, 90 and 270 degrees; 0, 1, 2 and any other value
            // keep angle 0, though the source is still wrapped in a TransformedBitmap.
            switch (_orientation)
            {
                case 3:
                    angle = 180;
                    break;
                case 6:
                    angle = 90;
                    break;
                case 8:
                    angle = 270;
                    break;
                case 1:
                case 2:
                default:
                    break;
            }

            // 画像の回転
            var transformed = new TransformedBitmap();
            transformed.BeginInit();
            transformed.Source = _source;
            transformed.Transform = new RotateTransform(angle);
            transformed.EndInit();
            // Freezing makes the result readable from threads other than the one that created it.
            transformed.Freeze(); // UIスレッドの外で回転した画像をForzenして保持する。
            return transformed;
        }

        /// <summary>
        /// ファイル名からコンテンツ画像を保存する
        /// </summary>
        public static void SaveContentImage(string _srcFileName, string _dstFileName, int _maxWidth = 1920, int _maxHeight = 1200)
        {
            BitmapFrame bitmapFrame = OpenImageFile(_srcFileName);
            BitmapSource bitmap = bitmapFrame;

            short orientation = 0;
            if (bitmapFrame != null && ContentsFileFormatCheck.CheckJpegExtension(_srcFileName))
            {
                orientation = GetOrientation(bitmapFrame);
            }

            int target_width = _maxWidth;
            int target_height = _maxHeight;
            // Rotation comes after resizing, so for orientation 6 or 8 the bounds are swapped: a
            // 4000 x 3000 frame with orientation 6 fits 1200 x 1920 as 1200 x 900, then becomes
            // 900 x 1200 after rotating, inside the default 1920 x 1200.
            if (orientation == 6 || orientation == 8)
            {
                target_width = _maxHeight;
                target_height = _maxWidth;
            }

            // 最大サイズを超える画像は縮小する
            if (!ContentsFileFormatCheck.CheckPictureHeightAndWidth(_srcFileName, (uint)target_width, (uint)target_height))
            {
                // Resizes only when ContentsFileFormatCheck.CheckPictureHeightAndWidth returns
                // false for these bounds; otherwise the decoded frame keeps its size.
                bitmap = CreateResizedImage(bitmap, target_width, target_height);
            }
            
            bitmap = AdjustOrientation(bitmap, orientation);
            bitmap = CreateImageWithWhiteBackground(bitmap);

            // FileMode.Create overwrites an existing destination; the single frame is encoded as
            // JPEG at quality 95.
            using (FileStream imageFileStream = new FileStream(_dstFileName, FileMode.Create))
            {
                JpegBitmapEncoder jpegBitmapEncoder = new JpegBitmapEncoder
                {
                    QualityLevel = 95
                };
                BitmapFrame frame = BitmapFrame.Create(bitmap);

                jpegBitmapEncoder.Frames.Add(frame);
                jpegBitmapEncoder.Save(imageFileStream);
            }
            // The destination gets the source's last-write time, so the copy carries the original
            // file's timestamp.
            var lastWriteTime = File.GetLastWriteTime(_srcFileName);
            File.SetLastWriteTime(_dstFileName, lastWriteTime);
        }
    }
}
