using System;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing
{
	/// <summary>
	/// For each tetrahedron creates neighbors and stores it in attribute.
	/// </summary>
	public class NeighborTetrahedra : Module
	{              
		private UnstrGrid output;
		private UniformDataArray tetrahedra;
		private UniformDataArray neighbors;
		private System.Collections.Hashtable triangles;   	    

		public string InputCells
		{
			get
			{
				return inputCells;
			}
			set
			{
				if (value != "")
				{
					this.inputCells = value;
					this.paramsChanged = true;
				}
				else
					throw new FennoniaException(this, "Input cell identifier cannot be an empty string.");
			}
		}

		private string inputCells = "tetrahedra";

		private bool paramsChanged = true;

		public NeighborTetrahedra() : base()
		{                     
			base.AddInPort("Input UnstrGrid", typeof(UnstrGrid));
			base.AddOutPort("Output UnstrGrid", typeof(UnstrGrid));
		}

		#region Processing

		/// <summary>
		/// Processes Hashtable and set neigbhors.
		/// If a new tetrahedra is found it creates a new Triangle and stores it in Hashtable
		/// Otherwise it gets the neigbhors Tetrahedron from Hashtable, sets their neighbors
		/// and deletes the record in Hashtable.
		/// </summary>
		/// <param name="i">Index of tetrahedra.</param>
		/// <param name="v1">First vertex of Triangle.</param>
		/// <param name="v2">Second vertex of Triangle.</param>
		/// <param name="v3">Third vertex of Triangle.</param>
		private void processTetrahedronFace(int i, int v1, int v2, int v3)
		{
			Tetrahedron tetra = (Tetrahedron)tetrahedra[i];
			MyTriangle triangle = new MyTriangle(tetra[v1], tetra[v2], tetra[v3]);
			// Each inner face is met exactly twice, by its two tetrahedra; the first visit stores
			// the owner and the second pairs them and removes the entry.
			object neighborObj = triangles[triangle];

			if (neighborObj == null)
			{
				triangles.Add(triangle, (int)i);
				return;
			}

			int neighbor = (int)neighborObj;
			Tetrahedron neighborTetra = (Tetrahedron)tetrahedra[neighbor];
			Tetrahedron neighbors = (Tetrahedron)this.neighbors[neighbor];
			int j;

			// Stops at the one vertex not on the shared face, so neighbour slot j is the one
			// opposite vertex j.
			for (j = 0; (triangle.v1 == neighborTetra[j])
				|| (triangle.v2 == neighborTetra[j])
				|| (triangle.v3 == neighborTetra[j]); ++j);
			neighbors[j] = i;
			this.neighbors[neighbor] = neighbors;

			neighbors = (Tetrahedron)this.neighbors[(int)i];
			for (j = 0; (triangle.v1 == tetra[j]) 
				|| (triangle.v2 == tetra[j]) 
				|| (triangle.v3 == tetra[j]); ++j);
			neighbors[j] = (int)neighbor;
			this.neighbors[(int)i] = neighbors;

			// Removing paired faces means that when the run ends, only boundary faces are left in
			// the table.
			triangles.Remove(triangle);
		} 


		/// <summary>
		/// Main function which processes tetrahedra.
		/// </summary>
		public override void Execute()
		{
			if (this.paramsChanged || !IsDataSame("Input UnstrGrid") || output == null)
			{
				UnstrGrid input = (UnstrGrid)GetInput("Input UnstrGrid");				
				// Only a shallow copy is taken; the neighbour array is added as a new attribute
				// named after the input cells plus " neighbors".
				this.output = input.ShallowCopy();
				tetrahedra = output.GetCells(inputCells);
				if (tetrahedra.ElemType != typeof(Tetrahedron))
					throw new FennoniaException(this, "Input cells must be tetrahedra.");
				// Neighbours are stored as Tetrahedron elements only to hold four indices per
				// cell; slots without a neighbour (boundary faces) hold -1.
				neighbors = new UniformDataArray(typeof(Tetrahedron), tetrahedra.Count);
				for (int i = 0; i < tetrahedra.Count; ++i)
					neighbors[i] = new Tetrahedron(-1, -1, -1, -1);

				// initialize hashtable
				// there are about 2-3 more hashtable items then tetrahedra items
				// it is good to initialize hashtable with about 2 times more items then tetra
				triangles = new System.Collections.Hashtable(tetrahedra.Count * 2);

				for (int i = 0; i < tetrahedra.Count; ++i)
				{
					// Face order here is irrelevant, because the slot is found from the vertex
					// that is left out.
					this.processTetrahedronFace(i, 1, 2, 3);
					this.processTetrahedronFace(i, 0, 2, 3);
					this.processTetrahedronFace(i, 0, 1, 3);
					this.processTetrahedronFace(i, 0, 1, 2);
					base.ProgressInfo((float)i / tetrahedra.Count);
				}
				
				this.output.AddCellAttrs(inputCells, inputCells+" neighbors", neighbors);
				triangles = null;
				base.SetOutput("Output UnstrGrid", output);
				this.paramsChanged = false;
			}
			else
			{
				// Unchanged parameters and input reuse the earlier result instead of recomputing
				// it.
				base.SetOutput("Output UnstrGrid", output, true);
			}
		}
		
		/// <summary>
		/// Stores the three vertex indexes v1, v2, v3 of a tetrahedron face
		/// in ascending order.
		/// </summary>
		private struct MyTriangle
		{ 
			public int v1, v2, v3;
			
			public MyTriangle(int v1, int v2, int v3)
			{
				int temp;

				// Three compare-and-swap steps sort the indices, so the same face reached from
				// either tetrahedron gives an equal key: (7,2,5) becomes (2,5,7).
				if (v3 < v2)
				{
					temp = v2;
					v2 = v3;
					v3 = temp;
				}

				if (v2 < v1)
				{
					temp = v1;
					v1 = v2;
					v2 = temp;
				}

				if (v3 < v2)
				{
					temp = v2;
					v2 = v3;
					v3 = temp;
				}

				this.v1 = v1;
				this.v2 = v2;
				this.v3 = v3;
			}

			/// <summary>
			/// Overrides Equals() so the Hashtable can compare two MyTriangles.
			/// </summary>
			/// <param name="obj">MyTriangle to compare.</param>
			/// <returns>True if this Triangle is same as compared.</returns>
			public override bool Equals(object obj)
			{
				if (obj is MyTriangle) 
				{ 
					MyTriangle o = (MyTriangle)obj; 
					if (this.v1 == o.v1 && this.v2 == o.v2 && this.v3 == o.v3) 
						return true; 
					return false; 
				} 
				else 
					return false; 
			}

			/// <summary>
			/// Returns hashCode of triangle - xored triangle vertex indices.
			/// </summary>
			/// <returns>Computed hashCode of Triangle.</returns>
			public override int GetHashCode()
			{
				// XOR ignores order and is fast, but different faces can share a hash; Equals
				// tells them apart.
				return v1 ^ v2 ^ v3;
			}
		}          
		#endregion
	}
}
