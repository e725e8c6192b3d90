using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace ContentsManagementApp.Common
{
	/// <summary>
	/// カーソルの情報を提供するクラス
	/// </summary>
	public static class CursorInfo
	{
		/// <summary>
		/// 座標を格納する(Win32API)
		/// </summary>
		private struct POINT
		{
			public int X;
			public int Y;
		}

		/// <summary>
		/// マウスカーソルの座標を取得(Win32API)
		/// </summary>
		/// <param name="_pt">座標を格納するオブジェクト</param>
		[DllImport("user32.dll")]
		private static extern void GetCursorPos(out POINT _pt);

		/// <summary>
		/// スクリーンから座標値を内容クライアント領域の座標に変換(Win32API)
		/// </summary>
		/// <param name="_hwnd">ウインドウのハンドル</param>
		/// <param name="_pt">座標を格納するオブジェクト</param>
		[DllImport("user32.dll")]
		private static extern int ScreenToClient(IntPtr _hwnd, ref POINT _pt);

		/// <summary>
		/// カーソルの位置を取得する
		/// </summary>
		/// <param name="_v">メソッドが呼ばれた要素</param>
		/// <returns>カーソルの位置</returns>
		public static Point GetNowPosition(Visual _v)
		{
			//カーソル位置を取得
			POINT _pt;
			// Screen coordinates in physical pixels, converted below to the window's client area.
			CursorInfo.GetCursorPos(out _pt);

			//内容クライアント座標位置を求める
			IntPtr hwnd = (PresentationSource.FromVisual(_v) as HwndSource).Handle;
			ScreenToClient(hwnd, ref _pt);

			//カーソルの座標位置を返す
			return new Point((double)_pt.X, (double)_pt.Y);
		}
	}
}
