using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Default setup of a module: a property grid over the module's settings.
	/// </summary>
	public class GuifiedModuleSetup : ModuleSetup
	{
		public static Size minimumSize = new Size(250, 200);

		public static Size defaultSize = new Size(350, 400);

		private Module module;

		private XmlElement savedConfig;

		public GuifiedModuleSetup(Module module)
		{
			this.module = module;
			XmlDocument doc = new XmlDocument();
			savedConfig = doc.CreateElement("config");
			module.WriteConfig(savedConfig);

			PropertyGrid grid = new PropertyGrid();
			grid.Dock = DockStyle.Fill;
			grid.SelectedObject = module;
			Controls.Add(grid);
			Size = defaultSize;
		}

		/// <summary>
		/// The grid edits the module directly, so Storno restores the settings it had when the setup opened.
		/// </summary>
		public override bool OnStornoClick()
		{
			module.ReadConfig(savedConfig);
			return true;
		}
	}
}
