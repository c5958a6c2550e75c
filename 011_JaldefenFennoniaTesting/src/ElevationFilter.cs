namespace Jaldefen.Fennonia.Testing
{
	using System;

	using Jaldefen.Fennonia.Numerics;
	using Jaldefen.Fennonia.Core;
	using Jaldefen.Fennonia.Visualization;
	using Jaldefen.Fennonia.Visualization.Processing;

	public class ElevationFilter : Module
	{
		/// <summary>
		/// Index into the Point3D coordinates. 0 is the first axis.
		/// </summary>
		internal int axis = 0;

		/// <summary>
		/// The Elevation that ElevationSetup edits; the axis follows the largest component of its elevation vector.
		/// </summary>
		private Elevation setup = new Elevation();

		// Initialize
		public ElevationFilter()
		{
			this.AddInPort("Mesh", typeof(Mesh));

			this.AddOutPort("Mesh", typeof(Mesh));
			this.PortConnecting += new PortConnectingEventHandler(Connect);
			setup.UserElevationVector = new Vector3D(1, 0, 0);
		}

		// Process
		public override void Execute()
		{
			Mesh input = (Mesh)this.GetInput("Mesh");
			Vector3D v = setup.UserElevationVector;
			axis = Math.Abs(v.Z) > Math.Max(Math.Abs(v.X), Math.Abs(v.Y)) ? 2 : Math.Abs(v.Y) > Math.Abs(v.X) ? 1 : 0;

			if (input.Points.ElemType != typeof(Point3D))
				throw new FennoniaException(this, "Only Point3D are allowed in ElevationFilter.");

			Mesh output = (Mesh)input.ShallowCopy();
			UniformDataArray result = new UniformDataArray(typeof(Scalar), input.Points.Count);

			// Positions are mapped to 0..1 along the axis. For example, with a range of 2 to 6, a
			// point at 3 gets 0.25. If every point has the same coordinate, delta is 0 and the
			// values come out NaN.
			double minVal = input.BoundingBox.MinPoint[this.axis];
			double maxVal = input.BoundingBox.MaxPoint[this.axis];
			double delta = maxVal - minVal;

			for (int i = 0; i < input.Points.Count; ++i)
				result[i] = new Scalar( (((Point3D)input.Points[i])[this.axis] - minVal) / delta );

			// The attribute is named after the type, i.e. "Scalar".
			output.AddPointAttrs(typeof(Scalar).Name, result);

			this.SetOutput("Mesh", output);
		}

		/// <summary>
		/// Method for connection via UI.
		/// </summary>
		private void Connect(object source, OutPort portFrom, InPort portTo, out bool allowed)
		{
			Console.WriteLine("Someone from module " + portFrom.Owner.Name + " is trying to connect on port " + portTo.Name + " in module " + this.Name + ".");
			allowed = true;
		}

		/// <summary>
		/// This method creates a panel that allows GUI interaction with this module.
		/// </summary>
		/// <returns> Returns a panel that is used to interact with this module. </returns>
		public override ModuleSetup InvokeSetup()
		{
			return new ElevationSetup(setup);
		}


	} // class ElevationFilter

} // namespace Jaldefen.Fennonia.Testing
