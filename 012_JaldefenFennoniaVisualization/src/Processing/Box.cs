namespace Jaldefen.Fennonia.Visualization.Processing
{
	/// <summary>
	/// Structure Center is defined of three double values (they are coordinates in three dimensions)
	/// </summary>
	public struct Center
	{
		public double x, y, z;

		public Center(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

	}

	/// <summary>
	/// Class Box representing as cuboid (cube) which we draw in 3D image
	/// </summary>
	class Box : Glyph3D
	{
		/// <summary>
		/// Constructor restricts lenghts in all dimensions
		/// </summary>
		/// <param name="xLenght">Dimension in X axis</param>
		/// <param name="yLenght">Dimension in Y axis</param>
		/// <param name="zLenght">Dimension in Z axis</param>
		/// <param name="center">Coordinates of center of our box</param>
		public Box(double xLenght, double yLenght, double zLenght, Center center)
		{
			// Half lengths put each corner at center ± shift; e.g. a length of 0.01 places corners
			// 0.005 either side of the center on that axis.
			double xShift = xLenght / 2;
			double yShift = yLenght / 2;
			double zShift = zLenght / 2;

			// Points 0-3 lie on the +z side in the order (+x,-y), (-x,-y), (-x,+y), (+x,+y);
			// points 4-7 repeat that order on the -z side, so index i + 4 always sits directly
			// below index i.
			glyphPoints.Add(new Point3D(xShift + center.x, -yShift + center.y, zShift + center.z));
			glyphPoints.Add(new Point3D(-xShift + center.x, -yShift + center.y, zShift + center.z));
			glyphPoints.Add(new Point3D(-xShift + center.x, yShift + center.y, zShift + center.z));
			glyphPoints.Add(new Point3D(xShift + center.x, yShift + center.y, zShift + center.z));
			glyphPoints.Add(new Point3D(xShift + center.x, -yShift + center.y, -zShift + center.z));
			glyphPoints.Add(new Point3D(-xShift + center.x, -yShift + center.y, -zShift + center.z));
			glyphPoints.Add(new Point3D(-xShift + center.x, yShift + center.y, -zShift + center.z));
			glyphPoints.Add(new Point3D(xShift + center.x, yShift + center.y, -zShift + center.z));

			// Each pass adds two triangles for the side face between corners i and i + 1 and their
			// -z partners i + 4 and i + 5. The triangles below index into the eight points above,
			// so those points must keep this order.
			for (int i = 0; i < 3; i++)
			{
				glyphCells.Add(new Triangle(i, i + 4, i + 1));
				glyphCells.Add(new Triangle(i + 1, i + 4, i + 5));
			}
			glyphCells.Add(new Triangle(3, 7, 0));
			glyphCells.Add(new Triangle(0, 7, 4));
			glyphCells.Add(new Triangle(4, 7, 5));
			glyphCells.Add(new Triangle(5, 7, 6));
			glyphCells.Add(new Triangle(0, 1, 3));
			glyphCells.Add(new Triangle(1, 2, 3));
		}

		#region Parameters
		/// <summary>
		/// These are the defaults exposed through the read-only properties below, which means a
		/// unit-free 0.01 cube at the origin.
		/// </summary>
		static private double defXLenght = 0.01;
		static private double defYLenght = 0.01;
		static private double defZLenght = 0.01;
		static private Center defCenter = new Center(0, 0, 0);

		/// <summary>
		/// Property DefXLenght represent default dimension in X axis
		/// </summary>
		static public double DefXLenght
		{
			get { return defXLenght; }
		}

		/// <summary>
		/// Property DefYLenght represent default dimension in Y axis
		/// </summary>
		static public double DefYLenght
		{
			get { return defYLenght; }
		}

		/// <summary>
		/// Property DefZLenght represent default dimension in Z axis
		/// </summary>
		static public double DefZLenght
		{
			get { return defZLenght; }
		}

		/// <summary>
		/// Property DefCenter represent default coordinates of our box's center
		/// </summary>
		static public Center DefCenter
		{
			get { return defCenter; }
		}
		#endregion
	}

}
