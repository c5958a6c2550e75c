using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Testing
{
	public class PendulumPanel : System.Windows.Forms.Form
	{
		private Pendulum pendulum;
        private Bitmap stone;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PendulumPanel(Pendulum pendulum)
		{
			InitializeComponent();
			
			this.pendulum = pendulum;
            // The bitmap is read from an embedded resource named relative to this type's
            // namespace.
            stone = new Bitmap(this.GetType(), "stone.bmp");

			// this turns on double buffering which is important to avoid flicker
			this.SetStyle( ControlStyles.UserPaint |  ControlStyles.AllPaintingInWmPaint |  ControlStyles.DoubleBuffer, true);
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(264, 494);
			this.Name = "PendulumPanel";
			this.Text = "PendulumPanel";

		}
		#endregion

		protected override void OnPaint(PaintEventArgs e) 
		{
			int wallX = this.ClientSize.Width / 2;
			int wallY = this.ClientSize.Height / 2;
			
			// draw the stone.
			int stoneX = wallX;
			// pendulumPosition is scaled so that a value of 3 reaches the bottom edge of the
			// client area; 0 puts the stone at the vertical centre.
			int stoneY = (int) (pendulum.pendulumPosition * wallY / 3.0 + wallY);

            Graphics g = e.Graphics;
            // The 32x32 image is centred on the stone position by offsetting 16 pixels each way.
            g.DrawImage(stone,stoneX-16,stoneY-16,32,32);
			// The string starts 13 pixels above the stone's centre, just inside the image, and
			// ends on the ceiling bar drawn at y = 30.
			g.DrawLine(Pens.Black, stoneX, stoneY - 13, wallX, 30);
			g.DrawLine(Pens.Black, wallX - 60, 30, wallX + 60, 30);
		}

	}
}
