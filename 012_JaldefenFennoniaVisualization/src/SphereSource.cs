//****************************************************************************
//* VisSphereSource.cs
//*
//* Class is used to create a simple triangular mesh in the shape of a sphere.
//****************************************************************************
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization
{
    class SphereSource:Module
    {
        /// <summary>
        /// Number of points on each meridian ring plus one, in the phi direction. With the defaults
        /// of 32 and 16 the mesh has 32*15+2 = 482 points and 960 triangles.
        /// </summary>
        private int phiRes = 32; //kolik trojuhelniku je v jedne rade(radek od -90 do 90 deg)
        private int thetaRes = 16; //kolik rad aproximuje kouli(od +180 do -180 deg)

        /// <summary>
        /// Only an output port is registered. Execute builds the sphere from the two resolution
        /// fields alone.
        /// </summary>
        public SphereSource()
        {
            AddOutPort("Sphere mesh", typeof(TriangleMesh));
        }

        /// <summary>
        /// The setters store any value without a check or a change flag. Execute rebuilds the mesh
        /// on every call, so new values take effect on the next run.
        /// </summary>
        public int ThetaRes
        {
            get { return thetaRes; }
            set { thetaRes = value; }
        }

        public int PhiRes
        {
            get { return phiRes; }
            set { phiRes = value; }
        }

        public override void Execute()
        {
            // Phi spans a full turn, 2π/phiRes per step. Theta spans only half a turn, π/thetaRes
            // per step. The poles are left out of the rings and added separately.
            double phiInc = 2*Math.PI/phiRes;
            double thetaInc = Math.PI/thetaRes;
            // Each of the phiRes meridians holds thetaRes-1 points. The 2 extra slots are for the
            // poles at indices pointsCount-2 and pointsCount-1.
            int pointsCount = phiRes*(thetaRes-1)+2;
            //* vytvoreni bodu meshe
            UniformDataArray points = new UniformDataArray(typeof(Point3D), pointsCount);

            double phi=0;   //zacina se v 0,0,0 deq
            int pointIndex=0;
            //* iterace pres phi
            for (int i = 0; i < phiRes; i++)
            {
                // The first ring sits one step above -π/2, and the last sits at π/2 - thetaInc.
                // This keeps both poles out of the per-meridian loop.
                double theta = -System.Math.PI/2 + thetaInc; //zacina se v -90 stupnu

                //* iterace pres theta
                for (int j = 0; j < thetaRes-1; j++)
                {
                    // This builds a unit sphere centred at the origin. z = sin(theta) runs from
                    // near -1 at j=0 to near +1 at the last j. Points are stored meridian by
                    // meridian, at index i*(thetaRes-1)+j.
                    Point3D p3d = new Point3D(Math.Sin(phi)*Math.Cos(theta), Math.Cos(phi) * Math.Cos(theta), Math.Sin(theta)); 
                    points[pointIndex] = p3d;
                    pointIndex++;
                    theta += thetaInc;
                }
                phi += phiInc;
            }
            
            //** prizpusoby bodu na severnim a jiznim polu
            Point3D spNorthPole = new Point3D(0,0,-1);
            // This pole is at z=-1 and is stored at index pointsCount-2. The cap loop below relies
            // on that index.
            points[pointIndex] = spNorthPole;
            pointIndex++;

            Point3D spSouthPole = new Point3D(0,0,1);
            points[pointIndex] = spSouthPole;

            //** vytvoreni trojuhelniku (cell)
            int cellsCount = 2 * (phiRes * (thetaRes - 1));
            // The bands give phiRes*(thetaRes-2)*2 triangles, and the caps give 2*phiRes. With the
            // defaults that is 896 + 64 = 960, which fills the array exactly.
            UniformDataArray triangles = new UniformDataArray(typeof(Triangle), cellsCount);

            //** triangles
            pointIndex = 0;
            for (int i = 0; i < phiRes; i++)
            {
                for (int j = 0; j < thetaRes-2; j++)
                {
                    int s = i * (thetaRes - 1) + j;
                    // The modulo by pointsCount-2 wraps the last meridian onto the first. With the
                    // defaults, i=31 and j=0 give s=465, and s+15=480 becomes 0.
                    Triangle t1 = new Triangle(s, s + 1, (s + thetaRes - 1) % (pointsCount-2));  
                    Triangle t2 = new Triangle(s + 1, (s + thetaRes) % (pointsCount-2), (s + thetaRes - 1) % (pointsCount - 2));
                    triangles[pointIndex] = t1;
                    pointIndex++;
                    triangles[pointIndex] = t2;
                    pointIndex++;
                }
            }

            //** north and south pole: triangles
            for (int i = 0; i < phiRes; i++)
            {
                // The lower cap joins the z=-1 pole with the lowest point (j=0) of meridian i and
                // of the next meridian. The next meridian wraps to 0 after the last one.
                Triangle t = new Triangle(pointsCount-2, i*(thetaRes-1), (i+1)*(thetaRes-1)%(pointsCount-2));
                triangles[pointIndex] = t;
                pointIndex++;

                // The upper cap joins the topmost point of each meridian, at offset thetaRes-2,
                // with the z=+1 pole.
                Triangle ts = new Triangle(i * (thetaRes - 1)+ (thetaRes - 2), pointsCount-1, ((i+1)*(thetaRes-1)+(thetaRes-2))%(pointsCount-2));
                triangles[pointIndex] = ts;
                pointIndex++;
            }

            //*** vytvoreni vysledku - nesene a vystup
            TriangleMesh result = new TriangleMesh();
            result.Points = points;
            // The triangles are registered under the cell set name "Triangles".
            result.AddCells("Triangles", triangles);
            
            // The output is sent without the unchanged flag, so consumers always see a new mesh.
            SetOutput("Sphere mesh", result);
        }
    }
}
