using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Interface that represents a normal.
    /// </summary>
    [DataObject("Interface that represents a normal.")]
    public interface INormal : IDataObject
    {
    }
}
