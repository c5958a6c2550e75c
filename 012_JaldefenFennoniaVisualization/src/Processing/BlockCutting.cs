/*
 * Builds a small UnstrGrid box outline and publishes it on "Output", caching the grid between
 * runs. Execute places seven corner points at the block origin plus the width, height and depth
 * offsets. It then adds six triangle cells under the configured attribute name. The string
 * properties parse their text with the invariant culture and set paramsChanged, which tells the
 * next Execute to rebuild instead of resending the cache.
 */
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Globalization;
using Jaldefen.Fennonia.Core;
using System;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// Creates block from 2 surfaces (rectangles)
    /// </summary>
    [PortInfo("Output", "Output UnstrGrid block data")]
    public class BlockCutting : Module
    {
        /// <summary>
        /// Extent along y; width is the extent along x, and deeph is the extent along z, all
        /// defaulting to 0.5.
        /// </summary>
        double height = 0.5;
        double width = 0.5;
        double deeph = 0.5;
        string planeAttributesName = "Planes";
        /// <summary>
        /// Text form of the origin as the user typed it, returned unchanged by the getter;
        /// blockCoords holds the parsed x, y, z.
        /// </summary>
        string blockCoordsS = "0, 0, 0";
        double[] blockCoords = new double[3];
        UnstrGrid result;
        /// <summary>
        /// Starts false; the first build is triggered by result still being null.
        /// </summary>
        bool paramsChanged;

        public BlockCutting()
        {
            AddOutPort("Output", typeof(UnstrGrid));
        }

        public override void Execute()
        {
            if (result == null || paramsChanged)
            {
                result = new UnstrGrid();

                // Creates block
                UniformDataArray pts = new UniformDataArray(typeof(Point3D), 7);
                // Corners 0 to 3 lie on the z = origin plane and corners 4 to 6 on the z = origin
                // + deeph plane. Example: origin (1, 2, 3) with all sizes 0.5 puts corner 5 at
                // (1.5, 2, 3.5).
                pts[0] = new Point3D(blockCoords[0] + 0, blockCoords[1] + 0, blockCoords[2] + 0);
                pts[1] = new Point3D(blockCoords[0] + width, blockCoords[1] + 0, blockCoords[2] + 0);
                pts[2] = new Point3D(blockCoords[0] + 0, blockCoords[1] + height, blockCoords[2] + 0);
                pts[3] = new Point3D(blockCoords[0] + width, blockCoords[1] + height, blockCoords[2] + 0);
                pts[4] = new Point3D(blockCoords[0] + 0, blockCoords[1] + 0, blockCoords[2] + deeph);
                pts[5] = new Point3D(blockCoords[0] + width, blockCoords[1] + 0, blockCoords[2] + deeph);
                pts[6] = new Point3D(blockCoords[0] + 0, blockCoords[1] + height, blockCoords[2] + deeph);
                result.Points = pts;
                UniformDataArray cells = new UniformDataArray(typeof(Triangle), 6);
                // Each triangle uses three corners of one face: 0 on the front z plane, 1 on the
                // back z plane, 2 on the y = origin face, 3 on the top y face, 4 on the right x
                // face and 5 on the left x face.
                cells[0] = new Triangle(0, 1, 2);
                cells[1] = new Triangle(5, 4, 6);
                cells[2] = new Triangle(0, 4, 1);
                cells[3] = new Triangle(2, 3, 6);
                cells[4] = new Triangle(1, 5, 3);
                cells[5] = new Triangle(0, 2, 4);
                // The attribute name comes from PlaneAttributeName, so renaming it changes the key
                // under which downstream modules find these cells.
                result.AddCells(planeAttributesName, cells);

                // sets the port
                SetOutput("Output", result);
                this.paramsChanged = false;
            }
            else
            {
                // copies the cache
                SetOutput("Output", result, true);
            }
        }

        #region Properties

        [Description("Set name of RegGridND attribute with each plane information. Default set to" +
            "\"Planes\"")]
        public string PlaneAttributeName
        {
            get
            {
                return planeAttributesName;
            }
            set
            {
                // Only the empty string is rejected; any other name is accepted and marks the grid
                // for rebuilding.
                if (value == string.Empty)
                {
                    throw new FennoniaException(this, "Attribut property cannot be set to an empty string!");
                }
                planeAttributesName = value;
                paramsChanged = true;
            }
        }

        [Description("Coordinates of left buttom corner of block. Example: a, b, c where" +
            " a, b, c are floating point numbers.")]
        public string BlockCoordinations
        {
            get
            {
                return blockCoordsS;
            }
            set
            {
                try
                {
                    char[] splitChar = { ',' };
                    // Splits on commas only, so "1, 2.5, -3" gives three parts that are trimmed
                    // and parsed to 1, 2.5 and -3.
                    string[] splitted = value.Split(splitChar);
                    if (splitted.Length != 3)
                    {
                        throw new FennoniaException(this, "The plane is needed in correct" +
                            " form. Example: a, b, c where a, b, c are floating point numbers.");
                    }
                    double[] coords = new double[splitted.Length];
                    for (int i = 0; i < splitted.Length; i++)
                    {
                        coords[i] = double.Parse(splitted[i].Trim(), NumberFormatInfo.InvariantInfo);
                    }
                    // Both fields change only after all three parts parse, so a bad value leaves
                    // the previous origin and text in place.
                    blockCoords = coords;
                    blockCoordsS = value;
                    paramsChanged = true;
                }
                catch (FormatException)
                {
                    throw new FennoniaException(this, "The plane is needed in correct" +
                        " form. Example: a, b, c where a, b, c are floating point numbers.");
                }
            }
        }

        [Description("Set height of block. Default set to \"0.5\"")]
        public string Height
        {
            get
            {
                return height.ToString(NumberFormatInfo.InvariantInfo);
            }
            set
            {
                try
                {
                    // Negative sizes parse and are used as given, which places corners on the
                    // other side of the origin.
                    this.height = double.Parse(value.Trim(), NumberFormatInfo.InvariantInfo);
                    paramsChanged = true;
                }
                catch (FormatException)
                {
                    throw new FennoniaException(this, "The number is needed in correct form. Example: -5.2");
                }
            }
        }

        [Description("Set width of block. Default set to \"0.5\"")]
        public string Width
        {
            get
            {
                return width.ToString(NumberFormatInfo.InvariantInfo);
            }
            set
            {
                try
                {
                    this.width = double.Parse(value.Trim(), NumberFormatInfo.InvariantInfo);
                    paramsChanged = true;
                }
                catch (FormatException)
                {
                    throw new FennoniaException(this, "The number is needed in correct form. Example: -5.2");
                }
            }
        }

        [Description("Set deeph of block. Default set to \"0.5\"")]
        public string Deeph
        {
            get
            {
                return deeph.ToString(NumberFormatInfo.InvariantInfo);
            }
            set
            {
                try
                {
                    this.deeph = double.Parse(value.Trim(), NumberFormatInfo.InvariantInfo);
                    paramsChanged = true;
                }
                catch (FormatException)
                {
                    throw new FennoniaException(this, "The number is needed in correct form. Example: -5.2");
                }
            }
        }

        #endregion
    }
}
