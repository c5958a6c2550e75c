/*
 * Shows an Elevation module's settings and writes them back to it. The constructor copies the
 * module's user elevation vector, color mapping and color attribute name into the controls.
 * OnOkClick reads the controls and sets the same three settings on the module, so edits have no
 * effect until it runs. The axis buttons replace the vector with a unit axis. The check box turns
 * the attribute name box on or off.
 */
using System;
using Vector3D = Jaldefen.Fennonia.Numerics.Vector3D;
using Jaldefen.Fennonia.Core;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

// Testing's ElevationFilter opens this setup on an Elevation of its own and reads the vector set in it.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Testing")]

namespace Jaldefen.Fennonia.Visualization.Processing
{
	/// <summary>
	/// Panel that edits one Elevation module in place; it keeps only the controls' values between
	/// the constructor and OnOkClick.
	/// </summary>
	public class ElevationSetup : ModuleSetup
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown numUpDnX;
		private System.Windows.Forms.NumericUpDown numUpDnY;
		private System.Windows.Forms.NumericUpDown numUpDnZ;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Button buttonX;
		private System.Windows.Forms.Button buttonY;
		private System.Windows.Forms.Button buttonZ;
		private System.Windows.Forms.RadioButton radioButtonClassic;
		private System.Windows.Forms.RadioButton radioButtonBurn;
		private System.Windows.Forms.RadioButton radioButtonGray;
		private System.Windows.Forms.RadioButton radioButtonXray;
		private System.Windows.Forms.RadioButton radioButtonCopper;
		private System.Windows.Forms.RadioButton radioButtonSepia;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.TextBox textBoxColorAttr;
		private System.Windows.Forms.CheckBox checkBoxColorAttr;

		/// <summary>
		/// Module read once in the constructor and written in OnOkClick; the panel keeps no other
		/// copy of its settings.
		/// </summary>
		private Elevation parentModule;

