/*
 * Computes the distance from a 4D point to a tetrahedron given by four vertices, and wraps it as a
 * module that reads a point and a four-point array and outputs a scalar. EvaluateDistance first
 * solves a 4x4 Cramer system (sarus4 over det4) to test whether the point projects orthogonally
 * inside the tetrahedron. If it does not, it takes the minimum squared distance over the edges,
 * the vertices and selected faces, and returns the square root. A second overload reuses
 * per-tetrahedron data from TetrahedronPrecomputedData and static caches keyed by point index;
 * initHash must allocate those caches first. EvaluateDistanceNO instead steps from the tetrahedron
 * to one face and then to one edge, chosen by the signs of the solved coefficients.
 */
namespace Examples
{
    using System;
    using Fennonia = Jaldefen.Fennonia;
    using Jaldefen.Fennonia.Core;
    using Jaldefen.Fennonia.Numerics;
    using Jaldefen.Fennonia.Visualization;

    /// <summary>
    /// Per-tetrahedron values for the cached EvaluateDistance overload, so the edge vectors, normal
    /// and determinant are built once and reused for many points. All fields must come from the
    /// same tetrahedron, in the same vertex order as the array passed alongside it.
    /// </summary>
    class TetrahedronPrecomputedData 
    {
        /// <summary>
        /// Edge vectors from vertex 0 to vertices 1, 2 and 3 (v1, v2, v3); they are the first three
        /// columns of the system solved in sarus4.
        /// </summary>
        public PointND v1;
        public PointND v2;
        public PointND v3;
        /// <summary>
        /// Normal from crossProduct of v1, v2, v3; it is the fourth column of that system, so its
        /// coefficient measures the offset out of the tetrahedron's hyperplane.
        /// </summary>
        public PointND n;
        /// <summary>
        /// Must equal det4 of the values of v1, v2, v3 and n, because the tpd overload of sarus4
        /// uses it instead of computing the determinant.
        /// </summary>
        public double tetrahedronDet;
        /// <summary>
        /// n dotted with itself; multiplying it by the squared fourth coefficient gives the squared
        /// distance to the hyperplane.
        /// </summary>
        public double nDotN;
        /// <summary>
        /// Indices into edgeHashKeys and edgeHashValues for the six edges, named by vertex pair.
        /// Tetrahedra sharing an edge can use one index, so that edge is tested once per point.
        /// Each index must be below the edgeCount given to initHash.
        /// </summary>
        public int e01;
        public int e02;
        public int e03;
        public int e12;
        public int e13;
        public int e23;    
    }

    [ModuleInfo("John Doe", "A specialized module used to evaluate distance from a point to a 4D tetrahedron.")]
    [PortInfo("Tetrahedron", "A 4-element FennoniaArray of PointND elements that represent the tetrahedron")]
    [PortInfo("Point", "A PointND to be evaluated")]
    [PortInfo("Distance", "A FennoniaScalar representing the evaluated distance value")]
    class PointToTetrahedronDistanceEvaluator : Module
    {
        /// <summary>
        /// Each entry holds the index pi of the last point whose distance to that vertex was taken,
        /// or -1 after initHash.
        /// </summary>
        private static int[] pointHashKeys;
        /// <summary>
        /// Same scheme per edge; edgeHashValues then records whether that point's perpendicular
        /// foot fell within the edge.
        /// </summary>
        private static int[] edgeHashKeys;
        private static bool[] edgeHashValues;

        /// <summary>
        /// Must run before the cached EvaluateDistance overload, with counts above every vertex and
        /// edge index it will receive. Filling the keys with -1 makes any nonnegative point index
        /// miss on its first lookup. Calling it again discards all cached entries.
        /// </summary>
        public static void initHash(int pointCount, int edgeCount)
        {
            pointHashKeys = new int[pointCount];
            edgeHashKeys = new int[edgeCount];
            edgeHashValues = new bool[edgeCount];
            for (int i = 0; i < pointCount; i++)
            {
                pointHashKeys[i] = -1;
            }
            for (int i = 0; i < edgeCount; i++)
            {
                edgeHashKeys[i] = -1;
            }
        }

        /// <summary>
        /// Port names here are the ones Execute reads and writes.
        /// </summary>
        public PointToTetrahedronDistanceEvaluator()
        {
            // Input and output ports
            AddInPort("Point", typeof(PointND));
            AddInPort("Tetrahedron", typeof(UniformDataArray));
            AddOutPort("Distance", typeof(Scalar));
        }

