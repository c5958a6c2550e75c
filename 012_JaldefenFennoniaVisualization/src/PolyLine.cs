using System;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization {
	/// <summary>
	/// Polyline cell given by a list of point indices.
	/// </summary>
	public struct PolyLine : ICell, IDataObject {
		/// <summary>
		/// In a default struct this stays null: PointCount reports 0, but the indexer dereferences
		/// it.
		/// </summary>
		int [] Points;		
		public PolyLine(params int [] points) {
			// The clone keeps the cell independent of the caller's array.
			Points = (int[])points.Clone();			
		}

		public int PointCount {
			get {
				if (Points == null)
					return 0;
				return Points.Length;
			}
		}

		public int GetPoint(int index) {
			return this[index];
		}

		public int this[int index] {
			get {
				if (index < Points.Length && index >= 0)
					return Points[index];
				else
					throw new FennoniaException(this, "Index " + index + " is out of range <0, " + (PointCount-1)+">");
			}

			set {
				if (index < Points.Length && index >= 0)
					Points[index] = value;
				else
					throw new FennoniaException(this, "Index " + index + " is out of range <0, " + (PointCount-1)+">");
			}
		}
		#region IDataObject Members

		public void ReadData(System.Xml.XmlTextReader xmlTextReader) {
			string s = xmlTextReader.ReadString().Trim();
			// The split takes spaces and tabs; runs of them yield empty items, which are
			// dropped.
			string[] indices = s.Split(new char[]{' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
			Points = new int[indices.Length];
			for (int i=0; i<indices.Length; i++) 
				Points[i] = int.Parse(indices[i].Trim());
		}

		public void WriteData(System.Xml.XmlTextWriter xmlTextWriter) {
			string s = "";
			for (int i=0; i<PointCount; i++) 
				s += Points[i] + " ";
			// Removes the trailing space; when there are no points, the string stays empty.
			if (s.Length > 0)
				s = s.Substring(0, s.Length-1);
			xmlTextWriter.WriteString(s);
		}

		public IDataObject DeepCopy() {
			PolyLine a = new PolyLine();
			if (Points != null)
				a.Points = (int[])Points.Clone();
			return a;
		}

		public bool CheckConsistence() {
			if (PointCount == 0) {
				Console.WriteLine("Error! " + GetType().Name + ": contains no indices.");
				return false;
			}
			// Only negative indices are checked; indices past the end of the point list are not.
			for (int i=0; i<PointCount; i++) 
				if (this[i] < 0) 
				{
					Console.WriteLine("Error! " + GetType().Name + ": point No. " + i + " has negative index.");
					return false;
				}
			return true;
		}

		#endregion

		public override string ToString() {
			string ret = ("PolyLine (" + PointCount + " points): {");
			if (PointCount == 0)
				return ret += "}";
			foreach (int i in Points) 
				ret += i + ", ";
			return ret.Substring(0, ret.Length-2) + "}";
		}

		/// <summary>
		/// Returns array of the library where implementation of this structure is located. 
		/// (Usually only one library).
		/// In case of this object: 0 = Visualization.dll
		/// </summary>
		public string[] LibNames {
			get {
				string[] ret = new string[]{ Globals.GetLibraryName(this.GetType()) };
				return ret;
			}
		}
	}
}
