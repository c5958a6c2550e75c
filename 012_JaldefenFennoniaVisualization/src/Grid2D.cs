using System;
using System.Collections;
using System.Xml;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization {
	/// <summary>
	/// Grid2D, base class for all two dimensional structured grids. Contains two tables:
	///		- table of cell (pixel) attributes with height X width resolution 2D uniform arrays.
	///		- table of point (pixel vertices) attributes with height+1 X width+1 resolution 2D uniform arrays. 
	/// </summary>
	[DataObject("Two dimensional structured grid. Contains two tables: <ul>  <li>table of cell (pixel) attributes with height x width resolution 2D uniform arrays.</li>  <li>table of point (pixel vertices) attributes with height+1 x width+1 resolution 2D uniform arrays.</li>  </ul>")]
	public abstract class Grid2D : StructGrid {
		/// <summary>
		/// Width and height count cells; point attribute arrays are one larger on each axis.
		/// </summary>
		int width;
		int height;
		public int Width {
			get {
				return width;
			}

		}
		public int Height {
			get {
				return height;
			}

		}
		Hashtable pointAttrs = new Hashtable();
		Hashtable cellAttrs = new Hashtable();

		public abstract Point2D GetPoint(int i, int j);
		/// <summary>
		/// Creates new instance of Grid2D object.
		/// </summary>
		public Grid2D() {
			UpdateModificationTime();
		}
		/// <summary>
		/// Creates new instance of Grid2D object.
		/// </summary>
		/// <param name="height">Height of the base array.</param>
		/// <param name="width">Width of the base array.</param>
		public Grid2D(int height, int width) {
			this.width = width;
			this.height = height;
			UpdateModificationTime();
		}
		/// <summary>
		/// Adds attribute array of pixels (cell attributes) to the grid.
		/// </summary>
		/// <param name="attrid">Id of the attribute array.</param>
		/// <param name="attrs">Attribute array. Has to have the same dimensions as the grid itself.</param>
		public void AddCellAttrs(String attrid, UniformDataArray2D attrs) {
			// Cell arrays must be exactly height x width. A repeated id is rejected rather than
			// replaced.
			if (attrs.Height != height || attrs.Width != width)
				throw new FennoniaException(this, "Cell attributes dimensions and Grid2D dimensions have to agree.");
			if (cellAttrs.ContainsKey(attrid))
				throw new FennoniaException(this, "Grid2D already contains cell attribute id " + attrid + ".");
			cellAttrs.Add(attrid, attrs);
			UpdateModificationTime();
		}
		/// <summary>
		/// Adds attribute array of point to the grid.
		/// </summary>
		/// <param name="attrid">Id of the attribute array.</param>
		/// <param name="attrs">Attribute array. Has to have the dimensions greater by one then dimensions of the grid. (Cells are sourounded by points.)</param>
		public void AddPointAttrs(String attrid, UniformDataArray2D attrs) {
			// Point arrays are (height+1) x (width+1) because every cell has a point at each
			// corner.
			if (attrs.Height != height + 1 || attrs.Width != width + 1)
				throw new FennoniaException(this, "Point attributes dimensions and Grid2D dimensions haveto agree.");
			if (pointAttrs.ContainsKey(attrid))
				throw new FennoniaException(this, "Grid2D already contains point attribute id " + attrid + ".");
			pointAttrs.Add(attrid, attrs);
			UpdateModificationTime();
		}
		/// <summary>
		/// Returns the specified cell attribute array.
		/// </summary>
		/// <param name="attrid">Id of the specified cell attribute array.</param>
		/// <returns>Such cell attribute array.</returns>
		public UniformDataArray2D GetCellAttrs(String attrid) {
			if (!cellAttrs.ContainsKey(attrid))
				throw new FennoniaException(this, "Grid2D do not contain pixel attributes with name " + attrid + ".");
			return (UniformDataArray2D)cellAttrs[attrid];
		}
		/// <summary>
		/// Returns the specified point attribute array.
		/// </summary>
		/// <param name="attrid">Id of the specified point attribute array.</param>
		/// <returns>Such point attribute array.</returns>
		public UniformDataArray2D GetPointAttrs(String attrid) {
			if (!pointAttrs.ContainsKey(attrid))
				throw new FennoniaException(this, "Grid2D do not contain point attributes with name " + attrid + ".");
			return (UniformDataArray2D)pointAttrs[attrid];
		}
		/// <summary>
		/// Returns identification of all point attributes.
		/// </summary>
		/// <returns>Collection of such identification.</returns>
		public ICollection GetPointAttrIds() {
			// Returns the live key collection, so adding attributes while enumerating it
			// invalidates the enumeration.
			return pointAttrs.Keys;
		}
		/// <summary>
		/// Returns identification of all cell attributes.
		/// </summary>
		/// <returns>Collection of such identification.</returns>
		public ICollection GetCellAttrIds() {
			return cellAttrs.Keys;
		}

		public override IDataObject DeepCopy() {
			// The concrete type must have a public parameterless constructor for this to work.
			Grid2D copy = (Grid2D)Activator.CreateInstance(this.GetType());
			copy.width = this.width;
			copy.height = this.height;
			foreach (string str in GetCellAttrIds())
				copy.AddCellAttrs(str, (UniformDataArray2D)GetCellAttrs(str).DeepCopy());
			foreach (string str in GetPointAttrIds())
				copy.AddPointAttrs(str, (UniformDataArray2D)GetPointAttrs(str).DeepCopy());	
			return copy;
		}

		public override void ReadData(XmlTextReader xmlTextReader) {
			ReadHeader(xmlTextReader);
			// The header comes first because the dimension checks in AddPointAttrs and
			// AddCellAttrs need height and width already set.
			while (xmlTextReader.Read()) 
				ReadXmlNode(xmlTextReader);
			UpdateModificationTime();
		}

		protected void ReadHeader(XmlTextReader xmlTextReader) {
			height = Int32.Parse(xmlTextReader.GetAttribute("height").Trim());
			width = Int32.Parse(xmlTextReader.GetAttribute("width").Trim());
		}

		protected void ReadXmlNode(XmlTextReader xmlTextReader) {
			if (xmlTextReader.NodeType == XmlNodeType.Element) {
				string attrid;
				UniformDataArray2D arr;
				switch (xmlTextReader.Name) {
					case "pointattrs":
					attrid = xmlTextReader.GetAttribute("attrid").Trim();
					arr = new UniformDataArray2D();
					arr.ReadData(xmlTextReader);
					AddPointAttrs(attrid, arr);
					break;
					case "cellattrs":
					attrid = xmlTextReader.GetAttribute("attrid").Trim();
					arr = new UniformDataArray2D();
					arr.ReadData(xmlTextReader);
					AddCellAttrs(attrid, arr);
					break;
					default:
					// Unknown elements are logged and skipped rather than failing the load.
					System.Diagnostics.Trace.WriteLine("Uknown node: " + xmlTextReader.Name + ".");
					break;
				}//switch
			}//if Element
		}

		protected void WritePointAttrs(XmlTextWriter xmlTextWriter) {
			foreach (DictionaryEntry de in pointAttrs) {
				UniformDataArray2D atr = (UniformDataArray2D)de.Value;
				xmlTextWriter.WriteStartElement("pointattrs");
				xmlTextWriter.WriteAttributeString("attrid", de.Key.ToString());
				atr.WriteData(xmlTextWriter);
				xmlTextWriter.WriteEndElement();
			}
		}

		protected void WriteCellAttrs(XmlTextWriter xmlTextWriter) {
			foreach (DictionaryEntry de in cellAttrs) {
				UniformDataArray2D atr = (UniformDataArray2D)de.Value;
				xmlTextWriter.WriteStartElement("cellattrs");
				xmlTextWriter.WriteAttributeString("attrid", de.Key.ToString());
				atr.WriteData(xmlTextWriter);
				xmlTextWriter.WriteEndElement();
			}
		}

		protected void WriteHeader(XmlTextWriter xmlTextWriter) {
			xmlTextWriter.WriteAttributeString("height", Height.ToString());
			xmlTextWriter.WriteAttributeString("width", Width.ToString());
		}

		public override void WriteData(XmlTextWriter xmlTextWriter) {
			// Attributes go on the current element, so the header must be written before any child
			// element.
			WriteHeader(xmlTextWriter);
			WritePointAttrs(xmlTextWriter);
			WriteCellAttrs(xmlTextWriter);
		}

		public override bool CheckConsistence() {
			return true;
		}
		public override String ToString() {
			string ret = "Visualization.Grid2D:\r\n";
			ret += "  height = " + height + "\r\n";
			ret += "  width = " + width + "\r\n";
			ret += "Point attributes:\r\n";
			foreach (DictionaryEntry de in pointAttrs) {
				UniformDataArray2D darr = (UniformDataArray2D)de.Value;
				ret += "  ID: " + de.Key + " Type: " + darr.ElemType.FullName + "\r\n";
			}
			ret += "Cell attributes:\r\n";
			foreach (DictionaryEntry de in cellAttrs) {
				UniformDataArray2D darr = (UniformDataArray2D)de.Value;
				ret += "  ID: " + de.Key + " Type: " + darr.ElemType.FullName + "\r\n";
			}
			return ret;				
		}
	}
}
