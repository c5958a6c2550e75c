/*
 * Emits a fixed unstructured grid of two tetrahedra on each execution, for exercising consumers of
 * unstructured grids. Execute builds the point array, then a cell array whose entries index into
 * it, attaches both to a new grid and publishes it on the UnstrGrid port registered in the
 * constructor.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Examples
{
    /// <summary>
    /// Module for unstructured grid testing.
    /// </summary>
    class TestSource : Module
    {
        /// <summary>
        /// Creates an instance of the module.
        /// </summary>
        public TestSource()
        {
            this.AddOutPort("UnstrGrid", typeof(UnstrGrid));
        }

        /// <summary>
        /// Performs a reading operation.
        /// </summary>
        public override void Execute()
        {
            UnstrGrid grid = new UnstrGrid();

            UniformDataArray points = new UniformDataArray(typeof(PointND), 8);
            points[0] = new PointND(0, 0, 0);
            points[1] = new PointND(1, 0, 0);
            points[2] = new PointND(0, 1, 0);
            points[3] = new PointND(1, 1, 0);
            points[4] = new PointND(0, 5, 5);
            points[5] = new PointND(6, 5, 5);
            points[6] = new PointND(5, 6, 5);
            points[7] = new PointND(5, 5, 6);

            UniformDataArray tetras = new UniformDataArray(typeof(Tetrahedron), 2);
            // Each tetrahedron lists four indices into points, so they must stay below 8: the
            // first uses points 0-3, the second 4-7.
            tetras[0] = new Tetrahedron(0, 1, 2, 3);
            tetras[1] = new Tetrahedron(4, 5, 6, 7);

            grid.Points = points;
            grid.AddCells("tetrahedra", tetras);
            
            this.SetOutput("UnstrGrid", grid);
        }
    }
}
