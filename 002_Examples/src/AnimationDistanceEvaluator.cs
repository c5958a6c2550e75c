/*
 * Computes, for each point of an evaluated mesh, its distance to the tetrahedra of a 4D target
 * mesh, and attaches the values as a "distances" point attribute on a shallow copy of that mesh.
 * Execute first builds a uniform 4D grid over the target's bounding box, registering each
 * tetrahedron in the cells it may touch, and precomputes per-tetrahedron vectors and shared edge
 * ids. For each evaluated point, distanceTo starts at the point's cell and grows a block of cells
 * face by face while a nearer tetrahedron could still lie beyond it. checkCell evaluates each
 * tetrahedron through PointToTetrahedronDistanceEvaluator. The grid, tetrahedra, points,
 * precomputed data and the checks/step stamps are fields shared by these methods, so Execute must
 * set them before the per-point loop. Results are cached and published again until a parameter or
 * an input changes.
 */
using System;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using System.Collections.Generic;
using Jaldefen.Fennonia.Visualization;
using System.Linq;
using System.ComponentModel;


namespace Examples {
    [PortInfo("Evaluated mesh", "A mesh whose points will be evaluated against the target mesh")]
    [PortInfo("Target mesh", "A mesh against which will be performed the evaluation")]
    [PortInfo("Resulting mesh", "A shallow copy of the evaluated mesh with added point attribute distance")]
    [ModuleInfo("Pat Doe", "A specialized module used for comparing 4D tetrahedral meshes. It assigns a new point attribute to the evaluated mesh that contains distance to the target mesh.")]
	class AnimationDistanceEvaluator : Module {	
		/// <summary>
		/// The port names registered here are the same strings Execute passes to GetInput and
		/// SetOutput, so renaming one means renaming the other.
		/// </summary>
		public AnimationDistanceEvaluator() {            
			AddInPort("Evaluated mesh", typeof(UnstrGrid));
            AddInPort("Target mesh", typeof(UnstrGrid));
			AddOutPort("Resulting mesh", typeof(UnstrGrid));
		}

        /// <summary>
        /// Starts true so the first Execute always builds the grid, and every parameter setter sets
        /// it again. Execute clears it only at its very end, so a run that throws leaves it set and
        /// the next run recomputes.
        /// </summary>
        private bool paramsChanged = true;

        /// <summary>
        /// Cached output mesh; while parameters and inputs stay unchanged, Execute publishes it
        /// again instead of recomputing.
        /// </summary>
        private UnstrGrid result;
        private UnstrGrid target;

        /// <summary>
        /// Number of grid cells along X. Together with the other three divisions, the grid holds
        /// XDiv*YDiv*ZDiv*TDiv lists, which is 10,000 with the defaults.
        /// </summary>
        private int xDiv = 10;
        [Description("Subdivision grid resolution in the X direction")]
        public int XDiv {
            get { return xDiv; }
            set { xDiv = value; paramsChanged = true; }
        }
        private int yDiv = 10;
        [Description("Subdivision grid resolution in the Y direction")]
        public int YDiv {
            get { return yDiv; }
            set { yDiv = value; paramsChanged = true; }
        }
        private int zDiv = 10;
        [Description("Subdivision grid resolution in the Z direction")]
        public int ZDiv {
            get { return zDiv; }
            set { zDiv = value; paramsChanged = true; }
        }
        private int tDiv = 10;
        [Description("Subdivision grid resolution in the T direction")]
        public int TDiv {
            get { return tDiv; }
            set { tDiv = value; paramsChanged = true; }
        }
        /// <summary>
        /// Fourth coordinate given to Point3D inputs, which are lifted to 4D as (X, Y, Z, T); it is
        /// ignored when the evaluated mesh already has PointND points.
        /// </summary>
        private double t = 0.0;
        [Description("A T value taht will be used if the evaluated mesh is only 3D")]
        public double T {
            get { return t; }
            set { t = value; paramsChanged = true; }
        }

        /// <summary>
        /// One entry per target tetrahedron, at the same index as in the tetrahedra array;
        /// PrecomputeData fills it and checkCell reads it.
        /// </summary>
        private TetrahedronPrecomputedData[] precomputedData;