		/// <summary>
		/// Module elevation constructor.
		/// </summary>
		/// <param name="parentModule">pointer to parent module</param>
		public ElevationSetup(Elevation parentModule)
		{
			// Must run first: the controls assigned below are created here and are null before it.
			InitializeComponent();

			// Parent module
			this.parentModule = parentModule;

			// Get elevation
			Vector3D userElevationVector = parentModule.UserElevationVector;

			// Init M-U controls
			numUpDnX.Value = (decimal)userElevationVector.X;
			// NumericUpDown.Value throws ArgumentOutOfRangeException for a value outside the
			// control's Minimum..Maximum, so an out-of-range stored component stops construction.
			numUpDnY.Value = (decimal)userElevationVector.Y;
			numUpDnZ.Value = (decimal)userElevationVector.Z;

			// Get color mapping
			switch (parentModule.SelectedColorMapping)
			{
				// If the mapping matches no case, no radio button is checked, and OnOkClick then
				// falls through to its final branch and stores Sepia.
				case ColorMapping.Classic:
					radioButtonClassic.Checked = true;
					break;
				case ColorMapping.Burn:
					radioButtonBurn.Checked = true;
					break;
				case ColorMapping.Gray:
					radioButtonGray.Checked = true;
					break;
				case ColorMapping.Xray:
					radioButtonXray.Checked = true;
					break;
				case ColorMapping.Copper:
					radioButtonCopper.Checked = true;
					break;
				case ColorMapping.Sepia:
					radioButtonSepia.Checked = true;
					break;
			}

			// Get color attribute
			bool isUsingDefaultColorAttr;
			// The out flag reports whether the module currently uses its default attribute name.
			string colorAttr = parentModule.GetColorAttrName(out isUsingDefaultColorAttr);

			// Set color attr
			textBoxColorAttr.Text = colorAttr;
			// CheckedChanged fires only when the value changes; from the initial unchecked state,
			// true disables the text box and false leaves it enabled.
			checkBoxColorAttr.Checked = isUsingDefaultColorAttr;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the overall method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ElevationSetup));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.buttonZ = new System.Windows.Forms.Button();
			this.buttonY = new System.Windows.Forms.Button();
			this.buttonX = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.numUpDnZ = new System.Windows.Forms.NumericUpDown();
			this.numUpDnY = new System.Windows.Forms.NumericUpDown();
			this.numUpDnX = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.radioButtonSepia = new System.Windows.Forms.RadioButton();
			this.radioButtonCopper = new System.Windows.Forms.RadioButton();
			this.radioButtonXray = new System.Windows.Forms.RadioButton();
			this.radioButtonGray = new System.Windows.Forms.RadioButton();
			this.radioButtonBurn = new System.Windows.Forms.RadioButton();
			this.radioButtonClassic = new System.Windows.Forms.RadioButton();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.checkBoxColorAttr = new System.Windows.Forms.CheckBox();
			this.textBoxColorAttr = new System.Windows.Forms.TextBox();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numUpDnZ)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numUpDnY)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numUpDnX)).BeginInit();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.buttonZ);
			this.groupBox1.Controls.Add(this.buttonY);
			this.groupBox1.Controls.Add(this.buttonX);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.numUpDnZ);
			this.groupBox1.Controls.Add(this.numUpDnY);
			this.groupBox1.Controls.Add(this.numUpDnX);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(264, 176);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Direction of elevation";
			// 
			// buttonZ
			// 
			this.buttonZ.Location = new System.Drawing.Point(176, 136);
			this.buttonZ.Name = "buttonZ";
			this.buttonZ.Size = new System.Drawing.Size(72, 23);
			this.buttonZ.TabIndex = 12;
			this.buttonZ.Text = "Z axis align";
			this.buttonZ.Click += new System.EventHandler(this.buttonXYZ_Click);
			// 
			// buttonY
			// 
			this.buttonY.Location = new System.Drawing.Point(96, 136);
			this.buttonY.Name = "buttonY";
			this.buttonY.Size = new System.Drawing.Size(72, 23);
			this.buttonY.TabIndex = 11;
			this.buttonY.Text = "Y axis align";
			this.buttonY.Click += new System.EventHandler(this.buttonXYZ_Click);
			// 
			// buttonX
			// 
			this.buttonX.Location = new System.Drawing.Point(16, 136);
			this.buttonX.Name = "buttonX";
			this.buttonX.Size = new System.Drawing.Size(72, 23);
			this.buttonX.TabIndex = 10;
			this.buttonX.Text = "X axis align";
			this.buttonX.Click += new System.EventHandler(this.buttonXYZ_Click);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(176, 104);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(16, 23);
			this.label6.TabIndex = 9;
			this.label6.Text = "Z";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(96, 104);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(16, 23);
			this.label5.TabIndex = 8;
			this.label5.Text = "Y";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 104);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(16, 23);
			this.label4.TabIndex = 7;
			this.label4.Text = "X";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// numUpDnZ
			// 
			this.numUpDnZ.DecimalPlaces = 2;
			this.numUpDnZ.Location = new System.Drawing.Point(192, 104);
			this.numUpDnZ.Minimum = new System.Decimal(new int[] {
																	 100,
																	 0,
																	 0,
																	 -2147483648});
			this.numUpDnZ.Name = "numUpDnZ";
			this.numUpDnZ.Size = new System.Drawing.Size(56, 20);
			this.numUpDnZ.TabIndex = 6;
			// 
			// numUpDnY
			// 
			this.numUpDnY.DecimalPlaces = 2;
			this.numUpDnY.Location = new System.Drawing.Point(112, 104);
			this.numUpDnY.Minimum = new System.Decimal(new int[] {
																	 100,
																	 0,
																	 0,
																	 -2147483648});
			this.numUpDnY.Name = "numUpDnY";
			this.numUpDnY.Size = new System.Drawing.Size(56, 20);
			this.numUpDnY.TabIndex = 5;
			// 
			// numUpDnX
			// 
			this.numUpDnX.DecimalPlaces = 2;
			this.numUpDnX.Location = new System.Drawing.Point(32, 104);
			this.numUpDnX.Minimum = new System.Decimal(new int[] {
																	 100,
																	 0,
																	 0,
																	 -2147483648});
			this.numUpDnX.Name = "numUpDnX";
			this.numUpDnX.Size = new System.Drawing.Size(56, 20);
			this.numUpDnX.TabIndex = 4;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 80);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(88, 23);
			this.label3.TabIndex = 2;
			this.label3.Text = "Elevation vector";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(176, 23);
			this.label2.TabIndex = 1;
			this.label2.Text = "Note 2: Vector length is irrelevant.";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(240, 32);
			this.label1.TabIndex = 0;
			this.label1.Text = "Note 1: These settings have no effect if there is a vector connected to module in" +
				"put port.";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.radioButtonSepia);
			this.groupBox2.Controls.Add(this.radioButtonCopper);
			this.groupBox2.Controls.Add(this.radioButtonXray);
			this.groupBox2.Controls.Add(this.radioButtonGray);
			this.groupBox2.Controls.Add(this.radioButtonBurn);
			this.groupBox2.Controls.Add(this.radioButtonClassic);
			this.groupBox2.Location = new System.Drawing.Point(8, 256);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(264, 176);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Color mapping";
			// 
			// radioButtonSepia
			// 
			this.radioButtonSepia.Image = ((System.Drawing.Image)(resources.GetObject("radioButtonSepia.Image")));
			this.radioButtonSepia.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.radioButtonSepia.Location = new System.Drawing.Point(16, 144);
			this.radioButtonSepia.Name = "radioButtonSepia";
			this.radioButtonSepia.Size = new System.Drawing.Size(232, 24);
			this.radioButtonSepia.TabIndex = 5;
			this.radioButtonSepia.Text = "Sepia";
			// 
			// radioButtonCopper
			// 
			this.radioButtonCopper.Image = ((System.Drawing.Image)(resources.GetObject("radioButtonCopper.Image")));
			this.radioButtonCopper.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.radioButtonCopper.Location = new System.Drawing.Point(16, 120);
			this.radioButtonCopper.Name = "radioButtonCopper";
			this.radioButtonCopper.Size = new System.Drawing.Size(232, 24);
			this.radioButtonCopper.TabIndex = 4;
			this.radioButtonCopper.Text = "Copper";
			// 
			// radioButtonXray
			// 
			this.radioButtonXray.Image = ((System.Drawing.Image)(resources.GetObject("radioButtonXray.Image")));
			this.radioButtonXray.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.radioButtonXray.Location = new System.Drawing.Point(16, 96);
			this.radioButtonXray.Name = "radioButtonXray";
			this.radioButtonXray.Size = new System.Drawing.Size(232, 24);
			this.radioButtonXray.TabIndex = 3;
			this.radioButtonXray.Text = "X-ray";
			// 
			// radioButtonGray
			// 
			this.radioButtonGray.Image = ((System.Drawing.Image)(resources.GetObject("radioButtonGray.Image")));
			this.radioButtonGray.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.radioButtonGray.Location = new System.Drawing.Point(16, 72);
			this.radioButtonGray.Name = "radioButtonGray";
			this.radioButtonGray.Size = new System.Drawing.Size(232, 24);
			this.radioButtonGray.TabIndex = 2;
			this.radioButtonGray.Text = "Grayscale";
			// 
			// radioButtonBurn
			// 
			this.radioButtonBurn.Image = ((System.Drawing.Image)(resources.GetObject("radioButtonBurn.Image")));
			this.radioButtonBurn.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.radioButtonBurn.Location = new System.Drawing.Point(16, 48);
			this.radioButtonBurn.Name = "radioButtonBurn";
			this.radioButtonBurn.Size = new System.Drawing.Size(232, 24);
			this.radioButtonBurn.TabIndex = 1;
			this.radioButtonBurn.Text = "Burn";
			// 
			// radioButtonClassic
			// 
			this.radioButtonClassic.Image = ((System.Drawing.Image)(resources.GetObject("radioButtonClassic.Image")));
			this.radioButtonClassic.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.radioButtonClassic.Location = new System.Drawing.Point(16, 24);
			this.radioButtonClassic.Name = "radioButtonClassic";
			this.radioButtonClassic.Size = new System.Drawing.Size(232, 24);
			this.radioButtonClassic.TabIndex = 0;
			this.radioButtonClassic.Text = "Classic";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.checkBoxColorAttr);
			this.groupBox3.Controls.Add(this.textBoxColorAttr);
			this.groupBox3.Location = new System.Drawing.Point(8, 192);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(264, 56);
			this.groupBox3.TabIndex = 2;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Color attribute name";
			// 
			// checkBoxColorAttr
			// 
			this.checkBoxColorAttr.Location = new System.Drawing.Point(120, 24);
			this.checkBoxColorAttr.Name = "checkBoxColorAttr";
			this.checkBoxColorAttr.Size = new System.Drawing.Size(80, 24);
			this.checkBoxColorAttr.TabIndex = 1;
			this.checkBoxColorAttr.Text = "Use default";
			this.checkBoxColorAttr.CheckedChanged += new System.EventHandler(this.checkBoxColorAttr_CheckedChanged);
			// 
			// textBoxColorAttr
			// 
			this.textBoxColorAttr.Location = new System.Drawing.Point(16, 24);
			this.textBoxColorAttr.Name = "textBoxColorAttr";
			this.textBoxColorAttr.Size = new System.Drawing.Size(96, 20);
			this.textBoxColorAttr.TabIndex = 0;
			this.textBoxColorAttr.Text = "textBox1";
			// 
			// ElevationSetup
			// 
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Name = "ElevationSetup";
			this.Size = new System.Drawing.Size(280, 440);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numUpDnZ)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numUpDnY)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numUpDnX)).EndInit();
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Stores the vector, the mapping and the attribute name on the module in that order, and
		/// returns true in every case.
		/// </summary>
		public override bool OnOkClick()
		{
			// Set user elevation vector
			parentModule.UserElevationVector = new Vector3D((double)numUpDnX.Value, (double)numUpDnY.Value, (double)numUpDnZ.Value);

			// Set selected color mapping
			if (radioButtonClassic.Checked)
			{
				// Buttons are tested in display order; the first checked one wins, and Sepia is
				// the fallback.
				parentModule.SelectedColorMapping = ColorMapping.Classic;
			}
			else if (radioButtonBurn.Checked)
			{
				parentModule.SelectedColorMapping = ColorMapping.Burn;
			}
			else if (radioButtonGray.Checked)
			{
				parentModule.SelectedColorMapping = ColorMapping.Gray;
			}
			else if (radioButtonXray.Checked)
			{
				parentModule.SelectedColorMapping = ColorMapping.Xray;
			}
			else if (radioButtonCopper.Checked)
			{
				parentModule.SelectedColorMapping = ColorMapping.Copper;
			}
			else
			{
				parentModule.SelectedColorMapping = ColorMapping.Sepia;
			}

			// Save color attr
			parentModule.SetColorAttrName(textBoxColorAttr.Text, checkBoxColorAttr.Checked);

			// All went well
			return true;
		}

		/// <summary>
		/// Shared Click handler for the three axis buttons; the sender tells which axis to align
		/// to.
		/// </summary>
		private void buttonXYZ_Click(object sender, EventArgs E)
		{
			decimal x = new decimal(0);
			decimal y = new decimal(0);
			decimal z = new decimal(0);

			if (sender.Equals(buttonX))
			{
				x = new decimal(1.0);
			}
			else if (sender.Equals(buttonY))
			{
				y = new decimal(1.0);
			}
			else
			{
				// Any sender other than buttonX or buttonY selects the Z axis.
				z = new decimal(1.0);
			}

			// For example, buttonY sets the controls to (0, 1, 0); the vector's length does not
			// matter to the module.
			numUpDnX.Value = x;
			numUpDnY.Value = y;
			numUpDnZ.Value = z;
		}

		private void checkBoxColorAttr_CheckedChanged(object sender, EventArgs e)
		{
			// Disabling the box does not clear it; OnOkClick still passes its text together with
			// the check state.
			textBoxColorAttr.Enabled = !checkBoxColorAttr.Checked;
		}
	}
}