        /// <summary>
        /// Works in place on an augmented matrix with rows rows and rows+1 columns. The forward
        /// pass clears column r below each pivot: it scales row s by pivot/entry, then subtracts
        /// the pivot row. A similar pass then runs upward from the last row. A zero pivot produces
        /// infinity or NaN rather than an exception.
        /// </summary>
        static double[] gauss(double[,] matrix)
        {
            int rows = matrix.GetLength(0);
            for (int r = 0; r < rows - 1; r++)
            {
                for (int s = r + 1; s < rows; s++)
                {
                    if (matrix[s, r] != 0)
                    {
                        double delitel = matrix[r, r] / matrix[s, r];
                        for (int i = r + 1; i < rows + 1; i++)
                        {
                            matrix[s, i] *= delitel;
                            matrix[s, i] -= matrix[r, i];
                        }
                        // Written directly because the loop above starts at column r+1 and never
                        // touches column r.
                        matrix[s, r] = 0;
                    }
                }
            }
            for (int t = rows - 1; t > 0; t--)
            {
                for (int u = t - 1; u >= 0; u--)
                {
                    if (matrix[u, t] != 0)
                    {
                        double delitel = matrix[t, t] / matrix[u, t];
                        for (int i = (t - 1); i < rows + 1; i++)
                        {
                            matrix[u, i] *= delitel;
                            matrix[u, i] -= matrix[t, i];
                        }
                    }
                }
            }
            double[] result = new double[rows];
            // Each unknown is the right-hand column divided by the diagonal, which relies on each
            // row being reduced to its diagonal coefficient.
            for (int i = 0; i < rows; i++) result[i] = matrix[i, rows] / matrix[i, i];
            return result;
        }

        /// <summary>
        /// Determinant of the 4x4 matrix whose columns are c1..c4 (index 0 is the top row), by
        /// cofactor expansion along that row. Each cdXX is the Sarrus 3x3 minor of the other three
        /// arrays over indices 1-3, and the signs alternate +,-,+,-. Example: identity columns give
        /// cd11 = 1, and the other terms vanish, so det = 1.
        /// </summary>
        public static double det4(double[] c1, double[] c2, double[] c3, double[] c4)
        {
            double cd11 = c2[1] * c3[2] * c4[3] + c2[2] * c3[3] * c4[1] + c2[3] * c3[1] * c4[2] - c2[3] * c3[2] * c4[1] - c2[2] * c3[1] * c4[3] - c2[1] * c3[3] * c4[2];
            double cd12 = c1[1] * c3[2] * c4[3] + c1[2] * c3[3] * c4[1] + c1[3] * c3[1] * c4[2] - c1[3] * c3[2] * c4[1] - c1[2] * c3[1] * c4[3] - c1[1] * c3[3] * c4[2];
            double cd13 = c1[1] * c2[2] * c4[3] + c1[2] * c2[3] * c4[1] + c1[3] * c2[1] * c4[2] - c1[3] * c2[2] * c4[1] - c1[2] * c2[1] * c4[3] - c1[1] * c2[3] * c4[2];
            double cd14 = c1[1] * c2[2] * c3[3] + c1[2] * c2[3] * c3[1] + c1[3] * c2[1] * c3[2] - c1[3] * c2[2] * c3[1] - c1[2] * c2[1] * c3[3] - c1[1] * c2[3] * c3[2];
            double det = c1[0] * cd11 - c2[0] * cd12 + c3[0] * cd13 - c4[0] * cd14;
            return det;
        }

        /// <summary>
        /// Sarrus rule on indices 0-2 only; for 4D point values, only the first three components
        /// count.
        /// </summary>
        static double det3(double[] c1, double[] c2, double[] c3)
        {
            double det = c1[0] * c2[1] * c3[2] + c1[1] * c2[2] * c3[0] + c1[2] * c2[0] * c3[1] - c1[2] * c2[1] * c3[0] - c1[1] * c2[0] * c3[2] - c1[0] * c2[2] * c3[1];
            return det;
        }

