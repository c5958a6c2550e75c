//****************************************************************************
//* PointNDSource.cs
//*
//* Class is used to create a single PointND of any dimension, with coordinates
//* specified as a string param.
//****************************************************************************
using System;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization {
	/// <summary>
	/// A module that constructs a single PointND of any dimension. Use the Coords property
	/// to set the point coordinates.
	/// </summary>
	[ModuleInfo("Jan Novak", "A module that constructs a single PointND of any dimension. Use the Coords property "+
    "to set the point coordinates.", IconName = "PointNDSource.ico")]
    [PortInfo("Point", "Resulting PointND")]
    class PointNDSource : Module {
        private string coords = "0,0,0,0";
        /// <summary>
        /// Matches the default "0,0,0,0", so Execute works before Coords is ever set.
        /// </summary>
        private double[] coordsValues = new double[4];
        private bool paramsChanged = true;
        private PointND result;
         
        /// <summary>
        /// Coordinates of the point should be entered as a comma-separated list.
        /// </summary>
        [System.ComponentModel.Description("Coordinates of the point. Should be a comma separated list of floating "+
        "point numbers.")]
        public string Coords {
            get { return coords; }
            set { 
                try {
                    // An empty piece, as in "1,,2", fails to parse. Only FormatException is turned
                    // into FennoniaException; values parse with Globals.nfi regardless of the current
                    // culture.
                    string[] valuesStrings = value.Split(new Char[] { ',' });
                    double[] values = new double[valuesStrings.Length];
                    for (int i=0; i<valuesStrings.Length; i++) {
                        values[i] = Double.Parse(valuesStrings[i], Globals.nfi);
                    }
                    // Coords and the values are committed only after every piece parses.
                    coordsValues = values;
                    coords = value;
                    paramsChanged = true;
                } catch(FormatException) {
                    throw new FennoniaException(this, "PointND coordinats must be specified as "+
                        "comma-separated list of double values");
                }
            }
        }

        public PointNDSource() {
            AddOutPort("Point", typeof(PointND));
        }

        public override void Execute() {
            // This module has no inputs, so only a parameter change triggers a rebuild.
            if (paramsChanged) {
                result = new PointND(coordsValues);
                SetOutput("Point", result);
                paramsChanged = false;
            }
            else {
                SetOutput("Point", result, true);
            }            
        }
    }
}
