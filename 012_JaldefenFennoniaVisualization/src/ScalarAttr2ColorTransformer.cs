/*
 * Colors the points of an unstructured grid by one Scalar point attribute. Execute first fills a
 * table of stepCount colors: it puts evenly spaced values from 0 upward on the 'Palette value'
 * out-port and reads the 'Palette input' port after each one. It then maps each point's value
 * linearly from the attribute's minimum-to-maximum range onto that table. The colors are added as
 * a new point attribute on a shallow copy of the grid. The 'Output' port exists only while
 * 'UnstrGrid' is connected, and the palette and the result grid are kept between runs.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization
{
	/// <summary>
	///    A module that converts a Scalar attribute to ColorRGBA.It first samples 
	///    a palette by asking for colors by setting the output 'Palette value' to 
	///    numbers in the (0,1) interval.Then it assigns the closest color to the 
	///    points. Point with lowest attribute value will receive color returned for 
	///    the 0 value,point with largest attribute value will receive color returned 
	///    when 1 was set to the 'Palette value',i.e. the whole palette is used for 
	///    the scale of the attribute.
	/// </summary>
	[	PortInfo("Palette input",
	 "A port where a color is expected when a value is set to the Palette value output port."),
	 PortInfo("Palette value",
	 "A poert where values form the range 0-1 are put and colors are sampled from the Palette value port."),
	 PortInfo("UnstrGrid",
	 "A grid to be processed."),
	 ModuleInfo("Ondrej Maly",
	 "A module that converts a Scalar attribute to ColorRGBA.It first samples " +
	 "a palette by asking for colors by setting the output 'Palette value' to " +
	 "numbers in the (0,1) interval.Then it assigns the closest color to the " +
	 "points. Point with lowest attribute value will receive color returned for " +
	 "the 0 value,point with largest attribute value will receive color returned " +
	 "when 1 was set to the 'Palette value',i.e. the whole palette is used for " +
	 "the scale of the attribute.")
	]
	public class ScalarAttr2ColorTransformer : Module
	{
		public string InputAttributeName
		{
			get { return inputAttributeName; }
			set {
				if (value == null)
					throw new FennoniaException(this, "Null passed as attribute name.");
				inputAttributeName = value;
			}
		}

		public string OutputAttributeName
		{
			get { return outputAttributeName; }
			set {
				if (value == null)
					throw new FennoniaException(this, "Null passed as attribute name.");
				outputAttributeName = value;
			}
		}

		[System.ComponentModel.Description("Determines wether the palette shoud be resampled each time or not.")]
		public bool ResamplePalette
		{
			get { return resamplePalette; }
			set { resamplePalette = value; }
		}

		/// <summary>
		/// True while the 'Output' port added on connect exists, so a disconnect removes it only
		/// once.
		/// </summary>
		bool outset;

		#region variables
		/// <summary>
		/// Empty means Execute chooses the attribute. Once chosen, the name stays in this field for
		/// later runs.
		/// </summary>
		string inputAttributeName = "";
		string outputAttributeName = "Colours";
		UnstrGrid output = null;
		bool resamplePalette = false;
		/// <summary>
		/// Sampled colors, where index i holds the color returned for palette value i/stepCount.
		/// </summary>
		ColorRGBA[] palette;
		#endregion

		/// <summary>
		/// Creates a new instance of ScalarAttr2ColorTransformer.
		/// </summary>
		public ScalarAttr2ColorTransformer()
		{
			AddInPort("UnstrGrid",typeof(UnstrGrid));
			AddInPort("Palette input",typeof(ColorRGBA),true,false);
			AddOutPort("Palette value",typeof(Scalar),false);

			this.PortConnecting += new PortConnectingEventHandler(ScalarAttr2ColorTransformer_OnConnectEvent);
			this.PortDisconnecting += new PortDisconnectingEventHandler(ScalarAttr2ColorTransformer_OnDisconnectEvent);
		}

		private void ScalarAttr2ColorTransformer_OnDisconnectEvent(object source, OutPort portFrom, InPort portTo, out bool allowed)
		{
			if (portTo == this.GetInPort("UnstrGrid"))
				if (outset)
				{
					this.RemoveOutPort("Output");
					outset = false;
				}
			allowed = true;
		}

		private void ScalarAttr2ColorTransformer_OnConnectEvent(object source, OutPort portFrom, InPort portTo, out bool allowed)
		{
			if (portTo == this.GetInPort("UnstrGrid"))
			{
				// The out-port gets the type of the connected upstream port rather than UnstrGrid
				// itself.
				this.AddOutPort("Output", portFrom.PortType);
				outset = true;
			}
			allowed = true;
		}

		#region module properties
		[System.ComponentModel.Description("Number of steps of the internal sampled palette")]
		public int StepCount
		{
			get { return stepCount; }
			set 
			{
				if (value <= 0)
					throw new FennoniaException(this, "Number of palette steps cannot be less than 1.");
				stepCount = value;
			}
		}
		int stepCount = 500;
		#endregion

		/// <summary>
		/// Processes the Scalar attribute.
		/// </summary>
		public override void Execute()
		{
			// Rebuilt when forced, on the first run, or after StepCount changed. With 500 steps
			// the values sent are 0, 0.002, up to 0.998, so 1 itself is never sent. Each value is
			// set before UpdateInput and GetInput, so the color read belongs to that value.
			if (resamplePalette || palette==null || palette.Length != stepCount)
			{
				palette = new ColorRGBA[stepCount];
				for (int i=0; i < stepCount; i++)
				{
					SetOutput("Palette value",new Scalar(i*(1d/stepCount)));
					UpdateInput("Palette input");
					palette[i] = (ColorRGBA) GetInput("Palette input");
				}

			}

			// Recomputed when the grid input changed, when resampling is forced, or on the first
			// run. Otherwise the cached grid is sent again.
			if (!IsDataSame("UnstrGrid") || resamplePalette || output == null)
			{
				UnstrGrid input = (UnstrGrid) GetInput("UnstrGrid");

				//determine input attribute name
				if (inputAttributeName  == "")
				{
					// Keeps the last Scalar attribute found. If none is Scalar, the name stays
					// empty.
					foreach (string name in input.GetPointAttrsIds())
						if (input.GetPointAttrs(name).ElemType == typeof(Scalar))
							inputAttributeName = name;
				}

				UniformDataArray attrs = input.GetPointAttrs(inputAttributeName);
				double minValue = Double.MaxValue;
				double maxValue = Double.MinValue;

				for (int i=0; i < attrs.Count; i++)
				{
					double value = ((Scalar)attrs[i]).Value;
					if (value < minValue)
						minValue = value;
					if (value > maxValue)
						maxValue = value;
				}

				output = input.ShallowCopy();
				UniformDataArray newAttrs = new UniformDataArray(typeof(ColorRGBA),input.Points.Count);
				for (int pointIndex = 0; pointIndex < input.Points.Count; pointIndex++)
				{
					double value = ((Scalar)attrs[pointIndex]).Value;
					// Linear map with clamping. With 500 steps, a minimum of 0 and a maximum of
					// 10, a value of 5 gives index 250, and the maximum 10 gives 500, which is
					// clamped to 499.
					int paletteIndex = (int) (stepCount*(value-minValue)/(maxValue-minValue));
					if (paletteIndex < 0)
						paletteIndex = 0;
					if (paletteIndex >= stepCount)
						paletteIndex = stepCount-1;
					newAttrs[pointIndex] = palette[paletteIndex];
				}
				output.AddPointAttrs(outputAttributeName,newAttrs);

				SetOutput("Output",output);
			}
			else
				SetOutput("Output",output,true);
		}
	}
}