        /// <summary>
        /// Builds per-tetrahedron data once, so the per-point evaluation need not recompute it: the
        /// three edge vectors from V1, a vector n from crossProduct of those edges, n·n, and det4
        /// of the four vectors. It also gives each of the six edges an id shared by every
        /// tetrahedron using that edge, and returns the number of distinct edges through edgecount.
        /// </summary>
        private TetrahedronPrecomputedData[] PrecomputeData(UniformDataArray tetrahedra, UniformDataArray points, out int edgecount) {
            Dictionary<Line, int> edgedic = new Dictionary<Line, int>();
            TetrahedronPrecomputedData[] res = new TetrahedronPrecomputedData[tetrahedra.Count];
            int eidx;
            TetrahedronPrecomputedData tp;
            Line edge;
            for (int idxTetra = 0; idxTetra < tetrahedra.Count; idxTetra++) {
                var tetra = (Tetrahedron)tetrahedra[idxTetra];
                tp = new TetrahedronPrecomputedData();
                tp.v1 = (PointND)points[tetra.V2] - (PointND)points[tetra.V1];
                tp.v2 = (PointND)points[tetra.V3] - (PointND)points[tetra.V1];
                tp.v3 = (PointND)points[tetra.V4] - (PointND)points[tetra.V1];
                tp.n = PointND.crossProduct(tp.v1, tp.v2, tp.v3);
                tp.nDotN = tp.n.dotProduct(tp.n);
                tp.tetrahedronDet = PointToTetrahedronDistanceEvaluator.det4(tp.v1.Values, tp.v2.Values, tp.v3.Values, tp.n.Values);
                #region edge volumes
                // The key stores the larger vertex index first, so an edge gets the same key
                // whichever order a tetrahedron lists its ends. For example, vertices 5 and 2 give
                // Line(5, 2) both for V1=5, V2=2 and for V1=2, V2=5.
                if (tetra.V1 > tetra.V2) {
                    edge = new Line(tetra.V1, tetra.V2);
                } else {
                    edge = new Line(tetra.V2, tetra.V1);
                }
                if (edgedic.TryGetValue(edge, out eidx)) {
                    tp.e01 = eidx;
                } else {
                    // A new edge takes the current dictionary size as its id, so ids run 0, 1, 2,
                    // ... in first-seen order with no gaps.
                    tp.e01 = edgedic.Count;
                    edgedic.Add(edge, tp.e01);
                }
                if (tetra.V1 > tetra.V3) {
                    edge = new Line(tetra.V1, tetra.V3);
                } else {
                    edge = new Line(tetra.V3, tetra.V1);
                }
                if (edgedic.TryGetValue(edge, out eidx)) {
                    tp.e02 = eidx;
                } else {
                    tp.e02 = edgedic.Count;
                    edgedic.Add(edge, tp.e02);
                }
                if (tetra.V1 > tetra.V4) {
                    edge = new Line(tetra.V1, tetra.V4);
                } else {
                    edge = new Line(tetra.V4, tetra.V1);
                }
                if (edgedic.TryGetValue(edge, out eidx)) {
                    tp.e03 = eidx;
                } else {
                    tp.e03 = edgedic.Count;
                    edgedic.Add(edge, tp.e03);
                }
                if (tetra.V2 > tetra.V3) {
                    edge = new Line(tetra.V2, tetra.V3);
                } else {
                    edge = new Line(tetra.V3, tetra.V2);
                }
                if (edgedic.TryGetValue(edge, out eidx)) {
                    tp.e12 = eidx;
                } else {
                    tp.e12 = edgedic.Count;
                    edgedic.Add(edge, tp.e12);
                }
                if (tetra.V2 > tetra.V4) {
                    edge = new Line(tetra.V2, tetra.V4);
                } else {
                    edge = new Line(tetra.V4, tetra.V2);
                }
                if (edgedic.TryGetValue(edge, out eidx)) {
                    tp.e13 = eidx;
                } else {
                    tp.e13 = edgedic.Count;
                    edgedic.Add(edge, tp.e13);
                }
                if (tetra.V3 > tetra.V4) {
                    edge = new Line(tetra.V3, tetra.V4);
                } else {
                    edge = new Line(tetra.V4, tetra.V3);
                }
                if (edgedic.TryGetValue(edge, out eidx)) {
                    tp.e23 = eidx;
                } else {
                    tp.e23 = edgedic.Count;
                    edgedic.Add(edge, tp.e23);
                }
                #endregion
                res[idxTetra] = tp;
            }
            // Equals the highest edge id plus one; Execute passes it to initHash together with the
            // target point count.
            edgecount = edgedic.Count;
            return res;
        }

