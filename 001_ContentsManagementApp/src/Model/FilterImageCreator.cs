/*
 * Turns a user-chosen grayscale filter picture into projector filter data for each resolution, and
 * into preview images. OpenCustomFilter decodes the file and can level-stretch it. For every
 * ProjectorResolution.Table entry it shrinks the picture where needed and centers it on a canvas
 * padded with the border color. It then builds a source thumbnail and four effect previews from
 * the default-resolution canvas. Each preview is a black or white alpha mask drawn over a shared
 * background bitmap. Export writes every canvas and its previews to a folder, so it needs
 * OpenCustomFilter to have filled the canvases first. Import restores only the display images from
 * a binary file and four saved previews.
 */
using ContentsManagementApp.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using P = System.Windows.Point;
using System.Windows;
using System.Windows.Media;

namespace ContentsManagementApp.Model
{
    public class FilterImageCreator
    {
        /// <summary>
        /// Bounding box for preview thumbnails. CreateResizeImageData keeps the aspect ratio, so a
        /// 1920x1080 canvas gives a 256x144 thumbnail and a 1280x800 canvas gives 256x160.
        /// </summary>
        private const int FILTER_THUMBNAIL_WIDTH_MAX = 256;
        private const int FILTER_THUMBNAIL_HEIGHT_MAX = 160;

        ///<summary>画像が表示できる最大のサイズ</summary>
        private const int MAX_SUPPORT_WIDTH = 8192;
        ///<summary>画像が表示できる最大のサイズ</summary>
        private const int MAX_SUPPORT_HEIGHT = 8192; 

        /// <summary>
        /// Set in the constructor to the very _filterImage entry of ProjectorResolution.Default and
        /// never reassigned. It therefore holds whatever OpenCustomFilter pastes into that entry,
        /// and it is the source of the display thumbnail.
        /// </summary>
        private GrayImageData _imageDataLuma;

        /// <summary>
        /// Rebuilt on each OpenCustomFilter call. The four preview renders read it but do not
        /// change it, because CreateMaskBitmap inverts a copy.
        /// </summary>
        private GrayImageData _thumbnailDataLuma;  //ベースサムネイル

        /// <summary>
        /// One canvas per ProjectorResolution.Table entry, in the same index order, each exactly
        /// that resolution's size. Export writes them out by this index.
        /// </summary>
        private GrayImageData[] _filterImage;

        /// <summary>
        /// Background under every preview. Being static, it is loaded by the first instance
        /// constructed and then shared by all later instances.
        /// </summary>
        private static System.Drawing.Bitmap _backBmp;



        /// <summary>選択元画像</summary>
        public System.Windows.Media.Imaging.BitmapImage ResizeImage
        { get; private set; }


        /// <summary>
        /// Vignette（周辺光量低下）
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage VignetteImage
        { get; private set; }

        /// <summary>
        /// Highlight（照度アップ）
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage HighlightImage
        { get; private set; }


        /// <summary>
        /// ReverseVignette（逆フィルターを使用した周辺光量低下）
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage ReverseVignetteImage
        { get; private set; }


        /// <summary>
        /// ReverseHighlight（逆フィルター使用による照度アップ）
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage ReverseHighlightImage
        { get; private set; }




        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FilterImageCreator()
        {
            if (_backBmp == null)
            {
                // UriToBitmap returns a 32bpp ARGB copy, so the bitmap stays usable after its
                // decoding streams are closed.
                _backBmp = UriToBitmap(new Uri(@"pack://application:,,,/Image/Filter/sample.png", UriKind.Absolute));
            }

            // プロジェクター解像度の分だけ，フィルター画像が必要
            _filterImage = new GrayImageData[ProjectorResolution.Table.Length];
            for (int i = 0; i < ProjectorResolution.Table.Length; i++)
            {
                ProjectorResolution reso = ProjectorResolution.Table[i];
                _filterImage[i] = new GrayImageData( reso.Width, reso.Height );
                // OpenCustomFilter builds its thumbnail through this alias, so it relies on
                // Default being one of the table entries.
                if (reso == ProjectorResolution.Default)
                {
                    _imageDataLuma = _filterImage[i];
                }
            }
        }


