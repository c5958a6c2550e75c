/*
 * Both UpdateInfo overloads set the icon and title, then fill the read-only text box with the
 * lines built by TypeInfo. The module overload appends the instance's in and out ports after that
 * shared text.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// Shows what a module's ModuleInfoAttribute says (icon, name, type, category, author, date,
	/// description) and, for a module instance, its ports.
	/// </summary>
	public class ModuleInfo : UserControl
	{
		private PictureBox picture;
		private Label title;
		private TextBox text;

		public ModuleInfo()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.picture = new PictureBox();
			this.title = new Label();
			this.text = new TextBox();
			this.SuspendLayout();
			// 
			// picture
			// 
			this.picture.Location = new Point(8, 8);
			this.picture.Name = "picture";
			this.picture.Size = new Size(32, 32);
			// 
			// title
			// 
			this.title.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold);
			this.title.Location = new Point(48, 8);
			this.title.Name = "title";
			this.title.Size = new Size(160, 32);
			this.title.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// text
			// 
			this.text.Location = new Point(8, 48);
			this.text.Multiline = true;
			this.text.Name = "text";
			this.text.ReadOnly = true;
			this.text.ScrollBars = ScrollBars.Vertical;
			this.text.Size = new Size(200, 176);
			// 
			// ModuleInfo
			// 
			this.Controls.Add(this.picture);
			this.Controls.Add(this.title);
			this.Controls.Add(this.text);
			this.Name = "ModuleInfo";
			this.Size = new Size(216, 232);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Info of a module type (from the module tree).
		/// </summary>
		internal void UpdateInfo(Type type, string name)
		{
			picture.Image = ModuleInfoAttribute.GetIcon(type).ToBitmap();
			title.Text = name;
			text.Text = TypeInfo(type).ToString();
		}

		/// <summary>
		/// Info of a module in a map, with its ports.
		/// </summary>
		internal void UpdateInfo(Module module, string name)
		{
			Type type = module.GetType();
			picture.Image = ModuleInfoAttribute.GetIcon(type).ToBitmap();
			title.Text = name;
			// TypeInfo returns the builder rather than a string, so the port lists can be appended
			// to the same text.
			StringBuilder sb = TypeInfo(type);
			sb.Append("In ports:\r\n");
			foreach (InPort port in module.InPorts)
				sb.Append("  " + port.Name + " (" + port.PortTypeName + ")\r\n");
			sb.Append("Out ports:\r\n");
			foreach (OutPort port in module.OutPorts)
				sb.Append("  " + port.Name + " (" + port.PortTypeName + ")\r\n");
			text.Text = sb.ToString();
		}

		private static StringBuilder TypeInfo(Type type)
		{
			StringBuilder sb = new StringBuilder();
			// Lines end in \r\n because a multiline TextBox breaks lines only at CRLF pairs.
			sb.Append("Type: " + type.FullName + "\r\n");
			sb.Append("Category: " + ModuleInfoAttribute.GetModuleType(type) + "\r\n");
			sb.Append("Author: " + ModuleInfoAttribute.GetAuthor(type) + "\r\n");
			sb.Append("Date: " + ModuleInfoAttribute.GetDate(type) + "\r\n");
			sb.Append("Description: " + ModuleInfoAttribute.GetDescription(type) + "\r\n");
			return sb;
		}
	}
}
