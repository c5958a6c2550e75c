namespace Jaldefen.Fennonia.Visualization
{
    using Jaldefen.Fennonia.Core;
    using Jaldefen.Fennonia.Numerics;

    /// <summary>
    /// Transform axis.
    /// </summary>
    public enum Axis
    {
        /// <summary>
        /// X axis
        /// </summary>
        X = 0,

        /// <summary>
        /// Y axis
        /// </summary>
        Y = 1,

        /// <summary>
        /// Z axis
        /// </summary>
        Z = 2
    };

    /// <summary>
    /// Transform operation.
    /// </summary>
    public enum TransformOperation
    {
        /// <summary>
        /// Replace operation
        /// </summary>
        Replace = 0,

        /// <summary>
        /// Multiply operation
        /// </summary>
        Multiply = 1
    };

    /// <summary>
    /// Angle units used for rotation.
    /// </summary>
    public enum AngleUnits
    {
        /// <summary>
        /// Radians
        /// </summary>
        Radians = 0,

        /// <summary>
        /// Degrees
        /// </summary>
        Degrees = 1
    };
}