        /// <summary>
        /// BitmapからBitmapImageに変換
        /// </summary>
        /// <param name="_bitmap">Bitmap</param>
        /// <returns>BitmapImage</returns>
        private static System.Windows.Media.Imaging.BitmapImage BitmapToBitmapImage( System.Drawing.Bitmap _bitmap )
        {
            System.Windows.Media.Imaging.BitmapImage _bmpImg = new System.Windows.Media.Imaging.BitmapImage();

            using( MemoryStream ms = new MemoryStream() )
            {
                _bmpImg.BeginInit();
                // Save leaves the stream positioned at its end. Rewinding is needed, or the
                // decoder would read nothing.
                _bitmap.Save( ms, System.Drawing.Imaging.ImageFormat.Png );
                ms.Position = 0;
                _bmpImg.StreamSource = ms;
                // OnLoad makes EndInit decode the whole stream at once, which is what lets the
                // MemoryStream be disposed right after.
                _bmpImg.CacheOption = BitmapCacheOption.OnLoad;
                _bmpImg.EndInit();
            }

            return _bmpImg;
        }

        /// <summary>
        /// カスタムフィルター フルサイズ画像作成
        /// </summary>
        /// <param name="_filePath">ファイルパス</param>
        /// <param name="_isAutoLevel">レベル調整が必要か</param>
        public void OpenCustomFilter( string _filePath, bool _isAutoLevel )
        {
            // オリジナルサイズの画像読み込み
            GrayImageData masterImage = GrayImageData.Load( _filePath );

            // Levels are stretched once on the full-size picture, before any resizing, so every
            // resolution gets the same tonal mapping.
            if (_isAutoLevel)
            {
                masterImage.AdaptAutoLevel();
            }

            // プロジェクター解像度の分だけ，空のフィルター画像を生成して原画をペースト
            for (int i = 0; i < ProjectorResolution.Table.Length; i++)
            {
                ProjectorResolution reso = ProjectorResolution.Table[i];
                GrayImageData bigImage;
                // A picture that already fits is pasted at its own size rather than enlarged, and
                // the same object may serve several resolutions because CopyToCenter only reads
                // it. A larger picture is shrunk until it fits both bounds. The margins take the
                // mode of the pasted image's border pixels.
                if (masterImage.width <= reso.Width && masterImage.height <= reso.Height)
                {
                    // 縮小不要
                    bigImage = masterImage;
                }
                else
                {
                    // 縮小
                    bigImage = CreateResizeImageData( masterImage, reso.Width, reso.Height );
                }

                // フィルター画像
                //      注意：枠の色はフィルターの値を使う
                CopyToCenter( bigImage, _filterImage[i], CalcFrameGrayValue(bigImage) ); 
            }


            //--- 表示用サムネイル画像作成
            _thumbnailDataLuma = CreateResizeImageData( _imageDataLuma, FILTER_THUMBNAIL_WIDTH_MAX, FILTER_THUMBNAIL_HEIGHT_MAX );

            // The source thumbnail and the four previews come from one shared thumbnail, so they
            // all have the same size.
            ResizeImage = CreateSourceThumbnail( _thumbnailDataLuma );

            // フィルター画像
            VignetteImage = CreateFilterImage( _thumbnailDataLuma, EffectMode.vignette );
            ReverseHighlightImage = CreateFilterImage( _thumbnailDataLuma, EffectMode.reverseHighlight );
            HighlightImage = CreateFilterImage( _thumbnailDataLuma, EffectMode.highlight );
            ReverseVignetteImage = CreateFilterImage( _thumbnailDataLuma, EffectMode.reverseVignette );
        }

