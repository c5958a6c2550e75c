namespace Jaldefen.Fennonia.Visualization.Processing
{
    partial class ConeGui
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.centerZTBox = new System.Windows.Forms.TextBox();
            this.centerYTBox = new System.Windows.Forms.TextBox();
            this.centerXTBox = new System.Windows.Forms.TextBox();
            this.heightTBox = new System.Windows.Forms.TextBox();
            this.radiusTBox = new System.Windows.Forms.TextBox();
            this.cappingChBox = new System.Windows.Forms.CheckBox();
            this.resolutionTBar = new System.Windows.Forms.TrackBar();
            this.label1 = new System.Windows.Forms.Label();
            this.resolutionTBox = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.resolutionTBar)).BeginInit();
            this.SuspendLayout();
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 161);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(38, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Center";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 123);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(38, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "Heigth";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 86);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(40, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Radius";
            // 
            // centerZTBox
            // 
            this.centerZTBox.Location = new System.Drawing.Point(162, 161);
            this.centerZTBox.Name = "centerZTBox";
            this.centerZTBox.Size = new System.Drawing.Size(45, 20);
            this.centerZTBox.TabIndex = 6;
            this.centerZTBox.LostFocus += new System.EventHandler(this.centerZTBox_LostFocus);
            // 
            // centerYTBox
            // 
            this.centerYTBox.Location = new System.Drawing.Point(110, 161);
            this.centerYTBox.Name = "centerYTBox";
            this.centerYTBox.Size = new System.Drawing.Size(45, 20);
            this.centerYTBox.TabIndex = 2;
            this.centerYTBox.LostFocus += new System.EventHandler(this.centerYTBox_LostFocus);
            // 
            // centerXTBox
            // 
            this.centerXTBox.Location = new System.Drawing.Point(58, 161);
            this.centerXTBox.Name = "centerXTBox";
            this.centerXTBox.Size = new System.Drawing.Size(45, 20);
            this.centerXTBox.TabIndex = 3;
            this.centerXTBox.LostFocus += new System.EventHandler(this.centerXTBox_LostFocus);
            // 
            // heightTBox
            // 
            this.heightTBox.Location = new System.Drawing.Point(57, 123);
            this.heightTBox.Name = "heightTBox";
            this.heightTBox.Size = new System.Drawing.Size(151, 20);
            this.heightTBox.TabIndex = 4;
            this.heightTBox.LostFocus += new System.EventHandler(this.heightTBox_LostFocus);
            // 
            // radiusTBox
            // 
            this.radiusTBox.Location = new System.Drawing.Point(57, 86);
            this.radiusTBox.Name = "radiusTBox";
            this.radiusTBox.Size = new System.Drawing.Size(151, 20);
            this.radiusTBox.TabIndex = 5;
            this.radiusTBox.LostFocus += new System.EventHandler(this.radiusTBox_LostFocus);
            // 
            // cappingChBox
            // 
            this.cappingChBox.AutoSize = true;
            this.cappingChBox.Location = new System.Drawing.Point(6, 200);
            this.cappingChBox.Name = "cappingChBox";
            this.cappingChBox.Size = new System.Drawing.Size(65, 17);
            this.cappingChBox.TabIndex = 10;
            this.cappingChBox.Text = "Capping";
            this.cappingChBox.UseVisualStyleBackColor = true;
            this.cappingChBox.CheckedChanged += new System.EventHandler(this.cappingChBox_CheckedChanged);
            // 
            // resolutionTBar
            // 
            this.resolutionTBar.Location = new System.Drawing.Point(58, 35);
            this.resolutionTBar.Maximum = 512;
            this.resolutionTBar.Name = "resolutionTBar";
            this.resolutionTBar.Size = new System.Drawing.Size(90, 45);
            this.resolutionTBar.TabIndex = 11;
            this.resolutionTBar.Scroll += new System.EventHandler(this.resolutionTBar_Scroll);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 46);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(57, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Resolution";
            // 
            // resolutionTBox
            // 
            this.resolutionTBox.Location = new System.Drawing.Point(154, 46);
            this.resolutionTBox.Name = "resolutionTBox";
            this.resolutionTBox.Size = new System.Drawing.Size(45, 20);
            this.resolutionTBox.TabIndex = 3;
            this.resolutionTBox.LostFocus += new System.EventHandler(this.resolutionTBox_LostFocus);
            // 
            // ConeGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.resolutionTBar);
            this.Controls.Add(this.cappingChBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.centerZTBox);
            this.Controls.Add(this.centerYTBox);
            this.Controls.Add(this.resolutionTBox);
            this.Controls.Add(this.centerXTBox);
            this.Controls.Add(this.heightTBox);
            this.Controls.Add(this.radiusTBox);
            this.Name = "ConeGui";
            this.Size = new System.Drawing.Size(210, 252);
            ((System.ComponentModel.ISupportInitialize)(this.resolutionTBar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox centerZTBox;
        private System.Windows.Forms.TextBox centerYTBox;
        private System.Windows.Forms.TextBox centerXTBox;
        private System.Windows.Forms.TextBox heightTBox;
        private System.Windows.Forms.TextBox radiusTBox;
        private System.Windows.Forms.CheckBox cappingChBox;
        private System.Windows.Forms.TrackBar resolutionTBar;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox resolutionTBox;
    }
}