        /// <summary>
        /// Returns the axis-aligned box of the tetrahedron's four vertices over their first four
        /// coordinates. The infinite starting values make the first vertex set every min and every
        /// max.
        /// </summary>
        private void TetrahedronBoundingBox(Tetrahedron t, UniformDataArray points, out double[] mins, out double[] maxs) {
            mins = new double[] { double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity };
            maxs = new double[] { double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity };
            PointND p = (PointND)points[t.V1];
            if (p[0] < mins[0])
                mins[0] = p[0];
            if (p[1] < mins[1])
                mins[1] = p[1];
            if (p[2] < mins[2])
                mins[2] = p[2];
            if (p[3] < mins[3])
                mins[3] = p[3];
            if (p[0] > maxs[0])
                maxs[0] = p[0];
            if (p[1] > maxs[1])
                maxs[1] = p[1];
            if (p[2] > maxs[2])
                maxs[2] = p[2];
            if (p[3] > maxs[3])
                maxs[3] = p[3];
            p = (PointND)points[t.V2];
            if (p[0] < mins[0])
                mins[0] = p[0];
            if (p[1] < mins[1])
                mins[1] = p[1];
            if (p[2] < mins[2])
                mins[2] = p[2];
            if (p[3] < mins[3])
                mins[3] = p[3];
            if (p[0] > maxs[0])
                maxs[0] = p[0];
            if (p[1] > maxs[1])
                maxs[1] = p[1];
            if (p[2] > maxs[2])
                maxs[2] = p[2];
            if (p[3] > maxs[3])
                maxs[3] = p[3];
            p = (PointND)points[t.V3];
            if (p[0] < mins[0])
                mins[0] = p[0];
            if (p[1] < mins[1])
                mins[1] = p[1];
            if (p[2] < mins[2])
                mins[2] = p[2];
            if (p[3] < mins[3])
                mins[3] = p[3];
            if (p[0] > maxs[0])
                maxs[0] = p[0];
            if (p[1] > maxs[1])
                maxs[1] = p[1];
            if (p[2] > maxs[2])
                maxs[2] = p[2];
            if (p[3] > maxs[3])
                maxs[3] = p[3];
            p = (PointND)points[t.V4];
            if (p[0] < mins[0])
                mins[0] = p[0];
            if (p[1] < mins[1])
                mins[1] = p[1];
            if (p[2] < mins[2])
                mins[2] = p[2];
            if (p[3] < mins[3])
                mins[3] = p[3];
            if (p[0] > maxs[0])
                maxs[0] = p[0];
            if (p[1] > maxs[1])
                maxs[1] = p[1];
            if (p[2] > maxs[2])
                maxs[2] = p[2];
            if (p[3] > maxs[3])
                maxs[3] = p[3];
        }

