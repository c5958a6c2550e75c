/*
 * Builds a unit-sphere triangle mesh from PhiRes longitude columns and ThetaRes latitude steps.
 * Each column holds ThetaRes - 1 vertices from south to north, with the two poles appended last.
 * Triangles come first as quad strips between neighbouring columns, then as fans to each pole.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Strings;

namespace Jaldefen.Fennonia.Visualization.Sources
{
    class SphereSource : Module
    {
        private TriangleMesh output;
        private int phiRes = 32;
        public int PhiRes
        {
            get { return phiRes; }
            set { phiRes = value; }
        }
        private int thetaRes = 16;
        public int ThetaRes
        {
            get { return thetaRes; }
            set { thetaRes = value; }
        }



        public SphereSource()
            : base()
        {
            
            AddOutPort("Sphere mesh", typeof(TriangleMesh));
        }


        public override void Execute()
        {
            // When the base reports unchanged settings, the mesh built by the last run is sent
            // again without being rebuilt.
            if (IsAllUserSettingsSame())
            {
                SetOutput("Sphere mesh", output, true);
                return;
            }

          
            double phiStep;
            phiStep = (2.0 * Math.PI) / (phiRes);

            double thetaStep = Math.PI / (thetaRes);
            // With the defaults 32 and 16, this gives 32 * 15 + 2 = 482 vertices.
            int numberOfVertices = phiRes * (thetaRes - 1) + 2;

            UniformDataArray vertices = new UniformDataArray(typeof(Point3D), numberOfVertices);

            double phi = 0;
            int vertId = 0;

            for (int i = 0; i < phiRes; i++)
            {
                // Starting one step above -π/2 and stopping one step below +π/2 leaves the poles
                // out of every column.
                double theta = ((-Math.PI) / 2.0) + thetaStep;

                for (int j = 0; j < thetaRes - 1; j++)
                {
                    // The point lies on the unit sphere, so it is both the position and the
                    // outward normal.
                    Point3D normal = new Point3D(Math.Sin(phi) * Math.Cos(theta), Math.Cos(phi) * Math.Cos(theta), Math.Sin(theta));
                    vertices[vertId] = normal;
                    vertId++;
                    theta += thetaStep;
                }

                phi += phiStep;
            }


            Point3D m = new Point3D(0, 0, -1);
            vertices[vertId] = m;
            vertId++;

            Point3D n = new Point3D(0, 0, 1);           // horní stred
            vertices[vertId] = n;

            // Strips give 2 * phiRes * (thetaRes - 2) triangles and the pole fans give 2 * phiRes,
            // so the defaults give 960 in total.
            int numberOfTriangles = 2 * phiRes * (thetaRes - 1);
            UniformDataArray triangle_indices = new UniformDataArray(typeof(Triangle), numberOfTriangles);

            vertId = 0;
            for (int i = 0; i < phiRes; i++)
            {
                for (int j = 0; j < thetaRes - 2; j++)
                {
                    int v = i * (thetaRes - 1) + j;//current
                    // Taking the index modulo the non-pole vertex count wraps the last column onto
                    // the first and closes the seam. For example, with i = 31 and j = 0, v = 465,
                    // and (465 + 15) % 480 = 0.
                    Triangle hs = new Triangle(v, v + 1, (v + thetaRes - 1) % (numberOfVertices - 2));
                    Triangle dolniStred = new Triangle(v + 1, (v + thetaRes) % (numberOfVertices - 2), (v + thetaRes - 1) % (numberOfVertices - 2));
                    triangle_indices[vertId] = hs;
                    vertId++;
                    triangle_indices[vertId] = dolniStred;
                    vertId++;
                }
            }

            for (int i = 0; i < phiRes; i++)
            {//konce seznamu
                // Index numberOfVertices - 2 is the south pole and index numberOfVertices - 1 is
                // the north pole.
                Triangle zacatekTsv = new Triangle(numberOfVertices - 2, i * (thetaRes - 1), ((i + 1) * (thetaRes - 1)) % (numberOfVertices - 2));
                triangle_indices[vertId] = zacatekTsv;
                vertId++;
                Triangle konecTsv = new Triangle(i * (thetaRes - 1) + (thetaRes - 2), numberOfVertices - 1, ((i + 1) * (thetaRes - 1) + (thetaRes - 2)) % (numberOfVertices - 2));
                triangle_indices[vertId] = konecTsv;
                vertId++;
            }


            output = new TriangleMesh();
            output.Points = vertices;
            output.AddCells("Triangles", triangle_indices);

            SetOutput("Sphere mesh", output);
        }



    }
}
