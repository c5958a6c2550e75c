namespace Jaldefen.Fennonia.Testing
{
	using System;
	using System.Linq;
	using System.ComponentModel;

	using Jaldefen.Fennonia;
	using Jaldefen.Fennonia.Core;
	using Jaldefen.Fennonia.Visualization;
	using Jaldefen.Fennonia.Numerics;

	/// <summary>
	/// Module that creates a two dimensional grid slice from n-dimensional grid.
	/// </summary>
	[PortInfo("Input array", "FennoniaArray of any kind of data and any dimension to be sliced.")]
	[PortInfo("Output array", "UniformDataArray2D that represent a slice of the input data.")]
	public class OrthoSlicer : Module
	{
		[Description("Comma separated integer values that represent a point within the input data through which the slice will pass." + " Number of elements must be equal to number of dimensions of the input data.")]
		public string Coordinates
		{
			get { return coordinates; }
			set
			{
				coordinates = value;
				paramsChanged = true;
			}
		}

		[Description("Index of the dimension that will be used as width of the slice." + " Must be >=0 and cannot exceed dimension of the input data.")]
		public int WidthDim
		{
			get { return widthDim; }
			set
			{
				if (value >= 0)
				{
					widthDim = value;
					paramsChanged = true;
				}
				else
				{
					throw new FennoniaException(this, "Value of width dimension" + " cannot be lower than zero.");
				}
			}
		}

		[Description("Index of the dimension that will be used as height of the slice. Must be >=0 and cannot exceed dimension of the input data.")]
		public int HeightDim
		{
			get { return heightDim; }
			set
			{
				if (value >= 0)
				{
					heightDim = value;
					paramsChanged = true;
				}
				else
				{
					throw new FennoniaException(this, "Value of height dimension" +
						" cannot be lower than zero.");
				}
			}
		}


		private string coordinates = "";
		private UniformDataArray2D output = null;

		private bool paramsChanged = true;
		private int widthDim = 0;
		private int heightDim = 1;

		public OrthoSlicer()
		{
			AddInPort("Input array", typeof(FennoniaArray));
			AddOutPort("Output array", typeof(UniformDataArray2D));
		}

		public override void Execute()
		{
			// The slice is rebuilt only when a property changed, the input data changed or nothing
			// has been built yet; otherwise the cached slice is sent again.
			if (paramsChanged || !IsDataSame("Input array") || output == null)
			{
				// This is checked here rather than in the setters, so the two indices can be set
				// in either order.
				if (widthDim == heightDim)
				{
					throw new FennoniaException(this, "Width dimension" +
						" cannot be equal to height dimension.");
				}

				// get coordinates of the sliced point
				string[] strCoords = coordinates.Split(',');

				// get input array and check its type 
				FennoniaArray input = (FennoniaArray)GetInput("Input array");
				// Only Scalar input is accepted because the output array is always created with
				// Scalar elements.
				if (input.ElemType != typeof(Scalar))
				{
					throw new FennoniaException(this, "Input array element type must" +
					" be Scalar.");
				}

				// check if the number of input coordinates matches the number of dimensions of input array
				if (strCoords.Length != input.Lengths.Length)
				{
					throw new FennoniaException(this, "Wrong number of coordinates" +
						" set, must be equal to dimension of the input array.");
				}

				// int.Parse throws on any entry that is not an integer, so text like "1,,2" stops
				// the run here.
				int[] coords = new int[strCoords.Length];
				for (int i = 0; i < coords.Length; i++)
				{
					// get coordinates from string
					coords[i] = int.Parse(strCoords[i]);

					// check if at least non negative 
					if (coords[i] < 0)
					{
						throw new FennoniaException(this, i.ToString() +
							". coordinate lower than zero.");
					}

					// and within the input array
					if (coords[i] >= input.Lengths[i])
					{
						throw new FennoniaException(this, i.ToString() +
							". coordinate out of bound.");
					}
				}

				// Create new array of same data type as input. Swap width and height as the output is transpozed.
				output = new UniformDataArray2D(typeof(Scalar), input.Lengths[heightDim], input.Lengths[widthDim]);

				// Fill the output with the slice
				for (int x = 0; x < input.Lengths[widthDim]; x++)
				{
					// Example: input lengths {4,5,6}, WidthDim 0, HeightDim 2 and coordinates
					// "1,2,3" give a 6 by 4 output taken at index 2 of dimension 1.
					for (int y = 0; y < input.Lengths[heightDim]; y++)
					{
						// These two entries overwrite the typed values, so only the other
						// coordinates fix the slice position. The overwritten values must still
						// pass the range checks above.
						coords[widthDim] = x;
						coords[heightDim] = y;
						// Array type is transposed in order to prepare the data for rendering.
						output[y,x] = input[coords];
					}
				}

				SetOutput("Output array", output);
				// The flag is cleared only after a successful build, so a run that throws is
				// retried on the next execution.
				paramsChanged = false;
			}
			else
			{
				SetOutput("Output array", output, true);
			}
		}
	}

}
