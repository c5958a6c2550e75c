/*
 * Counts, for each vertex of a triangle mesh, how many open edges touch it. The counts are
 * attached as an integer point attribute on a shallow copy of the input. Each triangle's three
 * edges go into a dictionary keyed by vertex pair, smaller index first. An edge met again is
 * removed, so only edges used an odd number of times remain. The private comparer hashes pairs
 * with a static point count, which Execute sets before building the dictionary. Results are cached
 * until a property or the input changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;
using System.Diagnostics;

namespace Examples
{
    /// <summary>
    /// Modul pro zjistovani poctu okrajovych hran
    /// </summary>
    [ModuleInfo("Pavel Dvorak", "A module that computes the number of edges of a mesh. This module is useful for checking of consistence of meshes. Adds a new point attribute to the input mesh, that determines the number of open edges for each vertex."), PortInfo("TriMesh", "A mesh to be checked."), PortInfo("OutMesh", "Reference to the input TriMesh.")]
    public class VertexEdgeDetector: Module
    {
        string triangleCellsName = "";
        /// <summary>
        /// Gets or sets the identifier of triangle cells that will be used for computation. If set to an empty string, then the first triangle cells will be used.
        /// </summary>
        [Description("Gets or sets the identifier of triangle cells that will be used for computation. If set to an empty string, then the first triangle cells will be used.")]
        public string TriangleCellsName 
        { 
            get
            {
            return triangleCellsName; 
            } 
            set
            {
				triangleCellsName = value;
				// Changing the selection marks the cached output stale.
				paramsChanged = true;
            }
        }

		private class LineEqualityComparer : IEqualityComparer<Line>
        {
			/// <summary>
			/// Shared by all comparer instances; Execute sets it to the current mesh's point count
			/// before any hashing.
			/// </summary>
			public static int pointCount = 1;

            public bool Equals(Line l1, Line l2)
            {
				// The comparison is order-sensitive: (3,5) and (5,3) are unequal, which is why
				// Execute normalises each edge first.
				if((l1.V1 == l2.V1) && (l1.V2 == l2.V2))
					return true;
				return false;
            }

            public int GetHashCode(Line l)
            {
				// With pointCount 10, edge (3,5) hashes to 35; while both indices stay below
				// pointCount, every pair gets its own value.
				return (l.V1 * pointCount + l.V2);
            }

        }

		private TriangleMesh output;

		bool paramsChanged = true;

        string outputAttributeName = "connectivity";
        /// <summary>
        /// Gets or sets the name of the output point attribute.
        /// </summary>
        [Description("Gets or sets the name of the output point attribute.")]
        public string OutputAttributeName 
        { 
            get
            {
            return outputAttributeName; 
            } 
            set
            {
                // An empty name is refused with an exception and the previous name stays in place.
                if (value != "")
                {
                    outputAttributeName = value;
					paramsChanged = true;
                }
                else
                {
                    throw new FennoniaException(this, "Output attribute name for VertexEdgeDetector cannot be an empty string.");
                }
            }
        }
        
        /// <summary>
        /// Constructor of the module
        /// </summary>
        public VertexEdgeDetector()
        {
            this.AddInPort("TriMesh", typeof(TriangleMesh));
            this.AddOutPort("OutMesh", typeof(TriangleMesh));
        }

        public override void Execute()
        {
            if(paramsChanged || !IsAllDataSame() || output == null)
			{
				TriangleMesh tm = (TriangleMesh)GetInput("TriMesh");
            UniformDataArray triangleData;
            // A named cell set is looked up directly; an empty name takes element 0 of the cell
            // sets of type Triangle.
            if(triangleCellsName != "")
                triangleData = tm.GetCells(triangleCellsName);
            else
                triangleData = tm.GetCells(typeof(Triangle))[0];
            if (triangleData == null)
            {
                throw new FennoniaException(this, "Triangle cells not found.");
            }
            LineEqualityComparer.pointCount = tm.Points.Count;
            // The initial capacity is two entries per triangle, and the custom comparer makes Line
            // values with the same vertex pair a single key.
            Dictionary<Line, Object> edges = new Dictionary<Line,object>(2*triangleData.Count, new LineEqualityComparer());
            foreach (Triangle tr in triangleData)
            {
                Line l;
                // Ordering the two indices makes the key independent of the triangle's winding, so
                // neighbouring triangles produce the same key for a shared edge.
                if (tr.V1 < tr.V2)
                {
                    l.V1 = tr.V1;
                    l.V2 = tr.V2;
                }
                else
                {
                    l.V1 = tr.V2;
                    l.V2 = tr.V1;
                }
                // Toggle: an edge shared by two triangles is added and then removed, while an edge
                // used by one triangle stays.
                if(edges.ContainsKey(l))
                    edges.Remove(l);
                else
                    edges.Add(l, null);

                if (tr.V1 < tr.V3)
                {
                    l.V1 = tr.V1;
                    l.V2 = tr.V3;
                }
                else
                {
                    l.V1 = tr.V3;
                    l.V2 = tr.V1;
                }
                if (edges.ContainsKey(l))
                    edges.Remove(l);
                else
                    edges.Add(l, null);
                
                if (tr.V2 < tr.V3)
                {
                    l.V1 = tr.V2;
                    l.V2 = tr.V3;
                }
                else
                {
                    l.V1 = tr.V3;
                    l.V2 = tr.V2;
                }
                if (edges.ContainsKey(l))
                    edges.Remove(l);
                else
                    edges.Add(l, null);
            }

            int borderCounter = 0;
            int[] vertexConnectivity = new int[tm.Points.Count];
            // Each remaining edge adds one to both of its endpoints; a lone triangle keeps all
            // three edges, so each of its vertices gets 2.
            foreach(Line l in edges.Keys)
            {
                vertexConnectivity[l.V1]++;
                vertexConnectivity[l.V2]++;
                borderCounter++;
            }

            // Vertices with no open edge keep 0, so the attribute has exactly one entry per point.
            UniformDataArray connectivity = new UniformDataArray(typeof(Integer), tm.Points.Count);
            for (int i = 0; i < vertexConnectivity.Length; i++)
            {
                connectivity[i] = new Integer(vertexConnectivity[i]);
            }
            // Debug.WriteLine output appears only in builds with DEBUG defined; Globals.nfi
            // supplies the number format.
            Debug.WriteLine("Border edges count: "+borderCounter.ToString(Globals.nfi));

            // The attribute is added to a shallow copy of tm rather than by calling AddPointAttrs
            // on tm itself.
            output = (TriangleMesh)(tm.ShallowCopy());
            output.AddPointAttrs(outputAttributeName, connectivity);
            
            this.SetOutput("OutMesh", output, false);
			// Cleared only after the output is set, so a run that throws leaves the flag set and
			// the next Execute rebuilds.
			paramsChanged = false;
            }
            else
            {
                this.SetOutput("OutMesh", output, true);
            }
        }
    }
}
