/*
 * Shows a fixed-size About dialog with designer-built labels and an OK button that closes it. The
 * large heading is not a control: every Paint event draws the heading string in bold 18-point
 * Tahoma and then a horizontal rule under it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Jaldefen.Fennonia.MMDocGUI
{
	/// <summary>
	/// Summary description for AboutForm.
	/// </summary>
	public class AboutForm : System.Windows.Forms.Form
	{
        
		private System.Windows.Forms.Button butOk;		
		private System.Windows.Forms.Label labDesc;
		private System.Windows.Forms.Label labCopyright;
		private System.Windows.Forms.Label labCopyrightValue;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Only the font and the heading text below are used by the Paint handler. The rule is
		/// drawn with a pen created in the handler.
		/// </summary>
		Pen blackPen=new Pen(Color.Black,1.0f);
		Font font= new Font("Tahoma",18.0f,FontStyle.Bold);
		private string mmdoc="MMDoc";
		public AboutForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labDesc = new System.Windows.Forms.Label();
			this.butOk = new System.Windows.Forms.Button();
			this.labCopyright = new System.Windows.Forms.Label();
			this.labCopyrightValue = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labDesc
			// 
			this.labDesc.Location = new System.Drawing.Point(16, 48);
			this.labDesc.Name = "labDesc";
			this.labDesc.Size = new System.Drawing.Size(336, 48);
			this.labDesc.TabIndex = 1;
			this.labDesc.Text = "Application generates documentation for FENNONIA2 libraries of modules and data struc" +
				"tures in various formats such as HTML, CHM, MHT etc.";
			// 
			// butOk
			// 
			this.butOk.Location = new System.Drawing.Point(272, 104);
			this.butOk.Name = "butOk";
			this.butOk.TabIndex = 2;
			this.butOk.Text = "&OK";
			this.butOk.Click += new System.EventHandler(this.butOk_Click);
			// 
			// labCopyright
			// 
			this.labCopyright.Location = new System.Drawing.Point(16, 104);
			this.labCopyright.Name = "labCopyright";
			this.labCopyright.Size = new System.Drawing.Size(64, 40);
			this.labCopyright.TabIndex = 3;
			this.labCopyright.Text = "Copyright:";
			// 
			// labCopyrightValue
			// 
			this.labCopyrightValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.labCopyrightValue.Location = new System.Drawing.Point(72, 104);
			this.labCopyrightValue.Name = "labCopyrightValue";
			this.labCopyrightValue.Size = new System.Drawing.Size(200, 40);
			this.labCopyrightValue.TabIndex = 4;
			this.labCopyrightValue.Text = "© 2005 Example Institute";
			// 
			// AboutForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(354, 143);
			this.Controls.Add(this.labCopyrightValue);
			this.Controls.Add(this.labCopyright);
			this.Controls.Add(this.butOk);
			this.Controls.Add(this.labDesc);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About...";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.AboutForm_Paint);
			this.ResumeLayout(false);

		}
		#endregion

		private void butOk_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void AboutForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			e.Graphics.TextRenderingHint=System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
			e.Graphics.DrawString(mmdoc,font,Brushes.Black,5.0f,5.0f);
			SizeF s=e.Graphics.MeasureString(mmdoc,font);
			// The rule's y is the measured text height plus 4, and it spans from 5 pixels in to 5
			// pixels short of the right edge. For example, a heading measured at 29 pixels high
			// gives a line at y=33 running from x=5 to x=349 in the 354-pixel-wide client area.
			e.Graphics.DrawLine(new Pen(Color.Black),5.0f,s.Height+4,ClientSize.Width-5,s.Height+4);

		}




	}//class AboutForm
}
