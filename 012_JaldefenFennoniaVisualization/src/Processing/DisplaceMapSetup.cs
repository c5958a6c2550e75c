/*
 * Edits the settings of a DisplaceMap module through a WinForms panel. The constructor copies the
 * module's elevation factor, grid placement, elevation attribute name, size mode and square-cell
 * flag into the controls. OnOkClick writes them back, so the module changes only when OnOkClick
 * runs. Two checkbox handlers disable the fields that those boxes override.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing
{
  public class DisplaceMapSetup : ModuleSetup
  {
    #region Setup UI

    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.RadioButton radioButton1stQuadrant;
    private System.Windows.Forms.GroupBox groupBox2;
    private System.Windows.Forms.RadioButton radioButtonCellSize;
    private System.Windows.Forms.RadioButton radioButtonMeshSize;
    private System.Windows.Forms.CheckBox checkBoxSquare;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.RadioButton radioButtonCentered;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.NumericUpDown numUpDnElevFactor;
    private System.Windows.Forms.TextBox textBoxElevAttr;
    private System.Windows.Forms.CheckBox checkBoxElevAttr;
    private System.Windows.Forms.NumericUpDown numUpDnY;
    private System.Windows.Forms.NumericUpDown numUpDnX;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.GroupBox groupBox3;

    #endregion

    private DisplaceMap parentModule;

    public DisplaceMapSetup(DisplaceMap parentModule)
    {
      // This must run before the values are loaded so that the CheckedChanged handlers are already
      // attached; checking the boxes below then also disables the fields they override.
      InitializeComponent();
      this.parentModule = parentModule;
      numUpDnElevFactor.Value = (decimal)parentModule.ElevationFactor;
      if (parentModule.GridCentered)
      {
        radioButtonCentered.Checked = true;
      }
      else
      {
        radioButton1stQuadrant.Checked = true;
      }
      bool useDefault;
      textBoxElevAttr.Text = parentModule.GetElevAttrName(out useDefault);
      checkBoxElevAttr.Checked = useDefault;
      checkBoxSquare.Checked = parentModule.SquareCells;
      double sizeX, sizeY;
      // GetSize returns true when X and Y hold the whole mesh size and false when they hold one
      // cell's size; the two values fill the fields either way.
      if (parentModule.GetSize(out sizeX, out sizeY))
      {
        radioButtonMeshSize.Checked = true;
      }
      else
      {
        radioButtonCellSize.Checked = true;
      }
      // These fields accept 0 to 500 and the elevation factor accepts -500 to 500; NumericUpDown
      // throws on a value outside its range.
      numUpDnX.Value = (decimal)sizeX;
      numUpDnY.Value = (decimal)sizeY;
    }

		//--------------------------------------------------------------------------------
    // UI stuff
		private void InitializeComponent() {
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioButtonCentered = new System.Windows.Forms.RadioButton();
			this.radioButton1stQuadrant = new System.Windows.Forms.RadioButton();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.checkBoxSquare = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.radioButtonMeshSize = new System.Windows.Forms.RadioButton();
			this.radioButtonCellSize = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.numUpDnY = new System.Windows.Forms.NumericUpDown();
			this.numUpDnX = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.numUpDnElevFactor = new System.Windows.Forms.NumericUpDown();
			this.checkBoxElevAttr = new System.Windows.Forms.CheckBox();
			this.textBoxElevAttr = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numUpDnY)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numUpDnX)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numUpDnElevFactor)).BeginInit();
			base.SuspendLayout();

			// groupBox1
			this.groupBox1.Controls.Add((Control)this.radioButtonCentered);
			this.groupBox1.Controls.Add((Control)this.radioButton1stQuadrant);
			this.groupBox1.Location = new System.Drawing.Point(8, 24);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(216, 80);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Output mesh position";

			// radioButtonCentered
			this.radioButtonCentered.Location = new System.Drawing.Point(16, 48);
			this.radioButtonCentered.Name = "radioButtonCentered";
			this.radioButtonCentered.Size = new System.Drawing.Size(112, 24);
			this.radioButtonCentered.TabIndex = 1;
			this.radioButtonCentered.Text = "Centered at origin";

			// radioButton1stQuadrant
			this.radioButton1stQuadrant.Location = new System.Drawing.Point(16, 24);
			this.radioButton1stQuadrant.Name = "radioButton1stQuadrant";
			this.radioButton1stQuadrant.Size = new System.Drawing.Size(168, 24);
			this.radioButton1stQuadrant.TabIndex = 0;
			this.radioButton1stQuadrant.Text = "From origin to first quadrant";

			// groupBox2
			this.groupBox2.Controls.Add((Control)this.groupBox3);
			this.groupBox2.Controls.Add((Control)this.groupBox1);
			this.groupBox2.Location = new System.Drawing.Point(8, 96);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(232, 264);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Regular 2D grid input specific";

			// groupBox3
			this.groupBox3.Controls.Add((Control)this.checkBoxSquare);
			this.groupBox3.Controls.Add((Control)this.label2);
			this.groupBox3.Controls.Add((Control)this.radioButtonMeshSize);
			this.groupBox3.Controls.Add((Control)this.radioButtonCellSize);
			this.groupBox3.Controls.Add((Control)this.label1);
			this.groupBox3.Controls.Add((Control)this.numUpDnY);
			this.groupBox3.Controls.Add((Control)this.numUpDnX);
			this.groupBox3.Location = new System.Drawing.Point(8, 112);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(216, 144);
			this.groupBox3.TabIndex = 7;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Output mesh size";

			// checkBoxSquare
			this.checkBoxSquare.Location = new System.Drawing.Point(16, 112);
			this.checkBoxSquare.Name = "checkBoxSquare";
			this.checkBoxSquare.Size = new System.Drawing.Size(197, 24);
			this.checkBoxSquare.TabIndex = 2;
			this.checkBoxSquare.Text = "Square cells, preserve aspect ratio";
			this.checkBoxSquare.CheckedChanged += new System.EventHandler(this.checkBoxSquare_CheckedChanged);

			// label2
			this.label2.Location = new System.Drawing.Point(16, 80);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(16, 23);
			this.label2.TabIndex = 6;
			this.label2.Text = "X";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

			// radioButtonMeshSize
			this.radioButtonMeshSize.Location = new System.Drawing.Point(16, 48);
			this.radioButtonMeshSize.Name = "radioButtonMeshSize";
			this.radioButtonMeshSize.Size = new System.Drawing.Size(136, 24);
			this.radioButtonMeshSize.TabIndex = 1;
			this.radioButtonMeshSize.Text = "Set overall mesh size";

			// radioButtonCellSize
			this.radioButtonCellSize.Location = new System.Drawing.Point(16, 24);
			this.radioButtonCellSize.Name = "radioButtonCellSize";
			this.radioButtonCellSize.Size = new System.Drawing.Size(120, 24);
			this.radioButtonCellSize.TabIndex = 0;
			this.radioButtonCellSize.Text = "Set single cell size";

			// label1
			this.label1.Location = new System.Drawing.Point(120, 80);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(16, 23);
			this.label1.TabIndex = 5;
			this.label1.Text = "Y";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

			// numUpDnY
			this.numUpDnY.DecimalPlaces = 1;
			this.numUpDnY.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.numUpDnY.Location = new System.Drawing.Point(136, 80);
			this.numUpDnY.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
			this.numUpDnY.Name = "numUpDnY";
			this.numUpDnY.Size = new System.Drawing.Size(64, 20);
			this.numUpDnY.TabIndex = 4;

			// numUpDnX
			this.numUpDnX.DecimalPlaces = 1;
			this.numUpDnX.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.numUpDnX.Location = new System.Drawing.Point(32, 80);
			this.numUpDnX.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
			this.numUpDnX.Name = "numUpDnX";
			this.numUpDnX.Size = new System.Drawing.Size(64, 20);
			this.numUpDnX.TabIndex = 3;

			// label5
			this.label5.Location = new System.Drawing.Point(16, 8);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(88, 23);
			this.label5.TabIndex = 14;
			this.label5.Text = "Elevation factor";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

			// numUpDnElevFactor
			this.numUpDnElevFactor.DecimalPlaces = 1;
			this.numUpDnElevFactor.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.numUpDnElevFactor.Location = new System.Drawing.Point(104, 8);
			this.numUpDnElevFactor.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
			this.numUpDnElevFactor.Minimum = new decimal(new int[] {
            500,
            0,
            0,
            -2147483648});
			this.numUpDnElevFactor.Name = "numUpDnElevFactor";
			this.numUpDnElevFactor.Size = new System.Drawing.Size(72, 20);
			this.numUpDnElevFactor.TabIndex = 15;

			// checkBoxElevAttr
			this.checkBoxElevAttr.Location = new System.Drawing.Point(152, 64);
			this.checkBoxElevAttr.Name = "checkBoxElevAttr";
			this.checkBoxElevAttr.Size = new System.Drawing.Size(80, 24);
			this.checkBoxElevAttr.TabIndex = 1;
			this.checkBoxElevAttr.Text = "Use default";
			this.checkBoxElevAttr.CheckedChanged += new System.EventHandler(this.checkBoxElevAttr_CheckedChanged);

			// textBoxElevAttr
			this.textBoxElevAttr.Location = new System.Drawing.Point(16, 64);
			this.textBoxElevAttr.Name = "textBoxElevAttr";
			this.textBoxElevAttr.Size = new System.Drawing.Size(128, 20);
			this.textBoxElevAttr.TabIndex = 0;
			this.textBoxElevAttr.Text = "textBox1";

			// label3
			this.label3.Location = new System.Drawing.Point(16, 40);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(128, 23);
			this.label3.TabIndex = 2;
			this.label3.Text = "Elevation attribute name";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

			// DisplaceMapSetup
			base.Controls.Add((Control)this.groupBox2);
			base.Controls.Add((Control)this.textBoxElevAttr);
			base.Controls.Add((Control)this.label5);
			base.Controls.Add((Control)this.label3);
			base.Controls.Add((Control)this.numUpDnElevFactor);
			base.Controls.Add((Control)this.checkBoxElevAttr);
			base.Name = "DisplaceMapSetup";
			base.Size = new System.Drawing.Size(248, 368);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numUpDnY)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numUpDnX)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numUpDnElevFactor)).EndInit();
			base.ResumeLayout(false);
		}

    public override bool OnOkClick()
    {
      parentModule.ElevationFactor = (double)numUpDnElevFactor.Value;
      parentModule.GridCentered = radioButtonCentered.Checked;
      parentModule.SetElevAttrName(textBoxElevAttr.Text, checkBoxElevAttr.Checked);
      // Y is sent even while the square-cell box has disabled its field; the third argument marks
      // X and Y as the overall mesh size rather than a cell size.
      parentModule.SetSize((double)numUpDnX.Value,
                           (double)numUpDnY.Value,
                           radioButtonMeshSize.Checked);
      parentModule.SquareCells = checkBoxSquare.Checked;
      return true;
    }

    private void checkBoxElevAttr_CheckedChanged(object sender, EventArgs e)
    {
      textBoxElevAttr.Enabled = !checkBoxElevAttr.Checked;
    }

    private void checkBoxSquare_CheckedChanged(object sender, EventArgs e)
    {
      numUpDnY.Enabled = !checkBoxSquare.Checked;
    }
  }
}
