/*
 * Displays two 2D positions in a PositionRendererPanel that the module owns. SimStart reopens the
 * panel if it was disposed and shows it. Each Execute copies whichever of ports A and B delivered
 * a vector into pos1 and pos2, then repaints the panel if it still exists.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Testing
{
	[PortInfo("A", "první pozice")]
	[PortInfo("B", "druhá pozice")]
	public class PositionRenderer : Module
	{
		#region attributes.

		PositionRendererPanel panel;
		internal Vector2D pos1 = new Vector2D(0, 0);
		internal Vector2D pos2 = new Vector2D(0, 0);

		#endregion

		public PositionRenderer()
		{
			this.SimulationStarted += new SimulationStartedEventHandler(SimStart);

			AddInPort("A", typeof(Vector2D), false);
			AddInPort("B", typeof(Vector2D), false);

			panel = new PositionRendererPanel(this);
		}

		public void SimStart(object source)
		{
			// A disposed panel cannot be shown again, so a new one replaces it.
			if (panel.IsDisposed)
			{
				panel = new PositionRendererPanel(this);
			}
			panel.Show();
		}

		/// <summary>
		/// Process.
		/// </summary>
		public override void Execute()
		{
			// Both ports are optional: an unconnected one keeps its last position.
			if (GetInput("A") != null)
				pos1 = (Vector2D)GetInput("A");
			if (GetInput("B") != null)
				pos2 = (Vector2D)GetInput("B");

			if (!panel.IsDisposed)
			{
				panel.Refresh();
			}
		}

	} // class PositionRenderer

} // namespace Jaldefen.Fennonia.Testing
