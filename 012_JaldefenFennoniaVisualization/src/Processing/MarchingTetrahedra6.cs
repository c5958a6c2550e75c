using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing
{
  /// <summary>
  /// 3D Marching tetrahedra using 6 tetrahedra per cube.
  /// </summary>
  [PortInfo("InThreshold", "This value defines iso-surface threshold (in percents).\n" +
                           "Non-required input port.")]
  [PortInfo("Out", "Output data - triangle mesh.")]
  [PortInfo("InRegGridND", "Input volume data.")]

  public class MarchingTetrahedra6 : MarchingTetrahedra
  {
    #region Constructors
    
    /// <summary>
    /// Default constructor, only calls constructor of base class.
    /// </summary>
    public MarchingTetrahedra6() : base()
		{}
    #endregion // Constructors

    #region Core methods
    /// <summary>
	  /// Generates triangles of the resulting surface.
	  /// </summary>
	  /// <param name="cube">Current cube.</param>
	  /// <param name="i">Cube index.</param>
	  /// <param name="j">Cube index.</param>
	  /// <param name="k">Cube index.</param>
	  protected override void GenerateTriangles(Cube cube, int i, int j, int k)
	  {
	    // tetra 1
	    CalculateTetraIndex(cube.p[0], cube.p[2], cube.p[3], cube.p[7]);

	    // tetra 2
	    CalculateTetraIndex(cube.p[0], cube.p[2], cube.p[6], cube.p[7]);

	    // tetra 3
	    CalculateTetraIndex(cube.p[0], cube.p[4], cube.p[6], cube.p[7]);

	    // tetra 4
	    CalculateTetraIndex(cube.p[0], cube.p[6], cube.p[1], cube.p[2]);

	    // tetra 5
      CalculateTetraIndex(cube.p[0], cube.p[6], cube.p[1], cube.p[4]);

	    // tetra 6
	    CalculateTetraIndex(cube.p[5], cube.p[6], cube.p[1], cube.p[4]);
	  }
    #endregion // Core methods
  }
}
