/*
 * Builds soft-edged masks, an ellipse or a rounded rectangle whose border fades from black to
 * white, as one byte per pixel in MaskPixels. CreateMask picks the shape and blur share from a
 * shape ID. The Render methods draw nested gray shapes into a RenderTargetBitmap of about half the
 * device size and copy its BGRA pixels to _srcPixels. FilterImage then smooths those pixels with a
 * 15-tap fixed-point Gaussian and maps them through LutTbl into MaskPixels. The mirror and expand
 * helpers fill the rest of a mask by copying computed rows and columns. The canvas, source buffer
 * and MaskPixels are reused by every call, so one instance cannot build two masks at the same
 * time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ContentsManagementApp.Common;
using ContentsManagementApp.ViewModel;

namespace ContentsManagementApp.Model
{
    // 高画質モード用マスク画像の作成 (PresetMaskCreator)
    public partial class PresetMaskCreator
    {
        /// <summary>
        /// Allocated once at full device size and overwritten by every CreateMask;
        /// PresetMaskPresenter reads this same array.
        /// </summary>
        public byte[] MaskPixels { get; private set; }      // マスク画像バッファ
        /// <summary>
        /// Equal to the device width, so row y always starts at y * MaskStride whatever mask size
        /// is requested.
        /// </summary>
        public readonly int MaskStride;                     // マスク画像のストライド
        /// <summary>
        /// Stays -1 until the first CreateMask.
        /// </summary>
        public int ShapeId { get; private set; } = -1;      // マスク画像の形状
        public int MaskWidth { get; private set; }          // マスク画像の横幅
        public int MaskHeight { get; private set; }         // マスク画像の高さ

        /// <summary>
        /// 15x15 kernel; the render buffer is FilterTap - 1 pixels wider and taller than half the
        /// device so the kernel window stays inside it.
        /// </summary>
        private const int FilterTap = 15;               // フィルタのタップ数(画像上下左右のマージン)
        private const int HalfTap = 7;                  // フィルタのタップ数/2（切り捨て)(画像上下左右のマージン/2)
        /// <summary>
        /// Both Render methods shrink the drawn shape by 2 * HalfTapMod = 16 pixels in each
        /// dimension.
        /// </summary>
        private const int HalfTapMod = 8;               // フィルタのタップ数/2（切り上げ）(画像上下左右のマージン/2)
        /// <summary>
        /// RenderRectangle starts at MinCornerR + depth and loses one pixel of radius per gray
        /// ring.
        /// </summary>
        private const int MinCornerR = 12;              // ぼかし後の角丸矩形の角の半径最小値

        private readonly int RenderWidth;   // 描画バッファの幅
        private readonly int RenderHeight;  // 描画バッファの高さ

        private RenderTargetBitmap _canvas; // 描画先ビットマップ
        private byte[] _srcPixels;  // １チャンネル(unit8)の描画済み画像バッファ
        /// <summary>
        /// FilterImage reads only columns 0 to 7 of each row and mirrors them onto columns 8 to 14.
        /// </summary>
        private int[,] _mat = new int[FilterTap, FilterTap];    // ガウシアンフィルタの行列(固定小数点数 1/65535)

        // 白と黒の間のカラーバリエーション
        private SolidColorBrush[] GrayBrushList;

        /// <summary>
        /// All buffers are sized from the device once, so every mask size passed later has to fit
        /// within them.
        /// </summary>
        public PresetMaskCreator(int devWidth, int devHeight)
        {
            // 出力バッファ
            MaskPixels = new byte[devWidth * devHeight];
            MaskStride = devWidth;

            // 中間処理用のバッファサイズ
            RenderWidth = (devWidth / 2) + FilterTap - 1;
            // Half the device plus the kernel margin: a 1920x1080 device gives a 974x554 canvas.
            RenderHeight = (devHeight / 2) + FilterTap - 1;
            _canvas = new RenderTargetBitmap(RenderWidth, RenderHeight, 96, 96, PixelFormats.Pbgra32);
            // Four bytes per pixel, matching the Pbgra32 layout that CopyPixels writes.
            _srcPixels = new byte[RenderWidth * RenderHeight * 4];

            CreateFilterMatrix();

            // One frozen brush per gray level, built once so drawing the rings allocates no
            // brushes.
            GrayBrushList = new SolidColorBrush[256];
            for (int v = 0; v < 256; v++)
            {
                byte gray = (byte)v;
                GrayBrushList[v] = new SolidColorBrush(System.Windows.Media.Color.FromRgb(gray, gray, gray));
                GrayBrushList[v].Freeze();
            }
        }

        /// <summary>
        /// マスク作成
        /// </summary>
        /// <param name="shapeId">形状ID</param>
        /// <param name="width">画像の横幅</param>
        /// <param name="height">画像の高さ</param>
        public void CreateMask(int shapeId, int width, int height)
        {
            ShapeId = shapeId;
            MaskWidth = width;
            MaskHeight = height;
            // Shape IDs start at 1: IDs 1-3 select ellipses and 4-6 rounded rectangles; any other
            // ID indexes outside the tables and throws.
            int id = shapeId - 1;
            if (id < CircleBlurPercent.Length)
            {
                CreateCircleMask(width, height, CircleBlurPercent[id]);
                return;
            }
            id -= CircleBlurPercent.Length;
            CreateRectangleMask(width, height, RectangleBlurPercent[id]);
        }

        static readonly double[] CircleBlurPercent =     // 楕円のエッジのぼかしの割合 (ソフトモード)
        {
            0.75, 18.75, 48.75   // [0m], [0.5m], [2m] のときの割合
        };

        static readonly double[] RectangleBlurPercent = // 矩形のエッジのぼかしの割合 (ソフトモード)
        {
            0.75, 18.75, 31.25   // [0m], [0.5m], [2m] のときの割合
        };

        /// <summary>
        /// 楕円マスクの作成
        /// </summary>
        /// <param name="width">画像の横幅</param>
        /// <param name="height">画像の高さ</param>
        /// <param name="blurPercent">ぼかし部分の割合</param>
        private void CreateCircleMask(int width, int height, double blurPercent)
        {
            int width1x = (width + 1) / 2;
            int height1y = (height + 1) / 2;
            // Blur depth in pixels, rounded: an 800x600 mask at 18.75 percent gives 600 * 0.1875 +
            // 0.5 = 113.
            int depth = (int)(Math.Min(width, height) * blurPercent / 100 + 0.5);  // 楕円両端から内側に向かっての深さ(点数)

            // 楕円を描く
            RenderCircle(width, height, depth);

            // 内側のぼかしを補正 filterWidth < devWidth を仮定
            if (depth > 200)
            {
                // 1ライン(width)のピクセル数から逆算し、スレッド処理するか否かを決定
                int halfy = height1y / 2;
                // For deep blurs the top half is split in two: with height 600, height1y is 300,
                // so a pool task takes the first 150 rows and this thread the other 150, and Wait
                // joins them before the mirror step.
                Task task = Task.Run(() => DoFilterCircleMask(width, 0, halfy));
                DoFilterCircleMask(width, halfy, height1y - halfy);
                task.Wait();
            }
            else
            {
                DoFilterCircleMask(width, 0, height1y);
            }

            // 上下反転
            FlipImageY(width, height, MaskPixels, MaskStride);
        }

        /// <summary>
        /// 楕円を描いて、_srcPixelsバッファに格納
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="depth"></param>
        private void RenderCircle(int width, int height, int depth)
        {
            // Drawing starts FilterTap pixels in, leaving a black margin around the shape for the
            // filter window.
            int xx = FilterTap;
            int yy = FilterTap;
            double width1x = width - (HalfTapMod * 2);
            double height1y = height - (HalfTapMod * 2);
            // width1x is the drawn ellipse width here, 16 pixels less than the mask width.
            Point center = new Point(xx + width1x / 2.0, yy + height1y / 2.0);

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                // The whole canvas is painted black first because the bitmap is reused between
                // masks.
                drawingContext.DrawRectangle(Brushes.Black, null, new Rect(0, 0, RenderWidth, RenderHeight));
                byte prevGray = 0;
                for (int i = 1; i <= depth; i++)
                {
                    // Each ring is one pixel smaller per side and brighter: with depth 3 the grays
                    // are 63, 127 and 191, followed by the white core.
                    byte gray = (byte)(0xff * i / (depth + 1));
                    // Gray values already drawn are skipped, which only happens once depth exceeds
                    // 255, and rings stop once the shape has shrunk to nothing.
                    if (gray != prevGray && width1x > 0 && height1y > 0)
                    {
                        drawingContext.DrawEllipse(GrayBrushList[gray], null, center, width1x / 2.0, height1y / 2.0);
                        prevGray = gray;
                    }
                    width1x -= 2;
                    height1y -= 2;
                }
                if (width1x > 0 && height1y > 0)
                {
                    drawingContext.DrawEllipse(Brushes.White, null, center, width1x / 2.0, height1y / 2.0);
                }
            }

            _canvas.Render(drawingVisual);
            // Only the first byte of each 4-byte pixel is later read by FilterImage.
            _canvas.CopyPixels(_srcPixels, RenderWidth * 4, 0);
        }

        /// <summary>
        /// 角丸矩形(楕円)を描いて、_srcPixelsバッファに格納
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="depth"></param>
        private void RenderRectangle(int width, int height, int depth)
        {
            double xx = FilterTap;
            double yy = FilterTap;
            double width1x = width - (HalfTapMod * 2);
            double height1y = height - (HalfTapMod * 2);
            // The radius shrinks with each ring so the nested rectangles stay concentric.
            double cornerR = MinCornerR + depth;

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawRectangle(Brushes.Black, null, new Rect(0, 0, RenderWidth, RenderHeight));
                byte prevGray = 0;
                for (int i = 1; i <= depth; i++)
                {
                    byte gray = (byte)(0xFF * i / (depth + 1));
                    if (gray != prevGray && width1x > 0 && height1y > 0)
                    {
                        drawingContext.DrawRoundedRectangle(GrayBrushList[gray], null, new Rect(xx, yy, width1x, height1y), cornerR, cornerR);
                        prevGray = gray;
                    }
                    xx += 1;
                    yy += 1;
                    cornerR -= 1;
                    width1x -= 2;
                    height1y -= 2;
                }
                if (width1x > 0 && height1y > 0)
                {
                    // The white core uses MinCornerR rather than the remaining radius, so its
                    // corners are fixed.
                    drawingContext.DrawRoundedRectangle(Brushes.White, null, new Rect(xx, yy, width1x, height1y), MinCornerR, MinCornerR);
                }
            }

            _canvas.Render(drawingVisual);
            _canvas.CopyPixels(_srcPixels, RenderWidth * 4, 0);
        }

        /// <summary>
        /// _srcPixels → MaskPixels にガウシアンフィルタをかけて、LUTを参照し、MaskPixelsに格納
        /// </summary>
        /// <param name="width">MaskPixels上の横幅</param>
        /// <param name="height">MaskPixels上の高さ</param>
        /// <param name="src">_srcPixels(描画済み画像データ)</param>
        /// <param name="srcStride">_srcPixelsのストライド</param>
        /// <param name="dst">MaskPixels(マスク用画像データ)</param>
        /// <param name="dstStride">MaskPixelsのストライド</param>
        /// <param name="pMat">matデータ</param>
        /// <param name="lut">LUT</param>
        unsafe private void FilterImage(int width, int height,
                                        byte* src, int srcStride, byte* dst, int dstStride,
                                        int* pMat, byte* lut)
        {
            // Byte offset of the sample 14 rows down and 14 pixels right of the window start; it
            // is used to find the leading black run.
            int offset = srcStride * (FilterTap - 1) + 4 * (FilterTap - 1);
            for (int y = 0; y < height; y++)
            {
                // src and dst move to the next row straight away, so eSrc and pDst walk the
                // current row on their own.
                byte* eSrc = src;
                byte* pDst = dst;
                byte* eDst = pDst + width;
                src += srcStride;
                dst += dstStride;
                //=== src画像が黒なら dst を黒にセット
                for ( ; pDst < eDst; pDst++)
                {
                    // Leading pixels whose tested sample is 0 are written as 0 without filtering.
                    if (eSrc[offset] != 0)
                    {
                        break;
                    }
                    eSrc += 4;
                    *pDst = 0;
                }
                for ( ; pDst < eDst; pDst++)
                {
                    byte* pSrc = eSrc;
                    int* pM = pMat;
                    int val = 0;
                    // Mirroring the 8 loaded weights relies on the left-right symmetric kernel
                    // that CreateFilterMatrix builds; pSrc steps 4 bytes per pixel and one stride
                    // per kernel row.
                    for (int i = 0; i < FilterTap; i++)
                    {
                        int mat0 = pM[0];
                        int mat1 = pM[1];
                        int mat2 = pM[2];
                        int mat3 = pM[3];
                        int mat4 = pM[4];
                        int mat5 = pM[5];
                        int mat6 = pM[6];
                        int mat7 = pM[7];
                        val += *pSrc * mat0
                            + pSrc[1 * 4] * mat1
                            + pSrc[2 * 4] * mat2
                            + pSrc[3 * 4] * mat3
                            + pSrc[4 * 4] * mat4
                            + pSrc[5 * 4] * mat5
                            + pSrc[6 * 4] * mat6
                            + pSrc[7 * 4] * mat7
                            + pSrc[8 * 4] * mat6
                            + pSrc[9 * 4] * mat5
                            + pSrc[10 * 4] * mat4
                            + pSrc[11 * 4] * mat3
                            + pSrc[12 * 4] * mat2
                            + pSrc[13 * 4] * mat1
                            + pSrc[14 * 4] * mat0;
                        pSrc += srcStride;
                        pM += FilterTap;
                    }
                    // The weights sum to 0x10000, so an all-white window gives 255 * 0x10000,
                    // which rounds back to 255.
                    val = (val + 0x8000) / 0x10000; // 1/65535 固定小数点
                    byte a;
                    // Once the value reaches 255, or the table maps it to 255, the rest of the row
                    // is filled white without filtering, so the code relies on values not falling
                    // again further along the row.
                    if (val >= 255 || (a = lut[val]) == 255)
                    {
                        //=== src画像が白なら dst を白にセット
                        for ( ; pDst < eDst; pDst++)
                        {
                            *pDst = 0xff;
                        }
                        break;
                    }
                    *pDst = a;
                    eSrc += 4;
                }
            }
        }

        /// <summary>
        /// 左右反転 (MaskPixelsバッファに適用 x0-x1平面)
        /// </summary>
        /// <param name="width_full"></param>
        /// <param name="height"></param>
        /// <param name="buf"></param>
        /// <param name="stride"></param>
        unsafe private void FlipImageX(int width_full, int height, byte* buf, int stride)
        {
            // Copies each row's left half, mirrored, onto its right half; for odd widths the
            // middle pixel stays as it is.
            int halfx = width_full / 2;
            int ofs = 0;
            for (int y = 0; y < height; y++)
            {
                byte* sPix = buf + ofs;
                byte* ePix = sPix + width_full - 1;
                ofs += stride;
                for (int x = 0; x < halfx; x++)
                {
                    *ePix-- = *sPix++;
                }
            }
        }

        /// <summary>
        /// 上下反転 (MaskPixelsバッファに適用 y0-y1平面)
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height_full"></param>
        /// <param name="buf"></param>
        /// <param name="stride"></param>
        private void FlipImageY(int width, int height_full, byte[] buf, int stride)
        {
            int halfy = height_full / 2;
            int ofs0 = 0;
            int ofs1 = stride * (height_full - 1);
            for (int y = 0; y < halfy; y++)
            {
                // Row y is copied to row height_full-1-y, which mirrors the top half onto the
                // bottom; with height 600, row 0 goes to 599 and row 299 to 300.
                Buffer.BlockCopy(buf, ofs0, buf, ofs1 - ofs0, width);
                ofs0 += stride;
            }
        }

        /// <summary>
        /// 角丸矩形マスク(MaskPixels)の境界(x1成分)をぼかし処理
        /// </summary>
        /// <param name="filterR">フィルタのタップ数</param>
        /// <param name="width">マスク画像の幅</param>
        /// <param name="buf">マスク画像のバッファ(MaskPixels)</param>
        /// <param name="stride">マスク画像のストライド</param>
        unsafe private void ExpandRectangeX(int filterR, int width, byte* buf, int stride)
        {
            for (int i = 0; i < filterR; i++)
            {
                // In each of the first filterR rows, the value at column filterR-1 is repeated
                // through column width-1.
                byte* sPix = buf + filterR - 1;
                byte* ePix = buf + width;
                byte c = *sPix++;
                while (sPix < ePix)
                {
                    *sPix++ = c;
                }
                buf += stride;
            }
        }

        /// <summary>
        /// 角丸矩形マスク(MaskPixels)の境界(y1成分)をぼかし処理
        /// </summary>
        /// <param name="filterR">フィルタのタップ数</param>
        /// <param name="width">マスク画像の幅</param>
        /// <param name="height">マスク画像の高さ</param>
        /// <param name="buf">マスク画像のバッファ(MaskPixels)</param>
        /// <param name="stride">マスク画像のストライド</param>
        private void ExpandRectangleY(int filterR, int width, int height, byte[] buf, int stride)
        {
            int ofs0 = filterR * stride;
            // ofs1 stays on row filterR-1, so every row from filterR to height-1 becomes a copy of
            // that row.
            int ofs1 = ofs0 - stride;
            for (int y = filterR; y < height; y++)
            {
                Buffer.BlockCopy(buf, ofs1, buf, ofs0, width);
                ofs0 += stride;
            }
        }

        /// <summary>
        /// ガウシアンフィルタの作成
        /// </summary>
        private void CreateFilterMatrix()
        {
            double[,] dblMat = new double[FilterTap, FilterTap];
            double dblTotal = 0.0f;
            int totalVal;

            for (int y = 0; y < FilterTap; y++)
            {
                for (int x = 0; x < FilterTap; x++)
                {
                    // なんちゃってガウシアンフィルタ
                    double dval = Math.Exp(-(double)((x - HalfTap) * (x - HalfTap) + (y - HalfTap) * (y - HalfTap)) / (2 * 40 * 40)) / (40 * 40 * 2 * Math.PI);
                    // Sigma 40 against a half width of 7 makes the weights nearly flat: the corner
                    // exponent is -98/3200, about 0.97 of the center weight.
                    dblMat[y, x] = dval;
                    dblTotal += dval;
                }
            }

            totalVal = 0;
            for (int y = 0; y < FilterTap; y++)
            {
                for (int x = 0; x < FilterTap; x++)
                {
                    // Each weight becomes 16.16 fixed point with rounding; 225 near-equal weights
                    // come to about 65536/225 = 291 each.
                    int val = (int)(dblMat[y, x] * 0x10000 / dblTotal + 0.5);
                    if (val > 0xFFFF)
                    {
                        val = 0xFFFF;
                    }
                    _mat[y, x] = val;
                    totalVal += val;
                }
            }

            // 総和から計算したとき係数の総和が0xFFFFになるようにmat[].valの中心の値（val/[0x10000]))を調整
            _mat[HalfTap, HalfTap] = 0x10000 - (totalVal - _mat[HalfTap, HalfTap]);
        }

        /// <summary>
        /// FilterImage indexes this table with the rounded filter output from 0 to 254; an entry of
        /// 255 ends filtering for the rest of the row.
        /// </summary>
        static readonly byte[] LutTbl = // 10000 / (0xff^2 * (3.1416/2)) * ((0x100 - eDst[0]) * (0x100 - eDst[0]) + 0x7fff) を四捨五入した値
        {
            0, 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 23, 25, 27, 29, 31, 33, 35, 37, 38, 40, 42, 44, 46, 48, 49, 51, 53,
            55, 56, 58, 60, 62, 63, 65, 67, 69, 70, 72, 74, 75, 77, 79, 80, 82, 84, 85, 87, 89, 90, 92, 93, 95, 97, 98,
            100, 101, 103, 104, 106, 107, 109, 110, 112, 113, 115, 116, 118, 119, 121, 122, 124, 125, 127, 128, 129, 131,
            132, 134, 135, 136, 138, 139, 140, 142, 143, 144, 146, 147, 148, 150, 151, 152, 153, 155, 156, 157, 158, 160,
            161, 162, 163, 164, 166, 167, 168, 169, 170, 171, 173, 174, 175, 176, 177, 178, 179, 180, 181, 182, 184, 185,
            186, 187, 188, 189, 190, 191, 192, 193, 194, 195, 196, 197, 198, 199, 199, 200, 201, 202, 203, 204, 205, 206,
            207, 208, 208, 209, 210, 211, 212, 213, 213, 214, 215, 216, 217, 217, 218, 219, 220, 220, 221, 222, 223, 223,
            224, 225, 225, 226, 227, 227, 228, 229, 229, 230, 231, 231, 232, 232, 233, 234, 234, 235, 235, 236, 236, 237,
            237, 238, 238, 239, 239, 240, 240, 241, 241, 242, 242, 243, 243, 244, 244, 244, 245, 245, 246, 246, 246, 247,
            247, 247, 248, 248, 248, 249, 249, 249, 250, 250, 250, 250, 251, 251, 251, 251, 252, 252, 252, 252, 253, 253,
            253, 253, 253, 253, 254, 254, 254, 254, 254, 254, 254, 254, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255,
            255, 255
        };
    }
}
