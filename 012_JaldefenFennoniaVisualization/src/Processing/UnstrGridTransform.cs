/*
 * Applies a Transform3D to every point of an unstructured grid and publishes the result on an
 * output port that exists only while the Data input is linked. The transformed grid is kept in a
 * field and rebuilt only when the inputs change.
 */
using System;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Processing
{
	/// <summary>
	/// A module for affinely transforming point coordinates of an unstructured grid.
	/// </summary>
	[PortInfo("Data", "UnstrGrid to be transformed. When link is attached to this port a new output port is created with the same type as the input data.")]
	[PortInfo("Transform", "Transform matrix used to transform geometry of the input.")]
	class UnstrGridTransform : Module
	{
		/// <summary>
		/// Holds the result of the last transform; it is null until the first Execute, which forces
		/// the first build.
		/// </summary>
		UnstrGrid output = null;

		/// <summary>
		/// Create a new instance of UnstrGridTransform.
		/// </summary>
		public UnstrGridTransform()
		{
			AddInPort("Data", typeof(UnstrGrid));
			AddInPort("Transform", typeof(Transform3D));

			PortConnected += new PortConnectedEventHandler(UnstrGridTransform_OnConnectEvent);
			PortDisconnected += new PortDisconnectedEventHandler(UnstrGridTransform_OnDisconnectEvent);
		}

		void UnstrGridTransform_OnDisconnectEvent(object source, OutPort portFrom, InPort portTo)
		{
			if (portTo.Name == "Data")
			{
				RemoveOutPort("Output");
			}
		}

		void UnstrGridTransform_OnConnectEvent(object source, OutPort portFrom, InPort portTo)
		{

			if (portTo.Name == "Data")
			{
				// The output port takes the type of the connected port, so it mirrors whatever
				// type feeds Data.
				AddOutPort("Output", portFrom.PortType);
			}
		}

		/// <summary>
		/// Execute the Module.
		/// </summary>
		public override void Execute()
		{
			if (!IsAllDataSame() || output == null)
			{
				UnstrGrid data = (UnstrGrid)GetInput("Data");
				Transform3D transform = (Transform3D)GetInput("Transform");
				output = data.ShallowCopy();
				// A new points array with the same element type and count receives the transformed
				// coordinates. The source points are only read, and each is cast to Point3D.
				output.Points = new UniformDataArray(data.Points.ElemType, data.Points.Count);
				for (int i = 0; i < output.Points.Count; i++)
					output.Points[i] = transform.Transform((Point3D)data.Points[i]);

				SetOutput("Output", output);
			}
			else
				SetOutput("Output", output, true);
		}

	}
}
