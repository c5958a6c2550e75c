/*
 * Holds an unstructured grid: one point array, named cell arrays, named point attribute arrays,
 * per-cell-array attribute arrays, a transform and a cached bounding box. The Add and Remove
 * methods check ids and counts, keep the cell and cell-attribute tables keyed alike, and call
 * UpdateModificationTime. WriteData and ReadData move the grid through an "unstructuredgrid" XML
 * element; the order of the write is what lets the read rebuild the grid. DeepCopy copies every
 * array, while ShallowCopy shares them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
  /// <summary> 
  /// Base class of the most general data type in Visualization library. <br/>
  /// It consists of explicit arrays of points, cells, attributes.<br/>
  /// Points are stored in one UniformDataArray. Thence it follows only one type of points is allowed. <br/>
  /// Cells are stored in table of UniformDataArray. Thus there is possible to store 
  /// arbitrary number of cells of different types. Each cell array is identified by a
  /// string ID. (Have to be unique in frame of one instance of UnstrGrid.)<br/>
  /// Attribute arrays (uniform) are associated with points and cells array. Each cell or
  /// point array can have arbitrary number of attribute arrays. Attribute arrays are 
  /// identified by a string ID. (Similar to cell arrays)
  /// </summary>
  [DataObject("Base class of the most general data type in Visualization library. <br></br>" +
  "It consists of explicit arrays of points, cells, attributes.<br></br>" +
  "Points are stored in one UniformDataArray. Thence it follows only one type of points is allowed. <br></br>" +
  "Cells are stored in table of UniformDataArray. Thus there is possible to store " +
  "arbitrary number of cells of different types. Each cell array is identified by a " +
  "string ID. (Have to be unique in frame of one instance of UnstrGrid.)<br></br>" +
  "Attribute arrays (uniform) are associated with points and cells array. Each cell or " +
  "point array can have arbitrary number of attribute arrays. Attribute arrays are " +
  "identified by a string ID. (Similar to cell arrays)")]
  public class UnstrGrid : DataSet
  {

    #region Fields and properties

    /// <summary>
    /// Assigned through the Points setter, which checks the element type. DeepCopy alone sets this
    /// field directly.
    /// </summary>
    private UniformDataArray points;
    /// <summary>
    /// Keyed by cell id. AddCells and RemoveCells change this table and cellAttrs together, so both
    /// always hold the same keys.
    /// </summary>
    private Dictionary<string, UniformDataArray> cells = new Dictionary<string, UniformDataArray>();
    private Dictionary<string, UniformDataArray> pointAttrs = new Dictionary<string, UniformDataArray>();
    /// <summary>
    /// The outer key is a cell id. Each inner array must have as many elements as that cell array,
    /// which AddCellAttrs checks.
    /// </summary>
    private Dictionary<string, Dictionary<string, UniformDataArray>> cellAttrs = new Dictionary<string, Dictionary<string, UniformDataArray>>();

    /// <summary>
    /// Rebuilt lazily by the BoundingBox getter. Only assigning Points marks it stale; changing
    /// elements inside the point array does not.
    /// </summary>
    private BoundingBox boundingBox = null;
    private bool boundingBoxChanged = true;

    /// <summary>
    /// The constructor sets a Transform3D, so this is null only after an explicit null is assigned.
    /// </summary>
    private AbstractTransform transform = null;

    /// <summary>
    /// Matches ElemType exactly, so arrays of a subclass are left out. The result is empty, not
    /// null, when nothing matches.
    /// </summary>
    public UniformDataArray[] GetCells(Type typeOfCells)
    {
      List<UniformDataArray> outputCells = new List<UniformDataArray>();
      foreach (string id in GetCellIds())
      {
        UniformDataArray cell = GetCells(id);
        if ((cell.ElemType == typeOfCells))
          outputCells.Add(cell);
      }
      return outputCells.ToArray();
    }



    /// <summary>
    /// A missing cell id and a missing attribute id throw with different messages. The grid stays
    /// unchanged when either throws.
    /// </summary>
    public void RemoveCellAttrs(string cellId, string attrId)
    {
      if (cellAttrs.ContainsKey(cellId))
      {
        Dictionary<string, UniformDataArray> dict = cellAttrs[cellId];
        if (dict.ContainsKey(attrId))
        {
          dict.Remove(attrId);
          UpdateModificationTime();
        }
        else
          throw new FennoniaException(this, "Try to remove nonexisting array of cell attributes.");
      }
      else
        throw new FennoniaException(this, "Try to remove attribute array from nonexisting array of cells.");
    }

    /// <summary>
    /// Throws FennoniaException when no point attribute array has this id.
    /// </summary>
    public void RemovePointAttrs(string attrId)
    {
      if (pointAttrs.ContainsKey(attrId))
      {
        pointAttrs.Remove(attrId);
        UpdateModificationTime();
      }
      else
        throw new FennoniaException(this, "UnstrGrid: Try to remove nonexisting array of cell attributes.");
    }

    /// <summary>
    /// Add array of catteributes to an array of cells.
    /// </summary>
    /// <param name="cellId">ID of cells (existing)</param>
    /// <param name="attrId">ID of new array of attributes</param>
    /// <param name="attrs">new array of attributes</param>
    public virtual void AddCellAttrs(string cellId, string attrId, UniformDataArray attrs)
    {
      // cellAttrs holds exactly the ids of existing cell arrays, so this tests that the cell array
      // exists.
      if (!cellAttrs.ContainsKey(cellId))
      {
        throw new FennoniaException(this, "UnstrGrid does not contain cells with " + cellId + ".");
      }
      if (cellAttrs[cellId].ContainsKey(attrId))
        throw new FennoniaException(this, "UnstrGrid: Cells " + cellId + " already contains attrid " + attrId + ".");
      // Example: a cell array of 10 triangles accepts only a 10-element attribute array, and any
      // other count throws.
      if (cells[cellId].Count != attrs.Count)
      {
        throw new FennoniaException(this, "Count of cell attributes does not agree with count of cells.");
      }
      cellAttrs[cellId].Add(attrId, attrs);
      UpdateModificationTime();
    }

    /// <summary>
    /// The parameter hides the field, so this.cells names the dictionary. IsAssignableFrom accepts
    /// any type that implements ICell.
    /// </summary>
    public virtual void AddCells(string cellId, UniformDataArray cells)
    {
      if (this.cells.ContainsKey(cellId))
      {
        throw new FennoniaException(this, "UnstrGrid already contains cell array " + cellId);
      }
      if (!typeof(ICell).IsAssignableFrom(cells.ElemType))
        throw new FennoniaException(this, "UnstrGrid: Cell array have to contain subclasses of Visualization.ICell");

      this.cells.Add(cellId, cells);
      // An empty attribute table is created at once, so AddCellAttrs and GetCellAttrsIds work for
      // the new id.
      this.cellAttrs.Add(cellId, new Dictionary<string, UniformDataArray>());
      UpdateModificationTime();
    }

    public virtual void RemoveCells(string cellId)
    {
      if (!cells.ContainsKey(cellId))
        throw new FennoniaException(this, "UnstrGrid do not contain cell array " + cellId);

      cells.Remove(cellId);
      // Removing the cell array also drops all of its attribute arrays.
      cellAttrs.Remove(cellId);
      UpdateModificationTime();
    }

    /// <summary>
    /// Gets an array of cells defined by cellId.
    /// </summary>
    /// <param name="cellId">ID of a cell array to be returned</param>
    /// <returns>specified cell array</returns>
    public virtual UniformDataArray GetCells(string cellId)
    {
      if (!cells.ContainsKey(cellId))
      {
        throw new FennoniaException(this, "UnstrGrid do not contain cell array " + cellId);
      }
      return cells[cellId];
    }

    /// <summary>
    /// Returns the dictionary's live key collection. Adding or removing cells while enumerating it
    /// makes the enumeration throw InvalidOperationException.
    /// </summary>
    public virtual System.Collections.Generic.ICollection<string> GetCellIds()
    {
      return cells.Keys;
    }

    /// <summary>
    /// Matches ElemType exactly and returns the ids in dictionary order, or an empty array when
    /// nothing matches.
    /// </summary>
    public virtual string[] GetCellIds(Type type)
    {
      List<string> ids = new List<string>();
      foreach (string id in this.cells.Keys)
      {
        UniformDataArray cell = cells[id];
        if (cell.ElemType == type)
          ids.Add(id);
      }
      string[] outputIds = new string[ids.Count];
      int i = 0;
      foreach (string id in ids)
      {
        outputIds[i] = id;
        i++;
      }
      return outputIds;
    }

    public virtual void AddPointAttrs(string attrId, UniformDataArray attrs)
    {
      if (pointAttrs.ContainsKey(attrId))
        throw new FennoniaException(this, "UnstrGrid already contains array of point attributes named " + attrId);

      // A count mismatch is only traced, not rejected. With no points yet, nothing is compared.
      // CheckConsistence reports the mismatch later.
      if ((points != null) && (points.Count != attrs.Count))
      {
        System.Diagnostics.Trace.WriteLine("Count of point attributes do not agree with count of points.");
      }
      pointAttrs.Add(attrId, attrs);
      UpdateModificationTime();
    }

    public virtual UniformDataArray Points
    {
      get
      {
        return points;
      }
      set
      {
        // Accepts any element type that implements IPoint and marks the bounding box stale so it
        // is rebuilt from the new array.
        if (typeof(IPoint).IsAssignableFrom(value.ElemType))
        {
          points = value;
          boundingBoxChanged = true;
          UpdateModificationTime();
        }
        else
          throw new FennoniaException(this, "Only childrens of Jaldefen.Fennonia.IPoint are allowed in UnstrGrid point array.");
      }
    }

    /// <summary>
    /// Returns null while there are no points. Otherwise it builds the box once and reuses it until
    /// Points is assigned again.
    /// </summary>
    public BoundingBox BoundingBox
    {
      get
      {
        if (points == null) return null;
        if (boundingBoxChanged)
        {
          boundingBox = new BoundingBox(points);
          boundingBoxChanged = false;
        }
        return boundingBox;
      }
    }

    public System.Collections.Generic.ICollection<string> GetCellAttrsIds(string cellId)
    {
      if (!cellAttrs.ContainsKey(cellId))
      {
        // Throws a plain System.Exception rather than FennoniaException, so a handler for
        // FennoniaException alone does not catch it.
        throw new System.Exception("UnstrGrid do not contain cell array with ID " + cellId);
      }
      return cellAttrs[cellId].Keys;
    }

    public UniformDataArray GetCellAttrs(string cellId, string attrId)
    {
      if (!cellAttrs.ContainsKey(cellId))
        throw new System.Exception("UnstrGrid do not contain cell array with ID " + cellId);
      if (!cellAttrs[cellId].ContainsKey(attrId))
        throw new System.Exception("Cells do not contain attribute array with ID " + attrId);
      return cellAttrs[cellId][attrId];
    }

    public System.Collections.Generic.ICollection<string> GetPointAttrsIds()
    {
      return pointAttrs.Keys;
    }

    /// <summary>
    /// Despite the parameter name, this filters point attribute arrays by exact element type.
    /// </summary>
    public UniformDataArray[] GetPointAttrs(Type typeOfCells)
    {
      List<UniformDataArray> outputCells = new List<UniformDataArray>();
      foreach (string id in GetPointAttrsIds())
      {
        UniformDataArray cell = GetPointAttrs(id);
        if ((cell.ElemType == typeOfCells))
          outputCells.Add(cell);
      }
      return outputCells.ToArray();
    }

    /// <summary>
    /// Gets an array of point attributes.
    /// </summary>
    /// <param name="attrId">ID of a point attributes to be returned</param>
    /// <returns>specified array of point attributes</returns>
    public UniformDataArray GetPointAttrs(string attrId)
    {
      if (!pointAttrs.ContainsKey(attrId))
        throw new FennoniaException(this, "Point attributes do not contain key " + attrId + ".");
      return pointAttrs[attrId];
    }

    /// <summary>
    /// Determines whether UnstrGrid contains cells with given ID.
    /// </summary>
    public bool ContainsCells(string cellId)
    {
      return cells.ContainsKey(cellId);
    }

    /// <summary>
    /// Determines whether UnstrGrid contains array of point attributes with given ID.
    /// </summary>
    public bool ContainsPointAttrs(string attrId)
    {
      return pointAttrs.ContainsKey(attrId);
    }

    /// <summary>
    /// Determines whether UnstrGrid contains array of cell attributes with given ID for
    /// array of cells with given ID.
    /// </summary>
    public bool ContainsCellAttrs(string cellId, string attrId)
    {
      // Returns false for an unknown cell id instead of throwing.
      if (!cellAttrs.ContainsKey(cellId))
        return false;
      return cellAttrs[cellId].ContainsKey(attrId);
    }

    public AbstractTransform Transform
    {
      get { return transform; }
      set
      {
        transform = value;
        UpdateModificationTime();
      }
    }

    #endregion

    #region IDataObject implementation

    /// <summary>
    /// Goes on past each failure rather than returning early, so every inconsistent array gets
    /// checked and logged. Point attribute counts are compared with the point count here because
    /// AddPointAttrs only traces a mismatch.
    /// </summary>
    public override bool CheckConsistence()
    {
      bool consistent = true;
      if (points == null)
      {
        Console.WriteLine("UnstrGrid do not contain points.");
        consistent = false;
      }
      else if (!points.CheckConsistence())
      {
        consistent = false;
      }
      foreach (UniformDataArray cell in cells.Values)
      {
        if (!cell.CheckConsistence())
          consistent = false;
      }
      foreach (Dictionary<string, UniformDataArray> dict in cellAttrs.Values)
      {
        foreach (UniformDataArray attr in dict.Values)
        {
          if (!attr.CheckConsistence())
            consistent = false;
        }
      }
      foreach (var pair in pointAttrs)
      {
        UniformDataArray outAttr = pair.Value;
        if (!outAttr.CheckConsistence())
          consistent = false;
        if ((points != null) && (outAttr.Count != points.Count))
        {
          System.Diagnostics.Trace.WriteLine("Lenght of point attributes array (" + pair.Key + ") do not agree with point array count.");
          consistent = false;
        }
      }
      return consistent;
    }

    /// <summary>
    /// Points are assigned to the field directly; the new instance's bounding box already starts
    /// out stale. If this grid's transform is null, the copy keeps the Transform3D from its own
    /// constructor.
    /// </summary>
    public override IDataObject DeepCopy()
    {
      // The copy has the grid's own type (a Mesh stays a Mesh) and keeps any transform type.
      UnstrGrid output = (UnstrGrid)Activator.CreateInstance(this.GetType());
      if (transform != null)
        output.transform = (AbstractTransform)transform.DeepCopy();
      if (points != null)
        output.points = (UniformDataArray)points.DeepCopy();
      output.libNames.AddRange(this.libNames);
      foreach (var pair in this.cells)
      {
        // Goes through the virtual AddCells, so a subclass override can reject cell types. All
        // cell arrays are added before any attributes because AddCellAttrs needs the ids.
        output.AddCells((string)pair.Key.Clone(), (UniformDataArray)pair.Value.DeepCopy());
      }
      foreach (var pair in this.cellAttrs)
        foreach (var attrPair in pair.Value)
        {
          output.AddCellAttrs((string)pair.Key,
            (string)attrPair.Key,
            (UniformDataArray)attrPair.Value.DeepCopy());
        }
      foreach (var pair in this.pointAttrs)
      {
        // Writes into the dictionary directly, skipping the count trace and
        // UpdateModificationTime.
        output.pointAttrs.Add((string)pair.Key,
          (UniformDataArray)pair.Value.DeepCopy());

      }
      return output;
    }

    /// <summary>
    /// Rebuilds the list on every get from the grid's own type and each array it holds.
    /// </summary>
    public override string[] LibNames
    {
      get
      {
        libNames.Clear();
        AddLibName(typeof(UnstrGrid));
        if (points != null)
          AddLibName(points);
        foreach (UniformDataArray cell in cells.Values)
          AddLibName(cell);
        foreach (UniformDataArray attr in pointAttrs.Values)
          AddLibName(attr);
        foreach (Dictionary<string, UniformDataArray> dict in cellAttrs.Values)
        {
          foreach (UniformDataArray attr in dict.Values)
          {
            AddLibName(attr);
          }
        }
        return base.LibNames;
      }
    }

    /// <summary>
    /// Writes the parts in this order: transform, points, cells, point attributes, cell attributes.
    /// ReadData depends on it, because a cell attribute can only be added after its cell array, and
    /// point attribute counts are compared only once points exist.
    /// </summary>
    public override void WriteData(XmlTextWriter xmlTextWriter)
    {
      xmlTextWriter.WriteStartElement("unstructuredgrid");
      if (transform != null)
      {
        xmlTextWriter.WriteStartElement("transform");
        // Stores the full type name so ReadData can find the type and create the transform.
        xmlTextWriter.WriteAttributeString("type", transform.GetType().FullName);
        transform.WriteData(xmlTextWriter);
        xmlTextWriter.WriteEndElement();
      }
      if (points != null)
      {
        xmlTextWriter.WriteStartElement("points");
        points.WriteData(xmlTextWriter);
        xmlTextWriter.WriteEndElement();
      }
      foreach (var pair in cells)
      {
        xmlTextWriter.WriteStartElement("cells");
        xmlTextWriter.WriteAttributeString("cellid", pair.Key);
        pair.Value.WriteData(xmlTextWriter);
        xmlTextWriter.WriteEndElement();
      }
      foreach (var attrPair in pointAttrs)
      {
        xmlTextWriter.WriteStartElement("pointattrs");
        xmlTextWriter.WriteAttributeString("attrid", attrPair.Key);
        attrPair.Value.WriteData(xmlTextWriter);
        xmlTextWriter.WriteEndElement();
      }
      foreach (string id in GetCellIds())
      {
        foreach (string attrId in GetCellAttrsIds(id))
        {
          UniformDataArray cellAttrs = GetCellAttrs(id, attrId);
          xmlTextWriter.WriteStartElement("cellattrs");
          xmlTextWriter.WriteAttributeString("cellid", id);
          xmlTextWriter.WriteAttributeString("attrid", attrId);
          cellAttrs.WriteData(xmlTextWriter);
          xmlTextWriter.WriteEndElement();
        }
      }


      xmlTextWriter.WriteEndElement();
    }

    /// <summary>
    /// Reads into this existing grid, so an id already present makes AddCells or AddPointAttrs
    /// throw. The opening "unstructuredgrid" element matches no case and is passed over.
    /// </summary>
    public override void ReadData(System.Xml.XmlTextReader xmlTextReader)
    {

      while (xmlTextReader.Read())
      {
        if (xmlTextReader.NodeType == XmlNodeType.Element)
        {
          UniformDataArray attrs;
          switch (xmlTextReader.Name)
          {
            case "transform":
              // Creates the transform through its parameterless constructor from the type name
              // that WriteData stored.
              transform = (AbstractTransform)Activator.CreateInstance(Globals.FindType(xmlTextReader.GetAttribute("type").Trim()));
              transform.ReadData(xmlTextReader);
              break;
            case "points":
              attrs = new UniformDataArray();
              attrs.ReadData(xmlTextReader);
              // Goes through the setter so the element type is checked and the bounding box is
              // marked stale.
              this.Points = attrs;
              break;
            case "cells":
              {
                string cellId = xmlTextReader.GetAttribute("cellid");
                attrs = new UniformDataArray();
                attrs.ReadData(xmlTextReader);
                AddCells(cellId, attrs);
                break;

              }
            case "pointattrs":
              {
                string attrId = xmlTextReader.GetAttribute("attrid");
                attrs = new UniformDataArray();
                attrs.ReadData(xmlTextReader);
                AddPointAttrs(attrId, attrs);
                break;

              }

            case "cellattrs":
              {
                string cellId = xmlTextReader.GetAttribute("cellid");
                string attrId = xmlTextReader.GetAttribute("attrid");
                attrs = new UniformDataArray();
                attrs.ReadData(xmlTextReader);
                AddCellAttrs(cellId, attrId, attrs);
                break;

              }
          }
        }
        // Stops at the grid's closing tag and leaves any following content for the caller.
        if ((xmlTextReader.NodeType == XmlNodeType.EndElement) && (xmlTextReader.Name == "unstructuredgrid"))
        {
          break;
        }
      }
      UpdateModificationTime();
    }

    public override string ToString()
    {
      // Builds a readable summary: the type name, the point count, each cell array's id, element
      // type and count, and the attribute ids with their element types.
      string output = this.GetType().FullName + ":\r\n";
      if (points != null)
      {
        output += "points: " + points.Count + "\r\n";
        output += "type of points: " + points.GetType().FullName + "\r\n";
      }
      if (cells != null)
      {
        output += "cell arrays: " + cells.Count + "\r\n";
        foreach (string id in GetCellIds())
        {
          UniformDataArray cell = GetCells(id);
          output += "    ID: " + id + " Type: " + cell.ElemType.FullName + " count: " + cell.Count + "\r\n";
        }
      }
      output += "point attributes: " + pointAttrs.Count + "\r\n";
      foreach (var pair in pointAttrs)
      {
        UniformDataArray attr = pair.Value;
        output += "    ID: " + pair.Key + " Type: " + attr.ElemType.FullName + "\r\n";
      }
      output += "cell attributes:\r\n";
      foreach (string id in GetCellIds())
      {
        output += "    CellID: " + id + "\r\n";
        foreach (string attrId in GetCellAttrsIds(id))
        {
          UniformDataArray attr = GetCellAttrs(id, attrId);
          output += "      AttrID: " + attrId + " Type: " + attr.ElemType.FullName + "\r\n";
        }
      }
      return output;
    }

    #endregion

    #region Constructors
    /// <summary>
    /// Every grid starts with a Transform3D, so Transform is not null unless set so.
    /// </summary>
    public UnstrGrid()
    {
      transform = new Transform3D();
      UpdateModificationTime();
    }
    #endregion

    #region Virtual methods

    /// <summary>
    /// Always returns a plain UnstrGrid, so subclasses override this to keep their own type. The
    /// copy shares the transform object and every array with this grid.
    /// </summary>
    public virtual UnstrGrid ShallowCopy()
    {
      UnstrGrid output = new UnstrGrid();
      output.Transform = this.Transform; // Transformation can be a matrix that is bounded to a display
      // A grid without points yet gives a copy without points.
      if (this.Points != null)
        output.Points = this.Points;
      // Points are set before point attributes so AddPointAttrs can compare counts.
      System.Collections.Generic.ICollection<string> attrPtsIds = this.GetPointAttrsIds();
      foreach (string ptAttrId in attrPtsIds)
      {
        output.AddPointAttrs(ptAttrId, this.GetPointAttrs(ptAttrId));
      }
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
      // Copies each user tag entry into the new grid; the values themselves are shared, not
      // copied.
      foreach (var item in this.UserTags.Keys)
      {
        output.UserTags.Add(item, this.UserTags[item]);
      }
      return output;
    }

    #endregion

  }
}
