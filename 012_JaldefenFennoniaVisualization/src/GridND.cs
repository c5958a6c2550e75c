/*
 * Holds the extents of an N-dimensional structured grid together with two id-keyed tables of
 * attribute arrays: cell arrays match the extents exactly, and point arrays are one longer along
 * every axis. Every add goes through a shape check and a duplicate-id check. Each add or remove
 * refreshes the modification time. Writing to XML emits a header with the axis count and each
 * extent, then every point table, then every cell table. Reading parses that header first and then
 * feeds each later element back through the same add methods, so loaded arrays are checked against
 * the header's extents.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Collections;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
	[DataObject("N-dimensional structured grid."
		+ "Contains two tables:"
		+ "<ul>"
		+ "<li>table of cell (element) attributes with height x width resolution ND uniform arrays.</li>"
		+ "<li>table of point (element vertices) attributes with height+1 x width+1 resolution ND uniform arrays.</li>"
		+ "</ul>")]
	public abstract class GridND : StructGrid
	{
        /// <summary>
        /// Null after the parameterless constructor until ReadHeader assigns it; the
        /// extent-dependent members need it set.
        /// </summary>
        int[] dimensions = null;
        
        public abstract PointND GetPoint(params int[] coordinates);
        
        /// <summary>
        /// Returns a copy, so a caller editing the array cannot change the grid's extents behind
        /// the attribute shape checks.
        /// </summary>
        public int[] Dimensions 
		{
			get 
			{
				return (int[])(dimensions.Clone());
			}
		}
        
        private Hashtable pointAttrs = new Hashtable();
        private Hashtable cellAttrs = new Hashtable();

        /// <summary>
        /// Used before ReadData, which fills the extents from the header.
        /// </summary>
        public GridND() : base()
        {
            UpdateModificationTime();
        }

        /// <summary>
        /// Copies the extents element by element, so later changes to the caller's array do not
        /// reach the grid.
        /// </summary>
        public GridND(params int[] dimensions)
        {
            if (dimensions.Length == 0) 
            {
                throw new FennoniaException(this, "Number of GridND dimensions must be at least one.");
            }
            this.dimensions = new int[dimensions.Length];
            for (int i = 0; i < dimensions.Length; i++)
            {
                this.dimensions[i] = dimensions[i];
            }
            UpdateModificationTime();
        }

        /// <summary>
        /// Requires an array with the same rank and the same length on each axis as the grid: a
        /// grid of {4,3} accepts only 4x3 cell arrays. The rank is compared first so the per-axis
        /// loop never indexes past attrs.Lengths.
        /// </summary>
        public void AddCellAttrs(string attrid, FennoniaArray attrs)
        {
            if (attrs.Lengths.Length != dimensions.Length)
            {
                throw new FennoniaException(this, "Number of cell attribute dimensions and GridND dimensions have to agree.");
            }
            else
            {
                for (int i = 0; i < dimensions.Length; i++)
                {
                    if (dimensions[i] != attrs.Lengths[i]) throw new FennoniaException(this, "Cell attributes dimensions and GridND dimensions have to agree.");
                }
            }
            // An existing id is rejected rather than replaced; remove it first to swap arrays.
            if (cellAttrs.ContainsKey(attrid)) 
            {
                throw new FennoniaException(this, "GridND already contains cell attribute id " + attrid + ".");
            }
            cellAttrs.Add(attrid, attrs);
			UpdateModificationTime();
		}

		public void RemoveCellAttrs(string attrid)
		{
			if (cellAttrs.ContainsKey(attrid)) 
			{
				cellAttrs.Remove(attrid);
				UpdateModificationTime();
			}
			else
			{
				throw new FennoniaException(this, "GridND does not contain cell attribute with id " + attrid + ".");
			}
		}

		/// <summary>
		/// Point arrays hold one value per cell vertex, so each axis must be one longer: a grid of
		/// {4,3} needs 5x4 point arrays.
		/// </summary>
		public void AddPointAttrs(string attrid, FennoniaArray attrs)
		{
			if (attrs.Lengths.Length != dimensions.Length)
			{
				throw new FennoniaException(this, "Number of point attribute dimensions and GridND dimensions have to agree.");
			}
			else
			{
				for (int i = 0; i < dimensions.Length; i++)
				{
					if (dimensions[i] + 1 != attrs.Lengths[i]) throw new FennoniaException(this, "Point attributes dimensions and GridND dimensions have to agree.");
				}
			}
			if (pointAttrs.ContainsKey(attrid)) 
			{
				throw new FennoniaException(this, "GridND already contains point attribute id " + attrid + ".");
			}
			pointAttrs.Add(attrid, attrs);
			UpdateModificationTime();
		}

		public void RemovePointAttrs(string attrid)
		{
			if (pointAttrs.ContainsKey(attrid)) 
			{
				pointAttrs.Remove(attrid);
				UpdateModificationTime();
			}
			else
			{
				throw new FennoniaException(this, "GridND does not contain point attribute with id " + attrid + ".");
			}
		}

		public FennoniaArray GetCellAttrs(string attrid)
		{
			if (!cellAttrs.ContainsKey(attrid)) 
			{
				throw new FennoniaException(this, "GridND do not contain pixel attributes with name " + attrid + ".");
			}
			return (FennoniaArray)cellAttrs[attrid];
		}

		public FennoniaArray GetPointAttrs(string attrid)
		{
			if (!pointAttrs.ContainsKey(attrid)) 
			{
				throw new FennoniaException(this, "GridND do not contain point attributes with name " + attrid + ".");
			}
			return (FennoniaArray)pointAttrs[attrid];
		}

		/// <summary>
		/// Hashtable.Keys is a live view of the table, so adding or removing attributes while
		/// enumerating it throws InvalidOperationException.
		/// </summary>
		public ICollection GetPointAttrIds()
		{
			return pointAttrs.Keys;
		}

		public ICollection GetCellAttrIds()
		{
			return cellAttrs.Keys;
		}

        public override IDataObject DeepCopy()
        {
			Type selfType = this.GetType();
            // Builds the copy through a constructor that takes the dimensions as int[], so every
            // concrete subclass must offer one. The attribute arrays are deep-copied.
            GridND newInstance = (GridND)Activator.CreateInstance(selfType, dimensions);
			
            // Each copied array goes through the add methods, so it is shape-checked again against
            // the dimensions passed to the new instance.
            foreach (string cid in GetCellAttrIds())
            {	
                newInstance.AddCellAttrs(cid, (FennoniaArray)GetCellAttrs(cid).DeepCopy());
            }
            foreach (string pid in GetPointAttrIds())
            {
                newInstance.AddPointAttrs(pid, (FennoniaArray)GetPointAttrs(pid).DeepCopy());
            }
            
            return newInstance;
        }

        public override void ReadData(XmlTextReader xmlTextReader)
        {
            base.ReadData(xmlTextReader);

            // With whitespace nodes dropped, each Read in ReadHeader lands on a start tag, its
            // text or its end tag, which the fixed step count there relies on.
            xmlTextReader.WhitespaceHandling = WhitespaceHandling.None;
            ReadHeader(xmlTextReader);
            // Reads to the end of the stream, handing every node to the overridable ReadNode.
            while (xmlTextReader.Read()) 
            {
                ReadNode(xmlTextReader);
            }
            UpdateModificationTime();
        }
        
        protected void ReadHeader(XmlTextReader xmlTextReader)
        {
            // Steps through start tag, text and end tag in the order WriteHeader produces. The
            // dimensionCount element must come first. Reading the user tags may already have
            // stepped onto it (when no UserTags element was written).
            if (xmlTextReader.Name != "dimensionCount")
                xmlTextReader.Read();
            if (xmlTextReader.Name == "dimensionCount")
            {
                // Steps onto the text node; the count sizes the array before any extent is parsed.
                xmlTextReader.Read();
                dimensions = new int[int.Parse(xmlTextReader.Value.Trim())];
            }
            else
            {
                throw new FennoniaException(this, "Number of dimensions expected in a dimensionCount element.");
            }
            // Moves onto the end tag of dimensionCount, so each loop pass starts one Read before
            // the next dimension tag.
            xmlTextReader.Read();
            // Each pass does start tag, text, end tag: a header of count 2 with dimensions 4 and 3
            // yields {4,3}. The index in the error message counts from zero.
            for (int i = 0; i < dimensions.Length; i++)
            {
                xmlTextReader.Read();
                if (xmlTextReader.Name == "dimension")
                {
                    xmlTextReader.Read();
                    dimensions[i] = int.Parse(xmlTextReader.Value.Trim());
                    xmlTextReader.Read();
                }
                else
                {
                    throw new FennoniaException(this, i + ". dimension of GridND expected in dimension element.");
                }
            }
        }

        /// <summary>
        /// Handles only element nodes; other nodes pass through. Unknown element names are traced
        /// and skipped rather than treated as errors.
        /// </summary>
        protected virtual void ReadNode(XmlTextReader xmlTextReader)
        {
            if (xmlTextReader.NodeType == XmlNodeType.Element) 
            {
                FennoniaArray attrs;
                string attrid;
                switch (xmlTextReader.Name)
                {
                    case "pointattrs":
                        attrid = xmlTextReader.GetAttribute("attrid").Trim();
                        attrs = new FennoniaArray();
                        attrs.ReadData(xmlTextReader);
                        // The header must already be read, because this check compares against the
                        // extents it set.
                        AddPointAttrs(attrid, attrs);
                        break;
                    case "cellattrs":
                        attrid = xmlTextReader.GetAttribute("attrid").Trim();
                        attrs = new FennoniaArray();
                        attrs.ReadData(xmlTextReader);
                        AddCellAttrs(attrid, attrs);
                        break;
                    default:
                        Trace.WriteLine("Uknown node: " + xmlTextReader.Name + ".");
                        break;
                }
            }
        }

        /// <summary>
        /// Hashtable enumeration order is unspecified, so the order of the written pointattrs
        /// elements need not match the order they were added.
        /// </summary>
        protected void WritePointAttrs(XmlTextWriter xmlTextWriter)
        {
            foreach (DictionaryEntry entry in pointAttrs) 
            {
                FennoniaArray value = (FennoniaArray)(entry.Value);
                xmlTextWriter.WriteStartElement("pointattrs");
                xmlTextWriter.WriteAttributeString("attrid" , entry.Key.ToString());
                value.WriteData(xmlTextWriter);
                xmlTextWriter.WriteEndElement();
            }
        }
        
        protected void WriteCellAttrs(XmlTextWriter xmlTextWriter)
        {
            foreach (DictionaryEntry entry in cellAttrs) 
            {
                FennoniaArray value = (FennoniaArray)(entry.Value);
                xmlTextWriter.WriteStartElement("cellattrs");
                xmlTextWriter.WriteAttributeString("attrid" , entry.Key.ToString());
                value.WriteData(xmlTextWriter);
                xmlTextWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Emits the elements in the exact order ReadHeader steps through them; changing either
        /// side breaks the other.
        /// </summary>
        protected void WriteHeader(XmlTextWriter xmlTextWriter)
        {
            xmlTextWriter.WriteElementString("dimensionCount", dimensions.Length.ToString());
            for (int i = 0; i < dimensions.Length; i++)
            {
                xmlTextWriter.WriteElementString("dimension", dimensions[i].ToString());
            }
        }
        
        /// <summary>
        /// The header must come before the attribute tables, because ReadData reads the header
        /// straight after the base data and validates each loaded array against it.
        /// </summary>
        public override void WriteData(XmlTextWriter xmlTextWriter)
        {
            base.WriteData(xmlTextWriter);

            WriteHeader(xmlTextWriter);
            WritePointAttrs(xmlTextWriter);
            WriteCellAttrs(xmlTextWriter);
        }

        /// <summary>
        /// Returns true without checking anything; array shapes are checked when the arrays are
        /// added.
        /// </summary>
        public override bool CheckConsistence()
		{
			return true;
		}

		/// <summary>
		/// Lists the axis count, each extent and, for every attribute id, its array's element type.
		/// </summary>
		public override string ToString()
		{
			string ret = "Visualization.GridND:\r\n";
			ret = ret + "  dimension = " + dimensions.Length.ToString() + "\r\n";
			for (int i = 0; i < dimensions.Length; i++)
			{
				ret = ret + "  " + i + ". length = " + dimensions[i].ToString() + "\r\n";
			}

			ret += "Point attributes:\r\n";
			foreach (DictionaryEntry entry in pointAttrs)
			{
				FennoniaArray arr = (FennoniaArray)(entry.Value);
				ret = ret + "  ID: " + entry.Key + " Type: " + arr.ElemType.FullName + "\r\n";
			}

			ret += "Cell attributes:\r\n";
			foreach (DictionaryEntry entry in cellAttrs)
			{
				FennoniaArray arr = (FennoniaArray)(entry.Value);
				ret = ret + "  ID: " + entry.Key + " Type: " + arr.ElemType.FullName + "\r\n";
			}
			
			return ret;
		}
	}
}
