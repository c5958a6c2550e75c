/*
 * Turns one cell attribute of a RegGrid2D into a bitmap and shows it in a dialog on a new thread.
 * ColorRGBA cells are copied as they are; Scalar cells are scaled linearly to grey levels between
 * their minimum and maximum. The bitmap is rebuilt only when the attribute name changed, no bitmap
 * exists yet or the input changed, but each Execute opens a new window regardless.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Renderers
{
    [PortInfo("Input", "RegGrid2D to render.")]
    public class RegGrid2DRenderer : Module
    {
        private RegGrid2DRendererPanel panel;
        private string attrName = "values";
        /// <summary>
        /// Starts true so the first Execute builds the bitmap.
        /// </summary>
        private bool paramsChanged = true;
        private Bitmap bmp;

        public RegGrid2DRenderer()
        {
            AddInPort("Input", typeof(RegGrid2D));
        }

        [Description("Name of the cell attribute to be displayed. Must be present in input"
            + " RegGrid2D and must be of Scalar or ColorRGBA type.")]
        public string AttrName
        {
            get { return attrName; }
            set
            {
                if (value != "")
                {
                    attrName = value;
                    paramsChanged = true;
                }
                else
                    throw new FennoniaException(this, "Input attribute name cannot be an empty string.");
            }
        }

        public override void Execute()
        {
            RegGrid2D regGrid;
            UniformDataArray2D attr;

            if (paramsChanged || bmp == null || !IsDataSame("Input"))
            {
                regGrid = (RegGrid2D)GetInput("Input");
                attr = regGrid.GetCellAttrs(attrName);

                if (attr.ElemType == typeof(ColorRGBA))
                {
                    //ColorRGBA
                    bmp = new Bitmap(regGrid.Width, regGrid.Height);
                    // Bitmap x runs over the width and y over the height, while the attribute is
                    // indexed [height, width], hence attr[j, i].
                    for (int i = 0; i < regGrid.Width; i++)
                        for (int j = 0; j < regGrid.Height; j++)
                            bmp.SetPixel(i, j, (Color)(ColorRGBA)attr[j, i]);
                    paramsChanged = false;
                }
                else if (attr.ElemType == typeof(Scalar))
                {
                    //Scalars
                    double minVal = double.MaxValue;
                    // The first pass finds the value range used for scaling.
                    double maxVal = double.MinValue;
                    for (int i = 0; i < regGrid.Width; i++)
                    {
                        for (int j = 0; j < regGrid.Height; j++)
                        {
                            double val = (double)(Scalar)attr[j, i];
                            if (val < minVal)
                                minVal = val;
                            if (val > maxVal)
                                maxVal = val;
                        }
                    }

                    double range = maxVal - minVal;
                    // A constant attribute would divide by zero; with range 1 every pixel becomes
                    // black, since each value equals minVal.
                    if (range == 0)
                        range = 1;

                    bmp = new Bitmap(regGrid.Width, regGrid.Height);

                    for (int i = 0; i < regGrid.Width; i++)
                    {
                        for (int j = 0; j < regGrid.Height; j++)
                        {
                            // With minimum 0 and maximum 10, a value of 5 gives 5 / 10 * 255 =
                            // 127.5, truncated to grey level 127.
                            int color = (int)(float)((((Scalar)attr[j, i]) - minVal) / range
                                * 255f);
                            bmp.SetPixel(i, j, Color.FromArgb(color, color, color));
                        }
                    }
                    paramsChanged = false;
                }
                else
                    throw new FennoniaException(this, "Input attribute must be UniformDataArray2D of either"
                        + " ColorRGBA or Scalar values.");
            }

            // Each window gets its own clone, so a later rebuild of bmp does not change an image
            // already on screen; ShowDialog blocks only the new thread.
            Thread thr = new Thread(new ParameterizedThreadStart(RunRenderer));
            thr.Start(bmp.Clone());
        }

        private void RunRenderer(object image)
        {
            panel = new RegGrid2DRendererPanel((Bitmap)image);
            panel.ShowDialog();
        }

        /// <summary>
        /// Shows the cached bitmap on the calling thread, without cloning it.
        /// </summary>
        public void RunRenderer()
        {
            RunRenderer(bmp);
        }
    }
}
