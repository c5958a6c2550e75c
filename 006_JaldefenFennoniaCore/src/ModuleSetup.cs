using System.Windows.Forms;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Base of the module's setup panels, shown by the editor's setup dialog.
	/// </summary>
	public class ModuleSetup : UserControl
	{
		public ModuleSetup()
		{
		}

		/// <summary>
		/// Applies the settings; returns <c>false</c> to keep the dialog open.
		/// </summary>
		public virtual bool OnOkClick()
		{
			return true;
		}

		/// <summary>
		/// Drops the changes; returns <c>false</c> to keep the dialog open.
		/// </summary>
		public virtual bool OnStornoClick()
		{
			return true;
		}
	}
}
