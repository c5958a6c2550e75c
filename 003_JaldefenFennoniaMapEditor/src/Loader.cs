/*
 * Shows the startup splash screen on its own STA thread while Main builds the editor, then closes
 * it and starts the editor. Init loads the splash images and pre-composes a full progress bar from
 * a repeated tile and an end cap. UpdateBitmap draws the background, a bar cut to the current
 * progress, the version text and the step name, and Redraw pushes the result to a layered window
 * with per-pixel alpha. Step and SetCountSteps change static progress state that other threads may
 * call, so they lock on the type. The order that Main needs is: start the thread, wait until the
 * window is shown, build the editor, close the splash, join the thread, then run the editor.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.MapEditor
{
	internal class Loader : Form
	{
		#region Konstanty

		private const int recTop = 126;
		private const int recBottom = 47;
		private const int recLeft = 37;
		private const int recRight = 41;

		/// <summary>
		/// Pixel positions inside the splash image for the bar, the version line and the step
		/// caption.
		/// </summary>
		private const int barX = 67;
		private const int barY = 335 + 6;

		private const int verX = 64;
		private const int verY = 300 + 5;

		private const int stepX = 64;
		private const int stepY = 352 + 6;

		private const string fontName = "Segoe UI";
		private const string fontFallback = "Arial";

		#endregion
		#region Instantni element

		/// <summary>
		/// Set by ThreadLoader; Step skips drawing while it is null.
		/// </summary>
		private static Loader instance = null;

		#endregion
		#region Metody pro ovladani okna nacitani

		/// <summary>
		/// Milliseconds between DelayedClose and the automatic close.
		/// </summary>
		private int closeInt = 1000;
		private bool canClose = false;
		private static Thread splashThread = null;
		private static AutoResetEvent splashWindowShown;

		private Bitmap bmpMain = null;
		private Bitmap bmpTile = null;
		private Bitmap bmpEnd = null;
		private Bitmap bmpMask = null;
		private Bitmap bmpBar = null;
		private Bitmap bmpSplash = null;

		private Font verFont;
		private Font stepFont;
		private StringFormat capFormat;
		private Brush capBrush;

		private System.Windows.Forms.Timer closeTimer;

		/// <summary>
		/// Metoda pro inicializaci obrazu okna a dalsich dulezitych promennych.
		/// </summary>
		private unsafe void Init()
		{
			/* Potrebne systemove objekty */
			verFont = new Font(fontName, 9.0f);
			stepFont = new Font(fontName, 7.5f);

			/* Kontrola vytvorenych fontu */
			if (!verFont.Name.Equals(fontName))
			{
				/* Alternativni font Arial */
				verFont = new Font(fontFallback, 9.0f);
				stepFont = new Font(fontFallback, 7.5f);
			}

			capFormat = new StringFormat();
			capFormat.Alignment = StringAlignment.Near;
			capBrush = Brushes.Black;

			/* Nacteni obrazku */
			bmpMain = new Bitmap(typeof(Loader), "splash_main.png");
			bmpTile = new Bitmap(typeof(Loader), "splash_bar_tile.png");
			bmpEnd = new Bitmap(typeof(Loader), "splash_bar_end.png");
			bmpMask = new Bitmap(typeof(Loader), "splash_bar_mask.png");

			bmpSplash = new Bitmap(bmpMain);
			// The bar takes its width from the mask and its height from the tile, so the bar's
			// pixels line up with the mask in RenderProgressBar.
			bmpBar = new Bitmap(bmpMask.Width, bmpTile.Height, PixelFormat.Format24bppRgb);

			/* Nastaveni rozliseni */
			float dpiX, dpiY;
			IntPtr hdc = Win32.GetDC(IntPtr.Zero);
			Graphics g = Graphics.FromHdc(hdc);

			dpiX = g.DpiX;
			dpiY = g.DpiY;

			g.Dispose();
			Win32.ReleaseDC(IntPtr.Zero, hdc);

			// Giving every bitmap the screen DPI keeps DrawImageUnscaled drawing them pixel for
			// pixel, without resolution scaling.
			bmpBar.SetResolution(dpiX, dpiY);
			bmpEnd.SetResolution(dpiX, dpiY);
			bmpMain.SetResolution(dpiX, dpiY);
			bmpMask.SetResolution(dpiX, dpiY);
			bmpSplash.SetResolution(dpiX, dpiY);
			bmpTile.SetResolution(dpiX, dpiY);

			/* Predpripravit progres bar */
			BitmapData dest = bmpBar.LockBits(new Rectangle(0, 0, bmpBar.Width, bmpBar.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
			BitmapData src = bmpTile.LockBits(new Rectangle(0, 0, bmpTile.Width, bmpTile.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

			int destPadding = dest.Stride - 3 * dest.Width;
			int srcPadding = src.Stride;
			int destWidth = dest.Width;
			int srcWidth = src.Width;

			byte* p = (byte*)dest.Scan0;
			byte* r = (byte*)src.Scan0;

			int i, j;
			// Fills each bar row by repeating the tile row: j wraps at 3 × tile width bytes. Both
			// pointers then move one stride down.
			for (i = 0; i < dest.Height; i++)
			{
				j = 0;
				for (int k = 0; k < dest.Width; k++)
				{
					*(p++) = r[j++];
					*(p++) = r[j++];
					*(p++) = r[j++];
					j %= 3 * srcWidth;
				}
				p += destPadding;
				r += srcPadding;
			}

			bmpTile.UnlockBits(src);
			src = bmpEnd.LockBits(new Rectangle(0, 0, bmpEnd.Width, bmpEnd.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

			destPadding = dest.Stride;
			srcPadding = src.Stride - 3 * src.Width;
			srcWidth = src.Width;

			p = (byte*)dest.Scan0;
			r = (byte*)src.Scan0;

			for (i = 0, j = 0; i < dest.Height; i++) {
				// Copies the end cap into the rightmost columns of each row, starting at byte 3 ×
				// (bar width − cap width).
				j = 3 * (destWidth - srcWidth);
				for (int k = 0; k < src.Width; k++)
				{
					p[j++] = *(r++);
					p[j++] = *(r++);
					p[j++] = *(r++);
				}
				p += destPadding;
				r += srcPadding;
			}

			bmpEnd.UnlockBits(src);
			bmpBar.UnlockBits(dest);
		}

		/// <summary>
		/// Metoda pro omezeni progress baru podle aktualniho prubehu.
		/// </summary>
		/// <param name="progress"> Procento progressu </param>
		/// <returns> Bitmapa s vyraditelnymi pixely progresu </returns>
		private unsafe Bitmap RenderProgressBar(double progress)
		{
			// Shifts the full bar left so that its end cap sits at the filled edge. For example,
			// width 200 and progress 0.5 give (−0.5 × 200 + 0.5) = −99.5, which the cast truncates
			// to −99. Progress 1.0 gives 0.
			int px = (int)((progress - 1.0) * bmpBar.Width + 0.5);

			/* Inicializace */
			Bitmap results = new Bitmap(bmpBar.Width, bmpBar.Height, PixelFormat.Format32bppArgb);

			Graphics compute = Graphics.FromImage(results);
			// Starts fully transparent, so the part of the bar shifted out of view leaves clear
			// pixels.
			compute.Clear(Color.FromArgb(0, 255, 255, 255));
			compute.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
			compute.DrawImageUnscaled(bmpBar, px, 0);

			/* Maskovani pixelu */
			BitmapData results_scan = results.LockBits(new Rectangle(0, 0, results.Width, results.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			BitmapData mask_scan = bmpMask.LockBits(new Rectangle(0, 0, bmpMask.Width, bmpMask.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

			int octetResPadding = results_scan.Stride - 4 * results_scan.Width;
			int octetMskPadding = mask_scan.Stride - 4 * mask_scan.Width;

			byte *octetRes = (byte*)results_scan.Scan0;
			byte *octetMsk = (byte*)mask_scan.Scan0;

			for (int y = 0; y < results_scan.Height; y++)
			{
				for (int x = 0; x < results_scan.Width; x++)
				{
					// Only pixels the shifted bar covered take the mask's alpha, which cuts the
					// bar to the mask's shape while the uncovered pixels stay transparent.
					if (octetRes[3] > 0)
						octetRes[3] = octetMsk[3];

					octetRes += 4;
					octetMsk += 4;
				}
				octetRes += octetResPadding;
				octetMsk += octetMskPadding;
			}

			bmpMask.UnlockBits(mask_scan);
			results.UnlockBits(results_scan);

			return results;
		}

		/// <summary>
		/// Aktualizace obrazu okna.
		/// </summary>
		private void UpdateBitmap()
		{
			// Step may run on another thread, so the call is marshalled to the splash thread.
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(UpdateBitmap));
				return;
			}
			
			/* Graficke prvky */
			Graphics comp_graph = Graphics.FromImage(bmpSplash);
			comp_graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			comp_graph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

			// SourceCopy resets the whole canvas to the background, so the previous bar and text
			// do not build up.
			comp_graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
			comp_graph.DrawImageUnscaled(bmpMain, 0, 0);

			comp_graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

			// Step is incremented only after this drawing, so the first Step shows progress 0.
			comp_graph.DrawImageUnscaled(RenderProgressBar((double)step / (double)countSteps), barX, barY);

			comp_graph.DrawString(verString, verFont, capBrush, verX, verY, capFormat);
			comp_graph.DrawString(nameStep, stepFont, capBrush, stepX, stepY, capFormat);

			/* Prekreslit okno */
			Redraw();
		}

		/// <summary>
		/// Metoda koriguje parametry vytvareneho okna.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams parms = base.CreateParams;
				// WS_EX_LAYERED is required for UpdateLayeredWindow in Redraw.
				parms.ExStyle |= (int)Win32.WindowsExStyle.WS_EX_LAYERED;
				return parms;
			}
		}

		/// <summary>
		/// Metoda nastavi parametry okna.
		/// </summary>
		private void SetWindowParams()
		{
			this.TopMost = true;
			this.ShowInTaskbar = false;
			this.FormBorderStyle = FormBorderStyle.None;
			this.ClientSize = bmpSplash.Size;
			this.StartPosition = FormStartPosition.CenterScreen;
		}

		/// <summary>
		/// Metoda prekresli okno.
		/// </summary>
		private void Redraw()
		{
			IntPtr screenDc = Win32.GetDC(IntPtr.Zero);
			IntPtr memDc = Win32.CreateCompatibleDC(screenDc);
			IntPtr hBitmap = IntPtr.Zero;
			IntPtr hOldBitmap = IntPtr.Zero;

			try
			{
				// A fully transparent background colour keeps the bitmap's alpha for the ULW_ALPHA
				// blend.
				hBitmap = bmpSplash.GetHbitmap(Color.FromArgb(0));
				hOldBitmap = Win32.SelectObject(memDc, hBitmap);

				Win32.Size Right = new Win32.Size(bmpSplash.Width, bmpSplash.Height);
				Win32.Point LeftT = new Win32.Point(0, 0);
				Win32.Point LeftB = new Win32.Point(this.Left, this.Top);
				Win32.BLENDFUNCTION blend = new Win32.BLENDFUNCTION();

				blend.BlendOp = Win32.AC_SRC_OVER;
				blend.BlendFlags = 0;
				blend.SourceConstantAlpha = 255;
				blend.AlphaFormat = Win32.AC_SRC_ALPHA;

				// Per-pixel alpha with constant alpha 255, placed at the form's current screen
				// position.
				Win32.UpdateLayeredWindow(this.Handle, screenDc, ref LeftB, ref Right, memDc, ref LeftT, 0, ref blend, Win32.ULW_ALPHA);
			}
			finally
			{
				Win32.ReleaseDC(IntPtr.Zero, screenDc);
				if (hBitmap != IntPtr.Zero)
				{
					// The original bitmap is selected back before the created one is deleted.
					Win32.SelectObject(memDc, hOldBitmap);
					Win32.DeleteObject(hBitmap);
				}
				Win32.DeleteDC(memDc);
			}
		}

		/// <summary>
		/// Kontrola uzavreni okna.
		/// </summary>
		private void DelayedClose()
		{
			// Clears the step caption, draws once more and allows closing by click or by the
			// timer.
			nameStep = "";
			UpdateBitmap();
			canClose = true;
			closeTimer.Start();
		}

		protected override void OnLoad(EventArgs e)
		{
			// Paints the layered window before the first display; layered windows are not painted
			// through normal paint messages.
			Redraw();
			/* Timer pro uzavreni okna */
			closeTimer = new System.Windows.Forms.Timer();
			closeTimer.Interval = closeInt;
			closeTimer.Tick += new EventHandler(closeTimer_Tick);
			base.OnLoad(e);
		}
		private void closeTimer_Tick(object sender, EventArgs e)
		{
			closeTimer.Stop();
			this.Close();
		}

		protected override void OnClick(EventArgs e)
		{
			if (canClose) this.Close();

			base.OnClick(e);
		}

		#endregion
		#region Metody pro ovladani pruchodu skrze zobrazene prvky

		private static int countSteps = 100;
		private static int step = 0;

		private static string nameStep = "";
		private static string verString = string.Format("version {0} {1}", "2.0", Core.Globals.ApplicationArchitecture);

		internal static void SetCountSteps(int countSteps)
		{
			// Locking on the type serialises access to the static progress fields from different
			// threads.
			lock (typeof(Loader))
			{
				Loader.countSteps = countSteps;
			}
		}

		internal static void Step(string nameStep)
		{
			lock (typeof(Loader))
			{
				Loader.nameStep = nameStep;
				if (instance != null) instance.UpdateBitmap();
				step++;
			}
		}

		#endregion
		#region Metody pro ovladani zoznamu hlavni okna

		/// <summary>
		/// Metoda pro zobrazeni okna v samostatnem vlaknu.
		/// </summary>
		public static void ShowSplashScreen()
		{
			splashThread = new Thread(new ThreadStart(ThreadLoader));
			// STA is needed for a Windows Forms message loop on this thread.
			splashThread.SetApartmentState(ApartmentState.STA);
			splashThread.Start();
		}

		/// <summary>
		/// Metoda uzavira okno.
		/// Metoda je volana z hlavniho okna aplikace.
		/// </summary>
		public static void CloseSplashWindow()
		{
			// Runs DelayedClose on the splash thread. It expects instance to be set, which Main
			// guarantees by waiting on splashWindowShown.
			if (instance.InvokeRequired) {
				instance.Invoke(new MethodInvoker(Loader.CloseSplashWindow));
				return;
			}
			instance.DelayedClose();
		}

		/// <summary>
		/// Metoda pro proces predstavujici okno v zavislosti na otevreni a uzavreni.
		/// </summary>
		private static void ThreadLoader()
		{
			instance = new Loader();
			instance.Init();
			instance.SetWindowParams();
			instance.Show();
			// Releases Main, which is blocked in WaitOne until instance exists and the window is
			// visible.
			splashWindowShown.Set();
			// This loop ends when the form closes through the timer or a click, which lets
			// splashThread.Join return.
			Application.Run(instance);
		}

		#endregion

		[STAThread]
		static void Main(string[] args)
		{
			splashWindowShown = new AutoResetEvent(false);
			ShowSplashScreen();
			splashWindowShown.WaitOne();

			MapEditor mapEditor = new MapEditor(args);

			CloseSplashWindow();
			// The splash's loop ends before the editor's starts: under Mono both threads share one X
			// connection, and the dialogs of the editor's OnLoad would wait for events the splash takes.
			splashThread.Join();
			Application.Run(mapEditor);
		}
	}
}
