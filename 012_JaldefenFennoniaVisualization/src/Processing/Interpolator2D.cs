/*
 * Interpolates the values of a two-dimensional grid, held in a FennoniaArray, at 3D points, using
 * the X and Z coordinates of each point and ignoring Y. The constructor picks the whole-point
 * routine once, bilinear or bicubic, and picks the lerp and cubic helpers from the element type.
 * Compute then turns a UniformDataArray of Point3D values into one result per point. Each point is
 * clamped to the box in X and Z, located in a cell by GetCell, and blended from neighbouring grid
 * samples. The grid needs at least two samples in each dimension for GetCell to return a valid
 * cell.
 */
using System;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    class Interpolator2D : Interpolator
    {

#region DATA ATTRIBUTES .........................................................

        private FennoniaArray values;
        private Point3D min;
        private Point3D max;
        /// <summary>
        /// X is the grid spacing along world X, and Y is the grid spacing along world Z.
        /// </summary>
        private Point2D cellSize;
        /// <summary>
        /// Sample counts per grid dimension, copied from values.Lengths at construction.
        /// </summary>
        private int[] dims;
        private Type type;
        /// <summary>
        /// When this is set and the elements are Vector2D, results are Vector3D, which matches the
        /// type that Compute allocates.
        /// </summary>
        private bool force3DOutput;

        private EInterpolation interpolation;

        private Interpolator.Lerp    lerpFunction;
        private Interpolator.Cubic   cubicFunction;
        /// <summary>
        /// Bound once in the constructor to either InterpolateLinearAt or InterpolateCubicAt.
        /// </summary>
        private Interpolator.InterpolateAt interpolateFunction;

#endregion ......................................................................

#region CONSTRUCTORS ............................................................

        public Interpolator2D   (FennoniaArray values,
                                 Point3D min, Point3D max,
                                 Point2D cellSize,
                                 bool force3DOutput,
                                 EInterpolation interpolation)
        {
            this.values         = values;
            this.min            = min;
            this.max            = max;
            this.cellSize       = cellSize;
            this.force3DOutput  = force3DOutput;
            this.interpolation   = interpolation;
            this.type           = values.ElemType;
            this.dims           = values.Lengths;

            // Any value other than Linear selects bicubic interpolation.
            if (interpolation == EInterpolation.Linear)
            {
                this.interpolateFunction = InterpolateLinearAt;
            }
            else
            {
                this.interpolateFunction = InterpolateCubicAt;
            }

            // Create correct interpolation functions
            if (type == typeof(Scalar))
            {
                this.lerpFunction  = LerpScalar;
                this.cubicFunction = CubicScalar;
            }
            else if (type == typeof(Integer))
            {
                this.lerpFunction  = LerpInteger;
                this.cubicFunction = CubicInteger;
            }
            else if (type == typeof(Point2D))
            {
                this.lerpFunction  = LerpPoint2D;
                this.cubicFunction = CubicPoint2D;
            }
            else if (type == typeof(Point3D))
            {
                this.lerpFunction  = LerpPoint3D;
                this.cubicFunction = CubicPoint3D;
            }
            else if (type == typeof(Vector2D))
            {
                if (force3DOutput)
                {
                    this.lerpFunction  = LerpVector2DTo3D;
                    this.cubicFunction = CubicVector2DTo3D;
                }
                else
                {
                    this.lerpFunction  = LerpVector2D;
                    this.cubicFunction = CubicVector2D;
                }
            }
            else if (type == typeof(Vector3D))
            {
                this.lerpFunction  = LerpVector3D;
                this.cubicFunction = CubicVector3D;
            }
            else
            {
                // Every other element type is rejected here, so both helper delegates are set
                // whenever construction succeeds.
                throw new FennoniaException(this, "Unknown data type for interpolation (" + type + ").");
            }

        }

        #endregion ......................................................................

        #region METHODS .................................................................

        public override UniformDataArray Compute(UniformDataArray points)
        {
            int numOfPoints = points.Count;
            // The result type is Vector3D for Vector2D data with forced 3D output, and the element
            // type otherwise; the result has as many entries as the input.
            UniformDataArray result = new UniformDataArray((type == typeof(Vector2D) && force3DOutput) ? typeof(Vector3D) : type, numOfPoints);

            for(int i = 0; i < numOfPoints; i++)
            {
                // Each input entry must be a Point3D. IsOut is not called here, so points outside
                // the box are clamped in X and Z by the interpolation routine.
                result[i] = InterpolateAtPoint((Point3D)points[i]);
            }
            return result;
        }

        /// <summary>
        /// Shifts the point into grid coordinates and returns the lower cell index and the position
        /// inside the cell as fractions from 0 to 1. With min.X 0, cellSize.X 0.5 and point.X 1.2,
        /// cell[0] is 2 and ndp.X is 0.4.
        /// </summary>
        private void GetCell(Point3D point, ref int[] cell, ref Point2D ndp)
        {
            point -= min; // Coordinate system of data
            cell[0] = (int)Math.Floor(point.X / cellSize.X);
            cell[1] = (int)Math.Floor(point.Z / cellSize.Y);

            // Normalize point in cell
            ndp.X = (point.X - cell[0] * cellSize.X)/cellSize.X;
            ndp.Y = (point.Z - cell[1] * cellSize.Y)/cellSize.Y;

            // A point on the last grid line would name a cell past the end, so it is moved into
            // the last cell at its far edge: with dims[0] 5 and cell[0] 4, cell[0] becomes 3 and
            // ndp.X becomes 1.
            if (cell[0] == ((int)dims[0] - 1))
            {
                cell[0] = (int)dims[0] - 2;
                ndp.X = 1;
            }
            
            if (cell[1] == ((int)dims[1] - 1))
            {
                cell[1] = (int)dims[1] - 2;
                ndp.Y = 1;
            }
        }

        public override bool IsOut(Point3D point)
        {
            // Tests all three axes, Y included, although the interpolation itself uses only X and
            // Z.
            if (point.X < min.X || point.Y < min.Y || point.Z < min.Z ||
                point.X > max.X || point.Y > max.Y || point.Z > max.Z)
            {
                return true;
            }
            return false;
        }

        private IDataObject InterpolateLinearAt(Point3D point)
        {
            // Clamping to the box keeps point - min non-negative, so GetCell never yields a
            // negative cell index.
            point.X = Math.Min(point.X, max.X);
            point.X = Math.Max(point.X, min.X);
            point.Z = Math.Min(point.Z, max.Z);
            point.Z = Math.Max(point.Z, min.Z);
            
            int[] cell = new int[2];
            Point2D ndp = default(Point2D); // Normalized point in cell
            GetCell(point, ref cell, ref ndp);
            // Bilinear blend: first along X on rows cell[1] and cell[1] + 1, then between those
            // two results along Y by ndp.Y.
            IDataObject l1 = lerpFunction(values[cell[0] + 0, cell[1] + 0],
                                          values[cell[0] + 1, cell[1] + 0], ndp.X);
            IDataObject l2 = lerpFunction(values[cell[0] + 0, cell[1] + 1],
                                          values[cell[0] + 1, cell[1] + 1], ndp.X);
            return lerpFunction(l1, l2, ndp.Y);
        }

       private IDataObject InterpolateCubicAt(Point3D point)
       {
            point.X = Math.Min(point.X, max.X);
            point.X = Math.Max(point.X, min.X);
            point.Z = Math.Min(point.Z, max.Z);
            point.Z = Math.Max(point.Z, min.Z);

            int[] cell = new int[2];
            Point2D ndp = default(Point2D); // Normalized point in cell
            GetCell(point, ref cell, ref ndp);

            // cell1 and cell2 are the neighbour indices before and after the cell, clamped at the
            // grid edges so that the edge sample repeats: with dims[0] 5 and cell[0] 3, cell2[0]
            // is 4 rather than 5, and with cell[0] 0, cell1[0] is 0.
            int[] cell2 = new int[2];
            cell2[0] = Math.Min(cell[0] + 2, (int)dims[0] - 1);
            cell2[1] = Math.Min(cell[1] + 2, (int)dims[1] - 1);

            int[] cell1 = new int[2];
            cell1[0] = Math.Max(cell[0] - 1, 0);
            cell1[1] = Math.Max(cell[1] - 1, 0);

            // Four cubic blends along X over the Y rows cell1, cell, cell + 1 and cell2, followed
            // by one cubic blend of those four results along Y.
            IDataObject c1 = cubicFunction(values[cell1[0], cell1[1]],
                                           values[cell[0], cell1[1]],
                                           values[cell[0] + 1, cell1[1]],
                                           values[cell2[0], cell1[1]], ndp.X);
            IDataObject c2 = cubicFunction(values[cell1[0], cell[1]],
                                           values[cell[0], cell[1]],
                                           values[cell[0] + 1, cell[1]],
                                           values[cell2[0], cell[1]], ndp.X);
            IDataObject c3 = cubicFunction(values[cell1[0], cell[1] + 1],
                                           values[cell[0], cell[1] + 1],
                                           values[cell[0] + 1, cell[1] + 1],
                                           values[cell2[0], cell[1] + 1], ndp.X);
            IDataObject c4 = cubicFunction(values[cell1[0],  cell2[1] ],
                                           values[cell[0],   cell2[1] ],
                                           values[cell[0] + 1, cell2[1] ],
                                           values[cell2[0],  cell2[1] ], ndp.X);

            return cubicFunction(c1, c2, c3, c4, ndp.Y);
        }

       /// <summary>
       /// Dispatches to the routine chosen in the constructor.
       /// </summary>
       public override IDataObject InterpolateAtPoint(Point3D point)
       {
           return interpolateFunction(point);
       }

#endregion ......................................................................

    }
}
