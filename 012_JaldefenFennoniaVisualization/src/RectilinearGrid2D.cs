/*
 * Holds a 2D grid whose point coordinates come from two coordinate arrays: point [i, j] is
 * (arrayWidth[j], arrayHeight[i]). Height and Width count cells, so each array has one more entry
 * than that count. The XML form carries height and width attributes, then "width-array" and
 * "height-array" elements of space-separated numbers, then the point and cell attribute elements
 * handled by Grid2D. ReadData must read the header first, because the arrays are sized from it
 * before their elements arrive.
 */
using System;
using System.Xml;
using System.Globalization;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization {
	/// <summary>
	/// Structured, semiregular, 2-dimensional grid.
	/// </summary>
	[DataObject("Structured, semiregular, 2-dimensional grid.")]
	public class RectilinearGrid2D : Grid2D {	
		double[] arrayWidth;
		double[] arrayHeight;
		public RectilinearGrid2D() {
			arrayWidth = null;
			arrayHeight = null;
			UpdateModificationTime();
		}
		/// <summary>
		/// Cell counts are the array lengths minus one: 5 height values and 4 width values give
		/// Height 4 and Width 3. The arrays are cloned, so later edits by the caller do not reach
		/// the grid.
		/// </summary>
		public RectilinearGrid2D(double[] arrayHeight, double[] arrayWidth) : base(arrayHeight.Length-1, arrayWidth.Length-1) {
			this.arrayHeight = (double[])arrayHeight.Clone();
			this.arrayWidth = (double[])arrayWidth.Clone();
			UpdateModificationTime();
		}

		/// <summary>
		/// Returns the stored array rather than a copy, so writes to it change the grid's
		/// coordinates.
		/// </summary>
		public double[] ArrayHeight {
			get {
				return arrayHeight;
			}
		}

		public double[] ArrayWidth {
			get {
				return arrayWidth;
			}
		}

		public override string ToString() {
			string ret = "Visualization.RectilinearGrid2D:\r\n";

			//height array
			ret += "height array: ";
			foreach (double d in ArrayHeight)
				ret += " " + d.ToString(Globals.nfi);
	
			ret += "\r\nwidth array: ";
			foreach (double d in ArrayWidth)
				ret += " " + d.ToString(Globals.nfi);
			
			ret += "\r\n" + base.ToString();
			return ret;
		}

		public override void ReadData(XmlTextReader xmlTextReader) {
			ReadHeader(xmlTextReader);
			// ReadDoubleArray fills these arrays in place and rejects any list whose count is not
			// Height+1 or Width+1.
			arrayHeight = new double[Height+1];
			arrayWidth = new double[Width+1];
			while (xmlTextReader.Read()) {
				ReadNode(xmlTextReader);
			}
			UpdateModificationTime();
		}

		private void ReadDoubleArray(double[] array, XmlTextReader xmlTextReader) {
			if (xmlTextReader.NodeType == XmlNodeType.Element) {
				string str = xmlTextReader.ReadString().Trim();
				string[] strarr = str.Split(' ');
				if (strarr.Length != array.Length)
					throw new FennoniaException(this, "Length of coordinate array do not agree with declared size of grid.");
				for (int i=0; i<strarr.Length; i++)
					array[i] = Double.Parse(strarr[i], Globals.nfi);
			}
		}

		protected void ReadNode(XmlTextReader xmlTextReader) {
			if (xmlTextReader.NodeType == XmlNodeType.Element) {
				
				switch (xmlTextReader.Name) {
					case "width-array":
						ReadDoubleArray(ArrayWidth, xmlTextReader);
						break;
					case "height-array":
						ReadDoubleArray(ArrayHeight, xmlTextReader);
						break;

					// The "pointattrs" and "cellattrs" elements go to Grid2D.ReadXmlNode, which
					// checks their dimensions against the header.
					default: // reads XmlNode
						ReadXmlNode(xmlTextReader);
						break;
				}
			}
		}

		private void WriteArray(XmlTextWriter xmlTextWriter, double[] array, string elemName) {
			// The en-US number format writes '.' as the decimal separator whatever the current
			// culture is.
			NumberFormatInfo provider = new CultureInfo("en-US",false).NumberFormat;
			xmlTextWriter.WriteStartElement(elemName);
			string line = "";
			for (int i=0; i<array.Length; i++)
				line = line + array[i].ToString(provider) + " ";
			// Drops the trailing space.
			xmlTextWriter.WriteString(line.Substring(0,line.Length-1));
			xmlTextWriter.WriteEndElement();
		}

		protected void WriteArrays(XmlTextWriter xmlTextWriter) {
			WriteArray(xmlTextWriter, arrayWidth, "width-array");
			WriteArray(xmlTextWriter, arrayHeight, "height-array");
		}

		public override void WriteData(XmlTextWriter xmlTextWriter) {
			WriteHeader(xmlTextWriter);
			// The header goes first because XML attributes must be written before any child
			// element.
			WriteArrays(xmlTextWriter);
			WritePointAttrs(xmlTextWriter);
			WriteCellAttrs(xmlTextWriter);
		}

		public override IDataObject DeepCopy() {			
			// base.DeepCopy builds the copy through the parameterless constructor, which copies
			// only the dimensions and attributes, so the coordinate arrays are cloned here.
			RectilinearGrid2D ret = (RectilinearGrid2D)base.DeepCopy();
			ret.arrayWidth = (double[])ArrayWidth.Clone();
			ret.arrayHeight = (double[])ArrayHeight.Clone();
			return ret;
		}

		public override bool CheckConsistence() {
			bool ret = true;
			for (int i=1; i<Height; i++) 
				if (arrayHeight[i-1] >= arrayHeight[i]) {
					Console.WriteLine("X-values do not preserve ordinality. Index: " + i + ".");
				}

			for (int i=1; i<Width; i++)
				if (arrayWidth[i-1] >= arrayWidth[i]) {
					Console.WriteLine("X-values do not preserve ordinality. Index: " + i + ".");
				}

			return ret && base.CheckConsistence();
		}

		/// <summary>
		/// Returns PointND with coordinates of the grid lying in index [i, j].
		/// </summary>
		/// <param name="i"></param>
		/// <param name="j"></param>
		/// <returns></returns>
		public override Point2D GetPoint(int i, int j) {
			// Points surround cells, so indices run from 0 to Height and from 0 to Width
			// inclusive. With Height 4, for example, i = 4 is valid.
			if (i > Height || j > Width || i < 0 || j < 0)
				throw new FennoniaException(this, GetType().Name + ": point [" + i + ", " + j + "] is out of range \n" + ToString());
			return new Point2D(arrayWidth[j], arrayHeight[i]);
		}
	}

}
