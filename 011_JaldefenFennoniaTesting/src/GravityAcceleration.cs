/*
 * Computes, from two positions and two masses, the pull each body feels toward the other, scaled
 * by an optional factor. Both results are published as Vector2D outputs.
 */
using System;


namespace Jaldefen.Fennonia.Testing
{
	using Core;
	using Visualization;
	using Numerics;
    using Strings;

	public class GravityAcceleration : Module
	{
		private Vector2D acceleration1 = new Vector2D();
		private Vector2D acceleration2 = new Vector2D();
        /// <summary>
        /// Kept between runs: once a value arrives, it stays even if the port later gives nothing.
        /// </summary>
        private double oveckin = 0.0001;

		public GravityAcceleration()
		{
			AddInPort("oveckin", typeof(Scalar), false);
			AddInPort("pos1", typeof(Vector2D));
			AddInPort("pos2", typeof(Vector2D));
			AddInPort("weight1", typeof(Scalar));
			AddInPort("weight2", typeof(Scalar));
			AddOutPort("acceleration1", typeof(Vector2D));
			AddOutPort("acceleration2", typeof(Vector2D));
		}
		public override void Execute()
		{
			double m1 = ((Scalar)GetInput("weight1")).Value;
			double m2 = ((Scalar)GetInput("weight2")).Value;
			Vector2D pos1 = (Vector2D)GetInput("pos1");
			Vector2D pos2 = (Vector2D)GetInput("pos2");
            // oveckin is optional: unconnected, the default stays.
            if (GetInput("oveckin") != null)
                oveckin = ((Scalar)GetInput("oveckin")).Value;

			double deltaX = pos1.X - pos2.X;
			double deltaY = pos1.Y - pos2.Y;

			double distance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);

			// Coincident points give zero force. Distance is set to 1 only to keep the divisions
			// below finite.
			double quotient;
            if (distance == 0)
            {
                quotient = 0;
                distance = 1;
            }
            else
                quotient = m1 * m2 / distance;

			// Magnitude works out to the other mass × oveckin / distance. With pos1 (3,0), pos2
			// (0,0), m1 2, m2 4 and oveckin 0.0001, quotient is 8/3, acceleration1.X = -1 ×
			// (8/3)/2 × 0.0001 ≈ -1.33e-4, and acceleration2.X ≈ 0.67e-4.
			acceleration1.X = -deltaX / distance * quotient / m1 * oveckin;
			acceleration1.Y = -deltaY / distance * quotient / m1 * oveckin;
			acceleration2.X = deltaX / distance * quotient / m2 * oveckin;
			acceleration2.Y = deltaY / distance * quotient / m2 * oveckin;

			// The same two vector objects are overwritten and re-sent on every run.
			SetOutput("acceleration1", acceleration1);
			SetOutput("acceleration2", acceleration2);
		}
	}
}
