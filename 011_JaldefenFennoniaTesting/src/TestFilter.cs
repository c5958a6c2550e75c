using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
namespace Jaldefen.Fennonia.Testing
{
	/// <summary>
	/// Zkusebni modul, ktery dela neco s polem bodu. (viz operator =)
	/// </summary>	
    public class TestFilter : Module
	{
		public TestFilter()
		{
			AddInPort("in", typeof(UnstrGrid));

			AddOutPort("out", typeof(UnstrGrid));
		}

		public override void Execute()
		{
			UnstrGrid grid;

			// The deep copy keeps the point change from reaching the upstream grid. An input with
			// no points throws here.
			grid = (UnstrGrid)((UnstrGrid)GetInput("in")).DeepCopy();

			grid.Points[0] = new Point3D(10,0,0);

			SetOutput("out", grid);
		}
	} ;

}
