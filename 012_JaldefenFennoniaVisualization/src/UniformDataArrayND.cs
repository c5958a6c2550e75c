using System;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Represents an N-dimensional array of data objects of one type, as GridND holds its
    /// attributes.
    /// </summary>
    [DataObject("Represents an N-dimensional array of data objects of one type.")]
    public class UniformDataArrayND : FennoniaArray
    {
        public UniformDataArrayND()
        {
            UpdateModificationTime();
        }

        /// <summary>
        /// Creates an array of the given element type with the given dimension lengths.
        /// </summary>
        public UniformDataArrayND(Type type, params int[] lengths)
            : base(type, lengths)
        {
            UpdateModificationTime();
        }
    }
}
