/*
 * Refines a triangle mesh by subdivision. Each iteration splits every triangle into four. Each
 * edge gets a new point on a cubic Bezier curve built from the edge's end points and their
 * normals. The new point's normal comes from the chosen interpolation. Execute keeps the last
 * result and recomputes only when a parameter setter has run, the inputs differ, or no output
 * exists yet. Only the first triangle cell set and the named normal attribute are replaced in a
 * shallow copy of the input.
 */
using Jaldefen.Fennonia.Core;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Jaldefen.Fennonia.Visualization.Processing
{
	[PortInfoAttribute("InMesh", "Input triangle mesh")]
	[PortInfoAttribute("OutMesh", "Input triangle mesh")]
	public class MeshSmooth : Module
	{
		#region Public Types

		/// <summary>
		/// Selects how CreateNewPoint derives the normal at an inserted edge point.
		/// </summary>
		public enum ENormalInterpolation
		{
			Linear,
			Quadratic,
			Local
		};

		#endregion

		#region Module Parameters

		/// <summary>
		/// Each iteration multiplies the triangle count by four; 2 iterations on 100 triangles give
		/// 1600. Zero or less leaves the mesh unchanged.
		/// </summary>
		public int Iterations
		{
			get { return iterations; }
			set
			{
				iterations = value;
				paramsChanged = true;
			}
		}

		/// <summary>
		/// Scales how far the inner control points move from the edge ends; at 0 both lie on the
		/// end points and the new point is the edge midpoint: (pA+3pA+3pB+pB)/8.
		/// </summary>
		public double Strength
		{
			get { return strength; }
			set
			{
				strength = value;
				paramsChanged = true;
			}
		}

		public ENormalInterpolation NormalInterpolation
		{
			get { return normalInterpolation; }
			set
			{
				normalInterpolation = value;
				paramsChanged = true;
			}
		}

		/// <summary>
		/// Point attribute that Execute reads the input normals from and writes the new normals to.
		/// </summary>
		public string NormalAttributeName
		{
			get { return normalAttributteName; }
			set
			{
				normalAttributteName = value;
				paramsChanged = true;
			}
		}

		#endregion

		#region Module Variables

		private int iterations = 1;
		private double strength = 1.0;
		/// <summary>
		/// Set by every parameter setter and cleared at the start of a recompute.
		/// </summary>
		private bool paramsChanged = false;
		private ENormalInterpolation normalInterpolation = ENormalInterpolation.Linear;
		private string normalAttributteName = "Normal3D";

		/// <summary>
		/// Result of the last computation, resent unchanged when nothing has changed.
		/// </summary>
		private TriangleMesh output = null;

		#endregion

		#region Constructor

		public MeshSmooth()
		{
			// Define ports
			AddInPort("InMesh", typeof(TriangleMesh));
			AddOutPort("OutMesh", typeof(TriangleMesh));
		}

		#endregion

		#region Module Execution
		/// <summary>
		/// Execute the module
		/// </summary>
		public override void Execute()
		{
			// Check if computation is needed
			if (paramsChanged || !IsAllDataSame() || output == null)
			{
				// Reset params changed flag
				paramsChanged = false;

				// Get input
				TriangleMesh inMesh = (TriangleMesh)GetInput("InMesh");

				// Create output
				output = (TriangleMesh)inMesh.ShallowCopy();

				// Get input arrays
				UniformDataArray inPoints = inMesh.Points;

				// Get names of all triangle cells in input mesh
				string[] cellNames = inMesh.GetCellIds(typeof(Triangle));

				// Without a triangle cell set there is nothing to subdivide, so Execute throws
				// before building any output.
				if (cellNames.Length == 0)
					throw new FennoniaException(this, "No triangle cells in mesh");

				// Get input triangles (first set)
				UniformDataArray inTriangles = output.GetCells(cellNames[0]);

				// Get input normals (first set)
				UniformDataArray inNormals = output.GetPointAttrs(normalAttributteName);

				// Get output point, normal and triangle lists
				List<Point3D> outPoints = new List<Point3D>((int)(inPoints.Count * 2));
				// Normals are read by point index, so the normal attribute is expected to have one
				// entry per point.
				List<Normal3D> outNormals = new List<Normal3D>((int)(inPoints.Count * 2));
				List<Triangle> outTriangles = new List<Triangle>((int)(inTriangles.Count * 2 * 2));

				// Copy input points, normals and triangles to output lists
				for (int i = 0; i < inPoints.Count; i++)
				{
					outPoints.Add((Point3D)inPoints[i]);
					outNormals.Add((Normal3D)inNormals[i]);
				}

				for (int i = 0; i < inTriangles.Count; i++)
				{
					outTriangles.Add((Triangle)inTriangles[i]);
				}

				// Smooth the outPoints, outNormals and outTriangles lists
				for (int i = 0; i < iterations; i++)
				{
					// Each pass appends new points and normals to the shared lists in place and
					// returns the new triangle list; the pass index only feeds progress.
					outTriangles = Smooth(outPoints, outNormals, outTriangles, i);
				}

				// Set output arrays
				inPoints = new UniformDataArray(typeof(Point3D), outPoints.Count);
				// Fresh arrays sized to the final counts receive the refined lists.
				inNormals = new UniformDataArray(typeof(Normal3D), outNormals.Count);
				inTriangles = new UniformDataArray(typeof(Triangle), outTriangles.Count);

				for (int i = 0; i < outPoints.Count; i++)
				{
					inPoints[i] = outPoints[i];
					inNormals[i] = outNormals[i];
				}

				for (int i = 0; i < outTriangles.Count; i++)
				{
					inTriangles[i] = outTriangles[i];
				}

				// Set output
				output.Points = inPoints;
				// The attribute and the first cell set are removed and then added again under the
				// same names, so the copy carries the new arrays.
				output.RemovePointAttrs(normalAttributteName);
				output.AddPointAttrs(normalAttributteName, inNormals);
				output.RemoveCells(cellNames[0]);
				output.AddCells(cellNames[0], inTriangles);

				output.CheckConsistence();

				// The last argument is false after a recompute and true when the cached output is
				// sent again.
				SetOutput("OutMesh", output, false);
			}
			else
			{
				SetOutput("OutMesh", output, true);
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Maps each edge Line to the index of the point inserted on it. A Line found in the table
		/// reuses that index and is removed; otherwise a new point is appended and its index
		/// stored.
		/// </summary>
		private List<Triangle> Smooth(List<Point3D> points, List<Normal3D> normals, List<Triangle> triangles, int stage)
		{
			// Edges
			Hashtable edges = new Hashtable();

			List<Triangle> newTriangles = new List<Triangle>((int)(triangles.Count * 4));

			// Triangle points
			int[] p = new int[3];

			// Edges
			Line[] e = new Line[3];

			// Progress
			int progress = 0;

			foreach (Triangle inTri in triangles)
			{
				// Prepare triangle edges
				e[0] = new Line(inTri.V1, inTri.V2, false);
				e[1] = new Line(inTri.V2, inTri.V3, false);
				e[2] = new Line(inTri.V3, inTri.V1, false);

				// Check if each edge already exists
				for (int i = 0; i < 3; i++)
				{
					// If exists
					if (edges.Contains((Line)e[i]))
					{
						// Get point index
						p[i] = ((int)edges[(Line)e[i]]);

						// Remove edge from the list
						edges.Remove((Line)e[i]);
					}
					else
					{
						// Get point index
						p[i] = points.Count;

						// Add edge to the list
						edges.Add((Line)e[i], (int)points.Count);

						// Create a new point
						CreateNewPoint(e[i].V1, e[i].V2, points, normals);
					}
				}

				// Create new triangles
				newTriangles.Add(new Triangle(inTri.V1, p[0], p[2]));
				// p[0] lies on V1-V2, p[1] on V2-V3 and p[2] on V3-V1. The three corner triangles
				// and the middle one together cover the original triangle.
				newTriangles.Add(new Triangle(inTri.V2, p[1], p[0]));
				newTriangles.Add(new Triangle(inTri.V3, p[2], p[1]));
				newTriangles.Add(new Triangle(p[0], p[1], p[2]));

				// Progress
				ProgressInfo(progress / (double)(triangles.Count * iterations) + (double)stage / iterations);
				// Overall fraction across all passes: with 100 triangles, 2 iterations, pass 1 and
				// 50 done, 50/200 + 1/2 = 0.75.
				progress++;
			}

			return newTriangles;
		}

		/// <summary>
		/// Appends one point and one normal for edge A-B, using a cubic Bezier whose ends are pA
		/// and pB and whose inner points lean along the end normals' tangent planes.
		/// </summary>
		private void CreateNewPoint(int indexA, int indexB, List<Point3D> points, List<Normal3D> normals)
		{
			Point3D pA = points[indexA];
			Point3D pB = points[indexB];
			Point3D nA = new Point3D(normals[indexA].Nx, normals[indexA].Ny, normals[indexA].Nz);
			Point3D nB = new Point3D(normals[indexB].Nx, normals[indexB].Ny, normals[indexB].Nz);

			// Control points
			Point3D[] c = new Point3D[4];
			c[0] = pA;
			c[3] = pB;

			// Get middle control point
			double w = nA.DotProduct(pB - pA);
			// c1 = pA + strength*((pB-pA) - w*nA)/3, a third of the edge projected off nA. For
			// pA=(0,0,0), pB=(3,0,0) and nA=(0,0,1), w=0 and c1=(1,0,0).
			Point3D m = (2 * pA + pB);
			Point3D v = (m - w * nA) / 3;
			v -= pA;
			v = strength * v;
			c[1] = v + pA;

			// Get second control point
			w = nB.DotProduct(pA - pB);
			// The same construction mirrored at pB with nB gives c2.
			m = (2 * pB + pA);
			v = (m - w * nB) / 3;
			v -= pB;
			v = strength * v;
			c[2] = v + pB;

			// Compute new position
			Point3D newPoint = ComputeCurvePoint(0.5f, c);

			// Add new point to points list
			points.Add(newPoint);

			// Compute new normal
			Point3D newNormal = new Point3D();
			double t;

			switch (normalInterpolation)
			{
				// Subtracts from nA+nB a multiple of the edge direction d, with t=2d·(nA+nB)/|d|²;
				// a zero-length edge divides 0 by 0.
				case ENormalInterpolation.Quadratic:
					Point3D directionVector = pB - pA;
					Point3D normalsAccVector = nA + nB;
					t = 2 * directionVector.DotProduct(normalsAccVector) /
						directionVector.DotProduct(directionVector);
					newNormal = normalsAccVector - t * directionVector;
					break;
				case ENormalInterpolation.Linear:
					newNormal = nA + nB;
					break;
				case ENormalInterpolation.Local:
					// Local uses the curve's tangent at its middle, so it depends on the control
					// points built above.
					newNormal = ComputeNormal(indexA, indexB, points, normals, c);
					break;
			}

			Normal3D outNormal = new Normal3D(newNormal.X, newNormal.Y, newNormal.Z);
			outNormal.Normalize();

			// Add new normal to normals list
			normals.Add(outNormal);
		}

		/// <summary>
		/// Crosses the least parallel pair among nA, nB and the unit edge direction (smallest
		/// absolute dot product) to get a surface normal. It then crosses that with the curve
		/// tangent at t=0.5.
		/// </summary>
		private Point3D ComputeNormal(int indexA, int indexB, List<Point3D> points, List<Normal3D> normals, Point3D[] controlPoints)
		{
			// Get handled points and normals
			Normal3D nA = normals[indexA];
			Normal3D nB = normals[indexB];
			Point3D pNA = new Point3D((float)nA.Nx, (float)nA.Ny, (float)nA.Nz);
			Point3D pNB = new Point3D((float)nB.Nx, (float)nB.Ny, (float)nB.Nz);

			// Compute surface normal
			Point3D curvatureNormal = points[indexB] - points[indexA];
			curvatureNormal /= curvatureNormal.Abs();

			Point3D surfaceNormal = new Point3D();
			double[] eval = { Math.Abs(pNA.DotProduct(pNB)), Math.Abs(pNB.DotProduct(curvatureNormal)), Math.Abs(curvatureNormal.DotProduct(pNA)) };

			if (eval[0] > eval[1])
			{
				if (eval[1] < eval[2])
				{
					surfaceNormal = pNB.CrossProduct(curvatureNormal);
				}
				else
				{
					surfaceNormal = curvatureNormal.CrossProduct(pNA);
				}
			}
			else
			{
				if (eval[0] < eval[2])
				{
					surfaceNormal = pNA.CrossProduct(pNB);
				}
				else
				{
					surfaceNormal = curvatureNormal.CrossProduct(pNA);
				}
			}

			// Compute curvature normal
			Point3D curvatureDer = ComputeCurveDerivation(0.5f, controlPoints);
			Point3D newNormal = surfaceNormal.CrossProduct(curvatureDer);
			newNormal /= newNormal.Abs();

			// Orientation of normal
			pNA = new Point3D(nA.Nx, nA.Ny, nA.Nz);
			pNB = new Point3D(nB.Nx, nB.Ny, nB.Nz);
			eval[0] = newNormal.DotProduct(pNA);
			eval[1] = newNormal.DotProduct(pNB);

			// Flips the result to agree in sign with whichever end normal it is more aligned with;
			// on a tie nA decides.
			if (Math.Abs(eval[0]) < Math.Abs(eval[1]))
			{
				if (eval[1] < 0)
					newNormal = -1 * newNormal;
			}
			else
			{
				if (eval[0] < 0)
					newNormal = -1 * newNormal;
			}

			return newNormal;
		}

		// Methods to compute new curve points ////////////////////////////////
		private Point3D ComputeCurvePoint(float t, Point3D[] controlPoints)
		{
			// At t=0.5 the weights are 1/8, 3/8, 3/8, 1/8.
			float s = 1 - t;

			// Bernstein polynomials
			float B0 = s * s * s;							// Cubed(s)
			float B1 = 3 * t * s * s;						// 3 * t * squared(s)
			float B2 = 3 * t * t * s;						// 3 * squared(t) * s
			float B3 = t * t * t;							// Cubed(t)

			return B0 * controlPoints[0] +
				B1 * controlPoints[1] +
				B2 * controlPoints[2] +
				B3 * controlPoints[3];
		}

		/// <summary>
		/// At t=0.5 the formula reduces to 0.75*(c2+c3-c0-c1), the exact derivative of the cubic
		/// Bezier there.
		/// </summary>
		private Point3D ComputeCurveDerivation(float t, Point3D[] controlPoints)
		{
			// Control points
			// B'(t) = (-3p0 + 9p1 - 9p2 + 3p3)t^2 + (6p0 - 12p1 + 6p2) * t - 3p0 + 3p1

			Point3D der = (float)(t * t) * (-3 * controlPoints[0] + 9 * controlPoints[1] - 9 * controlPoints[2] + 3 * controlPoints[3]);
			der += t * (6 * controlPoints[0] - 12 * controlPoints[1] + 6 * controlPoints[2]);
			der += -3 * controlPoints[0] + 3 * controlPoints[1];

			return der;
		}

		#endregion
	}
}
