using System.Linq;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Represets a topological information. Triangle, Line, Tetrahedron are its typical examples. Only instaces of this type are accepted by <see cref="UnstrGrid"/> as topological information.
    /// </summary>
    [DataObject("Represets a topological information. Triangle, Line, Tetrahedron are its typical examples. Only instaces of this type are accepted by UnstrGrid as topological information.")]
    public interface ICell : IDataObject
    {
        /// <summary>
        /// Gets a count of points
        /// </summary>
        int PointCount { get; }

        /// <summary>
        /// Gets or sets a point reference.
        /// </summary>
        /// <param name="index">Internal index of a point from a cell.</param>
        /// <returns>Gets or returns reference to specific point in the topology from a cell.</returns>
        int this[int index] { get; set; }
    }

}
