/*
 * Provides the setup panel for a sphere glyph: theta and phi resolution, radius and center. The
 * values live in private fields seeded from Sphere's defaults, are shown in track bars and text
 * boxes, and are read back through the properties. Each text box's LostFocus handler parses its
 * text into the field with the base class's ParseInt or ParseDouble. A failed parse rewrites the
 * box from the held value, and a successful one sets glyphParametrsChanged. Scrolling a track bar
 * copies its value into the matching box and runs that box's handler, while GetParametrs and
 * SetParametrs exchange the values as a string list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    public class SphereGui : GlyphGui
    {
        #region Components
        /// <summary>
        /// Designer container; Dispose releases it when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox centerZTBox;
        private System.Windows.Forms.TextBox centerYTBox;
        private System.Windows.Forms.TextBox centerXTBox;
        private System.Windows.Forms.TrackBar trackBar2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox thetaTBox;
        private System.Windows.Forms.TextBox radiusTBox;
        private System.Windows.Forms.TextBox phiTBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TrackBar trackBar1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places the controls and wires each text box's LostFocus and each track bar's
        /// Scroll to the handlers below; both track bars span 3 to 512 and start at 3.
        /// </summary>
        private void InitializeComponent()
        {
            this.label4 = new System.Windows.Forms.Label();
            this.centerZTBox = new System.Windows.Forms.TextBox();
            this.centerYTBox = new System.Windows.Forms.TextBox();
            this.centerXTBox = new System.Windows.Forms.TextBox();
            this.trackBar2 = new System.Windows.Forms.TrackBar();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.thetaTBox = new System.Windows.Forms.TextBox();
            this.radiusTBox = new System.Windows.Forms.TextBox();
            this.phiTBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.trackBar1 = new System.Windows.Forms.TrackBar();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
            this.SuspendLayout();
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(2, 178);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(38, 13);
            this.label4.TabIndex = 11;
            this.label4.Text = "Center";
            // 
            // centerZTBox
            // 
            this.centerZTBox.Location = new System.Drawing.Point(161, 178);
            this.centerZTBox.Name = "centerZTBox";
            this.centerZTBox.Size = new System.Drawing.Size(45, 20);
            this.centerZTBox.TabIndex = 10;
            this.centerZTBox.LostFocus += new System.EventHandler(this.centerZTBox_LostFocus);
            // 
            // centerYTBox
            // 
            this.centerYTBox.Location = new System.Drawing.Point(109, 178);
            this.centerYTBox.Name = "centerYTBox";
            this.centerYTBox.Size = new System.Drawing.Size(45, 20);
            this.centerYTBox.TabIndex = 8;
            this.centerYTBox.LostFocus += new System.EventHandler(this.centerYTBox_LostFocus);
            // 
            // centerXTBox
            // 
            this.centerXTBox.Location = new System.Drawing.Point(57, 178);
            this.centerXTBox.Name = "centerXTBox";
            this.centerXTBox.Size = new System.Drawing.Size(45, 20);
            this.centerXTBox.TabIndex = 9;
            this.centerXTBox.LostFocus += new System.EventHandler(this.centerXTBox_LostFocus);
            // 
            // trackBar2
            // 
            this.trackBar2.Location = new System.Drawing.Point(58, 23);
            this.trackBar2.Maximum = 512;
            this.trackBar2.Minimum = 3;
            this.trackBar2.Name = "trackBar2";
            this.trackBar2.Size = new System.Drawing.Size(90, 45);
            this.trackBar2.TabIndex = 16;
            this.trackBar2.Value = 3;
            this.trackBar2.Scroll += new System.EventHandler(this.trackBar2_Scroll);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 34);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(57, 26);
            this.label1.TabIndex = 15;
            this.label1.Text = "Theta\r\nResolution";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 145);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(40, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = "Radius";
            // 
            // thetaTBox
            // 
            this.thetaTBox.Location = new System.Drawing.Point(154, 34);
            this.thetaTBox.Name = "thetaTBox";
            this.thetaTBox.Size = new System.Drawing.Size(45, 20);
            this.thetaTBox.TabIndex = 12;
            this.thetaTBox.LostFocus += new System.EventHandler(this.thetaTBox_LostFocus);
            // 
            // radiusTBox
            // 
            this.radiusTBox.Location = new System.Drawing.Point(54, 138);
            this.radiusTBox.Name = "radiusTBox";
            this.radiusTBox.Size = new System.Drawing.Size(151, 20);
            this.radiusTBox.TabIndex = 13;
            this.radiusTBox.LostFocus += new System.EventHandler(this.radiusTBox_LostFocus);
            // 
            // phiTBox
            // 
            this.phiTBox.Location = new System.Drawing.Point(154, 87);
            this.phiTBox.Name = "phiTBox";
            this.phiTBox.Size = new System.Drawing.Size(45, 20);
            this.phiTBox.TabIndex = 12;
            this.phiTBox.LostFocus += new System.EventHandler(this.phiTBox_LostFocus);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 87);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(57, 26);
            this.label3.TabIndex = 15;
            this.label3.Text = "Phi\r\nResolution";
            // 
            // trackBar1
            // 
            this.trackBar1.LargeChange = 1;
            this.trackBar1.Location = new System.Drawing.Point(58, 76);
            this.trackBar1.Maximum = 512;
            this.trackBar1.Minimum = 3;
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.Size = new System.Drawing.Size(90, 45);
            this.trackBar1.TabIndex = 16;
            this.trackBar1.Value = 3;
            this.trackBar1.Scroll += new System.EventHandler(this.trackBar1_Scroll);
            // 
            // SphereGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.trackBar1);
            this.Controls.Add(this.trackBar2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.phiTBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.thetaTBox);
            this.Controls.Add(this.radiusTBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.centerZTBox);
            this.Controls.Add(this.centerYTBox);
            this.Controls.Add(this.centerXTBox);
            this.Name = "SphereGui";
            this.Size = new System.Drawing.Size(208, 220);
            ((System.ComponentModel.ISupportInitialize)(this.trackBar2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #region Variables
        /// <summary>
        /// Current parameter values, starting from Sphere's defaults; the handlers and SetParametrs
        /// overwrite them.
        /// </summary>
        private int thetaRes = Sphere.DefThetaRes;
        private int phiRes = Sphere.DefPhiRes;
        private double radius = Sphere.DefRadius;
        private Center center = Sphere.DefCenter;
        #endregion


        public int ThetaRes
        {
            get { return thetaRes; }
        }
        public int PhiRes
        {
            get { return phiRes; }
        }
        public double Radius
        {
            get { return radius; }
        }
        public Center SphereCenter
        {
            get { return center; }
        }

        public SphereGui():base()
        {
            // InitializeComponent must run first, because InitGuiValues writes into the controls
            // it creates.
            InitializeComponent();
            InitGuiValues();
        }
        /// <summary>
        /// The order theta, radius, phi, then center x, y and z must match the indices SetParametrs
        /// reads; doubles are formatted with Globals.nfi so they parse back with the same format.
        /// </summary>
        public override List<string> GetParametrs()
        {
            var parametrs = new List<String>();

            parametrs.Add(thetaRes.ToString());
            parametrs.Add(radius.ToString(Globals.nfi));
            parametrs.Add(phiRes.ToString());
            parametrs.Add(center.x.ToString(Globals.nfi));
            parametrs.Add(center.y.ToString(Globals.nfi));
            parametrs.Add(center.z.ToString(Globals.nfi));

            return parametrs;
        }
        public override void SetParametrs(List<string> paramets)
        {
            // An entry that fails to parse throws from int.Parse or double.Parse, and any fields
            // assigned before it keep their new values.
            thetaRes = int.Parse(paramets[0]);
            radius = double.Parse(paramets[1], Globals.nfi);
            phiRes = int.Parse(paramets[2]);
            center.x = double.Parse(paramets[3], Globals.nfi);
            center.y = double.Parse(paramets[4], Globals.nfi);
            center.z = double.Parse(paramets[5], Globals.nfi);


            // Pushes the parsed values into the track bars and boxes; a resolution outside 3..512
            // is kept, and its track bar stops at the end of its range.
            InitGuiValues();
        }

        private void InitGuiValues()
        {
            // TrackBar.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so the
            // value is clamped; the text box still shows the unclamped number.
            trackBar2.Value = Math.Max(trackBar2.Minimum, Math.Min(trackBar2.Maximum, thetaRes));
            thetaTBox.Text = thetaRes.ToString();
            radiusTBox.Text = radius.ToString(Globals.nfi);
            trackBar1.Value = Math.Max(trackBar1.Minimum, Math.Min(trackBar1.Maximum, phiRes));
            phiTBox.Text = phiRes.ToString();
            centerXTBox.Text = center.x.ToString(Globals.nfi);
            centerYTBox.Text = center.y.ToString(Globals.nfi);
            centerZTBox.Text = center.z.ToString(Globals.nfi);
            centerZTBox.LostFocus += this.centerZTBox_LostFocus;
        }
        private void trackBar2_Scroll(object sender, EventArgs e)
        {
            // Passing a null sender and null args reuses the box's parse path, which stores the
            // value and marks the parameters as changed.
            thetaTBox.Text = trackBar2.Value.ToString();
            thetaTBox_LostFocus(null, null);
        }

        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            phiTBox.Text = trackBar1.Value.ToString();
            phiTBox_LostFocus(null, null);
        }

        /// <summary>
        /// On a failed parse the box shows the radius still held, formatted with Globals.nfi as
        /// InitGuiValues does.
        /// </summary>
        private void radiusTBox_LostFocus(object sender, EventArgs e)
        {
            bool correctState = ParseDouble(ref radius,
                radiusTBox.Text, "Radius must be positiv float", false);
            if (!correctState)
            {
                this.radiusTBox.Text = radius.ToString(Globals.nfi);
                return;
            }
            else
                this.glyphParametrsChanged = true;
        }

        /// <summary>
        /// Each center coordinate is validated separately; a bad entry resets only that
        /// coordinate's box text to the value it still holds.
        /// </summary>
        private void centerYTBox_LostFocus(object sender, EventArgs e)
        {
            bool correctState = ParseDouble(ref center.y,
                centerYTBox.Text, "Coordinate must be positiv integer", true);
            if (!correctState)
            {
                this.centerYTBox.Text = center.y.ToString(Globals.nfi);
                return;
            }
            else
                this.glyphParametrsChanged = true;
        }

        private void centerZTBox_LostFocus(object sender, EventArgs e)
        {
            // Same flow as the Y handler, applied to the z coordinate.
            bool correctState = ParseDouble(ref center.z,
                centerZTBox.Text, "Coordinate must be positiv integer", true);
            if (!correctState)
            {
                this.centerZTBox.Text = center.z.ToString(Globals.nfi);
                return;
            }
            else
                this.glyphParametrsChanged = true;
        }

        private void centerXTBox_LostFocus(object sender, EventArgs e)
        {
            // Same flow as the Y handler, applied to the x coordinate.
            bool correctState = ParseDouble(ref center.x,
                centerXTBox.Text, "Coordinate must be positiv integer", true);
            if (!correctState)
            {
                this.centerXTBox.Text = center.x.ToString(Globals.nfi);
                return;
            }
            else
                this.glyphParametrsChanged = true;
        }

        private void thetaTBox_LostFocus(object sender, EventArgs e)
        {
            // Typing a value does not move trackBar2; only InitGuiValues and the user's scrolling
            // set it.
            bool correctState = ParseInt(ref thetaRes,
                thetaTBox.Text, "ThetaRes must be positiv integer");
            if (!correctState)
            {
                this.thetaTBox.Text = thetaRes.ToString();
                return;
            }
            else
                this.glyphParametrsChanged = true;
        }

        private void phiTBox_LostFocus(object sender, EventArgs e)
        {
            // Same flow as thetaTBox_LostFocus for phiRes; trackBar1 is not updated from typed
            // text.
            bool correctState = ParseInt(ref phiRes,
                phiTBox.Text, "Coordinate must be positiv integer");
            if (!correctState)
            {
                this.phiTBox.Text = phiRes.ToString();
                return;
            }
            else
                this.glyphParametrsChanged = true;
        }
    }
}
