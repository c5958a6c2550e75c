/*
 * Holds two pieces: the setup control that lets a user edit a VectorSource's vector as text, and
 * the VectorNorm module. The setup control loads the current vector into the text box and selects
 * the radio button matching its type. OnOkClick parses the text, stores the vector in the chosen
 * type and runs the source module immediately. VectorNorm computes the Euclidean length of any
 * IVector input on every Execute.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;
using System.Globalization;

namespace Jaldefen.Fennonia.Numerics {
  /// <summary>
  /// Setup module for VectorSource
  /// </summary>
  public class VectorSourceSetup : ModuleSetup {
    private System.Windows.Forms.TextBox textBox1;
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label label1;
    private VectorSource vectSrc;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.RadioButton radioButton1;
    private System.Windows.Forms.RadioButton radioButton2;
    private System.Windows.Forms.RadioButton radioButton3;

    NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;

    /// <summary>
    /// Standard constructor
    /// </summary>
    /// <param name="vectSrc"></param>
    public VectorSourceSetup(VectorSource vectSrc) {
      InitializeComponent();
      this.vectSrc = vectSrc;
      // Clears the designer's placeholder "0 0 0" before the current value is filled in.
      textBox1.Text = "";
      // With no module or no vector, the text shows "0", and the designer's VectorND choice stays
      // selected.
      if(vectSrc == null || vectSrc.Vect == null)
        textBox1.Text += "0";
      else {
        VectorND v = new VectorND(new double[]{0});
        // Each known type is widened to VectorND so a single loop can list its values. The
        // matching radio button records the type for OnOkClick.
        switch(vectSrc.Vect.GetType().Name) {
          case "Vector2D":
            v = (Vector2D)vectSrc.Vect;
            radioButton1.Checked = true;
            break;
          case "Vector3D":
            v = (Vector3D)vectSrc.Vect;
            radioButton2.Checked = true;
            break;
          case "VectorND":
            v = (VectorND)vectSrc.Vect;
            radioButton3.Checked = true;
            break;
        }
        // Values are written in en-US format, each followed by a space. Example: Vector3D (1, 2.5,
        // -3) becomes "1 2.5 -3 ", and the trailing space is trimmed off when the text is parsed.
        foreach(double val in v.Values) {
          textBox1.Text += val.ToString(nfi) + " ";
        }
      }
    }

    /// <summary>
    /// Override of original Dispose.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing) {
      if(disposing) {
        if(components != null) {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Designer code
    private void InitializeComponent() {
      this.textBox1 = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.radioButton3 = new System.Windows.Forms.RadioButton();
      this.radioButton2 = new System.Windows.Forms.RadioButton();
      this.radioButton1 = new System.Windows.Forms.RadioButton();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // textBox1
      // 
      this.textBox1.Location = new System.Drawing.Point(8, 50);
      this.textBox1.Name = "textBox1";
      this.textBox1.Size = new System.Drawing.Size(192, 20);
      this.textBox1.TabIndex = 0;
      this.textBox1.Text = "0 0 0";
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(8, 10);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(192, 32);
      this.label1.TabIndex = 1;
      this.label1.Text = "Insert vector values. \r\nFor example: 5.2 4 -2";
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.radioButton3);
      this.groupBox1.Controls.Add(this.radioButton2);
      this.groupBox1.Controls.Add(this.radioButton1);
      this.groupBox1.Location = new System.Drawing.Point(8, 80);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(192, 96);
      this.groupBox1.TabIndex = 3;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Output type";
      // 
      // radioButton3
      // 
      this.radioButton3.Checked = true;
      this.radioButton3.Location = new System.Drawing.Point(44, 64);
      this.radioButton3.Name = "radioButton3";
      this.radioButton3.TabIndex = 0;
      this.radioButton3.TabStop = true;
      this.radioButton3.Text = "VectorND";
      // 
      // radioButton2
      // 
      this.radioButton2.Location = new System.Drawing.Point(44, 40);
      this.radioButton2.Name = "radioButton2";
      this.radioButton2.TabIndex = 1;
      this.radioButton2.Text = "Vector3D";
      // 
      // radioButton1
      // 
      this.radioButton1.Location = new System.Drawing.Point(44, 16);
      this.radioButton1.Name = "radioButton1";
      this.radioButton1.TabIndex = 0;
      this.radioButton1.Text = "Vector2D";
      // 
      // VectorSourceSetup
      // 
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.textBox1);
      this.Name = "VectorSourceSetup";
      this.Size = new System.Drawing.Size(208, 184);
      this.groupBox1.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// It sets the output value of VectorSource module.
    /// </summary>
    /// <returns></returns>
    public override bool OnOkClick() {
      // Splits on single spaces, so every token must be a number. Example: "5.2 4 -2" gives three
      // tokens and a three-element vector.
      string[] stringInput = textBox1.Text.Trim().Split(' ');
      VectorND vect = new VectorND(new double[stringInput.Length]);

      try {
        int index = 0;
        foreach(string str in stringInput)
          vect[index++] = Double.Parse(str, nfi);
      }
      catch(FormatException exc) {
        System.Diagnostics.Debug.WriteLine(exc.Message);
        // A parse error is rethrown as FennoniaException, so the vector on the module stays
        // unchanged.
        throw new FennoniaException(this, "Incorrect number format in VectorSource Setup.");
      }
      // The radio buttons share groupBox1, so WinForms keeps only one of them checked, and only
      // one assignment takes effect.
      if(radioButton1.Checked)
        vectSrc.Vect = (Vector2D)vect;
      if(radioButton2.Checked)
        vectSrc.Vect = (Vector3D)vect;
      if(radioButton3.Checked)
        vectSrc.Vect = vect;
      // Runs the source module right away so that its output reflects the new vector.
      vectSrc.Execute();
      return true;
    }

  }

  [PortInfo("vector", "vector")]
  [PortInfo("scalar", "absolute value of vector")]
  public class VectorNorm : Module {

    Scalar s = new Scalar();
    public VectorNorm() {
      AddInPort("vector", typeof(IVector));
      AddOutPort("scalar", typeof(Scalar));
    }

    /// <summary>
    /// Has no unchanged-input check, so it recomputes on every call. Example: vector (3, 4) gives
    /// 5.
    /// </summary>
    public override void Execute() {
      IVector iv = (IVector)GetInput("vector");
      s.Value = iv.Abs();
      SetOutput("scalar", s);
    }
  }
}
