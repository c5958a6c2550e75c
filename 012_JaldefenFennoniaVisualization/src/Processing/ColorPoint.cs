/*
 * Holds one node of a doubly linked color scale: a position with its color and links to
 * neighbouring nodes.
 */
using System.Drawing;

namespace Jaldefen.Fennonia.Visualization.Processing
{
	/// <summary>
	/// Summary description for ColorPoint.
	/// </summary>
	public class ColorPoint
	{
		public int x, y;
		public Color color;
		/// <summary>
		/// A null right link ends the list when ColorPointList walks it.
		/// </summary>
		public ColorPoint left, right;
		public ColorPoint(int x, int y, Color color, ColorPoint left, ColorPoint right)
		{
			this.x=x;
			this.y=y;
			this.color=color;
			this.left=left;
			this.right=right;
		}
	}
}
