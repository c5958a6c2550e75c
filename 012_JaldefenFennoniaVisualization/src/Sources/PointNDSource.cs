/*
 * Emits a PointND built from a comma-separated coordinate string; a new point is created only
 * after Coords changes, otherwise the previous one is re-sent flagged as unchanged.
 */
using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using System;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Visualization.Sources
{
    [PortInfo("Point", "Resulting PointND")]
    class PointNDSource : Module
    {
        PointND result;

        [Description("Coordinates of the point. Should be a comma separated list of floating"
            + " point numbers.")]
        public string Coords
        {
            get { return coords; }
            set
            {
                try
                {
                    // Every part is parsed into a local array first, so a bad entry leaves the
                    // previous coordinates in place; "1.5,2,3" gives a three-component point. Only
                    // a FormatException is turned into a FennoniaException.
                    string[] coordsValuesStr = value.Split(',');
                    double[] values = new double[coordsValuesStr.Length];
                    for (int i = 0; i < coordsValuesStr.Length; i++)
                        values[i] = double.Parse(coordsValuesStr[i], Globals.nfi);
                    coordsValues = values;
                    coords = value;
                    paramsChanged = true;
                }
                catch (FormatException)
                {
                    throw new FennoniaException(this, "PointND coordinats must be specified as comma-separated"
                            + " list of double values");
                }
            }
        }
        /// <summary>
        /// The default gives a four-component point at the origin.
        /// </summary>
        string coords = "0,0,0,0";
        double[] coordsValues = new double[4];

        /// <summary>
        /// Starts true so the first Execute creates a point.
        /// </summary>
        bool paramsChanged = true;

        public PointNDSource()
        {
            AddOutPort("Point", typeof(PointND));
        }

        public override void Execute()
        {
            if(paramsChanged)
            {
                result = new PointND(coordsValues);
                SetOutput("Point", result);
                paramsChanged = false;
            }
            else
            {
                SetOutput("Point", result, true);
            }
        }
    }
}