        /// <summary>
        /// Allocates a d[0]×d[1]×d[2]×d[3] grid of lists of tetrahedron indices over the target's
        /// bounding box. It returns the grid origin through min and the cell sizes through steps,
        /// which distanceTo uses to map points to cells. Each tetrahedron goes into the cells
        /// covered by its bounding box; when that box spans more than two cells, only the cells its
        /// hyperplane crosses are kept. Vertex positions are read from the points field, so Execute
        /// must set that field before calling this.
        /// </summary>
        private List<int>[, , ,] CreateGrid(int[] d, UnstrGrid target, UniformDataArray tetrahedra, out PointND min, out double[] steps) {
            List<int>[, , ,] grid = new List<int>[d[0], d[1], d[2], d[3]];
            // Every cell gets its own empty list up front, so checkCell can iterate any cell,
            // including cells no tetrahedron touches.
            for (int i = 0; i < d[0]; i++)
                for (int j = 0; j < d[1]; j++)
                    for (int k = 0; k < d[2]; k++)
                        for (int l = 0; l < d[3]; l++)
                            grid[i, j, k, l] = new List<int>();

            PointND max4, min4, p;
            min4 = new PointND(4);
            max4 = new PointND(4);
            for (int j = 0; j < 4; j++) {
                min4[j] = double.MaxValue;
                max4[j] = double.MinValue;
            }
            for (int i = 0; i < target.Points.Count; i++) {
                p = (PointND)target.Points[i];
                for (int j = 0; j < 4; j++) {
                    if (p[j] < min4[j])
                        min4[j] = p[j];
                    if (p[j] > max4[j])
                        max4[j] = p[j];
                }
            }

            // compute steps
            BoundingBox b = target.BoundingBox;
            double[] ranges = new double[4];
            // Each extent is widened by 1% and the origin is moved back by 0.5% of the extent, so
            // the grid covers the box with a 0.5% margin on each side. For example, X from 0 to
            // 100 with 10 divisions gives range 101, origin -0.5 and a step of 10.1.
            ranges[0] = (b.MaxPoint[0] - b.MinPoint[0]) * 1.01;
            ranges[1] = (b.MaxPoint[1] - b.MinPoint[1]) * 1.01;
            ranges[2] = (b.MaxPoint[2] - b.MinPoint[2]) * 1.01;
            ranges[3] = (b.MaxPoint[3] - b.MinPoint[3]) * 1.01;
            min = ((PointND)b.MaxPoint - (PointND)b.MinPoint) * -0.005 + (PointND)b.MinPoint;
            steps = new double[4];
            steps[0] = ranges[0] / d[0];
            steps[1] = ranges[1] / d[1];
            steps[2] = ranges[2] / d[2];
            steps[3] = ranges[3] / d[3];
            int num = 0;
            for (int i = 0; i < tetrahedra.Count; i++) {
                var t = (Tetrahedron)tetrahedra[i];
                // compute bounding box
                double[] mins, maxs;
                TetrahedronBoundingBox(t, target.Points, out mins, out maxs);
                int[] cs = new int[4];
                int[] ce = new int[] { d[0], d[1], d[2], d[3] };
                // cp walks the cell boundaries along one axis. cs counts the boundaries below the
                // box minimum, then ce continues from cs and counts those below the box maximum.
                // With origin -0.5, step 10.1, mins 15 and maxs 35, cp starts at 9.6 and cs
                // becomes 1 (cp 19.7). ce then passes 19.7 and 29.8 and ends at 3, so cells 1 to 3
                // are covered.
                double cp = min[0] + steps[0];
                while (mins[0] > cp) {
                    cs[0]++;
                    cp += steps[0];
                }
                ce[0] = cs[0];
                while (maxs[0] > cp) {
                    ce[0]++;
                    cp += steps[0];
                }
                cp = min[1] + steps[1];
                while (mins[1] > cp) {
                    cs[1]++;
                    cp += steps[1];
                }
                ce[1] = cs[1];
                while (maxs[1] > cp) {
                    ce[1]++;
                    cp += steps[1];
                }
                cp = min[2] + steps[2];
                while (mins[2] > cp) {
                    cs[2]++;
                    cp += steps[2];
                }
                ce[2] = cs[2];
                while (maxs[2] > cp) {
                    ce[2]++;
                    cp += steps[2];
                }
                cp = min[3] + steps[3];
                while (mins[3] > cp) {
                    cs[3]++;
                    cp += steps[3];
                }
                ce[3] = cs[3];
                while (maxs[3] > cp) {
                    ce[3]++;
                    cp += steps[3];
                }

                // if the bounding box covers at most two cells, we can fill the list and continue with next item
                int cnt = ce[0] - cs[0] + 1;                
                // cnt becomes the number of cells in the box, the product of the per-axis cell
                // counts.
                for (int j = 1; j < 4; j++) {
                    cnt = cnt * (ce[j] - cs[j] + 1);
                }
                if (cnt <= 2) {
                    for (int j = cs[0]; j <= ce[0]; j++) {
                        for (int k = cs[1]; k <= ce[1]; k++) {
                            for (int l = cs[2]; l <= ce[2]; l++) {
                                for (int m = cs[3]; m <= ce[3]; m++) {
                                    grid[j, k, l, m].Add(i);
                                }
                            }
                        }
                    }
                    num += cnt;
                    continue;
                }
                // From here cnt counts the cells that the hyperplane test keeps.
                cnt = 0;
                // compute normal
                PointND v1, v2, v3, n;
                v1 = (PointND)points[t.V2] - (PointND)points[t.V1];
                v2 = (PointND)points[t.V3] - (PointND)points[t.V1];
                v3 = (PointND)points[t.V4] - (PointND)points[t.V1];
                // The sign of (x - V1)·n for this normal tells on which side of the tetrahedron's
                // hyperplane a grid vertex x lies.
                n = PointND.crossProduct(v1, v2, v3);
                // sgn of dist to(pt)
                bool[, , ,] dista = new bool[ce[0] - cs[0] + 2, ce[1] - cs[1] + 2, ce[2] - cs[2] + 2, ce[3] - cs[3] + 2];
                PointND mt, test;
                for (int j = cs[0]; j <= ce[0] + 1; j++) // +1 because we are computing one more plane also on the right side - because for every cell we need to know the values in all 4 corners
                    for (int k = cs[1]; k <= ce[1] + 1; k++)
                        for (int l = cs[2]; l <= ce[2] + 1; l++)
                            for (int m = cs[3]; m <= ce[3] + 1; m++) {
                                // Grid vertex (j, k, l, m) lies at min plus j, k, l and m steps
                                // along the four axes, which is the lower corner of cell (j, k, l,
                                // m).
                                mt = min + new PointND(new double[] { j * steps[0], k * steps[1], l * steps[2], m * steps[3] });
                                test = mt - (PointND)points[t.V1];
                                // True when the vertex lies strictly on the positive side. The
                                // product is cast to float first, so a vertex on the plane, or one
                                // whose product rounds to zero as a float, counts as not positive.
                                dista[j - cs[0], k - cs[1], l - cs[2], m - cs[3]] = (float)test.dotProduct(n) > 0.0f;
                            }
                // compute for every cell
                for (int j = 0; j <= ce[0] - cs[0]; j++)
                    for (int k = 0; k <= ce[1] - cs[1]; k++)
                        for (int l = 0; l <= ce[2] - cs[2]; l++)
                            for (int m = 0; m <= ce[3] - cs[3]; m++) {
                                // all is true when every one of the 16 corners is on the positive
                                // side. not, despite its name, is true when at least one corner
                                // is.
                                bool all = dista[j, k, l, m] && dista[j, k, l, m + 1] && dista[j, k, l + 1, m] && dista[j, k, l + 1, m + 1] && dista[j, k + 1, l, m] && dista[j, k + 1, l, m + 1] && dista[j, k + 1, l + 1, m] && dista[j, k + 1, l + 1, m + 1] &&
                                           dista[j + 1, k, l, m] && dista[j + 1, k, l, m + 1] && dista[j + 1, k, l + 1, m] && dista[j + 1, k, l + 1, m + 1] && dista[j + 1, k + 1, l, m] && dista[j + 1, k + 1, l, m + 1] && dista[j + 1, k + 1, l + 1, m] && dista[j + 1, k + 1, l + 1, m + 1];
                                bool not = dista[j, k, l, m] || dista[j, k, l, m + 1] || dista[j, k, l + 1, m] || dista[j, k, l + 1, m + 1] || dista[j, k + 1, l, m] || dista[j, k + 1, l, m + 1] || dista[j, k + 1, l + 1, m] || dista[j, k + 1, l + 1, m + 1] ||
                                           dista[j + 1, k, l, m] || dista[j + 1, k, l, m + 1] || dista[j + 1, k, l + 1, m] || dista[j + 1, k, l + 1, m + 1] || dista[j + 1, k + 1, l, m] || dista[j + 1, k + 1, l, m + 1] || dista[j + 1, k + 1, l + 1, m] || dista[j + 1, k + 1, l + 1, m + 1];
                                // The cell is kept only when its corners fall on both sides,
                                // meaning the hyperplane passes through it. Cells lying wholly on
                                // one side are skipped, even though they lie inside the bounding
                                // box.
                                if (!all && not) {
                                    grid[j + cs[0], k + cs[1], l + cs[2], m + cs[3]].Add(i);
                                    cnt++;
                                }
                            }
                num += cnt;
            }
            return grid;
        }

