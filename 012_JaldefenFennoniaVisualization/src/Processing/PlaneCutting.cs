/*
 * Adds a scalar point attribute to a 3-D regular grid holding, for each grid point, the value of a
 * plane equation at that point. The plane comes from three input points when all three are
 * present, and otherwise from the Plane property's a,b,c,d coefficients. The result is zero on the
 * plane, and its sign shows the side. Work is done only when an input changed or a property set
 * paramsChanged; otherwise the previous grid is resent.
 */
#region Using directives

using System;
using Jaldefen.Fennonia.Core;

#endregion

namespace Jaldefen.Fennonia.Visualization.Processing
{
    [PortInfo("Input Grid", "Input RegGridND data")]
    [PortInfo("Output Grid", "Output RegGridND data")]
    [PortInfo("Input Point3", "Third Input PointND (Size N=3 is needed) to calculate a distance (CCW orientation of points)")]
    [PortInfo("Input Point1", "First Input PointND (Size N=3 is needed) to calculate a distance (CCW orientation of points)")]
    [PortInfo("Input Point2", "Second Input PointND (Size N=3 is needed) to calculate a distance (CCW orientation of points)")]

    public class PlaneCutting : Module
    {
        /// <summary>
        /// Holds the shallow copy that received the cutting attribute, so the unchanged branch can
        /// resend it.
        /// </summary>
        RegGridND data;
        /// <summary>
        /// Set by the property setters and cleared after a recompute, so a property change forces a
        /// new pass even when the inputs are the same.
        /// </summary>
        bool paramsChanged;
        string pointAttributesName = "Values";
        string cuttingAttributesName = "CuttingValues";
        string plane;
        double[] planeCoords;

        public PlaneCutting() : base()
        {
            AddInPort("Input Grid", typeof(RegGridND));
            AddInPort("Input Point1", typeof(PointND), false);
            AddInPort("Input Point2", typeof(PointND), false);
            AddInPort("Input Point3", typeof(PointND), false);
            AddOutPort("Output Grid", typeof(RegGridND));

        }

        public override void Execute()
        {
            if ((!IsAllDataSame()) || paramsChanged)
            {
                data = (RegGridND)GetInput("Input Grid");

                // The new attribute is added to the copy returned by ShallowCopy, not to the grid
                // object received on the input port.
                data = data.ShallowCopy();

                PointND point1, point2, point3;
                point1 = new PointND();
                point2 = new PointND();
                point3 = new PointND();

                // Each connected point must have exactly 3 coordinates. The length is checked
                // before any point is used.
                if (GetInput("Input Point1") != null)
                {
                    point1 = (PointND)GetInput("Input Point1");
                    if (point1.Length != 3)
                    {
                        throw new FennoniaException(this, "Size N=3 of PointND 1 is expected!");
                    }
                }
                if (GetInput("Input Point2") != null)
                {
                    point2 = (PointND)GetInput("Input Point2");
                    if (point2.Length != 3)
                    {
                        throw new FennoniaException(this, "Size N=3 of PointND 2 is expected!");
                    }
                }
                if (GetInput("Input Point3") != null)
                {
                    point3 = (PointND)GetInput("Input Point3");
                    if (point3.Length != 3)
                    {
                        throw new FennoniaException(this, "Size N=3 of PointND 3 is expected!");
                    }
                }
                FennoniaArray attributes = data.GetPointAttrs(PointAttributeName);
                FennoniaArray attributesNew = new FennoniaArray(typeof(Numerics.Scalar),attributes.Lengths);

                // If any one point is missing, all the points are ignored and the plane
                // coefficients from the Plane property are used, which then must have been set.
                if (GetInput("Input Point1") == null || GetInput("Input Point2") == null || GetInput("Input Point3") == null)
                {
                    if (planeCoords == null)
                    {
                        throw new FennoniaException(this, "All points or plane coordinates must be set!");
                    }

                    // Both loops index the first three entries of Lengths, so the attribute array
                    // must be 3-D. Progress is reported once per value of the first index.
                    int[] newLengths = attributes.Lengths;
                    for (int i = 0; i < newLengths[0]; i++)
                    {
                        ProgressInfo(i / (float)newLengths[0]);

                        for (int j = 0; j < newLengths[1]; j++)
                        {
                            for (int k = 0; k < newLengths[2]; k++)
                            {
                                int[] indeces = new int[3] { i, j, k };
                                PointND point = data.GetPoint(indeces);
                                // Evaluates a*x + b*y + c*z + d. This is a true distance only if
                                // (a, b, c) has unit length.
                                double value = planeCoords[0] * point.Values[0] + planeCoords[1] * point.Values[1] + planeCoords[2] * point.Values[2] + planeCoords[3];
                                attributesNew.Array.SetValue(new Numerics.Scalar(value), indeces);

                            }
                        }
                    }
                }
                else
                {
                    // Rejects repeated points, because the coefficients below would all become
                    // zero and every value would be 0.
                    if (point1.Equals(point2) ||
                        point1.Equals(point3) ||
                        point2.Equals(point3))
                    {
                        throw new FennoniaException(this, "Any Point generated the plane cannot be the same like any other!");
                    }

                    /************ calculating poloha  ***********/
                    double[] parameters = new double[4];

                    // These are 2x2 minors built from points 2 and 3. With point 1 they expand the
                    // 4x4 determinant of rows (x, y, z, 1), p1, p2, p3 into plane coefficients.
                    double mp1mp2_1 = point2.Values[0] * point3.Values[1] - point2.Values[1] * point3.Values[0];
                    double mp1mp2_2 = point2.Values[0] * point3.Values[2] - point2.Values[2] * point3.Values[0];
                    double mp1mp2_3 = point2.Values[0] - point3.Values[0];
                    double mp1mp2_4 = point2.Values[1] * point3.Values[2] - point2.Values[2] * point3.Values[1];
                    double mp1mp2_5 = point2.Values[1] - point3.Values[1];
                    double mp1mp2_6 = point2.Values[2] - point3.Values[2];
                    // Worked case: p1 (0,0,0), p2 (1,0,0) and p3 (0,1,0) give a = 0, b = 0, c = -1
                    // and d = 0. The values are then -z, so the point (0,0,2) gets -2.
                    parameters[0] = -(point1.Values[1] * mp1mp2_6 - point1.Values[2] * mp1mp2_5 + mp1mp2_4);
                    parameters[1] = point1.Values[0] * mp1mp2_6 - point1.Values[2] * mp1mp2_3 + mp1mp2_2;
                    parameters[2] = -(point1.Values[0] * mp1mp2_5 - point1.Values[1] * mp1mp2_3 + mp1mp2_1);
                    parameters[3] = (point1.Values[0] * mp1mp2_4 - point1.Values[1] * mp1mp2_2 + point1.Values[2] * mp1mp2_1);

                    /************ calculating distance ***********/

                    int[] newLengths = attributes.Lengths;
                    for (int i = 0; i < newLengths[0]; i++)
                    {
                        ProgressInfo(i / (float)newLengths[0]);

                        for (int j = 0; j < newLengths[1]; j++)
                        {
                            for (int k = 0; k < newLengths[2]; k++)
                            {
                                int[] indeces = new int[3] { i, j, k };
                                PointND point = data.GetPoint(indeces);
                                // The value is the negated determinant, proportional to the signed
                                // distance, with the cross product length of the point differences
                                // as the scale factor.
                                double value = point.Values[0] * parameters[0] + point.Values[1] * parameters[1] + point.Values[2] * parameters[2] + parameters[3];
                                attributesNew.Array.SetValue(new Numerics.Scalar(value), indeces);

                            }
                        }
                    }
                }
                // Stored under CuttingAttributeName next to the source attribute, which is read
                // from PointAttributeName.
                data.AddPointAttrs(cuttingAttributesName, attributesNew);

                this.SetOutput("Output Grid", data, false);
                paramsChanged = false;
            }

            else
            {
                // The cached copy is resent with true, which is valid only after one full run has
                // filled data.
                SetOutput("Output Grid", data, true);
            }
        }
        [System.ComponentModel.Description("Set name of RegGridND point attribute. Default set to \"Values\"")]
        public string PointAttributeName
        {
            get
            {
                return pointAttributesName;
            }
            set
            {
                // Only the exact empty string is rejected. Any other value marks the parameters as
                // changed, even if it is the same name.
                if (value == string.Empty)
                    throw new FennoniaException(this, "Attribut property cannot be set to an empty string!");
                else
                {
                    pointAttributesName = value;
                    paramsChanged = true;
                }
            }
        }

