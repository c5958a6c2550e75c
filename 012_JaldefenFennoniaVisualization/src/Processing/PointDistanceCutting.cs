/*
 * Adds to a regular 3D grid a point attribute holding each grid point's Euclidean distance from an
 * input 3D point, then passes the grid on. Execute recomputes only when an input changed or one of
 * the two attribute-name properties was set; otherwise it re-sends the cached grid. The attribute
 * named by PointAttributeName is used only for its lengths, which shape the new distance array.
 */
using Jaldefen.Fennonia.Numerics;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    [PortInfo("Output Grid", "Output RegGridND data"), 
    PortInfo("Input Grid", "Input RegGridND data"), 
    PortInfo("Input Point", "Input PointND (Size N=3 is needed) to calculate a distance")]
    public class PointDistanceCutting : Module
    {
        /// <summary>
        /// Last output grid, reused when nothing has changed.
        /// </summary>
        private RegGridND data;
        /// <summary>
        /// Set by either name setter and cleared after a recomputation, so a renamed attribute
        /// forces a new pass even with unchanged inputs.
        /// </summary>
        private bool paramsChanged;
        private string pointAttributesName = "Values";
        private string cuttingAttributesName = "CuttingValues";

        public PointDistanceCutting ()
        {
            AddInPort("Input Grid", typeof(RegGridND));
            AddInPort("Input Point", typeof(PointND));
            AddOutPort("Output Grid", typeof(RegGridND));
        }

        public override void Execute()
        {
            if (!IsAllDataSame() || paramsChanged)
            {
                RegGridND regGridND = (RegGridND)GetInput("Input Grid");
                // The distance attribute is added to the object returned by ShallowCopy, not to
                // the input grid object.
                data = regGridND.ShallowCopy();
                PointND input = (PointND)GetInput("Input Point");
                // Only three-component points are accepted because the distance uses exactly the
                // X, Y and Z differences.
                if (input.Length != 3)
                {
                    throw new FennoniaException(this, "Size N=3 of PointND is expected!");
                }
                FennoniaArray pointAttrs = data.GetPointAttrs(PointAttributeName);
                FennoniaArray cuttingAttrs = new FennoniaArray(typeof(Scalar), pointAttrs.Lengths);
                // The loops expect a three-dimensional attribute array and visit every [i, j, k]
                // index; progress is reported once per outer slice as i / lengths[0], from 0 up to
                // just below 1.
                int[] lengths = pointAttrs.Lengths;
                for (int i = 0; i < lengths[0]; i++)
                {
                    ProgressInfo(((float)i) / ((float)lengths[0]));
                    for (int j = 0; j < lengths[1]; j++)
                    {
                        for (int k = 0; k < lengths[2]; k++)
                        {
                            int[] indices = new int[] { i, j, k };
                            PointND point = data.GetPoint(indices);
                            double dx = point.Values[0] - input.Values[0];
                            double dy = point.Values[1] - input.Values[1];
                            double dz = point.Values[2] - input.Values[2];
                            // For a grid point (1, 2, 2) and input (0, 0, 0), distanceSquared is 9
                            // and the stored Scalar is 3.
                            double distanceSquared = ((dx * dx) + (dy * dy)) + (dz * dz);
                            cuttingAttrs.Array.SetValue(new Scalar(Math.Sqrt(distanceSquared)), indices);
                        }
                    }
                }
                // Stored under the CuttingAttributeName value.
                data.AddPointAttrs(cuttingAttributesName, cuttingAttrs);
                SetOutput("Output Grid", data, false);
                paramsChanged = false;
            }
            else
            {
                // Inputs and names unchanged: the cached grid is sent again with the flag set to
                // true.
                SetOutput("Output Grid", data, true);
            }
        }

        [Description("Set name of RegGridND point attribute. Default set to \"Values\"")]
        public string PointAttributeName
        {
            get
            {
                return pointAttributesName;
            }
            set
            {
                // Only the empty string is rejected; any other value replaces the name and marks
                // the module for recomputation.
                if (value == string.Empty)
                {
                    throw new FennoniaException(this, "Attribut property cannot be set to an empty string!");
                }
                pointAttributesName = value;
                paramsChanged = true;
            }
        }

        [Description("Set name of RegGridND attribute with cutting information. Default set to\"CuttingValues\"")]
        public string CuttingAttributeName
        {
            get
            {
                return cuttingAttributesName;
            }
            set
            {
                if (value == string.Empty)
                {
                    throw new FennoniaException(this, "Attribut property cannot be set to an empty string!");
                }
                cuttingAttributesName = value;
                paramsChanged = true;
            }
        }
    }
}
