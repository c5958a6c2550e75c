//****************************************************************************
//* VisTriangleLoaderSetup.cs
//*
//* Class is used to setup input file for triangle loader.
//****************************************************************************
using Jaldefen.Fennonia.Core;
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Visualization.Loaders;

namespace Jaldefen.Fennonia.Visualization {
	/// <summary>
	/// Setup window for the TriangleLoader module.
	/// </summary>
	public class TriangleLoaderSetup : ModuleSetup {
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button button1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// This is the module whose FileName the panel edits. It is held from construction so that
        /// OnOkClick can write back to it.
        /// </summary>
        TriangleLoader triangleLoader;

        /// <summary>
        /// Constructor for TriangleLoaderSetup
        /// </summary>
        /// <param name="triangleLoader">TriangleLoader module</param>
        public TriangleLoaderSetup(TriangleLoader triangleLoader)
        {
            // InitializeComponent must run first because it creates textBox1. Otherwise the next
            // line would have no text box to fill.
            InitializeComponent();
            this.triangleLoader = triangleLoader;
            textBox1.Text = triangleLoader.FileName;
	    }

        /// <summary>
        /// Dispose
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                // components is created in InitializeComponent but never given children here. It
                // is disposed only when it is set.
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }        

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(1, 2);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(198, 20);
            this.textBox1.TabIndex = 0;
            this.textBox1.Text = "textBox1";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(207, 2);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(32, 20);
            this.button1.TabIndex = 1;
            this.button1.Text = "...";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // TriangleLoaderSetup
            // 
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBox1);
            this.Name = "TriangleLoaderSetup";
            this.Size = new System.Drawing.Size(240, 24);
            this.ResumeLayout(false);

        }
               
        /// <summary>
        /// Onclick event - overrides the one in ModuleSetup, when the OK button is
        /// clicked on TriangleLoader.
        /// </summary>
		/// <returns>Returns true.</returns>
	    public override bool OnOkClick() {
            // The module's FileName changes only when OK is pressed, with surrounding whitespace
            // trimmed. Typing or browsing alone leaves the module untouched.
            triangleLoader.FileName = textBox1.Text.Trim();
            return true;
        }

        private void button1_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            // The browser offers only files with the .tri extension.
            openDialog.Filter = "Files with triangle data (*.tri)|*.tri";
            openDialog.FileName = textBox1.Text;
            // The dialog's result is not checked. The text box takes whatever FileName the dialog
            // holds when it closes, which starts as the current text.
            openDialog.ShowDialog();            
            textBox1.Text = openDialog.FileName;
        }
	}
}
