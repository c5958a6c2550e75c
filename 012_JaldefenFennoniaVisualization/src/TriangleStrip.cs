using System;
using System.Collections;
using System.Xml;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
	/// <summary>
	/// A cell type where all vertices are rendered as a triangle strip.
	/// </summary>
	public struct TriangleStrip : ICell
	{
		/// <summary>
		/// A list of cell's point indices.
		/// </summary>
		/// <remarks>
		///  The same as <see cref="GetPoint(int)"/>.
		/// </remarks>
		public int[] Points;

		/// <summary>
		/// Create an instance of the cell from an array of integers representing indices (unsigned). See also <see cref="TriangleStrip.Points"/>.
		/// points.Length is the same as <see cref="TriangleStrip.PointCount"/>.
		/// </summary>
		public TriangleStrip(params int[] points)
		{
			// The array is cloned, so later changes to the caller's array do not reach this cell.
			// A null argument throws here.
			Points = (int[])points.Clone();
		}

		#region ICell Members

		/// <summary>
		/// Get the number of vertices.
		/// </summary>
		public int PointCount
		{
			get
			{
				// A default struct has null Points, which counts as zero vertices.
				return Points == null ? 0 : Points.Length;
			}
		}

		/// <summary>
		/// Add the index of the point to the cell and return index position in the output array.
		/// </summary>
		/// <param name="index">An index of point in a point array</param>
		/// <returns></returns>
		public int AddPoint(int index)
		{
			// Each call grows the array by one and copies it, so adding n points one by one costs
			// O(n^2).
			int[] result = new int[PointCount + 1];
			if (Points != null) Points.CopyTo(result, 0);
			result[PointCount] = index;
			Points = result;

			// PointCount now includes the new point, so this is the new point's position. For
			// example, the first call on an empty strip returns 0.
			return PointCount - 1;
		}

		/// <summary>
		/// Set points indices from an ArrayList
		/// </summary>
		/// <param name="points">a list of indices</param>
		public void FromArrayList(System.Collections.ArrayList points)
		{
			// Every element of the list must be a boxed int, or ToArray throws.
			Points = (int[])points.ToArray(typeof(int));
		}

		/// <summary>
		/// Returns index of point (<see cref="TriangleStrip.Points"/>) for given index.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public int GetPoint(int index)
		{
			return this[index];
		}

		/// <summary>
		/// Get or set the point ID.
		/// </summary>
		/// <param name="index">Which point to get.</param>
		/// <returns>Point ID.</returns>
		public int this[int index]
		{
			get
			{
				if (index >= Points.Length || index < 0) throw new FennoniaException(this, "Index " + index + " is out of range <0, " + (Points.Length - 1) + ">");
				return Points[index];
			}
			set
			{
				if (index >= Points.Length || index < 0) throw new FennoniaException(this, "Index " + index + " is out of range <0, " + (Points.Length - 1) + ">");
				Points[index] = value;
			}
		}

		/// <summary>
		/// Read the data from XML file.
		/// </summary>
		/// <param name="xmlTextReader">Source of data.</param>
		public void ReadData(XmlTextReader xmlTextReader)
		{
			string text = xmlTextReader.ReadString().Trim();
			// Indices are separated by spaces; an empty text, as WriteData writes for a strip
			// without points, gives no indices.
			string[] strNums = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

			ArrayList res = new ArrayList();
			for (int i = 0; i < strNums.Length; i++)
				res.Add(int.Parse(strNums[i]));

			// Replaces any existing indices rather than appending to them.
			Points = (int[])res.ToArray(typeof(int));
		}

		/// <summary>
		/// Write the data to XML file.
		/// </summary>
		/// <param name="xmlTextWriter">Destination file.</param>
		public void WriteData(XmlTextWriter xmlTextWriter)
		{
			string write = "";
			for (int i = 0; i < PointCount; i++) write += Points[i].ToString() + " ";
			// Drops the trailing space, so the text matches what ReadData expects.
			if (write.Length > 0) write = write.Substring(0, write.Length - 1);

			xmlTextWriter.WriteString(write);
		}

		/// <summary>
		/// Make a copy of itself.
		/// </summary>
		/// <returns>Copy</returns>
		public IDataObject DeepCopy()
		{
			// The constructor clones Points, so the copy does not share its array with this cell.
			if (Points == null)
				return default(TriangleStrip);
			return new TriangleStrip(Points);
		}


		/// <summary>
		/// Check if the instance is consistent.
		/// </summary>
		/// <returns>Is consistent?</returns>
		public bool CheckConsistence()
		{
			if (Points == null)
			{
				Console.WriteLine("Error! " + GetType().Name + ": contains no indices.");
				return false;
			}

			for (int i = 0; i < Points.Length; i++)
			{
				// Only negative indices are rejected here. Whether an index exists in a point
				// array is not checked.
				if (this[i] < 0)
				{
					Console.WriteLine("Error! " + GetType().Name + ": point No. " + (i) + " has negative index.");
					return false;
				}
			}

			return true;
		}
		#endregion

		/// <summary>
		/// Get string representation of itself
		/// </summary>
		/// <returns>String representation</returns>
		public override string ToString()
		{
			string str = "TriangleStrip (" + PointCount + " vertices): {";
			if (PointCount == 0) return str += "}";
			foreach (int p in Points)
				str += p + ", ";

			// Removes the final ", " after the last index.
			return str.Substring(0, str.Length - 2) + "}";
		}

		#region IDataObject Members

		/// <summary>
		/// Gets strings with names of all libraries (DLLs) this elemental depends on.
		/// </summary>
		/// <returns>String array with names of libraries.</returns>
		public string[] LibNames
		{
			get
			{
				string[] libNames = new string[1];
				libNames[0] = Globals.GetLibraryName(GetType());

				return libNames;
			}
		}
		#endregion
	}
}
