/*
 * Passes an unstructured grid on with a new transform matrix and leaves its points as they are.
 * Execute takes the grid from 'inData' and a Transform3D from 'inTransform' and makes a shallow
 * copy of the grid. Depending on TransformOperation, it either sets the given matrix or multiplies
 * it with the grid's existing one. The 'outData' port is added when 'inData' is connected and
 * removed when it is disconnected, and it takes the source port's type. The result is cached and
 * rebuilt only when an input changed or the operation was set.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;
using System.Xml;


namespace Jaldefen.Fennonia.Visualization
{
	///
	///<summary>
	/// Modifies Transform matrix of UnstrGrid. Points of UnstrGrid remains untouched.
	///</summary>
	///
	[ModuleInfo("Tomas Brezina","Modifies Transform matrix of UnstrGrid. Points of UnstrGrid remains untouched.",
	IconName = "UnstrGridModifyTransform.ico")]
	[PortInfo("inData","UnstrGrid whose transform matrix is to be changed.")]
	[PortInfo("inTransform","Transform matrix.")]
	public class UnstrGridModifyTransform : Module
	{
		UnstrGrid output;
		TransformOperation transformOperation;

		/// <summary>
		/// Option to replace or multiply former transform matrix.
		/// </summary>
		[System.ComponentModel.Description("Option to replace or multiply former transform matrix.")]
		[System.ComponentModel.DefaultValue(Jaldefen.Fennonia.Visualization.TransformOperation.Replace)]
		public TransformOperation TransformOperation
		{
			get 
			{
				return transformOperation;
			}
			set 
			{
				transformOperation = value;
				// Forces the next Execute to rebuild the output, since the inputs alone may be
				// unchanged.
				dataChanged = true;
			}
		}
		bool dataChanged = true;

		///<summary>
		/// Constructor for new object of UnstrGridModifyTransform.
		///</summary>
		public UnstrGridModifyTransform()
		{
			AddInPort("inData",typeof(UnstrGrid));
			AddInPort("inTransform",typeof(Transform3D));
			PortConnecting += new PortConnectingEventHandler(UnstrGridTransform_OnConnectEvent);
			PortDisconnecting += new PortDisconnectingEventHandler(UnstrGridTransform_OnDisconnectEvent);

			transformOperation=TransformOperation.Replace;
		}

		private void UnstrGridTransform_OnDisconnectEvent(object source, OutPort portFrom, InPort portTo, out bool allowed)
		{
			if (portTo.Name == "inData")
				RemoveOutPort("outData");
			allowed = true;
		}

		private void UnstrGridTransform_OnConnectEvent(object source, OutPort portFrom, InPort portTo, out bool allowed)
		{
			if (portTo.Name == "inData")
				AddOutPort("outData", portFrom.PortType);
			allowed = true;
		}


		/// <summary>
		/// Executes transform operation on UnstrGrid's transform matrix and its result is assigned to this modules output.
		/// </summary>
		public override void Execute()
		{
			// Builds on the first run, where output is null, or when any input or the operation
			// changed. Otherwise the cached grid is sent again.
			if ( !IsAllDataSame() || output==null || dataChanged )
			{
				UnstrGrid uinput = (UnstrGrid) GetInput("inData");
				Transform3D tinput = (Transform3D) GetInput("inTransform");

				switch (transformOperation)
				{
					case TransformOperation.Replace:
						output = uinput.ShallowCopy();
						output.Transform = tinput;
						break;
					
					case TransformOperation.Multiply: 
						output = uinput.ShallowCopy();
						// The new matrix goes on the left, so the result is tinput times the old
						// transform. If the grid has no transform, tinput is used alone.
						output.Transform = uinput.Transform == null ? tinput : tinput * (Transform3D) uinput.Transform;
						break;
				}
				SetOutput("outData",output);
				dataChanged=false;
			}
			else
				SetOutput("outData",output,true);
		}

		
		/// <summary>
		/// Reads from config saved option name TransformOperation.
		/// </summary>
		public override void ReadConfig(XmlElement config)
		{
			// Only elements named 'Properties' are looked at, and within them only
			// 'TransformOperation'. After trimming, any text other than 'Multiply' selects
			// Replace.
			foreach (XmlElement node in config.ChildNodes)
				if (node.Name == "Properties")
					foreach (XmlElement n in node.ChildNodes)
						switch (n.Name)
						{
							case "TransformOperation":
								switch (n.InnerText.Trim())
								{
									case "Multiply":
										transformOperation=TransformOperation.Multiply;
										break;
									case "Replace":
										transformOperation=TransformOperation.Replace;
										break;
									default:
										transformOperation=TransformOperation.Replace;
										break;
								}
								break;
						}
		}


		public override Module DeepCopy()
		{
			// After base.DeepCopy the operation field is set on the copy, so both modules use the
			// same mode.
			UnstrGridModifyTransform r=(UnstrGridModifyTransform) base.DeepCopy();
			r.transformOperation = this.transformOperation;
			return r;
		}
	}
}
