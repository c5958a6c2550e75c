/*
 * Slices a 4D tetrahedral mesh with the hyperplane p0*x + p1*y + p2*z + p3*w + p4 = 0 and emits
 * the cross-section as a 3D triangle mesh. Execute reads both inputs and marks every source point
 * by which side of the plane it lies on. For each tetrahedron it builds a 4-bit side mask and
 * picks zero, one or two triangles through addTriangle. getPointIndex computes each edge crossing
 * once, caches its index in the edges dictionary, and maps it to 3D with the matrix from
 * createProjectionMatrix minus the axis maxIndex. The fields hold state shared by these calls, are
 * rebuilt on every recompute, and an unchanged run reissues the previous output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Core;
using vec = Jaldefen.Fennonia.Numerics.VectorND;
using System.Windows.Forms;

namespace Examples
{
    /// <summary>
    /// This module produces 3D triangle meshes by slicing a 4D tetrahedral mesh by
    /// hyperplane (i.e. 3D space) defined by input vector.
    /// </summary>
    [ModuleInfo("Jan Novak", "This module produces 3D triangle meshes by slicing a 4D tetrahedral mesh by hyperplane (i.e. 3D space) defined by input vector.")]
    [PortInfo("Plane", "A vectorND instance that represents the slicing plane. The plane should be represented by 5 values that form the implicit equation of a 4D hyperplane.")]
    [PortInfo("TriangleMesh", "Resulting triangle mesh.")]
    [PortInfo("TetraMesh", "A tetrahedral mesh to be sliced")]
    public class TetraMeshSlicer : Module
    {
        /// <summary>
        /// Starts true so the first Execute always computes. The TriangleCellsName setter raises it
        /// again, and a completed computation clears it.
        /// </summary>
        bool paramsChanged = true;
        string triangleCellsName = "Triangles";
        /// <summary>
        /// Gets or sets the identifier of the output cells that will contain triangles.
        /// </summary>
        [Description("Gets or sets the identifier of the output cells that will contain triangles.")]
		public String TriangleCellsName
		{
            get
            {
                return triangleCellsName;
            }
            set
            {
                // Only the empty string is refused. Any other value is stored and forces a
                // recompute, because the name is applied to the output cells.
                if (value != "")
                {
                    triangleCellsName = value;
                    paramsChanged = true;
                }
                else
                {
                    throw new FennoniaException(this, "Triangle cells identifier cannot be an empty string.");
                }
            }
		}

        /// <summary>
        /// Kept between runs so the else branch of Execute can publish it again without
        /// recomputing.
        /// </summary>
        TriangleMesh output;


        public TetraMeshSlicer()
        {
            AddInPort("TetraMesh", typeof(UnstrGrid));
            AddInPort("Plane", typeof(Jaldefen.Fennonia.Numerics.VectorND));
            AddOutPort("TriangleMesh", typeof(TriangleMesh));
        }

        UniformDataArray sourcePoints;
        UniformDataArray tetrahedra;
        
        /// <summary>
        /// Maps a vertex pair (smaller index first) to the index of its crossing point in points.
        /// Neighbouring tetrahedra that share an edge therefore reuse one output vertex instead of
        /// duplicating it.
        /// </summary>
        Dictionary<Line, int> edges;

        List<Triangle> triangles;
        List<Point3D> points;

        /// <summary>
        /// Set by createProjectionMatrix, which must run before any getPointIndex call. Selects the
        /// projected coordinate that is dropped.
        /// </summary>
        int maxIndex;

        Transform4D projMatrix;

        PointND plane;

        bool[] evals;

    private class LineEqualityComparer : IEqualityComparer<Line>
    {
        public LineEqualityComparer()
        {
        }

        /// <summary>
        /// Static, so it is shared by every comparer instance. Execute sets it to the source point
        /// count before creating the dictionary.
        /// </summary>
        public static int pointCount = 1;

        public bool Equals(Line l1, Line l2)
        {
            // Equality needs the same order of V1 and V2. Keys therefore must be normalized, as
            // getPointIndex does.
            if ((l1.V1 == l2.V1) && (l1.V2 == l2.V2))
            {
                 return true; 
            }
            return false;
        }
        public int GetHashCode(Line l) 
        {
            // With pointCount = 10, edge (3, 7) hashes to 37. Distinct ordered pairs below
            // pointCount get distinct hashes.
            return l.V1 * pointCount + l.V2;
        }
    }



        private double evaluate(PointND point, vec plane)
        {
            // Values with the same sign as the plane equation's result fall on the same side.
            // Execute only tests whether this is greater than zero.
            double res = point.Values[0] * plane.Values[0] + point.Values[1] * plane.Values[1] + point.Values[2] * plane.Values[2] + point.Values[3] * plane.Values[3] + plane.Values[4];
            return res;
        }

        private int getPointIndex(int a, int b)
        {
            Line l;
            // Puts the smaller index first so edges (a, b) and (b, a) share one dictionary entry.
            if (a < b)
                l = new Line(a, b);
            else
                l = new Line(b, a);
            int res;
            
            if (edges.TryGetValue(l, out res))
                return res;

            PointND pA = (PointND)sourcePoints[a];
            PointND pB = (PointND)sourcePoints[b];
            PointND v = pB - (PointND)sourcePoints[a];

            // Solves f(pA + t*v) = 0 for the plane function f. The denominator equals f(pB) -
            // f(pA), since p4 cancels. Every edge passed from the case table joins a point with f
            // > 0 to one with f <= 0, so the two never match. Example: f(pA) = -2 and f(pB) = 2
            // give t = 2/4 = 0.5, the midpoint.
            double t = -(plane[0] * pA[0] + plane[1] * pA[1] + plane[2] * pA[2] + plane[3] * pA[3] + plane[4]) / (plane[0] * v[0] + plane[1] * v[1] + plane[2] * v[2] + plane[3] * v[3]);
            
            PointND p = pA + t * v;
            
            PointND pp = p * projMatrix;
            Point3D newP = new Point3D(0, 0, 0);
            int cntP = 0;
            // Copies the three kept coordinates in order. With maxIndex = 1, pp[0], pp[2] and
            // pp[3] become newP[0], newP[1] and newP[2].
            for (int ip = 0; ip < 4; ip++)
            {
                if (ip != maxIndex)
                {
                    newP[cntP] = pp[ip];
                    cntP++;
                }
            }
            points.Add(newP);
            // The new point's index is its position in points. Execute copies points in this same
            // order, so triangle indices stay valid.
            edges.Add(l, points.Count-1);

            return points.Count-1;
        }

        private void addTriangle(int e1a, int e1b, int e2a, int e2b, int e3a, int e3b)
        {
            // Each vertex is the crossing on one edge, given as an (a, b) pair. The argument order
            // fixes the winding of the triangle.
            int p1 = getPointIndex(e1a, e1b);
            int p2 = getPointIndex(e2a, e2b);
            int p3 = getPointIndex(e3a, e3b);
            triangles.Add(new Triangle(p1, p2, p3));
        }

        private Transform4D createProjectionMatrix(vec plane)
        {
            // Picks the coefficient of largest magnitude among the first four, and the first one wins
            // ties. The result also tells getPointIndex which axis to discard.
            maxIndex = 0;
            // Any absolute value exceeds double.MinValue, so index 0 is taken on the first pass.
            // Example: coefficients (0.2, -0.9, 0.3, 0.1) give maxIndex 1.
            double maxValue = double.MinValue;

            for (int i = 0; i < 4; i++)
            {
                if (Math.Abs(plane[i]) > maxValue)
                {
                    maxValue = Math.Abs(plane[i]);
                    maxIndex = i;
                }
            }

            Transform4D rot = new Transform4D();

            for (int i = 0; i < 4; i++)
            {
                if (i != maxIndex)
                {
                    Transform4D trr = new Transform4D();
                    // Builds one rotation in the plane of axes maxIndex and i for each other axis,
                    // using the arcsine of that coefficient. The coefficients are negated when the
                    // dominant one is negative.
                    trr.SetRotation(maxIndex, i, Math.Asin(plane[maxIndex] < 0 ? -plane[i] : plane[i]));  
                    rot *= trr;
                }
            }

            Transform4D trans = new Transform4D();

            // This is the squared length of the normal (p0..p3).
            double m = (plane[0]*plane[0] + plane[1]*plane[1] + plane[2]*plane[2] + plane[3]*plane[3]);

            // The shift adds n*p4/|n|^2 to a point. For a point on the plane, n·p = -p4, so the
            // shifted point satisfies n·x = 0, the parallel hyperplane through the origin.
            double tx = plane[0] * plane[4] / m;
            double ty = plane[1] * plane[4] / m;
            double tz = plane[2] * plane[4] / m;
            double tw = plane[3] * plane[4] / m;
           
            // getPointIndex multiplies the point as a row vector (p * matrix), which reads the
            // translation from row 4; SetTranslation would fill column 4, the divisor of that product.
            trans[4, 0] = tx; trans[4, 1] = ty; trans[4, 2] = tz; trans[4, 3] = tw;
            // With row vectors, p * (trans * rot) = (p * trans) * rot. The shift is therefore
            // applied before the rotations.
            rot = trans * rot;
            
            return rot;
        }

        /// <summary>
        /// Module main routine, called when new input data is received or evaluation is otherwise requested.
        /// </summary>
        public override void  Execute()
        {
 	        // A recompute happens when a parameter changed or IsAllDataSame() returns false.
 	        // Otherwise the cached output is published.
 	        if (paramsChanged || !IsAllDataSame()) 
            {
                UnstrGrid source = (UnstrGrid)GetInput("TetraMesh");
                // Only the first tetrahedron cell array of the grid is sliced.
                tetrahedra = source.GetCells(typeof(Tetrahedron))[0];
                sourcePoints = source.Points;
                plane = (PointND)(vec)GetInput("Plane");

                if (plane.Length != 5)
                {
                    throw new FennoniaException(this, "Plane for slicing must be specified by a five component vector.");
                }

                // The points, triangles and edges collections are replaced each run, so output
                // indices start from 0 again.
                points = new List<Point3D>();
                
                triangles = new List<Triangle>();

                // Must be set before the dictionary below is created and used, because GetHashCode
                // reads it. The capacity is only an initial size, for example 300 tetrahedra give
                // 200.
                LineEqualityComparer.pointCount = sourcePoints.Count;
                edges = new Dictionary<Line, int>(tetrahedra.Count * 2 / 3, new LineEqualityComparer());

                projMatrix = createProjectionMatrix((vec)plane);

                evals = new bool[sourcePoints.Count];

                // Strictly positive means one side. Points exactly on the plane count with the
                // negative side.
                for (int i = 0; i < evals.Length; i++)
                {
                    evals[i] = (evaluate((PointND)sourcePoints[i], (vec)plane) > 0);
                    // Reports the fraction done every 1000 points. The tetrahedron loop then
                    // reports its own fraction, again from 0.
                    if (i % 1000 == 0)
                        ProgressInfo((float)i / (float)evals.Length);
                }

                int cnt = 0;

                foreach (Tetrahedron tetra in tetrahedra)
                {
                    // Bit k is set when vertex k+1 lies on the positive side. Example: only V1 and
                    // V2 positive give 1 + 2 = 3.
                    int i = 0;
                    if (evals[tetra.V1])
                        i += 1;
                    if (evals[tetra.V2])
                        i += 2;
                    if (evals[tetra.V3])
                        i += 4;
                    if (evals[tetra.V4])
                        i += 8;

                    switch (i)
                    {
                        // All four vertices lie on one side, as does mask 15, so this tetrahedron
                        // adds no triangle.
                        case 0:
                            break;
                        // One vertex is separated from the other three (masks 1, 2, 4, 8 and their
                        // complements). The three edges leaving it yield one triangle.
                        // Complementary masks list the same edges with two vertices swapped.
                        case 1:
                            addTriangle(tetra.V1, tetra.V2, tetra.V1, tetra.V3, tetra.V1, tetra.V4);
                            break;
                        case 2:
                            addTriangle(tetra.V2, tetra.V1, tetra.V2, tetra.V4, tetra.V2, tetra.V3);
                            break;
                        // Two vertices on each side give four crossing edges, whose points form a
                        // quad. It is split into two triangles that share a diagonal, here the
                        // crossings on V1-V4 and V2-V3.
                        case 3:
                            addTriangle(tetra.V1, tetra.V3, tetra.V1, tetra.V4, tetra.V2, tetra.V3);
                            addTriangle(tetra.V2, tetra.V3, tetra.V1, tetra.V4, tetra.V2, tetra.V4);
                            break;
                        case 4:
                            addTriangle(tetra.V3, tetra.V1, tetra.V3, tetra.V2, tetra.V3, tetra.V4);
                            break;
                        case 5:
                            addTriangle(tetra.V1, tetra.V4, tetra.V1, tetra.V2, tetra.V2, tetra.V3);
                            addTriangle(tetra.V1, tetra.V4, tetra.V2, tetra.V3, tetra.V3, tetra.V4);
                            break;
                        case 6:
                            addTriangle(tetra.V1, tetra.V3, tetra.V1, tetra.V2, tetra.V3, tetra.V4);
                            addTriangle(tetra.V2, tetra.V1, tetra.V2, tetra.V4, tetra.V3, tetra.V4);
                            break;
                        case 7:
                            addTriangle(tetra.V4, tetra.V1, tetra.V4, tetra.V2, tetra.V4, tetra.V3);
                            break;
                        case 8:
                            addTriangle(tetra.V4, tetra.V1, tetra.V4, tetra.V3, tetra.V4, tetra.V2);
                            break;
                        case 9:
                            addTriangle(tetra.V1, tetra.V2, tetra.V1, tetra.V3, tetra.V3, tetra.V4);
                            addTriangle(tetra.V2, tetra.V4, tetra.V2, tetra.V1, tetra.V3, tetra.V4);
                            break;
                        case 10:
                            addTriangle(tetra.V1, tetra.V2, tetra.V1, tetra.V4, tetra.V2, tetra.V3);
                            addTriangle(tetra.V2, tetra.V3, tetra.V1, tetra.V4, tetra.V3, tetra.V4);
                            break;
                        case 11:
                            addTriangle(tetra.V3, tetra.V2, tetra.V3, tetra.V1, tetra.V3, tetra.V4);
                            break;
                        case 12:
                            addTriangle(tetra.V1, tetra.V4, tetra.V1, tetra.V3, tetra.V2, tetra.V3);
                            addTriangle(tetra.V1, tetra.V4, tetra.V2, tetra.V3, tetra.V2, tetra.V4);
                            break;
                        case 13:
                            addTriangle(tetra.V2, tetra.V4, tetra.V2, tetra.V1, tetra.V2, tetra.V3);
                            break;
                        case 14:
                            addTriangle(tetra.V1, tetra.V3, tetra.V1, tetra.V2, tetra.V1, tetra.V4);
                            break;
                        case 15:
                            break;
                    }
                    cnt++;
                    if (cnt % 1000 == 0)
                        ProgressInfo((float)cnt / (float)tetrahedra.Count);
                }

                // The lists are copied index by index, so positions in gPoints match the indices
                // stored in the triangles.
                UniformDataArray gTriangles = new UniformDataArray(typeof(Triangle), triangles.Count);
                int k = 0;
                foreach (Triangle tri in triangles)
                {
                    gTriangles[k] = tri;
                    k++;
                }

                UniformDataArray gPoints = new UniformDataArray(typeof(Point3D), points.Count);
                k = 0;
                foreach (Point3D p in points)
                {
                    gPoints[k] = p;
                    k++;
                }

                // Set the output parameter
                output = new TriangleMesh();
                // The triangle cells are stored under the current TriangleCellsName, so renaming
                // takes effect on the next recompute.
                output.Points = gPoints;
                output.AddCells(triangleCellsName, gTriangles);
                SetOutput("TriangleMesh", output, false);
                // Cleared only after the output is set. If an exception occurs earlier, the flag
                // stays raised and the next call recomputes.
                paramsChanged = false;
            }
            else
            {
                // just make the previously computed results available again
                SetOutput("TriangleMesh", output, true);
            }
        }
    }
}
