/*
 * Writes a triangle mesh from its "Mesh" input port to a Wavefront OBJ text file. Triangle corners
 * mark which points are used. Only those points are written as "v" lines, unless
 * WriteUnusedVertices is set. Each written point gets a new compact index, which the "f" lines
 * then use.
 */
using Jaldefen.Fennonia.Core;
using System.IO;
using Jaldefen.Fennonia.Strings;

namespace Jaldefen.Fennonia.Visualization.Savers
{
    class ObjSaver:Module
    {
        private string fileName = "mesh.obj";

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        private bool writeUnusedVertices = false;

        public bool WriteUnusedVertices
        {
            get { return writeUnusedVertices; }
            set { writeUnusedVertices = value; }
        }

        public ObjSaver()
        {
            AddInPort("Mesh", typeof(TriangleMesh));
            // This port may be left unlinked, and Execute then keeps the current FileName.
            AddInPort("FileName", typeof(FennoniaString),false);
        }

        public override void Execute()
        {
            if (GetInPort("FileName").Link != null)
            {
                // A linked name replaces the stored field, so it also stays in FileName after this
                // run.
                fileName = ((FennoniaString)GetInput("FileName")).Value;
            }
            TriangleMesh mesh = (TriangleMesh)GetInput("Mesh");

            StreamWriter f = new StreamWriter(fileName);

            UniformDataArray points = mesh.Points; 
            // Only the first Triangle cell array of the mesh is written.
            UniformDataArray triangles = mesh.GetCells(typeof(Triangle))[0];

            // Marks vertices used by triangles.
            bool[] usedVertices = new bool[mesh.Points.Count];
            foreach (Triangle t in triangles)
            {
                usedVertices[t.V1] = true;
                usedVertices[t.V2] = true;
                usedVertices[t.V3] = true;
            }

            // Maps each original point index to its position among the written points; entries for
            // skipped points stay 0 and are never read by a face.
            int[] newIndices = new int[points.Count];
            int writtenVertices = 0;

            for (int i = 0; i < points.Count; i++)
            {
                if (usedVertices[i] || writeUnusedVertices)
                {
                    newIndices[i] = writtenVertices;
                    writtenVertices++;
                    Point3D p = (Point3D)points[i];
                    f.WriteLine("v "+ p.X.ToString(Globals.nfi)+" "+ p.Y.ToString(Globals.nfi)+" "+p.Z.ToString(Globals.nfi));
                }
            }

            for (int i = 0; i < triangles.Count; i++)
            {
                Triangle t = (Triangle)triangles[i];
                // OBJ indices start at 1. With points 0 to 3 and a single triangle (1, 2, 3),
                // point 0 is skipped and the face is written as "f 1 2 3".
                f.WriteLine("f " + (newIndices[t.V1]+1) + " " + (newIndices[t.V2]+1) + " " + (newIndices[t.V3]+1));
            }



            f.Close();
        }
    }
}
