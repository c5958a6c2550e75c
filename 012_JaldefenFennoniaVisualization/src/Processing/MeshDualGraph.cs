/*
 * Builds the dual graph of a triangle mesh. Each triangle of the first Triangle cell array becomes
 * a point at its centroid, and two points are joined when their triangles produce an equal edge
 * key. A dictionary keeps, for each key, the first triangle that produced it, and a later triangle
 * with the same key is linked to that one. The result is cached and reused while the input data
 * are unchanged.
 */
using System;
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing
{
	[PortInfo("DualGraph", "Output mesh, one vertex for each original triangle, neighbouring triangles connected by an edge.")]
	[PortInfo("InMesh", "Input mesh, should contain at least one attribute of the Triangle type. Vertices should be of the Point3D type.")]
	class MeshDualGraph : Module
	{
		UnstrGrid result;

		public MeshDualGraph()
		{
			AddInPort("InMesh", typeof(UnstrGrid));
			AddOutPort("DualGraph", typeof(UnstrGrid));
		}

		public override void Execute()
		{
			if (IsAllDataSame() && result != null)
			{
				SetOutput("DualGraph", result, true);
				return;
			}

			UnstrGrid inmesh = (UnstrGrid)GetInput("InMesh");
			result = new UnstrGrid();
			// Only the first Triangle cell array is used; any others are ignored.
			UniformDataArray cells = inmesh.GetCells(typeof(Triangle))[0];
			
			UniformDataArray points = new UniformDataArray(typeof(Point3D), cells.Count);

			Dictionary<Line, int> edgeDic = new Dictionary<Line, int>();
			List<Line> edgeList = new List<Line>();

			int i = 0;
			
			foreach (Triangle t in cells)
			{
				// The centroid is the mean of the three corners; e.g. corners (0,0,0), (3,0,0) and
				// (0,3,0) give (1,1,0).
				Point3D centerPoint = ((((Point3D)inmesh.Points[t.V1]) + ((Point3D)inmesh.Points[t.V2])) + ((Point3D)inmesh.Points[t.V3])) * (1.0 / 3.0);
				points[i] = centerPoint;
				Line l = new Line(t.V1, t.V2, false);
				// A third triangle on the same edge key is also linked to the first one, since the
				// stored value is never replaced.
				if (edgeDic.ContainsKey(l))
					edgeList.Add(new Line(i, (int)edgeDic[l]));
				else
					edgeDic.Add(l, i);
				l = new Line(t.V1, t.V3, false);
				if (edgeDic.ContainsKey(l))
					edgeList.Add(new Line(i, (int)edgeDic[l]));
				else
					edgeDic.Add(l, i);

				l = new Line(t.V3, t.V2, false);
				if (edgeDic.ContainsKey(l))
					edgeList.Add(new Line(i, (int)edgeDic[l]));
				else
					edgeDic.Add(l, i);

				// Progress is reported every 1000 triangles, as a fraction of the total.
				if (i % 1000 == 0) ProgressInfo((double)i / (double)cells.Count);
				i++;
			}

			result.Points = points;
			result.AddCells("Edges", UniformDataArray.FromList(edgeList));

			SetOutput("DualGraph", result);
		}
	}
}
