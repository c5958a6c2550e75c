using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Visualization.Renderers
{
	/// <summary>
	/// Class which represents renderer and displays data at all times
	/// </summary>
	public class RegGrid2DRendererPanel : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;

		private Bitmap data;

		private const int MIN_WIDTH = 250;

		private int offsetX;

		/// <summary>
		/// Constructor needs data of the image
		/// </summary>
		/// <param name="data">Data of one image of which consist result of scanning within precursor processes</param>
		public RegGrid2DRendererPanel(Bitmap data)
		{
			this.data = data;
			InitializeComponent();

			// Narrow images get a window at least MIN_WIDTH wide so the status bar text stays
			// readable; e.g. a 100-pixel-wide image gives a 250-wide client and offsetX = (250 -
			// 100) / 2 = 75.
			if (data.Width <= MIN_WIDTH)
			{
				// The extra 20 pixels of height reserve room for the 20-pixel status bar below the
				// image.
				this.ClientSize = new System.Drawing.Size(MIN_WIDTH, data.Height + 20);
				this.statusBar1.Size = new System.Drawing.Size(MIN_WIDTH, 20);
				this.offsetX = (MIN_WIDTH - data.Width) / 2;
			}
			else
			{
				this.ClientSize = new System.Drawing.Size(data.Width, data.Height + 20);
				this.statusBar1.Size = new System.Drawing.Size(data.Width, 20);
			}
			this.statusBarPanel1.Text = "Image resolution:  " + data.Width + " x " + data.Height;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Initial form graphics settings and allocation of some variables
		/// </summary>
		private void InitializeComponent()
		{
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			this.SuspendLayout();
			// 
			// statusBar1
			// 
			this.statusBar1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.statusBar1.Location = new System.Drawing.Point(0, 244);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.statusBarPanel1});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(292, 22);
			this.statusBar1.SizingGrip = false;
			this.statusBar1.TabIndex = 0;
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanel1.Width = 292;
			// 
			// RegGrid2DRendererPanel
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Controls.Add(this.statusBar1);
			this.MaximizeBox = false;
			this.Name = "RegGrid2DRendererPanel";
			this.Text = "RegGrid2DRendererPanel";
			this.Resize += new System.EventHandler(this.RegGrid2DRendererPanel_Resize);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Paint event of our panel
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graph = e.Graphics;
			// Stretches the image over the whole client area above the 20-pixel status bar, so the
			// aspect ratio follows the window rather than the image.
			graph.DrawImage(data, 0, 0, this.ClientSize.Width, this.ClientSize.Height - 20);
			base.OnPaint(e);
		}

		/// <summary>
		/// Function which responds to resize of our window
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RegGrid2DRendererPanel_Resize(object sender, System.EventArgs e)
		{
			// Repaints the whole window so the stretched image is redrawn at the new size instead
			// of only the newly exposed area.
			this.Invalidate();
		}

	}

}
