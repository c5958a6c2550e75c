using System;
using System.Collections;
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Elementals;


namespace Jaldefen.Fennonia.Visualization
{
  #region TriangleFan
  
  /// <summary>
  /// Implements structure for triangle fan.
  /// </summary>
  public struct TriangleFan : ICell, IDataObject
  {
    #region Members

    /// <summary>
    /// Gets or sets vertices of simple cell (as indices in vertex array).
    /// </summary>
    public int[] Points;

    #endregion // Members

    #region Constructors

    /// <summary>
    /// Basic constructor.
    /// </summary>
    /// <param name="points">Array of indices.</param>
    public TriangleFan(params int[] points)
    {
      // The array is copied, so later writes through the indexer never reach the caller's array;
      // DeepCopy relies on this.
      Points = (int[])points.Clone();
    }

    #endregion // Constructors

    #region Properties

    /// <summary>
    /// Get number of vertices.
    /// </summary>
    public int PointCount
    {
      get
      {
        // A default-constructed fan has no array and counts as empty.
        if (Points == null)
          return 0;

        return Points.Length;
      }
    }

    #endregion // Properties

    #region Methods
    
    /// <summary>
    /// Add vertex to fan and return its index.
    /// </summary>
    /// <param name="index">Index in vertex array.</param>
    /// <returns>Total index.</returns>
    public int AddPoint(int index)
    {
      // Grows by one element per call, copying the whole array. For example, a fan of 3 points
      // stores the new index at position 3 and returns 3.
      int[] newArr = new int[PointCount + 1];
      if (Points != null)
        Points.CopyTo(newArr, 0);
      newArr[PointCount] = index;

      Points = newArr;
      return PointCount - 1;
    }

    /// <summary>
    /// Initializes triangle from array list.
    /// </summary>
    /// <param name="points"></param>
    public void FromArrayList(ArrayList points)
    {
      Points = (int[])points.ToArray(typeof(int));
    }

    /// <summary>
    /// Indexer.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public int GetPoint(int index)
    {
      return this[index];
    }

    /// <summary>
    /// Get point indexer.
    /// </summary>
    /// <param name="index">Index</param>
    /// <returns>Related vertex.</returns>
    public int this[int index]
    {
      get
      {
        if (index < Points.Length && index >= 0)
        {
          return this.Points[index];
        }
        else
        {
          throw new FennoniaException(this, "Index " + index + " is out of range <0, " + (Points.Length - 1) + ">");
        }
      }
      set
      {
        if (index < Points.Length && index >= 0)
        {
          this.Points[index] = value;
        }
        else
        {
          throw new FennoniaException(this, "Index " + index + " is out of range <0, " + (Points.Length - 1) + ">");
        }
      }
    }
    
    #endregion // Methods

    #region FENNONIA IO interface methods

    /// <summary>
    /// Reads data from XML file.
    /// Current element in XML file is <c>dataobject</c> element.
    /// </summary>
    /// <param name="xmlTextReader">XMl reader.</param>
    public void ReadData(System.Xml.XmlTextReader xmlTextReader)
    {
      string data = xmlTextReader.ReadString().Trim();

      // Expects integers separated by spaces, as WriteData writes them; an empty string gives no
      // points, and any other token makes int.Parse throw.
      string[] datasplit = data.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

      ArrayList al = new ArrayList();

      for (int i = 0; i < datasplit.Length; i++)
      {
        al.Add(int.Parse(datasplit[i]));
      }

      this.Points = (int[])al.ToArray(typeof(int));
    }

    /// <summary>
    /// Writes data into XML file.
    /// </summary>
    /// <param name="xmlTextWriter">XMl writer.</param>
    public void WriteData(System.Xml.XmlTextWriter xmlTextWriter)
    {
      // With no points, data stays empty and is written as an empty string.
      string data = "";
      for (int i = 0; i < PointCount; i++)
      {
        data += Points[i].ToString() + " ";
      }

      // remove last white space
      if (data.Length > 0)
        data = data.Substring(0, data.Length - 1);

      xmlTextWriter.WriteString(data);
    }
        
    /// <summary>
    /// Makes deep copy of this object.
    /// </summary>
    /// <returns>A deep copy.</returns>
    public IDataObject DeepCopy()
    {
      // The constructor clones Points, so the copy shares no array with this fan.
      if (Points == null)
        return default(TriangleFan);
      return new TriangleFan(Points);
    }

    /// <summary>
    /// Data consistence check.
    /// </summary>
    /// <returns>Data consistence.</returns>
    public bool CheckConsistence()
    {
      // Only null and negative indices are rejected; indices past the vertex array are not checked
      // here.
      if (Points == null)
      {
        System.Console.WriteLine("Error! " + this.GetType().Name + ": contains no indices.");
        return false;
      }

      for (int i = 0; i < Points.Length; i++)
      {
        if (this[i] < 0)
        {
          System.Console.WriteLine("Error! " + this.GetType().Name + ": point No. " + i + " has negative index.");
          return false;
        }
      }
      return true;
    }

    #endregion // FENNONIA IO interface methods

    #region Object Overrides

    /// <summary>
    /// Return string with fan description.
    /// </summary>
    /// <returns>String with fan description.</returns>
    public override string ToString()
    {
      string retStr = "TriangleFan (" + PointCount + " vertices): {";
      if (PointCount == 0)
      {
        return retStr += "}";
      }
      else
      {
        foreach(int i in Points)
        {
          retStr += i + ", ";
        }

        // Drops the trailing ", ", giving for example "{1, 2, 3}".
        return retStr.Substring(0, retStr.Length-2) + "}";
      }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Get array of library names this object exists in (for FENNONIA IO interface).
    /// </summary>
    public string[] LibNames
    {
      get
      {
        return new string[]{Globals.GetLibraryName(this.GetType())};
      }
    }

    #endregion // Properties
  }

  #endregion // TriangleFan
}
