// Stand-in for the MapEditor's Win32 class (user32/gdi32 wrappers: device contexts, layered windows,
// the menu click-through), which Mono lacks. Compiled into MapEditor.exe. Device contexts and the
// bitmaps selected into them are kept here; UpdateLayeredWindow shows the bitmap as the window's
// background picture (no per-pixel alpha).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.MapEditor
{
	internal static class Win32
	{
		public const byte AC_SRC_OVER = 0x00;
		public const byte AC_SRC_ALPHA = 0x01;
		public const int ULW_ALPHA = 0x02;
		public const int WS_EX_LAYERED = 0x80000;

		private const int WM_MOUSEACTIVATE = 0x21;
		private const int MA_ACTIVATE = 1;
		private const int MA_ACTIVATEANDEAT = 2;

		public enum WindowsExStyle
		{
			WS_EX_LAYERED = 0x80000
		}

		public struct Point
		{
			public int x;
			public int y;

			public Point(int x, int y)
			{
				this.x = x;
				this.y = y;
			}
		}

		public struct Size
		{
			public int cx;
			public int cy;

			public Size(int cx, int cy)
			{
				this.cx = cx;
				this.cy = cy;
			}
		}

		public struct BLENDFUNCTION
		{
			public byte BlendOp;
			public byte BlendFlags;
			public byte SourceConstantAlpha;
			public byte AlphaFormat;
		}

		private static Dictionary<IntPtr, Graphics> screenDcs = new Dictionary<IntPtr, Graphics>();
		private static Dictionary<IntPtr, IntPtr> memoryDcs = new Dictionary<IntPtr, IntPtr>();
		private static int lastMemoryDc = 0;

		/// <summary>
		/// A device context of the screen.
		/// </summary>
		public static IntPtr GetDC(IntPtr hWnd)
		{
			lock (screenDcs)
			{
				Graphics g = Graphics.FromHwnd(hWnd);
				IntPtr hdc = g.GetHdc();
				screenDcs[hdc] = g;
				return hdc;
			}
		}

		public static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
		{
			lock (screenDcs)
			{
				Graphics g;
				if (!screenDcs.TryGetValue(hDC, out g)) return 0;
				screenDcs.Remove(hDC);
				g.ReleaseHdc(hDC);
				g.Dispose();
				return 1;
			}
		}

		/// <summary>
		/// A memory device context: only remembers the bitmap selected into it.
		/// </summary>
		public static IntPtr CreateCompatibleDC(IntPtr hDC)
		{
			lock (memoryDcs)
			{
				IntPtr dc = new IntPtr(++lastMemoryDc);
				memoryDcs[dc] = IntPtr.Zero;
				return dc;
			}
		}

		public static bool DeleteDC(IntPtr hdc)
		{
			lock (memoryDcs) return memoryDcs.Remove(hdc);
		}

		public static IntPtr SelectObject(IntPtr hDC, IntPtr hObject)
		{
			lock (memoryDcs)
			{
				IntPtr old;
				memoryDcs.TryGetValue(hDC, out old);
				memoryDcs[hDC] = hObject;
				return old;
			}
		}

		public static bool DeleteObject(IntPtr hObject)
		{
			return true;
		}

		/// <summary>
		/// Shows the bitmap selected into hdcSrc as the background picture of the window.
		/// </summary>
		public static bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref Point pptDst, ref Size psize, IntPtr hdcSrc, ref Point pptSrc, int crKey, ref BLENDFUNCTION pblend, int dwFlags)
		{
			IntPtr hBitmap;
			lock (memoryDcs)
				if (!memoryDcs.TryGetValue(hdcSrc, out hBitmap) || hBitmap == IntPtr.Zero) return false;
			Control window = Control.FromHandle(hwnd);
			if (window == null) return false;
			Image old = window.BackgroundImage;
			window.BackgroundImage = Image.FromHbitmap(hBitmap);
			window.BackgroundImageLayout = ImageLayout.None;
			if (old != null) old.Dispose();
			return true;
		}

		/// <summary>
		/// Lets a click on an inactive window act at once: activate, don't swallow the click.
		/// </summary>
		public static void ClickThroughWndProc(ref Message m)
		{
			if (m.Msg == WM_MOUSEACTIVATE && m.Result == (IntPtr)MA_ACTIVATEANDEAT)
				m.Result = (IntPtr)MA_ACTIVATE;
		}
	}
}
