/*
 * Wraps a 2D uniform array as a regular grid whose cell attribute, named by AttrName, holds the
 * array. The grid is rebuilt only when something has changed.
 */
namespace Jaldefen.Fennonia.Testing
{
	using Core;
	using Visualization;

	public class UniformArray2RegGrid : Module
	{
		public string AttrName
		{
			get { return attrName; }
			set
			{
                // Only the empty string is rejected. An accepted name sets paramsChanged, so the
                // next Execute rebuilds the grid.
                if (value != "")
                {
                    attrName = value;
                    paramsChanged = true;
                }
                else
                {
                    throw new FennoniaException(this, "Output attribute name cannot be an empty string.");
                }
			}
		}

		private RegGrid2D output = null;
		private string attrName = "values";
		private bool paramsChanged = true;

		public UniformArray2RegGrid()
		{
			AddInPort("Input array", typeof(UniformDataArray2D));
			AddOutPort("Output grid", typeof(RegGrid2D));
		}

		public override void Execute()
		{
			// Rebuild when the input is new, nothing is cached yet, or the name changed; otherwise
			// the cached grid is re-sent.
			if (!IsDataSame("Input array") || output == null || paramsChanged)
			{
				UniformDataArray2D input = (UniformDataArray2D)GetInput("Input array");
				output = new RegGrid2D(input.Height, input.Width);
				output.AddCellAttrs(attrName, input);
				SetOutput("Output grid", output);
                paramsChanged = false;
            }
			else
			{
                SetOutput("Output grid", output, true);
            }
        }
    }
}
