/*
 * Removes points that no triangle uses from a triangle mesh, renumbering the triangles' vertex
 * indices and trimming each point attribute array to match. Only the first triangle cell array is
 * read, and when every point is used the output is an unmodified shallow copy of the input.
 */
using System;
using System.Linq;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    class TriangleMeshFixer : Module
    {
        public TriangleMeshFixer()
        {
            AddInPort("Input mesh", typeof(TriangleMesh));
            AddOutPort("Output mesh", typeof(TriangleMesh));
        }

        public override void Execute()
        {
            TriangleMesh mesh = (TriangleMesh)GetInput("Input mesh");
            UniformDataArray points = mesh.Points;
            UniformDataArray triangles = mesh.GetCells(typeof(Triangle))[0];
            bool[] used = new bool[points.Count];
            foreach (Triangle t in triangles)
            {
                used[t.V1] = true;
                used[t.V2] = true;
                used[t.V3] = true;
            }
            // map[i] counts unused points at or before index i, so subtracting it gives a used
            // point's new index; with five points and point 1 unused, map is 0, 1, 1, 1, 1 and
            // vertex 3 becomes 2.
            int removed = 0;
            int[] map = new int[points.Count];
            for (int i=0;i<points.Count;i++) {
                if (!used[i])
                    removed++;
                map[i]=removed;
            }
            TriangleMesh outMesh = (TriangleMesh)mesh.ShallowCopy();
            if (removed>0) {
                UniformDataArray newTriangles = new UniformDataArray(typeof(Triangle),triangles.Count);
                for (int i = 0; i < triangles.Count; i++) {
                    Triangle t=(Triangle)triangles[i];
                    t.V1 -= map[t.V1];
                    t.V2 -= map[t.V2];
                    t.V3 -= map[t.V3];
                    newTriangles[i] = t;
                }
                UniformDataArray newPoints = new UniformDataArray(points.ElemType, points.Count-removed);
                int q = 0;
                for (int i = 0; i < points.Count; i++) {
                    if (used[i]) {
                        newPoints[q] = points[i];
                        q++;
                    }
                }
                // The renumbered triangles replace the old array under the same cell id.
                string id=mesh.GetCellIds(typeof(Triangle))[0];
                outMesh.RemoveCells(id);
                outMesh.AddCells(id, newTriangles);
                outMesh.Points = newPoints;
                // Each point attribute drops the entries of the unused points too.
                foreach (string attrId in mesh.GetPointAttrsIds()) {
                    UniformDataArray attrs = mesh.GetPointAttrs(attrId);
                    UniformDataArray newAttrs = new UniformDataArray(attrs.ElemType, points.Count-removed);
                    for (int i = 0; i < points.Count; i++)
                        if (used[i])
                            newAttrs[i-map[i]] = attrs[i];
                    outMesh.RemovePointAttrs(attrId);
                    outMesh.AddPointAttrs(attrId, newAttrs);
                }
            }
            SetOutput("Output mesh", outMesh);
        }
    }
}
