using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Represents a two-dimensional array. The first dimension is the height,
    /// the second dimension is the width.
    /// </summary>
    public class UniformDataArray2D : FennoniaArray
    {
        public UniformDataArray2D()
        {
            UpdateModificationTime();
        }

        /// <summary>
        /// Creates an array of the given element type with the given height and width.
        /// </summary>
        public UniformDataArray2D(Type type, int height, int width)
            : base(type, new int[] { height, width })
        {
            this.UpdateModificationTime();
        }

        public int Width
        {
            get
            {
                // Lengths[1] is the second dimension, which is the width.
                return Lengths[1];
            }
        }

        public int Height
        {
            get
            {
                return Lengths[0];
            }
        }
    }
}
