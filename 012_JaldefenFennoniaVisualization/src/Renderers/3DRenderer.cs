namespace Jaldefen.Fennonia.Visualization.Renderers
{
    /// <summary>
    /// Enumeration for getting index of a cooridenate to which to specified one belongs to.
    /// </summary>
    public enum Plane
    {
        /// <summary>
        /// Each value is the index of the coordinate axis normal to the plane: YZ is 0 (X), XY is 2
        /// (Z).
        /// </summary>
        YZ = 0,
        XZ = 1,
        XY = 2
    }

    /// <summary>
    /// Enumeration of a data type.
    /// </summary>
    public enum ValueDataType
    {
        Integer,
        Scalar
    }
}
