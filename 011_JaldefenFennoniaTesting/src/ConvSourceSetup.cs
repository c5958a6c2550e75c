/*
 * Shows the 3×3 mask of a ConvSource as nine text boxes and writes edited values back to it. The
 * constructor fills the boxes from the current mask. OnOkClick parses the boxes into a new 3×3
 * Scalar array, normalizes it and replaces the source's mask, while cancelling leaves the mask
 * untouched.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Testing
{
	public class ConvSourceSetup : ModuleSetup
	{
		/// <summary>
		/// Named by screen position, with the first digit giving the column and the second the row,
		/// so textBox10 sits in the left column of the middle row and holds mask[0, 1].
		/// </summary>
		private TextBox textBox00;
		private TextBox textBox01;
		private TextBox textBox02;
		private TextBox textBox12;
		private TextBox textBox11;
		private TextBox textBox10;
		private TextBox textBox22;
		private TextBox textBox21;
		private TextBox textBox20;

		private ConvSource convSrc;
		private System.ComponentModel.IContainer components = null;

		public ConvSourceSetup(ConvSource convSrc)
		{
			InitializeComponent();

			this.convSrc = convSrc;

			// Only a 3×3 mask fits the nine boxes; any other size aborts construction.
			if ((convSrc.mask.Width != 3) || (convSrc.mask.Height != 3))
			{
				throw new FennoniaException(this, "Mask in ConvSource is not 3x3");
			}

			// Values are shown rounded to two decimals, so a normalized all-ones mask reappears as
			// 0.11 in every box.
			this.textBox00.Text = ((Scalar)convSrc.mask[0, 0]).Value.ToString("0.00", Globals.nfi);
			this.textBox10.Text = ((Scalar)convSrc.mask[0, 1]).Value.ToString("0.00", Globals.nfi);
			this.textBox20.Text = ((Scalar)convSrc.mask[0, 2]).Value.ToString("0.00", Globals.nfi);

			this.textBox01.Text = ((Scalar)convSrc.mask[1, 0]).Value.ToString("0.00", Globals.nfi);
			this.textBox11.Text = ((Scalar)convSrc.mask[1, 1]).Value.ToString("0.00", Globals.nfi);
			this.textBox21.Text = ((Scalar)convSrc.mask[1, 2]).Value.ToString("0.00", Globals.nfi);

			this.textBox02.Text = ((Scalar)convSrc.mask[2, 0]).Value.ToString("0.00", Globals.nfi);
			this.textBox12.Text = ((Scalar)convSrc.mask[2, 1]).Value.ToString("0.00", Globals.nfi);
			this.textBox22.Text = ((Scalar)convSrc.mask[2, 2]).Value.ToString("0.00", Globals.nfi);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.textBox00 = new System.Windows.Forms.TextBox();
			this.textBox01 = new System.Windows.Forms.TextBox();
			this.textBox02 = new System.Windows.Forms.TextBox();
			this.textBox12 = new System.Windows.Forms.TextBox();
			this.textBox11 = new System.Windows.Forms.TextBox();
			this.textBox10 = new System.Windows.Forms.TextBox();
			this.textBox22 = new System.Windows.Forms.TextBox();
			this.textBox21 = new System.Windows.Forms.TextBox();
			this.textBox20 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// textBox00
			// 
			this.textBox00.Location = new System.Drawing.Point(8, 8);
			this.textBox00.Name = "textBox00";
			this.textBox00.Size = new System.Drawing.Size(56, 20);
			this.textBox00.TabIndex = 0;
			this.textBox00.Text = "textBox1";
			// 
			// textBox01
			// 
			this.textBox01.Location = new System.Drawing.Point(72, 8);
			this.textBox01.Name = "textBox01";
			this.textBox01.Size = new System.Drawing.Size(56, 20);
			this.textBox01.TabIndex = 1;
			this.textBox01.Text = "textBox2";
			// 
			// textBox02
			// 
			this.textBox02.Location = new System.Drawing.Point(136, 8);
			this.textBox02.Name = "textBox02";
			this.textBox02.Size = new System.Drawing.Size(56, 20);
			this.textBox02.TabIndex = 2;
			this.textBox02.Text = "textBox3";
			// 
			// textBox12
			// 
			this.textBox12.Location = new System.Drawing.Point(136, 32);
			this.textBox12.Name = "textBox12";
			this.textBox12.Size = new System.Drawing.Size(56, 20);
			this.textBox12.TabIndex = 5;
			this.textBox12.Text = "textBox4";
			// 
			// textBox11
			// 
			this.textBox11.Location = new System.Drawing.Point(72, 32);
			this.textBox11.Name = "textBox11";
			this.textBox11.Size = new System.Drawing.Size(56, 20);
			this.textBox11.TabIndex = 4;
			this.textBox11.Text = "textBox5";
			// 
			// textBox10
			// 
			this.textBox10.Location = new System.Drawing.Point(8, 32);
			this.textBox10.Name = "textBox10";
			this.textBox10.Size = new System.Drawing.Size(56, 20);
			this.textBox10.TabIndex = 3;
			this.textBox10.Text = "textBox6";
			// 
			// textBox22
			// 
			this.textBox22.Location = new System.Drawing.Point(136, 56);
			this.textBox22.Name = "textBox22";
			this.textBox22.Size = new System.Drawing.Size(56, 20);
			this.textBox22.TabIndex = 8;
			this.textBox22.Text = "textBox7";
			// 
			// textBox21
			// 
			this.textBox21.Location = new System.Drawing.Point(72, 56);
			this.textBox21.Name = "textBox21";
			this.textBox21.Size = new System.Drawing.Size(56, 20);
			this.textBox21.TabIndex = 7;
			this.textBox21.Text = "textBox8";
			// 
			// textBox20
			// 
			this.textBox20.Location = new System.Drawing.Point(8, 56);
			this.textBox20.Name = "textBox20";
			this.textBox20.Size = new System.Drawing.Size(56, 20);
			this.textBox20.TabIndex = 6;
			this.textBox20.Text = "textBox9";
			// 
			// ConvSourceSetup
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
						this.textBox22,
						this.textBox21,
						this.textBox20,
						this.textBox12,
						this.textBox11,
						this.textBox10,
						this.textBox02,
						this.textBox01,
						this.textBox00});
			this.Name = "ConvSourceSetup";
			this.Size = new System.Drawing.Size(200, 80);
			this.ResumeLayout(false);

		}
		#endregion

		public override bool OnOkClick()
		{
			UniformDataArray2D newMask = new UniformDataArray2D(typeof(Scalar), 3, 3);

			// Running total of the nine entries, used to scale the mask so its entries add up to
			// 1. For example, nine 1s give a sum of 9 and each entry becomes 1/9. A zero sum, as
			// in a 1, 0, -1 edge mask, skips the scaling and keeps the values as entered.
			double sum = 0;
			double item;

			// Text that does not parse makes double.Parse throw before convSrc.mask is assigned,
			// so the old mask stays in place.
			sum += item = double.Parse(this.textBox00.Text.Trim(), Globals.nfi); newMask[0, 0] = new Scalar(item);
			sum += item = double.Parse(this.textBox10.Text.Trim(), Globals.nfi); newMask[0, 1] = new Scalar(item);
			sum += item = double.Parse(this.textBox20.Text.Trim(), Globals.nfi); newMask[0, 2] = new Scalar(item);
			sum += item = double.Parse(this.textBox01.Text.Trim(), Globals.nfi); newMask[1, 0] = new Scalar(item);
			sum += item = double.Parse(this.textBox11.Text.Trim(), Globals.nfi); newMask[1, 1] = new Scalar(item);
			sum += item = double.Parse(this.textBox21.Text.Trim(), Globals.nfi); newMask[1, 2] = new Scalar(item);
			sum += item = double.Parse(this.textBox02.Text.Trim(), Globals.nfi); newMask[2, 0] = new Scalar(item);
			sum += item = double.Parse(this.textBox12.Text.Trim(), Globals.nfi); newMask[2, 1] = new Scalar(item);
			sum += item = double.Parse(this.textBox22.Text.Trim(), Globals.nfi); newMask[2, 2] = new Scalar(item);

			// normalize mask
			if (sum != 0)		
				for (int row = 0; row < 3; row++)
					for (int col = 0; col < 3; col ++)
						newMask[row, col] = new Scalar(((Scalar)newMask[row, col]).Value/sum);

			// The source gets a whole new array, and only after all nine values parsed.
			convSrc.mask = newMask;
			return true;
		}

		public override bool OnStornoClick()
		{
			return base.OnStornoClick();
		}

	}
}