        /// <summary>
        /// Tests the given cell if it's closer to the point than the current distance
        /// </summary>
        private bool cellMakesSense(int[] coords, int[] pointcoords, PointND min, double[] steps, PointND point, double current) {
            // For each axis, dist is the gap from the point to the nearest face of the cell. It is
            // zero where the cell index equals the point's index, the cell's lower face minus the
            // point when the cell lies above, and the point minus the cell's upper face when the
            // cell lies below.
            double[] dist = new double[4];
            for (int i = 0; i < 4; i++) {
                if (coords[i] == pointcoords[i]) {
                    dist[i] = 0.0;
                    continue;
                } else if (coords[i] > pointcoords[i]) {
                    dist[i] = coords[i] * steps[i] + min[i] - point[i];
                } else {
                    dist[i] = point[i] - ((coords[i] + 1) * steps[i] + min[i]);
                }                
            }
            // Squared values are compared, so no square root is needed. With origin 0, step 10, a
            // point at x 12 (index 1) and a cell differing only on X with index 3, the gap is 30 -
            // 12 = 18. That cell is searched only if the current best distance exceeds 18.
            double d2 = dist[0] * dist[0] + dist[1] * dist[1] + dist[2] * dist[2] + dist[3] * dist[3];
            if (current * current > d2)
                return true;
            return false;
        }

        /// <summary>
        /// For each tetrahedron, the step value of the last evaluated point that tested it; Execute
        /// sizes it to the tetrahedron count.
        /// </summary>
        private int[] checks;
        /// <summary>
        /// Stamp for the current evaluated point. It is set to the point index plus one, so it
        /// never equals the zero that an untouched checks entry holds.
        /// </summary>
        private int step;
        /// <summary>
        /// The grid, tetrahedron array and point array are set by Execute. checkCell reads all
        /// three and CreateGrid reads points, so they must be assigned before either runs.
        /// </summary>
        private List<int>[, , ,] grid;
        private UniformDataArray tetrahedra;
        private UniformDataArray points;

        /// <summary>
        /// Returns the smallest distance from point to any tetrahedron registered in the cell, or
        /// positive infinity if the cell holds no tetrahedron not yet tested for this point. A
        /// tetrahedron can be registered in many cells, and the checks stamp makes each one
        /// evaluated at most once per point; distanceTo keeps only the minimum anyway. pi is passed
        /// unchanged to EvaluateDistance.
        /// </summary>
        private double checkCell(int[] coords, PointND point, int pi) {
            double res = double.PositiveInfinity;
            Tetrahedron t;
            double d;
            foreach (var i in grid[coords[0], coords[1], coords[2], coords[3]]) {
                if (checks[i] == step)
                    continue;
                t = (Tetrahedron)tetrahedra[i];
                // The distance comes from PointToTetrahedronDistanceEvaluator, which receives the
                // tetrahedron's precomputed data, its vertex indices and its four vertex
                // positions.
                d = PointToTetrahedronDistanceEvaluator.EvaluateDistance(point, precomputedData[i], pi, t.V1, t.V2, t.V3, t.V4, new PointND[] { (PointND)points[t.V1], (PointND)points[t.V2], (PointND)points[t.V3], (PointND)points[t.V4] });
                if (d < res)
                    res = d;
                checks[i] = step;
            }
            return res;            
        }

