using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
	/// <summary>
	/// Setup dialog of MeshLoader.
	/// </summary>
	public class MeshLoaderSetup : ModuleSetup
	{
		// Graphical
		private System.Windows.Forms.Label label;
		private System.Windows.Forms.Button browse;
		private System.Windows.Forms.TextBox filePath;
		private System.Windows.Forms.OpenFileDialog openFileDialog;

		private MeshLoader meshLoader;
		private String oldFileName;
		
		/// <summary>
		/// Create and initialize components of dialog.
		/// </summary>
		/// <param name="meshLoader">Incoming MeshLoader</param>
		/// <param name="oldFileName">Old filename setting</param>
		public MeshLoaderSetup(MeshLoader meshLoader, String oldFileName)
		{
			Initialize();
			this.meshLoader = meshLoader;
			this.oldFileName = oldFileName;
			filePath.Text = oldFileName;
		}

		/// <summary>
		/// Initialize graphical components
		/// </summary>
		private void Initialize()
		{
			label		= new System.Windows.Forms.Label();
			filePath	= new System.Windows.Forms.TextBox();
			browse		= new System.Windows.Forms.Button();

			label.Location = new System.Drawing.Point(8, 8);
			label.Size = new System.Drawing.Size(72, 16);
			label.Text = "Selected file:";

			filePath.Location = new System.Drawing.Point(8, 24);
			filePath.Size = new System.Drawing.Size(248, 20);
			filePath.TabIndex = 0;
			filePath.Text = "";

			browse.Location = new System.Drawing.Point(256, 22);
			browse.Size = new System.Drawing.Size(24, 24);
			browse.TabIndex = 1;
			browse.Text = "...";
			browse.Click += new System.EventHandler(browse_Click);

			ClientSize = new System.Drawing.Size(292, 53);
			Controls.AddRange(new System.Windows.Forms.Control[] {
																	 browse,
																	 filePath,
																	 label});
			Name = "FileDialog";
		}

		/// <summary>
		/// Handler for click on '...' button
		/// </summary>
		private void browse_Click(object sender, EventArgs e)
		{
			openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "All supported files|*.tri; *.stl; *.ply; *.cmx; *.wrl|TRI files|*.tri|STL files|*.stl|PLY files|*.ply|CMX files|*.cmx|WRL files|*.wrl";
			openFileDialog.ShowDialog();

			// FileName stays empty when the user cancels, so the path already typed is kept.
			if(openFileDialog.FileName != "") 
			{
				filePath.Text = openFileDialog.FileName;
			}

			openFileDialog.Dispose();
		}
		
		/// <summary>
		///Method for getting type of loading file using its extension.
		/// </summary>	
		/// <param name="path">Path to loading file.</param>
		/// <returns>Returns type of file.</returns>
		private byte tellFileType(String path)
		{
			// Codes 1 to 5 follow the order of the extensions in the browse filter, as MeshLoader
			// numbers them; 0 means unknown. The caller lowercases the path first, so ".STL" also
			// matches.
			if(path.EndsWith(".tri")) return 1;
			if(path.EndsWith(".stl")) return 2;
			if(path.EndsWith(".ply")) return 3;
			if(path.EndsWith(".cmx")) return 4;
			if(path.EndsWith(".wrl")) return 5;
			return 0;
		}

		/// <summary>
		/// This method is called when user confirm setting (clicked OK button)
		/// </summary>
		/// <returns>True if setting was successful</returns>
		public override bool OnOkClick()
		{
			// This is also false for an empty or whitespace box, so OK cannot pass without a path.
			if (!File.Exists(filePath.Text))
			{
				MessageBox.Show(this, "Invalid file name!\n\nClick Cancel or choose existing file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
				
			// Both checks run before anything is written to meshLoader, so a rejected OK leaves
			// the loader unchanged and the dialog open.
			byte t = tellFileType(filePath.Text.ToLower());
			if(t == 0)
			{
				MessageBox.Show(this, "Unknown file format!\n\nSee help for list of supported file types.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			meshLoader.FileName = filePath.Text;
			// typeOfFile is always 1 to 5 at this point, because 0 returned above.
			meshLoader.typeOfFile = t;
			// The flag is only ever set here, never cleared. Confirming the same path again does
			// not clear an earlier true value.
			if(oldFileName != filePath.Text)
			{
				meshLoader.newFileSelected = true;
			}
			return true;
		}
	}
}
