/*
 * Setup panel for an XmlLoader, with a text box and a browse button that edit the loader's file
 * name. The box starts with the loader's current FileName, the browse button opens a file-open
 * dialog preloaded with the box text and copies its file name back into the box, and OK trims the
 * text and assigns it to the loader.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Elementals
{
	public class XmlLoaderSetup : ModuleSetup
	{
        System.Windows.Forms.TextBox textBox1;
        System.Windows.Forms.Button button1;
        XmlLoader loader;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public XmlLoaderSetup(XmlLoader loader)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            this.loader = loader;
            this.textBox1.Text = loader.FileName;
 		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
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
            // XmlLoaderSetup
            // 
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBox1);
            this.Name = "XmlLoaderSetup";
            this.Size = new System.Drawing.Size(240, 24);
            this.ResumeLayout(false);

		}
		#endregion

        public override bool OnOkClick()
        {
            // Assigning FileName makes the loader parse the file at once to find its data type and
            // may retype its Output port; a failure comes out of this call as a FennoniaException,
            // and an empty name resets the output type to DataObject.
            loader.FileName = textBox1.Text.Trim();
            return true;

        }

        private void button1_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = "xml";
            dlg.FileName = textBox1.Text;
            dlg.ShowDialog();
            textBox1.Text =dlg.FileName;
            
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
           
        }
    }
}
