using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace Jaldefen.Fennonia.DorbeVan.SimpleXNARenderer
{
    partial class ControlsWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ControlGrid = new System.Windows.Forms.PropertyGrid();
            this.tabSShot = new System.Windows.Forms.TabPage();
            this.bSAllFrame = new System.Windows.Forms.Button();
            this.bSCurrFrame = new System.Windows.Forms.Button();
            this.lScreenShot = new System.Windows.Forms.Label();
            this.tabAnims = new System.Windows.Forms.TabPage();
            this.btnAnim = new System.Windows.Forms.Button();
            this.bPrevFrame = new System.Windows.Forms.Button();
            this.bNextFrame = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.lFrame = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabSShot.SuspendLayout();
            this.tabAnims.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ControlGrid
            // 
            this.ControlGrid.Dock = System.Windows.Forms.DockStyle.Top;
            this.ControlGrid.Location = new System.Drawing.Point(0, 0);
            this.ControlGrid.Name = "ControlGrid";
            this.ControlGrid.Size = new System.Drawing.Size(234, 398);
            this.ControlGrid.TabIndex = 0;
            // 
            // tabSShot
            // 
            this.tabSShot.Controls.Add(this.lScreenShot);
            this.tabSShot.Controls.Add(this.bSCurrFrame);
            this.tabSShot.Controls.Add(this.bSAllFrame);
            this.tabSShot.Location = new System.Drawing.Point(4, 22);
            this.tabSShot.Name = "tabSShot";
            this.tabSShot.Padding = new System.Windows.Forms.Padding(3);
            this.tabSShot.Size = new System.Drawing.Size(226, 132);
            this.tabSShot.TabIndex = 1;
            this.tabSShot.Text = "Screenshot";
            this.tabSShot.UseVisualStyleBackColor = true;
            // 
            // bSAllFrame
            // 
            this.bSAllFrame.Location = new System.Drawing.Point(120, 24);
            this.bSAllFrame.Name = "bSAllFrame";
            this.bSAllFrame.Size = new System.Drawing.Size(98, 23);
            this.bSAllFrame.TabIndex = 0;
            this.bSAllFrame.Text = "All Frames";
            this.bSAllFrame.UseVisualStyleBackColor = true;
            this.bSAllFrame.Click += new System.EventHandler(this.bSAllFrame_Click);
            // 
            // bSCurrFrame
            // 
            this.bSCurrFrame.Location = new System.Drawing.Point(8, 24);
            this.bSCurrFrame.Name = "bSCurrFrame";
            this.bSCurrFrame.Size = new System.Drawing.Size(98, 23);
            this.bSCurrFrame.TabIndex = 1;
            this.bSCurrFrame.Text = "Current Frame";
            this.bSCurrFrame.UseVisualStyleBackColor = true;
            this.bSCurrFrame.Click += new System.EventHandler(this.bSCurrFrame_Click);
            // 
            // lScreenShot
            // 
            this.lScreenShot.AutoSize = true;
            this.lScreenShot.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lScreenShot.Location = new System.Drawing.Point(8, 78);
            this.lScreenShot.Name = "lScreenShot";
            this.lScreenShot.Size = new System.Drawing.Size(47, 13);
            this.lScreenShot.TabIndex = 2;
            this.lScreenShot.Text = "Ready,";
            // 
            // tabAnims
            // 
            this.tabAnims.Controls.Add(this.lFrame);
            this.tabAnims.Controls.Add(this.label1);
            this.tabAnims.Controls.Add(this.bNextFrame);
            this.tabAnims.Controls.Add(this.bPrevFrame);
            this.tabAnims.Controls.Add(this.btnAnim);
            this.tabAnims.Location = new System.Drawing.Point(4, 22);
            this.tabAnims.Name = "tabAnims";
            this.tabAnims.Padding = new System.Windows.Forms.Padding(3);
            this.tabAnims.Size = new System.Drawing.Size(226, 132);
            this.tabAnims.TabIndex = 0;
            this.tabAnims.Text = "Animations";
            this.tabAnims.UseVisualStyleBackColor = true;
            // 
            // btnAnim
            // 
            this.btnAnim.Location = new System.Drawing.Point(60, 27);
            this.btnAnim.Name = "btnAnim";
            this.btnAnim.Size = new System.Drawing.Size(112, 23);
            this.btnAnim.TabIndex = 1;
            this.btnAnim.Text = "Play Animation";
            this.btnAnim.UseVisualStyleBackColor = true;
            this.btnAnim.Click += new System.EventHandler(this.btnAnim_Click);
            // 
            // bPrevFrame
            // 
            this.bPrevFrame.Location = new System.Drawing.Point(9, 56);
            this.bPrevFrame.Name = "bPrevFrame";
            this.bPrevFrame.Size = new System.Drawing.Size(100, 23);
            this.bPrevFrame.TabIndex = 2;
            this.bPrevFrame.Text = "Previous Frame";
            this.bPrevFrame.UseVisualStyleBackColor = true;
            this.bPrevFrame.Click += new System.EventHandler(this.bPrevFrame_Click);
            // 
            // bNextFrame
            // 
            this.bNextFrame.Location = new System.Drawing.Point(121, 56);
            this.bNextFrame.Name = "bNextFrame";
            this.bNextFrame.Size = new System.Drawing.Size(100, 23);
            this.bNextFrame.TabIndex = 3;
            this.bNextFrame.Text = "Next Frame";
            this.bNextFrame.UseVisualStyleBackColor = true;
            this.bNextFrame.Click += new System.EventHandler(this.bNextFrame_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label1.Location = new System.Drawing.Point(8, 102);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(90, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Current Frame:";
            // 
            // lFrame
            // 
            this.lFrame.AutoSize = true;
            this.lFrame.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lFrame.Location = new System.Drawing.Point(104, 102);
            this.lFrame.Name = "lFrame";
            this.lFrame.Size = new System.Drawing.Size(35, 13);
            this.lFrame.TabIndex = 5;
            this.lFrame.Text = "0 / 0";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabAnims);
            this.tabControl1.Controls.Add(this.tabSShot);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tabControl1.Location = new System.Drawing.Point(0, 404);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(234, 158);
            this.tabControl1.TabIndex = 3;
            // 
            // ControlsWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(234, 562);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.ControlGrid);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(250, 800);
            this.MinimumSize = new System.Drawing.Size(250, 600);
            this.Name = "ControlsWindow";
            this.ShowIcon = false;
            this.Text = "Simple XNA Renderer Controls";
            this.Deactivate += new System.EventHandler(this.ControlsWindow_Deactivate);
            this.Activated += new System.EventHandler(this.ControlsWindow_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ControlsWindow_FormClosing);
            this.tabSShot.ResumeLayout(false);
            this.tabSShot.PerformLayout();
            this.tabAnims.ResumeLayout(false);
            this.tabAnims.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.PropertyGrid ControlGrid;
        private System.Windows.Forms.TabPage tabSShot;
        public System.Windows.Forms.Label lScreenShot;
        private System.Windows.Forms.Button bSCurrFrame;
        private System.Windows.Forms.Button bSAllFrame;
        private System.Windows.Forms.TabPage tabAnims;
        public System.Windows.Forms.Label lFrame;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button bNextFrame;
        private System.Windows.Forms.Button bPrevFrame;
        public System.Windows.Forms.Button btnAnim;
        private System.Windows.Forms.TabControl tabControl1;
    }
}
