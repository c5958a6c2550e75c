using System;
using System.Drawing;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Cell attributes are addressed [row, column], i.e. [height, width].
    /// </summary>
    [DataObject("Object represent ortogonal, regular two dimensional grid. Structure consists of pixels (cells) and points. " +
        "Point location is given implicitly. Point with zero indices have [0,0] cooordinate values. Point with [height, width] " +
        "indices have [1,1] cooordinate values.")]
    public class RegGrid2D : Grid2D
    {
        #region Constructors
        public RegGrid2D()
        {
            UpdateModificationTime();
        }

        public RegGrid2D(int height, int width)
            : base(height, width)
        {
            UpdateModificationTime();
        }

        #endregion Constructors

        /// <summary>
        /// Returns the implicit location of the point with indices [i, j].
        /// Index i runs along the height (Y coordinate), index j along the width (X coordinate).
        /// Point [0, 0] lies at (0, 0), point [height, width] lies at (1, 1).
        /// </summary>
        /// <param name="i"></param>
        /// <param name="j"></param>
        /// <returns></returns>
        public override Point2D GetPoint(int i, int j)
        {
            // Example: in a 4x8 grid, point [2, 4] lies at X 0.5, Y 0.5; the last index along each
            // axis maps to 1.
            return new Point2D() { Y = (double)i / (double)Height, X = (double)j / (double)Width };
        }
    }
}
