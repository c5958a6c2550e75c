using System;
using System.Drawing;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// A class representing coordinates inside VisualProgramming.
	/// </summary>
	public class ControlPoint
	{
		/// <summary>
		/// Point is a struct, so the getter hands out a copy and X and Y change only this
		/// instance's point.
		/// </summary>
		private Point point;

		#region Constructors
		/// <summary>
		/// ControlPoint contstructor.
		/// </summary>
		public ControlPoint(int x, int y)
		{
			this.point = new Point(x, y);
		}

		public ControlPoint() : this(0,0)
		{}

		public ControlPoint(Point point)
		{
			this.point = point;
		}
		#endregion
		#region Overrides
		public override string ToString()
		{
			return  "ControlPoint: [" + point.X + "; " + point.Y + "]";
		}
		#endregion
		#region Getters & Setters
		/// <summary>
		/// Represents X coordinate of the ControlPoint.
		/// </summary>
		/// <value><c>Int32</c> representing X coordinate of the ControlPoint.</value>
		public int X {
			get {
				return point.X;				
			}
			set {
				point.X = value;
			}
		}
		/// <summary>
		/// Represents Y coordinate of the ControlPoint.
		/// </summary>
		/// <value><c>Int32</c> representing Y coordinate of the ControlPoint.</value>
		public int Y {
			get {
				return point.Y;
			}
			set {
				point.Y = value;
			}
		}
		/// <summary>
		/// Represents Point of the ControlPoint.
		/// </summary>
		/// <value><c>Point</c> representing Point of the ControlPoint.</value>
		public Point Point
		{
			get
			{
				return point;
			}
			set
			{
				point = value;
			}
		}
		#endregion
	}
}
