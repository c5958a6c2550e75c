using System;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// NumericUpDown whose value follows the typed text at once, not only when the control loses focus.
	/// </summary>
	public class ImmediateNumericUpDown : NumericUpDown
	{
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			decimal value;
			if (UserEdit && decimal.TryParse(Text, out value) && value >= Minimum && value <= Maximum)
				Value = value;
		}
	}
}