        /// <summary>
        /// Cramer's rule for c1*x + c2*y + c3*z = r: each unknown is the determinant with its
        /// column replaced by r, divided by the system determinant. Returns null when that
        /// determinant is below 1e-7 in magnitude, which callers treat as a degenerate system.
        /// </summary>
        static double[] sarus3(double[] c1, double[] c2, double[] c3, double[] r)
        {
            double det = det3(c1, c2, c3);
            if (Math.Abs(det) < 1e-7) return null;
            double du = det3(r, c2, c3);
            double dv = det3(c1, r, c3);
            double dt = det3(c1, c2, r);
            double[] result = new double[3];
            result[0] = du / det;
            result[1] = dv / det;
            result[2] = dt / det;
            return result;
        }

        /// <summary>
        /// Cramer's rule for c1*a + c2*b + c3*c + c4*d = r, built the same way; returns null when
        /// |det| &lt; Scalar.Epsilon. The coefficients come back in column order.
        /// </summary>
        static double[] sarus4(double[] c1, double[] c2, double[] c3, double[] c4, double[] r)
        {
            double det = det4(c1, c2, c3, c4);
            if (Math.Abs(det) < Scalar.Epsilon) return null;
            double du = det4(r, c2, c3, c4);
            double dv = det4(c1, r, c3, c4);
            double dt = det4(c1, c2, r, c4);
            double ds = det4(c1, c2, c3, r);
            double[] result = new double[4];
            result[0] = du / det;
            result[1] = dv / det;
            result[2] = dt / det;
            result[3] = ds / det;
            return result;
        }

        /// <summary>
        /// Same solution, but it takes the system determinant from tpd.tetrahedronDet. It is only
        /// correct when c1..c4 are the arrays that determinant was computed from. This saves one of
        /// the five det4 calls.
        /// </summary>
        static double[] sarus4(double[] c1, double[] c2, double[] c3, double[] c4, double[] r, TetrahedronPrecomputedData tpd)
        {
            double det = tpd.tetrahedronDet;
            if (Math.Abs(det) < Scalar.Epsilon) return null;
            double du = det4(r, c2, c3, c4);
            double dv = det4(c1, r, c3, c4);
            double dt = det4(c1, c2, r, c4);
            double ds = det4(c1, c2, c3, r);
            double[] result = new double[4];
            result[0] = du / det;
            result[1] = dv / det;
            result[2] = dt / det;
            result[3] = ds / det;
            return result;
        }

        /// <summary>
        /// The out value is a squared distance; callers take its root. It solves pPrim = a*v1 +
        /// b*v2 + c*v3 + d*n, and the projection lies inside when a, b, c &gt;= 0 and a+b+c &lt;=
        /// 1. The squared distance is then n·n*d². Example: vertices at the origin and the first
        /// three unit axes, point (0.2,0.2,0.2,3), and n along the fourth axis. Then a = b = c =
        /// 0.2 (sum 0.6) and d*n = (0,0,0,3), so the result is 9.
        /// </summary>
        public static bool isProjectionOnTetrahedron(PointND point, out double distance, params PointND[] tetrahedron)
        {
            PointND v1 = tetrahedron[1] - tetrahedron[0];
            PointND v2 = tetrahedron[2] - tetrahedron[0];
            PointND v3 = tetrahedron[3] - tetrahedron[0];
            PointND n = PointND.crossProduct(v1, v2, v3);
            PointND pPrim = point - tetrahedron[0];
            double[] result = sarus4(v1.Values, v2.Values, v3.Values, n.Values, pPrim.Values);
            if (result == null)
            {
                distance = Double.PositiveInfinity;
                return false;
            }
            if (result[0] >= 0 && result[1] >= 0 && result[2] >= 0 && result[0] + result[1] + result[2] <= 1)
            {
                // A coefficient below Scalar.Epsilon counts as lying in the hyperplane and gives
                // exactly 0.
                if (Math.Abs(result[3]) < Scalar.Epsilon)
                {
                    distance = 0;
                    return true;
                }
                else
                {
                    distance = Math.Abs(n.dotProduct(n) * result[3] * result[3]);
                    return true;
                }
            }
            // Infinity here also serves as the starting minimum in EvaluateDistance, so any later
            // candidate replaces it.
            distance = Double.PositiveInfinity;
            return false;
        }

