/*
 * Lets the user choose a target file and the mesh attributes to save, and writes both into a
 * MeshSaver. The constructor fills the text box from the previous file name and the four
 * checkboxes from meshSaver.flags, in the index order triangles, triangle normals, triangle
 * neighbors, vertex normals. OnOkClick copies them back in that same order. It then derives the
 * file type from the lowercased path: 1 for .tri, 2 for .stl, 3 for .ply, 0 otherwise. A 0 shows
 * an error and returns false.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Savers
{
	/// <summary>
	/// Setup dialog of MeshSaver.
	/// </summary>
	public class MeshSaverSetup : Jaldefen.Fennonia.Core.ModuleSetup
	{
		private System.Windows.Forms.TextBox tBoxFilename;
		private System.Windows.Forms.Button butBrowse;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.CheckBox chbVerticesNormals;
		private System.Windows.Forms.CheckBox chbTriangleNeighbors;
		private System.Windows.Forms.CheckBox chbTriangleNormals;
		private System.Windows.Forms.CheckBox chbTriangles;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.ComponentModel.Container components = null;
		private MeshSaver meshSaver;

		/// <summary>
		/// Base constructor of class MeshSaverSetup.
		/// </summary>
		/// <param name="meshSaver">Reference to MeshSaver object.</param>
		/// <param name="oldFileName">Name of last saved file.</param>
		public MeshSaverSetup(MeshSaver meshSaver, String oldFileName)
		{
			// This must run first: the text box and checkboxes are null until it creates them. The
			// flag assignments below then replace the checked-by-default state set there.
			InitializeComponent();
			this.meshSaver = meshSaver;
			tBoxFilename.Text = oldFileName;
			// meshSaver.flags must hold at least four entries, since indices 0 to 3 are read here.
			chbTriangles.Checked = this.meshSaver.flags[0];
			chbTriangleNormals.Checked = this.meshSaver.flags[1];
			chbTriangleNeighbors.Checked = this.meshSaver.flags[2];
			chbVerticesNormals.Checked = this.meshSaver.flags[3];
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Initialize form components
		/// </summary>
		private void InitializeComponent()
		{
			this.tBoxFilename = new System.Windows.Forms.TextBox();
			this.butBrowse = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.chbVerticesNormals = new System.Windows.Forms.CheckBox();
			this.chbTriangleNeighbors = new System.Windows.Forms.CheckBox();
			this.chbTriangleNormals = new System.Windows.Forms.CheckBox();
			this.chbTriangles = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// tBoxFilename
			// 
			this.tBoxFilename.Location = new System.Drawing.Point(24, 24);
			this.tBoxFilename.Name = "tBoxFilename";
			this.tBoxFilename.Size = new System.Drawing.Size(232, 20);
			this.tBoxFilename.TabIndex = 0;
			this.tBoxFilename.Text = "";
			// 
			// butBrowse
			// 
			this.butBrowse.Location = new System.Drawing.Point(256, 24);
			this.butBrowse.Name = "butBrowse";
			this.butBrowse.Size = new System.Drawing.Size(24, 20);
			this.butBrowse.TabIndex = 1;
			this.butBrowse.Text = "...";
			this.butBrowse.Click += new System.EventHandler(this.butBrowse_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Selected file";
			// 
			// chbVerticesNormals
			// 
			this.chbVerticesNormals.Checked = true;
			this.chbVerticesNormals.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chbVerticesNormals.Location = new System.Drawing.Point(24, 160);
			this.chbVerticesNormals.Name = "chbVerticesNormals";
			this.chbVerticesNormals.Size = new System.Drawing.Size(128, 24);
			this.chbVerticesNormals.TabIndex = 9;
			this.chbVerticesNormals.Text = "Vertices\' Normals";
			// 
			// chbTriangleNeighbors
			// 
			this.chbTriangleNeighbors.Checked = true;
			this.chbTriangleNeighbors.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chbTriangleNeighbors.Location = new System.Drawing.Point(24, 136);
			this.chbTriangleNeighbors.Name = "chbTriangleNeighbors";
			this.chbTriangleNeighbors.Size = new System.Drawing.Size(128, 24);
			this.chbTriangleNeighbors.TabIndex = 8;
			this.chbTriangleNeighbors.Text = "Triangles\' Neighbors";
			// 
			// chbTriangleNormals
			// 
			this.chbTriangleNormals.Checked = true;
			this.chbTriangleNormals.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chbTriangleNormals.Location = new System.Drawing.Point(24, 112);
			this.chbTriangleNormals.Name = "chbTriangleNormals";
			this.chbTriangleNormals.Size = new System.Drawing.Size(128, 24);
			this.chbTriangleNormals.TabIndex = 7;
			this.chbTriangleNormals.Text = "Triangles\' Normals";
			// 
			// chbTriangles
			// 
			this.chbTriangles.Checked = true;
			this.chbTriangles.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chbTriangles.Location = new System.Drawing.Point(24, 88);
			this.chbTriangles.Name = "chbTriangles";
			this.chbTriangles.TabIndex = 6;
			this.chbTriangles.Text = "Triangles";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(24, 192);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(256, 23);
			this.label2.TabIndex = 5;
			this.label2.Text = "Checked attributes will be saved (if exist in mesh).";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 72);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(232, 16);
			this.label3.TabIndex = 10;
			this.label3.Text = "Select attributes to save (only for TRI format)";
			// 
			// MeshSaverSetup
			// 
			this.Controls.Add(this.label3);
			this.Controls.Add(this.chbVerticesNormals);
			this.Controls.Add(this.chbTriangleNeighbors);
			this.Controls.Add(this.chbTriangleNormals);
			this.Controls.Add(this.chbTriangles);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.butBrowse);
			this.Controls.Add(this.tBoxFilename);
			this.Name = "MeshSaverSetup";
			this.Size = new System.Drawing.Size(288, 216);
			this.ResumeLayout(false);

		}
		
		/// <summary>
		/// Method for getting type of saved file using its extension.
		/// </summary>	
		/// <param name="path">Path to saved file.</param>
		/// <returns>Returns type of file.</returns>
		public static byte tellFileType(String path)
		{
			// Matching is case-sensitive on the string given, so OnOkClick lowercases first;
			// "mesh.TRI" passed unchanged would return 0.
			if(path.EndsWith(".tri")) return 1;
			if(path.EndsWith(".stl")) return 2;
			if(path.EndsWith(".ply")) return 3;
			return 0;
		}
		
		/// <summary>
		/// Handler of butBrowse click event.
		/// </summary>
		private void butBrowse_Click(object sender, System.EventArgs e)
		{
			// A new dialog is made on each click and disposed afterwards. If the user cancels,
			// FileName stays empty and the text box keeps its previous value.
			saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "TRI files|*.tri|STL files|*.stl|PLY files|*.ply";
			saveFileDialog.ShowDialog();

			if(saveFileDialog.FileName != "") 
			{
				tBoxFilename.Text = saveFileDialog.FileName;
			}
			saveFileDialog.Dispose();
		}

		/// <summary>
		/// Handles OK click.
		/// </summary>
		/// <returns>False if the file format is unknown, otherwise true.</returns>
		public override bool OnOkClick()
		{
			// The name and flags reach meshSaver before the format check. So even when false is
			// returned, the saver already holds the new name and flags, with typeOfFile set to 0.
			meshSaver.NameOfFile = tBoxFilename.Text;
			meshSaver.flags[0] = chbTriangles.Checked;
			meshSaver.flags[1] = chbTriangleNormals.Checked;
			meshSaver.flags[2] = chbTriangleNeighbors.Checked;
			meshSaver.flags[3] = chbVerticesNormals.Checked;
			meshSaver.typeOfFile = tellFileType(tBoxFilename.Text.ToLower());
			if(meshSaver.typeOfFile == 0)
			{
				MessageBox.Show(this, "Unknown file format!\n\nSee help for list of supported file types.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			return true;
		}
	}
}
