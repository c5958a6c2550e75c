//****************************************************************************
//*  VisRegGrid2DRenderer.cs
//*
//* Module that renders images from RegGrid2D grids (pictures). User can select
//* to render image of ColorRGBA or of scalar data.
//****************************************************************************
using Jaldefen.Fennonia.Core;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization.Renderers;

namespace Jaldefen.Fennonia.Visualization {
    /// <summary>
    /// Module for rendering of RegGrid2D (essentially picture).
    /// The user may choose which cell attribute to display (the
    /// AttrName property). Attributes of Scalar and ColorRGBA type
    /// may be used. When Scalar values are drawn, then values are
    /// normalized so that the whole white->black scale is used in the
    /// image.
    /// </summary>
    [PortInfo("Input", "RegGrid2D to render.")]
    [ModuleInfo("Petr Dvorak, Jan Novak", "Module for rendering of RegGrid2D (essentially picture). The user may choose "
        + "which cell attribute to display (the AttrName property). Attributes of Scalar and ColorRGBA type"
        + " may be used. When Scalar values are drawn, then values are normalized so that the whole white->black scale is used in"
        + " the image.", Assemblied = "2004-09-07", IconName = "RegGrid2DRenderer.ico")]
    public class RegGrid2DRenderer : Module {
       
        private bool paramsChanged = true;
        /// <summary>
        /// "values" is the default name; the setter never allows an empty name.
        /// </summary>
        private string attrName = "values";

        private RegGrid2DRendererPanel panel;

        private Bitmap bmp;

        /// <summary>
        /// The cell attribute of RegGrid2D to be displayed.
        /// </summary>
        [System.ComponentModel.Description("Name of the cell attribute to be displayed. Must be present in input RegGrid2D" +
            " and must be of Scalar or ColorRGBA type.")]
        public string AttrName {
            get {
                return attrName;
            }
            set {
                if (value != "")
                {
                    attrName = value;
                    paramsChanged = true;
                    return;
                }
                
                throw new FennoniaException(this, "Input attribute name cannot be an empty string.");
            }
        }

        public RegGrid2DRenderer() {
            AddInPort("Input",typeof(RegGrid2D));
        }

        /// <summary>
        /// Execute. Creates the display panel and fills it with the data.
        /// </summary>
        public override void Execute() {


            // Only the Input port is compared here. The bitmap is rebuilt when the attribute name
            // changed or no bitmap exists yet.
            if (paramsChanged || bmp==null || !IsDataSame("Input")) {
                RegGrid2D grid = (RegGrid2D) GetInput ("Input");
                
                UniformDataArray2D attr = grid.GetCellAttrs(attrName);

                // Create attribute array
                if (attr.ElemType == typeof(ColorRGBA))
                {
                    bmp = new Bitmap(grid.Width, grid.Height);
                    for (int i = 0; i < grid.Width; i++)
                    {
                        for (int j = 0; j < grid.Height; j++)
                        {
                            // The attribute is indexed [row, col], while the bitmap takes (x, y),
                            // hence attr[j, i].
                            bmp.SetPixel(i, j, (Color)(ColorRGBA)attr[j, i]);
                        }
                    }
                    paramsChanged = false;
                }
                else if (attr.ElemType == typeof(Scalar))
                {
                    // The first pass finds the range so the second pass can stretch it across
                    // 0..255.
                    double min = double.MaxValue, max = double.MinValue, f;
                    for (int i = 0; i < grid.Width; i++)
                    {
                        for (int j = 0; j < grid.Height; j++)
                        {
                            f = (double)(Scalar)attr[j, i];
                            if (f < min)
                                min = f;
                            if (f > max)
                                max = f;
                        }
                    }
                    bmp = new Bitmap(grid.Width, grid.Height);
                    for (int i = 0; i < grid.Width; i++)
                    {
                        for (int j = 0; j < grid.Height; j++)
                        {
                            // A constant field has max equal to min and is drawn all black. For
                            // example, with min 2 and max 6, the value 4 gives gray 127.
                            int a = (max > min) ? (int)(((double)(Scalar)attr[j, i] - min) / (max - min) * 255) : 0;
                            bmp.SetPixel(i, j, Color.FromArgb(a,a,a));
                        }
                    }
                    paramsChanged = false;
                }
                else
                {
                    throw new FennoniaException(this, "Input attribute must be UniformDataArray2D of either ColorRGBA or Scalar values.");
                }
            }
            // The panel is shown modally on its own thread so Execute returns at once. Each call
            // opens another window.
            Thread t = new Thread(new ParameterizedThreadStart(RunRenderer));
            t.Start(bmp.Clone());
        }

        private void RunRenderer(object image) {
            // Rendering itself is implemented in RegGrid2DRendererPanel
            panel = new RegGrid2DRendererPanel((Bitmap)image);
            panel.ShowDialog();
        }
        /// <summary>
        /// Shows the panel
        /// </summary>
        public void RunRenderer() {
            RunRenderer(bmp);
        }
    }
}
