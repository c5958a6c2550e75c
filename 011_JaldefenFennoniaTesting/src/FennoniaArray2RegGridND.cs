/*
 * Wraps an incoming FennoniaArray as point or cell data of a new RegGridND, stored under AttrName.
 * The grid is rebuilt only when none is cached or the input data changed. Otherwise the cached
 * grid is sent again with SetOutput's third argument set to true.
 */
namespace Jaldefen.Fennonia.Testing
{
	using System;

	using Jaldefen.Fennonia;
	using Jaldefen.Fennonia.Core;
	using Jaldefen.Fennonia.Visualization;
	using Jaldefen.Fennonia.Numerics;

	public class FennoniaArray2RegGridND : Module
	{

		public string AttrName
		{
			get { return attrName; }

			set
			{
				if (value == "") throw new FennoniaException(this, "Attribute name cannot be an empty string.");
				attrName = value;
			}
		}

		public bool CellAttrs
		{
			get { return cellAttrs; }
			set { cellAttrs = value; }
		}


		private RegGridND output = null;
		private bool cellAttrs = false;
		private string attrName = "data";


		public FennoniaArray2RegGridND()
		{
			AddInPort("Input FennoniaArray", typeof(FennoniaArray));

			AddOutPort("Output RegGridND", typeof(RegGridND));
		}

		public override void Execute()
		{
			if (output == null || !IsDataSame("Input FennoniaArray"))
			{
				FennoniaArray input = (FennoniaArray)GetInput("Input FennoniaArray");

				int[] lengths = input.Lengths;
				// For point data every dimension is reduced by one before building the grid, so a
				// 5×4 array gives RegGridND(new int[] {4, 3}). Cell data keeps the lengths as they
				// are.
				if (!cellAttrs)
				{
					for (int i = 0; i < lengths.Length; i++)
						lengths[i] = lengths[i] - 1;
				}
				output = new RegGridND(lengths);

				if (cellAttrs)
				{
					output.AddCellAttrs(attrName, input);
				}
				else
				{
					output.AddPointAttrs(attrName, input);
				}

				SetOutput("Output RegGridND", output);
			}
			else
			{
				SetOutput("Output RegGridND", output, true);
			}
		}

	} // class FennoniaArray2RegGridND

} // namespace Jaldefen.Fennonia.Testing
