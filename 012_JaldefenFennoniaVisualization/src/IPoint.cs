using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Interface of a point of any dimension. UnstrGrid accepts only points of this type.
    /// </summary>
    [DataObject("Interface of a point of any dimension.")]
    public interface IPoint : IDataObject
    {
        /// <summary>
        /// Gets a coordinate of the point.
        /// </summary>
        double this[int index] { get; set; }

        /// <summary>
        /// Gets a dimension of the point.
        /// </summary>
        int Length { get; }
    }
}