        /// <summary>
        /// Same test using v1..v3, n, nDotN and the determinant from tpd. Only tetrahedron[0] is
        /// read from the array, so tpd must describe those same vertices.
        /// </summary>
        static bool isProjectionOnTetrahedron(PointND point, out double distance, TetrahedronPrecomputedData tpd, params PointND[] tetrahedron)
        {
            PointND pPrim = point - tetrahedron[0];
            double[] result = sarus4(tpd.v1.Values, tpd.v2.Values, tpd.v3.Values, tpd.n.Values, pPrim.Values, tpd);
            if (result == null)
            {
                distance = Double.PositiveInfinity;
                return false;
            }
            if (result[0] >= 0 && result[1] >= 0 && result[2] >= 0 && result[0] + result[1] + result[2] <= 1)
            {
                if (Math.Abs(result[3]) < Scalar.Epsilon)
                {
                    distance = 0;
                    return true;
                }
                else
                {
                    distance = Math.Abs(tpd.nDotN * result[3] * result[3]);
                    return true;
                }
            }
            distance = Double.PositiveInfinity;
            return false;
        }




        /// <summary>
        /// Squared distance to a triangle, valid only when the foot lies inside it. n1 =
        /// crossProduct(v1, v2, pPrim) and n2 = crossProduct(v1, v2, n1). If crossProduct returns a
        /// vector orthogonal to its arguments, n2 lies in the span of v1, v2 and pPrim,
        /// perpendicular to the triangle, so c*n2 is the offset from its plane. The test is a, b
        /// &gt;= 0 and a+b &lt;= 1. If pPrim lies in the triangle's plane and n1 vanishes, the
        /// determinant is zero, and the method returns false with infinity.
        /// </summary>
        public static bool isProjectionOnFace(PointND point, out double distanceSq, params PointND[] triangle)
        {
            PointND v1 = triangle[1] - triangle[0];
            PointND v2 = triangle[2] - triangle[0];
            PointND pPrim = point - triangle[0];
            PointND n1 = PointND.crossProduct(v1, v2, pPrim);
            PointND n2 = PointND.crossProduct(v1, v2, n1);
            double[] result = sarus4(v1.Values, v2.Values, n2.Values, n1.Values, pPrim.Values);
            if (result == null)
            {
                distanceSq = Double.PositiveInfinity;
                return false;
            }
            if (result[0] >= 0 && result[1] >= 0 && result[0] + result[1] <= 1)
            {
                distanceSq = Math.Abs(n2.dotProduct(n2) * result[2] * result[2]);
                return true;
            }
            distanceSq = Double.PositiveInfinity;
            return false;
        }

        /// <summary>
        /// t is the foot's parameter along the edge, (v1·pPrim)/(v1·v1). Example: edge
        /// (0,0,0,0)-(2,0,0,0) and point (1,1,0,0) give a = 4, b = 2, t = 0.5, c = 2, and a squared
        /// distance of 2 - 4*0.25 = 1. A zero-length edge makes t NaN or infinite, both range
        /// checks fail, and the method returns false.
        /// </summary>
        public static bool isProjectionOnEdge(PointND point, out double distanceSq, params PointND[] edge)
        {
            PointND v1 = edge[1] - edge[0];
            PointND pPrim = point - edge[0];
            double a = v1.dotProduct(v1);
            double b = v1.dotProduct(pPrim);
            double t = b / a;
            if (t >= 0 && t <= 1)
            {
                double c = pPrim.dotProduct(pPrim);
                // Pythagoras: |pPrim|² minus the squared length of the projection t*v1, which is
                // a*t².
                distanceSq = c - a * t * t;
                return true;
            }
            distanceSq = Double.PositiveInfinity;
            return false;
        }