        private bool isTetrahedronObtuse(Tetrahedron t, FennoniaArray points) {
            PointND p1, p2, p3, p4,
                    v1, v2, v3, v12, v13, v23;
            p1 = (PointND)points[t.V1];
            p2 = (PointND)points[t.V2];
            p3 = (PointND)points[t.V3];
            p4 = (PointND)points[t.V4];
            v1 = p2 - p1;
            v2 = p3 - p1;
            v3 = p4 - p1;
            v12 = p3 - p2;
            v13 = p4 - p2;
            v23 = p4 - p3;

            if ((float)v1.dotProduct(v2) < 0.0f)
                return true;
            if ((float)v2.dotProduct(v3) < 0.0f)
                return true;
            if ((float)v3.dotProduct(v1) < 0.0f)
                return true;
            if ((float)v1.dotProduct(v12) > 0.0f)
                return true;
            if ((float)v1.dotProduct(v13) > 0.0f)
                return true;
            if ((float)v12.dotProduct(v13) < 0.0f)
                return true;
            if ((float)v2.dotProduct(v23) > 0.0f)
                return true;
            if ((float)v2.dotProduct(v12) < 0.0f)
                return true;
            if ((float)v12.dotProduct(v23) > 0.0f)
                return true;
            if ((float)v3.dotProduct(v13) < 0.0f)
                return true;
            if ((float)v13.dotProduct(v23) < 0.0f)
                return true;
            if ((float)v23.dotProduct(v3) < 0.0f)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the distance from point to the nearest target tetrahedron. The search starts in
        /// the point's cell, clamped into the grid, and keeps a block of searched cells whose
        /// bounds per axis are cellmins[axis, 0] and cellmins[axis, 1]. Each loop pass tries to add
        /// one layer of cells on each of the eight faces, and the search stops after a pass in
        /// which no face grew.
        /// </summary>
        private double distanceTo(PointND point, int[] divs, PointND min, double[] steps, int pi) {
            int[,] cellmins = new int[4, 2];
            int[] pcoords = new int[4];
            // pcoords keeps the point's unclamped cell index, which cellMakesSense needs to
            // measure gaps even when the point lies outside the grid. The block bounds start from
            // the same index and are clamped below. With origin -0.5 and step 10.1, x = -20 gives
            // index -2, which is clamped to 0.
            pcoords[0] = cellmins[0, 0] = cellmins[0, 1] = (int)(Math.Floor((point[0] - min[0]) / steps[0]));
            pcoords[1] = cellmins[1, 0] = cellmins[1, 1] = (int)(Math.Floor((point[1] - min[1]) / steps[1]));
            pcoords[2] = cellmins[2, 0] = cellmins[2, 1] = (int)(Math.Floor((point[2] - min[2]) / steps[2]));
            pcoords[3] = cellmins[3, 0] = cellmins[3, 1] = (int)(Math.Floor((point[3] - min[3]) / steps[3]));
            for (int i = 0; i < 4; i++) {
                if (cellmins[i, 0] < 0)
                    cellmins[i, 0] = 0;
                if (cellmins[i, 1] < 0)
                    cellmins[i, 1] = 0;
                if (cellmins[i, 0] >= divs[i])
                    cellmins[i, 0] = divs[i] - 1;
                if (cellmins[i, 1] >= divs[i])
                    cellmins[i, 1] = divs[i] - 1;
            }
            // first, check cell which contains the point, and find closest point of contained tetra to point
            double resd = double.PositiveInfinity;
            // The starting cell may be empty, leaving resd infinite. In that case every growth
            // test below passes, and the block expands until a tetrahedron is found or the whole
            // grid is covered.
            double d = checkCell(new int[] { cellmins[0, 0], cellmins[1, 0], cellmins[2, 0], cellmins[3, 0] }, point, pi);
            if (d < resd)
                resd = d;
            // then grow the searched block of cells in every direction while a closer tetrahedron may still lie there
            bool finished = true;
            int[] coords;
            // axis 0 max
            while (finished) {
                finished = false;
                int j = 0;
                int m = cellmins[j, 1] + 1;
                // A new layer m above the block is searched only if it exists and its lower face
                // is closer along this axis than the best distance so far. Once resd drops below
                // that gap, no cell in the layer can hold a nearer tetrahedron. Within the layer,
                // cellMakesSense also skips cells whose box lies farther than resd.
                if (m < divs[j] &&  resd > min[j] + m * steps[j] - point[j]) {
                    for (int k = cellmins[1, 0]; k <= cellmins[1, 1]; k++) {
                        for (int l = cellmins[2, 0]; l <= cellmins[2, 1]; l++) {
                            for (int p = cellmins[3, 0]; p <= cellmins[3, 1]; p++) {
                                coords = new int[] { m, k, l, p };
                                if (cellMakesSense(coords, pcoords, min, steps, point, resd)) {
                                    d = checkCell(coords, point, pi);
                                    if (d < resd)
                                        resd = d;
                                }
                            }
                        }
                    }
                    // The bound grows even if every cell in the layer was skipped, so the next
                    // pass tests the layer beyond it.
                    finished = true;
                    cellmins[j, 1] = m;
                }
                j = 1;
                int n = cellmins[j, 1] + 1;
                if (n < divs[j] && resd > min[j] + n * steps[j] - point[j]) {
                    for (int k = cellmins[0, 0]; k <= cellmins[0, 1]; k++) {
                        for (int l = cellmins[2, 0]; l <= cellmins[2, 1]; l++) {
                            for (int p = cellmins[3, 0]; p <= cellmins[3, 1]; p++) {
                                coords = new int[] { k, n, l, p };
                                if (cellMakesSense(coords, pcoords, min, steps, point, resd)) {
                                    d = checkCell(coords, point, pi);
                                    if (d < resd)
                                        resd = d;
                                }
                            }
                        }
                    }
                    finished = true;
                    cellmins[j, 1] = n;
                }
                j = 2;
                int o = cellmins[j, 1] + 1;
                if (o < divs[j] && resd > min[j] + o * steps[j] - point[j]) {
                    for (int k = cellmins[1, 0]; k <= cellmins[1, 1]; k++) {
                        for (int l = cellmins[0, 0]; l <= cellmins[0, 1]; l++) {
                            for (int p = cellmins[3, 0]; p <= cellmins[3, 1]; p++) {
                                // Here l runs over axis 0 and k over axis 1, so coords lists them
                                // as { l, k, o, p } to keep each index in its axis slot.
                                coords = new int[] { l, k, o, p };
                                if (cellMakesSense(coords, pcoords, min, steps, point, resd)) {
                                    d = checkCell(coords, point, pi);
                                    if (d < resd)
                                        resd = d;
                                }
                            }
                        }
                    }
                    finished = true;
                    cellmins[j, 1] = o;
                }
                j = 3;
                int q = cellmins[j, 1] + 1;
                if (q < divs[j] && resd > min[j] + q * steps[j] - point[j]) {
                    for (int k = cellmins[1, 0]; k <= cellmins[1, 1]; k++) {
                        for (int l = cellmins[2, 0]; l <= cellmins[2, 1]; l++) {
                            for (int p = cellmins[0, 0]; p <= cellmins[0, 1]; p++) {
                                coords = new int[] { p, k, l, q };
                                if (cellMakesSense(coords, pcoords, min, steps, point, resd)) {
                                    d = checkCell(coords, point, pi);
                                    if (d < resd)
                                        resd = d;
                                }
                            }
                        }
                    }
                    finished = true;
                    cellmins[j, 1] = q;
                }
                j = 0;
                int r = cellmins[j, 0] - 1;
                // When growing downward, the gap is measured from the point to the upper face of
                // layer r, which is the lower face of layer r + 1.
                if (r >= 0 && resd > point[j] - (min[j] + (r + 1) * steps[j])) {
                    for (int k = cellmins[1, 0]; k <= cellmins[1, 1]; k++) {
                        for (int l = cellmins[2, 0]; l <= cellmins[2, 1]; l++) {
                            for (int p = cellmins[3, 0]; p <= cellmins[3, 1]; p++) {
                                coords = new int[] { r, k, l, p };
                                if (cellMakesSense(coords, pcoords, min, steps, point, resd)) {
                                    d = checkCell(coords, point, pi);
                                    if (d < resd)
                                        resd = d;
                                }
                            }
                        }
                    }
                    finished = true;
                    cellmins[j, 0] = r;
                }
                j = 1;
                int s = cellmins[j, 0] - 1;
                if (s >= 0 && resd > point[j] - (min[j] + (s + 1) * steps[j])) {
                    for (int k = cellmins[0, 0]; k <= cellmins[0, 1]; k++) {
                        for (int l = cellmins[2, 0]; l <= cellmins[2, 1]; l++) {
                            for (int p = cellmins[3, 0]; p <= cellmins[3, 1]; p++) {
                                coords = new int[] { k, s, l, p };
                                if (cellMakesSense(coords, pcoords, min, steps, point, resd)) {
                                    d = checkCell(coords, point, pi);
                                    if (d < resd)
                                        resd = d;
                                }
                            }
                        }
                    }
                    finished = true;
                    cellmins[j, 0] = s;
                }
                j = 2;
                int u = cellmins[j, 0] - 1;
                if (u >= 0 && resd > point[j] - (min[j] + (u + 1) * steps[j])) {
                    for (int k = cellmins[1, 0]; k <= cellmins[1, 1]; k++) {
                        for (int l = cellmins[0, 0]; l <= cellmins[0, 1]; l++) {
                            for (int p = cellmins[3, 0]; p <= cellmins[3, 1]; p++) {
                                coords = new int[] { l, k, u, p };
                                if (cellMakesSense(coords, pcoords, min, steps, point, resd)) {
                                    d = checkCell(coords, point, pi);
                                    if (d < resd)
                                        resd = d;
                                }
                            }
                        }
                    }
                    finished = true;
                    cellmins[j, 0] = u;
                }
                j = 3;
                int v = cellmins[j, 0] - 1;
                if (v >= 0 && resd > point[j] - (min[j] + (v + 1) * steps[j])) {
                    for (int k = cellmins[1, 0]; k <= cellmins[1, 1]; k++) {
                        for (int l = cellmins[2, 0]; l <= cellmins[2, 1]; l++) {
                            for (int p = cellmins[0, 0]; p <= cellmins[0, 1]; p++) {
                                coords = new int[] { p, k, l, v };
                                if (cellMakesSense(coords, pcoords, min, steps, point, resd)) {
                                    d = checkCell(coords, point, pi);
                                    if (d < resd)
                                        resd = d;
                                }
                            }
                        }
                    }
                    finished = true;
                    cellmins[j, 0] = v;
                }
            }
            // Infinity remains when no searched cell gave a finite distance, as happens when the
            // target has no tetrahedra.
            if (double.IsInfinity(resd))
                throw new FennoniaException(this, "Distance evaluated as infinity - probably there are no tetrahedra to test against.");
            return resd;
        }

        /// <summary>
        /// Recomputes only when a parameter changed, the input data changed, or no cached result
        /// exists. A recomputation takes the first tetrahedron cell array of the target and builds
        /// the grid and the precomputed data. It then evaluates every point of the evaluated mesh
        /// in order and publishes the resulting mesh.
        /// </summary>
        public override void Execute() {
            if (paramsChanged || !IsAllDataSame() || result == null) {
                int[] divs = new int[] { xDiv, yDiv, zDiv, tDiv };

                UnstrGrid eval, targ;
                eval = (UnstrGrid)GetInput("Evaluated mesh");
                targ = (UnstrGrid)GetInput("Target mesh");
                // These fields are assigned before CreateGrid and the point loop, because both
                // read them instead of taking them as arguments.
                tetrahedra = targ.GetCells(typeof(Tetrahedron))[0];
                points = targ.Points;
                PointND minn;
                double[] evalsteps;
                grid = CreateGrid(divs, targ, tetrahedra, out minn, out evalsteps);
                int edgecount;
                // This must run before initHash below, which needs the edgecount it produces.
                precomputedData = PrecomputeData(tetrahedra, targ.Points, out edgecount);                

                // Only PointND points, used as they are, or Point3D points, lifted to 4D with T,
                // are accepted; any other point type throws.
                bool pointsAreND = eval.Points.ElemType == typeof(PointND);
                if (pointsAreND == false && eval.Points.ElemType != typeof(Point3D))
                    throw new FennoniaException(this, "evaluated mesh must consist either of 4D PointND or Point3D.");
                // Sized by the target's point count and edge count, and called once per
                // recomputation, before any EvaluateDistance call.
                PointToTetrahedronDistanceEvaluator.initHash(targ.Points.Count, edgecount);
                var res = new UniformDataArray(typeof(Scalar), eval.Points.Count);

                // A fresh zeroed array on every recomputation. Stamps left by an earlier run reuse
                // the same step values, and without this reset they could make checkCell skip
                // tetrahedra.
                this.checks = new int[tetrahedra.Count];

                for (int i = 0; i < res.Count; i++) {
                    PointND p;
                    if (pointsAreND) {
                        p = (PointND)eval.Points[i];
                    } else {
                        Point3D pp = (Point3D)eval.Points[i];
                        p = new PointND(new double[] { pp.X, pp.Y, pp.Z, t });
                    }
                    // step changes for every point, so tetrahedra tested for earlier points are
                    // tested again for this one.
                    step = i + 1;
                    double d = distanceTo(p, divs, minn, evalsteps, i);
                    res[i] = new Scalar(d);
                    // Reports progress at points 0, 1000, 2000, ... as the fraction done, for
                    // example 0.25 at point 1000 of 4000.
                    if (i % 1000 == 0)
                        ProgressInfo((float)i / res.Count);
                }
                // The scalar array, one value per point in point order, is attached as the
                // "distances" point attribute on a shallow copy of the evaluated mesh.
                result = eval.ShallowCopy();
                result.AddPointAttrs("distances", res);
                SetOutput("Resulting mesh", result);
            } else {
                // Nothing changed, so the cached mesh is published again without recomputing.
                SetOutput("Resulting mesh", result, true);
            }
            // Reached only when nothing above threw, so a failed run leaves the flag set.
            paramsChanged = false;
        }
	}
}
