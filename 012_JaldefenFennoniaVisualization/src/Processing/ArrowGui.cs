#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

#endregion

namespace Jaldefen.Fennonia.Visualization.Processing
{
	/// <summary>
	/// Component for Arrow GUI.
	/// </summary>
	public class ArrowGui : GlyphGui
	{
		#region Private fields

		//default values
		private int tipResolution = Arrow.DefTipResolution;
		private double arrowLength = Arrow.DefArrowLength;
		private double tipRadius = Arrow.DefTipRadius;
		private double tipLength = Arrow.DefTipLength;
		private int shaftResolution = Arrow.DefShaftResoluion;
		private double shaftRadius = Arrow.DefShaftRadius;

		#endregion

		#region Public properties

		/// <summary>
		/// Gets the tip resolution.
		/// </summary>
		/// <value>The tip resolution.</value>
		public int TipResolution { get { return this.tipResolution; } }

		/// <summary>
		/// Gets the length.
		/// </summary>
		/// <value>The length.</value>
		public double ArrowLength { get { return this.arrowLength; } }

		/// <summary>
		/// Gets the radius of tip.
		/// </summary>
		/// <value>The radius.</value>
		public double TipRadius { get { return this.tipRadius; } }

		/// <summary>
		/// Gets the length of tip.
		/// </summary>
		/// <value>The length.</value>
		public double TipLength { get { return this.tipLength; } }

		/// <summary>
		/// Gets the shaft resoluion.
		/// </summary>
		/// <value>The shaft resoluion.</value>
		public int ShaftResoluion { get { return this.shaftResolution; } }

		/// <summary>
		/// Gets the shaft radius.
		/// </summary>
		/// <value>The shaft radius.</value>
		public double ShaftRadius { get { return this.shaftRadius; } }

		#endregion

		#region Constructor, destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="ArrowGui"/> class.
		/// </summary>
		public ArrowGui()
		{
			// Controls must exist before InitGuiValues writes into their text boxes.
			InitializeComponent();
			// Fills the boxes from the field defaults; the sliders keep their designer values and
			// are not synced to these numbers.
			InitGuiValues();
		}

		#endregion

		#region Public methods

		/// <summary>
		/// returns parametrs as strings.
		/// </summary>
		/// <returns></returns>
		public override List<string> GetParametrs()
		{
			// The position of each value is its meaning, so this order must match the indexes read
			// back in SetParametrs: tip resolution, arrow length, tip radius, tip length, shaft
			// resolution, shaft radius.
			List<string> paramets = new List<string>();

			paramets.Add(tipResolution.ToString());
			// Doubles are written with Globals.nfi so the same text parses back regardless of the
			// user's regional settings; the integers use the current culture.
			paramets.Add(arrowLength.ToString(Globals.nfi));
			paramets.Add(tipRadius.ToString(Globals.nfi));
			paramets.Add(tipLength.ToString(Globals.nfi));
			paramets.Add(shaftResolution.ToString());
			paramets.Add(shaftRadius.ToString(Globals.nfi));

			return paramets;
		}

