/*
 * Shows a bitmap in a fixed-size window sized exactly to the image, drawing it on each paint and
 * closing when Escape is pressed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Visualization.Processing
{
	internal class HistogramForm : Form
	{
		private Bitmap bmp;

		public HistogramForm(Bitmap bmp)
		{
			this.Text = "Histogram";
			this.bmp = bmp;
			// Matching the client area to the bitmap lets OnPaint draw it at native size from the
			// origin with no scaling or empty margins.
			ClientSize = new Size(bmp.Width, bmp.Height);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics gfx = e.Graphics;
			gfx.DrawImage(this.bmp, 0, 0, this.bmp.Width, this.bmp.Height);
			base.OnPaint(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Only Escape is handled; every other key leaves the window open.
			if (e.KeyCode == Keys.Escape)
			{
				base.Dispose();
				this.Close();
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			// Remove paint-is-cleared flag, and turn on double buffering.
			this.SetStyle(ControlStyles.UserPaint |
						  ControlStyles.AllPaintingInWmPaint |
						  ControlStyles.OptimizedDoubleBuffer,
						  true);
			this.UpdateStyles();
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// HistogramForm
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Name = "HistogramForm";
			this.ResumeLayout(false);
		}
	}
}