        [System.ComponentModel.Description("Set name of RegGridND attribute with cutting information. Default set to\"CuttingValues\"")]
        public string CuttingAttributeName
        {
            get
            {
                return cuttingAttributesName;
            }
            set
            {
                if (value == string.Empty)
                    throw new FennoniaException(this, "Attribut property cannot be set to an empty string!");
                else
                {
                    cuttingAttributesName = value;
                    paramsChanged = true;
                }
            }
        }

        [System.ComponentModel.Description("Plane coordinates. The plane is needed in implicit form (a.x + b.y + c.z + d = 0). Example: a,b,c,d")]
        public string Plane
        {
            get
            {
                return plane;

            }
            set
            {
                // An empty or null value is ignored, and the previous plane and coefficients stay
                // in effect.
                if (value == null || value.Equals(""))
                {
                    return;
                }
                try
                {
                    string[] result = value.Split(',');
                    // The comma is the field separator, so "1, 0, 0, -2" is valid but a decimal
                    // comma such as "1,5" changes the field count. A wrong count throws before
                    // planeCoords is touched.
                    if (result.Length != 4)
                    {
                        throw new FennoniaException(this, "The plane is needed in implicit form (a.x + b.y + c.z + d = 0). Example: a, b, c, d where a, b, c, d are 4 floating point numbers.");
                    }
                    planeCoords = new double[result.Length];
                    for (int i = 0; i < result.Length; i++)
                    {
                       // Parsed with the invariant culture, so '.' is always the decimal point.
                       planeCoords[i] = double.Parse(result[i].Trim(), System.Globalization.NumberFormatInfo.InvariantInfo);
                    }
                    plane = value;
                    paramsChanged = true;
                }
                catch (FormatException)
                {
					// A number that cannot be parsed clears the coefficients. A later Execute
					// without all three points then throws instead of using a partly filled array.
					planeCoords = null;
					throw new FennoniaException(this, "Plane coordinats must be in specified implicit form(a.x + b.y + c.z + d = 0). Example: a, b, c, d where a, b, c, d are 4 floating point numbers.");
                }
            }
        }
    }
}
