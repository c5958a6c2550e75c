/*
 * Adds a fixed set of allowed cell element types to the unstructured grid. Subclass constructors
 * fill eigCells, and the AddCells override rejects any array whose element type is not a key there
 * before the base checks run. DeepCopy builds the copy through the same AddCells, so the new
 * instance's own constructor must allow every cell type being copied.
 */
using System;
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
  /// <summary> 
  /// Specialization of  UnstrGrid. It contains a hash table 
  /// that represents a set of available cell types. For more details 
  /// see Mesh class.
  /// </summary>
  [DataObject("Specialization of  UnstrGrid. It contains a hash table " +
  "that represents a set of available cell types. For more details see Mesh class.")]
  public abstract class UnstrGridEigCell : UnstrGrid
  {

    #region Fields and properties

    /// <summary>
    /// Keys are cell Types and values go unread, so the table acts as a set. With no keys, every
    /// cell array is rejected.
    /// </summary>
    protected System.Collections.Hashtable eigCells = new System.Collections.Hashtable();

    /// <summary>
    /// Throws unless the element's exact runtime type is a key; it never returns false.
    /// </summary>
    private bool ElementSetCheck(int index, DataObject element)
    {
      if (!eigCells.ContainsKey(element.GetType()))
        throw new FennoniaException(this, element.GetType().FullName + " is not eigen cell for mesh where curent array is a cell array.");
      return true;
    }

    public override void AddCells(string cellId, UniformDataArray cells)
    {
      // Hashtable lookup compares Type objects, so a subclass of an allowed type is still
      // rejected.
      if (!eigCells.ContainsKey(cells.ElemType))
        throw new FennoniaException(this, "Given array of cell contains non eigen cells for UnstrGridEigCell (" +
          cells.ElemType.FullName + " is not eigen cells).");
      base.AddCells(cellId, cells);
      UpdateModificationTime();
    }

    #endregion

    #region IDataObject implementation



    /// <summary>
    /// Arrays are deep-copied, but the transform is assigned by reference, so the original and the
    /// copy share it. Points are set before point attributes so AddPointAttrs can compare counts.
    /// </summary>
    public override IDataObject DeepCopy()
    {
      UnstrGridEigCell output = (UnstrGridEigCell)Activator.CreateInstance(this.GetType());
      if (this.Transform != null)
        output.Transform = this.Transform;
      if (this.Points != null)
        output.Points = (UniformDataArray)this.Points.DeepCopy();
      output.libNames.AddRange(this.libNames);
      foreach (string cellId in this.GetCellIds())
      {
        UniformDataArray newCells = (UniformDataArray)this.GetCells(cellId).DeepCopy();
        output.AddCells(cellId, newCells);
        foreach (string cellAttrId in this.GetCellAttrsIds(cellId))
        {
          UniformDataArray attrs = (UniformDataArray)this.GetCellAttrs(cellId, cellAttrId).DeepCopy();
          output.AddCellAttrs(cellId, cellAttrId, attrs);
        }

      }
      foreach (string ptsAttrId in this.GetPointAttrsIds())
      {
        UniformDataArray attrs = (UniformDataArray)this.GetPointAttrs(ptsAttrId).DeepCopy();
        output.AddPointAttrs(ptsAttrId, attrs);
      }
      return output;
    }

    #endregion

    /// <summary>
    /// Leaves eigCells empty. A subclass must register its allowed types in its own constructor.
    /// </summary>
    public UnstrGridEigCell()
    {
      UpdateModificationTime();
    }
  }
}