        /// <summary>
        /// Returns the distance itself, not the squared value. Interior projections return at once.
        /// Otherwise the minimum runs over all six edges with an inner foot, all four vertices, and
        /// those faces with at least two such edges.
        /// </summary>
        public static double EvaluateDistance(PointND point, params PointND[] tetrahedron)
        {
            double distanceSq = Double.PositiveInfinity;
            //Projection on tetrahedron?
            if (isProjectionOnTetrahedron(point, out distanceSq, tetrahedron)) return Math.Sqrt(distanceSq);
            double newDistanceSq;
            // Each counter counts how many of that face's three edges admitted a perpendicular
            // foot; every edge adds to the two faces that contain it.
            int projectionityInFace012 = 0;
            int projectionityInFace013 = 0;
            int projectionityInFace023 = 0;
            int projectionityInFace123 = 0;
            //Projection to edge01?
            if (isProjectionOnEdge(point, out newDistanceSq, tetrahedron[0], tetrahedron[1]))
            {

                if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
                projectionityInFace012 += 1;
                projectionityInFace013 += 1;
            }
            if (isProjectionOnEdge(point, out newDistanceSq, tetrahedron[0], tetrahedron[2]))
            {
                if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
                projectionityInFace023 += 1;
                projectionityInFace012 += 1;
            }
            if (isProjectionOnEdge(point, out newDistanceSq, tetrahedron[0], tetrahedron[3]))
            {
                if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
                projectionityInFace023 += 1;
                projectionityInFace013 += 1;
            }
            if (isProjectionOnEdge(point, out newDistanceSq, tetrahedron[1], tetrahedron[2]))
            {
                if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
                projectionityInFace012 += 1;
                projectionityInFace123 += 1;
            }
            if (isProjectionOnEdge(point, out newDistanceSq, tetrahedron[1], tetrahedron[3]))
            {
                if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
                projectionityInFace123 += 1;
                projectionityInFace013 += 1;
            }
            if (isProjectionOnEdge(point, out newDistanceSq, tetrahedron[2], tetrahedron[3]))
            {
                if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
                projectionityInFace123 += 1;
                projectionityInFace023 += 1;
            }

            // Vertex distances are always included, so for finite input the result is finite even
            // when no edge or face admits a projection.
            PointND p4 = point - tetrahedron[0]; newDistanceSq = p4.dotProduct(p4); if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
            p4 = point - tetrahedron[1]; newDistanceSq = p4.dotProduct(p4); if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
            p4 = point - tetrahedron[2]; newDistanceSq = p4.dotProduct(p4); if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
            p4 = point - tetrahedron[3]; newDistanceSq = p4.dotProduct(p4); if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;

            // A face is tested only when at least two of its edges passed; with fewer, it is
            // skipped entirely.
            if (projectionityInFace012 > 1)
            {
                if (isProjectionOnFace(point, out newDistanceSq, tetrahedron[0], tetrahedron[1], tetrahedron[2])) if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
            }
            if (projectionityInFace013 > 1)
            {
                if (isProjectionOnFace(point, out newDistanceSq, tetrahedron[0], tetrahedron[1], tetrahedron[3])) if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
            }
            if (projectionityInFace023 > 1)
            {
                if (isProjectionOnFace(point, out newDistanceSq, tetrahedron[0], tetrahedron[2], tetrahedron[3])) if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
            }
            if (projectionityInFace123 > 1)
            {
                if (isProjectionOnFace(point, out newDistanceSq, tetrahedron[1], tetrahedron[2], tetrahedron[3])) if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
            }
            // The squared minimum is turned into the distance in the same variable.
            distanceSq = Math.Sqrt(distanceSq);
            return distanceSq;
        }

