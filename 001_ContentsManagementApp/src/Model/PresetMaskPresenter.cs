/*
 * Builds the preset mask on a dedicated background thread and paints it into the view model's
 * WriteableBitmap from the UI thread. The UI thread polls Show. When the shape or size changes,
 * Show hands a request to the worker through WorkerStaff and signals ReqEvent. When a mask is
 * finished, or when only the position or mode has changed, Show writes the mask. WorkerStaff is
 * the only shared state: State goes Initializing, Rendered, Creating, Created, Rendered, and
 * Terminated ends the thread. MaskPixels is the creator's own buffer, so Show writes it out only
 * in the Created or Rendered state.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ContentsManagementApp.Common;
using ContentsManagementApp.ViewModel;

namespace ContentsManagementApp.Model
{
    // マスク合成 (PresetMaskPresenter)
    public class PresetMaskPresenter
    {
        /// <summary>
        /// Forces the whole device area to be invalidated on the next Show that writes or requests.
        /// </summary>
        public bool UpdateRequest { get;set; } = false;    // マスク画像の強制再読み込み要求

        private WorkerStaff _staff;
        private EffectMode _maskMode;
        private int _centerX;
        private int _centerY;
        /// <summary>
        /// Tick of the last position or mode redraw, used to allow at most one such redraw per 100
        /// ms.
        /// </summary>
        private int _prevTick;

        /// <summary>
        /// Union of the areas written so far; it starts empty at the origin, so the first union
        /// always stretches to (0,0).
        /// </summary>
        private Int32Rect _invalidRect = new Int32Rect(0, 0, 0, 0);

        public PresetMaskPresenter(int devWidth, int devHeight)
        {
            _staff = new WorkerStaff(devWidth, devHeight);
            _staff.ReqEvent = new AutoResetEvent(false);
            // The worker thread owns the PresetMaskCreator and its bitmap.
            Thread staffThread = new Thread(BackgroundWork);
            staffThread.Start(_staff);
        }

        /// <summary>
        /// The finalizer only signals the worker to stop.
        /// </summary>
        ~PresetMaskPresenter()
        {
            Terminate();
        }

        public void Terminate()
        {
            lock (_staff)
            {
                // Checked under the lock so a second call does not signal again; the worker tests
                // State after every wake.
                if (_staff.State != MaskState.Terminated)
                {
                    _staff.State = MaskState.Terminated;
                    _staff.ReqEvent.Set();
                }
            }
        }

        enum MaskState
        {
            Initializing,   // 初期化中
            Creating,       // マスク生成中
            Created,        // マスク生成済み（描画待ち）
            Rendered,       // マスク合成済み（更新待ち）
            Terminated      // スレッド終了
        }

        private class WorkerStaff
        {
            public readonly int DevWidth;
            public readonly int DevHeight;
            /// <summary>
            /// Written by both threads; the worker changes it only under the lock.
            /// </summary>
            public MaskState State;
            public AutoResetEvent ReqEvent;
            public int ShapeId;
            public int Width;
            public int Height;
            /// <summary>
            /// The creator's own MaskPixels array, refilled in place by every CreateMask.
            /// </summary>
            public byte[] MaskPixels;

            public WorkerStaff(int devWidth, int devHeight)
            {
                DevWidth = devWidth;
                DevHeight = devHeight;
            }
        }

        /// <summary>
        /// バックグラウンドスレッド
        /// </summary>
        /// <param name="param"></param>
        public static void BackgroundWork(object param)
        {
            WorkerStaff staff = (WorkerStaff)param;
            // Created on this thread, so its RenderTargetBitmap belongs to this thread.
            PresetMaskCreator maskCreator = new PresetMaskCreator(staff.DevWidth, staff.DevHeight);
            staff.MaskPixels = maskCreator.MaskPixels;
            using (AutoResetEvent reqEvent = staff.ReqEvent)
            {
                lock (staff)
                {
                    // Moves to Rendered only if Terminate has not already run.
                    if (staff.State == MaskState.Initializing)
                    {
                        staff.State = MaskState.Rendered; // 初期化
                    }
                }
                for (; ;)
                {
                    // Wakes on each Set; Creating starts a build, Terminated ends the loop, and
                    // any other state just waits again.
                    staff.ReqEvent.WaitOne();
                    if (staff.State == MaskState.Terminated)
                    {
                        break;
                    }
                    else if (staff.State == MaskState.Creating)
                    {
                        // The build runs outside the lock so the UI thread can keep polling;
                        // ShapeId, Width and Height are as Show set them.
                        maskCreator.CreateMask(staff.ShapeId, staff.Width, staff.Height);
                        lock (staff)
                        {
                            // Checked again so a Terminate that arrives during the build is not
                            // overwritten.
                            if (staff.State == MaskState.Creating)
                            {
                                staff.State = MaskState.Created;
                            }
                        }
                    }
                }
            }

            // SendFaultモードのAppverifierへの対応
            maskCreator = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // Shutdown of this thread's dispatcher is queued at idle priority, and Run pumps it
            // until that happens, after which the thread exits.
            Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.SystemIdle);
            Dispatcher.Run();
        }

        /// <summary>
        /// 指定矩形を再生成範囲に含める
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void AddInvalidRect(int x, int y, int width, int height)
        {
            // 矩形の結合
            int minX = Math.Min(_invalidRect.X, x);
            // Union of the stored and the given rectangle: (0,0,0,0) with (100,50,20,10) gives
            // (0,0,120,60).
            int minY = Math.Min(_invalidRect.Y, y);
            int maxX = Math.Max(_invalidRect.X + _invalidRect.Width, x + width);
            int maxY = Math.Max(_invalidRect.Y + _invalidRect.Height, y + height);
            _invalidRect.X = minX;
            _invalidRect.Y = minY;
            _invalidRect.Width = maxX - minX;
            _invalidRect.Height = maxY - minY;
        }

        /// <summary>
        /// マスク表示
        /// </summary>
        public bool Show(PreviewViewModel _vm)
        {
            // Returns true only when the mask bitmap was rewritten.
            if (!_vm.IsPresetMaskSelected)
            {
                return false;
            }

            // Read without the lock; while a build runs, the worker can only change Creating to
            // Created or to Terminated.
            switch (_staff.State)
            {
                case MaskState.Created:
                    _staff.State = MaskState.Rendered;
                    // If the mode changed during the build nothing is written now; the next
                    // Rendered pass sees the mode difference and redraws over the whole device.
                    if (_vm.Effect_MaskMode == _maskMode) // レイヤー切り替え後はすぐ再読込する
                    {
                        WriteMask(_vm.MaskImageForRendering, _maskMode, _centerX, _centerY);
                        return true;
                    }
                    break;

                case MaskState.Rendered:
                    int newShapeId = _vm.PresetMaskShapeId;
                    EffectMode mode = _vm.Effect_MaskMode;
                    int width = _vm.FilterWidth;
                    int height = _vm.FilterHeight;
                    int x = _vm.FilterX;
                    int y = _vm.FilterY;
                    // A new shape or size means a new build; nothing is drawn until the worker
                    // reports Created.
                    if (_staff.ShapeId != newShapeId || _staff.Width != width || _staff.Height != height)
                    {
                        _staff.ShapeId = newShapeId;
                        _staff.Width = width;
                        _staff.Height = height;
                        _staff.State = MaskState.Creating;
                        _staff.ReqEvent.Set();
                        if (UpdateRequest || _maskMode != mode) // 画面全体の変更
                        {
                            AddInvalidRect(0, 0, _vm.DeviceWidth, _vm.DeviceHeight);
                        }
                        UpdateRequest = false;
                        _maskMode = mode;
                        _centerX = x;
                        _centerY = y;
                        return false;
                    }

                    // 位置変更・モード変更に対応
                    int tick = Environment.TickCount;
                    // Throttle: with _prevTick 5000, ticks 5000 to 5099 return early; a tick below
                    // _prevTick, as after TickCount wraps, is not held back.
                    if (_prevTick <= tick && tick < _prevTick + 100)
                    {
                        return false;
                    }
                    if (UpdateRequest || _maskMode != mode || _centerX != x || _centerY != y)
                    {
                        // A mode change or forced update invalidates the whole device, so
                        // ClearInvalidRect wipes everything outside the new mask.
                        if (UpdateRequest || _maskMode != mode) // 画面全体の変更
                        {
                            AddInvalidRect(0, 0, _vm.DeviceWidth, _vm.DeviceHeight);
                        }
                        UpdateRequest = false;
                        _maskMode = mode;
                        _centerX = x;
                        _centerY = y;
                        _prevTick = tick;
                        WriteMask(_vm.MaskImageForRendering, _maskMode, _centerX, _centerY);
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// 古い表示領域を消去
        /// </summary>
        /// <param name="target"></param>
        /// <param name="mode"></param>
        /// <param name="curX"></param>
        /// <param name="curY"></param>
        /// <param name="curWidth"></param>
        /// <param name="curHeight"></param>
        private void ClearInvalidRect(WriteableBitmap target, EffectMode mode, int curX, int curY, int curWidth, int curHeight)
        {
            // The new rectangle is stored for next time, and only the parts of the old one it does
            // not cover are cleared.
            Int32Rect prevRect = _invalidRect;
            _invalidRect.X = curX;
            _invalidRect.Y = curY;
            _invalidRect.Width = curWidth;
            _invalidRect.Height = curHeight;

            int prevY2 = prevRect.Y + prevRect.Height;
            int curY2 = curY + curHeight;
            // Horizontal bands are cleared first, then side strips within the shared rows: old
            // (0,0,100,100) and new (50,20,100,100) clear rows 0-19 fully, then columns 0-49 of
            // rows 20-99.
            if (curY2 <= prevRect.Y || prevY2 <= curY)
            {
                WriteableMaskImage.Clear(target, mode, prevRect.X, prevRect.Y, prevRect.Width, prevRect.Height);
                return;
            }
            if (prevRect.Y < curY)
            {
                WriteableMaskImage.Clear(target, mode, prevRect.X, prevRect.Y, prevRect.Width, curY - prevRect.Y);
                prevRect.Y = curY;
            }
            if (curY2 < prevY2)
            {
                WriteableMaskImage.Clear(target, mode, prevRect.X, curY2, prevRect.Width, prevY2 - curY2);
                prevRect.Height = curY2 - prevRect.Y;
            }

            int prevX2 = prevRect.X + prevRect.Width;
            int curX2 = curX + curWidth;
            // With no horizontal overlap, the remaining band is cleared whole.
            if (curX2 <= prevRect.X || prevX2 <= curX)
            {
                WriteableMaskImage.Clear(target, mode, prevRect.X, prevRect.Y, prevRect.Width, prevRect.Height);
                return;
            }
            if (prevRect.X < curX)
            {
                WriteableMaskImage.Clear(target, mode, prevRect.X, prevRect.Y, curX - prevRect.X, prevRect.Height);
            }
            if (curX2 < prevX2)
            {
                WriteableMaskImage.Clear(target, mode, curX2, prevRect.Y, prevX2 - curX2, prevRect.Height);
            }
        }

        /// <summary>
        /// マスク画像の合成(古い領域の消去 + 新しい領域の描画)
        /// </summary>
        /// <param name="target"></param>
        /// <param name="mode"></param>
        /// <param name="cx"></param>
        /// <param name="cy"></param>
        private void WriteMask(WriteableBitmap target, EffectMode mode, int cx, int cy)
        {
            // Lock and the Unlock in finally bracket every write, so the bitmap is released even
            // if a copy throws.
            target.Lock();
            try
            {
                int width = _staff.Width;
                int height = _staff.Height;
                // The mask is centered on (cx, cy), so its top-left corner sits half the mask size
                // up and to the left.
                int x = cx - width / 2;
                int y = cy - height / 2;
                ClearInvalidRect(target, mode, x, y, width, height);
                // The source stride is DevWidth, matching the creator's MaskStride.
                WriteableMaskImage.CopyImage(target, mode, x, y, _staff.MaskPixels, _staff.DevWidth, width, height);
            }
            finally
            {
                target.Unlock();
            }
        }
    }
}