		/// <summary>
		/// Sets the parametrs.
		/// </summary>
		/// <param name="paramets">parameters as strings.</param>
		public override void SetParametrs(List<string> paramets)
		{
			// Expects at least six entries in the order GetParametrs writes them; a shorter list
			// throws ArgumentOutOfRangeException, and text that is not a number throws
			// FormatException before any later field is read, leaving earlier fields already
			// changed.
			tipResolution = int.Parse(paramets[0]);
			arrowLength = double.Parse(paramets[1], Globals.nfi);
			tipRadius = double.Parse(paramets[2], Globals.nfi);
			tipLength = double.Parse(paramets[3], Globals.nfi);
			shaftResolution = int.Parse(paramets[4], Globals.nfi);
			shaftRadius = double.Parse(paramets[5], Globals.nfi);

			// Refreshes the text boxes so the panel shows the restored values; it does not set
			// glyphParametrsChanged.
			InitGuiValues();
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Inits the GUI values.
		/// </summary>
		private void InitGuiValues()
		{
			//radius
			tipRadiusTBox.Text = this.tipRadius.ToString(Globals.nfi);
			tipLengthTBox.Text = this.tipLength.ToString(Globals.nfi);
			shaftResTBox.Text = this.shaftResolution.ToString(Globals.nfi);
			shaftRadiusTBox.Text = this.shaftRadius.ToString(Globals.nfi);
			tipResTBox.Text = this.tipResolution.ToString(Globals.nfi);
			ArrowLengthTbox.Text = this.arrowLength.ToString(Globals.nfi);
		}

		/// <summary>
		/// Handles the LostFocus event of the TipRadiusTBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void TipRadiusTBox_LostFocus(object sender, EventArgs e)
		{
			// On success ParseDouble writes straight into the field through ref, so the stored
			// value changes before glyphParametrsChanged is set.
			bool success = ParseDouble(ref this.tipRadius, tipRadiusTBox.Text, "Height must be positive double", false);

			if(!success)
			{
				// The text box is reset to the value the field still holds from before this
				// failed parse, so the box and the stored value stay the same.
				tipRadiusTBox.Text = this.tipRadius.ToString(Globals.nfi);
				return;
			}

			glyphParametrsChanged = true;
		}

		/// <summary>
		/// Handles the Scroll event of the TipRadiusTBar control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void TipRadiusTBar_Scroll(object sender, EventArgs e)
		{
			// The slider only supplies whole numbers, so from the bar the tip radius moves in
			// steps of 1 from 0 to 1000; fractional values can only be typed.
			tipRadiusTBox.Text = this.tipRadiusTBar.Value.ToString();
			// Reuses the text box handler so slider and typed input pass through the same parsing
			// and change flag; sender and e are not read there.
			TipRadiusTBox_LostFocus(null, null);
		}

		/// <summary>
		/// Handles the LostFocus event of the TipLengthTBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void TipLengthTBox_LostFocus(object sender, EventArgs e)
		{
			bool success = ParseDouble(ref this.tipLength, tipLengthTBox.Text, "Height must be positive double", false);

			if(!success)
			{
				tipLengthTBox.Text = this.tipLength.ToString(Globals.nfi);
				return;
			}

			glyphParametrsChanged = true;
		}

		/// <summary>
		/// Handles the Scroll event of the TipLengthTBar control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void TipLengthTBar_Scroll(object sender, EventArgs e)
		{
			// From the bar the tip length steps by 1 between 0 and 100.
			tipLengthTBox.Text = this.tipLengthTBar.Value.ToString();
			TipLengthTBox_LostFocus(null, null);
		}

		/// <summary>
		/// Handles the LostFocus event of the ShaftResTBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void ShaftResTBox_LostFocus(object sender, EventArgs e)
		{
			// A rejected entry restores the text of the field, which keeps its previous value.
			bool success = ParseInt(ref this.shaftResolution, shaftResTBox.Text, "Coordinates must be positive integers");

			if(!success)
			{
				shaftResTBox.Text = this.shaftResolution.ToString(Globals.nfi);
				return;
			}

			glyphParametrsChanged = true;
		}

		/// <summary>
		/// Handles the Scroll event of the ShaftResTBar control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void ShaftResTBar_Scroll(object sender, EventArgs e)
		{
			// From the bar the shaft resolution is 3 to 128, the same range as the tip resolution
			// bar.
			shaftResTBox.Text = this.shaftResTBar.Value.ToString();
			ShaftResTBox_LostFocus(null, null);
		}

		/// <summary>
		/// Handles the LostFocus event of the ShaftRadiusTBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void ShaftRadiusTBox_LostFocus(object sender, EventArgs e)
		{
			bool success = ParseDouble(ref this.shaftRadius, shaftRadiusTBox.Text, "Height must be positive double", false);

			if(!success)
			{
				shaftRadiusTBox.Text = this.shaftRadius.ToString(Globals.nfi);
				return;
			}

			glyphParametrsChanged = true;
		}

		/// <summary>
		/// Handles the Scroll event of the shafRadiusTBar control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void ShafRadiusTBar_Scroll(object sender, EventArgs e)
		{
			// From the bar the shaft radius steps by 1 between 0 and 50.
			shaftRadiusTBox.Text = this.shafRadiusTBar.Value.ToString();
			ShaftRadiusTBox_LostFocus(null, null);
		}

		/// <summary>
		/// Handles the LostFocus event of the TipResTBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void TipResTBox_LostFocus(object sender, EventArgs e)
		{
			bool success = ParseInt(ref this.tipResolution, tipResTBox.Text, "Coordinates must be positive integers");

			if(!success)
			{
				tipResTBox.Text = this.tipResolution.ToString(Globals.nfi);
				return;
			}

			glyphParametrsChanged = true;
		}

		/// <summary>
		/// Handles the Scroll event of the TipResTBar control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void TipResTBar_Scroll(object sender, EventArgs e)
		{
			// From the bar the tip resolution is 3 to 128; a typed value is checked only by
			// ParseInt, not against these limits.
			tipResTBox.Text = this.tipResTBar.Value.ToString();
			TipResTBox_LostFocus(null, null);
		}

		private void arrowLengthTBar_Scroll(object sender, EventArgs e)
		{
			// This bar sets no Minimum or Maximum, so it takes the TrackBar defaults of 0 to 10.
			ArrowLengthTbox.Text = this.arrowLengthTBar.Value.ToString();
			ArrowLengthTbox_LostFocus(null, null);
		}

		private void ArrowLengthTbox_LostFocus(object sender, EventArgs e)
		{
			bool success = ParseDouble(ref this.arrowLength, ArrowLengthTbox.Text, "Height must be positive double", false);

			if(!success)
			{
				// Like the other boxes, a failed parse shows arrowLength again and leaves it
				// unchanged.
				ArrowLengthTbox.Text = this.arrowLength.ToString(Globals.nfi);
				return;
			}

			glyphParametrsChanged = true;
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control"></see> and its child controls and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// components is never assigned in InitializeComponent, so it is null here and only the
			// base disposal runs.
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tipResTBar = new System.Windows.Forms.TrackBar();
			this.label1 = new System.Windows.Forms.Label();
			this.tipResTBox = new System.Windows.Forms.TextBox();
			this.tipRadiusTBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.tipRadiusTBar = new System.Windows.Forms.TrackBar();
			this.tipLengthTBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.tipLengthTBar = new System.Windows.Forms.TrackBar();
			this.shaftResTBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.shaftResTBar = new System.Windows.Forms.TrackBar();
			this.shaftRadiusTBox = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.shafRadiusTBar = new System.Windows.Forms.TrackBar();
			this.label6 = new System.Windows.Forms.Label();
			this.arrowLengthTBar = new System.Windows.Forms.TrackBar();
			this.ArrowLengthTbox = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.tipResTBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tipRadiusTBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tipLengthTBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.shaftResTBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.shafRadiusTBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.arrowLengthTBar)).BeginInit();
			this.SuspendLayout();
			// 
			// tipResTBar
			// 
			this.tipResTBar.Location = new System.Drawing.Point(63, 18);
			this.tipResTBar.Maximum = 128;
			this.tipResTBar.Minimum = 3;
			this.tipResTBar.Name = "tipResTBar";
			this.tipResTBar.Size = new System.Drawing.Size(90, 45);
			this.tipResTBar.TabIndex = 14;
			this.tipResTBar.Value = 3;
			this.tipResTBar.Scroll += new System.EventHandler(this.TipResTBar_Scroll);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 23);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(57, 26);
			this.label1.TabIndex = 13;
			this.label1.Text = "Tip\r\nResolution";
			// 
			// tipResTBox
			// 
			this.tipResTBox.Location = new System.Drawing.Point(159, 29);
			this.tipResTBox.Name = "tipResTBox";
			this.tipResTBox.Size = new System.Drawing.Size(45, 20);
			this.tipResTBox.TabIndex = 12;
			this.tipResTBox.LostFocus += new System.EventHandler(this.TipResTBox_LostFocus);
			// 
			// tipRadiusTBox
			// 
			this.tipRadiusTBox.Location = new System.Drawing.Point(159, 75);
			this.tipRadiusTBox.Name = "tipRadiusTBox";
			this.tipRadiusTBox.Size = new System.Drawing.Size(45, 20);
			this.tipRadiusTBox.TabIndex = 12;
			this.tipRadiusTBox.LostFocus += new System.EventHandler(this.TipRadiusTBox_LostFocus);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 69);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 26);
			this.label2.TabIndex = 13;
			this.label2.Text = "Tip\r\nRadius";
			// 
			// tipRadiusTBar
			// 
			this.tipRadiusTBar.Location = new System.Drawing.Point(63, 64);
			this.tipRadiusTBar.Maximum = 1000;
			this.tipRadiusTBar.Name = "tipRadiusTBar";
			this.tipRadiusTBar.Size = new System.Drawing.Size(90, 45);
			this.tipRadiusTBar.TabIndex = 14;
			this.tipRadiusTBar.Scroll += new System.EventHandler(this.TipRadiusTBar_Scroll);
			// 
			// tipLengthTBox
			// 
			this.tipLengthTBox.Location = new System.Drawing.Point(159, 114);
			this.tipLengthTBox.Name = "tipLengthTBox";
			this.tipLengthTBox.Size = new System.Drawing.Size(45, 20);
			this.tipLengthTBox.TabIndex = 12;
			this.tipLengthTBox.LostFocus += new System.EventHandler(this.TipLengthTBox_LostFocus);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(8, 108);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(40, 26);
			this.label3.TabIndex = 13;
			this.label3.Text = "Tip\r\nLength";
			// 
			// tipLengthTBar
			// 
			this.tipLengthTBar.Location = new System.Drawing.Point(63, 103);
			this.tipLengthTBar.Maximum = 100;
			this.tipLengthTBar.Name = "tipLengthTBar";
			this.tipLengthTBar.Size = new System.Drawing.Size(90, 45);
			this.tipLengthTBar.TabIndex = 14;
			this.tipLengthTBar.Scroll += new System.EventHandler(this.TipLengthTBar_Scroll);
			// 
			// shaftResTBox
			// 
			this.shaftResTBox.Location = new System.Drawing.Point(159, 155);
			this.shaftResTBox.Name = "shaftResTBox";
			this.shaftResTBox.Size = new System.Drawing.Size(45, 20);
			this.shaftResTBox.TabIndex = 12;
			this.shaftResTBox.LostFocus += new System.EventHandler(this.ShaftResTBox_LostFocus);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(8, 149);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(57, 26);
			this.label4.TabIndex = 13;
			this.label4.Text = "Shaft\r\nResolution";
			// 
			// shaftResTBar
			// 
			this.shaftResTBar.Location = new System.Drawing.Point(63, 144);
			this.shaftResTBar.Maximum = 128;
			this.shaftResTBar.Minimum = 3;
			this.shaftResTBar.Name = "shaftResTBar";
			this.shaftResTBar.Size = new System.Drawing.Size(90, 45);
			this.shaftResTBar.TabIndex = 14;
			this.shaftResTBar.Value = 3;
			this.shaftResTBar.Scroll += new System.EventHandler(this.ShaftResTBar_Scroll);
			// 
			// shaftRadiusTBox
			// 
			this.shaftRadiusTBox.Location = new System.Drawing.Point(159, 203);
			this.shaftRadiusTBox.Name = "shaftRadiusTBox";
			this.shaftRadiusTBox.Size = new System.Drawing.Size(45, 20);
			this.shaftRadiusTBox.TabIndex = 12;
			this.shaftRadiusTBox.LostFocus += new System.EventHandler(this.ShaftRadiusTBox_LostFocus);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(8, 192);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(40, 26);
			this.label5.TabIndex = 13;
			this.label5.Text = "Shaft\r\nRadius";
			// 
			// shafRadiusTBar
			// 
			this.shafRadiusTBar.Location = new System.Drawing.Point(63, 192);
			this.shafRadiusTBar.Maximum = 50;
			this.shafRadiusTBar.Name = "shafRadiusTBar";
			this.shafRadiusTBar.Size = new System.Drawing.Size(90, 45);
			this.shafRadiusTBar.TabIndex = 14;
			this.shafRadiusTBar.Scroll += new System.EventHandler(this.ShafRadiusTBar_Scroll);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(8, 256);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(40, 26);
			this.label6.TabIndex = 15;
			this.label6.Text = "Arrow\r\nLength";
			// 
			// arrowLengthTBar
			// 
			this.arrowLengthTBar.Location = new System.Drawing.Point(63, 256);
			this.arrowLengthTBar.Name = "arrowLengthTBar";
			this.arrowLengthTBar.Size = new System.Drawing.Size(90, 45);
			this.arrowLengthTBar.TabIndex = 16;
			this.arrowLengthTBar.Scroll += new System.EventHandler(this.arrowLengthTBar_Scroll);
			// 
			// ArrowLengthTbox
			// 
			this.ArrowLengthTbox.Location = new System.Drawing.Point(159, 268);
			this.ArrowLengthTbox.Name = "ArrowLengthTbox";
			this.ArrowLengthTbox.Size = new System.Drawing.Size(45, 20);
			this.ArrowLengthTbox.TabIndex = 17;
			this.ArrowLengthTbox.LostFocus += new System.EventHandler(this.ArrowLengthTbox_LostFocus);
			// 
			// ArrowGui
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this.ArrowLengthTbox);
			this.Controls.Add(this.arrowLengthTBar);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.shafRadiusTBar);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.shaftResTBar);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.tipLengthTBar);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.shaftRadiusTBox);
			this.Controls.Add(this.tipRadiusTBar);
			this.Controls.Add(this.shaftResTBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.tipLengthTBox);
			this.Controls.Add(this.tipResTBar);
			this.Controls.Add(this.tipRadiusTBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.tipResTBox);
			this.Name = "ArrowGui";
			this.Size = new System.Drawing.Size(208, 308);
			((System.ComponentModel.ISupportInitialize)(this.tipResTBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tipRadiusTBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tipLengthTBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.shaftResTBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.shafRadiusTBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.arrowLengthTBar)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TrackBar tipResTBar;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tipResTBox;
		private System.Windows.Forms.TextBox tipRadiusTBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TrackBar tipRadiusTBar;
		private System.Windows.Forms.TextBox tipLengthTBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TrackBar tipLengthTBar;
		private System.Windows.Forms.TextBox shaftResTBox;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TrackBar shaftResTBar;
		private System.Windows.Forms.TextBox shaftRadiusTBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TrackBar shafRadiusTBar;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TrackBar arrowLengthTBar;
		private System.Windows.Forms.TextBox ArrowLengthTbox;

		#endregion
	}
}
