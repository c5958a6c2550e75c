/*
 * Defines grids that accept only certain cell types. Each constructor fills the inherited eigCells
 * table with the allowed types, and the inherited AddCells rejects any other element type.
 * TriangleStripMesh narrows that set to strips only and reads the strip array stored under the id
 * "TriangleStrip".
 */
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
  /// <summary> 
  /// Specialization of UnstrGrid. Can contain only Triangle, TriangleStrip, TriangleFan, 
  /// Line, PolyLine cells, Polygon. Attributes are not limited.
  /// </summary>
  [DataObject("Specialization of UnstrGrid. Can contain only Triangle, TriangleStrip, TriangleFan, " +
  "Line, PolyLine cells, Polygon. Attributes are not limited.")]
  public class Mesh : UnstrGridEigCell
  {

    #region Constructors

    public Mesh()
    {
      // The values stay null. Only the keys matter, as the set of element types that AddCells
      // accepts.
      eigCells.Add(typeof(Triangle), null);
      eigCells.Add(typeof(TriangleFan), null);
      eigCells.Add(typeof(TriangleStrip), null);
      eigCells.Add(typeof(Line), null);
      eigCells.Add(typeof(PolyLine), null);
      eigCells.Add(typeof(Polygon), null);
      UpdateModificationTime();
    }
    #endregion

    #region Virtual methods

    /// <summary>
    /// Puts the same array objects, not copies, into a new instance. Each cell array is added
    /// before its attributes because AddCellAttrs needs the cell id. Transform and user tags are
    /// not carried over, so the copy keeps the transform its constructor made.
    /// </summary>
    public override UnstrGrid ShallowCopy()
    {
      // Creates the grid's own type, so a TriangleMesh copies into a TriangleMesh.
      Mesh output = (Mesh)System.Activator.CreateInstance(this.GetType());
      if (this.Points != null)
        output.Points =  this.Points;
      System.Collections.Generic.ICollection<string> cellIds = this.GetCellIds();
      foreach (string cellId in cellIds)
      {
        output.AddCells(cellId, this.GetCells(cellId));
        System.Collections.Generic.ICollection<string> attrCellsIds = this.GetCellAttrsIds(cellId);
        foreach (string attrId in attrCellsIds)
        {
          output.AddCellAttrs(cellId, attrId, this.GetCellAttrs(cellId, attrId));
        }
      }
      System.Collections.Generic.ICollection<string> pointAttrsIds = this.GetPointAttrsIds();
      foreach (string id in pointAttrsIds)
      {
        output.AddPointAttrs(id, this.GetPointAttrs(id));
      }

      return output;
    }

    #endregion

  }



  public class TriangleStripMesh : Mesh
  {

    public TriangleStripMesh()
    {
      // The base constructor has already registered six types. Clearing them leaves TriangleStrip
      // as the only accepted type.
      eigCells.Clear();
      eigCells.Add(typeof(TriangleStrip), null);
      UpdateModificationTime();
    }

    /// <summary>
    /// Looks the array up by the id "TriangleStrip", not by type. A strip array stored under any
    /// other id is not found, and GetCells throws.
    /// </summary>
    public TriangleStrip GetTriangleStrip(int index)
    {
      return (TriangleStrip)GetCells("TriangleStrip")[index];
    }

    public int GetNTriangleStrips()
    {
      return GetCells("TriangleStrip").Count;
    }

  }
}