        /// <summary>
        /// Cached variant. pi identifies the point, t0..t3 are vertex indices in tetrahedron order,
        /// and the tpd edge indices key the edge cache; initHash must run first. When a key already
        /// equals pi, the stored flag still feeds the face counters, but that edge's or vertex's
        /// distance is not added in this call. The result then covers only features not yet
        /// evaluated for pi, and is infinite if none remain.
        /// </summary>
        public static double EvaluateDistance(PointND point, TetrahedronPrecomputedData tpd, int pi, int t0, int t1, int t2, int t3, params PointND[] tetrahedron)
        {
            double distanceSq = Double.PositiveInfinity;
            //Projection on tetrahedron?
            if (isProjectionOnTetrahedron(point, out distanceSq, tpd, tetrahedron))
            {
                // This early return leaves both caches unchanged for this point.
                return Math.Sqrt(distanceSq);
            };
            double newDistanceSq;
            int projectionityInFace012 = 0;
            int projectionityInFace013 = 0;
            int projectionityInFace023 = 0;
            int projectionityInFace123 = 0;

            PointND p4;
            //Projection to edge01?
            if (edgeHashKeys[tpd.e01] == pi)
            {
                if (edgeHashValues[tpd.e01])
                {
                    projectionityInFace012 += 1;
                    projectionityInFace013 += 1;
                }
            }
            else
            {
                // The key is stored before the test, so both outcomes are remembered for this pi.
                edgeHashKeys[tpd.e01] = pi;
                if (isProjectionOnEdge(point, out newDistanceSq, tetrahedron[0], tetrahedron[1]))
                {
                    edgeHashValues[tpd.e01] = true;
                    projectionityInFace012 += 1;
                    projectionityInFace013 += 1;
                    if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
                }
                else
                {
                    edgeHashValues[tpd.e01] = false;
                }
            }

            if (edgeHashKeys[tpd.e02] == pi)
            {
                if (edgeHashValues[tpd.e02])
                {
                    projectionityInFace012 += 1;
                    projectionityInFace023 += 1;
                }
            }
            else
            {
                edgeHashKeys[tpd.e02] = pi;
                if (isProjectionOnEdge(point, out newDistanceSq, tetrahedron[0], tetrahedron[2]))
                {
                    edgeHashValues[tpd.e02] = true;
                    projectionityInFace012 += 1;
                    projectionityInFace023 += 1;
                    if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
                }
                else
                {
                    edgeHashValues[tpd.e02] = false;
                }
            }

            if (edgeHashKeys[tpd.e03] == pi)
            {
                if (edgeHashValues[tpd.e03])
                {
                    projectionityInFace013 += 1;
                    projectionityInFace023 += 1;
                }
            }
            else
            {
                edgeHashKeys[tpd.e03] = pi;
                if (isProjectionOnEdge(point, out newDistanceSq, tetrahedron[0], tetrahedron[3]))
                {
                    edgeHashValues[tpd.e03] = true;
                    projectionityInFace013 += 1;
                    projectionityInFace023 += 1;
                    if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
                }
                else
                {
                    edgeHashValues[tpd.e03] = false;
                }
            }

            if (edgeHashKeys[tpd.e12] == pi)
            {
                if (edgeHashValues[tpd.e12])
                {
                    projectionityInFace012 += 1;
                    projectionityInFace123 += 1;
                }
            }
            else
            {
                edgeHashKeys[tpd.e12] = pi;
                if (isProjectionOnEdge(point, out newDistanceSq, tetrahedron[1], tetrahedron[2]))
                {
                    edgeHashValues[tpd.e12] = true;
                    projectionityInFace012 += 1;
                    projectionityInFace123 += 1;
                    if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
                }
                else
                {
                    edgeHashValues[tpd.e12] = false;
                }
            }

            if (edgeHashKeys[tpd.e13] == pi)
            {
                if (edgeHashValues[tpd.e13])
                {
                    projectionityInFace013 += 1;
                    projectionityInFace123 += 1;
                }
            }
            else
            {
                edgeHashKeys[tpd.e13] = pi;
                if (isProjectionOnEdge(point, out newDistanceSq, tetrahedron[1], tetrahedron[3]))
                {
                    edgeHashValues[tpd.e13] = true;
                    projectionityInFace013 += 1;
                    projectionityInFace123 += 1;
                    if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
                }
                else
                {
                    edgeHashValues[tpd.e13] = false;
                }
            }

            if (edgeHashKeys[tpd.e23] == pi)
            {
                if (edgeHashValues[tpd.e23])
                {
                    projectionityInFace023 += 1;
                    projectionityInFace123 += 1;
                }
            }
            else
            {
                edgeHashKeys[tpd.e23] = pi;
                if (isProjectionOnEdge(point, out newDistanceSq, tetrahedron[2], tetrahedron[3]))
                {
                    edgeHashValues[tpd.e23] = true;
                    projectionityInFace023 += 1;
                    projectionityInFace123 += 1;
                    if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
                }
                else edgeHashValues[tpd.e23] = false;
            }

            // Each vertex distance is taken once per pi; the key is set so later tetrahedra
            // sharing the vertex skip it.
            if (pointHashKeys[t0] != pi)
            {
                p4 = point - tetrahedron[0]; newDistanceSq = p4.dotProduct(p4);
                pointHashKeys[t0] = pi;
                if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
            }
            if (pointHashKeys[t1] != pi) { p4 = point - tetrahedron[1]; newDistanceSq = p4.dotProduct(p4); pointHashKeys[t1] = pi; if (newDistanceSq < distanceSq) distanceSq = newDistanceSq; }
            if (pointHashKeys[t2] != pi) { p4 = point - tetrahedron[2]; newDistanceSq = p4.dotProduct(p4); pointHashKeys[t2] = pi; if (newDistanceSq < distanceSq) distanceSq = newDistanceSq; }
            if (pointHashKeys[t3] != pi) { p4 = point - tetrahedron[3]; newDistanceSq = p4.dotProduct(p4); pointHashKeys[t3] = pi; if (newDistanceSq < distanceSq) distanceSq = newDistanceSq; }


            // Face results are not cached and are recomputed on every call whose counters allow
            // them.
            if (projectionityInFace012 > 1)
            {
                if (isProjectionOnFace(point, out newDistanceSq, tetrahedron[0], tetrahedron[1], tetrahedron[2])) if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
            }
            if (projectionityInFace013 > 1)
            {
                if (isProjectionOnFace(point, out newDistanceSq, tetrahedron[0], tetrahedron[1], tetrahedron[3])) if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
            }
            if (projectionityInFace023 > 1)
            {
                if (isProjectionOnFace(point, out newDistanceSq, tetrahedron[0], tetrahedron[2], tetrahedron[3])) if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
            }
            if (projectionityInFace123 > 1)
            {
                if (isProjectionOnFace(point, out newDistanceSq, tetrahedron[1], tetrahedron[2], tetrahedron[3])) if (newDistanceSq < distanceSq) distanceSq = newDistanceSq;
            }

            distanceSq = Math.Sqrt(distanceSq);
            return distanceSq;
        }

