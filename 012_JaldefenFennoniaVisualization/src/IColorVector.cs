using System;
using System.Linq;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Interface that represents a color vector.
    /// </summary>
    [DataObject("Interface that represents a color vector.")]
    public interface IColorVector: IDataObject
    {
        /// <summary>
        /// Gets an item from a color vector.
        /// </summary>
        Byte this[int index] { get; set; }


        /// <summary>
        /// Gets a length of a color vector.
        /// </summary>
        int Length { get; }
    }
}
