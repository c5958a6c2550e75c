/*
 * Removes points that no triangle references and renumbers the triangle vertices to match. Execute
 * marks the points used by the first Triangle array and counts the unused ones. On a shallow copy
 * of the input, it swaps in a renumbered triangle array and a compacted point array. With nothing
 * to remove, the copy shares every input array.
 */
using System;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing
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
      TriangleMesh inputMesh = (TriangleMesh)GetInput("Input mesh");
      UniformDataArray points = inputMesh.Points;
      // Throws IndexOutOfRangeException if the mesh holds no Triangle array. Every vertex index
      // must be below points.Count.
      UniformDataArray triangles = inputMesh.GetCells(typeof(Triangle))[0];
      bool[] used = new bool[points.Count];
      foreach (Triangle tri in triangles)
      {
        used[tri.V1] = true;
        used[tri.V2] = true;
        used[tri.V3] = true;
      }
      int removePoints = 0;
      // num[i] counts the unused points at indices up to i, so a used point i moves to i - num[i].
      // Example: five points with 1 and 3 unused give num = [0,1,1,2,2], so point 2 becomes 1 and
      // point 4 becomes 2.
      int[] num = new int[points.Count];
      for (int i = 0; i < points.Count; i++)
      {
        if (!used[i])
          removePoints++;
        num[i] = removePoints;
      }
      TriangleMesh output = (TriangleMesh)inputMesh.ShallowCopy();
      if (removePoints > 0)
      {
        UniformDataArray out_tris = new UniformDataArray(typeof(Triangle), triangles.Count);
        for (int i = 0; i < triangles.Count; i++)
        {
          Triangle tri = (Triangle)triangles[i];
          tri.V1 = tri.V1 - num[tri.V1];
          tri.V2 = tri.V2 - num[tri.V2];
          tri.V3 = tri.V3 - num[tri.V3];
          out_tris[i] = tri;
        }
        UniformDataArray out_points = new UniformDataArray(points.ElemType, points.Count - removePoints);
        int j = 0;
        for (int i = 0; i < points.Count; i++)
        {
          if (used[i])
          {
            out_points[j] = points[i];
            j++;
          }
        }
        // remove & add
        string triangleId = inputMesh.GetCellIds(typeof(Triangle))[0];
        output.RemoveCells(triangleId);
        output.AddCells(triangleId, out_tris);
        output.Points = out_points;
      }
      SetOutput("Output mesh", output);
    }
  }
}
