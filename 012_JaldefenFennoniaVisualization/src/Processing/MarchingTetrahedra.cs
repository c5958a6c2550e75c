using System;
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Visualization.Processing
{
	/// <summary>
  /// Abstract base class for 3D Marching Tetrahedra algorithms.
	/// </summary>
	public abstract class MarchingTetrahedra : IsoSurfaceExtractor
	{
		#region Members

		/// <summary>
		/// Next point index to hand out. It stays equal to the number of points added through
		/// GetPointIndex and is reset to 0 in CreateOutput.
		/// </summary>
		private int hashIndex;
		private Vertex newVertex = new Vertex();
		private Line edge;
		private Dictionary<Line, int> dict;

		#endregion // Members

		#region Constructors

		/// <summary>
    /// Default empty constructor.
		/// </summary>
		public MarchingTetrahedra() : base()
		{}

		#endregion // Constructors

		#region Core Methods

		/// <summary>
		/// Main execution routine.
		/// </summary>
		/// <remarks>
		/// The input volume is processed using Marching Tetrahedra (Mc Cubes variant) algorithm.
		/// </remarks>
		public override void Execute()
		{
		  this.ProgressInfo(0.0);

		  // check if data are different
		  if (!IsAllDataSame() || paramsChanged)
		  {
		    ComputeIsoSurface();

		    SetOutput("Out", mesh);
		  }
		  else
		  {
		    SetOutput("Out", mesh, true);

		    GCClean();
		  }
		}

		/// <summary>
    /// Main algorithm.
		/// </summary>
		protected override void ComputeIsoSurface()
		{
			base.ComputeIsoSurface();
		}

    /// <summary>
    /// Initialization routine.
    /// </summary>
    protected override void Initialize()
    {
      dict = null;

      base.Initialize();
      
      indexList = new int[3];
      dict = new Dictionary<Line, int>();
    }

    /// <summary>
    /// Decomposition of volume into tetrahedrons.
    /// </summary>
    protected override void DecomposeVolumeIntoCubes()
		{
		  base.DecomposeVolumeIntoCubes();
		}

		/// <summary>
		/// Determines tetra type and generates triangles.
		/// </summary>
		/// <param name="p0">Vertex No. 1</param>
		/// <param name="p1">Vertex No. 2</param>
		/// <param name="p2">Vertex No. 3</param>
		/// <param name="p3">Vertex No. 4</param>
		protected virtual void CalculateTetraIndex(Vertex p0, Vertex p1, Vertex p2, Vertex p3)
		{
		  // Bit n is set when the n-th vertex lies below the iso value. For example, p0 and p2
		  // below gives 0x01 | 0x04 = 5; 0 and 15 mean no crossing.
		  int tetraIndex = 0;

		  // determine tetra index
		  if (p0.value < this.isoValue)
        tetraIndex |= 0x01;

		  if (p1.value < this.isoValue)
		    tetraIndex |= 0x02;
		  
		  if (p2.value < this.isoValue)
		    tetraIndex |= 0x04;
		  
		  if (p3.value < this.isoValue)
		    tetraIndex |= 0x08;

		  // if the iso-surface is not present, return
		  if (tetraIndex == 0 || tetraIndex == 0xF)
		    return;

		  // calculate normals
		  if (this.valueDataType == ValueDataType.Integer)
		  {
		    p0.normal = this.CalcNormalI(p0, this.dataI, this.size);
		    p1.normal = this.CalcNormalI(p1, this.dataI, this.size);
		    p2.normal = this.CalcNormalI(p2, this.dataI, this.size);
		    p3.normal = this.CalcNormalI(p3, this.dataI, this.size);
		  }
		  else if (this.valueDataType == ValueDataType.Scalar)
		  {
		    p0.normal = this.CalcNormalD(p0, this.dataD, this.size);
		    p1.normal = this.CalcNormalD(p1, this.dataD, this.size);
		    p2.normal = this.CalcNormalD(p2, this.dataD, this.size);
		    p3.normal = this.CalcNormalD(p3, this.dataD, this.size);
		  }

      // if the iso-surface is present, generate triangles
		  GenerateTrianglesForTetrahedron(tetraIndex, p0, p1, p2, p3);
		}

    /// <summary>
    /// Index k and its complement 15 - k cut the same edges, so each pair shares one case. One
    /// vertex on its own side yields a triangle; two yield a quad split into two triangles.
    /// </summary>
    private void GenerateTrianglesForTetrahedron(int tetraIndex, Vertex p0, Vertex p1, Vertex p2, Vertex p3)
    {
      int tmpIndex1;
		  int tmpIndex2;
		  switch (tetraIndex)
		  {
        // generate triangle by cutting p0
		    case 1: case 14:
		      Triangle tri1 = new Triangle(this.GetPointIndex(p0, p1), 
		      this.GetPointIndex(p0, p2), this.GetPointIndex(p0, p3));

          this.indices.Add(tri1);
		      break;

		    // generate triangle by cutting p1
		    case 2: case 13:
		      Triangle tri2 = new Triangle(this.GetPointIndex(p1, p0), 
		      this.GetPointIndex(p1, p3), this.GetPointIndex(p1, p2));

          this.indices.Add(tri2);
		      break;

		    // generate rectangle by cutting p0 and p1
		    case 3: case 12:
		      // Cut edges p0-p2, p0-p3, p1-p2 and p1-p3 form a quad; both triangles share the
		      // diagonal from p0-p2 to p1-p3.
		      tmpIndex1 = this.GetPointIndex(p0, p3);
		      tmpIndex2 = this.GetPointIndex(p0, p2);
		      Triangle tri3 = new Triangle(tmpIndex1, tmpIndex2, this.GetPointIndex(p1, p3));
          this.indices.Add(tri3);
		      tri3 = new Triangle(tri3.V3, this.GetPointIndex(p1, p2), tri3.V2);
          this.indices.Add(tri3);
		      break;

		    // generate triangle by cutting p2
		    case 4: case 11:
		      Triangle tri4 = new Triangle(this.GetPointIndex(p2, p0), 
		      this.GetPointIndex(p2, p1), this.GetPointIndex(p2, p3));

          this.indices.Add(tri4);
		      break;

		    // generate rectangle by cutting p0 and p2 (both triangles)
		    case 5: case 10:
		      // Cut edges p0-p1, p0-p3, p2-p1 and p2-p3; both triangles share the diagonal from
		      // p0-p1 to p2-p3.
		      tmpIndex1 = this.GetPointIndex(p0, p1);
		      tmpIndex2 = this.GetPointIndex(p2, p3);
		      Triangle tri5 = new Triangle(tmpIndex1, tmpIndex2, this.GetPointIndex(p0, p3));
          this.indices.Add(tri5);
		      tri5 = new Triangle(tri5.V1, this.GetPointIndex(p1, p2), tri5.V2);
          this.indices.Add(tri5);
		      break;

		    // generate rectangle by cutting p1 and p2 (both triangles)
		    case 6: case 9:
		      // Cut edges p0-p1, p0-p2, p1-p3 and p2-p3; both triangles share the diagonal from
		      // p0-p1 to p2-p3.
		      tmpIndex1 = this.GetPointIndex(p0, p1);
		      tmpIndex2 = this.GetPointIndex(p1, p3);
		      Triangle tri6 = new Triangle(tmpIndex1, tmpIndex2, this.GetPointIndex(p2, p3));
          this.indices.Add(tri6);
		      tri6 = new Triangle(tri6.V1, this.GetPointIndex(p0, p2), tri6.V3);
          this.indices.Add(tri6);
		      break;

		    // generate triangle by cutting p3
		    case 7: case 8: 
		      Triangle tri7 = new Triangle(this.GetPointIndex(p3, p0), 
		      this.GetPointIndex(p3, p2), this.GetPointIndex(p3, p1));
          this.indices.Add(tri7);
		      break;

		    // skip case 0 and 15 (no isosurface here)
		    default:
		      break;
		  }
    }

		/// <summary>
		/// Returns index of the interpolated point on the edge between two vertices.
		/// </summary>
		/// <param name="a">First edge vertex.</param>
		/// <param name="b">Second edge vertex.</param>
		/// <returns>Index.</returns>
		private int GetPointIndex(Vertex a, Vertex b)
		{
		  // Endpoints are ordered by value, so the same edge reached from another tetrahedron maps
		  // to one key and one shared point. With equal values the argument order is kept.
		  if (a.value < b.value)
		  {
		    edge.V1 = a.index;
		    edge.V2 = b.index;
		  }
		  else
		  {
        edge.V1 = b.index;
        edge.V2 = a.index;
		  }

		  int index;
		  // An edge that was already cut returns its stored point, so neighbouring triangles share
		  // vertex indices.
		  if (dict.TryGetValue(edge, out index))
		  {
		    return index;
		  }
		  else
		  {
        // ... na hranu nebyl nalezen interpolovaný bod 
		    // -> spočítat interpolaci a přidat bod       
		    this.newVertex = Interpolate(a, b, this.isoValue, this.inverseDistortion,
		      this.linearInterpolation);

		    // vložit do hashovací tabulky
        dict.Add(edge, hashIndex);
				
		    // přidat bod a inkrementovat hashovací index
		    this.pts.Add(newVertex);
		    hashIndex++;

		    // This is the value stored in the dictionary, and also the new point's position while
		    // hashIndex matches the point count.
		    return hashIndex -1;
		  }
		}

    /// <summary>
    /// Builds the resulting triangle mesh.
    /// </summary>
    protected override void CreateOutput()
    {
      base.CreateOutput();

      // Reset so the next run numbers points from 0 again; Initialize supplies the new dictionary.
      hashIndex = 0;
      dict = null;
      GCClean();

      this.ProgressInfo(1.0);
    }

		#endregion // Core Methods
		
	}
}
