using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Interface that represents neighbors of a point or a cell.
    /// </summary>
    [DataObject("Interface that represents neighbors of a point or a cell.")]
    public interface INeighbor : IDataObject
    {
    }
}
