/*
 * Builds a fixed-size dialog whose text boxes are placed by AddRow and filled from the given
 * group. The constructor also proposes the file path, which the browse button can replace through
 * a save dialog. The entered values are read back through the Group properties and FullFilename,
 * and OK or Cancel close the dialog with that result.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// Asks for the name, author, category, description and file of a module group to be saved.
	/// The file is proposed in the groups folder of the lib paths, named after the group.
	/// </summary>
	public class GroupSaveDialog : Form
	{
		private TextBox name;
		private TextBox author;
		private TextBox category;
		private TextBox description;
		private TextBox file;
		private Button browse;
		private Button ok;
		private Button cancel;
		private SaveFileDialog saveFileDialog;

		internal GroupSaveDialog(ModuleGroup group)
		{
			InitializeComponent();
			name.Text = group.Name;
			author.Text = group.Author;
			category.Text = group.Category;
			description.Text = group.Description;
			string folder = ".";
			// The last lib path whose final folder is named groups wins. Trailing slashes are
			// trimmed first, so "lib/groups/" matches too. With no match the file goes to the
			// current folder ".".
			foreach (string path in Globals.LibPaths)
				if (Path.GetFileName(path.TrimEnd('/', '\\')) == "groups") folder = path;
			file.Text = Path.Combine(folder, group.Name + ".xml");
		}

		private void InitializeComponent()
		{
			this.name = new TextBox();
			this.author = new TextBox();
			this.category = new TextBox();
			this.description = new TextBox();
			this.file = new TextBox();
			this.browse = new Button();
			this.ok = new Button();
			this.cancel = new Button();
			this.saveFileDialog = new SaveFileDialog();
			this.SuspendLayout();
			AddRow("Name:", this.name, 0);
			AddRow("Author:", this.author, 1);
			AddRow("Category:", this.category, 2);
			AddRow("Description:", this.description, 3);
			this.description.Multiline = true;
			this.description.Height = 44;
			AddRow("File:", this.file, 5);
			this.file.Width = 220;
			// 
			// browse
			// 
			this.browse.Location = new Point(310, 136);
			this.browse.Size = new Size(30, 20);
			this.browse.Text = "...";
			this.browse.Click += new EventHandler(this.browse_Click);
			// 
			// ok
			// 
			this.ok.DialogResult = DialogResult.OK;
			this.ok.Location = new Point(184, 172);
			this.ok.Size = new Size(75, 23);
			this.ok.Text = "OK";
			// 
			// cancel
			// 
			this.cancel.DialogResult = DialogResult.Cancel;
			this.cancel.Location = new Point(265, 172);
			this.cancel.Size = new Size(75, 23);
			this.cancel.Text = "Cancel";
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt = "xml";
			this.saveFileDialog.Filter = "Group files (*.xml)|*.xml|All files|*.*";
			// 
			// GroupSaveDialog
			// 
			this.AcceptButton = this.ok;
			this.CancelButton = this.cancel;
			this.ClientSize = new Size(352, 205);
			this.Controls.Add(this.browse);
			this.Controls.Add(this.ok);
			this.Controls.Add(this.cancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Save Group";
			this.ResumeLayout(false);
		}

		private void AddRow(string caption, TextBox box, int row)
		{
			Label label = new Label();
			label.Text = caption;
			// Rows are 26 pixels apart, and the label sits 3 pixels below its box. The File row
			// uses row 5 because the 44-pixel description from row 3 (box y 86) would overlap row
			// 4 (y 112). Row 5 puts the file box at y 138, level with the browse button at y 136.
			label.Location = new Point(8, 11 + 26 * row);
			label.Size = new Size(76, 16);
			box.Location = new Point(84, 8 + 26 * row);
			box.Size = new Size(256, 20);
			this.Controls.Add(label);
			this.Controls.Add(box);
		}

		private void browse_Click(object sender, EventArgs e)
		{
			saveFileDialog.FileName = file.Text;
			if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
				file.Text = saveFileDialog.FileName;
		}

		internal string GroupName
		{
			get { return name.Text; }
		}

		internal string GroupAuthor
		{
			get { return author.Text; }
		}

		internal string GroupCategory
		{
			get { return category.Text; }
		}

		internal string GroupDescription
		{
			get { return description.Text; }
		}

		/// <summary>
		/// Full path of the group file.
		/// </summary>
		internal string FullFilename
		{
			// A relative entry is resolved against the current directory when this is read, so
			// "g.xml" becomes a full path there.
			get { return Path.GetFullPath(file.Text); }
		}
	}
}
