using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
  /// <summary>
  /// Specialization of Mesh. Can contain only Triangle cells. Attributes are not limited.
  /// </summary>
  [DataObject("Specialization of Mesh. Can contain only Triangle cells. Attributes are not limited.")]
  public class TriangleMesh : Mesh
  {
    public TriangleMesh()
    {
      // Replaces the Mesh cell set, so this mesh accepts triangles only.
      eigCells.Clear();
      eigCells.Add(typeof(Triangle), null);
      UpdateModificationTime();
    }
  }
}
