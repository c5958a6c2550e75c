/*
 * Holds an ordered list of polylines as a data object, updating its modification time whenever its
 * methods add or replace a polyline. In XML a slice is stored as a pcount attribute followed by
 * one "p" element per polyline, and each polyline serializes its own contents. Through ICell it
 * reports no points.
 */
using System;
using System.Collections.Generic;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Slice on polyline.
    /// </summary>
    public class Slice : Core.DataObject, ICell
    {
        #region fields
        List<PolyLine> polyLineList;
        #endregion

        #region constructors
        /// <summary>
        /// Creates new instance of a Slice.
        /// </summary>
        public Slice()
        {
            polyLineList = new List<PolyLine>();
            UpdateModificationTime();
        }
        #endregion

        #region properties
        /// <summary>
        /// Gets all polylines.
        /// </summary>
        public ICollection<PolyLine> PolyLineList
        {
            // Returns the internal list itself, so polylines added through this property do not
            // update the modification time.
            get { return polyLineList; }
        }

        /// <summary>
        /// Gets number of polylines.
        /// </summary>
        public int PolyLineCount
        {
            get { return polyLineList.Count; }
        }
        #endregion

        #region methods
        /// <summary>
        /// Adds one polyline to existing polyline list.
        /// </summary>
        /// <param name="polyLine">Polyline.</param>
        public void AddPolyLine(PolyLine polyLine)
        {
            polyLineList.Add(polyLine);
            UpdateModificationTime();
        }

        /// <summary>
        /// Gets polyline with index.
        /// </summary>
        /// <param name="index">Polyline index.</param>
        /// <returns>Polyline.</returns>
        public PolyLine GetPolyLine(int index)
        {
            // Valid indices run from 0 to Count - 1; on an empty slice the message reads out of
            // range <0, -1>.
            if (index < polyLineList.Count && index >= 0)
                return polyLineList[index];
            else
                throw new Core.FennoniaException(this, "Index " + index + " is out of range <0, " + (polyLineList.Count - 1) + ">");
        }

        /// <summary>
        /// Sets polyline with index.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="val">Polyline.</param>
        public void SetPolyLine(int index, PolyLine val)
        {
            if (index < polyLineList.Count && index >= 0)
                polyLineList[index] = val;
            else
                throw new Core.FennoniaException(this, "Index " + index + " is out of range <0, " + (polyLineList.Count - 1) + ">");

            // Reached only after a successful replacement, because the out-of-range branch throws
            // first.
            UpdateModificationTime();
        }

        /// <summary>
        /// Reads slice from an XML. 
        /// </summary>
        public override void ReadData(System.Xml.XmlTextReader xmlTextReader)
        {
            // The pcount attribute fixes how many "p" elements are read, and the parsed polylines
            // are appended to any already in the list.
            int polylineCount = Int32.Parse(xmlTextReader.GetAttribute("pcount").Trim());
            int index = 0;

            // Read() runs before the count test, so after pcount polylines have been read the
            // reader still advances one more node before the loop stops. Non-"p" nodes in between
            // are skipped, and the loop ends early if the reader runs out of nodes.
            while (xmlTextReader.Read() && index < polylineCount)
            {
                if (xmlTextReader.NodeType == System.Xml.XmlNodeType.Element &&
                    xmlTextReader.Name == "p")
                {
                    PolyLine polyLine = new PolyLine();
                    polyLine.ReadData(xmlTextReader);

                    AddPolyLine(polyLine);

                    index++;
                }
            }
            UpdateModificationTime();
        }

        /// <summary>
        /// Writes slice into an XML.
        /// </summary>
        public override void WriteData(System.Xml.XmlTextWriter xmlTextWriter)
        {
            // The count attribute has to be written before any child element, and it equals the
            // number of "p" elements ReadData expects.
            xmlTextWriter.WriteAttributeString("pcount", polyLineList.Count.ToString());
            foreach (PolyLine polyLine in polyLineList)
            {
                xmlTextWriter.WriteStartElement("p");
                polyLine.WriteData(xmlTextWriter);
                xmlTextWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Makes deep copy of this object.
        /// </summary>
        public override Core.IDataObject DeepCopy()
        {
            // The copy holds fresh copies of each polyline and gets its own modification time from
            // the constructor and AddPolyLine.
            Slice copy = new Slice();

            foreach (PolyLine polyLine in polyLineList)
            {
                copy.AddPolyLine((PolyLine)polyLine.DeepCopy());
            }

            return copy;
        }

        /// <summary>
        /// Checks polylines' data for consistence.
        /// </summary>
        public override bool CheckConsistence()
        {
            bool res = true;
            // Every polyline is checked without stopping at the first failure, and an empty slice
            // counts as consistent.
            for (int i = 0; i < polyLineList.Count; i++)
            {
                if (!GetPolyLine(i).CheckConsistence())
                    res = false;
            }
            return res;
        }

        /// <summary>
        /// Returns string representation of this object.
        /// </summary>
        public override string ToString()
        {
            string res = "Slice (" + polyLineList.Count + " polylines):";

            // For example, an empty slice gives "Slice (0 polylines): {}"; otherwise each polyline
            // follows on its own tab-indented line.
            if (polyLineList.Count == 0)
                return res += " {}";

            foreach (PolyLine polyLine in polyLineList)
            {
                res += "\n\t" + polyLine;
            }

            return res;
        }

        #endregion

        #region ICell Members

        /// <summary>
        /// The ICell indexer returns 0 for any index and ignores assigned values, and PointCount is
        /// 0.
        /// </summary>
        public int this[int index]
        {
            get
            {
                return 0;
            }
            set
            {
                // nothing
            }
        }

        public int PointCount
        {
            get { return 0; }
        }

        #endregion
    }
}
