namespace Jaldefen.Fennonia.MapEditor {
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Renderer pro nastroje, ktery u stavovych popisku orezava text s vypustkou.
	/// </summary>
	public class ClippingToolStripRenderer : ToolStripSystemRenderer {
		protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e) {
			// Only status labels are clipped with an end ellipsis; other items keep the system
			// rendering.
			if (e.Item is ToolStripStatusLabel)
				TextRenderer.DrawText(e.Graphics, e.Text, e.TextFont, e.TextRectangle, e.TextColor, TextFormatFlags.EndEllipsis);
			else
				base.OnRenderItemText(e);
		}
	}
}
