using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Interface that represents an attribute of a point or a cell.
    /// </summary>
    [DataObject("Interface that represents an attribute of a point or a cell.")]
    public interface IAttribute : IDataObject
    {
    }
}
