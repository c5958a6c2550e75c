using System;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization {
	/// <summary>
	/// RegGridND represent orthogonal, regular N dimensional grid. Structure consists of points only. Point location is given implicitly.
	/// </summary>

	[DataObject("Object represent orthogonal, regular N dimensional grid. Structure consists of points only. Point location is given implicitly.")]
	public class RegGridND : GridND {
		/// <summary>
		/// Spans hold maxs - mins per axis. The Mins and Maxs setters refresh spans, so
		/// GetPoint follows the current extent.
		/// </summary>
		double[] mins;
		double[] maxs;
		double[] spans;
		public double[] Mins {
			get {
				return mins;
			}
			set {
				if (mins == null || value.Length == mins.Length) {
					mins = value;
					UpdateSpans();
				}
				else
					throw new FennoniaException(this, "Incorrect number of dimensions of the mins array");
			}
		}
		public double[] Maxs {
			get {
				return maxs;
			}
			set {
				if (maxs == null || value.Length == maxs.Length) {
					maxs = value;
					UpdateSpans();
				}
				else
					throw new FennoniaException(this, "Incorrect number of dimensions of the maxs array");
			}
		}
		private void UpdateSpans() {
			if (mins == null || maxs == null || mins.Length != maxs.Length)
				return;
			spans = new double[mins.Length];
			for (int i=0; i<mins.Length; i++)
				spans[i] = maxs[i] - mins[i];
		}
		public RegGridND() {
			UpdateModificationTime();
		}
		/// <summary>
		/// The bounds are cloned so that later changes to the caller's arrays do not move the grid;
		/// equal min and max (span 0) are allowed.
		/// </summary>
		public RegGridND(double[] mins, double[] maxs, params int[] sizes) : base(sizes) {
			if (mins.Length != sizes.Length ||
				mins.Length != maxs.Length)
				throw new FennoniaException(this, "Number of mins, maxs and sizes must be equal for regGridND constructor");

			// assign bounds
			this.mins = (double[])mins.Clone();
			this.maxs = (double[])maxs.Clone();
			// compute spans
			spans = new double[mins.Length];
			for (int i=0; i<mins.Length; i++) {
				spans[i] = maxs[i] - mins[i];				
				if (spans[i] < 0)
					throw new FennoniaException(this, "Max value must be greater than min value for each direction");
			}
			UpdateModificationTime();
		}

		/// <summary>
		/// Each axis defaults to the unit interval [0, 1].
		/// </summary>
		public RegGridND(params int[] sizes) : base(sizes) {
			mins = new double[sizes.Length];
			maxs = new double[sizes.Length];
			spans = new double[sizes.Length];
			for (int i=0; i<sizes.Length; i++) {
				mins[i] = 0;
				maxs[i] = 1;
				spans[i] = 1;
			}
			UpdateModificationTime();
		}
		

		
		/// <summary>
		/// Returns coordinates of the point with given indices.
		/// </summary>
		/// <param name="coords">Point in the grid specified by indices.</param>
		/// <returns>Coordinates of the specified point.</returns>
		public override PointND GetPoint(params int[] coords) {
			// Coordinate = min + span * index / size. For min 0, max 1 and size 4, index 2 gives
			// 0.5.
			if (coords.Length != Dimensions.Length)
				throw new FennoniaException(this, "Coordinate count and RegGridND dimension must agree.");
			PointND point = new PointND(coords.Length);
			for (int i=0; i<coords.Length; i++) 
				point.Values[i] = mins[i] + (spans[i] * coords[i]) / (double)Dimensions[i];
			return point;
		}

		/// <summary>
		/// Return the copy of this RegGridND object.
		/// </summary>
		/// <returns>A copy of this object</returns>
		public RegGridND ShallowCopy() {
			// Attribute arrays and user tag values are shared by reference, not copied.
			RegGridND ret = new RegGridND(mins, maxs, Dimensions);
				// map objects -> copy the structure
			System.Collections.ICollection ids = GetPointAttrIds();
			foreach (string id in ids) {
				FennoniaArray at = GetPointAttrs(id);
				ret.AddPointAttrs(id,at);
			}
			ids = GetCellAttrIds();
			foreach (string id in ids) {
				FennoniaArray at = GetCellAttrs(id);
				ret.AddCellAttrs(id,at);
			}

			foreach (string key in UserTags.Keys) 
				ret.UserTags.Add(key, UserTags[key]);

			return ret;
		}

		/// <summary>
		/// Copies the grid with its bounds and deep copies of its attribute arrays.
		/// </summary>
		public override IDataObject DeepCopy() {
			RegGridND ret = (RegGridND)base.DeepCopy();
			ret.mins = (double[])mins.Clone();
			ret.maxs = (double[])maxs.Clone();
			ret.spans = (double[])spans.Clone();
			return ret;
		}

		/// <summary>
		/// Writes the GridND data followed by the bounds as "mins" and "maxs" elements.
		/// </summary>
		public override void WriteData(System.Xml.XmlTextWriter xmlTextWriter) {
			base.WriteData(xmlTextWriter);
			xmlTextWriter.WriteElementString("mins", string.Join(" ", Array.ConvertAll(mins, v => v.ToString("R", Globals.nfi))));
			xmlTextWriter.WriteElementString("maxs", string.Join(" ", Array.ConvertAll(maxs, v => v.ToString("R", Globals.nfi))));
		}

		/// <summary>
		/// Reads the bounds written by WriteData; other nodes go to GridND.
		/// </summary>
		protected override void ReadNode(System.Xml.XmlTextReader xmlTextReader) {
			if (xmlTextReader.NodeType == System.Xml.XmlNodeType.Element && (xmlTextReader.Name == "mins" || xmlTextReader.Name == "maxs")) {
				bool isMins = xmlTextReader.Name == "mins";
				double[] values = Array.ConvertAll(xmlTextReader.ReadString().Trim().Split(' '), s => double.Parse(s, Globals.nfi));
				if (isMins)
					mins = values;
				else
					maxs = values;
				if (mins != null && maxs != null) {
					spans = new double[mins.Length];
					for (int i=0; i<mins.Length; i++)
						spans[i] = maxs[i] - mins[i];
				}
			}
			else
				base.ReadNode(xmlTextReader);
		}

	}
}
