/*
 * Outputs one fixed RectilinearGrid2D, built once in the constructor, on every Execute.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Strings;

namespace Jaldefen.Fennonia.Testing
{
	/// <summary>
	/// This dummy module simply outputs RectilinearGrid2D.
	/// </summary>
	[PortInfo("value", "data array")]
	public class TestSource : Module
	{
		internal RectilinearGrid2D val;

		private System.Drawing.Color c = System.Drawing.Color.Blue;
		public System.Drawing.Color C
		{
			get { return c; }
			set { c = value; }
		}

		public TestSource()
		{
			double[] x = new double[] {1, 2, 3, 4, 5 };
			double[] y = new double[] { 1, 2, 3, 4};

			val = new RectilinearGrid2D(x,y);

			y[1] = 10;
			// One colour per cell: 5 x and 4 y coordinates bound 4 × 3 cells, and only cell [0, 1]
			// gets a value.
			UniformDataArray2D color = new UniformDataArray2D(typeof(ColorRGBA), x.Length - 1, y.Length - 1);
			color[0,1] = new ColorRGBA(0.2f, 0.2f, 0.4f);
			val.AddCellAttrs("color", color);

			AddOutPort("value", val.GetType());
		}


		public override void Execute()
		{
			// The same grid instance is sent on every run.
			SetOutput("value", val);
		}
	} ;

}
