#region Using

using Jaldefen.Fennonia.Core;

#endregion

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// This is a base class for all strucutured datatypes.
    /// </summary>
    [DataObject("Base class for all strucutured datatypes.")]
    public abstract class StructGrid : DataSet
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public StructGrid()
            : base()
        {
            // Sets the modification time when the object is created, so a new grid is never seen
            // as unchanged.
            UpdateModificationTime();
        }//constructor
    }//class StructGrid
}//namespace Jaldefen.Fennonia.Visualization
