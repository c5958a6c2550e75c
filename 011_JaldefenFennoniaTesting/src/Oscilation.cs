/*
 * Outputs a damped spring acceleration from a position and a velocity.
 */
namespace Jaldefen.Fennonia.Testing
{
	using Core;
	using Numerics;

	public class Oscilation : Module
	{
		private Scalar a;

		public Oscilation()
		{
			AddInPort("x", typeof(Scalar));
			AddInPort("v", typeof(Scalar));
			AddOutPort("a", typeof(Scalar));
		}
		public override void Execute()
		{
			double x = ((Scalar)GetInput("x")).Value;
			double v = ((Scalar)GetInput("v")).Value;
			// For x 1 and v 0, the result is -0.05.
			a.Value = -0.05 * x - 0.09 * v;
			SetOutput("a", a);
		}
	}
}
