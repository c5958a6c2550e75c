using System.Windows.Forms;

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// Base of the editor's tool windows (consoles, module view, experiment log, memory view).
	/// </summary>
	public class ToolForm : Form
	{
	}
}