        /// <summary>
        /// Finds x, y minimising |x*p1 + y*p2 - p3| by applying Cramer's rule to the 2x2 Gram
        /// normal equations. The third entry is 0, so a caller reading phi[2] sees no offset.
        /// Example: p1, p2 as the first two unit axes and p3 = (3,4,5,0) give delitel = 1, x = 3, y
        /// = 4. delitel is zero when p1 and p2 are parallel or zero, which makes the results
        /// infinite or NaN.
        /// </summary>
        static double[] leastSquares2(PointND p1, PointND p2, PointND p3)
        {
            double delitel = p1.dotProduct(p1) * p2.dotProduct(p2) - p1.dotProduct(p2) * p1.dotProduct(p2);
            double[] resul = { 
            (p1.dotProduct(p3) * p2.dotProduct(p2) - p1.dotProduct(p2) * p2.dotProduct(p3)) / delitel,
            (p1.dotProduct(p1) * p2.dotProduct(p3) - p1.dotProduct(p3) * p1.dotProduct(p2)) / delitel,
            0 };
            return resul;
        }

        /// <summary>
        /// Returns the distance itself, not its square. It tests the interior, then moves to the
        /// face opposite the first vertex with a negative coefficient, then to one edge of that
        /// face, clamping to a vertex at the end.
        /// </summary>
        public static double EvaluateDistanceNO(PointND point, params PointND[] tetrahedron)
        {
            double result;
            PointND e0 = tetrahedron[1] - tetrahedron[0];
            PointND e1 = tetrahedron[2] - tetrahedron[0];
            PointND e2 = tetrahedron[3] - tetrahedron[0];
            PointND n = PointND.crossProduct(e0, e1, e2);
            PointND p1 = point - tetrahedron[0];
            double[] phi = sarus4(e0.Values, e1.Values, e2.Values, n.Values, p1.Values);
            // A degenerate tetrahedron falls back to the full search.
            if (phi == null) return EvaluateDistance(point, tetrahedron);
            if (phi[0] >= 0 && phi[1] >= 0 && phi[2] >= 0 && phi[0] + phi[1] + phi[2] <= 1)
            {
                if (Math.Abs(phi[3]) < Scalar.Epsilon) return 0;
                // The unsquared counterpart of n·n*d², if Size is the Euclidean length.
                result = Math.Abs(n.Size() * phi[3]);
                return result;
            }
            PointND v0, v1, v2;
            // A negative phi[0], phi[1] or phi[2] selects the face opposite vertex 1, 2 or 3
            // respectively. Otherwise the sum exceeded 1, and the face opposite vertex 0 is used.
            // Only the first negative coefficient decides.
            if (phi[0] < 0) { v0 = tetrahedron[0]; v1 = tetrahedron[2]; v2 = tetrahedron[3]; }
            else if (phi[1] < 0) { v0 = tetrahedron[0]; v1 = tetrahedron[1]; v2 = tetrahedron[3]; }
            else if (phi[2] < 0) { v0 = tetrahedron[0]; v1 = tetrahedron[1]; v2 = tetrahedron[2]; }
            else { v0 = tetrahedron[1]; v1 = tetrahedron[2]; v2 = tetrahedron[3]; }

            e0 = v1 - v0;
            e1 = v2 - v0;
            e2 = point - v0;

            PointND normal = PointND.crossProduct(e0, e1, e2);
            // A near-zero normal means the point is treated as lying in the face's plane, so plain
            // least squares gives its in-plane coordinates.
            if (normal.dotProduct(normal) < Scalar.Epsilon) phi = leastSquares2(e0, e1, e2);
            else
            {
                n = PointND.crossProduct(e0, e1, normal);
                // sarus3 uses only the first three components. If that system is singular, the 4D
                // system with normal as the fourth column and p1 as the right-hand side is solved
                // instead.
                phi = sarus3(e0.Values, e1.Values, n.Values, e2.Values);
                if (phi == null) phi = sarus4(e0.Values, e1.Values, n.Values, normal.Values, p1.Values);
            }
            // In the least-squares branch phi[2] is 0, so an in-triangle point yields 0.
            if (phi[0] >= 0 && phi[1] >= 0 && phi[0] + phi[1] <= 1)
            {
                result = Math.Abs(n.Size() * phi[2]);
                return result;
            }
            // The edge chosen is the one opposite the vertex with a negative coefficient: v0-v2
            // for phi[0], v0-v1 for phi[1], and otherwise v1-v2.
            PointND z0, z1;
            if (phi[0] < 0)
            {
                z0 = v0;
                z1 = v2;
            }
            else if (phi[1] < 0)
            {
                z0 = v0;
                z1 = v1;
            }
            else
            {
                z0 = v1;
                z1 = v2;
            }
            e0 = z1 - z0;
            e1 = point - z0;
            double a = e0.dotProduct(e0);
            double b = e0.dotProduct(e1);
            double t = b / a;
            // A zero-length edge makes t NaN, which fails both tests and reaches the last branch;
            // that branch returns the distance to z1, which equals z0.
            if (t >= 0 && t <= 1)
            {
                double cc = e1.dotProduct(e1);
                result = Math.Sqrt(cc - a * t * t);
                return result;
            }
            else if (t < 0)
            {
                PointND vv = point - z0;
                result = vv.Size();
                return result;
            }
            else
            {
                result = (point - z1).Size();
                return result;
            }
        }

