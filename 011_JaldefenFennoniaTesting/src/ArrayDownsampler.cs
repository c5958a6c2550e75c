/*
 * Reduces one chosen dimension of a Scalar FennoniaArray by averaging each run of DownsampleFactor
 * consecutive samples into one output sample. Execute rebuilds the result only when a property
 * setter has raised the change flag, the input data differs, or no result exists yet. Otherwise it
 * publishes the cached array again. The output is walked index by index, with incraseCoordinate
 * acting as an odometer over the output lengths, and each output element reads its source run
 * straight from the input.
 */
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using System.ComponentModel;

namespace Jaldefen.Fennonia.Testing
{
    [PortInfo("Input array","FennoniaArray of any kind of data and any dimension to be downsampled.")]
    [PortInfo("Output array", "FennoniaArray of downsampled input data.")]
    public class ArrayDownsampler:Module
    {
        /// <summary>
        /// Index of the dimension to shrink. The setter rejects negatives, and Execute rejects
        /// values that are not below the input's number of dimensions.
        /// </summary>
        private int selectedDimension = 0;
        private int downsampleFactor = 3;
        /// <summary>
        /// Set by both setters so that the next Execute rebuilds the output instead of reusing the
        /// cached one.
        /// </summary>
        private bool paramChanged = true;
        private FennoniaArray output = null;

        [Description("Integer value that sets the dimension to be downsampled.")]
        public int SelectedDimension
        {
            get
            {
                return selectedDimension;
            }

            set
            {
                if (value < 0)
                {
                    throw new FennoniaException(this, "Selected dimension cannot be lower than zero.");
                }
                selectedDimension = value;
                paramChanged = true;
            }
        }

        [Description("Integer value that sets how many input samples will make one output sample")]
        public int DownsampleFactor
        {
            get
            {
                return downsampleFactor;
            }

            set
            {
                if (value < 1) {
                    throw new FennoniaException(this, "Downsample factor cannot be lower than 1.");
                }
                downsampleFactor = value;
                paramChanged = true;
            }
        }

        public ArrayDownsampler():base()
        {
            AddInPort("Input array", typeof(FennoniaArray));
            AddOutPort("Output array",typeof(FennoniaArray));
        }

        /// <summary>
        /// Advances coordinates like an odometer: the last index moves fastest and carries into
        /// position - 1 when it overflows. Position 0 is never reset, so when it reaches
        /// dimensions[0] the while loop in Execute ends. Progress is reported each time index 1
        /// wraps, as the fraction of index 0 already done.
        /// </summary>
        private void incraseCoordinate(int[] coordinates, int[] dimensions, int position)
        {
            coordinates[position]++;
            if (coordinates[position]==dimensions[position])
            {
                if (position != 0)
                {
                    coordinates[position] = 0;
                    incraseCoordinate(coordinates, dimensions, position - 1);
                }
                if (position==1)
                {
                    ProgressInfo((float)coordinates[0]/(float)dimensions[0]);
                }
            }
        }

        public override void Execute()
        {
            if (paramChanged || !IsDataSame("Input array") || output == null)
            {
                FennoniaArray input = (FennoniaArray)GetInput("Input array");
                if (input.ElemType != typeof(Scalar))
                {
                    throw new FennoniaException(this, "ArrayDownsampler is only applicable to Scalar arrays");
                }
                int[] dimensions = input.Lengths;
                if (selectedDimension >= dimensions.Length)
                {
                    throw new FennoniaException(this, "Selected downsample dimension is lower than number of dimensions of input FennoniaArray.");
                }
                // Integer division drops the tail. A length of 10 with factor 3 gives 3 output
                // samples, which average inputs 0–2, 3–5 and 6–8, and sample 9 is never read.
                dimensions[selectedDimension] = dimensions[selectedDimension] / downsampleFactor;
                output = new FennoniaArray(input.ElemType, dimensions);
                int[] curPos = new int[dimensions.Length];
                int[] inPos = new int[dimensions.Length];
                while (curPos[0] < dimensions[0])
                {
                    Scalar sum = new Scalar(0);
                    inPos = (int[])curPos.Clone();
                    // Maps the output index to the first input of its run. For example, output
                    // index 4 with factor 3 reads inputs 12, 13 and 14.
                    inPos[selectedDimension] *= downsampleFactor;
                    for (int i=0;i<downsampleFactor;i++)
                    {
                        sum += (Scalar)input[inPos];
                        inPos[selectedDimension]++;
                    }
                    // Dividing the run's sum by the factor gives its mean.
                    output[curPos] = sum / (Scalar)(float)downsampleFactor;
                    incraseCoordinate(curPos, output.Lengths, output.Lengths.Length - 1);
                }
                SetOutput("Output array", output);
                paramChanged = false;
            }
            else
            {
                // Nothing changed, so the cached array is published again with the extra true
                // argument instead of being rebuilt.
                SetOutput("Output array", output, true);
            }
        }
    }
}
