/*
 * Shows a borderless, topmost about window whose whole look is an embedded bitmap drawn with
 * per-pixel alpha. The constructor loads fonts and the image, sizes the form to the bitmap, then
 * writes the version, team and link text onto the bitmap. OnLoad pushes that bitmap to the screen
 * through UpdateLayeredWindow. The bounds of the link text are kept in webTextRec: moving over
 * them shows a hand cursor, and releasing the mouse there opens the address. Releasing the mouse
 * anywhere else, or a key press, closes the window.
 */
namespace Jaldefen.Fennonia.MapEditor {
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Text;
	using System.Diagnostics;

	using Jaldefen.Fennonia.Core;

	/// <summary>
	/// Keyboardless about box. (from http://www.codeproject.com/KB/dialog/keyboardlessform.aspx)
	/// </summary>
	internal class AboutBox : Form {
		private const int recTop = 83;
		private const int recBottom = 47;
		private const int recLeft = 37;
		private const int recRight = 37;

		private const string fontName = "Segoe UI";
		private const string fontFallback = "Arial";

		private Bitmap bmpMain;
		/// <summary>
		/// Measured bounds of the link text in bitmap coordinates. UpdateBitmap sets it and the
		/// mouse handlers hit-test against it; the form's client area matches the bitmap, so the
		/// two coordinate systems agree.
		/// </summary>
		private static Rectangle webTextRec;
		private Font textFont, titleFont;
		private StringFormat textFormat;
		private Brush textBrush, titleBrush, webBrush;
		/// <summary>
		/// Cursor saved on entering the link area, so it can be restored on leaving.
		/// </summary>
		private Cursor defaultCursor;

		private static string verString = String.Format("version {0} {1}", "2.0", Globals.ApplicationArchitecture);
		private static string teamTitle = "FENNONIA Team:";
		private static string[] teamNames = new string[] { "Alex Adams", "Blake Brown", "Casey Clark", "Dana Davis", "Eli Evans", "Finn Foster", "Gale Green", "Hale Hill", "Ivy Irwin", "Jay James", "Kim King" };

		/// <summary>
		/// Bitmap coordinates of each text line, stacked downward; the team block is 60 pixels high
		/// so the name list can wrap.
		/// </summary>
		private static Rectangle verRec = new Rectangle(64, 199, 426, 20);
		private static Rectangle titleRec = new Rectangle(64, 224, 426, 20);
		private static Rectangle teamRec = new Rectangle(64, 239, 426, 60);
		private static Rectangle webRec = new Rectangle(64, 294, 426, 20);
		private static Rectangle copyRec = new Rectangle(64, 314, 426, 20);

