/*
 * Outputs an array of PointCount random 2D points on every Execute, with each coordinate drawn
 * from [0, 1).
 */
using System;
using System.ComponentModel;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Testing
{
    internal class RandomPoint2DGenerator : Module
    {
        /// <summary>
        /// Starts at 0 and stays there until PointCount is set, which gives an empty array.
        /// </summary>
        private int pointCount;

        public RandomPoint2DGenerator()
        {
            AddOutPort("Points", typeof(UniformDataArray));
        }

        [Description("Number of points to be generated. Must be greater than zero.")]
        public int PointCount
        {
            get { return pointCount; }
            set
                {
                if (value > 0)
                    pointCount = value;
                else
                {
                    throw new FennoniaException(this, "Random values count cannot be lower nor equal to zero.");
                }
            }
        }

        /// <summary>
        /// Seeded with 0 and static, so the sequence repeats from process start. All instances
        /// share one stream, so each draws where the last one left off.
        /// </summary>
        static Random rnd = new Random(0);

        public override void Execute()
        {
            UniformDataArray y = new UniformDataArray(typeof(Point2D), pointCount);
            for (int i = 0; i < pointCount; i++)
            {
                y[i] = new Point2D(rnd.NextDouble(), rnd.NextDouble());
            }
            SetOutput("Points", y);
        }
    }
}
