/*
 * Shows the incoming vector in a modal VectorRendererPanel on its own thread, so Execute returns
 * without waiting for the window; each execution opens another window.
 */
using System.Threading;
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;


namespace Jaldefen.Fennonia.Numerics
{
	/// <summary>
	/// Vector rendering module for visualization of vectorial data.
	/// </summary>
	[PortInfo("Input", "Vector for rendering.")]
	public class VectorRenderer : Module
	{
		private VectorRendererPanel panel;
		private IVector data;
		
		
		public VectorRenderer()
		{
			this.AddInPort("Input", typeof(IVector));
		}
		
		
		public override void Execute()
		{
			data = (IVector)GetInput("Input");
			
			Thread thread = new Thread(RunRenderer);
			thread.Start();
		}
		
		public void RunRenderer() {
			panel = new VectorRendererPanel(data);
			panel.ShowDialog();
		}
	}
}
