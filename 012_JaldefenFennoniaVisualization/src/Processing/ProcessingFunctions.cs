/*
 * Declares a delegate type for computing a Color between two colors.
 */
using System.Drawing;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// Gets both colors, their positions, and a query position `pos`.
    /// </summary>
    public delegate Color InterpolateFunc(Color left, Color right, double leftY, double rightY, double pos);
}
