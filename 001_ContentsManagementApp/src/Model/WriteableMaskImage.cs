/*
 * Extension methods that paint the effect mask onto a Pbgra32 WriteableBitmap by writing directly
 * to its back buffer. Clear fills a rectangle with one colour chosen by the effect mode. CopyImage
 * maps an 8-bit grey image through a 256-entry colour table and writes it at an offset. Both clip
 * the rectangle to the bitmap first, copy one row at a time with Marshal.Copy, and mark the area
 * dirty. The caller must hold the bitmap's lock around these calls, since AddDirtyRect throws
 * otherwise. Clear keeps its fill row and last mode in static fields shared by all calls.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;

using ContentsManagementApp.Common;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// 編集画面でマスクした部分を描くWritablebmpの拡張メソッド
    /// </summary>
    public static class WriteableMaskImage
    {
        /// <summary>
        /// Clear copies each row from this array, so a cleared width above 1920 pixels exceeds its
        /// length.
        /// </summary>
        static int[] BackgroundArray = null; // 塗りつぶし色の配列 各画素4バイトずつ(blue,green,red,alpha)を1920個
        /// <summary>
        /// Starts at the enum's default value; the array is refilled only when the mode passed to
        /// Clear differs from this value.
        /// </summary>
        static EffectMode BackgroundMode;    // 塗りつぶし用の色指定

        /// <summary>
        /// 指定された部分をクリアする
        /// </summary>
        /// <param name="image">クリアするWritableBitmap</param>
        /// <param name="mode">エフェクトの種類(塗りつぶし色の決定に使用)</param>
        /// <param name="xOrg">クリア開始positionX</param>
        /// <param name="yOrg">クリア開始positionY</param>
        /// <param name="width">クリア範囲width</param>
        /// <param name="height">クリア範囲height</param>
        public static void Clear(this WriteableBitmap image, EffectMode mode, int xOrg, int yOrg, int width, int height)
        {
            // 普通に作るといっぱい作ってしまうのでstaticで定義しない限り１回のみ初期化
            if (BackgroundArray == null)
            {
                // Allocated once and reused by every later call.
                BackgroundArray = new int[1920];
            }

            // Refilling only on a mode change avoids rewriting 1920 entries on every call.
            if (BackgroundMode != mode)
            {
                BackgroundMode = mode;
                int color;
                // A Pbgra32 pixel read as a little-endian int is 0xAARRGGBB, so 0xFF000000 is
                // opaque black.
                if (mode == EffectMode.vignette || mode == EffectMode.reverseHighlight)
                {
                    color = unchecked((int)0xFF000000);			// 黒(不透明)
                }
                else
                {
                    color = unchecked((int)0x00000000);			// ハイライトまたは領域表示、透明
                }
                if (mode == EffectMode.reverseHighlight)
                {
                    // 0xFF000000 + 0x00FFFFFF = 0xFFFFFFFF, which is opaque white.
                    color += 0x00FFFFFF;							// 背景白
                }

                for (int i = 0; i < BackgroundArray.Length; i++)
                {
                    BackgroundArray[i] = color;
                }
            }

            // Negative origins shrink the size by the overhang; for example xOrg -5 and width 20
            // become xOrg 0 and width 15.
            if (yOrg < 0)
            {
                height += yOrg;
                yOrg = 0;
            }
            if (xOrg < 0)
            {
                width += xOrg;
                xOrg = 0;
            }

            int iw = image.PixelWidth;
            int ih = image.PixelHeight;
            // An empty or fully off-bitmap rectangle returns before anything is written or marked
            // dirty.
            if (width <= 0 || height <= 0 || xOrg >= iw || yOrg >= ih)
            {
                return;
            }
            // The right and bottom edges are clipped so no row writes past the bitmap.
            if (xOrg + width > iw)
            {
                width = iw - xOrg;
            }
            if (yOrg + height > ih)
            {
                height = ih - yOrg;
            }
            // The stride can be larger than width*4, so each row is advanced by the stride, not by
            // the pixel count.
            int stride = image.BackBufferStride;
            // BackBuffer はメモリの先頭アドレスを指している
            IntPtr backBuffer = image.BackBuffer + yOrg * stride + xOrg * 4;
            for (int y = 0; y < height; y++)
            {
                // Copies width ints (4 bytes each) from the start of the fill array into the
                // current row.
                System.Runtime.InteropServices.Marshal.Copy(BackgroundArray, 0, backBuffer, width);
                // 次の行へ移動する
                backBuffer += stride;
            }
            // Only the clipped rectangle is marked dirty, so WPF refreshes just that area once
            // unlocked.
            image.AddDirtyRect(new Int32Rect(xOrg, yOrg, width, height));
        }

        /// <summary>
        /// グレー画像をマスクとして指定された部分に描く
        /// </summary>
        /// <param name="image">描画先のWritableBitmap(Pbgra32)</param>
        /// <param name="mode">エフェクトの種類(色とアルファの決定に使用)</param>
        /// <param name="xOrg">描画開始positionX</param>
        /// <param name="yOrg">描画開始positionY</param>
        /// <param name="gray">グレー画像(1画素1バイト)</param>
        /// <param name="grayStride">グレー画像のストライド</param>
        /// <param name="width">描画範囲width</param>
        /// <param name="height">描画範囲height</param>
        public static void CopyImage(this WriteableBitmap image, EffectMode mode, int xOrg, int yOrg, byte[] gray, int grayStride, int width, int height)
        {
            // FilterImageCreator.CreateMaskBitmap と同じく、ハイライトは白、それ以外は黒。
            // 反転モードはグレー値を反転し、黒はアルファ 255 - 値、白はアルファ 値(乗算済みなので色も 値)
            bool light = mode == EffectMode.highlight || mode == EffectMode.reverseHighlight;
            // The four cases: highlight uses white with alpha v, reverseHighlight uses white with
            // alpha 255-v, vignette uses black with alpha 255-v, and reverseVignette uses black
            // with alpha v.
            bool reverse = mode == EffectMode.reverseVignette || mode == EffectMode.reverseHighlight;
            // The table is rebuilt on every call; each grey byte is then a single lookup.
            int[] colorTbl = new int[256];
            for (int v = 0; v < 256; v++)
            {
                // For example v = 200 gives 0xC8C8C8C8 (premultiplied white, alpha 200) under
                // highlight, and alpha 55 black under vignette.
                int a = (light != reverse) ? v : 255 - v;
                int c = light ? a : 0;
                colorTbl[v] = (a << 24) | (c << 16) | (c << 8) | c;
            }

            // 左・上で切り取った分だけグレー画像の読み出し位置もずらす
            int srcOfs = -Math.Min(yOrg, 0) * grayStride - Math.Min(xOrg, 0);
            // srcOfs must be computed before these lines reset yOrg and xOrg; for example yOrg -3,
            // xOrg -2 and grayStride 100 give 3*100 + 2 = 302.
            if (yOrg < 0)
            {
                height += yOrg;
                yOrg = 0;
            }
            if (xOrg < 0)
            {
                width += xOrg;
                xOrg = 0;
            }
            int iw = image.PixelWidth;
            int ih = image.PixelHeight;
            if (width <= 0 || height <= 0 || xOrg >= iw || yOrg >= ih)
            {
                return;
            }
            // Clipping the right and bottom edges only shortens each row and the row count; the
            // grey read offset stays the same.
            width = Math.Min(width, iw - xOrg);
            height = Math.Min(height, ih - yOrg);
            int stride = image.BackBufferStride;
            // One row buffer is reused for every row of this call.
            int[] line = new int[width];
            IntPtr backBuffer = image.BackBuffer + yOrg * stride + xOrg * 4;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // The grey image must hold at least srcOfs + width bytes on each row read.
                    line[x] = colorTbl[gray[srcOfs + x]];
                }
                // Unlike Clear, this has no 1920-pixel limit, because the row buffer is sized to
                // the clipped width.
                System.Runtime.InteropServices.Marshal.Copy(line, 0, backBuffer, width);
                // 次の行へ移動する
                srcOfs += grayStride;
                backBuffer += stride;
            }
            // Marks the clipped rectangle, as in Clear.
            image.AddDirtyRect(new Int32Rect(xOrg, yOrg, width, height));
        }
    }
}