		private void Init() {
			this.textFont = new Font(fontName, 8f, FontStyle.Regular);
			this.titleFont = new Font(fontName, 8f, FontStyle.Bold);
			// A Font asked for a family that is not installed comes back with a substitute family,
			// so a name mismatch triggers the fallback fonts.
			if (!this.textFont.Name.Equals(fontName)) {
				this.textFont = new Font(fontFallback, 8f, FontStyle.Regular);
				this.titleFont = new Font(fontFallback, 8f, FontStyle.Bold);
			}
			this.textFormat = new StringFormat();
			this.textFormat.Alignment = StringAlignment.Near;
			this.textBrush = Brushes.Black;
			this.titleBrush = new SolidBrush(Color.FromArgb(63, 63, 63));
			this.webBrush = new SolidBrush(Color.FromArgb(0, 63, 255));
			this.bmpMain = new Bitmap(typeof(AboutBox), "about_main.png");

			// Fix DPI issue
			float dpiX, dpiY;
			// A Graphics made from the bitmap takes the bitmap's resolution, so giving it the
			// screen DPI makes the 8-point fonts come out at their on-screen pixel size.
			IntPtr desktop = Win32.GetDC(IntPtr.Zero);
			Graphics gr = Graphics.FromHdc(desktop);
			dpiX = gr.DpiX;
			dpiY = gr.DpiY;
			gr.Dispose();
			Win32.ReleaseDC(IntPtr.Zero, desktop);
			this.bmpMain.SetResolution(dpiX, dpiY);
		}
		private void UpdateBitmap() {
			Graphics g = Graphics.FromImage(this.bmpMain);
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < teamNames.Length; ++i) {
				// A non-breaking space inside each name lets the team block wrap only at the ", "
				// between names.
				sb.Append(AboutBox.teamNames[i].Replace(' ', (char)0xA0));
				if (i < teamNames.Length - 1) sb.Append(", ");
			}
			SizeF webSize = g.MeasureString("http://project.example/research/fennonia2", textFont, webRec.Size, textFormat);
			// Rounded up, so a measured 210.3 x 13.2 gives a 211 x 14 hit box starting at (64,
			// 294).
			webTextRec = new Rectangle(webRec.X, webRec.Y, (int)Math.Ceiling(webSize.Width), (int)Math.Ceiling(webSize.Height));
			g.DrawString(verString, this.textFont, this.textBrush, verRec, this.textFormat);
			g.DrawString(teamTitle, this.titleFont, this.titleBrush, titleRec, this.textFormat);
			g.DrawString(sb.ToString(), this.textFont, this.textBrush, teamRec, this.textFormat);
			g.DrawString("http://project.example/research/fennonia2", this.textFont, this.webBrush, webRec, this.textFormat);
			g.DrawString("©2004–2010 Sample Institute", this.textFont, this.textBrush, copyRec, this.textFormat);
		}
		private void UpdateWindow() {
			IntPtr screenDc = Win32.GetDC(IntPtr.Zero);
			IntPtr memDc = Win32.CreateCompatibleDC(screenDc);
			IntPtr hBmp = IntPtr.Zero;
			IntPtr hOldBmp = IntPtr.Zero;
			try {
				// A zero-alpha background colour is passed so the GDI bitmap keeps the image's
				// alpha for AC_SRC_ALPHA below.
				hBmp = this.bmpMain.GetHbitmap(Color.FromArgb(0));
				hOldBmp = Win32.SelectObject(memDc, hBmp);

				Win32.Size newSize = new Win32.Size(this.Width, this.Height);
				Win32.Point sourceLocation = new Win32.Point(0, 0);
				Win32.Point newLocation = new Win32.Point(this.Left, this.Top);

				Win32.BLENDFUNCTION blend = new Win32.BLENDFUNCTION();
				blend.BlendOp = Win32.AC_SRC_OVER;
				blend.BlendFlags = 0;
				// A constant alpha of 255 adds no overall fading, so each pixel's own alpha alone
				// decides its opacity.
				blend.SourceConstantAlpha = 255;
				blend.AlphaFormat = Win32.AC_SRC_ALPHA;

				Win32.UpdateLayeredWindow(this.Handle, screenDc, ref newLocation, ref newSize, memDc, ref sourceLocation, 0, ref blend, Win32.ULW_ALPHA);

			} finally {
				Win32.ReleaseDC(IntPtr.Zero, screenDc);
				if (hBmp != IntPtr.Zero) {
					// The original bitmap is selected back into the memory DC before the image
					// bitmap is deleted.
					Win32.SelectObject(memDc, hOldBmp);
					Win32.DeleteObject(hBmp);
				}
				Win32.DeleteDC(memDc);
			}
		}
		private void SetWindowParams() {
			this.TopMost = true;
			this.ShowInTaskbar = false;
			this.FormBorderStyle = FormBorderStyle.None;
			this.ClientSize = this.bmpMain.Size;
			this.StartPosition = FormStartPosition.CenterParent;
		}

		protected override CreateParams CreateParams {	// Add the layered extended style (WS_EX_LAYERED) to this window
			get {
				CreateParams createParams = base.CreateParams;
				createParams.ExStyle |= Win32.WS_EX_LAYERED;
				return createParams;
			}
		}
		protected override void OnLoad(EventArgs e) {				// Paint the layered window
			this.UpdateWindow();									// when loading has completed
			base.OnLoad(e);
		}
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			// The cursor is saved only when it is not already the hand, so repeated moves inside
			// the link keep the pre-hand cursor.
			if (webTextRec.Contains(e.X, e.Y)) {
				if (this.Cursor != Cursors.Hand) {
					defaultCursor = this.Cursor;
					this.Cursor = Cursors.Hand;
				}
			}
			else {
				if (this.Cursor != defaultCursor) this.Cursor = defaultCursor;
			}
		}
		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			if (webTextRec.Contains(e.X, e.Y)) {
				Process.Start("http://project.example/research/fennonia2");
			}
			else {
				this.Close();
			}
		}
		protected override void OnKeyPress(KeyPressEventArgs e) {
			base.OnKeyPress(e);
			this.Close();
		}

		// Constructor
		public AboutBox() {
			// Init must run first, because SetWindowParams reads the bitmap size and UpdateBitmap
			// needs the fonts. Nothing reaches the screen until OnLoad.
			this.Init();
			this.SetWindowParams();
			this.UpdateBitmap();
		}
	}
}