        /// <summary>
        /// Scales src uniformly by the smaller of the two ratios, so the result fits the box with
        /// its aspect kept. For example, 4000x3000 into 1920x1080 gives ratios 0.48 and 0.36, so
        /// 0.36 is used and the result is 1440x1080. A src smaller than the box is enlarged.
        /// </summary>
        private static GrayImageData CreateResizeImageData( GrayImageData src, int maxWidth, int maxHeight )
        {
            double scaleW = ((double)maxWidth) / src.width;
            double scaleH = ((double)maxHeight) / src.height;
            double scale = Math.Min( scaleW, scaleH );

            // Gray8 has one byte per pixel, so the stride passed is just width, matching the
            // unpadded gray array. The result size is read back from the transformed bitmap rather
            // than computed here.
            TransformedBitmap tb = new TransformedBitmap( 
                BitmapSource.Create( src.width, src.height, 0, 0, PixelFormats.Gray8,	null, src.gray, src.width ),
                new ScaleTransform( scale, scale ) );

            GrayImageData data = new GrayImageData( tb.PixelWidth, tb.PixelHeight );
            tb.CopyPixels( data.gray, data.width, 0 );

            return data;
        }

        /// <summary>
        /// Returns the most frequent gray value among the one-pixel border of src, counting each
        /// border pixel once. Full top and bottom rows are counted, then the left and right columns
        /// without their corners; a 3x3 image counts its 8 outer pixels and skips the center. Only
        /// a strictly larger count replaces the mode, so ties go to the darker value.
        /// </summary>
        private byte CalcFrameGrayValue( GrayImageData src )
        {
            int[] m_hist = new int[FILTER_THUMBNAIL_WIDTH_MAX];

            // 上下左右 1px をヒストグラムに追加
            // 上端1行
            for (int i = 0; i < src.width; i++)
            {
                m_hist[src.gray[i]]++;
            }
            // A single-row image has only its top row counted, so that row is not counted a second
            // time as the bottom row.
            if (src.height >= 2)
            {
                // Index of the first pixel of the bottom row. It also bounds the column loops, so
                // they stop above that row and skip the bottom corners.
                int pixcount = src.width * (src.height - 1);
                // 下端1行
                for (int i = pixcount; i < src.gray.Length; i++)
                {
                    m_hist[src.gray[i]]++;
                }
                // 左端1列
                for (int i = src.width; i < pixcount; i += src.width)
                {
                    m_hist[src.gray[i]]++;
                }

                // 右端1列
                if(src.width >= 2)
                { 
                    // 2*width-1 is the last pixel of the second row, and stepping by width walks
                    // down the right edge.
                    for (int i = 2 * src.width - 1; i < pixcount; i += src.width)
                    {
                        m_hist[src.gray[i]]++;
                    }
                }
            }

            // 最頻値（モード）を探す
            int maxCount = 0;
            int modeValue = 0;
            for (int i = 0; i < FILTER_THUMBNAIL_WIDTH_MAX; i++)
            {
                if (m_hist[i] > maxCount)
                {
                    maxCount = m_hist[i];
                    modeValue = i;
                }
            }

            return (byte)modeValue;
        }

        /// <summary>
        /// Writes src centered into dst and fills the rest with bgGray; src must be no larger than
        /// dst in either dimension. Offsets are rounded down, so an odd margin leaves its extra
        /// pixel below or to the right. For example, 1280x795 into 1280x800 leaves 2 rows above and
        /// 3 below.
        /// </summary>
        private static void CopyToCenter( GrayImageData src, GrayImageData dst, byte bgGray )
        {
            // Same size: a plain copy, with no background to paint.
            if (src.width == dst.width && src.height == dst.height)
            {
                Array.Copy( src.gray, dst.gray, src.gray.Length );
                return;
            }

            // dst を背景色で埋める
            for (int i = 0; i < dst.gray.Length; i++)
            {
                dst.gray[i] = bgGray;
            }

            int offy = (dst.height - src.height) / 2;
            // Equal widths make the rows contiguous in both buffers, so one block copy starting at
            // row offy is enough.
            if (src.width == dst.width)
            {
                Array.Copy( src.gray, 0, dst.gray, offy * dst.width, src.width * src.height );
                return;
            }

            int srci = 0;
            // Start of the first target row plus the left margin; for example, 1000 wide into 1280
            // gives 140. Each later row starts one dst.width further on.
            int dsti = offy * dst.width + (dst.width - src.width) / 2;
            for (int i = 0; i < src.height; i++)
            {
                Array.Copy( src.gray, srci, dst.gray, dsti, src.width );
                srci += src.width;
                dsti += dst.width;
            }
        }

