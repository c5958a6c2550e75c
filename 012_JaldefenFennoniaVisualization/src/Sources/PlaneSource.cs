/*
 * Builds a planar triangle mesh spanned from corner A by vectors V1 and V2. The mesh has XS by YS
 * vertices laid out row by row, and each grid cell is split into two triangles. Execute rebuilds
 * only when a step count changed, the inputs changed or no mesh exists yet; otherwise it
 * republishes the cached mesh.
 */
#region Using directives


using System.ComponentModel;

using Jaldefen.Fennonia.Core;
using Int = System.Int32;

#endregion

namespace Jaldefen.Fennonia.Visualization.Sources
{
	/// <summary>
	/// Creates a plane represented as a triangle mesh.
	/// </summary>
	[PortInfo("A", "A point on the plane, on of the mesh corners.")]
	[PortInfo("V2", "One of the direction vectors of the plane. A+V2 will becone one of the corners of the plane.")]
	[PortInfo("V1", "One of the direction vectors of the plane. A+V1 will becone one of the corners of the plane.")]
	[PortInfo("Plane", "The resulting planar mesh.")]
	public class PlaneSource : Module
	{
		#region Private fields

		TriangleMesh result;
		int xs = 10;
		int ys = 10;

		/// <summary>
		/// Starts true so the first Execute always builds. The XS and YS setters set it, and a
		/// rebuild clears it.
		/// </summary>
		bool paramsChanged = true;

		#endregion

		#region Constructors

		public PlaneSource()
		{
			AddInPort("V1", typeof(PointND));
			AddInPort("V2", typeof(PointND));
			AddInPort("A", typeof(PointND));
			AddOutPort("Plane", typeof(TriangleMesh)); 			
		}
		#endregion

		#region Public properties

		[Description("Number of steps in the direction of the V1 vector, should be >=1.")]
		public Int XS
		{
			get { return xs; }
			set
			{
				if (value>=1)
				{
					xs = value;
					paramsChanged = true;
				}
				else
					throw new FennoniaException(this, "Number of steps must be grater or equal to one.");
			}
		}

		[Description("Number of steps in the direction of the V2 vector, should be >=1.")]
		public Int YS
		{
			get { return ys; }
			set
			{
				if (value >= 1)
				{
					ys = value;
					paramsChanged = true;
				}
				else
					throw new FennoniaException(this, "Number of steps must be grater or equal to one.");
			}
		}

		#endregion			

		public override void Execute()
		{
			if (paramsChanged || !IsAllDataSame() || result == null)
			{
				PointND v1 = (PointND)GetInput("V1");
				PointND v2 = (PointND)GetInput("V2");
				PointND a = (PointND)GetInput("A");

				result = new TriangleMesh();
				UniformDataArray vertices = new UniformDataArray(typeof(Point3D), xs * ys);

				// Steps are 1/(xs-1), so the last row reaches A+V1 itself;
				// with a single vertex in a direction it stays at A.
				double mulx = xs > 1 ? 1.0 / (xs - 1) : 0.0;
				double muly = ys > 1 ? 1.0 / (ys - 1) : 0.0;
				for (int x = 0; x < xs; x++)
				{
					for (int y = 0; y < ys; y++)
					{
						// Vertex (x, y) is stored at x*ys + y; with ys = 10, vertex (2, 3) is at
						// index 23.
						vertices[x * ys + y] = (Point3D)(a + v1 * (x * mulx) + v2 * (y * muly));
					}
				}

				// There are (xs-1)*(ys-1) cells with two triangles each. The default 10 by 10 grid
				// gives 100 vertices and 162 triangles, and an xs or ys of 1 gives none.
				UniformDataArray trigs = new UniformDataArray(typeof(Triangle), (xs - 1) * (ys - 1) * 2);

				for (int x = 0; x < xs - 1; x++)
					for (int y = 0; y < ys - 1; y++)
					{
						int lbpoint = x * ys + y; //left bottom point

						// The cell with left bottom point lb uses lb, lb+ys (next x), lb+ys+1 and
						// lb+1 (next y), split along the diagonal from lb to lb+ys+1.
						trigs[2 * (x * (ys - 1) + y)] = new Triangle(lbpoint, lbpoint + ys, lbpoint + ys + 1);
						trigs[2 * (x * (ys - 1) + y) + 1] = new Triangle(lbpoint, lbpoint + ys + 1, lbpoint + 1);
					}

				result.Points = vertices;
				result.AddCells("triangles", trigs);
				SetOutput("Plane", result);
				paramsChanged = false;
			}
			else
			{
				SetOutput("Plane", result, true);
			}
		}
	}
}
