/*
 * Convolves the red, green and blue channels of an image's ColorRGBA cell attributes with a
 * square, odd-sized mask and publishes a new grid of the same size. The constructor registers the
 * Mask and Image inputs and the Result output by name, and Execute reads them by the same names
 * and casts them to the registered types, so names and types must stay in step. Alpha is not
 * accumulated.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Examples
{
    /// <summary>
    /// Module performing convolution of an image with a supplied mask.
    /// </summary>
    [PortInfo("Result", "Resulting image.")]
    [PortInfo("Image", "An image, with which a convolution going to be performed.")]
    [PortInfo("Mask", "Input convolution mask.")]
    public class Convolution : Module
    {
        /// <summary>
        /// Initializes an instance of the module.
        /// </summary>
        public Convolution()
            : base()
        {
            this.AddInPort("Mask", typeof(UniformDataArray2D));
            this.AddInPort("Image", typeof(RegGrid2D));

            this.AddOutPort("Result", typeof(RegGrid2D));
        }

        /// <summary>
        /// Performs the convolution operation.
        /// </summary>
        public override void Execute()
        {
            UniformDataArray2D mask = (UniformDataArray2D)this.GetInput("Mask");
            RegGrid2D image = (RegGrid2D)this.GetInput("Image");

            // The result grid takes the input's dimensions, and its colour array is registered
            // under the same ColorRGBA type name that the input colours are read from.
            RegGrid2D res = new RegGrid2D(image.Height, image.Width);
            UniformDataArray2D input = image.GetCellAttrs(typeof(ColorRGBA).Name);
            UniformDataArray2D output = new UniformDataArray2D(
                typeof(ColorRGBA), image.Height, image.Width);
            res.AddCellAttrs(typeof(ColorRGBA).Name, output);

            // Check the mask size.
            if (mask.Width != mask.Height || mask.Width % 2 != 1)
                throw new FennoniaException(this, "Incorrect mask format.");

            // Half of the mask size.
            int hsize = mask.Width / 2;

            // Pixel coordinates.
            int px;
            int py;

            // Tmp variables.
            ColorRGBA inPixel;
            float val;
            float red = 0;
            float gre = 0;
            float blu = 0;

            for (int i = 0; i < image.Width; i++)
            {
                for (int j = 0; j < image.Height; j++)
                {
                    // The accumulators are cleared for each pixel, otherwise the sums would carry
                    // over from the previous pixel.
                    red = gre = blu = 0;

                    for (int x = 0; x < mask.Width; x++)
                        for (int y = 0; y < mask.Height; y++)
                        {
                            // Pixel coordinates.
                            px = i + x - hsize;
                            py = j + y - hsize;

                            // Skip pixels outside the image.
                            if (px < 0 || px >= image.Width) continue;
                            // Taps that fall outside the image are dropped, not clamped, so border
                            // sums use fewer weights: at i = 0 with a 3x3 mask the whole x = 0
                            // column is skipped.
                            if (py < 0 || py >= image.Height) continue;

                            // Pixel value.
                            inPixel = (ColorRGBA)input[py, px];
                            // Mask value.
                            val = (float)(Scalar)mask[x, y];

                            red += inPixel.RedF * val;
                            gre += inPixel.GreenF * val;
                            blu += inPixel.BlueF * val;
                        }

                    // Set the output
                    output[j, i] = new ColorRGBA(red, gre, blu);
                }
            }

            // Set module's output.
            this.SetOutput("Result", res);
        }
    }
}