        /// <summary>
        /// ソース画像サムネイル作成
        /// </summary>
        /// <param name="thumbnail">サムネイルデータ</param>
        /// <returns>ソース画像</returns>
        private static BitmapImage CreateSourceThumbnail( GrayImageData thumbnail )
        {
            int w = thumbnail.width;
            int h = thumbnail.height;
            byte[] gray = thumbnail.gray;

            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap( w, h, System.Drawing.Imaging.PixelFormat.Format24bppRgb ))
            {
                var data = bmp.LockBits( new System.Drawing.Rectangle( 0, 0, w, h ),
                                        System.Drawing.Imaging.ImageLockMode.WriteOnly,
                                        System.Drawing.Imaging.PixelFormat.Format24bppRgb );
                // The lock is write-only, so the managed buffer starts zeroed instead of copying
                // the bitmap bits. CopyTo writes it back in one go.
                var dataDst = new BitmapDataManaged( data, false );

                int srci = 0;
                for (int y = 0; y < h; y++)
                {
                    // Rows start at multiples of Stride, which can exceed 3*w because GDI+ pads
                    // rows to 4 bytes. For example, w=255 gives 765 pixel bytes and a stride of
                    // 768.
                    int dsti = y * dataDst.Stride;

                    for (int x = 0; x < w; x++)
                    {
                        byte g = gray[srci++];
                        dataDst.Data[dsti++] = g;
                        dataDst.Data[dsti++] = g;
                        dataDst.Data[dsti++] = g;
                    }
                }

                // The bits must be written back before UnlockBits, or the drawn pixels never reach
                // the bitmap.
                dataDst.CopyTo( ref data );
                bmp.UnlockBits( data );

                return BitmapToBitmapImage( bmp );
            }
        }

        /// <summary>
        /// Builds one preview: a mask made from the thumbnail, drawn over the shared background,
        /// then converted to a BitmapImage. Both intermediate GDI+ bitmaps are disposed once the
        /// conversion has produced its own copy.
        /// </summary>
        private BitmapImage CreateFilterImage( GrayImageData imgData, EffectMode _mode )
        {
            using (var maskBmp = CreateMaskBitmap( imgData, _mode )) 
            { 
                using (var filterBmp = CreateOverlayBitmap( maskBmp ))
                {
                    return BitmapToBitmapImage( filterBmp );
                }
            }
        }

