using System.Drawing.Design;
using Jaldefen.Fennonia.Core;
using OpenDicom.DataStructure.DataSet;
using OpenDicom.Registry;

namespace Jaldefen.Fennonia.Visualization.Sources
{
    /// <summary>
    /// Enumeration that represents axis.
    /// </summary>
    public enum Axis
    {
        /// <summary>
        /// Declared in X, Y, Z order, so the values 0, 1, 2 follow the usual coordinate index.
        /// </summary>
        X,
        Y,
        Z
    }

    /// <summary>
    /// Enumeration that represents a unit of an angle.
    /// </summary>
    public enum AngleUnits { Radians, Degrees };
}
