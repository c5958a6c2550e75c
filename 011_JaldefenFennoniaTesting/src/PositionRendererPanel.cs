/*
 * A window that draws two points from its PositionRenderer module, pos1 in blue and pos2 in red,
 * over centred axes, and repaints whenever it is resized.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Testing
{
	public class PositionRendererPanel : System.Windows.Forms.Form
	{
		private PositionRenderer module;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public PositionRendererPanel(PositionRenderer module)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Only stored here; OnPaint reads pos1 and pos2 from it on every paint.
			this.module = module;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Name = "PositionRendererPanel";
			this.Text = "Position Renderer Window";
			this.Resize += new System.EventHandler(this.PositionRendererPanel_Resize);
		}

        protected override void OnPaint(PaintEventArgs e)
        {
            int halfWidth = ClientSize.Width / 2;
            int halfHeight = ClientSize.Height / 2;

            // Coordinates from -1 to 1 span the client area, with y flipped because screen y grows
            // downward. In a 292×266 client the halves are 146 and 133, so the point (0.5, 0.5)
            // lands at x 219, y 66.
            int x = (int)(module.pos1.X * halfWidth + halfWidth);
            int y = (int)(halfHeight - module.pos1.Y * halfHeight);

            Graphics g = e.Graphics;

            g.DrawLine(Pens.Black, 0, halfHeight, 2 * halfWidth, halfHeight);
            g.DrawLine(Pens.Black, halfWidth, 0, halfWidth, 2 * halfHeight);
            // A 10-pixel circle centred on the point.
            g.DrawEllipse(Pens.Blue, x - 5, y - 5, 10, 10);

            x = (int)(module.pos2.X * halfWidth + halfWidth);
            y = (int)(halfHeight - module.pos2.Y * halfHeight);

            g.DrawEllipse(Pens.Red, x - 5, y - 5, 10, 10);
            base.OnPaint(e);
        }

        private void PositionRendererPanel_Resize(object sender, EventArgs e)
        {
            this.Invalidate();
        }
    }
}
