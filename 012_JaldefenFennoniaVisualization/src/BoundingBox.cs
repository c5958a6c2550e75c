using System;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Axis-aligned bounding box of a point array. The corner and middle points are PointND of the
    /// points' dimension.
    /// </summary>
    public class BoundingBox
    {
        private PointND minPoint;
        private PointND maxPoint;

        /// <summary>
        /// Computes the box of the given points (any IPoint).
        /// </summary>
        public BoundingBox(UniformDataArray points)
        {
            int n = (points.Count > 0) ? ((IPoint)points[0]).Length : 0;
            minPoint = new PointND(n);
            maxPoint = new PointND(n);
            for (int j = 0; j < n; j++)
            {
                minPoint[j] = double.MaxValue;
                maxPoint[j] = double.MinValue;
            }
            foreach (IPoint p in points)
            {
                for (int j = 0; j < n; j++)
                {
                    minPoint[j] = Math.Min(minPoint[j], p[j]);
                    maxPoint[j] = Math.Max(maxPoint[j], p[j]);
                }
            }
        }

        /// <summary>
        /// Corner with the smallest coordinates.
        /// </summary>
        public IPoint MinPoint
        {
            get { return minPoint; }
        }

        /// <summary>
        /// Corner with the largest coordinates.
        /// </summary>
        public IPoint MaxPoint
        {
            get { return maxPoint; }
        }

        /// <summary>
        /// Centre of the box.
        /// </summary>
        public IPoint MidPoint
        {
            get { return (minPoint + maxPoint) * 0.5; }
        }

        /// <summary>
        /// Length of the box diagonal.
        /// </summary>
        public double MaxDiag
        {
            get { return (maxPoint - minPoint).Size(); }
        }
    }
}