        /// <summary>
        /// UriからBitmapへ
        /// </summary>
        /// <param name="_uri">URI</param>
        /// <returns>Bitmap</returns>
        private System.Drawing.Bitmap UriToBitmap( Uri _uri )
        {
            // WPF decodes the packaged resource, and re-encoding it as BMP into memory gives
            // System.Drawing a stream it can read.
            System.Windows.Media.Imaging.BitmapImage _bitmapImage = new BitmapImage( _uri );

            using (MemoryStream memStm = new MemoryStream())  //MemoryStreamクラスのインスタンスを作成
            {
                System.Windows.Media.Imaging.BmpBitmapEncoder _bmpEncoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();  //BmpBitmapEncoderクラスのインスタンスを作成
                _bmpEncoder.Frames.Add( System.Windows.Media.Imaging.BitmapFrame.Create( _bitmapImage ) );  //BmpBitmapEncoderに_bitmapImageを設定
                _bmpEncoder.Save( memStm );  //Streamに保存

                using (System.Drawing.Bitmap bmp1 = new System.Drawing.Bitmap( memStm ))  //Bitmapにストリームを渡し、bmp1を新規作成
                {
                    // Drawing into a new bitmap yields a 32bpp ARGB copy that does not depend on
                    // memStm. The stream and bmp1 can therefore be disposed when the method
                    // returns.
                    System.Drawing.Bitmap returnBmp =
                        new System.Drawing.Bitmap( bmp1.Width, bmp1.Height,
                                                    System.Drawing.Imaging.PixelFormat.Format32bppArgb );  //returnBmpにbmp1の値を描画

                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage( returnBmp ))
                    {
                        g.DrawImage( bmp1, 0, 0, bmp1.Width, bmp1.Height );
                    }

                    return returnBmp;  //returnBmpを返す
                }
            }
        }

        /// <summary>
        /// ネガ⇔ポジ反転
        /// </summary>
        /// <param name="_data">処理対象のイメージデータ</param>
        private void ConvertNegativePositive( ref byte[] _data )
        {
            // Inverts in place, so 200 becomes 55, and applying it twice restores the data.
            for (int i = 0; i < _data.Length; i++)
            {
                _data[i] = (byte)( 255 - _data[i] );
            }
        }

        /// <summary>
        /// マスク画像の作成
        /// </summary>
        /// <param name="_thumbnailDataLuma">サムネイル画像</param>
        /// <param name="_mode">フィルター画像のタイプ</param>
        /// <returns>作成した画像</returns>
        private System.Drawing.Bitmap CreateMaskBitmap( GrayImageData _thumbnailDataLuma, EffectMode _mode )
        {
            // Every mask pixel is solid black (g=0) or solid white (g=255); only its alpha follows
            // the filter value.
            int w = _thumbnailDataLuma.width;
            int h = _thumbnailDataLuma.height;
            // Works on a copy, so the inversion for the reverse modes leaves the caller's
            // thumbnail intact for the other previews.
            var src = new GrayImageData( _thumbnailDataLuma );

            byte g;
            // Vignette is black with alpha 255-v, so a white filter pixel is fully transparent and
            // a black one fully opaque. Highlight is white with alpha v. The reverse modes invert
            // v first, so reverseVignette turns 200 into 55, which becomes alpha 200.
            switch (_mode)
            {
                case EffectMode.vignette:
                    g = 0; 
                    break;
                case EffectMode.reverseVignette:
                    ConvertNegativePositive( ref src.gray );
                    g = 0;
                    break;

                case EffectMode.highlight:
                    g = 255; 
                    break;
                case EffectMode.reverseHighlight:
                    ConvertNegativePositive( ref src.gray );
                    g = 255;
                    break;

                // Any other mode renders like vignette.
                default:
                    g = 0;
                    break;
            }

            var bmp = new System.Drawing.Bitmap( w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb );
            var data = bmp.LockBits( new System.Drawing.Rectangle( 0, 0, w, h ),
                                     System.Drawing.Imaging.ImageLockMode.WriteOnly,
                                     System.Drawing.Imaging.PixelFormat.Format32bppArgb );
            var dataDst = new BitmapDataManaged( data, false );

            int srci = 0;
            for (int y = 0; y < h; y++)
            {
                int dsti = y * dataDst.Stride;

                for (int x = 0; x < w; x++)
                {
                    byte a = src.gray[srci++];
                    // 32bpp ARGB is laid out in memory as blue, green, red, alpha, so the fourth
                    // byte of each pixel is the alpha.
                    dataDst.Data[dsti++] = g;
                    dataDst.Data[dsti++] = g;
                    dataDst.Data[dsti++] = g;
                    dataDst.Data[dsti++] = g == 0 ? (byte)( 255 - a ) : a;
                }
            }

            dataDst.CopyTo( ref data );
            bmp.UnlockBits( data );

            return bmp;
        }

        /// <summary>
        /// 背景画像にマスク画像を重ねた画像の作成
        /// </summary>
        /// <param name="imgOverlay">マスク画像</param>
        /// <returns>作成した画像</returns>
        private System.Drawing.Bitmap CreateOverlayBitmap( System.Drawing.Bitmap imgOverlay )
        {
            // Draws _backBmp stretched to the mask's size, then the mask on top. GDI+ blends by
            // the mask's alpha, so transparent mask pixels leave the background visible.
            int w = imgOverlay.Width;
            int h = imgOverlay.Height;

            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap( w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb );

            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage( bmp ))
            {
                g.DrawImage( _backBmp, 0, 0, w, h );
                g.DrawImage( imgOverlay, 0, 0, w, h );
            }

            return bmp;
        }


        /// <summary>
        /// データ書き出し
        /// </summary>
        /// <param name="projectorFolder">USBメモリパス</param>
        /// <param name="filter">フィルターデータ</param>
        public void Export( string projectorFolder, CustomFilter filter )
        {
            // Writes each canvas exactly as OpenCustomFilter left it. Previews are re-rendered
            // from each resolution's own canvas, since margins can differ per resolution, instead
            // of reusing the display thumbnail.
            for (int resID = 0; resID < ProjectorResolution.Table.Length; resID++)
            {
                ProjectorResolution reso = ProjectorResolution.Table[resID];
                var masterImage = _filterImage[resID];
                masterImage.SaveBinaryFile(
                    FilterUserShapeData.GetBinaryFileName(
                        projectorFolder, filter.CustomID, reso ) );

                GrayImageData thumbnailDataLuma = CreateResizeImageData( masterImage, FILTER_THUMBNAIL_WIDTH_MAX, FILTER_THUMBNAIL_HEIGHT_MAX );
                BitmapImage vignetteImage   = CreateFilterImage( thumbnailDataLuma, EffectMode.vignette );
                BitmapImage reHighlightImage= CreateFilterImage( thumbnailDataLuma, EffectMode.reverseHighlight );
                BitmapImage highlightImage  = CreateFilterImage( thumbnailDataLuma, EffectMode.highlight );
                BitmapImage reVignetteImage = CreateFilterImage( thumbnailDataLuma, EffectMode.reverseVignette );

                // Previews go in the order vignette, reverse vignette, highlight, reverse
                // highlight, the same order in which Import assigns thumbA through thumbD.
                FilterUserShapeData.SaveThumbnails(
                    projectorFolder, filter.CustomID, reso,
                    vignetteImage, reVignetteImage, highlightImage, reHighlightImage );
            }

            // Called only after every resolution has been written. Export itself leaves the
            // display properties unchanged.
            filter.SetImages( this );
        }


        /// <summary>
        /// Restores only the display properties. The source thumbnail is rebuilt from the binary
        /// file, whose header must match resolution or LoadBinaryFile throws. The four previews are
        /// read from the saved images. _filterImage is not touched.
        /// </summary>
        public void Import( string binFilePath, ProjectorResolution resolution, string thumbA, string thumbB, string thumbC, string thumbD )
        {
            var imgData = new GrayImageData( resolution.Width, resolution.Height );
            imgData.LoadBinaryFile( binFilePath );

            ResizeImage = CreateSourceThumbnail( CreateResizeImageData( imgData, FILTER_THUMBNAIL_WIDTH_MAX, FILTER_THUMBNAIL_HEIGHT_MAX ) );
            VignetteImage = OpenBitmapImagePath( thumbA );
            ReverseVignetteImage = OpenBitmapImagePath( thumbB );
            HighlightImage = OpenBitmapImagePath( thumbC );
            ReverseHighlightImage = OpenBitmapImagePath( thumbD );
        }

        /// <summary>
        /// OnLoad decodes the file during EndInit, so the FileStream is closed afterwards and the
        /// file is not held open.
        /// </summary>
        private static BitmapImage OpenBitmapImagePath( string _path )
        {
            BitmapImage _bitmapImage = new BitmapImage();
            using( FileStream fs = File.OpenRead( _path ) )
            {
                _bitmapImage.BeginInit();
                _bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                _bitmapImage.StreamSource = fs;
                _bitmapImage.EndInit();
            }
            return _bitmapImage;
        }


        /// <summary>
        /// 指定されたファイルの拡張子がJPEG, PNG, BMPかつ
        /// サイズが8192x8192以内かチェックする
        /// </summary>
        /// <param name="_path">ファイルパス</param>
        /// <returns>True:指定拡張子かつ8192x8192以内 / False:</returns>
        public static bool CheckFormat(string _path)
        {
            if(_path == null)
            {
                return false;
            }

            // A decoding or file error, a format other than JPEG, PNG or BMP, or a side outside 1
            // to 8192 all give false. Exceptions are logged rather than passed on.
            try
            {
                using(System.Drawing.Image image = System.Drawing.Image.FromFile(_path))
                {
                    // サポートしている画像フォーマットチェック
                    if( !image.RawFormat.Equals( System.Drawing.Imaging.ImageFormat.Jpeg ) &&
                        !image.RawFormat.Equals( System.Drawing.Imaging.ImageFormat.Png ) &&
                        !image.RawFormat.Equals( System.Drawing.Imaging.ImageFormat.Bmp ))
                    {
                        return false;
                    }

                    // 最大画像サイズチェック
                    if (image.Width < 1 || image.Width > FilterImageCreator.MAX_SUPPORT_WIDTH ||
                        image.Height < 1 || image.Height > FilterImageCreator.MAX_SUPPORT_HEIGHT)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch(Exception ex)
            {
                App.LogException(ex);
                return false;
            }
        }


        /// <summary>
        /// Managed copy of a locked GDI+ bitmap's bits, always stored top row first with a positive
        /// stride, whatever the sign of the native stride. Data is Stride*Height bytes including
        /// row padding. When copySrc is false, it starts zeroed and is filled by the caller, then
        /// written back with CopyTo.
        /// </summary>
        class BitmapDataManaged
        {
            public int Width { get; }
            public int Height { get; }
            public int Stride { get; }
            public byte[] Data { get; }

            public BitmapDataManaged( System.Drawing.Imaging.BitmapData bmpData, bool copySrc )
            {
                Width = bmpData.Width;
                Height = bmpData.Height;
                Stride = Math.Abs( bmpData.Stride );

                Data = new byte[ Stride * Height ];
                if (copySrc)
                {
                    if (bmpData.Stride >= 0)
                    {
                        System.Runtime.InteropServices.Marshal.Copy( bmpData.Scan0, Data, 0, Data.Length );
                    }
                    else
                    {
                        // A negative stride means each following row lies at a lower address than
                        // the one before, starting from Scan0. Rows are therefore copied one at a
                        // time while the pointer walks backwards.
                        IntPtr bmpptr = bmpData.Scan0;
                        int lineBase = -bmpData.Stride;
                        int managedBase = 0;
                        for (int y = 0; y < bmpData.Height; y++)
                        {
                            System.Runtime.InteropServices.Marshal.Copy( bmpptr, Data, managedBase, lineBase );
                            managedBase += lineBase;
                            bmpptr -= lineBase;
                        }
                    }
                }
            }

            private bool IsCompatible( System.Drawing.Imaging.BitmapData bmpData )
            {
                return Width == bmpData.Width && Height == bmpData.Height && Stride == Math.Abs( bmpData.Stride );
            }

            /// <summary>
            /// Mirror of the constructor's copy. The bitmap must still be locked, and its size and
            /// stride must match those Data was built from.
            /// </summary>
            public void CopyTo( ref System.Drawing.Imaging.BitmapData bmpData )
            {
                if (bmpData.Stride >= 0)
                {
                    System.Runtime.InteropServices.Marshal.Copy( Data, 0, bmpData.Scan0, Data.Length );
                }
                else
                {
                    IntPtr bmpptr = bmpData.Scan0;
                    int lineBase = -bmpData.Stride;
                    int managedBase = 0;
                    for (int y = 0; y < bmpData.Height; y++)
                    {
                        System.Runtime.InteropServices.Marshal.Copy( Data, managedBase, bmpptr, lineBase );
                        managedBase += lineBase;
                        bmpptr -= lineBase;
                    }
                }
            }
        }
    }
}
