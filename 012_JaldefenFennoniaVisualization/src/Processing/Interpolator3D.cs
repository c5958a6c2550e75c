/*
 * Samples a uniform 3D grid of values at arbitrary 3D points, by trilinear or tricubic blending.
 * The constructor decides once which sampling routine and which pair of blend delegates to use,
 * based on the interpolation mode and the grid's element type. Compute walks an array of points
 * and fills a result array through InterpolateAtPoint, which calls the chosen routine. Each
 * routine clamps the point into the min–max box, lets GetCell turn it into a cell index plus a
 * fractional position inside that cell, then blends neighbouring grid values along X, then Z, then
 * Y. IsOut is a separate inclusive bounds test that the sampling routines do not call.
 */
using System;
using System.Linq;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing {
    /// <summary>
    /// 3-dimensional data interpolator (interpolates in 3-dimensional space from an uniform grid of values). 
    /// </summary>
    internal class Interpolator3D : Interpolator {
        /// <summary>
        /// Grid of input values. 
        /// </summary>
        FennoniaArray values;

        /// <summary>
        /// Minimum extent point.
        /// </summary>
        Point3D min;

        /// <summary>
        /// Maximum extent point.
        /// </summary>        
        Point3D max;

        /// <summary>
        /// Grid cell size. 
        /// </summary>
        Point3D cellSize;

        /// <summary>
        /// Grid dimensions. 
        /// </summary>
        int[] dims;

        /// <summary>
        /// Element type of the grid, read from values in the constructor; it selects the blend
        /// delegates and, in Compute, the element type of the result array.
        /// </summary>
        Type type;
        /// <summary>
        /// Only matters for Vector2D grids, where it switches to the blend functions producing 3D
        /// vectors and makes Compute allocate a Vector3D result array.
        /// </summary>
        bool force3DOutput;

        EInterpolation interpolation;

        /// <summary>
        /// Assigned in the constructor from the element type; the linear routine passes it two
        /// values and a fraction, the cubic routine four values and a fraction.
        /// </summary>
        Lerp lerpFunction;
        Cubic cubicFunction;

        /// <summary>
        /// Set to the linear routine for EInterpolation.Linear and to the cubic routine for every
        /// other mode value.
        /// </summary>
        InterpolateAt interpolateFunction;

        public Interpolator3D(FennoniaArray values, Point3D min, Point3D max, Point3D cellSize, bool force3DOutput, EInterpolation interpolation) {
            this.values = values;
            this.min = min;
            this.max = max;
            this.cellSize = cellSize;
            this.force3DOutput = force3DOutput;
            this.interpolation = interpolation;

            // dims supplies the grid length on each of three axes; GetCell and the cubic routine
            // index dims[0], dims[1] and dims[2].
            type = values.ElemType;
            dims = values.Lengths;

            // Any mode other than Linear, not only a cubic one, falls through to the cubic
            // routine.
            if (interpolation == EInterpolation.Linear) {
                interpolateFunction = InterpolateLinearAt;
            }
            else {
                interpolateFunction = InterpolateCubicAt;
            }

            if (type == typeof(Scalar)) {
                lerpFunction = LerpScalar;
                cubicFunction = CubicScalar;
            }
            else if (type == typeof(Integer)) {
                lerpFunction = LerpInteger;
                cubicFunction = CubicInteger;
            }
            else if (type == typeof(Point2D)) {
                lerpFunction = LerpPoint2D;
                cubicFunction = CubicPoint2D;
            }
            else if (type == typeof(Point3D)) {
                lerpFunction = LerpPoint3D;
                cubicFunction = CubicPoint3D;
            }
            else if (type == typeof(Vector2D)) {
                // With force3DOutput set, 2D vectors are blended by the functions that produce 3D
                // vectors. Compute's result array then uses the 3D vector type.
                if (force3DOutput) {
                    cubicFunction = CubicVector2DTo3D;
                    lerpFunction = LerpVector2DTo3D;
                }
                else {
                    cubicFunction = CubicVector2D;
                    lerpFunction = LerpVector2D;
                }
            }
            else if (type == typeof(Vector3D)) {
                lerpFunction = LerpVector3D;
                cubicFunction = CubicVector3D;
            }
            else {
                // Grids of any other element type are rejected here, so after construction both
                // blend delegates are always set.
                throw new Core.FennoniaException(this, "Unknown data type for interpolation (" + type + ").");
            }            
        }

        /// <summary>
        /// Interpolates in every point of the input array and returns the results. 
        /// </summary>
        /// <param name="points">Points to interpolate at. The array has to have 3D points (Point3D type). </param>
        /// <returns>Returns the array with interpolated results. </returns>
        public override UniformDataArray Compute(UniformDataArray points) {
            int count = points.Count;

            // A Vector2D grid with force3DOutput yields Vector3D results; every other case keeps
            // the grid's own type. A count of zero gives an empty array and skips the loop.
            UniformDataArray results = new UniformDataArray(force3DOutput && type == typeof(Vector2D) ? typeof(Vector3D) : type, count);

            for(int i = 0; i < count; i++) {
                // The cast requires every element of points to be a Point3D.
                results[i] = InterpolateAtPoint((Point3D)points[i]);
            }

            return results;
        }

        /// <summary>
        /// Computes the cell coordinates of given point.
        /// </summary>
        /// <param name="point">Point to compute the the coordinates for. The point has to be relative to the minimum point.</param>
        /// <param name="cell">Returns the cell coordinates.</param>
        /// <param name="ndp">Returns the normalized point.</param>
        private void GetCell(Point3D point, ref int[] cell, ref Point3D ndp) {            
            // Subtracting min here makes the point relative to the grid origin, so callers pass
            // the clamped point in the same coordinates as min and max.
            point -= min;

            // Floor of the relative coordinate over the spacing gives the cell; the remainder over
            // the spacing is the fraction. Example: min.X 0, cellSize.X 0.5, point.X 1.3 gives
            // cell[0] 2 and ndp.X (1.3 - 1.0) / 0.5 = 0.6.
            cell[0] = (int)Math.Floor(point.X / cellSize.X);
            cell[1] = (int)Math.Floor(point.Y / cellSize.Y);
            cell[2] = (int)Math.Floor(point.Z / cellSize.Z);

            ndp.X = (point.X - (cell[0] * cellSize.X)) / cellSize.X;
            ndp.Y = (point.Y - (cell[1] * cellSize.Y)) / cellSize.Y;
            ndp.Z = (point.Z - (cell[2] * cellSize.Z)) / cellSize.Z;

            // A point lying exactly on the last grid line falls in cell dims-1, which has no +1
            // neighbour; it is moved back into the last real cell at fraction 1. Example: dims[0]
            // 5, min.X 0, cellSize.X 0.5, point.X 2.0 gives cell 4, moved to cell 3 with ndp.X 1.
            if (cell[0] == dims[0] - 1) {
                cell[0] = dims[0] - 2;
                ndp.X = 1;
            }
            if (cell[1] == dims[1] - 1) {
                cell[1] = dims[1] - 2;
                ndp.Y = 1;
            }
            if (cell[2] == dims[2] - 1) {
                cell[2] = dims[2] - 2;
                ndp.Z = 1;
            }
        }

        /// <summary>
        /// Bounds are inclusive, so a point exactly on min or max is inside.
        /// </summary>
        public override bool IsOut(Point3D point) {            
            if (point.X < min.X || point.Y < min.Y || point.Z < min.Z || point.X > max.X || point.Y > max.Y || point.Z > max.Z) {
                return true;
            }
            return false;
        }

        private IDataObject InterpolateLinearAt(Point3D point) {
            // Clamp the point to the extents:
            point.X = Math.Min(point.X, max.X);
            // Clamping means points outside the box take the value at the nearest face, edge or
            // corner instead of extrapolating.
            point.X = Math.Max(point.X, min.X);
            point.Y = Math.Min(point.Y, max.Y);
            point.Y = Math.Max(point.Y, min.Y);
            point.Z = Math.Min(point.Z, max.Z);
            point.Z = Math.Max(point.Z, min.Z);

            int[] cell = new int[3];
            Point3D ndp = new Point3D();
            
            GetCell(point, ref cell, ref ndp);
            
            IDataObject c00, c01, c10, c11, c0, c1;
            // Four X-blends along the cell edges, then two Z-blends, give one value per Y plane of
            // the cell; both planes share ndp.X and ndp.Z.
            c00 = lerpFunction(values[cell[0], cell[1], cell[2]], values[cell[0] + 1, cell[1], cell[2]], ndp.X);            // c00 = c000 * (1-xd) + c100 * xd
            c01 = lerpFunction(values[cell[0], cell[1], cell[2] + 1], values[cell[0] + 1, cell[1], cell[2] + 1], ndp.X);    // c01 = c001 * (1-xd) + c101 * xd
            c0 = lerpFunction(c00, c01, ndp.Z);                                                                             // c0 = c00 * (1-zd) + c01 * zd
            c10 = lerpFunction(values[cell[0], cell[1] + 1, cell[2]], values[cell[0] + 1, cell[1] + 1, cell[2]], ndp.X);
            c11 = lerpFunction(values[cell[0], cell[1] + 1, cell[2] + 1], values[cell[0] + 1, cell[1] + 1, cell[2] + 1], ndp.X);
            c1 = lerpFunction(c10, c11, ndp.Z);
            
            // The final blend along Y joins the lower plane (c0, at cell[1]) and the upper plane
            // (c1, at cell[1] + 1).
            return lerpFunction(c0, c1, ndp.Y);
        }

        /// <summary>
        /// Uses a 4×4×4 neighbourhood: indices cell-1, cell, cell+1 and cell+2 on each axis. The
        /// outer indices are clamped into the grid, so at an edge the outermost sample repeats the
        /// edge value.
        /// </summary>
        private IDataObject InterpolateCubicAt(Point3D point) {
            // Clamp the point to the extents:
            point.X = Math.Min(point.X, max.X);
            point.X = Math.Max(point.X, min.X);
            point.Y = Math.Min(point.Y, max.Y);
            point.Y = Math.Max(point.Y, min.Y);
            point.Z = Math.Min(point.Z, max.Z);
            point.Z = Math.Max(point.Z, min.Z);

            int[] cell = new int[3];
            Point3D ndp = new Point3D();

            GetCell(point, ref cell, ref ndp);
            
            // Example: dims[0] 5 and cell[0] 3 give Math.Min(5, 4) = 4, so the last column stands
            // in for the missing cell+2.
            int[] topRightDeep = new int[3];
            topRightDeep[0] = Math.Min(cell[0] + 2, dims[0] - 1);
            topRightDeep[1] = Math.Min(cell[1] + 2, dims[1] - 1);
            topRightDeep[2] = Math.Min(cell[2] + 2, dims[2] - 1);

            // Example: cell[0] 0 gives Math.Max(-1, 0) = 0, so the first column is used twice.
            int[] bottomLeftShallow = new int[3];
            bottomLeftShallow[0] = Math.Max(cell[0] - 1, 0);
            bottomLeftShallow[1] = Math.Max(cell[1] - 1, 0);
            bottomLeftShallow[2] = Math.Max(cell[2] - 1, 0);

            IDataObject c1, c2, c3, c4, c5, c6, c7, d3, d8;

            // For each of the four Y layers, four X-blends are made over the Z rows shallow, cell,
            // cell+1 and deep, then joined along Z. c1 to c4 are reused per layer, so 64 grid
            // reads and 21 cubic calls are made per point.
            c1 = cubicFunction(values[bottomLeftShallow[0], bottomLeftShallow[1], bottomLeftShallow[2]],
                               values[cell[0], bottomLeftShallow[1], bottomLeftShallow[2]],
                               values[cell[0] + 1, bottomLeftShallow[1], bottomLeftShallow[2]],
                               values[topRightDeep[0], bottomLeftShallow[1], bottomLeftShallow[2]],
                               ndp.X);
            c2 = cubicFunction(values[bottomLeftShallow[0], bottomLeftShallow[1], cell[2]],
                               values[cell[0], bottomLeftShallow[1], cell[2]],
                               values[cell[0] + 1, bottomLeftShallow[1], cell[2]],
                               values[topRightDeep[0], bottomLeftShallow[1], cell[2]],
                               ndp.X);
            c3 = cubicFunction(values[bottomLeftShallow[0], bottomLeftShallow[1], cell[2] + 1],
                               values[cell[0], bottomLeftShallow[1], cell[2] + 1],
                               values[cell[0] + 1, bottomLeftShallow[1], cell[2] + 1],
                               values[topRightDeep[0], bottomLeftShallow[1], cell[2] + 1],
                               ndp.X);
            c4 = cubicFunction(values[bottomLeftShallow[0], bottomLeftShallow[1], topRightDeep[2]],
                               values[cell[0], bottomLeftShallow[1], topRightDeep[2]],
                               values[cell[0] + 1, bottomLeftShallow[1], topRightDeep[2]],
                               values[topRightDeep[0], bottomLeftShallow[1], topRightDeep[2]],
                               ndp.X);
            // d3 is the layer at bottomLeftShallow[1].
            d3 = cubicFunction(c1, c2, c3, c4, ndp.Z);

            c1 = cubicFunction(values[bottomLeftShallow[0], cell[1], bottomLeftShallow[2]],
                               values[cell[0], cell[1], bottomLeftShallow[2]],
                               values[cell[0] + 1, cell[1], bottomLeftShallow[2]],
                               values[topRightDeep[0], cell[1], bottomLeftShallow[2]],
                               ndp.X);
            c2 = cubicFunction(values[bottomLeftShallow[0], cell[1], cell[2]],
                               values[cell[0], cell[1], cell[2]],
                               values[cell[0] + 1, cell[1], cell[2]],
                               values[topRightDeep[0], cell[1], cell[2]],
                               ndp.X);
            c3 = cubicFunction(values[bottomLeftShallow[0], cell[1], cell[2] + 1],
                               values[cell[0], cell[1], cell[2] + 1],
                               values[cell[0] + 1, cell[1], cell[2] + 1],
                               values[topRightDeep[0], cell[1], cell[2] + 1],
                               ndp.X);
            c4 = cubicFunction(values[bottomLeftShallow[0], cell[1], topRightDeep[2]],
                               values[cell[0], cell[1], topRightDeep[2]],
                               values[cell[0] + 1, cell[1], topRightDeep[2]],
                               values[topRightDeep[0], cell[1], topRightDeep[2]],
                               ndp.X);
            // c5 is the layer at cell[1].
            c5 = cubicFunction(c1, c2, c3, c4, ndp.Z);
            
            c1 = cubicFunction(values[bottomLeftShallow[0], cell[1] + 1, bottomLeftShallow[2]],
                               values[cell[0], cell[1] + 1, bottomLeftShallow[2]],
                               values[cell[0] + 1, cell[1] + 1, bottomLeftShallow[2]],
                               values[topRightDeep[0], cell[1] + 1, bottomLeftShallow[2]],
                               ndp.X);
            c2 = cubicFunction(values[bottomLeftShallow[0], cell[1] + 1, cell[2]],
                               values[cell[0], cell[1] + 1, cell[2]],
                               values[cell[0] + 1, cell[1] + 1, cell[2]],
                               values[topRightDeep[0], cell[1] + 1, cell[2]],
                               ndp.X);
            c3 = cubicFunction(values[bottomLeftShallow[0], cell[1] + 1, cell[2] + 1],
                               values[cell[0], cell[1] + 1, cell[2] + 1],
                               values[cell[0] + 1, cell[1] + 1, cell[2] + 1],
                               values[topRightDeep[0], cell[1] + 1, cell[2] + 1],
                               ndp.X);
            c4 = cubicFunction(values[bottomLeftShallow[0], cell[1] + 1, topRightDeep[2]],
                               values[cell[0], cell[1] + 1, topRightDeep[2]],
                               values[cell[0] + 1, cell[1] + 1, topRightDeep[2]],
                               values[topRightDeep[0], cell[1] + 1, topRightDeep[2]],
                               ndp.X);
            // c6 is the layer at cell[1] + 1.
            c6 = cubicFunction(c1, c2, c3, c4, ndp.Z);

            c1 = cubicFunction(values[bottomLeftShallow[0], topRightDeep[1], bottomLeftShallow[2]],
                               values[cell[0], topRightDeep[1], bottomLeftShallow[2]],
                               values[cell[0] + 1, topRightDeep[1], bottomLeftShallow[2]],
                               values[topRightDeep[0], topRightDeep[1], bottomLeftShallow[2]],
                               ndp.X);
            c2 = cubicFunction(values[bottomLeftShallow[0], topRightDeep[1], cell[2]],
                               values[cell[0], topRightDeep[1], cell[2]],
                               values[cell[0] + 1, topRightDeep[1], cell[2]],
                               values[topRightDeep[0], topRightDeep[1], cell[2]],
                               ndp.X);
            c3 = cubicFunction(values[bottomLeftShallow[0], topRightDeep[1], cell[2] + 1],
                               values[cell[0], topRightDeep[1], cell[2] + 1],
                               values[cell[0] + 1, topRightDeep[1], cell[2] + 1],
                               values[topRightDeep[0], topRightDeep[1], cell[2] + 1],
                               ndp.X);
            c4 = cubicFunction(values[bottomLeftShallow[0], topRightDeep[1], topRightDeep[2]],
                               values[cell[0], topRightDeep[1], topRightDeep[2]],
                               values[cell[0] + 1, topRightDeep[1], topRightDeep[2]],
                               values[topRightDeep[0], topRightDeep[1], topRightDeep[2]],
                               ndp.X);
            // d8 is the layer at topRightDeep[1].
            d8 = cubicFunction(c1, c2, c3, c4, ndp.Z);

            // The layers are passed in order shallow, cell, cell+1, deep; ndp.Y is the position
            // between the second and third of them, the same pattern used along X and Z.
            c7 = cubicFunction(d3, c5, c6, d8, ndp.Y);

            return c7;
        }

        /// <summary>
        /// No IsOut check happens here; out-of-box points are clamped by the routine behind
        /// interpolateFunction.
        /// </summary>
        public override IDataObject InterpolateAtPoint(Point3D point) {
            return interpolateFunction(point);
        }
    }
}
