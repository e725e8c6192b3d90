/*
 * Makes blurred mask images by filtering only the top-left quarter and then mirroring it.
 * DoFilterCircleMask handles a band of rows, given by startRow and rowCount, of an ellipse already
 * drawn into _srcPixels. CreateRectangleMask draws the rounded rectangle itself, filters it, and
 * then mirrors it in both directions. Both read _srcPixels at four bytes per pixel and RenderWidth
 * wide, and write MaskPixels through _mat and LutTbl, which are pinned for the pointer-based
 * filter.
 */
using System;

namespace ContentsManagementApp.Model
{
    // 高画質モード用マスク画像の作成 (PresetMaskCreator) フィルタ処理
    public partial class PresetMaskCreator
    {
        /// <summary>
        /// 楕円マスクの左上1/4をぼかして、左右反転
        /// </summary>
        /// <param name="width">画像の横幅</param>
        /// <param name="startRow">処理開始行</param>
        /// <param name="rowCount">処理行数</param>
        unsafe private void DoFilterCircleMask(int width, int startRow, int rowCount)
        {
            // Half the width rounded up, so an odd width such as 7 gives 4 and the centre column
            // falls in the filtered half.
            int width1x = (width + 1) / 2;
            int srcStride = RenderWidth * 4;
            fixed (byte* pSrc = _srcPixels, pDst = MaskPixels, lut = LutTbl)
            fixed (int* pMat = &_mat[0, 0])
            {
                // Source and destination are both offset to startRow, so this band lines up in the
                // two buffers even though their strides differ.
                byte* dst = pDst + startRow * MaskStride;
                FilterImage(width1x, rowCount, pSrc + startRow * srcStride, srcStride, dst, MaskStride, pMat, lut);
                // Only this band's rowCount rows are mirrored, so the band is complete when the
                // call returns.
                FlipImageX(width, rowCount, dst, MaskStride);
            }
        }

        /// <summary>
        /// 角丸矩形マスクの作成
        /// </summary>
        /// <param name="width">画像の横幅</param>
        /// <param name="height">画像の高さ</param>
        /// <param name="blurPercent">ぼかし部分の割合</param>
        unsafe private void CreateRectangleMask(int width, int height, double blurPercent)
        {
            int width1x = (width + 1) / 2;
            int height1y = (height + 1) / 2;
            // Example: 1920x1200 with 5 percent gives 1200 * 5 / 100 + 0.5 = 60.5, which truncates
            // to 60; the + 0.5 rounds to the nearest point.
            int depth = (int)(Math.Min(width, height) * blurPercent / 100 + 0.5);  // 矩形両端から内側に向かっての深さ(点数)

            // 角丸矩形を描く
            RenderRectangle(width, height, depth);

            // 角の円弧の中心(描画バッファ上 FilterTap + MinCornerR + depth)より内側にフィルタ窓が入れば縦横とも一定なので、
            // 角だけフィルタをかけて辺は延長する。角が1/4画像に収まらなければ1/4画像全体にかける
            int filterR = FilterTap + MinCornerR + depth + 1;
            bool expand = filterR < width1x && filterR < height1y;
            // The draw buffer is RenderWidth wide at four bytes a pixel, and its stride can differ
            // from MaskStride.
            int srcStride = RenderWidth * 4;
            fixed (byte* pSrc = _srcPixels, pDst = MaskPixels, lut = LutTbl)
            fixed (int* pMat = &_mat[0, 0])
            {
                // On the expand path only a filterR by filterR square at the top-left is filtered;
                // otherwise the whole quarter is.
                FilterImage(expand ? filterR : width1x, expand ? filterR : height1y, pSrc, srcStride, pDst, MaskStride, pMat, lut);
                if (expand)
                {
                    ExpandRectangeX(filterR, width1x, pDst, MaskStride);
                    ExpandRectangleY(filterR, width1x, height1y, MaskPixels, MaskStride);
                }
                // 左右反転
                FlipImageX(width, height1y, pDst, MaskStride);
            }

            // 上下反転
            FlipImageY(width, height, MaskPixels, MaskStride);
        }
    }
}