        /// <summary>
        /// The core functionality of the module.
        /// </summary>
        public override void Execute()
        {
            // If the input data has not changed, do nothing and set the 
            // previously computed output (to propagate it through the module).
            if (IsAllDataSame() && resultSet)
            {
                // Reuses the stored value so the unchanged output still propagates downstream.
                SetOutput("Distance", new Scalar(result));
            }
            else
            {
                // Obtain data from input ports
                UniformDataArray t = (UniformDataArray)GetInput("Tetrahedron");
                // Check type
                if (t.ElemType != typeof(PointND))
                    throw new FennoniaException(this, "Distance evlauator expects an UniformDataArray instance containing PointNDs.");
                // Exactly four points are required; the elements are cast to PointND and indexed
                // 0-3 below.
                if (t.Count != 4)
                    throw new FennoniaException(this, "Distance evlauator expects an UniformDataArray instance containing exactly four PointNDs.");

                PointND[] tetrahedron = new PointND[4];
                for (int i = 0; i < 4; i++)
                {
                    tetrahedron[i] = (PointND)t[i];
                    // Every vertex must be 4D, because det4 and sarus4 read indices 0-3.
                    if (tetrahedron[i].Length != 4)
                        throw new FennoniaException(this, "Distance evaluator expects a tetrahedron in 4D, i.e. defined by four-dimensional PointND instances.");
                }


                // Obtain data from input ports
                PointND p1 = (PointND)GetInput("Point");
                if (p1.Length != 4)
                    throw new FennoniaException(this, "Distance evaluator expects a 4D point, i.e. a four-dimensional instance of PointND.");
                // Uses the uncached overload, so no initHash call is needed here.
                result = EvaluateDistance(p1, tetrahedron);
                SetOutput("Distance", new Scalar(result));
                // From now on, unchanged inputs reuse result instead of recomputing.
                resultSet = true;
            }
        }

        /// <summary>
        /// Last computed distance, sent again by Execute while IsAllDataSame holds.
        /// </summary>
        double result;
        /// <summary>
        /// False until the first successful evaluation; an exception thrown before that leaves it
        /// unchanged.
        /// </summary>
        bool resultSet;
    }
}
